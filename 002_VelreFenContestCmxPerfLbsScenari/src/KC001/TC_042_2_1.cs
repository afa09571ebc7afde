/*
 * A sealed SUPL signaling test case for basic batch reporting with A-GPS SET based positioning;
 * its TestcaseNumber names case 1 of test 2, and TcModule returns a fixed module name.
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
    ///         <summary>Basic Batch reporting - A-GPS SET based</summary>
    ///     
    /// </summary>
    public sealed class TC_042_2_1 : SuplSignalingTestcaseBase
    {
        public TC_042_2_1()
        {
            // The GUID literal gives every instance the same TestcaseId, and strict parsing of the
            // build version throws on a non-strict string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-042 Test 2 Case 1",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Basic Batch reporting - A-GPS SET based",
                TestcaseId = new Guid("44B21FD0-644C-44DB-99CB-645A004B7159"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Base code reading Metadata through this override gets the object the constructor stored,
        /// unless the public setter replaced it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
