using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of normal SUPL POS INIT SESSION which has been 
    /// initiated by the ME due to an Always Trigger. 
    /// </summary>
    public sealed class TC_004_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_2.
        /// </summary>
        public TC_004_2()
        {
            // Always-trigger EN-DC variant, listing both Nr and Lte. Its description matches Test
            // 1's except for a trailing space, so descriptions do not tell these cases apart, and
            // the Guid does. The version is parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G EN-DC ",
                TestcaseId = new Guid(@"32C16983-1B76-497E-80E0-2A973C8E2B67"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata read by the base class through this override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as all sibling cases.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
