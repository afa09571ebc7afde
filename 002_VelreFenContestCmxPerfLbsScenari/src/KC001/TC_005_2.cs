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
    public sealed class TC_005_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_005_2.
        /// </summary>
        public TC_005_2()
        {
            // EN-DC negative case for an invalid SET session ID, listing Nr and Lte. The licence
            // is set before the technologies here, and initializer order makes no difference. The
            // Guid must stay fixed and unique. The version comes from the build's SemVer string,
            // parsed loosely.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-005 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SET Session ID set SET Session ID to an invalid value - 5G EN-DC",
                TestcaseId = new Guid(@"18E8744D-DEBB-4521-B230-E6442881073F"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = @"Nr,Lte",
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata assigned once in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as the other cases.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
