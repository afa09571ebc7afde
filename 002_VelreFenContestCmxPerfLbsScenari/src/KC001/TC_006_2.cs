/*
 * Defines one SUPL 2.0 test case as data for SuplSignalingTestcaseBase. The constructor fills a
 * TestMetadata record and clears StatisticalEvaluationReqiured, and TcModule selects
 * SUPL_V2_SLP_INITIATED_Tests. The record lists both Nr and Lte.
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
    /// TC_006_Test_2 - In SLP Session ID set Session ID to an invalid value
    /// </summary>
    public sealed class TC_006_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_006_2"/> class.
        /// </summary>
        public TC_006_2()
        {
            // Strict parsing throws if GitVersionInformation.SemVer is not a full semantic
            // version. For example, 1.4.0 parses, but v1.4 makes this constructor throw before
            // Metadata is assigned.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SLP Session ID set Session ID to an invalid value - 5G EN-DC",
                TestcaseId = new Guid("52DFB716-18E1-4F83-8DE6-64A5663C5BCF"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true,
            };
            // Written once here; nothing in this class reads it back.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Holds null until the constructor body assigns it, including while the base
            // constructor runs.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";

    }
}
