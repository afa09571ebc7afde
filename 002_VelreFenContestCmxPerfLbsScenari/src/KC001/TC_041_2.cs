/*
 * A sealed SUPL signaling test case for basic quasi real time reporting with A-GPS SET based
 * positioning, whose constructor fills metadata for Nr and Lte and turns statistical evaluation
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
    ///         <summary>Basic Quasi Real Time reporting - A-GPS SET based</summary>
    ///     
    /// </summary>
    public sealed class TC_041_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// The base constructor runs before this body, so any read of Metadata made there sees
        /// null.
        /// </summary>
        public TC_041_2()
        {
            // Strict SemVersion.Parse throws when GitVersionInformation.SemVer is not strict
            // semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-041 Test 2",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Basic Quasi Real Time reporting - A-GPS SET based",
                TestcaseId = new Guid("B53FF65A-2DCB-4D36-96E6-6EE7E8BC4F13"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The override has its own backing field, set by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
