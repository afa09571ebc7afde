// Stand-in for the test platform's service interfaces a test case reaches through IContestPlatformServiceProvider.
using System;
using System.Collections.Generic;
using System.IO;
using VelreFen.Contest.CommonTypes;
using VelreFen.Mrt.DeviceApi.ServiceProvider;

namespace VelreFen.Contest.CmxPerf.Interfaces.ContestServices
{
    public interface IContestPlatformServiceProvider
    {
        T GetService<T>() where T : class;
    }

    public interface IReporterService
    {
        T GetReporter<T>() where T : class;

        /// <summary>Opens a stream the caller writes a report artifact (log archive, ...) into.</summary>
        Stream RegisterReportArtifact(ArtifactTypes artifactType, string name, IEnumerable<KeyValuePair<string, string>> properties = null);
    }

    public enum ArtifactTypes
    {
        Log,
        Logcat
    }

    public interface IVerdictReporter
    {
        void SetCurrentVerdict(Verdict verdict, string observation);

        void AddRestriction(RestrictionType restrictionType, string reason);
    }

    public interface ITextReporter
    {
        void ReportText(string text, ReportingTextMessageType messageType);

        void ReportTrace(string text, ReportingTextMessageType messageType, TraceOrigin origin, string moduleName);
    }

    public enum ReportingTextMessageType
    {
        InfoMessage,
        WarningMessage,
        ErrorMessage,
        DebugMessage
    }

    public enum TraceOrigin
    {
        TraceLogger
    }

    /// <summary>The licence (option key) check of the platform.</summary>
    public interface IOptionKeyCheckService
    {
        bool VerifyOptionKey(int optionIndex);
    }

    /// <summary>Access to the instrument's device API.</summary>
    public interface ILogicalSignalingAccess
    {
        IDapiServiceProvider ServiceProvider { get; }

        string IpAddress { get; }
    }

    public interface IAtCommandRequest
    {
        string Command { get; }

        bool ExpectResponse { get; }

        string CommandDescription { get; }

        TimeSpan Timeout { get; }
    }

    /// <summary>Remote control of the DUT: power and AT commands.</summary>
    public interface IDutAutomationService
    {
        void PowerDut(bool on);

        string SendAtCommand(IAtCommandRequest request);
    }
}
