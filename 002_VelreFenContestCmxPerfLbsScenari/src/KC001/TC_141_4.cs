/*
 * Sets up a hidden testcase through a fixed metadata record and module name; all other behaviour
 * is inherited.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_141_4 : SuplSignalingTestcaseBase
    {
        public TC_141_4()
		{
			// This record matches TC_141_3's apart from its number, description and Guid. The Guid
			// literal stays the same across builds, while the version comes from each build.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-141 Test 4",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT2 - No SUPL POS session (Triggered session)",
                TestcaseId = new Guid("D368118A-E243-436B-8CDE-E533AFC86665"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is set to false once the record has been built.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This is an expression-bodied constant with no dependence on the instance.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
