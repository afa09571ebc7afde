// Stand-in for the test platform's reporting: records the verdict, restrictions, report artifacts and text lines of a
// run and prints them to the console.
using System;
using System.Collections.Generic;
using System.IO;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Platform
{
    public class ReporterService : IReporterService
    {
        private readonly List<ReportArtifact> artifacts = new List<ReportArtifact>();

        public VerdictReporter Verdicts { get; } = new VerdictReporter();

        public TextReporter Text { get; } = new TextReporter();

        public IReadOnlyList<ReportArtifact> Artifacts => artifacts;

        public T GetReporter<T>() where T : class
        {
            return Verdicts as T ?? Text as T ?? throw new NotSupportedException($"The platform has no reporter {typeof(T).Name}.");
        }

        public Stream RegisterReportArtifact(ArtifactTypes artifactType, string name, IEnumerable<KeyValuePair<string, string>> properties = null)
        {
            return new ArtifactStream(this, artifactType, name);
        }

        private sealed class ArtifactStream : MemoryStream
        {
            private readonly ReporterService owner;
            private readonly ArtifactTypes type;
            private readonly string name;
            private bool stored;

            public ArtifactStream(ReporterService owner, ArtifactTypes type, string name)
            {
                this.owner = owner;
                this.type = type;
                this.name = name;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !stored)
                {
                    stored = true;
                    var artifact = new ReportArtifact(type, name, ToArray());
                    owner.artifacts.Add(artifact);
                    Console.WriteLine($"[artifact] {artifact}");
                }

                base.Dispose(disposing);
            }
        }
    }

    /// <summary>A file the run handed to the report.</summary>
    public class ReportArtifact
    {
        public ReportArtifact(ArtifactTypes type, string name, byte[] content)
        {
            Type = type;
            Name = name;
            Content = content;
        }

        public ArtifactTypes Type { get; }

        public string Name { get; }

        public byte[] Content { get; }

        public override string ToString() => $"{Type} {Name} ({Content.Length} bytes)";
    }

    public class VerdictReporter : IVerdictReporter
    {
        private readonly List<Restriction> restrictions = new List<Restriction>();

        /// <summary>The current verdict; null until one is set.</summary>
        public Verdict Verdict { get; private set; }

        public string Observation { get; private set; }

        public IReadOnlyList<Restriction> Restrictions => restrictions;

        public void SetCurrentVerdict(Verdict verdict, string observation)
        {
            Verdict = verdict;
            Observation = observation;
            Console.WriteLine($"[verdict] {verdict}" + (string.IsNullOrEmpty(observation) ? string.Empty : $": {observation}"));
        }

        public void AddRestriction(RestrictionType restrictionType, string reason)
        {
            var restriction = new Restriction(restrictionType, reason);
            restrictions.Add(restriction);
            Console.WriteLine($"[restriction] {restriction}");
        }
    }

    public class Restriction
    {
        public Restriction(RestrictionType type, string reason)
        {
            Type = type;
            Reason = reason;
        }

        public RestrictionType Type { get; }

        public string Reason { get; }

        public override string ToString() => $"{Type}: {Reason}";
    }

    /// <summary>Keeps the text and trace lines of a run; text lines are printed, traces only when EchoTraces is set.</summary>
    public class TextReporter : ITextReporter
    {
        private readonly List<string> lines = new List<string>();
        private readonly List<string> traces = new List<string>();

        public IReadOnlyList<string> Lines => lines;

        public IReadOnlyList<string> Traces => traces;

        public bool EchoTraces { get; set; }

        public void ReportText(string text, ReportingTextMessageType messageType)
        {
            string line = $"[{Short(messageType)}] {text}";
            lines.Add(line);
            Console.WriteLine(line);
        }

        public void ReportTrace(string text, ReportingTextMessageType messageType, TraceOrigin origin, string moduleName)
        {
            string line = $"[trace {Short(messageType)}] {moduleName}: {text}";
            traces.Add(line);
            if (EchoTraces)
            {
                Console.WriteLine(line);
            }
        }

        private static string Short(ReportingTextMessageType type) => type.ToString().Replace("Message", string.Empty).ToLowerInvariant();
    }
}
