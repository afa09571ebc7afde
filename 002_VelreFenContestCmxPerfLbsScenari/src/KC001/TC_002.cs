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
    /// INCORRECT_SET_INIT_USER_CONSENT_1 if the content of the MT SMS message in TC 000 is incorrectly encoded.
    /// </summary>
    public sealed class TC_002 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_002.
        /// </summary>
        public TC_002()
        {
            // Negative case for MT SMS content. It is hidden and lists both Nr and Lte. Its Guid
            // must stay unique and constant, because the Guid identifies the case rather than its
            // number. The version comes from the build's SemVer string, parsed in loose mode like
            // every other case.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-002",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Incorrect MT SMS message content",
                TestcaseId = new Guid(@"DD4863B2-95D9-44B8-B3B0-8A885656E6CB"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata exposed to the framework through this override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as the other cases. Only the metadata differs.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
