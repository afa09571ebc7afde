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
    public sealed class TC_000_4 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_4.
        /// </summary>
        public TC_000_4()
        {
            // UDP Push delivery, EN-DC variant, so both Nr and Lte are listed. Test 4_B is the
            // standalone counterpart with Nr only. The Guid must remain unique across the
            // catalogue and unchanged between builds. The version is parsed loosely from the
            // build's SemVer string and is the same for every case in the assembly.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - UDP Push - 5G EN-DC",
                TestcaseId = new Guid(@"070D44E0-DB1E-4E02-B8E9-F91E5081F22A"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override holding the metadata built in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared script module. The metadata picks the UDP Push scenario.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
