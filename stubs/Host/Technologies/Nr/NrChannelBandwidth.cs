// Stand-in for the test platform's NR technology definitions: channel bandwidths and subcarrier spacings.
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Nr
{
    public sealed class NrChannelBandwidth : Frequency
    {
        private NrChannelBandwidth(double megaHertz)
            : base(megaHertz * 1e6)
        {
        }

        public static NrChannelBandwidth MHz5 { get; } = new NrChannelBandwidth(5);
        public static NrChannelBandwidth MHz10 { get; } = new NrChannelBandwidth(10);
        public static NrChannelBandwidth MHz15 { get; } = new NrChannelBandwidth(15);
        public static NrChannelBandwidth MHz20 { get; } = new NrChannelBandwidth(20);
        public static NrChannelBandwidth MHz25 { get; } = new NrChannelBandwidth(25);
        public static NrChannelBandwidth MHz30 { get; } = new NrChannelBandwidth(30);
        public static NrChannelBandwidth MHz40 { get; } = new NrChannelBandwidth(40);
        public static NrChannelBandwidth MHz50 { get; } = new NrChannelBandwidth(50);
        public static NrChannelBandwidth MHz60 { get; } = new NrChannelBandwidth(60);
        public static NrChannelBandwidth MHz80 { get; } = new NrChannelBandwidth(80);
        public static NrChannelBandwidth MHz100 { get; } = new NrChannelBandwidth(100);
        public static NrChannelBandwidth MHz200 { get; } = new NrChannelBandwidth(200);

        public static IReadOnlyList<NrChannelBandwidth> All { get; } = new[] { MHz5, MHz10, MHz15, MHz20, MHz25, MHz30, MHz40, MHz50, MHz60, MHz80, MHz100, MHz200 };

        /// <summary>The bandwidth equal to the given frequency, or null.</summary>
        public static NrChannelBandwidth FromFrequency(Frequency frequency) => All.FirstOrDefault(x => x == frequency);
    }

    public enum NrSubcarrierSpacing
    {
        KHz15,
        KHz30,
        KHz60,
        KHz120
    }
}
