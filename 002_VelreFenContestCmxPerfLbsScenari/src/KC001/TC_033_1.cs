/*
 * A sealed SUPL signaling test case for emergency services location requests through the E-SLP,
 * whose constructor builds non-visible metadata and whose TcModule returns a fixed module name.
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
    ///         <summary>Emergency Services Location Requests (E-SLP) </summary>
    ///     
    /// </summary>
    public sealed class TC_033_1 : SuplSignalingTestcaseBase
    {
        public TC_033_1()
        {
            // Every instance gets the same TestcaseId from the GUID literal; SemVersion.Parse
            // throws if the build version is not strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-033 Test 1",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Emergency Services Location Requests (E-SLP)",
                TestcaseId = new Guid("ED561DA0-846B-4949-8F17-DD5A02730CE3"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The public setter lets code outside this class swap the metadata the constructor built.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
