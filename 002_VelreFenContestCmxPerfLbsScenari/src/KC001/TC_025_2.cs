/*
 * Declares SUPL-2.0-con-025 Test 2, notification and verification based on current location, in
 * which the user denies. It holds only configuration: Metadata and the evaluation flag from the
 * constructor, plus a fixed TcModule, with behavior inherited from SuplSignalingTestcaseBase.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    using System;

    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

    using Semver;

    /// <summary>
    ///     Test Case : SUPL-2.0-con-025 Test 2
    /// </summary>
    public sealed class TC_025_2 : SuplSignalingTestcaseBase
    {
        ///<inheritDoc cref="TestMetadata"/>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Construction parses the version and GUID, so malformed values throw here.
        /// </summary>
        public TC_025_2()
        {
            // The description names the denied-verification outcome, in contrast to con-025 Test
            // 1; IsVisible is false.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-025 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Notification and verification based on current location - User denies the verification",
                TestcaseId = Guid.Parse("24F517FE-0C52-448A-9750-4612A30C03B4"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // No statistical evaluation for this case.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Common module name for the whole package.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
