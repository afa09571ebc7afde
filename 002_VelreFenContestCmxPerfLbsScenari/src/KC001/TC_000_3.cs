using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: SUPL INIT delivery, which processes a correct SUPL INIT sent from the ME. The SUPL INIT is encapsulated in an IMS SIP 
    /// MESSAGE request containing a Multipurpose Internet Mail Extension (MIME) multi-part containing an 
    /// 'application/vnd.omaloc-supl-init' MIME part. The SIP MESSAGE is sent to the configured SIP SMSC on the SLP. 
    /// </summary>
    public sealed class TC_000_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_3.
        /// </summary>
        public TC_000_3()
        {
            // SIP Push delivery case. It lists Nr and Lte but has no separate _B standalone
            // variant among these files. It is hidden from the visible list. Its Guid is its fixed
            // identity and must not be reused. The version is parsed loosely from the build's
            // SemVer string, shared by the whole assembly.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - SIP Push",
                TestcaseId = new Guid(@"D0576CE7-E848-48EE-BCA4-E08AA826CBC7"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Metadata exposed to the base class through this override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Module shared by all cases. Changing it here would send only this case to a different
        /// script.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
