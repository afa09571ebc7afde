/*
 * Declares SUPL-2.0-con-009 Test 3 as data for SuplSignalingTestcaseBase. The constructor fills a
 * TestMetadata record over Nr and Lte with IsVisible false, then clears
 * StatisticalEvaluationReqiured. TcModule returns SUPL_V2_SLP_INITIATED_Tests.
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
    /// Summary description for TC_009_Test_3.
    /// </summary>
    public sealed class TC_009_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_009_3"/> class.
        /// </summary>
        public TC_009_3()
        {
            // The description repeats the shared con-009 text, trailing space included, so only
            // the number and TestcaseId separate this case. A malformed Guid literal would throw
            // here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-009 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Basic SUPL INIT protection ",
                TestcaseId = new Guid("9DBE4D21-F275-4EAD-8FBB-3BC3DC29DB1F"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Set false once the record is stored.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until the constructor assigns it.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
