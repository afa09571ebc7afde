/*
 * A sealed SUPL signaling test case for A-GPS SET based positioning over 5G SA, listing only Nr as
 * access technology, with statistical evaluation turned off and a fixed module name.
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
    ///         <summary>Positioning method - A-GPS SET based - 5G SA</summary>
    /// 
    /// </summary>
    public sealed class TC_030_2_B : SuplSignalingTestcaseBase
    {
        public TC_030_2_B()
        {
            // A fixed GUID literal gives every instance the same TestcaseId; SemVersion.Parse
            // throws if the build version fails strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 2_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GPS SET based - 5G SA",
                TestcaseId = new Guid("0B810194-350E-4BE7-8946-ECF60299D65C"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = true
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Overridden as an auto-property, so this class keeps its own backing field.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
