// Stand-in for the instrument's protobuf messages: LTE and NR cell configuration, protocol events and UE connection control (Sri.Rat.*).
using Rs.Mrt.Common;

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common
{
    public sealed class PeerLocalConfigType
    {
        public static class Types
        {
            public enum Enum
            {
                PeerAndLocal = 0,
            }
        }
    }

    public sealed class PhysicalCellId
    {
        public uint Value { get; set; }
    }

    public sealed class PowerLevel
    {
        public double Value { get; set; }
    }

    public sealed class CellDlPower
    {
        public Types.TransmitterConfig TxConfig { get; set; }

        public static class Types
        {
            public sealed class TransmitterConfig
            {
                public PowerLevel RsEpre { get; set; }

                public PowerLevel SsbEpre { get; set; }
            }
        }
    }

    public sealed class CellUlPower
    {
        public Types.ReceiverConfig RxConfig { get; set; }

        public static class Types
        {
            /// <summary>Either a user-defined expected power or automatic adjustment.</summary>
            public sealed class ReceiverConfig
            {
                private UlExpectedPowerConfig userDefined;
                private AutomaticReceiverConfig auto;

                public UlExpectedPowerConfig UserDefined
                {
                    get => userDefined;
                    set { userDefined = value; auto = null; }
                }

                public AutomaticReceiverConfig Auto
                {
                    get => auto;
                    set { auto = value; userDefined = null; }
                }
            }

            public sealed class UlExpectedPowerConfig
            {
                public PowerLevel MaxRms { get; set; }
            }

            public sealed class AutomaticReceiverConfig
            {
                public Types.UplinkReferenceSource ReferenceSource { get; set; }

                public static class Types
                {
                    public sealed class UplinkReferenceSource
                    {
                        public Types.Enum Value { get; set; }

                        public static class Types
                        {
                            public enum Enum
                            {
                                FullBand = 0,
                            }
                        }
                    }
                }
            }
        }
    }

    public sealed class CellPower
    {
        public CellDlPower Dl { get; set; }

        public CellUlPower Ul { get; set; }
    }

    public sealed class CoreNetworkSystem
    {
        public Types.Enum Type { get; set; }

        public static class Types
        {
            public enum Enum
            {
                Eps = 0,
            }
        }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set;

    public sealed class LteLoggingConfigReq
    {
        public LoggingConfig MacLogging { get; set; }

        public LoggingConfig PdcpLogging { get; set; }

        public LoggingConfig RlcLogging { get; set; }
    }

    public sealed class NrLoggingConfigReq
    {
        public LoggingConfig MacLogging { get; set; }

        public LoggingConfig PdcpLogging { get; set; }

        public LoggingConfig RlcLogging { get; set; }
    }

    public sealed class PendingModificationsReq
    {
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte
{
    public sealed class LteMessageType
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                UlCcchMessage = 0,
                UlDcchMessage = 1,
                DlDcchMessage = 2,
                DlPcchMessage = 3,
            }
        }
    }

    /// <summary>One LTE RRC message seen on a cell.</summary>
    public sealed class LteProtocolEvent
    {
        public Types.Message Message { get; set; }

        public ResourceName Cell { get; set; }

        public static class Types
        {
            public sealed class Message
            {
                public LteMessageType Type { get; set; }

                public BytesValue Bytes { get; set; }
            }
        }
    }

    public sealed class LteRrcReleaseCause
    {
        public static class Types
        {
            public enum Enum
            {
                UserInactivity = 0,
            }
        }
    }

    public sealed class BeamformingAntennaPorts
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                NoBeamforming = 0,
                OnePort = 1,
                TwoPorts = 2,
                FourPorts = 4,
                EightPorts = 8,
            }
        }
    }

    public sealed class DlIqDataStreams
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                One = 1,
                Two = 2,
                Four = 4,
                Eight = 8,
            }
        }
    }

    public sealed class Earfcn
    {
        public uint Value { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.Tdd.Types
{
    public enum SpecialSubframePattern
    {
        Ssp0 = 0,
        Ssp1 = 1,
        Ssp2 = 2,
        Ssp3 = 3,
        Ssp4 = 4,
        Ssp5 = 5,
        Ssp6 = 6,
        Ssp7 = 7,
        Ssp8 = 8,
        Ssp9 = 9,
    }

    public enum SubframeAssignment
    {
        Sa0 = 0,
        Sa1 = 1,
        Sa2 = 2,
        Sa3 = 3,
        Sa4 = 4,
        Sa5 = 5,
        Sa6 = 6,
    }

    public sealed class TddConfigSignaling
    {
        public SpecialSubframePattern SpecialSubframePattern { get; set; }

        public SubframeAssignment SubframeAssignment { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.Tdd.Types;

    public sealed class PreferredNetwork
    {
        public Types.Type Value { get; set; }

        public static class Types
        {
            public enum Type
            {
                FrequencyBandIndicatorDataLayer = 0,
            }
        }
    }

    /// <summary>Band and channels of an LTE cell; FDD or TDD (one of the two).</summary>
    public sealed class CellFrequencyBand
    {
        private Types.Fdd fdd;
        private Types.Tdd tdd;

        public uint BandIndicator { get; set; }

        public Types.Fdd Fdd
        {
            get => fdd;
            set { fdd = value; tdd = null; }
        }

        public Types.Tdd Tdd
        {
            get => tdd;
            set { tdd = value; fdd = null; }
        }

        public static class Types
        {
            public sealed class Fdd
            {
                public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Earfcn DlEarfcn { get; set; }

                public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Earfcn UlEarfcn { get; set; }
            }

            public sealed class Tdd
            {
                public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Earfcn Earfcn { get; set; }

                public TddConfigSignaling TddConfig { get; set; }
            }
        }
    }

    public sealed class CellAntenna
    {
        public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.BeamformingAntennaPorts BeamformingAntennaPorts { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.DlIqDataStreams DlIqStreams { get; set; }
    }

    public sealed class CreateCellReq
    {
        public PreferredNetwork PreferredNetwork { get; set; }

        public PhysicalCellId PhysicalCellId { get; set; }

        public CellFrequencyBand Band { get; set; }

        public CellAntenna Antenna { get; set; }

        public CellPower Power { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr
{
    public sealed class NrMessageType
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                UlCcch = 0,
                UlDcch = 1,
                DlDcch = 2,
            }
        }
    }

    /// <summary>One NR RRC message seen on a cell.</summary>
    public sealed class NrProtocolEvent
    {
        public Types.Message Message { get; set; }

        public ResourceName Cell { get; set; }

        public static class Types
        {
            public sealed class Message
            {
                public NrMessageType Type { get; set; }

                public BytesValue Bytes { get; set; }
            }
        }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub
{
    /// <summary>The frequency band a running NR cell reports.</summary>
    public sealed class CellFrequencyBandPub
    {
        public Types.FrequencyRange FrequencyRange { get; set; }

        public static class Types
        {
            public sealed class FrequencyRange
            {
                public Fr1 Fr1 { get; set; }
            }

            public sealed class Fr1
            {
                public Types.SubCarrierSpacing SubcarrierSpacingCommon { get; set; }

                public static class Types
                {
                    public sealed class SubCarrierSpacing
                    {
                        public Types.Enum Value { get; set; }

                        public static class Types
                        {
                            public enum Enum
                            {
                                Enum15khz = 0,
                                Enum30khz = 1,
                            }
                        }
                    }
                }
            }
        }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;

    public sealed class Riv
    {
        public uint Value { get; set; }
    }

    public sealed class FrequencyAllocation
    {
        public Riv Riv { get; set; }
    }

    public sealed class CoresetAndSearchSpaceZero
    {
        public UInt32Value ControlResourceZero { get; set; }

        public UInt32Value SearchSpaceZero { get; set; }
    }

    public sealed class SubcarrierSpacing
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                N60 = 60,
            }
        }
    }

    public sealed class DlUlTransmissionPeriodicity
    {
        public Types.Enum Value { get; set; }

        public static implicit operator DlUlTransmissionPeriodicity(Types.Enum value) => new DlUlTransmissionPeriodicity { Value = value };

        public static class Types
        {
            public enum Enum
            {
                Ms0P625 = 0,
                SlOt5P0D = 1,
            }
        }
    }

    public sealed class TddPattern
    {
        public DlUlTransmissionPeriodicity Periodicity { get; set; }

        public UInt32Value NrOfDlSlots { get; set; }

        public UInt32Value NrOfDlSymbols { get; set; }

        public UInt32Value NrOfUlSlots { get; set; }

        public UInt32Value NrOfUlSymbols { get; set; }
    }

    public sealed class TddConfigSignaling
    {
        public TddPattern Pattern1 { get; set; }

        public SubcarrierSpacing ReferenceSubcarrierSpacing { get; set; }
    }

    /// <summary>Band, SSB and bandwidth parts of an NR cell; FR1 or FR2 (one of the two).</summary>
    public sealed class CellFrequencyBand
    {
        public CoresetAndSearchSpaceZero CoresetAndSearchSpaceZero { get; set; }

        public Types.SsbConfig Ssb { get; set; }

        public Types.FrequencyRange FrequencyRange { get; set; }

        public static class Types
        {
            public sealed class SsbConfig
            {
                public UInt32Value OffsetToPointA { get; set; }

                public UInt32Value SsbSubcarrierOffset { get; set; }
            }

            public sealed class LocationAndBandwidth
            {
                public FrequencyAllocation FrequencyAllocation { get; set; }
            }

            public sealed class FrequencyRange
            {
                private Fr1 fr1;
                private Fr2 fr2;

                public Fr1 Fr1
                {
                    get => fr1;
                    set { fr1 = value; fr2 = null; ChoiceCase = value == null ? ChoiceOneofCase.None : ChoiceOneofCase.Fr1; }
                }

                public Fr2 Fr2
                {
                    get => fr2;
                    set { fr2 = value; fr1 = null; ChoiceCase = value == null ? ChoiceOneofCase.None : ChoiceOneofCase.Fr2; }
                }

                /// <summary>
                /// In Google.Protobuf-generated C#, a oneof also gets a ClearChoice method, which
                /// this stub does not have. Here the case goes back to None only by setting the
                /// chosen member to null, and the setter clears the other member as it does so.
                /// </summary>
                public ChoiceOneofCase ChoiceCase { get; private set; }

                public enum ChoiceOneofCase
                {
                    None = 0,
                    Fr1 = 1,
                    Fr2 = 2,
                }
            }

            public sealed class Fr1
            {
                private Types.Fdd fdd;
                private Types.Tdd tdd;

                public UInt32Value Fbi { get; set; }

                public Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub.CellFrequencyBandPub.Types.Fr1.Types.SubCarrierSpacing SubcarrierSpacingCommon { get; set; }

                public UInt32Value DlPointAArfcn { get; set; }

                public UInt32Value UlPointAArfcn { get; set; }

                public Types.Fdd Fdd
                {
                    get => fdd;
                    set { fdd = value; tdd = null; }
                }

                public Types.Tdd Tdd
                {
                    get => tdd;
                    set { tdd = value; fdd = null; }
                }

                public static class Types
                {
                    public sealed class Bwp
                    {
                        public LocationAndBandwidth LocationAndBandwidth { get; set; }
                    }

                    public sealed class DlCommonBwp
                    {
                        public Bwp GenericParameters { get; set; }
                    }

                    public sealed class UlCommonBwp
                    {
                        public Bwp GenericParameters { get; set; }
                    }

                    public sealed class Fdd
                    {
                        public DlCommonBwp InitialDlBwp { get; set; }

                        public UlCommonBwp InitialUlBwp { get; set; }
                    }

                    public sealed class Tdd
                    {
                        public DlCommonBwp InitialDlBwp { get; set; }

                        public TddConfigSignaling TddConfigCommon { get; set; }
                    }
                }
            }

            public sealed class Fr2
            {
                public Types.Tdd Tdd { get; set; }

                public static class Types
                {
                    public sealed class Bwp
                    {
                        public LocationAndBandwidth LocationAndBandwidth { get; set; }
                    }

                    public sealed class DlCommonBwp
                    {
                        public Bwp GenericParameters { get; set; }
                    }

                    public sealed class Tdd
                    {
                        public UInt32Value Fbi { get; set; }

                        public UInt32Value DlPointAArfcn { get; set; }

                        public DlCommonBwp InitialDlBwp { get; set; }

                        public TddConfigSignaling TddConfigCommon { get; set; }
                    }
                }
            }
        }
    }

    public sealed class CreateCellReq
    {
        public PhysicalCellId PhysicalCellId { get; set; }

        public CellFrequencyBand Band { get; set; }

        public CellPower Power { get; set; }
    }

    public sealed class CellPowerReq
    {
        public CellPower Power { get; set; }
    }

    public sealed class BwpId
    {
        public uint Value { get; set; }
    }

    public sealed class SearchSpaceId
    {
        public uint Value { get; set; }
    }

    public sealed class AggregationLevel
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                N4 = 4,
            }
        }
    }

    public sealed class UlBwpAssignmentItem
    {
        public BwpId UlBwpId { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        public SearchSpaceId SearchSpaceId { get; set; }
    }

    public sealed class UserDefinedRobustScheduling
    {
        public Types.TddScheduling TddScheduling { get; set; }

        public static class Types
        {
            public sealed class InitialBwpScheduling
            {
                public UlBwpAssignmentItem UlItem { get; set; }
            }

            public sealed class TddScheduling
            {
                public InitialBwpScheduling InitialBwpAssignment { get; set; }
            }
        }
    }

    public sealed class InitialUeScheduling
    {
        public Types.SchedulingChoice SchedulingChoice { get; set; }

        public static class Types
        {
            public sealed class SchedulingChoice
            {
                public UserDefinedRobustScheduling UserDefinedRobustSched { get; set; }
            }
        }
    }

    public sealed class InitialUeSchedulingReq
    {
        public InitialUeScheduling InitialUeScheduling { get; set; }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Ue.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;

    public sealed class CarrierInfoEUTRA
    {
        public CoreNetworkSystem CorenetworkType { get; set; }

        public Earfcn Earfcn { get; set; }
    }

    public sealed class RedirectedCarrierInfo
    {
        public CarrierInfoEUTRA Lte { get; set; }
    }

    public sealed class TriggerReleaseRrcConnection
    {
        public RedirectedCarrierInfo RedirectCarrier { get; set; }
    }

    public sealed class ConnectionTriggerCommandReq
    {
        public TriggerReleaseRrcConnection RrcRelease { get; set; }
    }
}
