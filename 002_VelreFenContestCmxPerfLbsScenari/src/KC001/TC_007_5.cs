/*
 * Declares SUPL-2.0-con-007 Test 5 for the SUPL_V2_COMMON_Tests module. The constructor is its
 * only logic: it stores a TestMetadata record over Nr and Lte with IsVisible false, then clears
 * StatisticalEvaluationReqiured.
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
    /// Summary description for TC_007_Test_5.
    /// </summary>
    public sealed class TC_007_5 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_007_5"/> class.
        /// </summary>
        public TC_007_5()
        {
            // The record is built completely before it reaches Metadata. If SemVersion.Parse or
            // the Guid constructor throws, the property stays null and the object is never
            // returned.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-007 Test 5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Alternative H-SLP Addresses - Clearing of old H-SLP address following change of IMSI",
                TestcaseId = new Guid("84DE70F8-B9A7-44D8-B69D-22C3F9554875"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false,
            };

            // Runs only after Metadata has been assigned successfully.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            get;
            // The public setter lets code outside the class swap the record later.
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
