/*
 * Decides whether a test case, given by GUID, is in the current release by asking one shared
 * checker built from an XML file beside the assembly, keyed by assembly major and minor version.
 */
using System;
using System.IO;
using System.Reflection;
using VelreFen.Contest.EnvironmentVerificationLib;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario
{
	internal static class ReleaseDefinition
	{
		static ReleaseDefinition()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			string asmPath = Path.GetDirectoryName(asm.Location) ?? Environment.CurrentDirectory;
			string filePath = Path.Combine(asmPath, ReleaseDefinitionFileName);

			System.Version asmVer = asm.GetName().Version;
			TestcaseVersion = new System.Version(asmVer.Major, asmVer.Minor);
			CheckerSingleton = new ReleaseDefinitionChecker(filePath, MissingInReleaseDefinitionHandling.Error,
				MissingReleaseDefinitionFileHandling.Warning);
		}

		public static System.Version TestcaseVersion { get; }

		public static ReleaseDefinitionChecker CheckerSingleton { get; }

		public static bool IsInRelease(Guid guid)
		{
			bool? result = CheckerSingleton.InRelease(TestcaseVersion, guid);
			// A null answer from the checker counts as not in the release.
			return result == true;
		}

		private const String ReleaseDefinitionFileName = "ReleaseDefinition.xml";

	}
}
