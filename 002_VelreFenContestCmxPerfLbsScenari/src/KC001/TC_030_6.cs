/*
 * A sealed SUPL signaling test case for A-GANSS SET assisted positioning with Galileo, whose
 * constructor fills non-visible metadata for Nr and Lte and turns statistical evaluation off.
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
    ///         <summary>Positioning method - A-GANSS SET assisted – Galileo</summary>
    ///     
    /// </summary>
    public sealed class TC_030_6 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Base construction runs before this body, so Metadata is null until the assignment below.
        /// </summary>
        public TC_030_6()
        {
            // SemVersion.Parse with strict style throws if the build's version string is not
            // strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 6",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GANSS SET assisted – Galileo",
                TestcaseId = new Guid("D52AC7AF-BFF6-4B48-A87C-3007D7509244"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The override keeps its own backing field.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
