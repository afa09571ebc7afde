using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of a SUPL POS INIT SESSION. 
    /// </summary>
    public sealed class TC_004_1_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_1_B.
        /// </summary>
        public TC_004_1_B()
        {
            // Standalone variant of Test 1, listing Nr only. The description string ends with a
            // trailing space. The Guid must stay unique and fixed. The version comes from the
            // build's SemVer string, parsed loosely.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 1_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G SA ",
                TestcaseId = new Guid(@"C0692B93-2E55-4451-B54B-9B93E6D70356"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override exposing the constructor's metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared module. The test number selects the scenario.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
