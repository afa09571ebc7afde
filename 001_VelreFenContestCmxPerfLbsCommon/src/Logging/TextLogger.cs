/*
 * Adapts the shared library's ITextLogger to the contest ITextReporter. Each message has its
 * severity translated from the library enum to the contest enum of the same name, then is passed
 * on through ReportText. Error, Warning, Debug and Info are mapped one to one, and any other value
 * throws before anything is reported.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces;
using ReportingTextMessageType = VelreFen.Mrt.DeviceApi.SharedLib.Logging.Interfaces.ReportingTextMessageType;
using ReportTextMsgType = VelreFen.Contest.CmxPerf.Interfaces.ContestServices.ReportingTextMessageType;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Logging
{
    public class TextLogger : ITextLogger
    {
        /// <summary>
        /// Set once in the constructor and used for every message; it is not checked for null here.
        /// </summary>
        private readonly ITextReporter contestTextReporter;

        public TextLogger(ITextReporter contestTextReporter)
        {
            this.contestTextReporter = contestTextReporter;
        }

        public void ReportText(string textMessage, ReportingTextMessageType messageType)
        {
            ReportTextMsgType dapiToPlatformReportType;
            // The mapping must finish before the reporter is called, so an unknown severity never
            // produces a partial report.
            switch (messageType)
            {
                case ReportingTextMessageType.Error:
                    dapiToPlatformReportType = ReportTextMsgType.ErrorMessage;
                    break;
                case ReportingTextMessageType.Warning:
                    dapiToPlatformReportType = ReportTextMsgType.WarningMessage;
                    break;
                case ReportingTextMessageType.Debug:
                    dapiToPlatformReportType = ReportTextMsgType.DebugMessage;
                    break;
                case ReportingTextMessageType.Info:
                    dapiToPlatformReportType = ReportTextMsgType.InfoMessage;
                    break;
                default:
                    // An unmapped severity, such as a value cast from an out-of-range integer,
                    // raises ArgumentOutOfRangeException carrying the offending value.
                    throw new System.ArgumentOutOfRangeException(nameof(messageType), messageType, null);
            }
            contestTextReporter.ReportText(textMessage, dapiToPlatformReportType);
        }
    }
}
