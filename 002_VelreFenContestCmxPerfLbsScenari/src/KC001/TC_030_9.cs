/*
 * A sealed SUPL signaling test case for A-GANSS SET based positioning with GLONASS; the
 * constructor sets its metadata for Nr and Lte and turns statistical evaluation off.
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
    ///         <summary>Positioning method - A-GANSS SET based – GLONASS</summary>
    /// 
    /// </summary>
    public sealed class TC_030_9 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// The base constructor runs before this body, so any read of Metadata made there sees
        /// null.
        /// </summary>
        public TC_030_9()
        {
            // The GUID literal fixes TestcaseId for every instance; strict SemVersion.Parse throws
            // on a non-strict version string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 9",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET based – GLONASS",
                TestcaseId = new Guid("94BDB342-9AAC-4818-A021-C2A50EAA785B"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Returns the same literal each time.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
