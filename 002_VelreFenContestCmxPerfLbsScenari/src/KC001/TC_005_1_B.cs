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
    public sealed class TC_005_1_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_005_1_B.
        /// </summary>
        public TC_005_1_B()
        {
            // Standalone variant of Test 1, listing Nr only. Apart from the technologies, the
            // number suffix and the Guid, it matches the EN-DC case. The Guid must stay unique and
            // constant. The version is parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-005 Test 1_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT with Session ID with a plausible SET session ID - 5G SA",
                TestcaseId = new Guid(@"6F70E2BD-2A4A-483D-BC77-39A03921C131"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override exposing the metadata built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared script module name.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
