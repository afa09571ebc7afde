/*
 * A sealed SUPL signaling test case for A-GPS SET assisted positioning over 5G SA; its constructor
 * sets the metadata, listing the single access technology Nr, and clears the statistical
 * evaluation flag.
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
    ///         <summary>Positioning method - A-GPS SET assisted - 5G SA</summary>
    /// 
    /// </summary>
    public sealed class TC_030_1_B : SuplSignalingTestcaseBase
    {
        public TC_030_1_B()
        {
            // The version is parsed from the build's GitVersionInformation.SemVer on every
            // construction, and strict parsing throws if that string is not strict semantic
            // versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-030 Test 1_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Positioning method - A-GPS SET assisted - 5G SA",
                TestcaseId = new Guid("8D5F0C98-215E-4FCA-9408-8A0A883E3EF9"),
                RadioAccessTechnologies = "Nr", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = true
            };
            
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Expression-bodied, so it returns the same literal on each read.
        /// </summary>
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
