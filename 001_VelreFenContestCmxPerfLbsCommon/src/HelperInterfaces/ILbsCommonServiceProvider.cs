/*
 * Gathers the platform services, device API accesses, dispatcher, configurators, DNS service and
 * verdict reporter behind one interface, so a consumer reaches each of them through a single
 * object.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    using Interfaces.ContestServices;
    using Mrt.DeviceApi.ServiceProvider;
    using Mrt.DeviceApi.SharedLib.CmxControl;
    using Mrt.DeviceApi.SharedLib.DataServices.Dfa;
    using Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;
    using Mrt.DeviceApi.SharedLib.Mmf;
    using Mrt.DeviceApi.SharedLib.SignalingCore;
    using Signaling.Litseners;
    using Mrt.DeviceApi.Services.Data.Dns;

    public interface ILbsCommonServiceProvider
    {
        IContestPlatformServiceProvider ContestService { get; }

        IDapiServiceProvider DapiHandle { get; }
        ISfaAccess SfaAccess { get; }
        ISignalingAccess SignalingAccess { get; }
        IDfaAccess DfaAccess { get; }
        /// <summary>
        /// The two peer message listeners are the only settable members, so they can be assigned or
        /// replaced after the provider exists. Readers see whichever instance was assigned last.
        /// </summary>
        PeerMsgListener PeerMsgListener { get; set; }
        PeerMsgListenerNr PeerMsgListenerNr { get; set; }

        IDapiSynchronousDispatcher Dispatcher { get; }
        IMmfConfigurator MmfConfigurator { get; }
        IDutInformationService DutInformationService { get; }
        IDutAutomationService AutomationService { get; }
        string DapiIpAddress { get; }
        ImsControlServiceConfigurator ImsConfigurator { get; }
        IVerdictReporter VerdictReporter { get; }
        IDnsServiceService DnsService { get; }
        /// <summary>
        /// The interface does not fix the unit of the timeout.
        /// </summary>
        void DispatcherSleep(double timeout);
    }
}
