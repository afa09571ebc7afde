/*
 * Declares SUPL-2.0-con-007 Test 2 for the SUPL_V2_COMMON_Tests module. The only behavior is the
 * constructor, which builds a TestMetadata record with IsVisible false over Nr and Lte and then
 * clears StatisticalEvaluationReqiured.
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
    /// Summary description for TC_007_Test_2.
    /// </summary>
    public sealed class TC_007_2 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_007_2"/> class.
        /// </summary>
        public TC_007_2()
        {
            // The description carries ics_HSLP_stored_in_SET and ics_PSK_TLS only as text, and
            // nothing in this class evaluates them. Strict version parsing throws on a value such
            // as v2.1.0, which stops construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-007 Test 2",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Alternative H-SLP Addresses - H-SLP address stored on SET/Test 2: ics_HSLP_stored_in_SET AND ics_PSK_TLS",
                TestcaseId = new Guid("1A2D07F6-944B-4364-A500-4FEDA3658B06"),
                IsVisible = false,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
            };

            // The this. prefix is stylistic, and the same inherited member is written.
            this.StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            // Holds null during the base constructor and until the assignment above completes.
            get;
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_COMMON_Tests";
    }
}
