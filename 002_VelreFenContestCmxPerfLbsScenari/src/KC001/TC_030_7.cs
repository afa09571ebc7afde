/*
 * A sealed SUPL signaling test case for A-GANSS SET assisted positioning with GLONASS; the
 * constructor builds one metadata object with Nr and Lte and switches statistical evaluation off.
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
    ///         <summary>Positioning method - A-GANSS SET assisted – GLONASS</summary>
    /// 
    /// </summary>
    public sealed class TC_030_7 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Runs after the base constructor has finished.
        /// </summary>
        public TC_030_7()
        {
            // The fixed GUID literal makes every instance report the same TestcaseId; a build
            // version that is not strict semantic versioning makes Parse throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 7",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET assisted – GLONASS",
                TestcaseId = new Guid("7943B1E5-13A0-4FA5-93AB-3179AFE4A07B"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied, returning the same literal on each read.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
