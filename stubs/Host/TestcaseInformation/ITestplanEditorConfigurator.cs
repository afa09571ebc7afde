// Stand-in for the test platform's test plan editor: what a test case sets up for its test plan.
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

namespace VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation
{
    public interface ITestplanEditorConfigurator
    {
        ICellScenarioConfigurator SetupCellScenario(uint numberOfCells = 1);

        IEnumLoopConfigurator<T> EnumLoop<T>() where T : struct;

        void AddAggregationLevelFilterSCellsInSameDuplexMode();
    }
}
