// Stand-in for the test platform's test plan content: the values the current test plan run uses.
namespace VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanFileContentBusiness
{
    public interface ITestplanConfiguration
    {
        IEnumLoopConfiguration<T> EnumLoop<T>() where T : struct;
    }

    /// <summary>An enumeration loop of the test plan and the value active in this run.</summary>
    public interface IEnumLoopConfiguration<T> where T : struct
    {
        T Active { get; }
    }
}
