namespace VelreFen.Contest.CmxPerf.Lbs.Common.Helper
{
    /// <summary>
    /// The namespace holds no helpers of its own; the type only makes the namespace known to the
    /// test-case assembly, which imports it.
    /// </summary>
    internal static class HelperNamespace
    {
    }
}
