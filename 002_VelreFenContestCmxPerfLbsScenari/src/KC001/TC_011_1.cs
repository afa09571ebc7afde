/*
 * Declares SUPL-2.0-con-011 Test 1, where a higher version is not supported, as data for
 * SuplSignalingTestcaseBase. The constructor fills the metadata and clears
 * StatisticalEvaluationReqiured, and TcModule returns SUPL_V2_SLP_INITIATED_Tests.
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
    /// Summary description for TC_011_Test_1.
    /// </summary>
    public sealed class TC_011_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_011_1"/> class.
        /// </summary>
        public TC_011_1()
        {
            // The record is complete before it is assigned. If SemVersion.Parse or the Guid
            // constructor throws, Metadata stays null and construction fails.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-011 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Unsupported Versions. - Higher Version not supported",
                TestcaseId = new Guid("FF6738B8-CAE9-40B4-AA02-A81E367CF8F4"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Set false once per construction.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null during the base constructor.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
