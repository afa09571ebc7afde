/*
 * Declares SUPL-2.0-con-030 Test 12 Case 1, A-GANSS preferred methods, as a configuration-only
 * test case. It has the same description as Case 2, so number and GUID identify it; the
 * constructor, fixed TcModule and inherited behavior follow the package pattern.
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
    ///     Test Case : SUPL-2.0-con-030 Test 12 Case 1
    /// </summary>
    public sealed class TC_030_12_1 : SuplSignalingTestcaseBase
    {
        ///<inheritDoc cref="TestMetadata"/>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Version and GUID parsing run here and throw on invalid text.
        /// </summary>
        public TC_030_12_1()
        {
            // Strict parsing requires a full major.minor.patch build version; the product,
            // technologies and specification match the other con-030 cases.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 12 Case 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS Preferred methods",
                TestcaseId = Guid.Parse("72143F0D-60A5-4595-BDFC-31578B0E7662"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = "Nr,Lte",
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Statistical evaluation is disabled.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Module name shared across the package.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
