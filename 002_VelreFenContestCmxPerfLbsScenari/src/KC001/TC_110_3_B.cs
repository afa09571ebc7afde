/*
 * Supplies metadata and a module name for one visible testcase whose technology string names only
 * Nr.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_3_B : SuplSignalingTestcaseBase
    {
        public TC_110_3_B()
		{
			// RadioAccessTechnologies is just "Nr" with no comma, unlike the "Nr,Lte" value in
			// TC_110_3, whose record differs from this one only in number, description, id and
			// this field.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 3_B",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - Autonomous GPS - 5G SA",
                TestcaseId = new Guid("648E83BD-CFEA-44F2-928F-4CD3C8221EC3"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
			};
            // Statistical evaluation is switched off for this testcase, the same as for its
            // siblings.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// This override returns a constant, so every instance reports the same module.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
