// Stand-in for the instrument's protobuf messages: NAS configuration, EPS and 5GS NAS messages and their pub/sub events (Sri.Nas.*).
using Google.Protobuf.Collections;
using Rs.Mrt.Common;

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common
{
    public sealed class TrackingAreaCode
    {
        public uint Value { get; set; }
    }

    public sealed class UplaneLoggingLevel
    {
        public Types.Enum Value { get; set; }

        public static implicit operator UplaneLoggingLevel(Types.Enum value) => new UplaneLoggingLevel { Value = value };

        /// <summary>
        /// Gives only the enum member's name, such as Pdu, whereas a protoc-generated message's
        /// ToString gives the message's JSON form.
        /// </summary>
        public override string ToString() => Value.ToString();

        public static class Types
        {
            public enum Enum
            {
                Disabled = 0,
                IpHeaders = 1,
                IpPayload = 2,
                Pdu = 3,
            }
        }
    }

    public sealed class UplaneLogging
    {
        public UplaneLoggingLevel UplinkLogging { get; set; }

        public UplaneLoggingLevel DownlinkLogging { get; set; }
    }

    /// <summary>One NAS layer 3 message as it went over the air.</summary>
    public sealed class NasPeerMsg
    {
        public BytesValue Bytes { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;

    public sealed class CreatePlmnRequest
    {
        public StringUtf8Value Mcc { get; set; }

        public StringUtf8Value Mnc { get; set; }
    }

    public sealed class CreateSubscriberRequest
    {
        public StringUtf8Value Imsi { get; set; }

        public StringUtf8Value SecretKey { get; set; }

        public BoolValue UseOpc { get; set; }

        public StringUtf8Value Opc { get; set; }
    }

    public sealed class CreateEpsTrackingAreaRequest
    {
        public TrackingAreaCode Tac { get; set; }
    }

    public sealed class Create5gsTrackingAreaRequest
    {
        public TrackingAreaCode Tac { get; set; }
    }

    public sealed class LppContainer
    {
        public BytesValue AdditionalInfo { get; set; }

        public BytesValue LppMessage { get; set; }
    }

    /// <summary>An LPP container sent over the EPS or the 5GS NAS transport (one of the two).</summary>
    public sealed class SendLppRequest
    {
        private LppContainer sendEpsLpp;
        private LppContainer send5GsLpp;

        public LppContainer SendEpsLpp
        {
            get => sendEpsLpp;
            set { sendEpsLpp = value; send5GsLpp = null; }
        }

        public LppContainer Send5GsLpp
        {
            get => send5GsLpp;
            set { send5GsLpp = value; sendEpsLpp = null; }
        }
    }

    public sealed class EtcResetUePositioningStoredInfo
    {
    }

    public sealed class EtcTriggerCommandRequest
    {
        public EtcResetUePositioningStoredInfo ResetUePositioning { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps
{
    public sealed class EmmRegistrationState
    {
        public Types.Enum Value { get; set; }

        /// <summary>
        /// Gives only the enum member's name, such as REGISTERED, whereas a protoc-generated
        /// message formats itself as JSON.
        /// </summary>
        public override string ToString() => Value.ToString();

        public static class Types
        {
            public enum Enum
            {
                DEREGISTERED = 0,
                REGISTERED = 1,
            }
        }
    }

    /// <summary>EPS bearer status. Default bearers answer ACTIVE, dedicated bearers Active (the spellings their callers check).</summary>
    public sealed class EpsBearerStatus
    {
        public static class Types
        {
            public enum Enum
            {
                INACTIVE = 0,
                ACTIVE = 1,
                Active = 2,
            }
        }
    }

    public sealed class EpsQci
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                Qci5 = 5,
                Qci7 = 7,
                Qci9 = 9,
            }
        }
    }

    public sealed class EpsPdnType
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                Ipv4v6 = 0,
                Ipv6 = 1,
            }
        }
    }

    public sealed class EmmCause
    {
        public static class Types
        {
            public enum Enum
            {
                ReactivationRequired = 0,
            }
        }
    }

    public sealed class EpsDefaultBearerConfig
    {
        public EpsQci QosClassIdentifier { get; set; }

        public EpsPdnType PreferredPdnType { get; set; }
    }

    public sealed class EpsDefaultBearerActivate
    {
        public EpsDefaultBearerConfig Config { get; set; }
    }

    public sealed class EpsPdnConnectivitySubBehavior
    {
        public EpsDefaultBearerActivate DefaultBearerActivateRequest { get; set; }
    }

    public sealed class EmmAttachSubBehaviors
    {
        public EpsPdnConnectivitySubBehavior PdnConnectivity { get; set; }
    }

    public sealed class EmmAttachProcedure
    {
        public EmmAttachSubBehaviors Subbehavior { get; set; }
    }

    public sealed class EmmAttachBehavior
    {
        private EmmAttachProcedure attach;

        public EmmAttachProcedure Attach
        {
            get => attach;
            set { attach = value; BehaviorOneOfCase = value == null ? BehaviorOneOfOneofCase.None : BehaviorOneOfOneofCase.Attach; }
        }

        public BehaviorOneOfOneofCase BehaviorOneOfCase { get; private set; }

        public enum BehaviorOneOfOneofCase
        {
            None = 0,
            Attach = 1,
        }
    }

    public sealed class EmmAttachBehaviorRequest
    {
        public EmmAttachBehavior Choice { get; set; }
    }

    public sealed class EpsPdnConnectivityBehavior
    {
        private EpsDefaultBearerActivate defaultBearerActivateRequest;

        public EpsDefaultBearerActivate DefaultBearerActivateRequest
        {
            get => defaultBearerActivateRequest;
            set
            {
                defaultBearerActivateRequest = value;
                BehaviorOneOfCase = value == null ? BehaviorOneOfOneofCase.None : BehaviorOneOfOneofCase.DefaultBearerActivateRequest;
            }
        }

        public BehaviorOneOfOneofCase BehaviorOneOfCase { get; private set; }

        public enum BehaviorOneOfOneofCase
        {
            None = 0,
            DefaultBearerActivateRequest = 1,
        }
    }

    public sealed class EpsPdnConnectivityBehaviorRequest
    {
        public EpsPdnConnectivityBehavior Choice { get; set; }
    }

    /// <summary>The EPS NAS behaviours the core network applies when nothing more specific is configured.</summary>
    public sealed class EpsNasDefaultBehavior
    {
        public EmmAttachBehaviorRequest EmmAttach { get; set; }

        public EpsPdnConnectivityBehaviorRequest EpsPdnConnectivity { get; set; }
    }

    public sealed class PdnAddress
    {
        public StringUtf8Value Ip4 { get; set; }

        public StringUtf8Value Ip6 { get; set; }
    }

    public sealed class EpsDefaultBearer
    {
        public StringUtf8Value AccessPointName { get; set; }

        public PdnAddress PdnAddr { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;

    public sealed class EpsDlPeerMsgPub
    {
        public NasPeerMsg PeerMsg { get; set; }
    }

    public sealed class EpsUlPeerMsgPub
    {
        public NasPeerMsg PeerMsg { get; set; }
    }

    public sealed class EmmAttachPub
    {
        public Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.EmmRegistrationState RegistrationState { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs
{
    public sealed class FivegsPduSessionStatus
    {
        public static class Types
        {
            public enum Enum
            {
                INACTIVE = 0,
                ACTIVE = 1,
            }
        }
    }

    public sealed class FivegsNwFeatureSupport
    {
        public static class Types
        {
            public static class EmergencyServices
            {
                public enum NwFeatureOneOfOneofCase
                {
                    None = 0,
                    Supported = 1,
                    NotSupported = 2,
                }
            }

            public static class EmergencyServicesFallback
            {
                public enum NwFeatureOneOfOneofCase
                {
                    None = 0,
                    Supported = 1,
                    NotSupported = 2,
                }
            }

            public static class ImsVoiceOverPs
            {
                public enum NwFeatureOneOfOneofCase
                {
                    None = 0,
                    Supported = 1,
                    NotSupported = 2,
                }
            }

            public static class InterworkingWithoutN26
            {
                public enum NwFeatureOneOfOneofCase
                {
                    None = 0,
                    Supported = 1,
                    NotSupported = 2,
                }
            }
        }
    }

    public sealed class FivegsQi
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                _5 = 5,
            }
        }
    }

    public sealed class Sm5gQosFlowDescription
    {
        public FivegsQi Fiveqi { get; set; }
    }

    public sealed class FivegsQosFlowValue
    {
        public uint Value { get; set; }
    }

    public sealed class FivegsQosFlowIdAllocation
    {
        public FivegsQosFlowValue UserAllocatedIdentifier { get; set; }
    }

    public sealed class FivegsQosFlowConfig
    {
        public Sm5gQosFlowDescription QosFlowDescription { get; set; }
    }

    public sealed class FivegsQosFlowCreate
    {
        public FivegsQosFlowIdAllocation QosFlowId { get; set; }

        public FivegsQosFlowConfig Config { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common.UplaneLogging UplaneLogging { get; set; }
    }

    public sealed class PduAddress
    {
        public StringUtf8Value Ip4 { get; set; }

        public StringUtf8Value Ip6 { get; set; }
    }

    public sealed class FivegsPduSession
    {
        public StringUtf8Value DataNetworkName { get; set; }

        public PduAddress PduAddress { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;

    public sealed class FivegsBehaviorPdnFilter
    {
        public StringUtf8Value DataNetworkName { get; set; }
    }

    public sealed class FivegsPduSessionEstablishmentQosFlows
    {
        public FivegsQosFlowCreate Create { get; set; }
    }

    public sealed class FivegsPduSessionEstablishment
    {
        public RepeatedField<FivegsPduSessionEstablishmentQosFlows> QosFlow { get; } = new RepeatedField<FivegsPduSessionEstablishmentQosFlows>();
    }

    public sealed class FivegsPduSessionEstablishmentProcedure
    {
        public FivegsPduSessionEstablishment EstablishmentRequest { get; set; }
    }

    public sealed class FivegsPduSessionEstablishmentBehavior
    {
        public FivegsBehaviorPdnFilter Filter { get; set; }

        public FivegsPduSessionEstablishmentProcedure Establishment { get; set; }
    }

    public sealed class FivegsPduSessionEstablishmentBehaviorRequest
    {
        public FivegsPduSessionEstablishmentBehavior Choice { get; set; }
    }

    public sealed class BehaviorRequest
    {
        public FivegsPduSessionEstablishmentBehaviorRequest FivegsPduSessionEstablishment { get; set; }
    }

    public sealed class CreateBehaviorRequest
    {
        public BehaviorRequest Behavior { get; set; }

        public BoolValue PersistentBehavior { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;

    public sealed class FivegsDlPeerMsgPub
    {
        public NasPeerMsg PeerMsg { get; set; }
    }

    public sealed class FivegsUlPeerMsgPub
    {
        public NasPeerMsg PeerMsg { get; set; }
    }
}
