// Stand-in for the device API's logging: report and trace text routed to the loggers the test hands over.
using System;

namespace VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces
{
    public enum ReportingTextMessageType
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
    }

    public interface ITextLogger
    {
        void ReportText(string textMessage, ReportingTextMessageType messageType);
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.Logging
{
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces;

    public static class DapiLoggingSetup
    {
        internal static ITextLogger ReportLogger { get; private set; }

        internal static ITextLogger TraceLogger { get; private set; }

        internal static ITextLogger ErrorLogger { get; private set; }

        /// <summary>Sets where DslReport and DslTrace write; a third logger, if given, also gets every error.</summary>
        public static void SetLogger(ITextLogger reportLogger, ITextLogger traceLogger, ITextLogger errorLogger)
        {
            ReportLogger = reportLogger;
            TraceLogger = traceLogger;
            ErrorLogger = errorLogger;
        }

        internal static void Write(ITextLogger logger, string text, ReportingTextMessageType type)
        {
            logger?.ReportText(text, type);
            if (type == ReportingTextMessageType.Error)
            {
                ErrorLogger?.ReportText(text, type);
            }
        }
    }

    /// <summary>Lines for the test report.</summary>
    public static class DslReport
    {
        public static void Information(string message) => DapiLoggingSetup.Write(DapiLoggingSetup.ReportLogger, message, ReportingTextMessageType.Info);

        public static void Warning(string message) => DapiLoggingSetup.Write(DapiLoggingSetup.ReportLogger, message, ReportingTextMessageType.Warning);

        public static void Error(string message) => DapiLoggingSetup.Write(DapiLoggingSetup.ReportLogger, message, ReportingTextMessageType.Error);
    }

    /// <summary>Lines for the trace, tagged with where they come from.</summary>
    public static class DslTrace
    {
        public static void Debug(string message, string origin = null) => Write(message, origin, ReportingTextMessageType.Debug);

        public static void Information(string message, string origin = null) => Write(message, origin, ReportingTextMessageType.Info);

        public static void Warning(string message, string origin = null) => Write(message, origin, ReportingTextMessageType.Warning);

        public static void Error(string message, string origin = null) => Write(message, origin, ReportingTextMessageType.Error);

        private static void Write(string message, string origin, ReportingTextMessageType type)
        {
            DapiLoggingSetup.Write(DapiLoggingSetup.TraceLogger, string.IsNullOrEmpty(origin) ? message : $"[{origin}] {message}", type);
        }
    }
}
