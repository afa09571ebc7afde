/*
 * A sealed SUPL signaling test case for A-GANSS SET based positioning with Beidou: the constructor
 * fills one metadata object and turns statistical evaluation off, and TcModule returns a fixed
 * module name.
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
    ///         <summary>Positioning method - A-GANSS SET based – Beidou</summary>
    /// 
    /// </summary>
    public sealed class TC_030_18 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// The base constructor runs before this body, so any read of Metadata made there still
        /// sees null.
        /// </summary>
        public TC_030_18()
        {
            // SemVersion.Parse in strict style throws on a version string that breaks strict
            // semantic versioning, so a bad build version makes construction fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 18",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET based – Beidou",
                TestcaseId = new Guid("EB75EC91-9A35-45ED-8294-7D2481EB5A89"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = "Nr,Lte", 
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
