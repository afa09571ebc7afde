// Stand-in for the test platform's LTE technology definitions: TDD patterns and the EN-DC configuration of an eNB cell.
namespace VelreFen.Contest.Technologies.LTE
{
    /// <summary>TDD uplink/downlink subframe pattern.</summary>
    public enum TddUlDlPattern
    {
        PatternA
    }

    /// <summary>TDD special subframe pattern.</summary>
    public enum TddSsfPattern
    {
        PatternSSF7
    }

    public enum EnbEnDcConfiguration
    {
        RelaxedMrGap
    }
}
