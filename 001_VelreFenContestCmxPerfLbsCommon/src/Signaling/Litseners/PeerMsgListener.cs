/*
 * Turns raw signaling traffic from a test environment into typed .NET events. The constructor
 * subscribes three callbacks: one for downlink EPS NAS peer messages, one for uplink EPS NAS peer
 * messages and one for LTE RRC protocol events. It keeps each subscription handle so that Dispose
 * can end them. Each callback copies the payload bytes, hands them to an MDDB decoder as a native
 * buffer with the length given in bits, and walks the decoded choice tree; for the message kinds
 * it knows, it raises the matching event with this listener as sender. A kind whose event has no
 * subscriber, or that has no event at all, is only traced, and the RRC callback also records per
 * LTE message type the cell of the latest event of that type.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CommonTypes;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Nas.Config;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using System;
using System.Collections.Generic;
using mddb_eps_nas_all;
using mddb_lterrcasn1;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners
{
    /// <summary>
    /// Owns the subscriptions it creates; dispose it to stop receiving callbacks through them.
    /// Event handlers run synchronously on whatever thread delivers the signaling callback.
    /// </summary>
    public class PeerMsgListener : IDisposable
    {
        /// <summary>
        /// Set when the first Dispose call finishes, so any later call returns at the guard without
        /// touching the subscription list again.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Handles returned by the three Subscribe calls in the constructor. Dispose disposes each
        /// of them, and that is the listener's only way of ending its subscriptions.
        /// </summary>
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        /// <summary>
        /// Maps each LTE RRC message type to the cell value of the most recent protocol event of
        /// that type. A new event of the same type overwrites the entry, so the map holds at most
        /// one cell per type.
        /// </summary>
        private readonly Dictionary<Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum, string> lastCellResourceNames = new Dictionary<Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum, string>();

        /// <summary>
        /// Subscribes as soon as it runs, so callbacks can arrive before any caller has attached to
        /// the events below. Such messages are still decoded and traced, but they raise nothing.
        /// </summary>
        public PeerMsgListener(ILbsCommonServiceProvider commonServiceProvider)
        {
            SignalingAccess = commonServiceProvider.SignalingAccess;

            // should be the default UE instance
            IUeNasContextService epsL3Configurator = SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext();

            // should be the only MME available
            // since EPS has merged EMM and EMS into one peer message only we need to monitor EPS Peer messages
            disposables.Add(epsL3Configurator.EpsDlPeerMsgService.Subscribe(HandleEpsDlPeerMsg));
            // Uplink NAS traffic goes to a separate handler because it is decoded with a different
            // top-level message type than the downlink traffic.
            disposables.Add(epsL3Configurator.EpsUlPeerMsgService.Subscribe(HandleEpsUlPeerMsg));

            // RRC traffic comes from the LTE service of the core network configurator rather than
            // from the UE NAS context used above.
            ILteServiceService lteConfigurator = SignalingAccess.CoreNetworkConfigurator.As.GetLteService();

            // One subscription covers every LTE RRC message type; HandleRrcPeerMsg tells them
            // apart by the type carried in each event.
            disposables.Add(lteConfigurator.GetProtocolEvent().Subscribe(HandleRrcPeerMsg));
        }

        /// <summary>
        /// Raised from HandleEpsDlPeerMsg: attach accept and reject, tracking area update accept
        /// and reject, and the default, dedicated and deactivate bearer context requests. Every
        /// other NAS event in this block, down to OnEsmPdnDisconnectRequest, is raised from
        /// HandleEpsUlPeerMsg.
        /// </summary>
        public event PeerMsgEventHandler<_EmmMsgAttachAccept> OnEmmMsgAttachAccept;
        public event PeerMsgEventHandler<_EmmMsgAttachRequest> OnEmmMsgAttachRequest;
        public event PeerMsgEventHandler<_EmmMsgAttachReject> OnEmmMsgAttachReject;
        public event PeerMsgEventHandler<_EsmActivateDefaultEpsBearerContextAccept> OnEsmActivateDefaultEpsBearerContextAccept;
        public event PeerMsgEventHandler<_EsmActivateDefaultEpsBearerContextRequest> OnEsmActivateDefaultEpsBearerContextRequest;
        public event PeerMsgEventHandler<_EsmActivateDedicatedEpsBearerContextRequest> OnEsmActivateDedicatedEpsBearerContextRequest;
        public event PeerMsgEventHandler<_EsmActivateDedicatedEpsBearerContextAccept> OnEsmActivateDedicatedEpsBearerContextAccept;
        public event PeerMsgEventHandler<_EsmDeactivateEpsBearerContextRequest> OnEsmDeactivateEpsBearerContextRequest;
        public event PeerMsgEventHandler<_EsmDeactivateEpsBearerContextAccept> OnEsmDeactivateEpsBearerContextAccept;
        public event PeerMsgEventHandler<_EmmMsgDetachRequest> OnEmmMsgDetachRequest;
        public event PeerMsgEventHandler<_EmmMsgDetachAccept> OnEmmMsgDetachAccept;
        public event PeerMsgEventHandler<_EmmMsgTrackingAreaUpdateRequest> OnEmmMsgTrackingAreaUpdateRequest;
        public event PeerMsgEventHandler<_EmmMsgTrackingAreaUpdateReject> OnEmmMsgTrackingAreaUpdateReject;
        public event PeerMsgEventHandler<_EmmMsgTrackingAreaUpdateAccept> OnEmmMsgTrackingAreaUpdateAccept;
        public event PeerMsgEventHandler<_EmmMsgIdentityResponse> OnEmmMsgIdentityResponse;
        public event PeerMsgEventHandler<_EmmMsgGutiReallocationComplete> OnEmmMsgGutiReallocationComplete;
        public event PeerMsgEventHandler<_EmmMsgServiceRequest> OnEmmMsgServiceRequest;    // Ul only

        public event PeerMsgEventHandler<_EmmMsgSecurityModeReject> OnEmmMsgSecurityModeReject;       // Ul only

        public event PeerMsgEventHandler<_EsmInformationResponse> OnEsmInformationResponse;
        public event PeerMsgEventHandler<_EsmPdnConnectivityRequest> OnEsmPdnConnectivityRequest;          // Ul only

        public event PeerMsgEventHandler<_EsmPdnDisconnectRequest> OnEsmPdnDisconnectRequest;       // Ul only

        /// <summary>
        /// Raised from HandleRrcPeerMsg when an uplink DCCH message carries UE capability
        /// information. Every RRC event down to OnSCGFailureInformationNR_r15 comes from that
        /// handler, sorted by the LTE message type of each event.
        /// </summary>
        public event PeerMsgEventHandler<_UECapabilityInformation> OnUECapabilityInformation;

        public event PeerMsgEventHandler<_MeasurementReport> OnMeasurementReport;

        public event PeerMsgEventHandler<_SecurityModeFailure> OnRrcSecurityModeFailure;

        public event PeerMsgEventHandler<_RRCConnectionReconfigurationComplete> OnRrcConnectionReconfigurationComplete;

        /// <summary>
        /// Reconfiguration and release are the only events raised from downlink DCCH messages.
        /// </summary>
        public event PeerMsgEventHandler<_RRCConnectionReconfiguration> OnRrcConnectionReconfiguration;

        public event PeerMsgEventHandler<_RRCConnectionRelease> OnRrcConnectionRelease;

        /// <summary>
        /// Raised from downlink PCCH messages. Unlike the other events, it is invoked with a
        /// null-conditional call, and nothing is traced when no one is subscribed.
        /// </summary>
        public event PeerMsgEventHandler<_Paging> OnPaging;

        /// <summary>
        /// Request and reestablishment request come from uplink CCCH messages; setup complete comes
        /// from uplink DCCH.
        /// </summary>
        public event PeerMsgEventHandler<_RRCConnectionRequest> OnRrcConnectionRequest;

        public event PeerMsgEventHandler<_RRCConnectionSetupComplete> OnRrcConnectionSetupComplete;

        public event PeerMsgEventHandler<_RRCConnectionReestablishmentRequest> OnRrcConnectionReestablishmentRequest;

        /// <summary>
        /// Raised for the NR SCG failure message found in the c2 branch of the uplink DCCH message
        /// class extension.
        /// </summary>
        public event PeerMsgEventHandler<_SCGFailureInformationNR_r15> OnSCGFailureInformationNR_r15;

        /// <summary>
        /// Both are raised from HandleEpsUlPeerMsg, as the last two EMM kinds it checks.
        /// </summary>
        public event PeerMsgEventHandler<_EmmMsgUplinkNasTransport> OnEmmMsgUplinkNasTransport;
        public event PeerMsgEventHandler<_EmmMsgInformation> OnEmmMsgInformation;

        /// <summary>
        /// Exposes the per-type cell map filled by HandleRrcPeerMsg; callers cannot change entries
        /// through it. It stays empty until the first RRC event that carries a payload arrives.
        /// </summary>
        public IReadOnlyDictionary<Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum, string> LastCellResourceNames => lastCellResourceNames.AsReadOnly();

        /// <summary>
        /// Kept from the service provider; only the constructor reads it.
        /// </summary>
        private ISignalingAccess SignalingAccess { get; }

        /// <summary>
        /// Public entry of the dispose pattern. It releases the subscriptions through
        /// Dispose(true), then tells the garbage collector not to run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs how many measurement IDs a downlink RRC connection reconfiguration adds or
        /// modifies. It reads straight through the c1 and r8 branches of the message, so the caller
        /// must already know that c1 and rrcConnectionReconfiguration are active, as at its one
        /// call site.
        /// </summary>
        private static void PrintMeasElementCount(ref _DL_DCCH_Message asp)
        {
            int count = asp.message.c1.rrcConnectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.measConfig.measIdToAddModList.getElementCount();

            // A negative count is not logged; a count of zero is.
            if (count >= 0)
            {
                DslTrace.Information(string.Format($"HandleRrcDlPeerMsg: rrcConnectionReconfiguration configured with MeasuConfig {count}"), nameof(PrintMeasElementCount));
            }
        }

        /// <summary>
        /// Does its work once, because a repeated call returns at the guard. With disposing true it
        /// disposes every subscription handle and empties the list; with false it only sets the
        /// flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                DslTrace.Information($"Dispose", nameof(Dispose));

                foreach (IDisposable disposable in disposables)
                {
                    disposable.Dispose();
                }

                // Clearing drops the list's references to the disposed handles, so the listener no
                // longer holds them.
                disposables.Clear();
            }

            disposed = true;
        }

        /// <summary>
        /// Handles downlink EPS NAS messages. An event with no peer message or no byte value is
        /// ignored without a trace. Otherwise the bytes are logged as hex, decoded as an
        /// _EpsL3Message, and sorted first by protocol discriminator and then by the message choice
        /// under the Default header.
        /// </summary>
        private void HandleEpsDlPeerMsg(EpsDlPeerMsgPub message)
        {
            if (message.PeerMsg != null && message.PeerMsg.Bytes?.Value != null)
            {
                DslTrace.Debug($"PeerMsgListener: received Dl Peer Message with length {message.PeerMsg.Bytes.Value.Length}", nameof(HandleEpsDlPeerMsg));

                //parse arguments
                byte[] msg = message.PeerMsg.Bytes.Value.ToByteArray();

                // BitConverter renders the bytes as dash-separated hex pairs, for example 0A-FF
                // for two bytes.
                DslTrace.Information($"Received Dl bytes: {BitConverter.ToString(msg)}", $"{this}");

                // The decoder works on a native byte array, so the managed copy is turned into one
                // here. That array is freed right after the factory call, before the decoded
                // message is read.
                mddb_eps_nas_all.SWIGTYPE_p_unsigned_char bufferOfOctets = MddbDecodingHelper.ToMddbByteArrayEpsNasAll(msg);
                // Length is passed in bits: a 12-byte message gives 96.
                _EpsL3Message epsL3Message = _EpsL3Message.factory(bufferOfOctets, msg.Length * 8);
                mddb_eps_nas_all.mddb_eps_nas_all.delete_byteArray(bufferOfOctets);

                // Anything that is neither mobility nor session management falls to the last else
                // and is only traced.
                if (epsL3Message.Choice.isActive_PdEpsMobilityManagement())
                {
                    _PdEpsMobilityManagement pdEpsMmMessage = epsL3Message.Choice.PdEpsMobilityManagement;
                    // Each branch tests both the message kind and the presence of a subscriber. If
                    // the kind matches but no one is subscribed, the test fails and the chain
                    // moves on, so such a message ends in the generic trace below rather than
                    // raising an event.
                    if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgAttachAccept() && OnEmmMsgAttachAccept != null)
                    {
                        OnEmmMsgAttachAccept.Invoke(this, new PeerMsgEventArgs<_EmmMsgAttachAccept>(pdEpsMmMessage.Header.Default.Choice.EmmMsgAttachAccept));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgAttachReject() && OnEmmMsgAttachReject != null)
                    {
                        //format: 4.4.4 & 5.5.1.2.4
                        OnEmmMsgAttachReject.Invoke(this, new PeerMsgEventArgs<_EmmMsgAttachReject>(pdEpsMmMessage.Header.Default.Choice.EmmMsgAttachReject));

                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgAttachComplete())
                    {
                        // Attach complete has no event of its own here; it is only traced.
                        DslTrace.Information("Received EmmMsgAttachComplete message", nameof(HandleEpsDlPeerMsg));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgTrackingAreaUpdateReject() && OnEmmMsgTrackingAreaUpdateReject != null)
                    {
                        OnEmmMsgTrackingAreaUpdateReject.Invoke(this, new PeerMsgEventArgs<_EmmMsgTrackingAreaUpdateReject>(pdEpsMmMessage.Header.Default.Choice.EmmMsgTrackingAreaUpdateReject));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgTrackingAreaUpdateAccept() && OnEmmMsgTrackingAreaUpdateAccept != null)
                    {
                        OnEmmMsgTrackingAreaUpdateAccept.Invoke(this, new PeerMsgEventArgs<_EmmMsgTrackingAreaUpdateAccept>(pdEpsMmMessage.Header.Default.Choice.EmmMsgTrackingAreaUpdateAccept));
                    }
                    else
                    {
                        // Reached by any other EMM kind, and by the kinds above whose event has no
                        // subscriber.
                        DslTrace.Information("Received PdEpsMobilityManagement message", nameof(HandleEpsDlPeerMsg));
                    }
                }
                else if (epsL3Message.Choice.isActive_PdEpsSessionManagement())
                {
                    _PdEpsSessionManagement pdEpsSmMessage = epsL3Message.Choice.PdEpsSessionManagement;

                    // Session management follows the same pattern: kind and subscriber must both
                    // hold, and anything else ends in the unhandled trace.
                    if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmActivateDefaultEpsBearerContextRequest() && OnEsmActivateDefaultEpsBearerContextRequest != null)
                    {
                        OnEsmActivateDefaultEpsBearerContextRequest.Invoke(this, new PeerMsgEventArgs<_EsmActivateDefaultEpsBearerContextRequest>(pdEpsSmMessage.Header.Default.Choice.EsmActivateDefaultEpsBearerContextRequest));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmActivateDedicatedEpsBearerContextRequest() && OnEsmActivateDedicatedEpsBearerContextRequest != null)
                    {
                        OnEsmActivateDedicatedEpsBearerContextRequest.Invoke(this, new PeerMsgEventArgs<_EsmActivateDedicatedEpsBearerContextRequest>(pdEpsSmMessage.Header.Default.Choice.EsmActivateDedicatedEpsBearerContextRequest));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmDeactivateEpsBearerContextRequest() && OnEsmDeactivateEpsBearerContextRequest != null)
                    {
                        OnEsmDeactivateEpsBearerContextRequest.Invoke(this, new PeerMsgEventArgs<_EsmDeactivateEpsBearerContextRequest>(pdEpsSmMessage.Header.Default.Choice.EsmDeactivateEpsBearerContextRequest));
                    }
                    else
                    {
                        DslTrace.Information("Received unhandled Dl PdEpsSessionManagement", $"{this}");
                    }
                }
                else
                {
                    DslTrace.Information("Received unhandled Dl PdEpsTestControl", $"{this}");
                }
            }
        }

        /// <summary>
        /// Handles every LTE RRC protocol event. It records the event's cell under its message type
        /// and copies the bytes into one native buffer. It then picks a decoder by message type:
        /// uplink DCCH, downlink DCCH, downlink PCCH or uplink CCCH. Any other type is only logged
        /// as an error.
        /// </summary>
        private void HandleRrcPeerMsg(LteProtocolEvent message)
        {
            // An event without a message or without bytes is skipped entirely, so it neither
            // updates the cell map nor allocates a buffer.
            if (message.Message != null && message.Message.Bytes?.Value != null)
            {
                // Written before the type is checked, so types that no branch handles still update
                // the map. For example, two downlink DCCH events from cells A and then B leave B
                // stored for that type.
                lastCellResourceNames[message.Message.Type.Value] = message.Cell.Value;

                byte[] msg = message.Message.Bytes.Value.ToByteArray();
                // Unlike in the NAS handlers, this buffer stays alive through the branch that
                // decodes it and is freed once at the end of the method.
                mddb_lterrcasn1.SWIGTYPE_p_unsigned_char bufferOfOctets = MddbDecodingHelper.ToMddbByteArrayLteRrcAsn1(msg);

                if (message.Message.Type.Value == Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum.UlDcchMessage)
                {
                    DslTrace.Debug($"HandleRrcUlPeerMsg: received Ul Rrc Dcch Peer Message with length {message.Message.Bytes.Value.Length}", nameof(HandleRrcPeerMsg));

                    // The factory gets the shared buffer and the length in bits, for example 40
                    // for a 5-byte message.
                    _UL_DCCH_Message uldcch = _UL_DCCH_Message.factory(bufferOfOctets, msg.Length * 8);

                    // Only the c1 choice, and the c2 choice of the message class extension, are
                    // inspected; any other form is logged as an error.
                    if (uldcch.message.isActive_c1())
                    {
                        // As in the NAS handlers, a matching kind with no subscriber falls through
                        // to the next test and ends in the error trace.
                        if (uldcch.message.c1.isActive_ueCapabilityInformation() && OnUECapabilityInformation != null)
                        {
                            OnUECapabilityInformation.Invoke(this, new PeerMsgEventArgs<_UECapabilityInformation>(uldcch.message.c1.ueCapabilityInformation));
                        }
                        else if (uldcch.message.c1.isActive_measurementReport() && OnMeasurementReport != null)
                        {
                            _MeasurementReport ul = uldcch.message.c1.measurementReport;
                            OnMeasurementReport.Invoke(this, new PeerMsgEventArgs<_MeasurementReport>(uldcch.message.c1.measurementReport));
                        }
                        else if (uldcch.message.c1.isActive_securityModeFailure() && OnRrcSecurityModeFailure != null)
                        {
                            OnRrcSecurityModeFailure.Invoke(this, new PeerMsgEventArgs<_SecurityModeFailure>(uldcch.message.c1.securityModeFailure));
                        }
                        else if (uldcch.message.c1.isActive_rrcConnectionSetupComplete() && OnRrcConnectionSetupComplete != null)
                        {
                            // The selected PLMN value is read from the r8 extension and logged
                            // before subscribers run.
                            long selPlmnid = uldcch.message.c1.rrcConnectionSetupComplete.criticalExtensions.c1.rrcConnectionSetupComplete_r8.selectedPLMN_Identity.value;
                            DslTrace.Information($"HandleRrcUlPeerMsg: Received rrcConnectionSetupComplete with selected PLMN id:  {selPlmnid}", nameof(HandleRrcPeerMsg));
                            OnRrcConnectionSetupComplete.Invoke(this, new PeerMsgEventArgs<_RRCConnectionSetupComplete>(uldcch.message.c1.rrcConnectionSetupComplete));
                        }
                        else if (uldcch.message.c1.isActive_rrcConnectionReconfigurationComplete() && OnRrcConnectionReconfigurationComplete != null)
                        {
                            OnRrcConnectionReconfigurationComplete.Invoke(this, new PeerMsgEventArgs<_RRCConnectionReconfigurationComplete>(uldcch.message.c1.rrcConnectionReconfigurationComplete));
                            // Read after subscribers have run. It walks six nested
                            // nonCriticalExtension levels to reach the NR SCG configuration
                            // response and logs its value.
                            string scgConfigResponseNR_r15 = uldcch.message.c1.rrcConnectionReconfigurationComplete.criticalExtensions.rrcConnectionReconfigurationComplete_r8.nonCriticalExtension.nonCriticalExtension.nonCriticalExtension.nonCriticalExtension.nonCriticalExtension.nonCriticalExtension.scg_ConfigResponseNR_r15.value;
                            DslTrace.Information($"HandleRrcUlPeerMsg: Received RRCConnectionReconfigurationComplete and scgConfigResponseNRr15 is set  :  " + scgConfigResponseNR_r15, nameof(HandleRrcPeerMsg));
                        }
                        else
                        {
                            DslTrace.Error("Unhandled type", nameof(HandleRrcPeerMsg));
                        }
                    }
                    else if (uldcch.message.isActive_messageClassExtension() && uldcch.message.messageClassExtension.isActive_c2())
                    {
                        // No else follows, so a c2 message of another kind, or an SCG failure with
                        // no subscriber, is dropped without any trace.
                        if (uldcch.message.messageClassExtension.c2.isActive_scgFailureInformationNR_r15() && OnSCGFailureInformationNR_r15 != null)
                        {
                            OnSCGFailureInformationNR_r15.Invoke(this, new PeerMsgEventArgs<_SCGFailureInformationNR_r15>(uldcch.message.messageClassExtension.c2.scgFailureInformationNR_r15));
                            DslTrace.Information($"HandleRrcUlPeerMsg: Received _SCGFailureInformationNR_r15", $"{this}");
                        }
                    }
                    else
                    {
                        DslTrace.Error("Unhandled type", nameof(HandleRrcPeerMsg));
                    }
                }
                else if (message.Message.Type.Value == Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum.DlDcchMessage)
                {
                    DslTrace.Debug($"HandleRrcDlPeerMsg: received Dl Rrc Dcch Peer Message with length {message.Message.Bytes.Value.Length}", nameof(HandleRrcPeerMsg));

                    _DL_DCCH_Message dldcch = _DL_DCCH_Message.factory(bufferOfOctets, msg.Length * 8);

                    // Downlink DCCH is the only RRC path that logs the full payload as hex.
                    DslTrace.Information("Received DlDcch bytes: " + BitConverter.ToString(msg), $"{this}");

                    // A downlink DCCH message outside c1 matches no branch and is dropped without
                    // a trace.
                    if (dldcch.message.isActive_c1())
                    {
                        if (dldcch.message.c1.isActive_rrcConnectionReconfiguration() && OnRrcConnectionReconfiguration != null)
                        {
                            OnRrcConnectionReconfiguration.Invoke(this, new PeerMsgEventArgs<_RRCConnectionReconfiguration>(dldcch.message.c1.rrcConnectionReconfiguration));
                            // The measurement count is logged only after subscribers have handled
                            // the reconfiguration, and only when someone is subscribed.
                            PrintMeasElementCount(ref dldcch);
                        }
                        else if (dldcch.message.c1.isActive_rrcConnectionRelease() && OnRrcConnectionRelease != null)
                        {
                            OnRrcConnectionRelease.Invoke(this, new PeerMsgEventArgs<_RRCConnectionRelease>(dldcch.message.c1.rrcConnectionRelease));
                            DslTrace.Information("HandleRrcUlPeerMsg: Sent _RRCConnectionRelease", $"{this}");
                        }
                        else
                        {
                            DslTrace.Error("Unhandled type", nameof(HandleRrcPeerMsg));
                        }
                    }
                }
                else if (message.Message.Type.Value == Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum.DlPcchMessage)
                {
                    DslTrace.Debug($"HandleRrcDlPeerMsg: received Dl Rrc Pcch Peer Message with length {message.Message.Bytes.Value.Length}", nameof(HandleRrcPeerMsg));

                    // PCCH messages are checked for paging only; other kinds and non-c1 messages
                    // raise nothing and log nothing.
                    _PCCH_Message pcchMessage = _PCCH_Message.factory(bufferOfOctets, msg.Length * 8);

                    if (pcchMessage.message.isActive_c1())
                    {
                        if (pcchMessage.message.c1.isActive_paging())
                        {
                            OnPaging?.Invoke(this, new PeerMsgEventArgs<_Paging>(pcchMessage.message.c1.paging));
                        }
                    }
                }
                else if (message.Message.Type.Value == Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteMessageType.Types.Enum.UlCcchMessage)
                {
                    DslTrace.Debug($"HandleRrcDlPeerMsg: received Ul Rrc Ccch Peer Message with length {message.Message.Bytes.Value.Length}", nameof(HandleRrcPeerMsg));

                    // Uplink CCCH carries the connection request and the reestablishment request.
                    // Other c1 kinds are logged as errors, and non-c1 messages are dropped.
                    _UL_CCCH_Message uclcch = _UL_CCCH_Message.factory(bufferOfOctets, msg.Length * 8);

                    if (uclcch.message.isActive_c1())
                    {
                        if (uclcch.message.c1.isActive_rrcConnectionRequest() && OnRrcConnectionRequest != null)
                        {
                            OnRrcConnectionRequest.Invoke(this, new PeerMsgEventArgs<_RRCConnectionRequest>(uclcch.message.c1.rrcConnectionRequest));
                        }
                        else if (uclcch.message.c1.isActive_rrcConnectionReestablishmentRequest() && OnRrcConnectionReestablishmentRequest != null)
                        {
                            OnRrcConnectionReestablishmentRequest.Invoke(this, new PeerMsgEventArgs<_RRCConnectionReestablishmentRequest>(uclcch.message.c1.rrcConnectionReestablishmentRequest));
                        }
                        else
                        {
                            DslTrace.Error("Unhandled type", nameof(HandleRrcPeerMsg));
                        }
                    }
                }
                else
                {
                    // Reached by any RRC message type that has no decoder here; the cell map was
                    // already updated above.
                    DslTrace.Error("Unhandled type", nameof(HandleRrcPeerMsg));
                }

                // Frees the buffer allocated at the top, after whichever branch ran.
                mddb_lterrcasn1.mddb_lterrcasn1.delete_byteArray(bufferOfOctets);
            }
        }

        /// <summary>
        /// Handles uplink EPS NAS messages with the same null checks and hex trace as the downlink
        /// handler. It decodes with _EpsL3MessageUser and raises the uplink event set.
        /// </summary>
        private void HandleEpsUlPeerMsg(EpsUlPeerMsgPub message)
        {
            if (message.PeerMsg != null && message.PeerMsg.Bytes?.Value != null)
            {
                DslTrace.Debug($"PeerMsgListener: received Ul Peer Message with length {message.PeerMsg.Bytes.Value.Length}", nameof(HandleEpsUlPeerMsg));

                // parse arguments
                byte[] msg = message.PeerMsg.Bytes.Value.ToByteArray();
                DslTrace.Information($"Received Ul bytes: {BitConverter.ToString(msg)}", $"{this}");

                mddb_eps_nas_all.SWIGTYPE_p_unsigned_char bufferOfOctets = MddbDecodingHelper.ToMddbByteArrayEpsNasAll(msg);
                // The buffer is freed straight after decoding, as on the downlink path, and the
                // bit length is again eight times the byte count.
                _EpsL3MessageUser epsL3Message = _EpsL3MessageUser.factory(bufferOfOctets, msg.Length * 8);
                mddb_eps_nas_all.mddb_eps_nas_all.delete_byteArray(bufferOfOctets);

                if (epsL3Message.Choice.isActive_PdEpsMobilityManagement())
                {
                    _PdEpsMobilityManagement pdEpsMmMessage = epsL3Message.Choice.PdEpsMobilityManagement;

                    // A service request is recognised by the header form itself, not by a choice
                    // under the Default header as every other EMM kind here is.
                    if (pdEpsMmMessage.Header.isActive_ServiceRequestMsg() && OnEmmMsgServiceRequest != null)
                    {
                        DslTrace.Debug($"PeerMsgListener: received Ul EmmMsgServiceRequest", nameof(HandleEpsUlPeerMsg));
                        OnEmmMsgServiceRequest.Invoke(this, new PeerMsgEventArgs<_EmmMsgServiceRequest>(pdEpsMmMessage.Header.ServiceRequestMsg.EmmMsgServiceRequest));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgAttachRequest() && OnEmmMsgAttachRequest != null)
                    {
                        DslTrace.Debug("PeerMsgListener: received Ul EmmMsgAttachRequest", nameof(HandleEpsUlPeerMsg));
                        OnEmmMsgAttachRequest.Invoke(this, new PeerMsgEventArgs<_EmmMsgAttachRequest>(pdEpsMmMessage.Header.Default.Choice.EmmMsgAttachRequest));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgDetachRequest() && OnEmmMsgDetachRequest != null)
                    {
                        OnEmmMsgDetachRequest.Invoke(this, new PeerMsgEventArgs<_EmmMsgDetachRequest>(pdEpsMmMessage.Header.Default.Choice.EmmMsgDetachRequest));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgDetachAccept() && OnEmmMsgDetachAccept != null)
                    {
                        OnEmmMsgDetachAccept.Invoke(this, new PeerMsgEventArgs<_EmmMsgDetachAccept>(pdEpsMmMessage.Header.Default.Choice.EmmMsgDetachAccept));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgTrackingAreaUpdateRequest() && OnEmmMsgTrackingAreaUpdateRequest != null)
                    {
                        DslTrace.Debug($"PeerMsgListener: received Ul EmmMsgTrackingAreaUpdateRequest", nameof(HandleEpsUlPeerMsg));
                        OnEmmMsgTrackingAreaUpdateRequest.Invoke(this, new PeerMsgEventArgs<_EmmMsgTrackingAreaUpdateRequest>(pdEpsMmMessage.Header.Default.Choice.EmmMsgTrackingAreaUpdateRequest));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgIdentityResponse() && OnEmmMsgIdentityResponse != null)
                    {
                        OnEmmMsgIdentityResponse.Invoke(this, new PeerMsgEventArgs<_EmmMsgIdentityResponse>(pdEpsMmMessage.Header.Default.Choice.EmmMsgIdentityResponse));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgGutiReallocationComplete() && OnEmmMsgGutiReallocationComplete != null)
                    {
                        OnEmmMsgGutiReallocationComplete.Invoke(this, new PeerMsgEventArgs<_EmmMsgGutiReallocationComplete>(pdEpsMmMessage.Header.Default.Choice.EmmMsgGutiReallocationComplete));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgSecurityModeReject() && OnEmmMsgSecurityModeReject != null)
                    {
                        OnEmmMsgSecurityModeReject.Invoke(this, new PeerMsgEventArgs<_EmmMsgSecurityModeReject>(pdEpsMmMessage.Header.Default.Choice.EmmMsgSecurityModeReject));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgUplinkNasTransport() && OnEmmMsgUplinkNasTransport != null)
                    {
                        OnEmmMsgUplinkNasTransport.Invoke(this, new PeerMsgEventArgs<_EmmMsgUplinkNasTransport>(pdEpsMmMessage.Header.Default.Choice.EmmMsgUplinkNasTransport));
                    }
                    else if (pdEpsMmMessage.Header.Default.Choice.isActive_EmmMsgInformation() && OnEmmMsgInformation != null)
                    {
                        OnEmmMsgInformation.Invoke(this, new PeerMsgEventArgs<_EmmMsgInformation>(pdEpsMmMessage.Header.Default.Choice.EmmMsgInformation));
                    }
                    else
                        DslTrace.Debug("PeerMsgListener: received unhandled Ul EpsMobilityManagement", nameof(HandleEpsUlPeerMsg));
                }
                else if (epsL3Message.Choice.isActive_PdEpsSessionManagement())
                {
                    _PdEpsSessionManagement pdEpsSmMessage = epsL3Message.Choice.PdEpsSessionManagement;

                    // Uplink session management kinds follow the same rule: the kind must match
                    // and the event must have a subscriber, or the message ends in the unhandled
                    // trace.
                    if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmInformationResponse() && OnEsmInformationResponse != null)
                    {
                        OnEsmInformationResponse.Invoke(this, new PeerMsgEventArgs<_EsmInformationResponse>(pdEpsSmMessage.Header.Default.Choice.EsmInformationResponse));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmPdnConnectivityRequest() && OnEsmPdnConnectivityRequest != null)
                    {
                        OnEsmPdnConnectivityRequest.Invoke(this, new PeerMsgEventArgs<_EsmPdnConnectivityRequest>(pdEpsSmMessage.Header.Default.Choice.EsmPdnConnectivityRequest));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmActivateDefaultEpsBearerContextAccept() && OnEsmActivateDefaultEpsBearerContextAccept != null)
                    {
                        OnEsmActivateDefaultEpsBearerContextAccept.Invoke(this, new PeerMsgEventArgs<_EsmActivateDefaultEpsBearerContextAccept>(pdEpsSmMessage.Header.Default.Choice.EsmActivateDefaultEpsBearerContextAccept));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmActivateDedicatedEpsBearerContextAccept() && OnEsmActivateDedicatedEpsBearerContextAccept != null)
                    {
                        OnEsmActivateDedicatedEpsBearerContextAccept.Invoke(this, new PeerMsgEventArgs<_EsmActivateDedicatedEpsBearerContextAccept>(pdEpsSmMessage.Header.Default.Choice.EsmActivateDedicatedEpsBearerContextAccept));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmDeactivateEpsBearerContextAccept() && OnEsmDeactivateEpsBearerContextAccept != null)
                    {
                        OnEsmDeactivateEpsBearerContextAccept.Invoke(this, new PeerMsgEventArgs<_EsmDeactivateEpsBearerContextAccept>(pdEpsSmMessage.Header.Default.Choice.EsmDeactivateEpsBearerContextAccept));
                    }
                    else if (pdEpsSmMessage.Header.Default.Choice.isActive_EsmPdnDisconnectRequest() && OnEsmPdnDisconnectRequest != null)
                    {
                        OnEsmPdnDisconnectRequest.Invoke(this, new PeerMsgEventArgs<_EsmPdnDisconnectRequest>(pdEpsSmMessage.Header.Default.Choice.EsmPdnDisconnectRequest));
                    }
                    else
                    {
                        DslTrace.Information("Received unhandled Ul EpsSessionManagement", $"{this}");
                    }
                }
                else
                {
                    // Any protocol discriminator other than mobility or session management lands
                    // here and is traced under the test-control label.
                    DslTrace.Information("Received PdEpsTestControl message", $"{this}");
                }
            }
        }
    }
}
