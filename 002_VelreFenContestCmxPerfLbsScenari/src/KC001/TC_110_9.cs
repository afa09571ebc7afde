/*
 * Sets up a hidden testcase through a constructor-built metadata record and a fixed module name.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_9 : SuplSignalingTestcaseBase
    {
        public TC_110_9()
		{
			// RadioAccessTechnologies packs two values into one comma-separated string, "Nr,Lte".
			// IsVisible is false, which sets this testcase apart from the visible ones in TC_110_3
			// and TC_110_3_B.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 9",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - A-GANSS SET based – GLONASS",
                TestcaseId = new Guid("833F8F7D-356D-43DC-BD1C-186F5B5ED28D"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is disabled here, the same as for the sibling testcases.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This returns the same module literal as its siblings.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
