// Stand-in for the test platform's release-definition check: which test cases a release of a package contains.
// It reads the package's release definition file:
//   <ReleaseDefinition>
//     <Release Version="16.30">
//       <Testcase Id="EBF5FB4A-3341-4276-9EF5-6AD8278E2D0B" />
//     </Release>
//   </ReleaseDefinition>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelreFen.Contest.EnvironmentVerificationLib
{
    /// <summary>What a test case missing from the release definition means.</summary>
    public enum MissingInReleaseDefinitionHandling
    {
        Ignore,
        Warning,
        Error
    }

    /// <summary>What a missing release definition file means.</summary>
    public enum MissingReleaseDefinitionFileHandling
    {
        Ignore,
        Warning,
        Error
    }

    public class ReleaseDefinitionChecker
    {
        private readonly Dictionary<Version, HashSet<Guid>> releases = new Dictionary<Version, HashSet<Guid>>();
        private readonly MissingInReleaseDefinitionHandling missingInReleaseHandling;

        public ReleaseDefinitionChecker(string filePath, MissingInReleaseDefinitionHandling missingInReleaseHandling,
            MissingReleaseDefinitionFileHandling missingFileHandling)
        {
            this.missingInReleaseHandling = missingInReleaseHandling;
            if (!File.Exists(filePath))
            {
                Report(missingFileHandling == MissingReleaseDefinitionFileHandling.Error, missingFileHandling != MissingReleaseDefinitionFileHandling.Ignore,
                    $"Release definition file '{filePath}' not found; no test case is in a release.");
                return;
            }

            foreach (var release in XDocument.Load(filePath).Root.Elements("Release"))
            {
                var version = Version.Parse((string)release.Attribute("Version"));
                releases[new Version(version.Major, version.Minor)] = new HashSet<Guid>(
                    release.Elements("Testcase").Select(x => Guid.Parse((string)x.Attribute("Id"))));
            }
        }

        /// <summary>
        /// Whether the test case is in the release of the given version (major.minor): null when the file has no such
        /// release, false when the release does not list the test case.
        /// </summary>
        public bool? InRelease(Version version, Guid testcaseId)
        {
            if (!releases.TryGetValue(new Version(version.Major, version.Minor), out var testcases))
            {
                return null;
            }

            if (testcases.Contains(testcaseId))
            {
                return true;
            }

            Report(missingInReleaseHandling == MissingInReleaseDefinitionHandling.Error, missingInReleaseHandling != MissingInReleaseDefinitionHandling.Ignore,
                $"Test case {testcaseId} is not in the release definition of version {version.Major}.{version.Minor}.");
            return false;
        }

        private static void Report(bool isError, bool report, string message)
        {
            if (isError)
            {
                Trace.TraceError(message);
            }
            else if (report)
            {
                Trace.TraceWarning(message);
            }
        }
    }
}
