/*
 * Registers SUPL-2.0-con-007 Test 1 as data for SuplSignalingTestcaseBase. Unlike the con-006
 * cases, it routes to the SUPL_V2_COMMON_Tests module and sets IsVisible false. The constructor
 * also clears StatisticalEvaluationReqiured.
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
    /// Summary description for TC_007_Test_1.
    /// </summary>
    public sealed class TC_007_1 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_007_1"/> class.
        /// </summary>
        public TC_007_1()
        {
            // Members are assigned in the order written, so IsVisible is set before
            // RadioAccessTechnologies here. Metadata only receives the record after every member
            // is set, and a parse failure in the version or Guid leaves it null.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-007 Test 1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Alternative H-SLP Addresses - H-SLP address stored on UICC",
                TestcaseId = new Guid("EB9E965C-10B8-4F8F-AD71-7C09973D3D56"),
                IsVisible = false,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
            };

            // The this. prefix only qualifies the inherited member; it assigns the same property
            // as the unqualified form.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Null until this constructor's first statement runs.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
