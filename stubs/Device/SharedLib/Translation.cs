// Stand-in for the device API's translation helpers: test settings and plain values into signalling messages.
using System;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;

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
