// Stand-in for the instrument's message codec library (ASN.1 RRC and NAS message objects): the generic message tree every mddb_* class is built on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper
{
    /// <summary>What a node holds; also the tag of a node in the byte encoding.</summary>
    public enum MddbKind : byte
    {
        Container = (byte)'C',
        List = (byte)'L',
        Integer = (byte)'I',
        Bits = (byte)'B',
        Octets = (byte)'O',
    }

    /// <summary>
    /// One node of a message tree: a SEQUENCE or CHOICE of named members, a SEQUENCE OF, or a leaf (integer, enumerated,
    /// boolean, bit string, octet string). The typed mddb_* classes only declare their members; presence, values,
    /// lists, the byte encoding (<see cref="ToBytes"/>) and the XML form live here.
    /// A tree made with factory() or read from XML creates members on first access (absent until set or activated).
    /// A tree decoded from bytes is a read view: members that were not sent read as null.
    /// </summary>
    public abstract class MddbNode
    {
        /// <summary>
        /// This header starts a byte format of this stub only. The messages' real bytes (unaligned
        /// PER for RRC, information elements for NAS) never start with it.
        /// </summary>
        private static readonly byte[] Magic = { (byte)'M', (byte)'D', (byte)'B', 1 };

        private readonly List<MddbNode> children = new List<MddbNode>();
        private MddbNode parent;
        private bool present;
        private bool removed;
        private bool decodedView;
        private long number;
        private string bits;
        private byte[] octets;

        /// <summary>Name of this node in its parent (null for a root or a list element).</summary>
        internal string MemberName { get; private set; }

        /// <summary>Name of the message type: the class name without its leading underscore.</summary>
        public string TypeName => GetType().Name.TrimStart('_');

        /// <summary>Protocol name the MMF rule carries (LteRrcAsn1, NrRrcAsn1, EpsNasAll, Nas5g).</summary>
        protected internal abstract string Protocol { get; }

        internal virtual MddbKind Kind => MddbKind.Container;

        protected virtual bool IsChoice => false;

        private MddbNode Root
        {
            get
            {
                var node = this;
                while (node.parent != null)
                {
                    node = node.parent;
                }

                return node;
            }
        }

        public void Set(long v)
        {
            number = v;
            Activate();
        }

        public void set(long v) => Set(v);

        public void Set(bool v) => Set(v ? 1L : 0L);

        public void set(bool v) => Set(v);

        public void Set(Enum v) => Set(Convert.ToInt64(v, CultureInfo.InvariantCulture));

        public void set(Enum v) => Set(v);

        /// <summary>A bit string as '0'/'1' characters; for an octet string, hex digits.</summary>
        public void Set(string v)
        {
            if (Kind == MddbKind.Octets)
            {
                octets = Convert.FromHexString(v);
            }
            else
            {
                bits = v;
            }

            Activate();
        }

        public void set(string v) => Set(v);

        public void Set(byte[] v)
        {
            octets = (byte[])v.Clone();
            Activate();
        }

        public void set(byte[] v) => Set(v);

        public int get() => (int)number;

        /// <summary>Makes this node present, with every node above it; in a CHOICE the other alternatives go.</summary>
        public void Activate()
        {
            for (var node = this; node != null; node = node.parent)
            {
                node.present = true;
                node.removed = false;
                if (node.parent != null && node.parent.IsChoice)
                {
                    foreach (var sibling in node.parent.children)
                    {
                        if (sibling != node)
                        {
                            sibling.present = false;
                        }
                    }
                }
            }
        }

        /// <summary>Makes this node absent; the XML form (the MMF rule) names it as removed: active="false".</summary>
        public void Deactivate()
        {
            present = false;
            removed = true;
        }

        /// <summary>The byte encoding of this node's tree: the tree of present named nodes with their values.</summary>
        public byte[] ToBytes()
        {
            // Writes the stub's own tagged tree: a kind byte, a UTF-8 member name, varint counts
            // and zigzag integers. This is not the PER or NAS encoding, so these bytes do not
            // match captured or spec-encoded messages, or their lengths.
            using var stream = new MemoryStream();
            stream.Write(Magic, 0, Magic.Length);
            WriteNode(stream, TypeName);
            return stream.ToArray();
        }

        /// <summary>The XML form: the root element names the message type, each present member is an element.</summary>
        public XElement ToXml() => ToXml(TypeName);

        public override string ToString()
        {
            switch (Kind)
            {
                case MddbKind.Integer:
                    return number.ToString(CultureInfo.InvariantCulture);
                case MddbKind.Bits:
                    return bits;
                case MddbKind.Octets:
                    return octets == null ? null : Convert.ToHexString(octets);
                default:
                    return TypeName;
            }
        }

        /// <summary>Reads an XML form (see <see cref="ToXml()"/>) into a new message of the type its root element names.</summary>
        internal static MddbNode FromXml(XElement root, string mddbNamespace)
        {
            var type = typeof(MddbNode).Assembly.GetType(mddbNamespace + "._" + root.Name.LocalName);
            if (type == null || !typeof(MddbNode).IsAssignableFrom(type))
            {
                throw new InvalidDataException($"{mddbNamespace} has no message type {root.Name.LocalName}");
            }

            var message = (MddbNode)Activator.CreateInstance(type);
            message.ReadXml(root);
            message.present = true;
            return message;
        }

        protected static T New<T>()
            where T : MddbNode, new()
        {
            var message = new T();
            message.present = true;
            return message;
        }

        /// <summary>
        /// Reads only bytes made by this stub's ToBytes. A genuinely PER- or NAS-encoded message
        /// fails the magic check with InvalidDataException instead of decoding. The bits argument
        /// only sets how many whole bytes must be consumed, so 35 bits means 5 bytes.
        /// </summary>
        protected static T Decode<T>(MddbBuffer bufferOfOctets, int bits)
            where T : MddbNode, new()
        {
            var data = bufferOfOctets.Data;
            var length = (bits + 7) / 8;
            if (length > data.Length)
            {
                throw new InvalidDataException($"{bits} bits asked for, the buffer holds {data.Length} bytes");
            }

            var reader = new Reader(data, length);
            for (var i = 0; i < Magic.Length; i++)
            {
                if (reader.Byte() != Magic[i])
                {
                    throw new InvalidDataException("not an mddb message encoding");
                }
            }

            var message = new T();
            var kind = (MddbKind)reader.Byte();
            var name = reader.String();
            if (name != message.TypeName)
            {
                throw new InvalidDataException($"the buffer holds a {name}, not a {message.TypeName}");
            }

            message.ReadNode(reader, kind);
            if (reader.Position != length)
            {
                throw new InvalidDataException($"{length - reader.Position} bytes left after the {name}");
            }

            message.present = true;
            message.decodedView = true;
            return message;
        }

        /// <summary>The member of that name; created (absent) on first access unless this is a decoded view.</summary>
        protected T Get<T>(string name)
            where T : MddbNode, new()
        {
            foreach (var child in children)
            {
                if (child.MemberName == name)
                {
                    return (T)child;
                }
            }

            if (Root.decodedView)
            {
                return null;
            }

            var created = new T();
            Attach(created, name);
            return created;
        }

        protected bool IsActive(string name)
        {
            foreach (var child in children)
            {
                if (child.MemberName == name)
                {
                    return child.present;
                }
            }

            return false;
        }

        /// <summary>Element i of a SEQUENCE OF; the list grows to reach it unless this is a decoded view.</summary>
        protected T Element<T>(int i)
            where T : MddbNode, new()
        {
            if (i < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(i), i, "element index below 0");
            }

            if (!Root.decodedView)
            {
                while (children.Count <= i)
                {
                    Attach(new T(), null);
                }
            }

            return i < children.Count ? (T)children[i] : null;
        }

        protected int ElementCount => children.Count;

        protected void SetElementCount<T>(int count)
            where T : MddbNode, new()
        {
            if (count < children.Count)
            {
                children.RemoveRange(count, children.Count - count);
            }

            while (children.Count < count)
            {
                Attach(new T(), null);
            }

            Activate();
        }

        /// <summary>Appends a new element to this SEQUENCE OF (lists only).</summary>
        internal virtual MddbNode AppendElement() => throw new InvalidOperationException($"{TypeName} is not a list");

        protected long GetNumber() => number;

        protected string GetBits() => bits;

        protected MddbOctets GetOctets() => octets == null ? null : new MddbOctets(octets);

        private void Attach(MddbNode child, string name)
        {
            child.parent = this;
            child.MemberName = name;
            children.Add(child);
        }

        /// <summary>The member of that name through its typed property (so it gets its declared type).</summary>
        private MddbNode Member(string name)
        {
            var property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !typeof(MddbNode).IsAssignableFrom(property.PropertyType))
            {
                throw new InvalidDataException($"{TypeName} has no member {name}");
            }

            return (MddbNode)property.GetValue(this);
        }

        private void MarkRead(MddbNode child)
        {
            child.present = true;
            if (IsChoice)
            {
                foreach (var sibling in children)
                {
                    if (sibling != child)
                    {
                        sibling.present = false;
                    }
                }
            }
        }

        private void WriteNode(Stream stream, string name)
        {
            stream.WriteByte((byte)Kind);
            WriteString(stream, name ?? string.Empty);
            switch (Kind)
            {
                case MddbKind.Container:
                    var presentChildren = children.FindAll(c => c.present);
                    WriteVarint(stream, (ulong)presentChildren.Count);
                    foreach (var child in presentChildren)
                    {
                        child.WriteNode(stream, child.MemberName);
                    }

                    break;
                case MddbKind.List:
                    WriteVarint(stream, (ulong)children.Count);
                    foreach (var element in children)
                    {
                        element.WriteNode(stream, null);
                    }

                    break;
                case MddbKind.Integer:
                    WriteVarint(stream, (ulong)((number << 1) ^ (number >> 63)));
                    break;
                case MddbKind.Bits:
                    WriteString(stream, bits ?? string.Empty);
                    break;
                case MddbKind.Octets:
                    var data = octets ?? Array.Empty<byte>();
                    WriteVarint(stream, (ulong)data.Length);
                    stream.Write(data, 0, data.Length);
                    break;
            }
        }

        private void ReadNode(Reader reader, MddbKind kind)
        {
            if (kind != Kind)
            {
                throw new InvalidDataException($"{MemberName ?? TypeName}: a {Kind} node expected, a {kind} node found");
            }

            switch (Kind)
            {
                case MddbKind.Container:
                    var count = reader.Varint();
                    for (ulong i = 0; i < count; i++)
                    {
                        var childKind = (MddbKind)reader.Byte();
                        var child = Member(reader.String());
                        child.ReadNode(reader, childKind);
                        MarkRead(child);
                    }

                    break;
                case MddbKind.List:
                    var elements = reader.Varint();
                    for (ulong i = 0; i < elements; i++)
                    {
                        var elementKind = (MddbKind)reader.Byte();
                        reader.String();
                        var element = AppendElement();
                        element.ReadNode(reader, elementKind);
                        element.present = true;
                    }

                    break;
                case MddbKind.Integer:
                    var zigzag = reader.Varint();
                    number = (long)(zigzag >> 1) ^ -(long)(zigzag & 1);
                    break;
                case MddbKind.Bits:
                    bits = reader.String();
                    break;
                case MddbKind.Octets:
                    octets = reader.Bytes((int)reader.Varint());
                    break;
            }
        }

        private XElement ToXml(string name)
        {
            var element = new XElement(name);
            switch (Kind)
            {
                case MddbKind.Container:
                    foreach (var child in children)
                    {
                        if (child.present)
                        {
                            element.Add(child.ToXml(child.MemberName));
                        }
                        else if (child.HasRemoved())
                        {
                            element.Add(child.RemovedToXml(child.MemberName));
                        }
                    }

                    break;
                case MddbKind.List:
                    foreach (var child in children)
                    {
                        element.Add(child.ToXml("item"));
                    }

                    break;
                default:
                    element.Value = ToString() ?? string.Empty;
                    break;
            }

            return element;
        }

        private bool HasRemoved() => removed || children.Exists(c => !c.present && c.HasRemoved());

        /// <summary>Only the removed nodes below an absent node, with the path to them.</summary>
        private XElement RemovedToXml(string name)
        {
            var element = new XElement(name);
            if (removed)
            {
                element.SetAttributeValue("active", "false");
                return element;
            }

            foreach (var child in children)
            {
                if (Kind == MddbKind.List)
                {
                    element.Add(child.HasRemoved() ? child.RemovedToXml("item") : new XElement("item"));
                }
                else if (child.HasRemoved())
                {
                    element.Add(child.RemovedToXml(child.MemberName));
                }
            }

            return element;
        }

        private void ReadXml(XElement element)
        {
            switch (Kind)
            {
                case MddbKind.Container:
                    foreach (var childElement in element.Elements())
                    {
                        var child = Member(childElement.Name.LocalName);
                        if ((string)childElement.Attribute("active") == "false")
                        {
                            child.Deactivate();
                            continue;
                        }

                        child.ReadXml(childElement);
                        MarkRead(child);
                    }

                    break;
                case MddbKind.List:
                    foreach (var childElement in element.Elements())
                    {
                        var child = AppendElement();
                        child.ReadXml(childElement);
                        child.present = true;
                    }

                    break;
                case MddbKind.Integer:
                    number = long.Parse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case MddbKind.Bits:
                    bits = element.Value.Trim();
                    break;
                case MddbKind.Octets:
                    octets = Convert.FromHexString(element.Value.Trim());
                    break;
            }
        }

        private static void WriteVarint(Stream stream, ulong value)
        {
            while (value >= 0x80)
            {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }

            stream.WriteByte((byte)value);
        }

        private static void WriteString(Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            WriteVarint(stream, (ulong)data.Length);
            stream.Write(data, 0, data.Length);
        }

        private sealed class Reader
        {
            private readonly byte[] data;
            private readonly int length;

            public Reader(byte[] data, int length)
            {
                this.data = data;
                this.length = length;
            }

            public int Position { get; private set; }

            public byte Byte()
            {
                if (Position >= length)
                {
                    throw new InvalidDataException("message encoding ends early");
                }

                return data[Position++];
            }

            public ulong Varint()
            {
                ulong value = 0;
                for (var shift = 0; ; shift += 7)
                {
                    var b = Byte();
                    value |= (ulong)(b & 0x7F) << shift;
                    if (b < 0x80)
                    {
                        return value;
                    }
                }
            }

            public byte[] Bytes(int count)
            {
                if (count < 0 || Position + count > length)
                {
                    throw new InvalidDataException("message encoding ends early");
                }

                var result = new byte[count];
                Array.Copy(data, Position, result, 0, count);
                Position += count;
                return result;
            }

            public string String() => Encoding.UTF8.GetString(Bytes((int)Varint()));
        }
    }

    /// <summary>Octet string value: the bytes, or their hex text where a string is wanted.</summary>
    public sealed class MddbOctets
    {
        private readonly byte[] data;

        internal MddbOctets(byte[] data) => this.data = (byte[])data.Clone();

        public static implicit operator string(MddbOctets octets) => octets?.ToString();

        public byte[] ToByteArray() => (byte[])data.Clone();

        public override string ToString() => Convert.ToHexString(data);
    }

    /// <summary>Byte buffer handed to a decoder (the native octet array); unusable once deleted.</summary>
    public abstract class MddbBuffer
    {
        private byte[] data;

        protected MddbBuffer(byte[] data) => this.data = (byte[])data.Clone();

        internal byte[] Data => data ?? throw new ObjectDisposedException(GetType().FullName, "the byte array was deleted");

        internal void Delete() => data = null;
    }
}
