/*
 * Sets up a hidden testcase using only metadata and a module name, and it inherits everything
 * else.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_140_1 : SuplSignalingTestcaseBase
    {
        public TC_140_1()
		{
			// The Guid constructor parses the hyphenated literal when the object is created, and
			// TestcaseVersion is parsed from the build version in Strict style, which throws if
			// that string is not valid.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-140 Test 1",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Timeout UT1 - Immediate session",
                TestcaseId = new Guid("46763184-340E-4E6A-A04D-679AEA4BD47E"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // Statistical evaluation is switched off for this testcase.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// The override returns the same constant that the rest of this package uses.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
