// Stand-in for the test platform's settings element holding one value of an enumeration.
namespace VelreFen.Contest.CommonTypes
{
    public class SmbElementEnum<T> where T : struct
    {
        public SmbElementEnum(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override string ToString() => Value.ToString();
    }
}
