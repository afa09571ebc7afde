// Stand-in for the device API's translation helpers: test settings and plain values into signalling messages.
using System;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using LteConfig = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config;
using NrConfig = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using SubCarrierSpacing = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub.CellFrequencyBandPub.Types.Fr1.Types.SubCarrierSpacing;

namespace VelreFen.Mrt.DeviceApi.SharedLib.Translation
{
    public static class ValueTranslationExtensions
    {
        public static UInt32Value ToUintType(this int value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "An unsigned value cannot be negative");
            }

            return new UInt32Value { Value = (uint)value };
        }

        public static Int32Value ToSriInt32Type(this int value) => new Int32Value { Value = value };

        /// <summary>Number of LTE beamforming antenna ports (0 = no beamforming) as the signalling value.</summary>
        public static BeamformingAntennaPorts.Types.Enum ToSriLteBeamformingAntennaPortsType(this int ports)
        {
            switch (ports)
            {
                case 0:
                    return BeamformingAntennaPorts.Types.Enum.NoBeamforming;
                case 1:
                    return BeamformingAntennaPorts.Types.Enum.OnePort;
                case 2:
                    return BeamformingAntennaPorts.Types.Enum.TwoPorts;
                case 4:
                    return BeamformingAntennaPorts.Types.Enum.FourPorts;
                case 8:
                    return BeamformingAntennaPorts.Types.Enum.EightPorts;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ports), ports, "LTE beamforming uses 0, 1, 2, 4 or 8 antenna ports");
            }
        }

        /// <summary>Number of LTE downlink IQ data streams as the signalling value.</summary>
        public static DlIqDataStreams.Types.Enum ToSriLteDlIqDataStreamsType(this int streams)
        {
            switch (streams)
            {
                case 1:
                    return DlIqDataStreams.Types.Enum.One;
                case 2:
                    return DlIqDataStreams.Types.Enum.Two;
                case 4:
                    return DlIqDataStreams.Types.Enum.Four;
                case 8:
                    return DlIqDataStreams.Types.Enum.Eight;
                default:
                    throw new ArgumentOutOfRangeException(nameof(streams), streams, "LTE carries 1, 2, 4 or 8 downlink IQ data streams");
            }
        }
    }

    public static class CellTranslationExtensions
    {
        /// <summary>The band and channel numbers of an LTE channel: FDD with downlink and uplink EARFCN, or TDD.</summary>
        public static LteConfig.CellFrequencyBand ToSriLteCellFrequencyBandType(this VelreFen.Contest.Technologies.LTE.Earfcn earfcn)
        {
            var band = new LteConfig.CellFrequencyBand { BandIndicator = (uint)earfcn.Band.BandNumber };
            if (earfcn.Band.DuplexingMode == DuplexingMode.Tdd)
            {
                band.Tdd = new LteConfig.CellFrequencyBand.Types.Tdd { Earfcn = ChannelNumber(earfcn.Ndl) };
            }
            else
            {
                band.Fdd = new LteConfig.CellFrequencyBand.Types.Fdd { DlEarfcn = ChannelNumber(earfcn.Ndl), UlEarfcn = ChannelNumber(earfcn.Nul) };
            }

            return band;
        }

        /// <summary>
        /// The frequency range of an NR carrier with its band and point A, and the duplex part (FDD or TDD) present so its
        /// bandwidth parts can be set. The SSB subcarrier spacing is the usual one of the duplex mode (FDD 15 kHz, TDD 30 kHz).
        /// </summary>
        public static NrConfig.CellFrequencyBand.Types.FrequencyRange ToSriFrequencyRange(this NrArfcn arfcn)
        {
            var range = new NrConfig.CellFrequencyBand.Types.FrequencyRange();
            if (arfcn.Band.FrequencyRange == NrFrequencyRange.Fr2)
            {
                range.Fr2 = new NrConfig.CellFrequencyBand.Types.Fr2
                {
                    Tdd = new NrConfig.CellFrequencyBand.Types.Fr2.Types.Tdd
                    {
                        Fbi = new UInt32Value { Value = (uint)arfcn.Band.BandNumber },
                        DlPointAArfcn = new UInt32Value { Value = (uint)arfcn.DownlinkPointA.Arfcn },
                    },
                };
                return range;
            }

            var tdd = arfcn.Band.DuplexingMode == DuplexingMode.Tdd;
            range.Fr1 = new NrConfig.CellFrequencyBand.Types.Fr1
            {
                Fbi = new UInt32Value { Value = (uint)arfcn.Band.BandNumber },
                DlPointAArfcn = new UInt32Value { Value = (uint)arfcn.DownlinkPointA.Arfcn },
                UlPointAArfcn = new UInt32Value { Value = (uint)arfcn.UplinkPointA.Arfcn },
                SubcarrierSpacingCommon = new SubCarrierSpacing { Value = tdd ? SubCarrierSpacing.Types.Enum.Enum30khz : SubCarrierSpacing.Types.Enum.Enum15khz },
            };
            if (tdd)
            {
                range.Fr1.Tdd = new NrConfig.CellFrequencyBand.Types.Fr1.Types.Tdd();
            }
            else
            {
                range.Fr1.Fdd = new NrConfig.CellFrequencyBand.Types.Fr1.Types.Fdd();
            }

            return range;
        }

        /// <summary>The request for an FR2 cell in band n260.</summary>
        public static NrConfig.CreateCellReq BuildFr2CreateCellN260(this NrArfcn arfcn) => BuildFr2CreateCell(arfcn, 260);

        /// <summary>The request for an FR2 cell in band n261.</summary>
        public static NrConfig.CreateCellReq BuildFr2CreateCellN261(this NrArfcn arfcn) => BuildFr2CreateCell(arfcn, 261);

        private static NrConfig.CreateCellReq BuildFr2CreateCell(NrArfcn arfcn, int bandNumber)
        {
            if (arfcn.Band.BandNumber != bandNumber)
            {
                throw new ArgumentException($"The carrier is in band {arfcn.Band}, not n{bandNumber}", nameof(arfcn));
            }

            return new NrConfig.CreateCellReq
            {
                Band = new NrConfig.CellFrequencyBand
                {
                    CoresetAndSearchSpaceZero = new NrConfig.CoresetAndSearchSpaceZero
                    {
                        ControlResourceZero = new UInt32Value { Value = (uint)arfcn.CoreSet.CoreSetZeroIndex },
                        SearchSpaceZero = new UInt32Value { Value = 0 },
                    },
                    Ssb = new NrConfig.CellFrequencyBand.Types.SsbConfig
                    {
                        OffsetToPointA = new UInt32Value { Value = (uint)arfcn.Ssb.OffsetToPointA },
                        SsbSubcarrierOffset = new UInt32Value { Value = (uint)arfcn.Ssb.KSsb },
                    },
                    FrequencyRange = arfcn.ToSriFrequencyRange(),
                },
            };
        }

        private static Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Earfcn ChannelNumber(int value) => new Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Earfcn { Value = (uint)value };
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.Translation.As.Nr.Tdd
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;

    public static class NrTddTranslationExtensions
    {
        public enum TddPatternType
        {
            Pattern1 = 1,
        }

        /// <summary>Makes the pattern present (empty) so its fields can be set.</summary>
        public static TddConfigSignaling EnableTddPattern(this TddConfigSignaling config, TddPatternType pattern)
        {
            if (pattern == TddPatternType.Pattern1 && config.Pattern1 == null)
            {
                config.Pattern1 = new TddPattern();
            }

            return config;
        }
    }
}
