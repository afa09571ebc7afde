/*
 * Describes the 5G SA form of SUPL-2.0-con-006 Test 3. It uses the same module and flag as the
 * Nr,Lte variant, but its TestMetadata lists only Nr and carries its own TestcaseId, set once in
 * the constructor.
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
    /// TC_006_Test_3_B - In SLP Session ID set SLP ID to an invalid value.
    /// </summary>
    public sealed class TC_006_3_B : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_006_3_B"/> class.
        /// </summary>
        public TC_006_3_B()
        {
            // IsVisible is true here, as in each con-006 case shown. The con-007 and later cases
            // set it false.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 3_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SLP Session ID set SLP ID to an invalid value - 5G SA",
                TestcaseId = new Guid("92639DB4-830E-4F79-A4A0-A1683AA9AD60"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true,
            };
            // Assigned false on each construction of the object.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata
        {
            get;
            // The setter is public, so callers can replace the record after construction.
            set;
        }

        /// <inheritdoc />
        protected override string TcModule => "SUPL_V2_SLP_INITIATED_Tests";
    }
}
