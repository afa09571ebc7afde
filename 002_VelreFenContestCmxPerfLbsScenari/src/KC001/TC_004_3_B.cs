using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of the SUPL POS INIT SESSION and provides a 
    /// SUPL POS INIT in the POS SESSION. The SLP acknowledges the POS by a SUPL POS before previous Push or SMS SUPL POS 
    /// INIT or POS-SESSION-INIT timer expiry. 
    /// </summary>
    public sealed class TC_004_3_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_3_B.
        /// </summary>
        public TC_004_3_B()
        {
            // Standalone variant of Test 3, listing Nr only. It shares its description with the
            // other standalone Test 004 cases, so its identity rests on the test number and this
            // fixed Guid. The version is parsed loosely from the build's SemVer string, shared by
            // the assembly.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 3_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G SA",
                TestcaseId = new Guid(@"23638441-B6AA-41A3-81BB-2D9BC01BCC6C"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override returning the constructor-assigned metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared module. The metadata selects the variant.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
