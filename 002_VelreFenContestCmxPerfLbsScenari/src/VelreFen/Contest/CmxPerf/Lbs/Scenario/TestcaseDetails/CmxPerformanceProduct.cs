namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails
{
    using System;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;

    /// <inheritdoc />
    [Serializable]
    public class CmxPerformanceProduct : ICmxPerformanceProduct
    {
        /// <inheritdoc />
        public string ConfigurationSpecificLicenseInfo => this.LicenseStringDebug;

        /// <inheritdoc />
        public int? OptionIndex { get; set; }

        /// <inheritdoc />
        public int? MaintenanceOptionIndex { get; set; }

        /// <inheritdoc />
        public bool MaintenanceHot { get; set; }

        /// <inheritdoc />
        public string DisplayLicenseName { get; set; } = string.Empty;

        /// <inheritdoc />
        public string ProductSapShortName { get; set; } = string.Empty;

        /// <inheritdoc />
        public string ProductCategory { get; set; } = string.Empty;

        /// <inheritdoc />
        public string LicenseStringRelease { get; set; } = string.Empty;

        /// <inheritdoc />
        public string LicenseStringDebug { get; set; } = string.Empty;

        /// <inheritdoc />
        public string MaintenanceMaterialNumber { get; set; } = string.Empty;
    }
}
