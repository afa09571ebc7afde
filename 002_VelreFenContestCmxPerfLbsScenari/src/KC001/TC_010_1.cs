/*
 * Declares SUPL-2.0-con-010 Test 1, covering support for higher SUPL 2.X.X versions, as data for
 * SuplSignalingTestcaseBase. The constructor builds the metadata and clears
 * StatisticalEvaluationReqiured, and TcModule gives SUPL_V2_SLP_INITIATED_Tests.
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
    /// Summary description for TC_010_Test_1.
    /// </summary>
    public sealed class TC_010_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_010_1"/> class.
        /// </summary>
        public TC_010_1()
        {
            // The version numbers in the description are text only; the parsed TestcaseVersion
            // comes from GitVersionInformation.SemVer and has no link to them.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-010 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Compatible Versions - Support for higher versions of  SUPL 2.X.X",
                TestcaseId = new Guid("F862D66A-F4A6-44D0-985A-227AFDBA82CE"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // The inherited flag is set false on each construction.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until the assignment above.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
