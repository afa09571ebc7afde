using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: SUPL INIT delivery, which processes a correct SUPL INIT sent from the ME. The SUPL INIT is encapsulated in an SUPL-TRIGGERED-RESPONSE 
    /// message containing an initiated WSP Push header followed by a WSP encoded Push PDU body comprising an 'application/vnd.omaloc-
    /// supl-init' MIME part. The UDP PUSH is sent to the configured destination SLP port of the SPL as defined in the SUPL 
    /// TRIGGERED SERVICE RESPONSE received from the SLP.
    /// </summary>
    public sealed class TC_000_4_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_4_B.
        /// </summary>
        public TC_000_4_B()
        {
            // Standalone 5G counterpart of Test 4, so only Nr is listed. The description text
            // matches the EN-DC case, and the two cases differ only in number, technologies and
            // Guid. That Guid is fixed and must not collide with any other case. The version is
            // parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 4_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - UDP Push - 5G SA",
                TestcaseId = new Guid(@"5C5A4520-5319-4ABB-BA5A-E06540433315"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata set in the constructor and read by the base class.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as all other cases in the catalogue.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
