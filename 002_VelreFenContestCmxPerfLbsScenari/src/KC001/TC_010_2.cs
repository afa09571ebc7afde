/*
 * Declares SUPL-2.0-con-010 Test 2, covering lower SUPL 2.X.X versions, for the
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
    /// Summary description for TC_010_Test_2.
    /// </summary>
    public sealed class TC_010_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_010_2"/> class.
        /// </summary>
        public TC_010_2()
        {
            // The SUPL versions named here are description text, separate from TestcaseVersion.
            // That value is parsed strictly, so a non-semantic GitVersionInformation.SemVer throws
            // and no instance is produced.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-010 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Compatible Versions - Support for lower versions of SUPL 2.X.X; Test 2: Support for lower versions of SUPL V2.X.X.",
                TestcaseId = new Guid("F265B5DE-88D1-4448-99D8-11CFA449810D"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Cleared after the metadata is stored.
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
