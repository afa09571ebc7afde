using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001
{
    ///<summary>
    /// Description: Test case for verifying that the SLP terminates the POS SESSION with an SET INIT SUPL END containing a STATUS CODE of 
    /// INCORRECT_SET_INIT_USER_CONSENT_1 if the content of the OMA Push message in TC 000 is incorrectly encoded.
    /// </summary>
    public sealed class TC_001 : SuplSignalingTestcaseBase
    {
        /// <summary>
        /// Description: Constructor of test case TC_001.
        /// </summary>
        public TC_001()
        {
            // Negative case for OMA Push content. It is hidden and lists Nr and Lte with no
            // standalone variant. Here the product licence is set before the technologies, and
            // initializer order has no effect on the result. The Guid is its fixed identity. The
            // version comes from the build's SemVer string, parsed loosely.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "SUPL-2.0-con-001",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Incorrect OMA Push message content",
                TestcaseId = new Guid(@"96A6C36E-2689-4E1B-9F84-10BA57A3BCD8"),
                RsProductInformation = ProductsSupl.KC141,
                RadioAccessTechnologies = @"Nr,Lte",
                SpecificationData = Specifications.OMA_ETS_SUPL_2_0_3,
                IsVisible = false
            };

            // Mandatory like packet time and packet delay
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Override holding the constructor-built metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Shared module name. The metadata selects the negative scenario.
        /// </summary>
        protected override string TcModule => @"SUPL_V2_SLP_INITIATED_Tests";
    }
}
