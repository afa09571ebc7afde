/*
 * Sets up a hidden testcase with constructor-built metadata and a fixed module name.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_142_1 : SuplSignalingTestcaseBase
    {
        public TC_142_1()
		{
			// TestcaseVersion is derived from the build version under Strict rules, so a malformed
			// version string stops construction with an exception. The other fields are literals.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-142 Test 1",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT3 - Immediate session",
                TestcaseId = new Guid("0EA05175-4A92-4C7B-BD8A-3C1F1F179099"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is turned off for this testcase.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This is the same module string the other testcases in the package return.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
