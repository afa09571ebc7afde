/*
 * Defines the 5G SA form of SUPL-2.0-con-006 Test 2 for SuplSignalingTestcaseBase. The constructor
 * stores a TestMetadata record whose RadioAccessTechnologies is Nr alone and clears
 * StatisticalEvaluationReqiured. TcModule routes the case to SUPL_V2_SLP_INITIATED_Tests.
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
    /// TC_006_Test_2_B - In SLP Session ID set Session ID to an invalid value
    /// </summary>
    public sealed class TC_006_2_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_006_2_B"/> class.
        /// </summary>
        public TC_006_2_B()
        {
            // The Guid constructor parses the literal each time an instance is built, and a
            // malformed literal would throw FormatException at this point. The Nr value is a plain
            // string, unlike the comma-joined Nr,Lte of the sibling case.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 2_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SLP Session ID set Session ID to an invalid value - 5G SA",
                TestcaseId = new Guid("A45C5213-C8CA-41CC-8976-F4A8F9A14381"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true,
            };
            // Cleared on every construction; the member comes from the base class.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            get;
            // The public setter lets callers replace the whole record after construction.
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";

    }
}
