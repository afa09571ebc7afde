/*
 * The four outcome values a check can end with.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public enum LbsVerdict
    {
        Passed,
        Failed,
        Inconclusive,
        Aborted
    }
}
