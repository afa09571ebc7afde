/*
 * Describes SUPL-2.0-con-006 Test 3 over Nr and Lte as a data-only subclass of
 * SuplSignalingTestcaseBase. Construction builds the metadata and clears
 * StatisticalEvaluationReqiured, while TcModule always answers SUPL_V2_SLP_INITIATED_Tests.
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
    /// TC_006_Test_3 - In SLP Session ID set SLP ID to an invalid value.
    /// </summary>
    public sealed class TC_006_3 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC_006_3"/> class.
        /// </summary>
        public TC_006_3()
        {
            // The version comes from the same GitVersionInformation.SemVer that the sibling cases
            // read. Strict parsing rejects a string such as 1.4 that lacks a patch part.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-006 Test 3",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "In SLP Session ID set SLP ID to an invalid value - 5G EN-DC",
                TestcaseId = new Guid("DDF810F0-F8A8-4A8F-9EB8-64DB41E9CA71"),
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = ProductsSupl.KC141,
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = true,
            };
            // An inherited flag, set false and not read in this class.
            StatisticalEvaluationReqiured = false;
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
