// Stand-in for the test platform's LBS services: GNSS signal generator, LBS server, measurement and evaluation.
using System;
using System.Collections.Generic;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Interfaces.ContestServices
{
    public interface ILbsSignalGeneratorService
    {
        void SetupLogicalDevice(LbsSettingsContainer settings);

        /// <summary>Creates the generator; a null name takes the one the path search set up.</summary>
        ILbsSignalGeneratorConfigurator CreateSignalGenerator(string name);
    }

    public interface ILbsSignalGeneratorConfigurator
    {
        Result ConfigureSignalGenerator(ILbsSettings settings, bool ipTrigger);

        Result QueryState();
    }

    public interface ILbsServerConfigurationService
    {
        void SetupLogicalDevice(LbsSettingsContainer settings, string lriVersion);

        Result ConfigureLbsServer(ILbsSettings settings);
    }

    public interface ILbsMeasureAndEvaluationService
    {
        /// <summary>Measures the UE's position fixes and evaluates them against the limits.</summary>
        IIterationResult MeasureAndEvaluate(ILbsSettings settings, LbsLimitsContainer limits, bool isPeriodical, bool useNumberOfIterations, uint numberOfIterations);
    }

    public interface IIterationResult
    {
        bool Success { get; }

        string Message { get; }

        LbsServerIterationStatus LbsServerIterationStatus { get; }

        Verdict IterationVerdict { get; }
    }

    public enum LbsServerIterationStatus
    {
        None,
        PhaseCompleted,
        IterationCompleted,
        InterimStepIterationFailed,
        Complete,
        IterationSuccessful,
        NoIssuesFound,
        Ok,
        RegularIteration
    }

    public enum LbsLimitSource
    {
        TestcaseSettings,
        HcsSpecification
    }

    /// <summary>The limits the position fixes are evaluated against.</summary>
    public class LbsLimitsContainer
    {
        public TimeSpan? ResponseTimeLimit { get; set; }

        public Length HorizontalAccuracy { get; set; }

        public uint MinimumNumberOfResiduals { get; set; }

        public Length MaximumResidual { get; set; }

        public Length MinimumResidual { get; set; }

        public List<SigmaXitem> SigmaLimitsHorizontalAccuracy { get; set; } = new List<SigmaXitem>();

        /// <summary>Number of fixes to evaluate; 0 leaves it to the service.</summary>
        public int NumberOfIterations { get; set; }

        public bool HorizontalAccuracyHigherThanAnyValuePassesLimit { get; set; }

        public bool HorizontalAccuracyLowerThanAnyValuePassesLimit { get; set; }

        public bool MaximumResidualHigherThanAnyValuePassesLimit { get; set; }

        public bool MinimumResidualLowerThanAnyValuePassesLimit { get; set; }

        public bool ResponseTimeLimitHigherThanAnyValuePassesLimit { get; set; }

        public bool ResponseTimeLimitLowerThanAnyValuePassesLimit { get; set; }

        public LbsLimitSource HorizontalAccuracyLimitSource { get; set; }

        public LbsLimitSource SigmaLimitsHorizontalAccuracyLimitSource { get; set; }
    }
}
