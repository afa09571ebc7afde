using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test used to verify that the SLP terminates the POS SESSION with an SET INIT SUPL END containing a STATUS CODE of 
    /// INCORRECT_SET_INIT_USER_CONSENT_1 if the POS Session has an invalid SET SessionID. 
    /// </summary>
    public sealed class TC_005_2_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_005_2_B.
        /// </summary>
        public TC_005_2_B()
        {
            // Standalone counterpart of Test 2, listing Nr only. As in its sibling, the licence
            // appears before the technologies, which has no effect. Its Guid differs from the
            // EN-DC case's and must not change. The version is parsed loosely from the build's
            // SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-005 Test 2_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SET Session ID set SET Session ID to an invalid value - 5G SA",
                TestcaseId = new Guid(@"73FFEBCB-71A2-48B1-869D-F1ECA6CF3F84"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = @"Nr",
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
        /// Shared module. The metadata selects the scenario.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
