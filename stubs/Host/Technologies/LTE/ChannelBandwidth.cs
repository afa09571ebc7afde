// Stand-in for the test platform's LTE technology definitions: channel bandwidths and the EARFCN of a channel.
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.LTE
{
    public sealed class ChannelBandwidth : Frequency
    {
        private ChannelBandwidth(double megaHertz)
            : base(megaHertz * 1e6)
        {
        }

        public static ChannelBandwidth MHz1_4 { get; } = new ChannelBandwidth(1.4);
        public static ChannelBandwidth MHz3 { get; } = new ChannelBandwidth(3);
        public static ChannelBandwidth MHz5 { get; } = new ChannelBandwidth(5);
        public static ChannelBandwidth MHz10 { get; } = new ChannelBandwidth(10);
        public static ChannelBandwidth MHz15 { get; } = new ChannelBandwidth(15);
        public static ChannelBandwidth MHz20 { get; } = new ChannelBandwidth(20);

        public static IReadOnlyList<ChannelBandwidth> All { get; } = new[] { MHz1_4, MHz3, MHz5, MHz10, MHz15, MHz20 };

        /// <summary>The bandwidth equal to the given frequency, or null.</summary>
        public static ChannelBandwidth FromFrequency(Frequency frequency) => All.FirstOrDefault(x => x == frequency);
    }

    /// <summary>The E-UTRA channel numbers of a channel (3GPP TS 36.101 5.7.3).</summary>
    public class Earfcn
    {
        public Earfcn(LteBand band, ChannelType channelType, ChannelBandwidth bandwidth)
        {
            Band = band;
            ChannelType = channelType;
            Bandwidth = bandwidth;
            double halfBandwidth = bandwidth.MegaHertz / 2;
            double dl = channelType == ChannelType.Low ? band.DlLowMHz + halfBandwidth
                : channelType == ChannelType.High ? band.DlHighMHz - halfBandwidth
                : (band.DlLowMHz + band.DlHighMHz) / 2;
            // Channel numbers sit on the 100 kHz raster.
            Ndl = band.NOffsDl + (int)System.Math.Round((dl - band.DlLowMHz) * 10);
            Nul = band.NOffsUl + (Ndl - band.NOffsDl);
            DownlinkFrequency = Frequency.FromMegaHertz(band.DlLowMHz + 0.1 * (Ndl - band.NOffsDl));
            UplinkFrequency = Frequency.FromMegaHertz(band.UlLowMHz + 0.1 * (Nul - band.NOffsUl));
        }

        public LteBand Band { get; }

        public ChannelType ChannelType { get; }

        public ChannelBandwidth Bandwidth { get; }

        public int Ndl { get; }

        public int Nul { get; }

        public Frequency DownlinkFrequency { get; }

        public Frequency UplinkFrequency { get; }
    }
}
