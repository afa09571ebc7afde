/*
 * A sealed SUPL signaling test case for autonomous MBS SET assisted positioning, whose constructor
 * fills its metadata with Nr and Lte as access technologies and which overrides TcModule with a
 * fixed name.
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
    ///         <summary>Positioning method - autonomous MBS SET assisted</summary>
    /// 
    /// </summary>
    public sealed class TC_030_26 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Base class construction finishes before this body, so Metadata reads null there.
        /// </summary>
        public TC_030_26()
        {
            // The version comes from GitVersionInformation.SemVer at each construction; strict
            // parsing throws on anything but strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 26",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - autonomous MBS SET assisted",
                TestcaseId = new Guid("3B157D18-73AD-4BD5-87CC-BAB0040F62AB"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The override keeps its own backing field, filled by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
