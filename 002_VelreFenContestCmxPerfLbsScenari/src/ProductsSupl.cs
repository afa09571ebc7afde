// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages
{
    /// <summary>
    /// Holds one shared product description; the getter-only property keeps its initializer's
    /// single instance, so every read returns the same object.
    /// </summary>
    internal static class ProductsSupl
    {
        /// <summary>
        /// Maintenance is marked hot, and the option index is above the maintenance option index
        /// (1373 against 1369).
        /// </summary>
        public static Interfaces.TestcaseInformation.ICmxPerformanceProduct KC141
        {
            get;
        }
            = new TestcaseDetails.CmxPerformanceProduct
            {
                DisplayLicenseName = "LBS5-KC141",
                LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC141>",
                LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC141>",
                MaintenanceHot = true,
                MaintenanceOptionIndex = 1369,
                OptionIndex = 1373,
                ProductCategory = "LBS5-KC141",

                ProductSapShortName = "LBS NR OMA NSA/SA SUPL"
            };
    }
}
