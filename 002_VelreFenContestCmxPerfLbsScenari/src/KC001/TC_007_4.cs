/*
 * Declares SUPL-2.0-con-007 Test 4, about auto-configuring the H-SLP address after authentication
 * failure, as data for SuplSignalingTestcaseBase. The constructor builds the metadata and clears
 * StatisticalEvaluationReqiured, and TcModule names SUPL_V2_COMMON_Tests.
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
    /// Summary description for TC_007_Test_4.
    /// </summary>
    public sealed class TC_007_4 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_007_4"/> class.
        /// </summary>
        public TC_007_4()
        {
            // Strict parsing of GitVersionInformation.SemVer accepts 2.0.3 but throws on 2.0 or a
            // leading v, which aborts construction before Metadata is assigned.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-007 Test 4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Alternative H-SLP Addresses - Auto configuration of H-SLP address following authentication failure",
                TestcaseId = new Guid("52F27C68-D185-496B-B6A7-588A7A8F3E96"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // The inherited flag is set false; this class never reads it.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until the constructor stores the record.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
