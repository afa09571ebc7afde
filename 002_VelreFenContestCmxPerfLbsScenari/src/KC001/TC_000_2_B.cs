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
    public sealed class TC_000_2_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_000_2_B.
        /// </summary>
        public TC_000_2_B()
        {
            // Standalone 5G variant of Test 2, so the only technology listed is Nr. The
            // description still names the two-SMS encapsulation that it shares with the EN-DC
            // case. Its Guid differs from the EN-DC sibling's and must stay fixed. The version
            // comes from the build's SemVer string, parsed in loose mode.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-000 Test 2_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "SUPL INIT delivery - MT SMS - 5G SA",
                TestcaseId = new Guid(@"FE847A08-1C86-4DFE-A27C-3C60023C36F2"),
                RadioAccessTechnologies = @"Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Backing metadata, assigned once in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Same module as every other case here. The test number and technologies select the
        /// variant.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
