// Stand-in for the test platform's NR technology definitions: operating bands (3GPP TS 38.101-1/-2 table 5.2-1 values).
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Nr
{
    public enum NrFrequencyRange
    {
        Fr1,
        Fr2
    }

    /// <summary>Band group of an NR band: duplex mode and frequency range.</summary>
    public enum NrBandGroup
    {
        FDD_FR1,
        TDD_FR1,
        SDL_FR1,
        SUL_FR1,
        TDD_FR2
    }

    public sealed class NrBand : IBand
    {
        private NrBand(int number, DuplexingMode mode, double dlLowMHz, double dlHighMHz, double ulLowMHz, double ulHighMHz)
        {
            Name = number == 0 ? "None" : "N" + number;
            BandNumber = number;
            DuplexingMode = mode;
            DlLowMHz = dlLowMHz;
            DlHighMHz = dlHighMHz;
            UlLowMHz = ulLowMHz;
            UlHighMHz = ulHighMHz;
        }

        private static NrBand Fdd(int n, double dlLow, double dlHigh, double ulLow, double ulHigh) => new NrBand(n, DuplexingMode.Fdd, dlLow, dlHigh, ulLow, ulHigh);

        private static NrBand Tdd(int n, double low, double high) => new NrBand(n, DuplexingMode.Tdd, low, high, low, high);

        private static NrBand Sdl(int n, double low, double high) => new NrBand(n, DuplexingMode.Sdl, low, high, low, high);

        private static NrBand Sul(int n, double low, double high) => new NrBand(n, DuplexingMode.Sul, low, high, low, high);

        public static NrBand None { get; } = new NrBand(0, DuplexingMode.Fdd, 0, 0, 0, 0);
        public static NrBand N1 { get; } = Fdd(1, 2110, 2170, 1920, 1980);
        public static NrBand N2 { get; } = Fdd(2, 1930, 1990, 1850, 1910);
        public static NrBand N3 { get; } = Fdd(3, 1805, 1880, 1710, 1785);
        public static NrBand N5 { get; } = Fdd(5, 869, 894, 824, 849);
        public static NrBand N7 { get; } = Fdd(7, 2620, 2690, 2500, 2570);
        public static NrBand N8 { get; } = Fdd(8, 925, 960, 880, 915);
        public static NrBand N12 { get; } = Fdd(12, 729, 746, 699, 716);
        public static NrBand N20 { get; } = Fdd(20, 791, 821, 832, 862);
        public static NrBand N25 { get; } = Fdd(25, 1930, 1995, 1850, 1915);
        public static NrBand N28 { get; } = Fdd(28, 758, 803, 703, 748);
        public static NrBand N34 { get; } = Tdd(34, 2010, 2025);
        public static NrBand N38 { get; } = Tdd(38, 2570, 2620);
        public static NrBand N39 { get; } = Tdd(39, 1880, 1920);
        public static NrBand N40 { get; } = Tdd(40, 2300, 2400);
        public static NrBand N41 { get; } = Tdd(41, 2496, 2690);
        public static NrBand N50 { get; } = Tdd(50, 1432, 1517);
        public static NrBand N51 { get; } = Tdd(51, 1427, 1432);
        public static NrBand N66 { get; } = Fdd(66, 2110, 2200, 1710, 1780);
        public static NrBand N70 { get; } = Fdd(70, 1995, 2020, 1695, 1710);
        public static NrBand N71 { get; } = Fdd(71, 617, 652, 663, 698);
        public static NrBand N75 { get; } = Sdl(75, 1432, 1517);
        public static NrBand N76 { get; } = Sdl(76, 1427, 1432);
        public static NrBand N77 { get; } = Tdd(77, 3300, 4200);
        public static NrBand N78 { get; } = Tdd(78, 3300, 3800);
        public static NrBand N79 { get; } = Tdd(79, 4400, 5000);
        public static NrBand N80 { get; } = Sul(80, 1710, 1785);
        public static NrBand N81 { get; } = Sul(81, 880, 915);
        public static NrBand N82 { get; } = Sul(82, 832, 862);
        public static NrBand N83 { get; } = Sul(83, 703, 748);
        public static NrBand N84 { get; } = Sul(84, 1920, 1980);
        public static NrBand N86 { get; } = Sul(86, 1710, 1780);
        public static NrBand N257 { get; } = Tdd(257, 26500, 29500);
        public static NrBand N258 { get; } = Tdd(258, 24250, 27500);
        public static NrBand N260 { get; } = Tdd(260, 37000, 40000);
        public static NrBand N261 { get; } = Tdd(261, 27500, 28350);

        /// <summary>Every band, in the order a test plan offers them.</summary>
        public static IReadOnlyList<NrBand> All { get; } = new[]
        {
            N1, N2, N3, N5, N7, N8, N12, N20, N25, N28, N34, N38, N39, N40, N41, N50, N51, N66, N70, N71, N75, N76, N77, N78, N79,
            N80, N81, N82, N83, N84, N86, N257, N258, N260, N261
        };

        public string Name { get; }

        public int BandNumber { get; }

        public DuplexingMode DuplexingMode { get; }

        public double DlLowMHz { get; }

        public double DlHighMHz { get; }

        public double UlLowMHz { get; }

        public double UlHighMHz { get; }

        public NrFrequencyRange FrequencyRange => BandNumber >= 257 ? NrFrequencyRange.Fr2 : NrFrequencyRange.Fr1;

        public NrBandGroup BandGroup => FrequencyRange == NrFrequencyRange.Fr2 ? NrBandGroup.TDD_FR2
            : DuplexingMode == DuplexingMode.Fdd ? NrBandGroup.FDD_FR1
            : DuplexingMode == DuplexingMode.Tdd ? NrBandGroup.TDD_FR1
            : DuplexingMode == DuplexingMode.Sdl ? NrBandGroup.SDL_FR1 : NrBandGroup.SUL_FR1;

        public override string ToString() => Name;
    }

    public static class NrBandExtensions
    {
        public static IReadOnlyList<NrBand> EnumValuesFr1 { get; } = NrBand.All.Where(x => x.FrequencyRange == NrFrequencyRange.Fr1).ToArray();

        public static IReadOnlyList<NrBand> EnumValuesFr2 { get; } = NrBand.All.Where(x => x.FrequencyRange == NrFrequencyRange.Fr2).ToArray();
    }
}
