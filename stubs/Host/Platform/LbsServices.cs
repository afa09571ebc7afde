// Stand-in for the test platform's LBS services: the GNSS signal generator and the LBS server configure from the settings
// they get, and the measurement produces the simulated receiver's position fixes and evaluates them against the limits.
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.Platform
{
    public class SignalGeneratorService : ILbsSignalGeneratorService
    {
        public bool IsSetUp { get; private set; }

        /// <summary>The generator created last, or null.</summary>
        public SignalGenerator Generator { get; private set; }

        public void SetupLogicalDevice(LbsSettingsContainer settings)
        {
            IsSetUp = true;
        }

        public ILbsSignalGeneratorConfigurator CreateSignalGenerator(string name)
        {
            Generator = new SignalGenerator(name ?? "GNSS generator 1");
            return Generator;
        }
    }

    /// <summary>The GNSS signal generator: it simulates the active scenario's simulated satellites once configured.</summary>
    public class SignalGenerator : ILbsSignalGeneratorConfigurator
    {
        internal SignalGenerator(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsRunning { get; private set; }

        public bool IpTrigger { get; private set; }

        public IGnssTestScenario Scenario { get; private set; }

        public int SimulatedSatellites { get; private set; }

        public Result ConfigureSignalGenerator(ILbsSettings settings, bool ipTrigger)
        {
            IsRunning = false;
            string problem = LbsSettingsCheck.ScenarioProblem(settings);
            if (problem != null)
            {
                return new Result(false, problem);
            }

            var scenario = ((LbsSettingsContainer)settings).GnssSettings.GetActiveScenario();
            int satellites = scenario.SatellitesCollection.SimulatedSatellites.Count();
            if (satellites == 0)
            {
                return new Result(false, $"Scenario '{scenario.Name}' simulates no satellite.");
            }

            Scenario = scenario;
            SimulatedSatellites = satellites;
            IpTrigger = ipTrigger;
            IsRunning = true;
            return new Result(true, $"Scenario '{scenario.Name}' with {satellites} satellites configured" + (ipTrigger ? ", started by IP trigger" : string.Empty));
        }

        public Result QueryState()
        {
            return IsRunning
                ? new Result(true, $"{Name} is running scenario '{Scenario.Name}' with {SimulatedSatellites} satellites")
                : new Result(false, $"{Name} is not configured");
        }
    }

    public class LbsServerService : ILbsServerConfigurationService
    {
        public string LriVersion { get; private set; }

        public bool IsConfigured { get; private set; }

        public void SetupLogicalDevice(LbsSettingsContainer settings, string lriVersion)
        {
            LriVersion = lriVersion;
        }

        public Result ConfigureLbsServer(ILbsSettings settings)
        {
            IsConfigured = false;
            string problem = LbsSettingsCheck.ScenarioProblem(settings);
            if (problem == null && ((LbsSettingsContainer)settings).ReferenceLocation == null)
            {
                problem = "The LBS settings have no reference location.";
            }

            if (problem != null)
            {
                return new Result(false, problem);
            }

            var container = (LbsSettingsContainer)settings;
            IsConfigured = true;
            return new Result(true, $"LBS server: {container.SignalingProtocol} over {container.SignalingTransport}, "
                + $"{container.MeasurementSettings.PositioningMethod}, reference {container.ReferenceLocation}");
        }
    }

    internal static class LbsSettingsCheck
    {
        /// <summary>Why the settings cannot drive a GNSS run, or null.</summary>
        internal static string ScenarioProblem(ILbsSettings settings)
        {
            if (!(settings is LbsSettingsContainer container))
            {
                return "The settings are no LBS settings container.";
            }

            int count = container.GnssSettings.TestScenarios.Count();
            if (count == 0)
            {
                return "The LBS settings have no GNSS test scenario.";
            }

            if (container.GnssSettings.ActiveScenario < 1 || container.GnssSettings.ActiveScenario > count)
            {
                return $"Active scenario {container.GnssSettings.ActiveScenario} is not one of the {count} scenarios.";
            }

            return null;
        }
    }

    /// <summary>One position report of the simulated GNSS receiver.</summary>
    public class PositionFix
    {
        internal PositionFix(LocationSpherical truePosition, LocationSpherical position, TimeSpan responseTime)
        {
            TruePosition = truePosition;
            Position = position;
            ResponseTime = responseTime;
            // The error is measured on the great circle between the reported and the true position.
            HorizontalErrorMeters = position == null ? double.NaN : position.DistanceTo(truePosition);
        }

        /// <summary>Where the UE is; the generator simulates this position.</summary>
        public LocationSpherical TruePosition { get; }

        /// <summary>The reported position; null when the receiver found no fix.</summary>
        public LocationSpherical Position { get; }

        public bool Delivered => Position != null;

        public double HorizontalErrorMeters { get; }

        public TimeSpan ResponseTime { get; }

        public override string ToString() => Delivered ? $"error {HorizontalErrorMeters:0.0} m after {ResponseTime.TotalSeconds:0.0} s" : "no fix";
    }

    /// <summary>
    /// Each call measures one iteration (one fix, or a periodic run of fixes); the fixes are evaluated once the number of
    /// iterations is reached (one when the caller sets none).
    /// </summary>
    public class MeasureAndEvaluationService : ILbsMeasureAndEvaluationService
    {
        /// <summary>A receiver needs this many satellites for a position.</summary>
        private const int SatellitesForFix = 4;

        private readonly SignalGeneratorService generators;
        private readonly LbsServerService server;
        private readonly DutProfile dut;
        private readonly List<PositionFix> fixes = new List<PositionFix>();
        private int iterations;

        public MeasureAndEvaluationService(SignalGeneratorService generators, LbsServerService server, DutProfile dut)
        {
            this.generators = generators;
            this.server = server;
            this.dut = dut;
        }

        /// <summary>The fixes of the iterations measured so far (of the last evaluation, after it).</summary>
        public IReadOnlyList<PositionFix> Fixes => fixes;

        public IIterationResult MeasureAndEvaluate(ILbsSettings settings, LbsLimitsContainer limits, bool isPeriodical, bool useNumberOfIterations, uint numberOfIterations)
        {
            if (iterations == 0)
            {
                fixes.Clear();
            }

            var generator = generators.Generator;
            string problem = !server.IsConfigured ? "The LBS server is not configured."
                : generator == null || !generator.IsRunning ? "The GNSS signal generator is not running."
                : LbsSettingsCheck.ScenarioProblem(settings);
            if (problem != null)
            {
                iterations = 0;
                return new IterationResultValue(LbsServerIterationStatus.InterimStepIterationFailed, false, problem, Verdict.NotInitialized);
            }

            var container = (LbsSettingsContainer)settings;
            Measure(container, generator, isPeriodical);
            iterations++;
            int required = useNumberOfIterations ? (int)numberOfIterations : 1;
            if (iterations < required)
            {
                return new IterationResultValue(LbsServerIterationStatus.PhaseCompleted, true, $"Iteration {iterations} of {required} measured", Verdict.NotInitialized);
            }

            iterations = 0;
            bool passed = Evaluate(container, limits, out string message);
            return new IterationResultValue(LbsServerIterationStatus.IterationCompleted, passed, message, passed ? Verdict.Passed : Verdict.Failed);
        }

        private void Measure(LbsSettingsContainer settings, SignalGenerator generator, bool isPeriodical)
        {
            var scenario = settings.GnssSettings.GetActiveScenario();
            var truePosition = scenario.DefaultReferencePosition;
            var ue = settings.UeRelativeLocation;
            if (ue != null)
            {
                double bearing = Math.Atan2(ue.East.Meters, ue.North.Meters) * 180.0 / Math.PI;
                truePosition = truePosition.Offset(bearing, Math.Sqrt(ue.East.Meters * ue.East.Meters + ue.North.Meters * ue.North.Meters));
            }

            var reporting = settings.MeasurementSettings.ReportingConfiguration;
            int count = 1;
            if (isPeriodical && reporting != null && !reporting.IsSingleShot && reporting.IntervalTime > TimeSpan.Zero)
            {
                count = Math.Max(1, (int)(settings.MeasurementSettings.MovingScnMeasurementDuration.Ticks / reporting.IntervalTime.Ticks));
            }

            for (int i = 0; i < count; i++)
            {
                // The error points in a different direction for each fix (golden angle steps).
                double bearing = (fixes.Count * 137.508) % 360.0;
                var position = generator.SimulatedSatellites < SatellitesForFix ? null : truePosition.Offset(bearing, dut.FixHorizontalErrorMeters);
                fixes.Add(new PositionFix(truePosition, position, dut.FixResponseTime));
            }
        }

        private bool Evaluate(LbsSettingsContainer settings, LbsLimitsContainer limits, out string message)
        {
            var failures = new List<string>();
            int missing = fixes.Count(x => !x.Delivered);
            if (missing > 0)
            {
                failures.Add($"{missing} of {fixes.Count} fixes missing");
            }

            var delivered = fixes.Where(x => x.Delivered).ToList();
            if (limits.ResponseTimeLimit.HasValue && delivered.Any(x => x.ResponseTime > limits.ResponseTimeLimit.Value))
            {
                failures.Add($"response time above {limits.ResponseTimeLimit.Value.TotalSeconds} s");
            }

            if (settings.MeasurementSettings.UseSigmaEvaluation && limits.SigmaLimitsHorizontalAccuracy?.Count > 0)
            {
                foreach (var sigma in limits.SigmaLimitsHorizontalAccuracy)
                {
                    double percent = 100.0 * delivered.Count(x => x.HorizontalErrorMeters <= sigma.DistanceInMeters) / fixes.Count;
                    if (percent < sigma.ProbabilityInPercent)
                    {
                        failures.Add($"{percent:0.#}% within {sigma.DistanceInMeters} m, {sigma.ProbabilityInPercent}% required");
                    }
                }
            }
            else if (limits.HorizontalAccuracy != null && delivered.Any(x => x.HorizontalErrorMeters > limits.HorizontalAccuracy.Meters))
            {
                failures.Add($"horizontal error above {limits.HorizontalAccuracy}");
            }

            string summary = delivered.Count == 0 ? $"{fixes.Count} fixes, none delivered"
                : $"{fixes.Count} fixes, horizontal error up to {delivered.Max(x => x.HorizontalErrorMeters):0.0} m, response time up to {delivered.Max(x => x.ResponseTime.TotalSeconds):0.0} s";
            message = failures.Count == 0 ? summary : summary + "; failed: " + string.Join("; ", failures);
            return failures.Count == 0;
        }

        private sealed class IterationResultValue : Result, IIterationResult
        {
            public IterationResultValue(LbsServerIterationStatus status, bool success, string message, Verdict verdict)
                : base(success, message)
            {
                LbsServerIterationStatus = status;
                IterationVerdict = verdict;
            }

            public LbsServerIterationStatus LbsServerIterationStatus { get; }

            public Verdict IterationVerdict { get; }
        }
    }
}
