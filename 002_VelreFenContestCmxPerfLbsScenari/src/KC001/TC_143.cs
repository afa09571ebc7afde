/*
 * Sets up a hidden testcase whose metadata number has no "Test" suffix, unlike its siblings here.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_143 : SuplSignalingTestcaseBase
    {
        public TC_143()
		{
			// TestcaseNumber is just "SUPL-2.0-con-143" with no test index. The version parse
			// still throws if the build string fails strict semantic versioning.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-143",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT7",
                TestcaseId = new Guid("B00A39CA-26CB-4A06-B55E-DA61A978DE96"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // This flag is set to false, the same as for every other testcase shown.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This returns the shared module literal.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
