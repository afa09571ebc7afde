// Stand-in for the test platform itself: it holds the services a test case reaches through GetService<T>() and the
// simulated instrument, and hands them out.
using System;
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
