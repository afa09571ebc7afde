/*
 * Describes one LBS conformance test case as a serializable set of properties, each starting from
 * a placeholder value that the setters can replace. The application type and version-control id
 * have no setters, so they stay fixed per instance. The nested defaults are fresh objects for each
 * instance.
 */
using System;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails
{
    /// <summary>
    /// Marked serializable so instances can be persisted or copied as a whole.
    /// </summary>
    [Serializable]
    public class TestMetadata : ITestMetadata
    {
        public bool IsVisible { get; set; }

        public ICmxPerformanceProduct RsProductInformation { get; set; } = new CmxPerformanceProduct
        {
            DisplayLicenseName = "Default License",
            LicenseStringRelease = "Default release",
            LicenseStringDebug = string.Empty,
            MaintenanceHot = false,
            MaintenanceOptionIndex = default(int?),
            OptionIndex = 1,
            ProductCategory = "Default ProdCat",
            ProductSapShortName = "Default Sap-name-is-unreadably-short"
        };

        /// <summary>
        /// Getter-only, so every instance reports the LBS conformance application type.
        /// </summary>
        public Guid ApplicationTypeId { get; } = VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ApplicationTypeId.LbsConformance;

        public bool IsVisibleWhenLicenseMissing { get; set; } = true;

        /// <summary>
        /// Defaults to a zero average runtime with the widest possible uncertainty range.
        /// </summary>
        public IRuntimeInfo RuntimeInfo { get; set; } = new RuntimeInfo
        {
            AverageRuntime = TimeSpan.Zero,
            RuntimeUncertaintyRange = TimeSpan.MaxValue
        };

        /// <summary>
        /// Taken from build-time version metadata when the instance is created, with no setter to
        /// change it.
        /// </summary>
        public string VcsUniqueId { get; } = global::GitVersionInformation.FullBuildMetaData;

        public string RadioAccessTechnologies { get; set; } = "Nr";

        public ISpecificationTuple SpecificationData { get; set; } = new SpecificationTuple
        {
            Issuer = "Default Issuer",
            Title = "Default Issuer Default spec",
            Version = "1.2.3-default"
        };

        public string TestcaseNumber { get; set; } = "default-3.2.1";

        /// <summary>
        /// The constant default means instances that never set an id all share this same GUID.
        /// </summary>
        public Guid TestcaseId { get; set; } = new Guid("BFD140F6-0297-4297-A03D-C591C67CACFD");

        public string TestcaseDescription { get; set; } = "default-description";

        /// <summary>
        /// The prerelease label makes this version rank below a plain 0.0.0 under SemVer
        /// precedence.
        /// </summary>
        public SemVersion TestcaseVersion { get; set; } = new SemVersion(0, 0, 0, new[] { "default-prerelease" }, new[] { "default-build" });
    }
}
