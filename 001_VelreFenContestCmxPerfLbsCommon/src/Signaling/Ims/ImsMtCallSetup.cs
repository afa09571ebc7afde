/*
 * Places an IMS mobile-terminated voice call to the DUT and has it answered or rejected.
 * EstablishImsMTCall creates a telephony call on a virtual UE and waits up to 60 s for it to reach
 * CallInProgress. Depending on RejectMtCall, it then sends ATA or ATH through the automation
 * service and waits 30 s for RemoteAccepted or RemoteRejected. Either failed wait throws
 * TestAbortException.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims
{
    #region using directives

    using HelperInterfaces;
    using Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;
    using Mrt.DeviceApi.SharedLib.Logging;
    using Rs.Mrt.Common.Data.Imsservercontrol.Ims;
    using System;
    using System.Linq;
    using Exception;
    using ImsCallType = Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsCallType;
    using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue;

    #endregion using directives

    public class ImsMtCallSetup
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// Set this before calling EstablishImsMTCall; true makes the expected end state
        /// RemoteRejected instead of RemoteAccepted.
        /// </summary>
        public bool RejectMtCall { get; set; } = false;
        /// <summary>
        /// Fixed to Telephony; nothing in this class changes it.
        /// </summary>
        private ImsCallType.Types.Enum CallRequestType { get; } = ImsCallType.Types.Enum.Telephony;
        private ICallConfigurator CallConfigurator { get; set; }

        public ImsMtCallSetup(ILbsCommonServiceProvider commonServiceProvider)
        {
            this.commonServiceProvider = commonServiceProvider;
        }

        public void EstablishImsMTCall()
        {
            CreateCallRequest createCallRequest = new CreateCallRequest
            {
                CallType = new Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsCallType { Value = CallRequestType }
            };
            // Reuses the newest existing virtual UE and fetches the default one only when none
            // exists yet.
            var defaultVirtualUe = commonServiceProvider.ImsConfigurator.ImsConfigurator.VirtualUeConfigurators.Count == 0
                ? commonServiceProvider.ImsConfigurator.ImsConfigurator.GetDefaultVirtualUe()
                : commonServiceProvider.ImsConfigurator.ImsConfigurator.VirtualUeConfigurators.Last();
            // Kept so that the wait predicates can read its CallState.
            CallConfigurator = defaultVirtualUe.CreateCall(createCallRequest);

            // The predicate checks only the call created above, so other calls on the same virtual
            // UE don't end the wait.
            var sequenceState = defaultVirtualUe.WaitForNextCall(TimeSpan.FromSeconds(60),
                null, () => CallConfigurator.CallState ==
                               Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsCallState.Types.Enum.CallInProgress);
            if (sequenceState == Mrt.DeviceApi.SharedLib.CommonFramework.SequenceState.Completed)
            {
                DslTrace.Information($"Call is {CallConfigurator?.CallState}", nameof(EstablishImsMTCall));
                if (RejectMtCall)
                {
                    DslReport.Information("Waiting for user to Reject the call...");
                    commonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", true,
                        TimeSpan.MaxValue, "Please reject audio call on DUT"));
                    sequenceState = defaultVirtualUe.WaitForNextCall(TimeSpan.FromSeconds(30),
                        null, () => CallConfigurator.CallState ==
                                       Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsCallState.Types.Enum
                                           .RemoteRejected);
                }
                else
                {
                    DslReport.Information("Waiting for user to Answer the call...");
                    commonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATA", true,
                        TimeSpan.MaxValue, "Please answer audio call on DUT"));
                    sequenceState = defaultVirtualUe.WaitForNextCall(TimeSpan.FromSeconds(30),
                        null, () => CallConfigurator.CallState ==
                                       Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsCallState.Types.Enum.RemoteAccepted);
                }
            }
            else
            {
                DslReport.Error("MT call could not be triggered successfully!");
                // Thrown before any AT command is sent, so no answer or reject is requested when
                // the call never reached CallInProgress.
                throw new TestAbortException("IMS MT call establishment failed");
            }
            // Logs the final call state before any failure, so a timed-out answer or reject still
            // reports where the call stopped.
            DslReport.Information($"Call is {CallConfigurator?.CallState}");
            // sequenceState now holds the result of the answer or reject wait, so this one check
            // covers both branches.
            if (sequenceState != Mrt.DeviceApi.SharedLib.CommonFramework.SequenceState.Completed)
            {
                throw new TestAbortException("IMS MT call establishment failed");
            }
        }
    }
}
