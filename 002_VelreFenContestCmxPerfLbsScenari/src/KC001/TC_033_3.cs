/*
 * A sealed SUPL signaling test case for emergency services location requests through the default
 * E-SLP, whose constructor sets non-visible metadata and clears the statistical evaluation flag.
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
    ///         <summary>Emergency Services Location Requests (default E-SLP)</summary>
    ///     
    /// </summary>
    public sealed class TC_033_3 : SuplSignalingTestcaseBase
    {
        public TC_033_3()
        {
            // The fixed GUID literal gives every instance the same TestcaseId, and a version
            // string breaking strict semantic versioning makes Parse throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-033 Test 3",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Emergency Services Location Requests (default E-SLP)",
                TestcaseId = new Guid("8438776C-0323-4351-9742-F05D1823C9BC"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The override keeps its own backing field, so base code reading Metadata through the
        /// property gets the object stored here.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
