// Stand-in for the test platform's catalogue of property GUIs a test case can ask for.
using System;

namespace VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.PropertyGui
{
    public static class KnownPropertyGuiGuid
    {
        public static Guid LbsConformanceGuiGuid { get; } = new Guid("0C7D3E9A-4B21-4F6D-8A5E-93B1D2C4E8F7");
    }
}
