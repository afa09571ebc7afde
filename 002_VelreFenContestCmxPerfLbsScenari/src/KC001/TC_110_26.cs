/*
 * Supplies metadata and a module name for one testcase; any other behaviour comes unchanged from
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
    public sealed class TC_110_26 : SuplSignalingTestcaseBase
    {
        public TC_110_26()
		{
			// The Guid comes from a fixed literal, so the TestcaseId stays the same across builds
			// and instances, while TestcaseVersion follows whatever version the build embeds.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 26",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - autonomous MBS SET assisted",
                TestcaseId = new Guid("8A1C7134-3B69-4B11-ADE2-A8553D49488D"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            StatisticalEvaluationReqiured = false;
		}

        /// <summary>
        /// The override keeps its own auto-property with a public setter, so the record set in the
        /// constructor can be replaced later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
