/*
 * Sets up a hidden testcase by filling a metadata record in its constructor and naming its module;
 * nothing else is overridden.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_6 : SuplSignalingTestcaseBase
    {
        public TC_110_6()
		{
			// Strict parsing rejects version strings that are not strict semantic versioning, for
			// example one with a leading zero in a numeric part. IsVisible is false.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 6",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - A-GANSS SET assisted – Galileo",
                TestcaseId = new Guid("09A89821-29A5-4113-B3BD-B38FA81B8866"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            StatisticalEvaluationReqiured = false;
		}

        /// <summary>
        /// The property overrides the base member with its own storage, and the constructor assigns
        /// it before any other member is touched.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
