/*
 * Declares SUPL-2.0-con-008 Test 2 as data for SuplSignalingTestcaseBase. It matches con-008 Test
 * 1 apart from the number, the TLS_PSK_WITH_3DES_EDE_CBC_SHA text and its TestcaseId. The module
 * is SUPL_V2_COMMON_Tests.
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
    /// Summary description for TC_008_Test_2.
    /// </summary>
    public sealed class TC_008_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_008_2"/> class.
        /// </summary>
        public TC_008_2()
        {
            // The suite name is plain text in the description. The Guid literal is parsed at
            // construction and would throw FormatException if malformed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-008 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Optional Ciphering Suites - TLS_PSK_WITH_3DES_EDE_CBC_SHA",
                TestcaseId = new Guid("DDC9BEF3-8F2A-4884-9E53-17CE671B8322"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // The inherited flag is cleared after the metadata is stored.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // The auto-property holds null while the base constructor runs.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
