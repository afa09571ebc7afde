/*
 * A sealed SUPL signaling test case named No Position, which fills its metadata for Nr and Lte in
 * the constructor, keeps statistical evaluation off and returns a fixed module name.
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
    ///         <summary>No Position </summary>
    ///     
    /// </summary>
    public sealed class TC_031 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Base construction runs before this body.
        /// </summary>
        public TC_031()
        {
            // Strict parsing of GitVersionInformation.SemVer throws on a non-strict version, so
            // construction fails with it.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-031",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "No Position ",
                TestcaseId = new Guid("E7CCC801-84A4-4BBD-A6FA-F65EFD964869"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// An auto-property override with its own backing field, filled by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
