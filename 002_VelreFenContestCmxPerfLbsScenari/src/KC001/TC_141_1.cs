/*
 * Sets up a hidden testcase with a metadata record and a module name; nothing else is overridden.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_141_1 : SuplSignalingTestcaseBase
    {
        public TC_141_1()
		{
			// TestcaseVersion is not hard-coded: it is parsed from the build's SemVer string at
			// construction, and Strict style makes any non-conforming string throw. TestcaseId, by
			// contrast, is a fixed Guid.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-141 Test 1",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT2 - SUPL POS session (Immediate session)",
                TestcaseId = new Guid("A0891829-DE2A-4F08-B9AD-FB98EA675F9A"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is left off for this testcase.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This constant module string is shared with all of its siblings here.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
