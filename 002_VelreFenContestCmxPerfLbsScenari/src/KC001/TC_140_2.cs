/*
 * Sets up a hidden testcase through its constructor-filled metadata and a fixed module name.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_140_2 : SuplSignalingTestcaseBase
    {
        public TC_140_2()
		{
			// This record differs from TC_140_1 only in its number, description and id; the
			// technologies, product, specification and visibility fields are identical.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-140 Test 2",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT1 - Triggered session",
                TestcaseId = new Guid("C23AEB28-E779-4685-A677-C93F1CD03BD7"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // This flag is set to false once Metadata has been assigned.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Each call yields the same literal, with no state involved.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
