/*
 * Declares SUPL-2.0-con-008 Test 1 as data for SuplSignalingTestcaseBase. The constructor fills a
 * TestMetadata record naming TLS_RSA_WITH_3DES_EDE_CBC_SHA in its description and clears
 * StatisticalEvaluationReqiured. TcModule selects SUPL_V2_COMMON_Tests.
 */
using System;

using Semver;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    /// <summary>
    /// Summary description for TC_008_Test_1.
    /// </summary>
    public sealed class TC_008_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_008_1"/> class.
        /// </summary>
        public TC_008_1()
        {
            // The cipher suite name appears only inside the description string; nothing here
            // configures TLS. Strict version parsing throws on input such as 1.2, which stops
            // construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-008 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Optional Ciphering Suites - TLS_RSA_WITH_3DES_EDE_CBC_SHA",
                TestcaseId = new Guid("A4B07E7C-F51C-40F3-994B-C4BAA5532E68"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Assigned false on every construction.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until the constructor's first statement runs.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
