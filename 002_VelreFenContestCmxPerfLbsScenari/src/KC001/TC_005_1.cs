using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test used to verify that the SLP accepts the POS SESSION which is part of normal SUPL POS INIT SESSION and provides a 
    /// SUPL POS INIT in the POS SESSION with the SET Session ID. The SLP acknowledges the POS and SET Session ID. 
    /// </summary>
    public sealed class TC_005_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_005_1.
        /// </summary>
        public TC_005_1()
        {
            // EN-DC variant of Test 1, listing Nr and Lte, with 1_B as its standalone counterpart.
            // The Guid is the case's fixed identity and must not be copied into a new file
            // unchanged. The version comes from the build's SemVer string, parsed loosely.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-005 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT with Session ID with a plausible SET session ID - 5G EN-DC",
                TestcaseId = new Guid(@"5043DFC8-C94A-4720-BF01-02F953593851"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata held for the base class.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module used by all cases here.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
