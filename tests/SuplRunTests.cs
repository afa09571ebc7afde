/*
 * Runs SUPL test cases end to end through Program.Run, and checks the SuplProcedures helpers on
 * their own: the mapping of the TTCN framework's verdict text, the PIXIT parameter rewrite, and
 * reading the positioning protocol, SUPL INIT transport and H-SLP from the test plan and the DUT.
 * A run can leave the process in another current directory. Run records any such folder, and
 * Dispose, which xUnit calls after each test, restores the starting directory and deletes the
 * recorded folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Example;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC001;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Platform;
using VelreFen.Contest.Technologies.Lbs;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    /// <summary>SUPL runs change the current folder and share SuplProcedures' state, so they run alone.</summary>
    [CollectionDefinition(nameof(SuplRunTests), DisableParallelization = true)]
    public class SuplRunCollection
    {
    }

    /// <summary>The SUPL run: a SUPL test case from the start to the verdict of the TTCN framework's output.</summary>
    [Collection(nameof(SuplRunTests))]
    public sealed class SuplRunTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit creates the instance for a test, before any run can move the current
        /// directory.
        /// </summary>
        private readonly string folder = Directory.GetCurrentDirectory();
        private readonly List<string> scratchFolders = new List<string>();

        [Fact]
        public void KC001TestCaseRunsToThePassedVerdictOfTheFrameworkAndHandsInItsLogs()
        {
            // A passing run also hands its SUPL logs to the reporter as artifacts under SuplLogs/.
            var platform = Run(new TC_000_1());

            Assert.Same(Verdict.Passed, platform.Reporter.Verdicts.Verdict);
            Assert.Contains(platform.Reporter.Artifacts, a => a.Name.StartsWith("SuplLogs/"));
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only PASS, FAIL and INCONC map to their own
        /// verdicts, and any other text, including lowercase or empty text, gives Aborted.
        /// </summary>
        [Theory]
        [InlineData("PASS", LbsVerdict.Passed)]
        [InlineData("FAIL", LbsVerdict.Failed)]
        [InlineData("INCONC", LbsVerdict.Inconclusive)]
        [InlineData("ERROR", LbsVerdict.Aborted)]
        [InlineData("pass", LbsVerdict.Aborted)]
        [InlineData("", LbsVerdict.Aborted)]
        public void FrameworkVerdictTextGivesTheLbsVerdict(string text, LbsVerdict expected)
        {
            Assert.Equal(expected, SuplProcedures.DetermineVerdict(text));
        }

        [Fact]
        public void FrameworkRunsTheTestCaseNameWithoutItsBandSuffix()
        {
            // TC_000_2_B runs in the framework as TC_000_2, so the log carries that name and is
            // the only file in the folder.
            Run(new TC_000_2_B());

            // The framework keeps its log, named after the test case it ran, in the code's log folder.
            Assert.Equal(new[] { "TC_000_2.log" }, Array.ConvertAll(Directory.GetFiles(@"C:\temp\atelog\"), Path.GetFileName));
        }

        [Fact]
        public void PixitRewriteSetsTheThreeParameterLinesOnly()
        {
            // A scratch file holds a minimal test suite so that the rewrite can be checked line by
            // line.
            string tsp = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(tsp, new[]
                {
                    "<testsuite>", "  <ixit_MTTransport value=\"UDP\" />", "<ixit_PositioningProtocol value=\"\" />",
                    "<ixit_H_SLP_FQDN value=\"\" />", "<ixit_Other value=\"x\" />", "</testsuite>"
                });

                // The arguments are the positioning protocol, the transport and the H-SLP FQDN,
                // which go into PositioningProtocol, MTTransport and H_SLP_FQDN respectively.
                SuplProcedures.WriteParamsToPixit(tsp, "RRLP", "MT_SMS", "h-slp.example.org");

                // Rewritten lines lose their leading indentation, as MTTransport shows, while
                // ixit_Other and the suite tags pass through unchanged.
                Assert.Equal(new[]
                {
                    "<testsuite>", "<ixit_MTTransport value=\"MT_SMS\" />", "<ixit_PositioningProtocol value=\"RRLP\" />",
                    "<ixit_H_SLP_FQDN value=\"h-slp.example.org\" />", "<ixit_Other value=\"x\" />", "</testsuite>"
                }, File.ReadAllLines(tsp));
            }
            finally
            {
                File.Delete(tsp);
            }
        }

        /// <summary>
        /// The DUT's capabilities pick the transport. WAP push wins over SMS and UDP, and SMS wins
        /// over UDP, while PushSms together with Udp gives an empty transport.
        /// </summary>
        [Theory]
        [InlineData(SignalingProtocolType.Lpp, new[] { SuplDutCapabilities.CheckUDP, SuplDutCapabilities.CheckSMS, SuplDutCapabilities.CheckWapPush }, "LPP", "WAP_Push_Connectionless")]
        [InlineData(SignalingProtocolType.Rrlp, new[] { SuplDutCapabilities.CheckUDP, SuplDutCapabilities.CheckSMS }, "RRLP", "MT_SMS")]
        [InlineData(SignalingProtocolType.Lpp, new[] { SuplDutCapabilities.CheckUDP }, "LPP", "UDP")]
        [InlineData(SignalingProtocolType.Rrlp, new[] { SuplDutCapabilities.PushSms, SuplDutCapabilities.Udp }, "RRLP", "")]
        public void ContestParamsComeFromTheTestPlanAndTheDut(SignalingProtocolType active, SuplDutCapabilities[] capabilities, string protocol, string transport)
        {
            var platform = new ContestPlatform();
            // Narrowing the loop to one value makes that value the active protocol which
            // ReadContestParams reads.
            platform.TestplanEditor.EnumLoop<SignalingProtocolType>().Filter(x => x == active);
            platform.Dut.SuplCapabilities = new CountableSet<SuplDutCapabilities>(capabilities);

            SuplProcedures.ReadContestParams(out string posProtocol, out string suplInit, out string hslp, platform);

            // In every case here the H-SLP is the DUT's own HomeSlpFqdn.
            Assert.Equal(new[] { protocol, transport, platform.Dut.HomeSlpFqdn }, new[] { posProtocol, suplInit, hslp });
        }

        [Fact]
        public void ContestParamsRefuseAPositioningProtocolOtherThanLppOrRrlp()
        {
            var platform = new ContestPlatform();
            platform.TestplanEditor.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Supl);

            // SUPL as the active protocol throws ProtocolViolationException, because only LPP and
            // RRLP are accepted.
            Assert.Throws<ProtocolViolationException>(() => SuplProcedures.ReadContestParams(out _, out _, out _, platform));
        }

        [Fact]
        public void DutWithoutSuplInitTransportFailsAndTheNextRunGetsItsOwnVerdict()
        {
            // A DUT offering only UserPlane has no SUPL INIT transport, so the first run fails.
            // The second run, on a fresh platform with the default DUT, must still pass even
            // though SuplProcedures keeps shared state.
            var first = Run(new TC_000_1(), dut => dut.SuplCapabilities = new CountableSet<SuplDutCapabilities>(new[] { SuplDutCapabilities.UserPlane }));
            var second = Run(new TC_000_1());

            Assert.Same(Verdict.Failed, first.Reporter.Verdicts.Verdict);
            Assert.Same(Verdict.Passed, second.Reporter.Verdicts.Verdict);
        }

        public void Dispose()
        {
            // The directory is restored first so that none of the folders being deleted is the
            // current one.
            Directory.SetCurrentDirectory(folder);
            foreach (string scratch in scratchFolders)
            {
                // Each folder is deleted together with its contents.
                Directory.Delete(scratch, true);
            }
        }

        /// <summary>
        /// The optional dut action edits the DUT profile before the run starts, which is its only
        /// chance to change it.
        /// </summary>
        private ContestPlatform Run(ICmxPerformanceTestcase testcase, Action<DutProfile> dut = null)
        {
            var platform = new ContestPlatform();
            dut?.Invoke(platform.Dut);
            Program.Run(testcase, platform);
            // When a run leaves the process in another folder, that folder is recorded for
            // Dispose, and the process stays there until Dispose runs.
            if (Directory.GetCurrentDirectory() != folder)
            {
                scratchFolders.Add(Directory.GetCurrentDirectory());
            }

            return platform;
        }
    }
}
