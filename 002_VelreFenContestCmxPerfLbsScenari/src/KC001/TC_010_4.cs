/*
 * Declares SUPL-2.0-con-010 Test 4 for the SUPL_V2_SLP_INITIATED_Tests module. The constructor
 * builds a TestMetadata record describing an SLP with SUPL V1.0 only, over Nr and Lte with
 * IsVisible false, and clears StatisticalEvaluationReqiured.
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
    /// Summary description for TC_010_Test_4.
    /// </summary>
    public sealed class TC_010_4 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_010_4"/> class.
        /// </summary>
        public TC_010_4()
        {
            // The SUPL V1.0 mention is description text only. Strict parsing of
            // GitVersionInformation.SemVer accepts 1.0.0 but rejects 1.0, which would throw before
            // Metadata is set.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-010 Test 4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Compatible Versions - Correct support with SLP supporting SUPL V1.0 only. SUPL V1.0 supported by SET",
                TestcaseId = new Guid("12A04589-7AAD-4471-8D23-A1F7AC8AB753"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // The inherited flag is cleared after the record is stored.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until assigned.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
