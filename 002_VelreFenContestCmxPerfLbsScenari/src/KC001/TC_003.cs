using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP terminates the POS SESSION with an SET INIT SUPL END containing a STATUS CODE of 
    /// INCORRECT_SET_INIT_USER_CONSENT_1 if the content of the SIP-Push message in TC 000 is incorrectly encoded.
    /// </summary>
    public sealed class TC_003 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_003.
        /// </summary>
        public TC_003()
        {
            // Negative case for SIP Push content. It is hidden and lists Nr and Lte, with no
            // standalone variant among these files. The Guid is its fixed identity and must not be
            // reused by a copy. The version is parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-003",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Incorrect SIP Push message content",
                TestcaseId = new Guid(@"D7BA4A81-4C02-4D3C-84F1-D9CCBA0755AA"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override carrying the metadata set above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared script module for all cases here.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
