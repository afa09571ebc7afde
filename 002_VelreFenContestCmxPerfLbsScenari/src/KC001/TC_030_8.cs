/*
 * A sealed SUPL signaling test case for A-GANSS SET based positioning with Galileo, whose
 * constructor fills non-visible metadata and whose TcModule override returns a fixed module name.
 */
using System;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    /// <summary>
    ///
    ///         <summary>Positioning method - A-GANSS SET based – Galileo</summary>
    /// 
    /// </summary>
    public sealed class TC_030_8 : SuplSignalingTestcaseBase
    {
        public TC_030_8()
        {
            // The version is parsed strictly from GitVersionInformation.SemVer at each
            // construction, so a non-strict string throws; RadioAccessTechnologies lists two
            // comma-separated entries.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 8",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET based – Galileo",
                TestcaseId = new Guid("8B232938-0AF0-4B58-9497-266A3F53A78B"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// This override has its own backing field, set once by the constructor; the public setter
        /// can replace it later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
