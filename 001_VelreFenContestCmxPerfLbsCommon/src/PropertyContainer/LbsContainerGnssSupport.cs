using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// Completes the LBS settings of a GNSS test case.
    /// </summary>
    public static class LbsContainerGnssSupport
    {
        /// <summary>
        /// Sets the parts of the LBS settings a GNSS test case does not set itself: the GNSS test
        /// is on, OTDOA is off, and SUPL is on exactly when the positioning runs over SUPL. Call it
        /// after the transport and the GNSS settings are set.
        /// </summary>
        /// <param name="settings">The LBS settings of the test case.</param>
        public static void InitializeDefaultContianer(this ILbsSettings settings)
        {
            var container = (LbsSettingsContainer)settings;
            container.GnssSettings.TestEnable = true;
            container.OtdoaSettings.TestEnable = false;
            container.SuplSettings.SuplEnabled = container.SignalingTransport == SignalingTransportMethod.Supl;
        }
    }
}
