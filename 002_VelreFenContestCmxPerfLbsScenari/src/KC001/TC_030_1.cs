/*
 * Declares SUPL-2.0-con-030 Test 1, the A-GPS SET-assisted positioning case over 5G EN-DC, as
 * configuration alone. The constructor fills Metadata and disables statistical evaluation,
 * TcModule is fixed, and SuplSignalingTestcaseBase supplies the behavior.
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
    ///     Test Case : SUPL-2.0-con-030 Test 1
    /// </summary>
    public sealed class TC_030_1 : SuplSignalingTestcaseBase
    {
        ///<inheritDoc cref="TestMetadata"/>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Eager setup: bad version or GUID text throws during construction.
        /// </summary>
        public TC_030_1()
        {
            // IsVisible is true here, unlike every other case shown in this package, which sets it
            // to false.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GPS SET assisted - 5G EN-DC",
                TestcaseId = Guid.Parse("51A42158-EF86-4FD3-8AF2-0D23BB1B270C"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true,
            };

            // Statistical evaluation stays off despite the case being visible.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Same module name as all other cases here.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
