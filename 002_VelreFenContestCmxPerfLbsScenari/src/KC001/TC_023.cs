/*
 * Declares SUPL-2.0-con-023, the privacy override case, purely as data. The constructor fills
 * Metadata and clears StatisticalEvaluationReqiured, TcModule returns the package-wide module
 * name, and all other behavior is inherited from SuplSignalingTestcaseBase.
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
    ///     Test Case : SUPL-2.0-con-023
    /// </summary>
    public sealed class TC_023 : SuplSignalingTestcaseBase
    {
        ///<inheritDoc cref="TestMetadata"/>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Parsing runs during construction, so invalid values surface when the case is created.
        /// </summary>
        public TC_023()
        {
            // The version string is read from GitVersionInformation and parsed strictly;
            // RadioAccessTechnologies lists Nr and Lte in a single comma-separated string.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-023",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Privacy override",
                TestcaseId = Guid.Parse("46D95FCF-22A6-46D1-83DE-892F81AE8F32"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Statistical evaluation is disabled.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Fixed module name, common to the package.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
