// Stand-in for the instrument's protobuf messages: common value wrappers (Rs.Mrt.Common) and IMS/DNS/application enums.
using Google.Protobuf;

namespace Rs.Mrt.Common
{
    public sealed class BytesValue
    {
        /// <summary>
        /// Starts out null here and accepts null, while a protoc-generated proto3 bytes field
        /// starts as ByteString.Empty and throws ArgumentNullException when set to null.
        /// </summary>
        public ByteString Value { get; set; }

        /// <summary>
        /// Gives Base64 text, or an empty string for null, whereas a protoc-generated message's
        /// ToString gives its JSON form.
        /// </summary>
        public override string ToString() => Value == null ? string.Empty : Value.ToBase64();
    }

    public sealed class BoolValue
    {
        public bool Value { get; set; }

        public override string ToString() => Value.ToString();
    }

    public sealed class StringUtf8Value
    {
        /// <summary>
        /// Starts out null and accepts null here, whereas a generated proto3 string field starts
        /// empty and throws on null.
        /// </summary>
        public string Value { get; set; }

        public override string ToString() => Value ?? string.Empty;
    }

    public sealed class UInt32Value
    {
        public uint Value { get; set; }

        public override string ToString() => Value.ToString();
    }

    public sealed class Int32Value
    {
        public int Value { get; set; }

        public override string ToString() => Value.ToString();
    }

    public sealed class ResourceName
    {
        public string Value { get; set; }

        public override string ToString() => Value ?? string.Empty;
    }
}

namespace Rs.Mrt.Common.Data.Imsservercontrol.Ims
{
    public sealed class ImsCallType
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                Telephony = 0,
            }
        }
    }

    public sealed class ImsCallState
    {
        public static class Types
        {
            public enum Enum
            {
                Idle = 0,
                CallInProgress = 1,
                RemoteAccepted = 2,
                RemoteRejected = 3,
                Released = 4,
            }
        }
    }

    public sealed class ImsRegistrationState
    {
        public static class Types
        {
            public enum Enum
            {
                NotRegistered = 0,
                Registered = 1,
            }
        }
    }

    public sealed class ImsAuthenticationScheme
    {
        public static class Types
        {
            public enum Enum
            {
                AkaDigest = 0,
                Md5Digest = 1,
            }
        }
    }

    public sealed class ImsIPSecEncryptionAlgorithm
    {
        public static class Types
        {
            public enum Enum
            {
                NotSpecified = 0,
                Aes = 1,
                DesEde3 = 2,
                Nocip = 3,
            }
        }
    }

    public sealed class ImsIPSecIntegrityAlgorithm
    {
        public static class Types
        {
            public enum Enum
            {
                NullAlg = 0,
                HmacSha196 = 1,
                HmacMd596 = 2,
            }
        }
    }
}

namespace Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue
{
    using Rs.Mrt.Common.Data.Imsservercontrol.Ims;

    public sealed class ImsSignallingType
    {
        public static class Types
        {
            public enum Enum
            {
                Simple = 0,
                NoPrecon = 1,
            }
        }
    }

    public sealed class CreateCallRequest
    {
        public ImsCallType CallType { get; set; }
    }
}

namespace Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue.Call
{
    public sealed class ReleaseCallRequest
    {
        public string Reason { get; set; }
    }
}

namespace Rs.Mrt.Data.Dns
{
    using Rs.Mrt.Common;

    /// <summary>The addresses the DNS server answers with.</summary>
    public sealed class DnsIpAddresses
    {
        public StringUtf8Value PrimaryIpv4Address { get; set; }

        public StringUtf8Value PrimaryIpv6Address { get; set; }
    }

    public sealed class ServerMode
    {
        public Types.Enum Value { get; set; }

        public static class Types
        {
            public enum Enum
            {
                External = 0,
                Internal = 1,
            }
        }
    }
}

namespace VelreFen.Mrt.Data.Externalapplicationcontrol
{
    public sealed class ExternalApplicationState
    {
        public static class Types
        {
            public enum Enum
            {
                Stoppedexternal = 0,
                Runningexternal = 1,
            }
        }
    }
}
