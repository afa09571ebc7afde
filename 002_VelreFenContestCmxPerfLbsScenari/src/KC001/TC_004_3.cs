using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of normal SUPL POS INIT SESSION and provides a 
    /// SUPL POS INIT in the POS SESSION. The SLP acknowledges the POS by a SUPL POS before previous Push or SMS SUPL POS INIT 
    /// or POS-SESSION-INIT timer expiry
    /// </summary>
    public sealed class TC_004_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_3.
        /// </summary>
        public TC_004_3()
        {
            // EN-DC variant of Test 3, listing both Nr and Lte. Its description repeats Test 1's
            // exactly, so only the test number and Guid identify this case. Keep the Guid unique
            // and unchanged between builds. The version is parsed loosely from the build's SemVer
            // string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G EN-DC",
                TestcaseId = new Guid(@"6DCF006B-AE18-4B0D-AE66-4C495D1429FD"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata exposed to the framework.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as every other case.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
