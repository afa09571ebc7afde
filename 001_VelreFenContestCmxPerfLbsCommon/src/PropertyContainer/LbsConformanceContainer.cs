using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// The settings of an LBS conformance test case: cells, network, sub-tests, LBS settings and
    /// limits, and the R&amp;D settings where the licence allows them.
    /// </summary>
    public class LbsConformanceContainer : IPropertyToplevelContainer
    {
        private RnDCommunicationProtocolsSettingsContainer rndDefaults;

        public CommonSettingsContainer Common { get; set; } = new CommonSettingsContainer();

        /// <summary>
        /// Null while R&amp;D is not offered for the test case; false while it is offered but off.
        /// </summary>
        public bool? RndMode { get; set; }

        /// <summary>
        /// The R&amp;D communication protocol settings; null while R&amp;D is not licensed.
        /// </summary>
        public RnDCommunicationProtocolsSettingsContainer RnDCommunicationProtocolsSettings { get; set; }

        public bool CheckLbsCapability { get; set; }

        /// <summary>
        /// The DUT runs without a SIM card.
        /// </summary>
        public bool IsSimless { get; set; }

        public LbsSettingsContainer LbsSettings { get; set; }

        public LbsLimitsContainer LbsbsLimitsSettings { get; set; }

        public NetworkSettingsContainer NetworkSettings { get; set; }

        public ICellSettingsCommon[] CellSettings { get; set; }

        public SubTestContainer[] SubTests { get; set; }

        /// <summary>
        /// Sets up the R&amp;D settings as the licence answer allows: without a licence R&amp;D stays
        /// off and no R&amp;D settings exist; with a licence the R&amp;D settings get their defaults,
        /// and the R&amp;D mode can be switched on only where the product has an R&amp;D GUI.
        /// </summary>
        /// <param name="testcase">The test case the settings belong to.</param>
        /// <param name="license">Whether the R&amp;D licence is present.</param>
        /// <param name="withGui">Whether the product offers the R&amp;D GUI.</param>
        public void InitializeRnDSubcontainers(ICmxPerformanceTestcase testcase, bool license, bool withGui)
        {
            if (!license)
            {
                RndMode = null;
                RnDCommunicationProtocolsSettings = null;
                rndDefaults = null;
                return;
            }

            RnDCommunicationProtocolsSettings = new RnDCommunicationProtocolsSettingsContainer();
            rndDefaults = new RnDCommunicationProtocolsSettingsContainer();
            RndMode = withGui ? false : (bool?)null;
        }

        /// <summary>
        /// Lists the R&amp;D settings that differ from their defaults.
        /// </summary>
        /// <returns>One line per changed setting, or a note that nothing was changed.</returns>
        public string CreateRndChangesTrace()
        {
            var changes = new List<string>();
            if (RnDCommunicationProtocolsSettings != null && rndDefaults != null)
            {
                if (RnDCommunicationProtocolsSettings.MaximumRecoveryAttempts != rndDefaults.MaximumRecoveryAttempts)
                {
                    changes.Add($"MaximumRecoveryAttempts: {rndDefaults.MaximumRecoveryAttempts} -> {RnDCommunicationProtocolsSettings.MaximumRecoveryAttempts}");
                }

                if (RnDCommunicationProtocolsSettings.SuplInitTransportMethod != rndDefaults.SuplInitTransportMethod)
                {
                    changes.Add($"SuplInitTransportMethod: {rndDefaults.SuplInitTransportMethod} -> {RnDCommunicationProtocolsSettings.SuplInitTransportMethod}");
                }
            }

            return changes.Count == 0
                ? "R&D changes: none"
                : "R&D changes:" + System.Environment.NewLine + string.Join(System.Environment.NewLine, changes);
        }
    }

    /// <summary>
    /// Settings that apply to the whole test case.
    /// </summary>
    public class CommonSettingsContainer
    {
        public bool UseEmergencyCall { get; set; }

        /// <summary>
        /// The emergency call is part of the test and is switched on again whenever the settings
        /// are reset.
        /// </summary>
        public bool IsEmergencyCallMandatory { get; set; }
    }

    /// <summary>
    /// R&amp;D settings of the communication protocols.
    /// </summary>
    public class RnDCommunicationProtocolsSettingsContainer
    {
        public int MaximumRecoveryAttempts { get; set; } = 2;

        public SuplInitTransportMethodsToUse SuplInitTransportMethod { get; set; } = SuplInitTransportMethodsToUse.Auto;
    }
}
