using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test used to verify that the SLP accepts the POS SESSION which is part of the SUPL POS INIT SESSION and provides a SUPL 
    /// POS INIT in the POS SESSION without an SLP SessionID. The SLP just acknowledges the POS by a SUPL POS. 
    /// </summary>
    public sealed class TC_006_1_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_006_1_B.
        /// </summary>
        public TC_006_1_B()
        {
            // Standalone variant of the case with no SLP session ID, listing Nr only. It shares
            // its description pattern with the EN-DC case, so the Guid and test number are what
            // identify it. The Guid must not change. The version is parsed loosely from the
            // build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 1_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Session ID with no SLP session ID - 5G SA",
                TestcaseId = new Guid(@"A05571E5-CD8B-444F-BE9F-EDD65255D145"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override returning the metadata set in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared module. The metadata selects this scenario.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
