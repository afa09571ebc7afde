using System;
using System.Collections.Generic;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// A sub-test of a test case.
    /// </summary>
    public interface ISubTestSettings
    {
        int SubTestId { get; }
    }

    /// <summary>
    /// A sub-test made of time steps.
    /// </summary>
    public class SubTestContainer : ISubTestSettings
    {
        public int SubTestId { get; set; }
        public IList<TimeStepSettings> TimeSteps { get; set; }
    }

    /// <summary>
    /// One time step of a sub-test: how long it lasts and the cells in it.
    /// </summary>
    public class TimeStepSettings
    {
        public TimeSpan Timeout { get; set; }
        public TimeStepCellSettings[] Cells { get; set; }
        public bool DownlinkLeveler { get; set; }
        public bool WaitForCompletionOfLbsProcedure { get; set; }
    }
}
