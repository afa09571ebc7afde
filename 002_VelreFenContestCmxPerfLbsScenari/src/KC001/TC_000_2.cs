using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: SUPL INIT delivery, which processes a correct SUPL INIT sent from the ME. The SUPL INIT is encapsulated in two SMS 
    /// messages containing an SMS-Concatenated header followed by a TP-User-Data part comprising a WSP content part of 
    /// type 'application/vnd.omaloc-supl-init'. 
    /// </summary>
    public sealed class TC_000_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_2.
        /// </summary>
        public TC_000_2()
        {
            // Nr,Lte marks the EN-DC variant, where NR is anchored on LTE. Its _B sibling lists
            // only Nr for standalone 5G and keeps the same test number with a _B suffix. The Guid
            // must stay unique and must not change, because it is this case's fixed identity. The
            // version is parsed loosely from the build's SemVer string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - MT SMS - 5G EN-DC",
                TestcaseId = new Guid(@"2C770933-0F95-40C4-B8B5-7E79251CC896"),
                RadioAccessTechnologies = @"Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Overrides the base property so the framework sees the metadata set in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared module name. The metadata alone selects which scenario the module runs.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
