/*
 * A sealed SUPL signaling test case for A-GPS SET based positioning over 5G EN-DC, listing Nr and
 * Lte as access technologies and returning a fixed module name from TcModule.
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
    ///         <summary>Positioning method - A-GPS SET based - 5G EN-DC</summary>
    /// 
    /// </summary>
    public sealed class TC_030_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Runs after the base constructor, so Metadata is null until the assignment below
        /// completes, and strict SemVersion.Parse below throws on a non-strict build version.
        /// </summary>
        public TC_030_2()
        {
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 2",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GPS SET based - 5G EN-DC",
                TestcaseId = new Guid("7CC2615B-6071-49FA-A5D9-2CA6D123D427"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = true
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The public setter lets code outside this class replace the object built in the
        /// constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
