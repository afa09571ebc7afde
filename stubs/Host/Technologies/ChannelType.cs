// Stand-in for the test platform's radio technology library: where in a band a cell's channel lies.
namespace VelreFen.Contest.Technologies
{
    public enum ChannelType
    {
        Low,
        Mid,
        High,
        TddType_2
    }

    /// <summary>A resolved channel: the band and the downlink/uplink channel numbers (EARFCN or NR-ARFCN).</summary>
    public class ChannelNumber
    {
        public ChannelNumber(CommonTypes.IBand band, int ndl, int nul)
        {
            Band = band;
            Ndl = ndl;
            Nul = nul;
        }

        public CommonTypes.IBand Band { get; }

        public int Ndl { get; }

        public int Nul { get; }

        public override string ToString() => $"{Band} DL {Ndl} UL {Nul}";
    }
}
