/*
 * Declares SUPL-2.0-con-020 Test 1, covering no notification and no verification, for the
 * SUPL_V2_SLP_INITIATED_Tests module. The constructor stores a TestMetadata record over Nr and Lte
 * with IsVisible false and clears StatisticalEvaluationReqiured.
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
    /// Summary description for TC_020_Test_1.
    /// </summary>
    public sealed class TC_020_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_020_1"/> class.
        /// </summary>
        public TC_020_1()
        {
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-020 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "No notification and no verification",
                TestcaseId = new Guid("F50DBC1C-6198-4319-8BF5-14E042EB6033"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Cleared on each construction; this class never reads it.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null while the base constructor runs.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
