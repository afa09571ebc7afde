namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// Network settings of a test case: the architecture deployment and EPS fallback.
    /// </summary>
    public class NetworkSettingsContainer
    {
        public NetworkArchitectureDeployment DeploymentOption { get; set; }

        /// <summary>
        /// With EPS fallback an SA deployment falls back to LTE for the emergency call.
        /// </summary>
        public bool EpsFallBack { get; set; }
    }
}
