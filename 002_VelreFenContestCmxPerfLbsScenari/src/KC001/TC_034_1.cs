/*
 * A sealed SUPL signaling test case for an emergency location request arriving during a normal
 * SUPL session, with metadata built in the constructor and a fixed module name from TcModule.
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
    ///         <summary>Emergency Services Locations Request - Interaction with normal SUPL session (Emergency during Normal)</summary>
    /// 
    /// </summary>
    public sealed class TC_034_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// The base constructor runs before this body, so Metadata is null until the assignment
        /// below, and strict SemVersion.Parse there throws on a non-strict build version.
        /// </summary>
        public TC_034_1()
        {
            // TestcaseNumber reads "SUPL-2.0-con-034 Test 1", which sets this case apart from
            // TC_033_1.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-034 Test 1",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = "Emergency Services Locations Request - Interaction with normal SUPL session (Emergency during Normal)",
                TestcaseId = new Guid("52A81917-A2DD-4CAB-9EBC-6E05529AD08D"),
                RadioAccessTechnologies = "Nr,Lte", 
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3, //Specification document information
                IsVisible = false
            };
            
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// The override keeps its own backing field; the public setter lets outside code replace
        /// the object built here.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
