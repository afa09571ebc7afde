/*
 * Declares SUPL-2.0-con-012, about incorrect UDP message content, as data for
 * SuplSignalingTestcaseBase. The constructor builds a TestMetadata record over Nr and Lte with
 * IsVisible false and clears StatisticalEvaluationReqiured. TcModule returns
 * SUPL_V2_SLP_INITIATED_Tests.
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
    /// Summary description for TC_012.
    /// </summary>
    public sealed class TC_012 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_012"/> class.
        /// </summary>
        public TC_012()
        {
            // Unlike the other cases, the number has no Test suffix, and the description keeps a
            // trailing space. Exact comparisons on either string must match them as written.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-012",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Incorrect UDP message content ",
                TestcaseId = new Guid("205B3D27-C943-44FC-91AB-395C0D00A85D"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Set false after the metadata is stored.
            this.StatisticalEvaluationReqiured = false;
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
