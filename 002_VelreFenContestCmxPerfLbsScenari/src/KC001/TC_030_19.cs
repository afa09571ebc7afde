/*
 * A sealed SUPL signaling test case for A-GANSS SET assisted positioning with GPS and Beidou,
 * whose constructor builds its metadata and whose TcModule override returns a fixed module name.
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
    ///         <summary>Positioning method - A-GANSS SET assisted – GPS and Beidou</summary>
    /// 
    /// </summary>
    public sealed class TC_030_19 : SuplSignalingTestcaseBase
    {
        public TC_030_19()
        {
            // The TestcaseId comes from a fixed GUID literal, so every instance reports the same
            // id; RadioAccessTechnologies holds two comma-separated entries with no spaces.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 19",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET assisted – GPS and Beidou",
                TestcaseId = new Guid("E3CCEC9B-B167-4DD6-9AFC-E4F5250D4053"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Overriding the auto-property gives this class its own backing field, which the
        /// constructor fills.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
