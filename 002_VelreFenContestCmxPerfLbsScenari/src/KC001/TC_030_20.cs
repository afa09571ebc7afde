/*
 * A sealed SUPL signaling test case for A-GANSS SET based positioning with GPS and Beidou; the
 * constructor builds one metadata object, marked not visible, and turns statistical evaluation
 * off.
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
    ///         <summary>Positioning method - A-GANSS SET based – GPS and Beidou</summary>
    /// 
    /// </summary>
    public sealed class TC_030_20 : SuplSignalingTestcaseBase
    {
        public TC_030_20()
        {
            // Strict SemVersion.Parse rejects a build version that is not strict semantic
            // versioning by throwing, and the GUID literal gives every instance the same
            // TestcaseId.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 20",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET based – GPS and Beidou",
                TestcaseId = new Guid("DE5C6999-2745-4DC9-9C86-5DFC494240BB"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied, so it returns the same literal on every read and holds no state.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
