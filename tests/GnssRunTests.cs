/*
 * Runs GNSS and emergency-call LBS test cases from start to verdict against a simulated
 * ContestPlatform, then checks the verdict together with the traces, signalling log, artifacts and
 * instrument counters the run leaves behind. Each test builds its own platform and sets failure
 * switches on the simulated instrument or DUT before the run starts. A test then either hands the
 * test case to Program.Run, or prepares it with Prepared and calls Execute itself. The second path
 * lets a fault be injected between preparation and execution, so the fault lands inside the
 * procedure rather than during setup.
 */
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.Example;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Platform;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    /// <summary>GNSS runs share the device API's static logger, so they run alone.</summary>
    [CollectionDefinition(nameof(GnssRunTests), DisableParallelization = true)]
    public class GnssRunCollection
    {
    }

    /// <summary>The GNSS performance run: a GNSS test case from the start to its verdict, and what the verdict rests on.</summary>
    [Collection(nameof(GnssRunTests))]
    public class GnssRunTests
    {
        /// <summary>
        /// The 5 m and 500 m fix errors fall on opposite sides of the run's limits, as the expected
        /// verdicts show.
        /// </summary>
        [Theory]
        [InlineData(5.0, "Passed")]
        [InlineData(500.0, "Failed")]
        public void NsaTestCaseRunsToTheVerdictOfTheFixesAgainstTheLimits(double fixErrorMeters, string verdict)
        {
            var platform = new ContestPlatform();
            platform.Dut.FixHorizontalErrorMeters = fixErrorMeters;

            Program.Run(new LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4(), platform);

            // The null-conditional Value means a run that set no verdict compares null against the
            // expected string and fails the assertion instead of throwing.
            Assert.Equal(verdict, platform.Reporter.Verdicts.Verdict?.Value);
            Assert.Empty(platform.Reporter.Verdicts.Restrictions);
            Assert.Contains(platform.Reporter.Text.Traces, t => t.Contains("[CheckDcnrSupport]"));
            // Positioning is reset exactly once per run.
            Assert.Equal(1, platform.Instrument.PositioningResets);
            // The emulation stops once per run, and on the default (non-loopback) address exactly
            // one signalling-log artifact is downloaded.
            Assert.Single(platform.Instrument.SignallingLog, l => l.EndsWith("network emulation stopped"));
            Assert.Single(platform.Reporter.Artifacts, a => a.Name.StartsWith("SignallingLogs/"));
        }

        [Fact]
        public void RecoveryInEveryPassRunsThePreambleOncePlusTheRetriesThenEndsInconclusive()
        {
            // On the loopback address the passes skip the signalling-log download and its fixed wait.
            var platform = new ContestPlatform { InstrumentAddress = "127.0.0.1" };
            // With one retry allowed and the bearers never coming up, every pass recovers. The
            // attach wait is then logged 1 + 1 = 2 times: once in the preamble and once in the
            // single retry.
            platform.Dut.MaximumRetryAttemptsNr = 1;
            platform.Instrument.DedicatedBearersNeverActive = true;

            Program.Run(new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1(), platform);

            // The count matches on the wait text, so it catches every pass that reached the attach
            // step.
            Assert.Equal(2, platform.Reporter.Text.Lines.Count(l => l.Contains("Wait 500s for LTE attach")));
            Assert.Same(Verdict.Inconclusive, platform.Reporter.Verdicts.Verdict);
        }

        [Fact]
        public void ScgFailureDuringTheEmergencyCallIsRecoveredAndTheNextCallIsHungUpAtCleanup()
        {
            var platform = new ContestPlatform { InstrumentAddress = "127.0.0.1" };
            var testcase = Prepared(new LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8618(), platform);
            // The SCG failure is injected after preparation, so it strikes the emergency call
            // during Execute.
            platform.Instrument.InjectScgFailure();

            testcase.Execute(platform);

            // One dial is interrupted by the SCG failure and one follows the recovery. The ATH
            // hang-up happens only once, at cleanup.
            Assert.Equal(2, platform.Reporter.Text.Lines.Count(l => l.Contains("Dial 911")));
            Assert.Single(platform.Reporter.Text.Lines, l => l.Contains("AT command ATH"));
            Assert.Same(Verdict.Passed, platform.Reporter.Verdicts.Verdict);
        }

        [Fact]
        public void UeDetachAbortsTheRunAsFailedAfterOneCleanup()
        {
            // With the emergency call (8618 sets it) the UE's detach arrives while the IMS registration is awaited,
            // outside the attach steps that turn every failure into a recovery. On the loopback address no signalling
            // log was set up, and the abort's log retrieval must not throw.
            var platform = new ContestPlatform { InstrumentAddress = "127.0.0.1" };
            var testcase = Prepared(new LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8618(), platform);
            // The detach is queued after preparation and arrives during the IMS registration wait.
            platform.Instrument.InjectUeDetachRequest();

            testcase.Execute(platform);

            Assert.Same(Verdict.Failed, platform.Reporter.Verdicts.Verdict);
            // Aborting still runs cleanup once, which stops the emulation a single time.
            Assert.Single(platform.Instrument.SignallingLog, l => l.EndsWith("network emulation stopped"));
        }

        [Fact]
        public void PathSearchWithoutTheTestPlanIsNotApplicableAndLeavesTheInstrumentAlone()
        {
            var platform = new ContestPlatform();
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1();
            // ConfigureTestplanEditor is skipped on purpose, so the path search finds no test
            // plan.
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);

            testcase.Execute(platform);

            Assert.Same(Verdict.NotApplicable, platform.Reporter.Verdicts.Verdict);
            // An empty signalling log shows that no instrument step ran before the NotApplicable
            // verdict.
            Assert.Empty(platform.Instrument.SignallingLog);
        }

        [Fact]
        public void RecoveryOutsideTheRetryLoopIsInconclusiveAndPassedOnToThePlatform()
        {
            // 8639 (LTE only, simless) runs its GNSS steps once, without the retry loop.
            var platform = new ContestPlatform();
            var testcase = Prepared(new LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8639(), platform);
            platform.Instrument.InjectLteRrcReestablishmentRequest();

            // The recovery exception escapes Execute, yet the verdict has already been set and the
            // emulation already stopped.
            Assert.Throws<TestRecoveryException>(() => testcase.Execute(platform));
            Assert.Same(Verdict.Inconclusive, platform.Reporter.Verdicts.Verdict);
            Assert.Single(platform.Instrument.SignallingLog, l => l.EndsWith("network emulation stopped"));
        }

        [Fact]
        public void FirstVerdictOfARunStays()
        {
            var platform = new ContestPlatform();
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1();
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);
            // RatSignaling is built directly so SetVerdict can be exercised without running a test
            // case.
            var signaling = new RatSignaling(platform, (LbsConformanceContainer)testcase.TestcaseProperties.Settings);

            signaling.SetVerdict(Verdict.Failed, "fixes outside the limits");
            // The later verdict is ignored, and the observation from the first call also stays.
            signaling.SetVerdict(Verdict.Inconclusive);

            Assert.Same(Verdict.Failed, platform.Reporter.Verdicts.Verdict);
            Assert.Equal("fixes outside the limits", platform.Reporter.Verdicts.Observation);
        }

        [Fact]
        public void UeWithoutEnDcFailsTheNsaRunAtTheEndcCheck()
        {
            var platform = new ContestPlatform();
            // The simulated UE reports no EN-DC support, which the NSA run treats as a failure.
            platform.Instrument.UeSupportsEnDc = false;

            Program.Run(new LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4(), platform);

            Assert.Same(Verdict.Failed, platform.Reporter.Verdicts.Verdict);
        }

        [Fact]
        public void NsaRunOnAnFr2BandMeasuresTheNrCellAndPasses()
        {
            var platform = new ContestPlatform();

            Program.Run(new LbsSignalingTestcase_KC212_Ts37_571_13_2_1_5(), platform);

            Assert.Contains(platform.Reporter.Text.Lines, l => l.Contains("Nr Cell is visible to UE"));
            Assert.Same(Verdict.Passed, platform.Reporter.Verdicts.Verdict);
        }

        [Fact]
        public void LoopbackInstrumentRunsInIntegrationModeWithoutTheUeCapabilityCheck()
        {
            // The loopback address turns on integration mode, which is recorded as a restriction
            // and skips the [CheckDcnrSupport] trace.
            var platform = new ContestPlatform { InstrumentAddress = "127.0.0.1" };

            Program.Run(new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1(), platform);

            Assert.Same(Verdict.Passed, platform.Reporter.Verdicts.Verdict);
            Assert.Contains(platform.Reporter.Verdicts.Restrictions, r => r.Type == RestrictionType.IntegrationModeEnabled);
            Assert.DoesNotContain(platform.Reporter.Text.Traces, t => t.Contains("[CheckDcnrSupport]"));
        }

        /// <summary>What the platform does before Execute.</summary>
        private static ICmxPerformanceTestcase Prepared(ICmxPerformanceTestcase testcase, ContestPlatform platform)
        {
            // Settings are initialized first, then the test plan editor is configured, matching
            // the platform's order before Execute.
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);
            testcase.ConfigureTestplanEditor(platform.TestplanEditor);
            return testcase;
        }
    }
}
