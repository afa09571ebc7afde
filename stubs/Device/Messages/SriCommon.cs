// Stand-in for the instrument's protobuf messages: signalling result codes, logging settings and MMF rule enums (Sri.Common, Sri.Mmf).
using Rs.Mrt.Common;

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Common
{
    /// <summary>Result of a signalling call. The code spells success three ways; each call answers with the one its caller checks.</summary>
    public sealed class Result
    {
        public Types.Type Value { get; set; }

        /// <summary>
        /// Gives only the enum name, such as "Ok", where a generated protobuf message's ToString
        /// gives the message in its JSON form.
        /// </summary>
        public override string ToString() => Value.ToString();

        public static class Types
        {
            public enum Type
            {
                None = 0,
                Ok = 1,
                Success = 2,
                Error = 3,
            }
        }
    }

    public sealed class ErrorCode
    {
        public Result Code { get; set; }

        public StringUtf8Value What { get; set; }

        internal static ErrorCode Of(Result.Types.Type code, string what = "")
        {
            return new ErrorCode { Code = new Result { Value = code }, What = new StringUtf8Value { Value = what } };
        }
    }

    public enum RealLogging
    {
        Disabled = 0,
        Enabled = 1,
    }

    public sealed class Omit
    {
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Common;

    public sealed class LoggingConfig
    {
        public RealLogging RealLogging { get; set; }

        public Types.DataLogging DataLogging { get; set; }

        public static class Types
        {
            /// <summary>Either logging is disabled or the number of payload bytes to log is given.</summary>
            public sealed class DataLogging
            {
                private Omit disable;
                private UInt32Value payloadNumBytes;

                public Omit Disable
                {
                    get => disable;
                    set { disable = value; payloadNumBytes = null; }
                }

                public UInt32Value PayloadNumBytes
                {
                    get => payloadNumBytes;
                    set { payloadNumBytes = value; disable = null; }
                }
            }
        }
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config
{
    public sealed class CreateRuleRequest
    {
        public static class Types
        {
            public enum MmrMode
            {
                NotSet = 0,
                Default = 1,
                DefaultProtected = 2,
                UeMode = 3,
                Loop = 4,
                Immediate = 5,
                Scheduled = 6,
            }

            public enum MmrApplyOn
            {
                NotApplicable = 0,
                AllCells = 1,
                Dlr = 2,
                DlBeforeRrc = 3,
                OnUplink = 4,
                OnRrcConnected = 5,
            }
        }
    }
}
