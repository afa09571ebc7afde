/*
 * Supplies metadata and a module name for one testcase; unlike most of its siblings, this one is
 * marked visible.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_3 : SuplSignalingTestcaseBase
    {
        public TC_110_3()
		{
			// IsVisible is true here, whereas most neighbouring testcases set it to false.
			// RadioAccessTechnologies lists both technologies as a single comma-separated string.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 3",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - Autonomous GPS - 5G EN-DC",
                TestcaseId = new Guid("2C80F894-C8B6-4A89-8357-06DE1EFD8EF4"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
			};
            // This flag is set after Metadata, and both are set only in the constructor.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This is the same module string the other testcases here return.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
