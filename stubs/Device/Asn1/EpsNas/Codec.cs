// Stand-in for the instrument's EPS NAS codec (mddb_eps_nas_all): base, leaf and list types, octet buffers. The tree logic is MddbNode.
using System;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;

namespace mddb_eps_nas_all
{
    public class CodecObject : MddbNode
    {
        protected internal override string Protocol => "EpsNasAll";
    }

    /// <summary>A message type: factory() makes an empty one, factory(buffer, bits) decodes what ToBytes() wrote.</summary>
    public class CodecObject<T> : CodecObject
        where T : CodecObject<T>, new()
    {
        public static T factory() => New<T>();

        public static T factory(SWIGTYPE_p_unsigned_char bufferOfOctets, int bits) => Decode<T>(bufferOfOctets, bits);
    }

    public class CodecChoice : CodecObject
    {
        protected override bool IsChoice => true;
    }

    /// <summary>INTEGER, ENUMERATED (as its index) or BOOLEAN (0/1).</summary>
    public class CodecInteger : CodecObject
    {
        internal override MddbKind Kind => MddbKind.Integer;

        public int value => (int)GetNumber();
    }

    public class CodecEnumerated<TEnum> : CodecObject
        where TEnum : struct, Enum
    {
        internal override MddbKind Kind => MddbKind.Integer;

        public TEnum value => (TEnum)Enum.ToObject(typeof(TEnum), GetNumber());
    }

    /// <summary>BIT STRING as '0'/'1' characters.</summary>
    public class CodecBitString : CodecObject
    {
        internal override MddbKind Kind => MddbKind.Bits;

        public string value => GetBits();
    }

    public class CodecOctetString : CodecObject
    {
        internal override MddbKind Kind => MddbKind.Octets;

        public MddbOctets value => GetOctets();

        public int getElementCount() => GetOctets()?.ToByteArray().Length ?? 0;

        public SWIGTYPE_p_unsigned_char getData() => new SWIGTYPE_p_unsigned_char(GetOctets()?.ToByteArray() ?? Array.Empty<byte>());
    }

    public class CodecList<T> : CodecObject
        where T : CodecObject, new()
    {
        internal override MddbKind Kind => MddbKind.List;

        public T value(int i) => Element<T>(i);

        public int getElementCount() => ElementCount;

        public void setElementCount(int count) => SetElementCount<T>(count);

        internal override MddbNode AppendElement() => Element<T>(ElementCount);
    }

    /// <summary>
    /// The stub keeps a managed byte array, handed to its constructor, inside the buffer. A
    /// SWIG-generated SWIGTYPE_p_unsigned_char only wraps a native pointer and does not expose the
    /// bytes.
    /// </summary>
    public sealed class SWIGTYPE_p_unsigned_char : MddbBuffer
    {
        internal SWIGTYPE_p_unsigned_char(byte[] data)
            : base(data)
        {
        }
    }

    public static class mddb_eps_nas_all
    {
        public static void delete_byteArray(SWIGTYPE_p_unsigned_char bufferOfOctets) => bufferOfOctets.Delete();

        public static byte byteArray_getitem(SWIGTYPE_p_unsigned_char bufferOfOctets, int index) => bufferOfOctets.Data[index];
    }
}
