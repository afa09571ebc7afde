/*
 * A sealed SUPL signaling test case for real time reporting with A-GPS SET assisted positioning,
 * whose constructor builds metadata for Nr and Lte and whose TcModule returns a fixed name.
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
    ///         <summary>Real Time reporting - A-GPS SET assisted</summary>
    ///     
    /// </summary>
    public sealed class TC_040_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Base construction runs first, so Metadata is null there.
        /// </summary>
        public TC_040_1()
        {
            // The version is parsed strictly from GitVersionInformation.SemVer each time, throwing
            // if the string is not strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-040 Test 1",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Real Time reporting - A-GPS SET assisted",
                TestcaseId = new Guid("00302A3E-F4BA-4F21-AF15-51D8D592B5B9"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Returns the same literal on each read.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
