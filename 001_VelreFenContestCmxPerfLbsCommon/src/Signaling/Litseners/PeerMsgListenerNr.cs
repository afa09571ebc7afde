/*
 * Turns raw 5G NAS and NR RRC signaling captured by the test environment into typed events that
 * test steps can subscribe to. The constructor subscribes three handlers: one for downlink and one
 * for uplink NAS peer messages from the UE's NAS context, and one for NR RRC protocol events from
 * the network's NR service. The subscription handles are kept in a list and released by Dispose.
 * Each handler copies the payload bytes into a native buffer, decodes it with the length given in
 * bits, frees the buffer, and then walks the decoded choice tree. Every handler uses if/else
 * chains, so one incoming message raises at most one event. Types that are not listed, or that
 * have no subscriber, are only traced or dropped.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf;
using mddb_nas5g;
using mddb_nrrrcasn1;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Nas.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners
{
    ///<summary>
    /// This class handles NR RRC and NAS Peer Messages related procedures for
    /// 5G NSA/SA Voice Call
    ///</summary>
    public class PeerMsgListenerNr : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool). After that, every later call returns at once and never
        /// touches the subscription list again.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Holds the three subscription handles created in the constructor. Disposing them is what
        /// detaches the handlers, so messages keep arriving and events keep firing until Dispose
        /// runs.
        /// </summary>
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commonServiceProvider"></param>
        public PeerMsgListenerNr(ILbsCommonServiceProvider commonServiceProvider)
        {
            // Kept in the property because the lines below read it to reach both the UE-side NAS
            // context and the network-side NR service.
            SignalingAccess = commonServiceProvider.SignalingAccess;
            IUeNasContextService ueNasContextService = SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext();
            // Downlink and uplink NAS arrive on separate streams, so each direction has its own
            // handler. Both handlers decode the same NAS L3 format but look for different message
            // types.
            disposables.Add(ueNasContextService.FivegsDlPeerMsgService.Subscribe(HandleFivegsDlPeerMsg));
            disposables.Add(ueNasContextService.FivegsUlPeerMsgService.Subscribe(HandleFivegsUlPeerMsg));

            // RRC messages for every channel arrive on this single protocol-event stream.
            // HandleNrRrcPeerMsg tells them apart by the message type field.
            INrServiceService nrService = SignalingAccess.CoreNetworkConfigurator.As.GetNrService();
            disposables.Add(nrService.GetProtocolEvent().Subscribe(HandleNrRrcPeerMsg));
        }

        // NAS
        public event PeerMsgEventHandler<_Mm5gMsgRegistrationRequest> OnMm5gMsgRegistrationRequest;
        /// <summary>
        /// These NAS events, together with the registration request above, are raised by
        /// HandleFivegsUlPeerMsg for messages the UE sends (requests, responses, completes, UL
        /// transport). HandleFivegsDlPeerMsg raises them for messages the network sends (accepts,
        /// rejects, commands, DL transport). The event argument wraps the decoded message object.
        /// </summary>
        public event PeerMsgEventHandler<_Mm5gMsgRegistrationAccept> OnMm5gMsgRegistrationAccept;
        public event PeerMsgEventHandler<_Mm5gMsgRegistrationComplete> OnMm5gMsgRegistrationComplete;
        public event PeerMsgEventHandler<_Mm5gMsgRegistrationReject> OnMm5gMsgRegistrationReject;
        public event PeerMsgEventHandler<_Mm5gMsgDeregistrationRequestUeOrig> OnMm5gMsgDeregistrationRequestUeOrig;
        public event PeerMsgEventHandler<_Mm5gMsgDeregistrationAcceptUeTerm> OnMm5gMsgDeregistrationAcceptUeTerm;
        public event PeerMsgEventHandler<_Mm5gMsgDeregistrationRequestUeTerm> OnMm5gMsgDeregistrationRequestUeTerm;
        public event PeerMsgEventHandler<_Mm5gMsgDeregistrationAcceptUeOrig> OnMm5gMsgDeregistrationAcceptUeOrig;
        public event PeerMsgEventHandler<_Mm5gMsgIdentityRequest> OnMm5gMsgIdentityRequest;
        public event PeerMsgEventHandler<_Mm5gMsgIdentityResponse> OnMm5gMsgIdentityResponse;
        public event PeerMsgEventHandler<_Mm5gMsgAuthenticationRequest> OnMm5gMsgAuthenticationRequest;
        public event PeerMsgEventHandler<_Mm5gMsgAuthenticationResponse> OnMm5gMsgAuthenticationResponse;
        public event PeerMsgEventHandler<_Mm5gMsgSecurityModeCommand> OnMm5gMsgSecurityModeCommand;
        public event PeerMsgEventHandler<_Mm5gMsgSecurityModeComplete> OnMm5gMsgSecurityModeComplete;
        public event PeerMsgEventHandler<_Mm5gMsgSecurityModeReject> OnMm5gMsgSecurityModeReject;
        public event PeerMsgEventHandler<_Mm5gMsgServiceRequest> OnMm5gMsgServiceRequest;
        public event PeerMsgEventHandler<_Mm5gMsgServiceReject> OnMm5gMsgServiceReject;
        public event PeerMsgEventHandler<_Mm5gMsgServiceAccept> OnMm5gMsgServiceAccept;
        public event PeerMsgEventHandler<_Mm5gMsgUlNasTransport> OnMm5gMsgUlNasTransport;
        public event PeerMsgEventHandler<_Mm5gMsgDlNasTransport> OnMm5gMsgDlNasTransport;

        /// <summary>
        /// The establishment request comes from the uplink handler and the reject from the downlink
        /// handler. No other session management message produces an event.
        /// </summary>
        public event PeerMsgEventHandler<_Sm5gPduSessionEstablishmentRequest> OnSm5gPduSessionEstablishmentRequest;
        public event PeerMsgEventHandler<_Sm5gPduSessionEstablishmentReject> OnSm5gPduSessionEstablishmentReject;

        // RRC
        public event PeerMsgEventHandler<_SecurityModeFailure> OnNrSecurityModeFailure;
        /// <summary>
        /// All raised by HandleNrRrcPeerMsg. RRCReconfiguration comes from DL-DCCH, RRCSetupRequest
        /// and RRCReestablishmentRequest come from UL-CCCH, and the rest, including the security
        /// mode failure above, come from UL-DCCH.
        /// </summary>
        public event PeerMsgEventHandler<_RRCReconfiguration> OnRrcReconfiguration;
        public event PeerMsgEventHandler<_RRCReconfigurationComplete> OnRrcReconfigurationComplete;
        public event PeerMsgEventHandler<_RRCReestablishmentRequest> OnRrcReestablishmentRequest;
        public event PeerMsgEventHandler<_RRCSetupRequest> OnRrcSetupRequest;
        public event PeerMsgEventHandler<_RRCSetupComplete> OnRrcSetupComplete;
        public event PeerMsgEventHandler<_UECapabilityInformation> OnNrUeCapabilityInformation;

        /// <summary>
        /// Read only in the constructor, to reach the UE and core network configurators.
        /// </summary>
        private ISignalingAccess SignalingAccess { get; }

        ///Implementation of IDisposable interface.
        public void Dispose() {
            // Releases the subscriptions through the private overload. After this call no further
            // events are raised.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///Implementation of IDisposable interface.
        private void Dispose(bool disposing) {
            // Makes repeated Dispose calls no-ops, so the handles are disposed at most once.
            if (disposed) return;

            // With disposing false nothing is released. Only the public Dispose calls this method,
            // and it always passes true.
            if (disposing) {
                DslTrace.Information("Dispose", "Dispose");
                foreach (IDisposable disposable in disposables) {
                    disposable.Dispose();
                }
                // Clearing drops the references to handles that are already disposed.
                disposables.Clear();
            }
            this.disposed = true;
        }

        //NAS- DL
        private void HandleFivegsDlPeerMsg(Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub.FivegsDlPeerMsgPub message) {
            // Messages with no peer message or no payload are ignored without any trace.
            if (message.PeerMsg != null && message.PeerMsg.Bytes?.Value != null) {
                DslTrace.Information($"Received Dl Peer Message with length {message.PeerMsg.Bytes.Value.Length}", $"{this}");
                // Copies the bytes out of the protobuf ByteString and then into a native buffer,
                // because the decoder factory takes a native pointer plus a length in bits. For
                // example, a 12-byte NAS message is decoded as 12 * 8 = 96 bits.
                byte[] nasL3MessageByteArray = message.PeerMsg.Bytes.Value.ToByteArray();
                mddb_nas5g.SWIGTYPE_p_unsigned_char mddbEncodedInputMsg = MddbDecodingHelper.ToMddbByteArrayNrNasAll(nasL3MessageByteArray);
                _Nas5gL3Message nas5gL3Message = _Nas5gL3Message.factory(mddbEncodedInputMsg, nasL3MessageByteArray.Length * 8);
                // The native copy is released as soon as the factory returns. Everything below
                // reads only nas5gL3Message.
                mddb_nas5g_all.delete_byteArray(mddbEncodedInputMsg);

                // Only the mobility management and session management branches are inspected. Any
                // other decoded choice falls through silently.
                if (nas5gL3Message.Choice.isActive_Pd5gMobilityManagement()) {
                    _Pd5gMobilityManagement mobilityManagement = nas5gL3Message.Choice.Pd5gMobilityManagement;

                    // Each test needs both the matching message type and at least one subscriber.
                    // Only one choice is active, so a matching message with no subscriber fails
                    // its own test and every later one, and ends in the final else, where it is
                    // only traced.
                    if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgRegistrationAccept() && OnMm5gMsgRegistrationAccept != null) {
                        OnMm5gMsgRegistrationAccept.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgRegistrationAccept>(mobilityManagement.Header.Default.Choice.Mm5gMsgRegistrationAccept));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgRegistrationReject() && OnMm5gMsgRegistrationReject != null) {
                        OnMm5gMsgRegistrationReject.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgRegistrationReject>(mobilityManagement.Header.Default.Choice.Mm5gMsgRegistrationReject));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgServiceReject() && OnMm5gMsgServiceReject != null) {
                        OnMm5gMsgServiceReject.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgServiceReject>(mobilityManagement.Header.Default.Choice.Mm5gMsgServiceReject));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgIdentityRequest() && OnMm5gMsgIdentityRequest != null) {
                        OnMm5gMsgIdentityRequest.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgIdentityRequest>(mobilityManagement.Header.Default.Choice.Mm5gMsgIdentityRequest));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgAuthenticationRequest() && OnMm5gMsgAuthenticationRequest != null) {
                        OnMm5gMsgAuthenticationRequest.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgAuthenticationRequest>(mobilityManagement.Header.Default.Choice.Mm5gMsgAuthenticationRequest));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgSecurityModeCommand() && OnMm5gMsgSecurityModeCommand != null) {
                        OnMm5gMsgSecurityModeCommand.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgSecurityModeCommand>(mobilityManagement.Header.Default.Choice.Mm5gMsgSecurityModeCommand));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgDeregistrationAcceptUeOrig() && OnMm5gMsgDeregistrationAcceptUeOrig != null) {
                        OnMm5gMsgDeregistrationAcceptUeOrig.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgDeregistrationAcceptUeOrig>(mobilityManagement.Header.Default.Choice.Mm5gMsgDeregistrationAcceptUeOrig));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgDeregistrationRequestUeTerm() && OnMm5gMsgDeregistrationRequestUeTerm != null) {
                        OnMm5gMsgDeregistrationRequestUeTerm.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgDeregistrationRequestUeTerm>(mobilityManagement.Header.Default.Choice.Mm5gMsgDeregistrationRequestUeTerm));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgDlNasTransport() && OnMm5gMsgDlNasTransport != null) {
                        OnMm5gMsgDlNasTransport.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgDlNasTransport>(mobilityManagement.Header.Default.Choice.Mm5gMsgDlNasTransport));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgServiceAccept() && OnMm5gMsgServiceAccept != null) {
                        OnMm5gMsgServiceAccept.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgServiceAccept>(mobilityManagement.Header.Default.Choice.Mm5gMsgServiceAccept));
                    } else {
                       // Reached both by mobility management types not listed above and by listed
                       // types that have no subscriber.
                       DslTrace.Information("Received DL Pd5gMobilityManagement message", "HandleFivegsDlPeerMsg");
                    }
                } else if (nas5gL3Message.Choice.isActive_Pd5gSessionManagement()) {
                    _Pd5gSessionManagement sessionManagement = nas5gL3Message.Choice.Pd5gSessionManagement;

                    // Only the PDU session establishment reject is dispatched. Other session
                    // management messages are dropped without a trace.
                    if (sessionManagement.Header.Default.Choice.isActive_Sm5gPduSessionEstablishmentReject()) {
                        if (OnSm5gPduSessionEstablishmentReject != null) {
                            OnSm5gPduSessionEstablishmentReject.Invoke(this, new PeerMsgEventArgs<_Sm5gPduSessionEstablishmentReject>(sessionManagement.Header.Default.Choice.Sm5gPduSessionEstablishmentReject));
                        }
                    }
                }
            }
            else
            {
              // No handling
            }
        }

        //RRC-DL
        private void HandleNrRrcPeerMsg(NrProtocolEvent message) {
            // Same guard as the NAS downlink handler: a missing message or payload is skipped
            // without a trace.
            if (message.Message != null && message.Message.Bytes?.Value != null) {
                byte[] rrcMessageByteArray = message.Message.Bytes.Value.ToByteArray();
                // The native buffer is built once, before the channel type is checked, because all
                // three decoders take the same input. It is freed at the end of the method, after
                // whichever branch ran.
                mddb_nrrrcasn1.SWIGTYPE_p_unsigned_char mddbEncodedInputMsg = MddbDecodingHelper.ToMddbByteArrayNrRrcAsn1(rrcMessageByteArray);

                // The message type decides which top-level RRC PDU the bits are decoded as:
                // UL-DCCH, DL-DCCH or UL-CCCH. Each branch uses the matching factory with the same
                // bit length, bytes * 8.
                if (message.Message.Type.Value == NrMessageType.Types.Enum.UlDcch) {
                    DslTrace.Information($"HandleRrcUlPeerMsg: received Ul Rrc Dcch Peer Message with length {message.Message.Bytes.Value.Length}", $"{this}");
                    _UL_DCCH_Message rrcMessasge = _UL_DCCH_Message.factory(mddbEncodedInputMsg, rrcMessageByteArray.Length * 8);
                    // Only the c1 alternative is examined. Any other alternative is ignored with
                    // no trace.
                    if (rrcMessasge.message.isActive_c1()) {
                        if (rrcMessasge.message.c1.isActive_ueCapabilityInformation() && OnNrUeCapabilityInformation != null) {
                            OnNrUeCapabilityInformation.Invoke(this, new PeerMsgEventArgs<_UECapabilityInformation>(rrcMessasge.message.c1.ueCapabilityInformation));
                        } else if (rrcMessasge.message.c1.isActive_securityModeFailure() && OnNrSecurityModeFailure != null) {
                            OnNrSecurityModeFailure.Invoke(this, new PeerMsgEventArgs<_SecurityModeFailure>(rrcMessasge.message.c1.securityModeFailure));
                        } else if (rrcMessasge.message.c1.isActive_rrcSetupComplete() && OnRrcSetupComplete != null) {
                            // The selected PLMN identity is read only for the trace line below,
                            // cast to int. The event itself carries the whole RRCSetupComplete.
                            int plmnId = (int)rrcMessasge.message.c1.rrcSetupComplete.criticalExtensions.rrcSetupComplete.selectedPLMN_Identity.value;
                            DslTrace.Information($"HandleRrcUlPeerMsg: Received rrcSetupComplete with selected PLMN id:  {plmnId}", $"{this}");
                            OnRrcSetupComplete.Invoke(this, new PeerMsgEventArgs<_RRCSetupComplete>(rrcMessasge.message.c1.rrcSetupComplete));
                        } else if (rrcMessasge.message.c1.isActive_rrcReconfigurationComplete() && OnRrcReconfigurationComplete != null) {
                            DslTrace.Information("HandleRrcUlPeerMsg: Received Ul RrcReconfigurationComplete", $"{this}");
                            OnRrcReconfigurationComplete.Invoke(this, new PeerMsgEventArgs<_RRCReconfigurationComplete>(rrcMessasge.message.c1.rrcReconfigurationComplete));
                        } else {
                            // Reached by UL-DCCH types not listed above and also by listed types
                            // with no subscriber. An unsubscribed UE capability message is
                            // therefore logged as an error too.
                            DslTrace.Error("Unhandled type", "HandleNrRrcPeerMsg");
                        }
                    }
                } else if (message.Message.Type.Value == NrMessageType.Types.Enum.DlDcch) {
                    DslTrace.Information($"HandleRrcDlPeerMsg: received Dl Rrc Dcch Peer Message with length {message.Message.Bytes.Value.Length}", $"{this}");
                    _DL_DCCH_Message dlDcchMessasge = _DL_DCCH_Message.factory(mddbEncodedInputMsg, rrcMessageByteArray.Length * 8);// decode the byte array to a rrc package
                    // Only RRCReconfiguration is dispatched from DL-DCCH. Other downlink c1
                    // messages are dropped silently.
                    if (dlDcchMessasge.message.isActive_c1()) {
                        if (dlDcchMessasge.message.c1.isActive_rrcReconfiguration()) {
                            // Uses the null-conditional invoke rather than a subscriber check in
                            // the condition, so a reconfiguration with no subscribers is simply
                            // skipped.
                            OnRrcReconfiguration?.Invoke(this, new PeerMsgEventArgs<_RRCReconfiguration>(dlDcchMessasge.message.c1.rrcReconfiguration));
                        }
                    }
                }
                else if (message.Message.Type.Value == NrMessageType.Types.Enum.UlCcch) {
                    DslTrace.Information($"HandleRrcDlPeerMsg: received Ul Rrc Ccch Peer Message with length {message.Message.Bytes.Value.Length}", $"{this}");
                  
                    // UL-CCCH carries the messages sent before a dedicated channel exists, here
                    // setup and reestablishment requests.
                    _UL_CCCH_Message rrcMessasge = _UL_CCCH_Message.factory(mddbEncodedInputMsg, rrcMessageByteArray.Length * 8);// decode the byte array to a rrc package
                    if (rrcMessasge.message.isActive_c1()) {
                        // A setup request with no subscriber falls through to the "Not Handled"
                        // trace.
                        if (rrcMessasge.message.c1.isActive_rrcSetupRequest() && OnRrcSetupRequest != null) {
                            OnRrcSetupRequest.Invoke(this, new PeerMsgEventArgs<_RRCSetupRequest>(rrcMessasge.message.c1.rrcSetupRequest));
                        }
                        else if (rrcMessasge.message.c1.isActive_rrcReestablishmentRequest()) {
                            // Because the subscriber check is the null-conditional invoke, a
                            // reestablishment request with no subscriber never reaches the "Not
                            // Handled" trace. A setup request without one does.
                            OnRrcReestablishmentRequest?.Invoke(this, new PeerMsgEventArgs<_RRCReestablishmentRequest>(rrcMessasge.message.c1.rrcReestablishmentRequest));
                        }
                        else {
                            DslTrace.Information("Not Handled", "HandleNrRrcPeerMsg");
                        }
                    }
                } else {
                    // Any other channel type gets an error trace. The native buffer is still freed
                    // below, because the free comes after the whole if/else chain.
                    DslTrace.Error("Unhandled type", "HandleNrRrcPeerMsg");
                }
                
                // Runs after every channel-type branch, including the unhandled one, so each
                // buffer created at the start of this call is freed once.
                mddb_nrrrcasn1.mddb_nrrrcasn1.delete_byteArray(mddbEncodedInputMsg);
            }else {
               // no handling
            }
        }

        //NAS- UL
        private void HandleFivegsUlPeerMsg(Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub.FivegsUlPeerMsgPub message) {
            // Follows the downlink handler step for step but checks for the message types the UE
            // sends.
            if (message.PeerMsg != null) {
                byte[] nasL3MessageByteArray = message.PeerMsg.Bytes.Value.ToByteArray();
                mddb_nas5g.SWIGTYPE_p_unsigned_char mddbEncodedInputMsg = MddbDecodingHelper.ToMddbByteArrayNrNasAll(nasL3MessageByteArray);
                // The length is again given in bits: a 40-byte uplink message is decoded as 320
                // bits. The buffer is freed on the next line, before the decoded message is
                // inspected.
                _Nas5gL3Message nas5gL3Message = _Nas5gL3Message.factory(mddbEncodedInputMsg, nasL3MessageByteArray.Length * 8);
                mddb_nas5g_all.delete_byteArray(mddbEncodedInputMsg);

                if (nas5gL3Message.Choice.isActive_Pd5gMobilityManagement()) {
                    _Pd5gMobilityManagement mobilityManagement = nas5gL3Message.Choice.Pd5gMobilityManagement;

                    // The same rule applies as on the downlink side: the type must match and a
                    // subscriber must exist. An unsubscribed match falls to the final else trace.
                    if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgRegistrationRequest() && OnMm5gMsgRegistrationRequest != null) {
                        // A few of the uplink branches (registration request and complete,
                        // security mode reject, UE-originated deregistration request) also write a
                        // trace line before raising their event.
                        DslTrace.Information("received Ul Mm5gMsgRegistrationRequest", $"{this}");
                        OnMm5gMsgRegistrationRequest.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgRegistrationRequest>(mobilityManagement.Header.Default.Choice.Mm5gMsgRegistrationRequest));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgIdentityResponse() && OnMm5gMsgIdentityResponse != null) {
                        OnMm5gMsgIdentityResponse.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgIdentityResponse>(mobilityManagement.Header.Default.Choice.Mm5gMsgIdentityResponse));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgAuthenticationResponse() && OnMm5gMsgAuthenticationResponse != null) {
                        OnMm5gMsgAuthenticationResponse.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgAuthenticationResponse>(mobilityManagement.Header.Default.Choice.Mm5gMsgAuthenticationResponse));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgSecurityModeComplete() && OnMm5gMsgSecurityModeComplete != null) {
                        OnMm5gMsgSecurityModeComplete.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgSecurityModeComplete>(mobilityManagement.Header.Default.Choice.Mm5gMsgSecurityModeComplete));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgRegistrationComplete() && OnMm5gMsgRegistrationComplete != null) {
                        DslTrace.Information("received Ul Mm5gMsgRegistrationComplete", $"{this}");
                        OnMm5gMsgRegistrationComplete.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgRegistrationComplete>(mobilityManagement.Header.Default.Choice.Mm5gMsgRegistrationComplete));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgSecurityModeReject() && OnMm5gMsgSecurityModeReject != null) {
                        DslTrace.Information("received Ul Mm5gMsgSecurityModeReject", $"{this}");
                        OnMm5gMsgSecurityModeReject.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgSecurityModeReject>(mobilityManagement.Header.Default.Choice.Mm5gMsgSecurityModeReject));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgServiceRequest() && OnMm5gMsgServiceRequest != null) {
                        OnMm5gMsgServiceRequest.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgServiceRequest>(mobilityManagement.Header.Default.Choice.Mm5gMsgServiceRequest));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgDeregistrationRequestUeOrig() && OnMm5gMsgDeregistrationRequestUeOrig != null) {
                        DslTrace.Information("received Ul Mm5gMsgDeregistrationRequestUeOrig", $"{this}");
                        OnMm5gMsgDeregistrationRequestUeOrig.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgDeregistrationRequestUeOrig>(mobilityManagement.Header.Default.Choice.Mm5gMsgDeregistrationRequestUeOrig));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgDeregistrationAcceptUeTerm() && OnMm5gMsgDeregistrationAcceptUeTerm != null) {
                        OnMm5gMsgDeregistrationAcceptUeTerm.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgDeregistrationAcceptUeTerm>(mobilityManagement.Header.Default.Choice.Mm5gMsgDeregistrationAcceptUeTerm));
                    } else if (mobilityManagement.Header.Default.Choice.isActive_Mm5gMsgUlNasTransport() && OnMm5gMsgUlNasTransport != null) {
                        OnMm5gMsgUlNasTransport.Invoke(this, new PeerMsgEventArgs<_Mm5gMsgUlNasTransport>(mobilityManagement.Header.Default.Choice.Mm5gMsgUlNasTransport));
                    } else {
                        DslTrace.Information("PeerMsgListenerNr: received unhandled Ul EpsMobilityManagement", $"{this}");
                    }
                } else if (nas5gL3Message.Choice.isActive_Pd5gSessionManagement()) {
                    _Pd5gSessionManagement sessionManagement = nas5gL3Message.Choice.Pd5gSessionManagement;

                    // Only the PDU session establishment request is dispatched, and it is traced
                    // only when it has a subscriber. Other session management messages are dropped
                    // silently.
                    if (sessionManagement.Header.Default.Choice.isActive_Sm5gPduSessionEstablishmentRequest()) {
                        if (OnSm5gPduSessionEstablishmentRequest != null) {
                            DslTrace.Information("received Ul Sm5gPduSessionEstablishmentRequest", $"{this}");
                            OnSm5gPduSessionEstablishmentRequest.Invoke(this, new PeerMsgEventArgs<_Sm5gPduSessionEstablishmentRequest>(sessionManagement.Header.Default.Choice.Sm5gPduSessionEstablishmentRequest));
                        }
                    }
                } else {
                    // Reached by protocol discriminators other than mobility and session
                    // management. Unlike the downlink handler, this uplink case is traced.
                    DslTrace.Information("No Handling","HandleFivegsUlPeerMsg");
                }
            }else {
                // no handling
            }
        }
    }
}
