namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails
{
    using System;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;

    /// <inheritdoc />
    [Serializable]
    internal class RuntimeInfo : IRuntimeInfo
    {
        /// <inheritdoc />
        public TimeSpan AverageRuntime { get; set; } = TimeSpan.Zero;

        /// <inheritdoc />
        public TimeSpan RuntimeUncertaintyRange { get; set; } = TimeSpan.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeInfo" /> class.
        /// </summary>
        public RuntimeInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeInfo" /> class.
        /// </summary>
        /// <param name="averageRuntime">The average runtime.</param>
        /// <param name="runtimeUncertaintyRange">The runtime uncertainty range.</param>
        public RuntimeInfo(TimeSpan averageRuntime, TimeSpan runtimeUncertaintyRange)
        {
            // The parameterless constructor leaves AverageRuntime at zero and
            // RuntimeUncertaintyRange at TimeSpan.MaxValue. This constructor replaces both with
            // the given values, for example 40 minutes with 5 minutes of uncertainty.
            this.AverageRuntime = averageRuntime;
            this.RuntimeUncertaintyRange = runtimeUncertaintyRange;
        }
    }
}
