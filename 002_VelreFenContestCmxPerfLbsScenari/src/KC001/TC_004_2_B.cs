using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of a SUPL POS INIT SESSION which has been 
    /// initiated by the ME due to an Always Trigger. 
    /// </summary>
    public sealed class TC_004_2_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_2_B.
        /// </summary>
        public TC_004_2_B()
        {
            // Standalone counterpart of Test 2, listing Nr only. Its description is the same as
            // Test 1_B's, so the test number and Guid are what distinguish them. The Guid must
            // remain fixed. The version comes from the build's SemVer string, parsed in loose
            // mode.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 2_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G SA",
                TestcaseId = new Guid(@"FDE3698A-8D49-477F-B386-DDA5E6239E64"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override holding the metadata set in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared script module name.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
