using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
[GeneratedCode("GitVersionInformation.cs", "4.0.0.0")]
internal static class GitVersionInformation
{
    public static string Major = "16";
    public static string Minor = "30";
    public static string Patch = "1";
    public static string PreReleaseTag = "";
    public static string PreReleaseTagWithDash = "";
    public static string PreReleaseLabel = "";
    public static string PreReleaseNumber = "";
    public static string WeightedPreReleaseNumber = "";
    public static string BuildMetaData = "";
    public static string BuildMetaDataPadded = "";
    public static string FullBuildMetaData = "Branch.release-16.30.0.Sha.f7ea974139fbcfc8f9a859354a2b2615264e2092";
    public static string MajorMinorPatch = "16.30.1";
    public static string SemVer = "16.30.1";
    public static string LegacySemVer = "16.30.1";
    public static string LegacySemVerPadded = "16.30.1";
    public static string AssemblySemVer = "16.30.1.0";
    public static string AssemblySemFileVer = "16.30.1.0";
    public static string FullSemVer = "16.30.1";
    public static string InformationalVersion = "16.30.1";
    public static string BranchName = "release/16.30.0";
    public static string Sha = "f7ea974139fbcfc8f9a859354a2b2615264e2092";
    public static string ShortSha = "f7ea974";
    public static string NuGetVersionV2 = "16.30.1";
    public static string NuGetVersion = "16.30.1";
    public static string NuGetPreReleaseTagV2 = "";
    public static string NuGetPreReleaseTag = "";
    public static string VersionSourceSha = "f7ea974139fbcfc8f9a859354a2b2615264e2092";
    public static string CommitsSinceVersionSource = "0";
    public static string CommitsSinceVersionSourcePadded = "00000";
    public static string CommitDate = "2020-10-14T12:58:37+05:30";
}
