namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails
{
    using System;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;

    /// <inheritdoc />
    [Serializable]
    public class SpecificationTuple : ISpecificationTuple
    {
        /// <inheritdoc />
        public string Issuer { get; set; } = string.Empty;

        /// <inheritdoc />
        public string Title { get; set; } = string.Empty;

        /// <inheritdoc />
        public string Version { get; set; } = string.Empty;
    }
}
