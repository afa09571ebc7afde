/*
 * A sealed SUPL signaling test case for real time reporting with A-GPS SET based positioning; the
 * constructor fills non-visible metadata and clears the statistical evaluation flag.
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
    ///         <summary>Real Time reporting - A-GPS SET based</summary>
    ///     
    /// </summary>
    public sealed class TC_040_2 : SuplSignalingTestcaseBase
    {
        public TC_040_2()
        {
            // Every instance gets the same TestcaseId from the GUID literal; a non-strict build
            // version makes SemVersion.Parse throw during construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-040 Test 2",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Real Time reporting - A-GPS SET based",
                TestcaseId = new Guid("66654055-339C-4CDC-BA30-8AA1716C7E84"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The public setter lets outside code replace the metadata built in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied and holds no state.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
