/*
 * Describes one testcase through a metadata record and a module name; everything else is inherited
 * from SuplSignalingTestcaseBase.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_20 : SuplSignalingTestcaseBase
    {
        public TC_110_20()
		{
			// SemVersion.Parse in Strict style throws if the build's version string is not strict
			// semantic versioning, so construction fails instead of producing a testcase without a
			// version.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 20",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - A-GANSS SET based – GPS and Beidou",
                TestcaseId = new Guid("B340728F-4221-488A-936E-24C8E54071F2"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// The expression body returns the same literal on every call, so the module never depends
        /// on instance state.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
