using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP accepts the POS SESSION which is part of normal SUPL POS INIT SESSION. 
    /// </summary>
    public sealed class TC_004_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_004_1.
        /// </summary>
        public TC_004_1()
        {
            // EN-DC variant of Test 1, so both Nr and Lte are listed, while the _B case lists Nr
            // only. Its Guid must differ from the sibling's and never change. The version is
            // parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-004 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Correct Session ID - 5G EN-DC",
                TestcaseId = new Guid(@"955C6E3D-18E3-4ACF-BE28-74751E2E5B34"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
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
        /// Same module for every case in the catalogue.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
