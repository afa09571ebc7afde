/*
 * Declares SUPL-2.0-con-010 Test 3, for an SLP supporting SUPL V3.0 and V2.0, as data for
 * SuplSignalingTestcaseBase. The constructor fills the metadata and clears
 * StatisticalEvaluationReqiured, and TcModule returns SUPL_V2_SLP_INITIATED_Tests.
 */
using System;

using Semver;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    /// <summary>
    /// Summary description for TC_010_Test_3.
    /// </summary>
    public sealed class TC_010_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_010_3"/> class.
        /// </summary>
        public TC_010_3()
        {
            // V3.0 and V2.0 appear only in the description; TestcaseVersion is parsed from
            // GitVersionInformation.SemVer. A malformed Guid literal would throw FormatException
            // here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-010 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Compatible Versions - Correct support with SLP supporting SUPL V3.0 and V2.0",
                TestcaseId = new Guid("77C4B13F-DE0D-4B84-A9E0-E0A2BFE2B64F"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Set false on every construction.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until the constructor runs this far.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
