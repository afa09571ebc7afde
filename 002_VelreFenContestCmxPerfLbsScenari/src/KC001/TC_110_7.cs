/*
 * Sets up a hidden testcase with fixed metadata and module name; all further behaviour comes from
 * SuplSignalingTestcaseBase.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_7 : SuplSignalingTestcaseBase
    {
        public TC_110_7()
		{
			// A new TestMetadata is built for each instance, so two instances do not share one
			// record object. The Guid literal ties every instance to the same id.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 7",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - A-GANSS SET assisted – GLONASS",
                TestcaseId = new Guid("ECD993A7-52F7-4BE2-B4B4-E3C1538D80E8"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // This flag is turned off, as it is in every other testcase shown here.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This returns a literal, and it matches the other testcases here.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
