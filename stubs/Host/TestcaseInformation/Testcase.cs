// Stand-in for the test platform's test-case contract: what a test case exposes to the platform.
using System;
using Semver;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation
{
    public interface ICmxPerformanceTestcase
    {
        ITestMetadata Metadata { get; }

        ITestcasePropertyManager TestcaseProperties { get; }

        void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator);

        void Execute(IContestPlatformServiceProvider serviceProvider);
    }

    /// <summary>The settings side of a test case.</summary>
    public interface ITestcasePropertyManager
    {
        IPropertyToplevelContainer Settings { get; }

        void InitializeSettings(IOptionKeyCheckService optionKeyService);
    }

    /// <summary>The top-level settings container of a test case.</summary>
    public interface IPropertyToplevelContainer
    {
    }

    public interface ITestMetadata
    {
        bool IsVisible { get; }

        bool IsVisibleWhenLicenseMissing { get; }

        ICmxPerformanceProduct RsProductInformation { get; }

        Guid ApplicationTypeId { get; }

        IRuntimeInfo RuntimeInfo { get; }

        string VcsUniqueId { get; }

        string RadioAccessTechnologies { get; }

        ISpecificationTuple SpecificationData { get; }

        string TestcaseNumber { get; }

        Guid TestcaseId { get; }

        string TestcaseDescription { get; }

        SemVersion TestcaseVersion { get; }
    }

    /// <summary>The licensed product a test case belongs to.</summary>
    public interface ICmxPerformanceProduct
    {
        string ConfigurationSpecificLicenseInfo { get; }

        int? OptionIndex { get; }

        int? MaintenanceOptionIndex { get; }

        bool MaintenanceHot { get; }

        string DisplayLicenseName { get; }

        string ProductSapShortName { get; }

        string ProductCategory { get; }

        string LicenseStringRelease { get; }

        string LicenseStringDebug { get; }

        string MaintenanceMaterialNumber { get; }
    }

    public interface ISpecificationTuple
    {
        string Issuer { get; }

        string Title { get; }

        string Version { get; }
    }

    public interface IRuntimeInfo
    {
        TimeSpan AverageRuntime { get; }

        TimeSpan RuntimeUncertaintyRange { get; }
    }

    public static class ApplicationTypeId
    {
        public static Guid LbsConformance { get; } = new Guid("6B0F4A52-58C1-4E7A-9D0B-2F1E8C3A7D41");
    }
}
