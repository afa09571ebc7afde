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
    /// INCORRECT_SET_INIT_USER_CONSENT_1 if the SET ID in the POS Session SET ID extension is invalid. 
    /// </summary>
    public sealed class TC_005_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_005_3.
        /// </summary>
        public TC_005_3()
        {
            // EN-DC negative case for an invalid SET ID, listing both Nr and Lte, with 3_B as its
            // standalone variant. Keep the Guid fixed and unique across the catalogue. The version
            // comes from the build's SemVer string, parsed in loose mode.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-005 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SET Session ID set SET ID to an invalid value - 5G EN-DC",
                TestcaseId = new Guid(@"8F70E549-D0E6-4904-9D80-1520C3001FB5"),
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
        /// Same module as every sibling case.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
