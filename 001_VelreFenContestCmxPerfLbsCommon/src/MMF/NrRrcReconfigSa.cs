/*
 * Creates a default RRCReconfiguration from its factory and makes several changes to the first
 * data bearer: it sets the SDAP UL header and the security keyToUse, and it sets the uplink
 * logical channel parameters of the first RLC bearer in the master cell group. It then serializes
 * the object with ToMmfRule(false), targeting Dlr in Loop mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrRrcReconfigSa : IMmfRuleRequest
    {
        public NrRrcReconfigSa()
        {
            var rrcReconfiguration = mddb_nrrrcasn1._RRCReconfiguration.factory();
            // When the factory returns null, nothing is assigned: MmfRule stays null and the two
            // modes keep their default values.
            if (rrcReconfiguration != null)
            {
                var radioBearerConfig = rrcReconfiguration.criticalExtensions.rrcReconfiguration.radioBearerConfig;
                // Only value(0) of drb_ToAddModList is edited, so any later entries keep their
                // factory values.
                radioBearerConfig.drb_ToAddModList.value(0).cnAssociation.sdap_Config.sdap_HeaderUL.Set(0);
                radioBearerConfig.securityConfig.keyToUse.Set(0);

                // These parameters belong to the first RLC bearer entry only. Each Set below takes
                // a raw field value as written.
                var ul_SpecificParameters = rrcReconfiguration.criticalExtensions.rrcReconfiguration.nonCriticalExtension.masterCellGroup.CONTAINING_CellGroupConfig.rlc_BearerToAddModList.value(0).mac_LogicalChannelConfig.ul_SpecificParameters;
                ul_SpecificParameters.priority.Set(3);
                ul_SpecificParameters.prioritisedBitRate.Set(15);
                ul_SpecificParameters.bucketSizeDuration.Set(3);
                ul_SpecificParameters.logicalChannelGroup.Set(0);
                ul_SpecificParameters.schedulingRequestID.Set(0);
                ul_SpecificParameters.logicalChannelSR_Mask.Set(0);
                ul_SpecificParameters.logicalChannelSR_DelayTimerApplied.Set(0);

                this.MmfRule = rrcReconfiguration.ToMmfRule(false);
                this.ApplyOn = MmrApplyOn.Dlr;
                this.MmrMode = MmrMode.Loop;
            }
        }
        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
