// Stand-in for the test platform's NR technology definitions: channel bandwidths and subcarrier spacings.
using System;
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

        /// <summary>
        /// The maximum transmission bandwidth in resource blocks (3GPP TS 38.101-1/-2 table 5.3.2-1); the same for
        /// uplink and downlink.
        /// </summary>
        public int UsableResourceBlocks(NrFrequencyRange frequencyRange, NrSubcarrierSpacing subcarrierSpacing, bool isUplink)
        {
            int[] blocks;
            int index = Array.IndexOf(TableBandwidthsMHz, (int)MegaHertz);
            if (index >= 0 && ResourceBlocks.TryGetValue((frequencyRange, subcarrierSpacing), out blocks) && blocks[index] > 0)
            {
                return blocks[index];
            }

            throw new ArgumentException($"{this} is no {frequencyRange} channel bandwidth at {subcarrierSpacing}.");
        }

        private static readonly int[] TableBandwidthsMHz = { 5, 10, 15, 20, 25, 30, 40, 50, 60, 80, 100, 200 };

        private static readonly Dictionary<(NrFrequencyRange, NrSubcarrierSpacing), int[]> ResourceBlocks = new Dictionary<(NrFrequencyRange, NrSubcarrierSpacing), int[]>
        {
            { (NrFrequencyRange.Fr1, NrSubcarrierSpacing.KHz15), new[] { 25, 52, 79, 106, 133, 160, 216, 270, 0, 0, 0, 0 } },
            { (NrFrequencyRange.Fr1, NrSubcarrierSpacing.KHz30), new[] { 11, 24, 38, 51, 65, 78, 106, 133, 162, 217, 273, 0 } },
            { (NrFrequencyRange.Fr1, NrSubcarrierSpacing.KHz60), new[] { 0, 11, 18, 24, 31, 38, 51, 65, 79, 107, 135, 0 } },
            { (NrFrequencyRange.Fr2, NrSubcarrierSpacing.KHz60), new[] { 0, 0, 0, 0, 0, 0, 0, 66, 0, 0, 132, 264 } },
            { (NrFrequencyRange.Fr2, NrSubcarrierSpacing.KHz120), new[] { 0, 0, 0, 0, 0, 0, 0, 32, 0, 0, 66, 132 } },
        };
    }

    public enum NrSubcarrierSpacing
    {
        KHz15,
        KHz30,
        KHz60,
        KHz120
    }
}
