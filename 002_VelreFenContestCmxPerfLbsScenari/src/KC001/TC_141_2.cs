/*
 * Sets up a hidden testcase by filling a metadata record and naming the module it runs under.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_141_2 : SuplSignalingTestcaseBase
    {
        public TC_141_2()
		{
			// The fields match TC_141_1's except the number, description and Guid. Every
			// construction creates a fresh TestMetadata object.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-141 Test 2",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT2 - SUPL POS session (Triggered session)",
                TestcaseId = new Guid("A5335CF8-F5BB-4B47-918F-8AD5CABEA22D"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // This is switched off after the record has been assigned.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// The module name is fixed and does not vary with instance data.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
