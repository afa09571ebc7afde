using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: SUPL INIT delivery, which processes a correct SUPL INIT sent from the ME. The SUPL INIT is encapsulated in an OMA Push 
    /// Framework (OMA PUSH) message containing an initiated WSP Push header followed by a WSP encoded Push PDU body comprising 
    /// an 'application/vnd.omaloc-supl-init' MIME part. 
    /// </summary>
    public sealed class TC_000_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_1.
        /// </summary>
        public TC_000_1()
        {
            // Every case in this catalogue carries its own fixed TestcaseId, so a copied file must
            // get a new Guid or two cases will share one identity. The version comes from the
            // build's SemVer string, parsed in loose mode, so all cases in the assembly report the
            // same version. This case lists both Nr and Lte and is hidden, unlike its visible
            // siblings.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - OMA Push",
                TestcaseId = new Guid(@"92800F13-56C5-4E94-BDBF-1707AE94FF55"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The base class reads Metadata through this override, and it holds whatever the
        /// constructor assigned.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// The script module name is the same for every case here, so the runner tells them apart
        /// only by the metadata.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
