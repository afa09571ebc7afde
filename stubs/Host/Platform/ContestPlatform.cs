// Stand-in for the test platform itself: it holds the services a test case reaches through GetService<T>() and the
// simulated instrument, and hands them out; it also lays out the installed SUPL test packages and the Java launcher.
using System;
using System.IO;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Simulation;

namespace VelreFen.Contest.Platform
{
    public class ContestPlatform : IContestPlatformServiceProvider
    {
        private readonly object[] services;

        public ContestPlatform()
        {
            string address = Environment.GetEnvironmentVariable("LBS_INSTRUMENT_ADDRESS");
            InstrumentAddress = string.IsNullOrEmpty(address) ? "localhost" : address;
            PathSearch = new PathSearchService(TestplanEditor);
            DutInformation = new DutInformationService(Dut);
            Measurement = new MeasureAndEvaluationService(SignalGenerators, LbsServer, Dut);
            services = new object[]
            {
                Reporter, PathSearch, DutInformation, new DutAutomationService(this), new LogicalSignalingAccess(this),
                SignalGenerators, LbsServer, Measurement, OptionKeyCheck
            };
        }

        /// <summary>The instrument the device API reaches.</summary>
        public SimulatedInstrument Instrument { get; } = new SimulatedInstrument();

        /// <summary>The instrument's address the test case gets; "127.0.0.1" makes the code run without a real instrument.</summary>
        public string InstrumentAddress { get; set; }

        public DutProfile Dut { get; } = new DutProfile();

        /// <summary>Give this to the test case's ConfigureTestplanEditor; the path search answers from what it records.</summary>
        public TestplanEditorConfigurator TestplanEditor { get; } = new TestplanEditorConfigurator();

        public ReporterService Reporter { get; } = new ReporterService();

        public PathSearchService PathSearch { get; }

        public LogicalDeviceRunMode RunMode
        {
            get => PathSearch.RunMode;
            set => PathSearch.RunMode = value;
        }

        public DutInformationService DutInformation { get; }

        public SignalGeneratorService SignalGenerators { get; } = new SignalGeneratorService();

        public LbsServerService LbsServer { get; } = new LbsServerService();

        public MeasureAndEvaluationService Measurement { get; }

        /// <summary>Give this to the test case's InitializeSettings.</summary>
        public IOptionKeyCheckService OptionKeyCheck { get; } = new OptionKeyCheckService();

        /// <summary>
        /// Lays out what the SUPL test cases reach through their fixed Windows paths (the Java launcher, the installed
        /// test packages and the log folder) in a new scratch folder and makes it the current folder. On this machine
        /// each such path is a plain name in the current folder, and the launcher runs the stand-in TTCN-3 framework.
        /// </summary>
        /// <returns>The scratch folder.</returns>
        public string LayOutSuplPackages()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lbs-supl-" + Guid.NewGuid().ToString("N"))).FullName;
            Directory.SetCurrentDirectory(folder);
            string java = @"C:\PROGRAM FILES (X86)\VELREFEN\ATE-JRE\1.7.06\BIN\JAVA.EXE";
            File.WriteAllText(java, "#!/bin/sh\nexec dotnet \"" + typeof(Stubs.TtcnFramework.Program).Assembly.Location + "\" \"$@\"\n");
            File.SetUnixFileMode(java, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Directory.CreateDirectory(@"C:\temp\atelog\");
            foreach (string package in new[] { "KAC12", "KAF96" })
            {
                string packageDir = Directory.CreateDirectory(@"C:\VelreFen\ATE\SUPL_TC\CMW-" + package + @"\5.70").Name;
                File.WriteAllText(packageDir + @"\config\taconfig.xml",
                    "<testadapter>\n  <port>\n    <plugin id=\"UDPGeneralPortPlugin\" />\n    <parameter value=\"SUPL_Configuration.UpuPort\" />\n" +
                    "    <parameter id=\"taParams\">\n      <taParam id=\"UPU_IP\" value=\"127.0.0.1\" />\n    </parameter>\n  </port>\n</testadapter>\n");
                File.WriteAllText(packageDir + @"\testsuite.tsp",
                    "<testsuite>\n<ixit_MTTransport value=\"\" />\n<ixit_PositioningProtocol value=\"\" />\n<ixit_H_SLP_FQDN value=\"\" />\n</testsuite>\n");
                // The package folder lists its test suite file as the Windows package folder would.
                File.CreateSymbolicLink(Path.Combine(packageDir, "testsuite.tsp"), Path.Combine("..", packageDir + @"\testsuite.tsp"));
            }

            return folder;
        }

        public T GetService<T>() where T : class
        {
            foreach (var service in services)
            {
                if (service is T match)
                {
                    return match;
                }
            }

            throw new NotSupportedException($"The platform has no service {typeof(T).Name}.");
        }

        private sealed class LogicalSignalingAccess : ILogicalSignalingAccess
        {
            private readonly ContestPlatform platform;

            public LogicalSignalingAccess(ContestPlatform platform)
            {
                this.platform = platform;
            }

            public IDapiServiceProvider ServiceProvider => platform.Instrument;

            public string IpAddress => platform.InstrumentAddress;
        }
    }

    /// <summary>Powers the DUT and sends it AT commands; both go to the simulated UE.</summary>
    public class DutAutomationService : IDutAutomationService
    {
        private readonly ContestPlatform platform;

        public DutAutomationService(ContestPlatform platform)
        {
            this.platform = platform;
        }

        public void PowerDut(bool on)
        {
            platform.Instrument.PowerUe(on);
            platform.Reporter.Text.ReportText($"DUT powered {(on ? "on" : "off")}", ReportingTextMessageType.InfoMessage);
        }

        public string SendAtCommand(IAtCommandRequest request)
        {
            string response = platform.Instrument.SendAtCommand(request.Command);
            platform.Reporter.Text.ReportText($"AT command {request.Command}: {response}", ReportingTextMessageType.InfoMessage);
            return response;
        }
    }

    /// <summary>The licence (option key) check: no option key is installed, so it refuses every one.</summary>
    public sealed class OptionKeyCheckService : IOptionKeyCheckService
    {
        public bool VerifyOptionKey(int optionIndex) => false;
    }
}
