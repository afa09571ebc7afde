/*
 * A sealed SUPL signaling test case for a normal SUPL session request arriving during an emergency
 * location session; the constructor fills non-visible metadata and turns statistical evaluation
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
    ///         <summary>Emergency Services Locations Request - Interaction with normal SUPL session (Normal during Emergency)</summary>
    /// 
    /// </summary>
    public sealed class TC_034_2 : SuplSignalingTestcaseBase
    {
        public TC_034_2()
        {
            // SemVersion.Parse in strict style throws on a build version that is not strict
            // semantic versioning, and the GUID literal fixes TestcaseId for every instance.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-034 Test 2",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Emergency Services Locations Request - Interaction with normal SUPL session (Normal during Emergency)",
                TestcaseId = new Guid("FCA1DDC3-19B0-4204-9684-99DEF0920AF9"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Overriding the auto-property gives this class its own backing field, filled by the
        /// constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
