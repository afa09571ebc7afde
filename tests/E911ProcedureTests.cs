using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Example;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Platform;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    /// <summary>A run reports through the process-wide DAPI logger, so E911 runs run alone.</summary>
    [CollectionDefinition(nameof(E911ProcedureTests), DisableParallelization = true)]
    public class E911ProcedureCollection
    {
    }

    /// <summary>The E911 procedure run: a KN40x test case from the start to its verdict, and the waits it rests on.</summary>
    [Collection(nameof(E911ProcedureTests))]
    public class E911ProcedureTests
    {
        private readonly ContestPlatform platform = new ContestPlatform();

        [Fact]
        public void SecondEmergencyCallTestCaseRunsToPassed()
        {
            Program.Run(new LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8610(), platform);

            Assert.Same(Verdict.Passed, platform.Reporter.Verdicts.Verdict);
            // The preamble's emergency call and the procedure's second one both connected.
            Assert.Equal(2, platform.Instrument.SignallingLog.Count(l => l.EndsWith("emergency call connected", StringComparison.Ordinal)));
        }

        [Fact]
        public void RejectedPsapCallbackEndsFailedAtTheAnswerWait()
        {
            platform.Instrument.RejectMtCalls = true;

            Program.Run(new LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8612(), platform);

            Assert.Same(Verdict.Failed, platform.Reporter.Verdicts.Verdict);
            Assert.Contains("[info] Call is RemoteRejected", platform.Reporter.Text.Lines);
            Assert.DoesNotContain("[info] Releasing MT Call", platform.Reporter.Text.Lines);
        }

        [Fact]
        public void EmergencyBearerThatNeverComesUpEndsInconclusiveAtTheBearerWait()
        {
            platform.Instrument.DedicatedBearersNeverActive = true;

            Program.Run(new LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8638(), platform);

            Assert.Same(Verdict.Inconclusive, platform.Reporter.Verdicts.Verdict);
            Assert.Contains("[error] IMS MO call establishment failed", platform.Reporter.Text.Lines);
            // The preamble's call waited out the 180 s for the QCI 7 bearer; no call state was ever reported.
            Assert.True(platform.Instrument.Now >= TimeSpan.FromSeconds(180));
            Assert.DoesNotContain(platform.Reporter.Text.Lines, l => l.StartsWith("[info] Call is", StringComparison.Ordinal));
        }
    }
}
