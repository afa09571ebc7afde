// Stand-in for the test platform's LTE technology definitions: operating bands (3GPP TS 36.101 table 5.7.3-1 values).
using System.Collections.Generic;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.LTE
{
    public sealed class LteBand : IBand
    {
        private LteBand(string name, int number, DuplexingMode mode, double dlLowMHz, double dlHighMHz, int nOffsDl, double ulLowMHz, int nOffsUl)
        {
            Name = name;
            BandNumber = number;
            DuplexingMode = mode;
            DlLowMHz = dlLowMHz;
            DlHighMHz = dlHighMHz;
            NOffsDl = nOffsDl;
            UlLowMHz = ulLowMHz;
            NOffsUl = nOffsUl;
        }

        public static LteBand Fdd2 { get; } = new LteBand("Fdd2", 2, DuplexingMode.Fdd, 1930, 1990, 600, 1850, 18600);
        public static LteBand Fdd4 { get; } = new LteBand("Fdd4", 4, DuplexingMode.Fdd, 2110, 2155, 1950, 1710, 19950);
        public static LteBand Fdd5 { get; } = new LteBand("Fdd5", 5, DuplexingMode.Fdd, 869, 894, 2400, 824, 20400);
        public static LteBand Fdd11 { get; } = new LteBand("Fdd11", 11, DuplexingMode.Fdd, 1475.9, 1495.9, 4750, 1427.9, 21750);
        public static LteBand Fdd12 { get; } = new LteBand("Fdd12", 12, DuplexingMode.Fdd, 729, 746, 5010, 699, 23010);
        public static LteBand Fdd13 { get; } = new LteBand("Fdd13", 13, DuplexingMode.Fdd, 746, 756, 5180, 777, 23180);
        public static LteBand Fdd18 { get; } = new LteBand("Fdd18", 18, DuplexingMode.Fdd, 860, 875, 5850, 815, 23850);
        public static LteBand Fdd20 { get; } = new LteBand("Fdd20", 20, DuplexingMode.Fdd, 791, 821, 6150, 832, 24150);
        public static LteBand Fdd66 { get; } = new LteBand("Fdd66", 66, DuplexingMode.Fdd, 2110, 2200, 66436, 1710, 131972);
        public static LteBand Tdd38 { get; } = new LteBand("Tdd38", 38, DuplexingMode.Tdd, 2570, 2620, 37750, 2570, 37750);
        public static LteBand Tdd39 { get; } = new LteBand("Tdd39", 39, DuplexingMode.Tdd, 1880, 1920, 38250, 1880, 38250);
        public static LteBand Tdd40 { get; } = new LteBand("Tdd40", 40, DuplexingMode.Tdd, 2300, 2400, 38650, 2300, 38650);
        public static LteBand Tdd41 { get; } = new LteBand("Tdd41", 41, DuplexingMode.Tdd, 2496, 2690, 39650, 2496, 39650);
        public static LteBand Tdd42 { get; } = new LteBand("Tdd42", 42, DuplexingMode.Tdd, 3400, 3600, 41590, 3400, 41590);

        /// <summary>Every band, in the order a test plan offers them.</summary>
        public static IReadOnlyList<LteBand> All { get; } = new[] { Fdd2, Fdd4, Fdd5, Fdd11, Fdd12, Fdd13, Fdd18, Fdd20, Fdd66, Tdd38, Tdd39, Tdd40, Tdd41, Tdd42 };

        public string Name { get; }

        public int BandNumber { get; }

        public DuplexingMode DuplexingMode { get; }

        public double DlLowMHz { get; }

        public double DlHighMHz { get; }

        public int NOffsDl { get; }

        public double UlLowMHz { get; }

        public int NOffsUl { get; }

        public override string ToString() => Name;
    }
}
