/*
 * A sealed SUPL signaling test case for autonomous GPS positioning over 5G EN-DC; its constructor
 * builds metadata naming Nr and Lte as access technologies and clears the statistical evaluation
 * flag.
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
    ///         <summary>Positioning method - Autonomous GPS - 5G EN-DC</summary>
    /// 
    /// </summary>
    public sealed class TC_030_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Since the base constructor runs first, Metadata is still null during base construction.
        /// </summary>
        public TC_030_3()
        {
            // Strict parsing of GitVersionInformation.SemVer throws when the string breaks strict
            // semantic versioning, so construction fails with it.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 3",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - Autonomous GPS - 5G EN-DC",
                TestcaseId = new Guid("3578A1E4-AA91-4B93-A05A-0647E016EA34"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = true
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied; the same literal is returned each time.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
