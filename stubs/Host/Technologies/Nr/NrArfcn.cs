// Stand-in for the test platform's NR technology definitions: NR-ARFCN, point A, SSB and CORESET#0 of a carrier (3GPP TS 38.101 5.4.2).
using System;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Nr
{
    /// <summary>Point A of a carrier: its NR-ARFCN and the carrier's offset to it in resource blocks.</summary>
    public class NrPointA
    {
        public NrPointA(int arfcn, int offsetToCarrier)
        {
            Arfcn = arfcn;
            OffsetToCarrier = offsetToCarrier;
        }

        public int Arfcn { get; }

        public int OffsetToCarrier { get; }
    }

    public class NrSsb
    {
        public NrSsb(Frequency frequency, int offsetToPointA, int kSsb)
        {
            Frequency = frequency;
            OffsetToPointA = offsetToPointA;
            KSsb = kSsb;
        }

        public Frequency Frequency { get; }

        public int OffsetToPointA { get; }

        public int KSsb { get; }
    }

    public class NrCoreSet
    {
        public NrCoreSet(int coreSetZeroIndex)
        {
            CoreSetZeroIndex = coreSetZeroIndex;
        }

        public int CoreSetZeroIndex { get; }
    }

    public class NrArfcn
    {
        public NrArfcn(NrBand band, NrChannelBandwidth uplinkBandwidth, NrChannelBandwidth downlinkBandwidth, int uplinkPointAArfcn, int downlinkPointAArfcn,
            NrPointA uplinkPointA, NrPointA downlinkPointA, NrSsb ssb, NrCoreSet coreSet)
        {
            Band = band;
            UplinkBandwidth = uplinkBandwidth;
            DownlinkBandwidth = downlinkBandwidth;
            UplinkPointA = uplinkPointA;
            DownlinkPointA = downlinkPointA;
            Ssb = ssb;
            CoreSet = coreSet;
            // The carrier centre lies half the bandwidth above point A.
            Ndl = GetChannelNumber(Frequency.FromHertz(FrequencyOf(downlinkPointAArfcn) + downlinkBandwidth.Hertz / 2));
            Nul = GetChannelNumber(Frequency.FromHertz(FrequencyOf(uplinkPointAArfcn) + uplinkBandwidth.Hertz / 2));
        }

        public NrBand Band { get; }

        public NrChannelBandwidth UplinkBandwidth { get; }

        public NrChannelBandwidth DownlinkBandwidth { get; }

        public NrPointA UplinkPointA { get; }

        public NrPointA DownlinkPointA { get; }

        public NrSsb Ssb { get; }

        public NrCoreSet CoreSet { get; }

        /// <summary>NR-ARFCN of the downlink carrier centre.</summary>
        public int Ndl { get; }

        /// <summary>NR-ARFCN of the uplink carrier centre.</summary>
        public int Nul { get; }

        /// <summary>Builds the carrier of the given bandwidth at the low, middle or high end of the band.</summary>
        public static NrArfcn Create(NrBand band, NrChannelBandwidth bandwidth, ChannelType channelType, NrSubcarrierSpacing subcarrierSpacing)
        {
            double half = bandwidth.MegaHertz / 2;
            double dlCentre = channelType == ChannelType.Low ? band.DlLowMHz + half
                : channelType == ChannelType.High ? band.DlHighMHz - half
                : (band.DlLowMHz + band.DlHighMHz) / 2;
            // A paired band keeps the same offset from its lower edge in the uplink.
            double ulCentre = band.UlLowMHz + (dlCentre - band.DlLowMHz);
            int dlPointA = GetChannelNumber(Frequency.FromMegaHertz(dlCentre - half));
            int ulPointA = GetChannelNumber(Frequency.FromMegaHertz(ulCentre - half));
            // The SSB sits in the carrier centre; offsets count resource blocks of 12 subcarriers.
            double rbMHz = 12 * (band.FrequencyRange == NrFrequencyRange.Fr2 ? 0.06 : 0.015);
            var ssb = new NrSsb(Frequency.FromMegaHertz(dlCentre), (int)Math.Floor(half / rbMHz), 0);
            return new NrArfcn(band, bandwidth, bandwidth, ulPointA, dlPointA, new NrPointA(ulPointA, 0), new NrPointA(dlPointA, 0), ssb, new NrCoreSet(0));
        }

        /// <summary>NR-ARFCN of a frequency on the global raster (3GPP TS 38.104 table 5.4.2.1-1).</summary>
        public static int GetChannelNumber(Frequency frequency)
        {
            double mhz = frequency.MegaHertz;
            if (mhz < 3000)
            {
                return (int)Math.Round(mhz / 0.005);
            }

            if (mhz < 24250)
            {
                return 600000 + (int)Math.Round((mhz - 3000) / 0.015);
            }

            return 2016667 + (int)Math.Round((mhz - 24250.08) / 0.06);
        }

        private static double FrequencyOf(int arfcn)
        {
            if (arfcn < 600000)
            {
                return arfcn * 5e3;
            }

            if (arfcn < 2016667)
            {
                return 3000e6 + (arfcn - 600000) * 15e3;
            }

            return 24250.08e6 + (arfcn - 2016667) * 60e3;
        }
    }

    public static class NrArfcnExtensions
    {
        public static int GetChannelNumber(this Frequency frequency) => NrArfcn.GetChannelNumber(frequency);
    }
}
