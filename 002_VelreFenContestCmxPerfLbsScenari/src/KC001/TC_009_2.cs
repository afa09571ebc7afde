/*
 * Declares SUPL-2.0-con-009 Test 2 for the SUPL_V2_SLP_INITIATED_Tests module. The constructor
 * stores a TestMetadata record over Nr and Lte, then sets StatisticalEvaluationReqiured to false
 * without the this. prefix the earlier cases use.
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
    /// Summary description for TC_009_Test_2.
    /// </summary>
    public sealed class TC_009_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_009_2"/> class.
        /// </summary>
        public TC_009_2()
        {
            // The description is identical to the other con-009 tests, so TestcaseNumber and this
            // Guid are what distinguish the case. Strict version parsing throws on non-semantic
            // input.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-009 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Basic SUPL INIT protection ",
                TestcaseId = new Guid("5DB28FFA-751B-471C-BE4D-26FE0784C55C"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Same inherited member as the qualified this. form elsewhere.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null during the base constructor.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
