/*
 * Sets up an IMS mobile-originated emergency call and records the UE's IP address once the call is
 * up. EstablishImsMoCall runs three steps in order. First it chooses the virtual UE's signalling
 * type and subscribes to the dedicated bearer accept. Next it sends ATD 911 through the automation
 * service. Last it waits for a QCI 7 dedicated bearer and an accepted call. The bearer-accept
 * handler and the bearer wait share IsDedicatedBearerActivated, so the subscription has to be in
 * place before dialling or an early accept is missed. Any failed wait throws
 * TestRecoveryException.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims
{
    using System;
    using System.Linq;
    using Exception;
    using HelperInterfaces;
    using Mrt.DeviceApi.SharedLib.CommonFramework;
    using Rs.Mrt.Common.Data.Imsservercontrol.Ims;
    using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
    using Litseners;
    using mddb_eps_nas_all;
    using Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;
    using Mrt.DeviceApi.SharedLib.Logging;
    using Mrt.DeviceApi.SharedLib.SignalingCore.Ue.Nas;

    public class ImsMoCallSetup
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;
        /// <summary>
        /// Default virtual UE, fetched once in the constructor and used both for the signalling
        /// type and for call tracking.
        /// </summary>
        private readonly IVirtualUeConfigurator virtualUeConfigurator;
        public string EmergencyIpAddress { get; private set; }
        private ICallConfigurator CallConfigurator { get; set; }
        /// <summary>
        /// Set by the bearer-accept handler; it lets the bearer wait succeed even if the bearer
        /// list shows no active QCI 7 bearer.
        /// </summary>
        private bool IsDedicatedBearerActivated { get; set; }

        public ImsMoCallSetup(ILbsCommonServiceProvider commonServiceProvider)
        {
            this.commonServiceProvider = commonServiceProvider;
            virtualUeConfigurator = this.commonServiceProvider.ImsConfigurator.ImsConfigurator.GetDefaultVirtualUe();
            IsDedicatedBearerActivated = false;
        }
        public void EstablishImsMoCall(int callConfiguatorIndex = 0)
        {
            ConfigureImsCallSignalingType();
            Dial911();
            WaitforImsMoCallSetup(callConfiguatorIndex);
        }
        public void ConfigureImsCallSignalingType()
        {
            // Each call adds one subscription, and the handler removes it after the first accept.
            commonServiceProvider.PeerMsgListener.OnEsmActivateDedicatedEpsBearerContextAccept += HandleEsmActivateDedicatedEpsBearerContextAccept;
            if (commonServiceProvider.DutInformationService.Parameters.CommonParameters.SignallingType ==
                CommonTypes.Enumerations.ImsSignallingType.WithoutPreconditions)
            {
                virtualUeConfigurator.VirtualUeService.SetSignallingType(ImsSignallingType.Types.Enum.NoPrecon);
                DslTrace.Information("Setting Without Preconditions", nameof(ConfigureImsCallSignalingType));
            }
            else if (commonServiceProvider.DutInformationService.Parameters.CommonParameters.SignallingType ==
                     CommonTypes.Enumerations.ImsSignallingType.Simple)
            {
                DslTrace.Information("Setting Simple Call flow", nameof(ConfigureImsCallSignalingType));
                virtualUeConfigurator.VirtualUeService.SetSignallingType(ImsSignallingType.Types.Enum.Simple);
            }
            else
            {
                // For any other signalling type the virtual UE keeps its current setting and setup
                // continues.
                DslTrace.Error("Unhandled SignallingType", nameof(ConfigureImsCallSignalingType));
            }
        }
        public void Dial911()
        {
            commonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATD 911", true, TimeSpan.MaxValue,
                "Dial 911 and press Ok"));
            DslReport.Information("Dial 911");
        }
        public void WaitforImsMoCallSetup(int callConfiguatorIndex = 0)
        {
            // Last() takes the most recently added default bearer and throws
            // InvalidOperationException if there is none.
            IEpsDefaultBearerConfigurator defaultBearerImsOrSos =
                commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator
                    .EpsDefaultBearerConfigurators.Last();
            // Waits up to 180 s for either an active QCI 7 dedicated bearer under that default
            // bearer or the accept flag.
            var defaultBearerImsOrSosCheck = defaultBearerImsOrSos.WaitForCriteriaCompletion(TimeSpan.FromSeconds(180),
                () => defaultBearerImsOrSos.DedicatedBearerConfigurators.Any(e =>
                           Equals(EpsQci.Types.Enum.Qci7, e.EpsQci) &&
                           Equals(EpsBearerStatus.Types.Enum.Active, e.EpsBearerStatus)) || IsDedicatedBearerActivated);

            if (defaultBearerImsOrSosCheck)
            {
                CallConfigurator = virtualUeConfigurator.AddCallConfigurator(callConfiguatorIndex);
                // Passes when any call configurator, not only the one just added, reaches
                // RemoteAccepted within 30 s.
                var sequenceState = virtualUeConfigurator.WaitForNextCall(TimeSpan.FromSeconds(30),
                    null, () =>
                        virtualUeConfigurator.CallConfigurators.Any(c => c.CallState == ImsCallState.Types.Enum.RemoteAccepted));
                if (sequenceState == SequenceState.Completed)
                {
                    DslReport.Information($"Call is {CallConfigurator?.CallState}");
                    // First() throws if no client is Registered; EmergencyIpAddress stays null
                    // until this succeeds.
                    EmergencyIpAddress = commonServiceProvider.ImsConfigurator.ImsConfigurator.ClientConfigurators
                        .First(c => c.ImsRegistrationState == ImsRegistrationState.Types.Enum.Registered)
                        .UeIpAddress;
                    DslTrace.Information("Emergency Ip Address " + EmergencyIpAddress, nameof(WaitforImsMoCallSetup));
                }
                else
                {
                    throw new TestRecoveryException("IMS MO call establishment failed");
                }
            }
            else
            {
                throw new TestRecoveryException("IMS MO call establishment failed");
            }
        }
        private void HandleEsmActivateDedicatedEpsBearerContextAccept(object sender, PeerMsgEventArgs<_EsmActivateDedicatedEpsBearerContextAccept> args)
        {
            IsDedicatedBearerActivated = true;
            // Unsubscribes itself so the flag is set only once per subscription.
            commonServiceProvider.PeerMsgListener.OnEsmActivateDedicatedEpsBearerContextAccept -= HandleEsmActivateDedicatedEpsBearerContextAccept;
        }
    }
}
