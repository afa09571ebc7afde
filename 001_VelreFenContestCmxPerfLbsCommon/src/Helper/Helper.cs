namespace VelreFen.Contest.CmxPerf.Lbs.Common.Helper
{
}
