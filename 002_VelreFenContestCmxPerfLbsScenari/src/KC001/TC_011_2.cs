/*
 * Declares SUPL-2.0-con-011 Test 2, where a lower version is not supported, for the
 * SUPL_V2_SLP_INITIATED_Tests module. The constructor stores a TestMetadata record over Nr and Lte
 * with IsVisible false, then clears StatisticalEvaluationReqiured.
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
    /// Summary description for TC_011_Test_2.
    /// </summary>
    public sealed class TC_011_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_011_2"/> class.
        /// </summary>
        public TC_011_2()
        {
            // The statement that the SET lacks SUPL V1.0 is only description text. Strict version
            // parsing rejects values such as 2 or v2.0.0, which stops construction here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-011 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Unsupported Versions. - Lower Version not supported.  SUPL V1.0 not supported by SET",
                TestcaseId = new Guid("1E9C358B-2380-4514-BB81-A9A8DE59FEE6"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Cleared after Metadata is assigned.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Holds null until this constructor sets it.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
