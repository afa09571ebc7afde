/*
 * Declares SUPL-2.0-con-007 Test 3 as data for SuplSignalingTestcaseBase. The constructor sets a
 * TestMetadata record over Nr and Lte with IsVisible false and clears
 * StatisticalEvaluationReqiured. TcModule returns SUPL_V2_COMMON_Tests.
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
    /// Summary description for TC_007_Test_3.
    /// </summary>
    public sealed class TC_007_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_007_3"/> class.
        /// </summary>
        public TC_007_3()
        {
            // RsProductInformation precedes RadioAccessTechnologies here, which changes only when
            // each setter runs. Metadata gets the record after all of them, and a malformed Guid
            // literal would throw before that.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-007 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Alternative H-SLP Addresses - Auto configuration of H-SLP address",
                TestcaseId = new Guid("27638AEB-3835-4B8E-A8DB-6251DE62415F"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = "Nr,Lte",
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Cleared after Metadata is stored, on each construction.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Auto-property with no backing logic, read and written as is.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
