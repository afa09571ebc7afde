/*
 * Sets up a hidden testcase that carries only its metadata and module name.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    public sealed class TC_110_8 : SuplSignalingTestcaseBase
    {
        public TC_110_8()
		{
			// The version comes from the embedded build version, which must pass strict semantic
			// versioning, or Parse throws inside the constructor. The id is a constant Guid.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "SUPL-2.0-con-110 Test 8",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "Positioning method - A-GANSS SET based – Galileo",
                TestcaseId = new Guid("A91942E6-42FB-4863-B213-55A57C8408DE"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
			};
            // This is assigned after Metadata, so the record already exists when the flag is set.
            StatisticalEvaluationReqiured = false;
		}

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// An expression-bodied constant, so it needs no constructor work.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SET_INITIATED_Tests";
    }
}
