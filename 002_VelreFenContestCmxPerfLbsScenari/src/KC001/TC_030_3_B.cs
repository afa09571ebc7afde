/*
 * A sealed SUPL signaling test case for autonomous GPS positioning over 5G SA, which lists the one
 * access technology Nr, marks itself visible and returns a fixed module name.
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
    ///         <summary>Positioning method - Autonomous GPS - 5G SA</summary>
    /// 
    /// </summary>
    public sealed class TC_030_3_B : SuplSignalingTestcaseBase
    {
        public TC_030_3_B()
        {
            // The GUID literal gives every instance the same TestcaseId, and strict
            // SemVersion.Parse throws on a non-strict build version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 3_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - Autonomous GPS - 5G SA",
                TestcaseId = new Guid("5CE163CD-D1D2-4721-A53B-059E92D56CED"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = true
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The public setter lets outside code replace the object the constructor built.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Holds no state and returns the same literal on each read.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
