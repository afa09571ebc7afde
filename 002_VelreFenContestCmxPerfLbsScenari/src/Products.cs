/*
 * Builds a fixed catalogue of product descriptors as static read-only properties, each created
 * once when the class initialises and then returned as that same instance on every access. Each
 * descriptor bundles a display name, release and debug license strings, a maintenance option
 * index, an option index and two category names. Most entries are built here with an object
 * initializer. KC141 and KN901 instead take the object already exposed by ProductsSupl and
 * ProductsSuplSYBEVAN.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages
{
    /// <summary>
    /// This class contains the information for the different products that can be verified
    /// </summary>
    internal static class Products
    {
        /// <summary>
        /// A getter-only auto-property whose initializer runs once during static initialisation, so
        /// every caller receives this one object. MaintenanceOptionIndex 1369 is shared with KC112,
        /// KC151, KC152 and KT005, while OptionIndex 1370 appears on no other entry built here;
        /// entries are grouped by maintenance index and told apart by option index.
        /// </summary>
        public static ICmxPerformanceProduct KC111 { get; } = new CmxPerformanceProduct()
        {
            DisplayLicenseName = "LBS5-KC111",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC111>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC111>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1369,
            OptionIndex = 1370,
            ProductCategory = "LBS5-KC111(NSA-FR1)",
            ProductSapShortName = "LBS NR-NSA-Rel15-FR1 batch#1"
        };

        /// <summary>
        /// Differs from KC111 only in its name strings, license strings and OptionIndex (1371
        /// instead of 1370). ProductCategory keeps the parenthesised suffix that the KN and KT
        /// entries leave out.
        /// </summary>
        public static ICmxPerformanceProduct KC112 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KC112",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC112>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC112>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1369,
            OptionIndex = 1371,
            ProductCategory = "LBS5-KC112(NSA-FR1)",
            ProductSapShortName = "LBS NR-NSA-Rel15-FR1 batch#2",

        };

        /// <summary>
        /// Reuses the object that ProductsSupl.KC141 returns, read once when this class
        /// initialises, instead of building a new descriptor. Reading it here also makes
        /// ProductsSupl initialise first.
        /// </summary>
        public static ICmxPerformanceProduct KC141 { get; } = ProductsSupl.KC141;

        /// <summary>
        /// The first SA entry still carries MaintenanceOptionIndex 1369, like the NSA FR1 entries
        /// above, so moving from NSA to SA in ProductCategory does not change the maintenance
        /// index.
        /// </summary>
        public static ICmxPerformanceProduct KC151 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KC151",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC151>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC151>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1369,
            OptionIndex = 1455,
            ProductCategory = "LBS5-KC151(SA-FR1)",
            ProductSapShortName = "LBS NR-SA-Rel15-FR1 batch#1"
        };

        public static ICmxPerformanceProduct KC152 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KC152",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC152>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC152>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1369,
            OptionIndex = 1456,
            ProductCategory = "LBS5-KC152(SA-FR1)",
            ProductSapShortName = "LBS NR-SA-Rel15-FR1 batch#2"
        };

        /// <summary>
        /// This entry and KC212 form the 1374 maintenance group. A change to that value in one of
        /// them leaves the other in a different group unless both are edited.
        /// </summary>
        public static ICmxPerformanceProduct KC211 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KC211",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC211>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC211>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1374,
            OptionIndex = 1457,
            ProductCategory = "LBS5-KC211(NSA-FR2)",
            ProductSapShortName = "LBS NR-NSA-FR2 Subtest1"
        };

        public static ICmxPerformanceProduct KC212 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KC212",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KC212>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KC212>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1374,
            OptionIndex = 1458,
            ProductCategory = "LBS5-KC212(NSA-FR2)",
            ProductSapShortName = "LBS NR-NSA-FR2 Batch2"
        };

        /// <summary>
        /// KN401 to KN403 share MaintenanceOptionIndex 1378. Here ProductCategory equals
        /// DisplayLicenseName with no parenthesised suffix, unlike the KC entries.
        /// </summary>
        public static ICmxPerformanceProduct KN401 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN401",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN401>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN401>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1378,
            OptionIndex = 1376,
            ProductCategory = "LBS5-KN401",
            ProductSapShortName = "NR-LBS IXNOTIA NSA FR1 AGNSS"
        };

        public static ICmxPerformanceProduct KN402 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN402",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN402>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN402>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1378,
            OptionIndex = 1453,
            ProductCategory = "LBS5-KN402",
            ProductSapShortName = "NR-LBS IXNOTIA NSA FR1 AGNSS (Lot 2)"
        };

        /// <summary>
        /// Same maintenance group as KN401 and KN402, but with a far higher OptionIndex (1537), so
        /// option indexes are not consecutive within a group.
        /// </summary>
        public static ICmxPerformanceProduct KN403 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN403",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN403>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN403>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1378,
            OptionIndex = 1537,
            ProductCategory = "LBS5-KN403",
            ProductSapShortName = "NR-LBS IXNOTIA SA EPSFB"
        };

        /// <summary>
        /// KN501, KN503 and KN551 form the 1459 maintenance group. Across all entries built in this
        /// class, the option indexes from 1370 to 1538 are all distinct as written.
        /// </summary>
        public static ICmxPerformanceProduct KN501 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN501",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN501>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN501>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1459,
            OptionIndex = 1460,
            ProductCategory = "LBS5-KN501",
            ProductSapShortName = "NR-LBS DRANONO NSA FR1 AGNSS"
        };

        public static ICmxPerformanceProduct KN503 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN503",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN503>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN503>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1459,
            OptionIndex = 1538,
            ProductCategory = "LBS5-KN503",
            ProductSapShortName = "NR-LBS DRANONO SA EPSFB"
        };

        /// <summary>
        /// Although its SapShortName names FR2, it stays in the 1459 group with the FR1 and SA
        /// entries, not in the 1374 group used by KC211 and KC212.
        /// </summary>
        public static ICmxPerformanceProduct KN551 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KN551",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KN551>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KN551>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1459,
            OptionIndex = 1454,
            ProductCategory = "LBS5-KN551",
            ProductSapShortName = "NR-LBS DRANONO NSA FR2 AGNSS"
        };

        /// <summary>
        /// Like KC141, taken once from ProductsSuplSYBEVAN at initialisation rather than built
        /// locally.
        /// </summary>
        public static ICmxPerformanceProduct KN901 { get; } = ProductsSuplSYBEVAN.KN901;

        /// <summary>
        /// Built locally, yet placed in the 1369 maintenance group of the KC FR1 entries, with
        /// OptionIndex 1452.
        /// </summary>
        public static ICmxPerformanceProduct KT005 { get; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "LBS5-KT005",
            LicenseStringRelease = "<LICENSE_STRING_RELEASE_KT005>",
            LicenseStringDebug = "<LICENSE_STRING_DEBUG_KT005>",
            MaintenanceHot = true,
            MaintenanceOptionIndex = 1369,
            OptionIndex = 1452,
            ProductCategory = "LBS5-KT005",
            ProductSapShortName = "NR LBS RnD NS FR1 A-GNSS"
        };
    }
}
