using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Services.Data.Dns;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa.Dns;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    /// <summary>
    /// Collects the tester services for one execution from the platform provider.
    /// </summary>
    public class LbsCommonServiceProvider : ILbsCommonServiceProvider
    {
        public LbsCommonServiceProvider(IContestPlatformServiceProvider serviceProvider)
        {
            ContestService = serviceProvider;
            // The DAPI handle must be taken first, because SFA, signalling, DFA, the dispatcher
            // and MMF are all derived from it in order.
            DapiHandle = serviceProvider.GetService<ILogicalSignalingAccess>().ServiceProvider;
            SfaAccess = DapiHandle.GetSfaAccess(true);
            SignalingAccess = SignalingConfigurator.GetSignalingAccess(SfaAccess);


            DfaAccess = DapiHandle.SetupDfa();
            Dispatcher = SignalingAccess.DapiSynchronousDispatcher;
            MmfConfigurator = MmfFactory.GetMmfConfigurator(SignalingAccess.Mmf);
            // Retrieve SUT information of the current execution
            DutInformationService = serviceProvider.GetService<IDutInformationService>();

            AutomationService = serviceProvider.GetService<IDutAutomationService>();
            DapiIpAddress = serviceProvider.GetService<ILogicalSignalingAccess>().IpAddress;

            // Sets up the IMS services
            ImsConfigurator = new ImsControlServiceConfigurator();

            // Contest platform Verdict Reporting
            var reporterService = serviceProvider.GetService<IReporterService>();
            VerdictReporter = reporterService.GetReporter<IVerdictReporter>();

            // A DNS service is created only when the signalling host is not the loopback address.
            // Otherwise DnsService stays null, so callers must check it.
            if (DapiIpAddress != "127.0.0.1")
            {
                var dnsConfigurator = new DnsConfigurator();
                dnsConfigurator.CreateDnsService(DfaAccess);
                DnsService = dnsConfigurator.DnsServiceService;
            }
        }

        /// <summary>
        ///     That is the original interface to the test plan and the test platform. Via that service the 
        ///     test script has access to all available services on the test platform.
        /// </summary>
        /// <value> service interface to access various playing on test platform </value>
        public IContestPlatformServiceProvider ContestService { get; }

        /// <summary>
        /// Gets the DAPI handle.
        /// </summary>
        /// <value>
        /// The DAPI handle.
        /// </value>
        public IDapiServiceProvider DapiHandle { get; }

        /// <summary>
        ///     Gets the SFA access.
        /// </summary>
        /// <value>
        ///     The SFA access.
        /// </value>
        public ISfaAccess SfaAccess { get; }

        /// <summary>
        ///     Gets the signaling access.
        /// </summary>
        /// <value>
        ///     The signaling access.
        /// </value>
        public ISignalingAccess SignalingAccess { get; }

        /// <summary>
        ///     Gets the DFA access.
        /// </summary>
        /// <value>
        ///     The DFA access.
        /// </value>
        public IDfaAccess DfaAccess { get; }

        /// <summary>
        /// These listeners are not created here and remain null until a caller assigns them.
        /// </summary>
        public PeerMsgListener PeerMsgListener { get; set; }
        public PeerMsgListenerNr PeerMsgListenerNr { get; set; }

        public IDapiSynchronousDispatcher Dispatcher { get; }

        public IMmfConfigurator MmfConfigurator { get; }

        /// <summary>
        ///     cares of all DUT related information (settings, diagnostic mode etc.)
        /// </summary>
        public IDutInformationService DutInformationService { get; }

        /// <summary>
        ///     DUT automation service
        /// </summary>
        public IDutAutomationService AutomationService { get; }

        public string DapiIpAddress { get; }

        public ImsControlServiceConfigurator ImsConfigurator { get; }

        public IVerdictReporter VerdictReporter { get; }

        public IDnsServiceService DnsService { get; }

        /// <summary>
        /// Waits the given number of milliseconds while still pumping DAPI events. The stop
        /// predicate always returns false, so the full timeout elapses.
        /// </summary>
        public void DispatcherSleep(double timeout)
        {
            Dispatcher.DispatchEvents(TimeSpan.FromMilliseconds(timeout), () => false);
        }
    }
}
