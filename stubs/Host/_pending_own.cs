// Stand-in for test platform types the settings model needs and the host stand-in does not have yet (pending reconciliation by the host part).
namespace VelreFen.Contest.CommonTypes
{
    /// <summary>A read-only platform object of which a typed writeable copy can be taken.</summary>
    public interface IReadOnly<T>
    {
        T CreateWriteableCopy();
    }

    /// <summary>A settings value chosen from an enumeration.</summary>
    public class SmbElementEnum<T>
    {
        public SmbElementEnum(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override string ToString() => Value.ToString();
    }
}

namespace VelreFen.Contest.Technologies.LTE
{
    /// <summary>TDD uplink/downlink pattern of a cell; the value is the subframe assignment number.</summary>
    public enum TddUlDlPattern
    {
        PatternA = 0,
    }

    /// <summary>TDD special subframe pattern of a cell; the value is the special subframe pattern number.</summary>
    public enum TddSsfPattern
    {
        PatternSSF7 = 7,
    }

    public enum EnbEnDcConfiguration
    {
        RelaxedMrGap,
    }
}

namespace VelreFen.Contest.Technologies.Nr
{
    public enum GnbEnDcConfiguration
    {
        IndependentWithMrdc,
    }

    public enum NrCellHwType
    {
        Agnostic,
    }
}
