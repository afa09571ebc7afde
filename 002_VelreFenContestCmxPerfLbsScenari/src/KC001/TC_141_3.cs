/*
 * Sets up a hidden testcase that declares metadata and a module name but adds no logic of its own.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_141_3 : SuplSignalingTestcaseBase
    {
        public TC_141_3()
		{
			// IsVisible is false, and RadioAccessTechnologies holds "Nr,Lte" as a single
			// comma-separated string. The version parse throws if the embedded string fails strict
			// semantic versioning.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-141 Test 3",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT2 - No SUPL POS session (Immediate session)",
                TestcaseId = new Guid("47BA41BB-D2DB-4AEC-B5A1-935AFF4FF299"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is disabled, as it is for the neighbouring testcases.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This returns the same module literal on every call.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
