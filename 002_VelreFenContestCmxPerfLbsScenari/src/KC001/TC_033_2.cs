/*
 * A sealed SUPL signaling test case for emergency services location requests through the H-SLP;
 * the constructor fills metadata for Nr and Lte and switches statistical evaluation off.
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
    ///         <summary>Emergency Services Location Requests (H-SLP)</summary>
    ///     
    /// </summary>
    public sealed class TC_033_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Runs after the base constructor, so Metadata reads null during base construction.
        /// </summary>
        public TC_033_2()
        {
            // The version string is parsed strictly at each construction and throws if it is not
            // strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-033 Test 2",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Emergency Services Location Requests (H-SLP)",
                TestcaseId = new Guid("67B6398A-DE3B-480D-99B7-9C84E8106D84"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied, returning the same literal.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
