// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages
{
    internal static class ProductsSuplSYBEVAN
    {
        /// <summary>
        /// Shared product instance for the SYBEVAN variant; its option index is lower than its
        /// maintenance option index.
        /// </summary>
        public static Interfaces.TestcaseInformation.ICmxPerformanceProduct KN901
        {
            get;
        }
            = new TestcaseDetails.CmxPerformanceProduct
            {
                DisplayLicenseName = "LBS5-KN901",
                LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN901>",
                LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN901>",
                MaintenanceHot = true,
                MaintenanceOptionIndex = 1446,
                OptionIndex = 1438,
                ProductCategory = "LBS5-KN901",

                ProductSapShortName = "NR-LBS NSA FR1 OMA SUPL SYBEVAN"
            };
    }
}
