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
    /// SUPL POS INIT in the POS SESSION without an SLP SessionID. The SLP just acknowledges the POS by a SUPL POS. 
    /// </summary>
    public sealed class TC_006_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_006_1.
        /// </summary>
        public TC_006_1()
        {
            // EN-DC variant of the case with no SLP session ID, listing both Nr and Lte. Its
            // standalone sibling lists Nr only. The Guid must remain unique and unchanged between
            // builds. The version comes from the build's SemVer string, parsed loosely like every
            // other case here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Session ID with no SLP session ID - 5G EN-DC",
                TestcaseId = new Guid(@"F7AE517E-8764-4FDF-AE81-D8AD8C99C68D"),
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
        /// Same module as all other cases.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
