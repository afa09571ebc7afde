/*
 * Adapts the shared library's ITextLogger to the trace channel of the contest ITextReporter. Every
 * message goes through ReportTrace with TraceOrigin.TraceLogger and a fixed module name. Severity
 * is translated by a static helper that maps Debug, Info, Warning and Error one to one and throws
 * on anything else.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces;
using ReportingTextMessageType = VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces.ReportingTextMessageType;
using ReportTextMsgType = VelreFen.Contest.CmxPerf.Interfaces.ContestServices.ReportingTextMessageType;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Logging
{
    public class TraceLogger : ITextLogger
    {
        private readonly ITextReporter contestTraceReporter;
        /// <summary>
        /// Holds "TraceLogger" via nameof and is attached to every trace. It is not readonly, but
        /// nothing in this class reassigns it.
        /// </summary>
        private string moduleName = nameof(TraceLogger);

        public TraceLogger(ITextReporter contestTraceReporter)
        {
            this.contestTraceReporter = contestTraceReporter;
        }

        public void ReportText(string textMessage, ReportingTextMessageType messageType)
        {
            // The severity is converted before ReportTrace is called, so an unknown type throws
            // and nothing is traced.
            contestTraceReporter.ReportTrace(textMessage, DapiToPlatform(messageType), TraceOrigin.TraceLogger, moduleName);
        }

        /// <summary>
        /// A pure static mapping with no instance state; it covers the same four cases as
        /// TextLogger.
        /// </summary>
        private static ReportTextMsgType DapiToPlatform(ReportingTextMessageType reportType)
        {
            switch (reportType)
            {
                case ReportingTextMessageType.Debug:
                    return ReportTextMsgType.DebugMessage;
                case ReportingTextMessageType.Info:
                    return ReportTextMsgType.InfoMessage;
                case ReportingTextMessageType.Warning:
                    return ReportTextMsgType.WarningMessage;
                case ReportingTextMessageType.Error:
                    return ReportTextMsgType.ErrorMessage;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(reportType), reportType, null);
            }
        }
    }
} 
