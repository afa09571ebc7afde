// Stand-in for the test platform's predefined GNSS scenario kinds; the value is the scenario slot a test case inserts it at and selects as active.
namespace VelreFen.Contest.Technologies.Lbs
{
    public enum GnssScenarioType
    {
        EutraPerformanceTestScenario2ForSubclause7Subtest1 = 1,
    }
}
