/*
 * Four rule requests, each of which builds one signaling message from a factory object in its
 * constructor and changes a few fields on it. Each then turns the result into the MmfRule string
 * with ToMmfRule and sets when the rule is applied. Three start from an RRC connection
 * reconfiguration and one from an EPS NAS attach accept. All four use OnRrcConnected. The mode and
 * trigger are plain settable properties, so a caller can change them after construction.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;
using mddb_lterrcasn1;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class EstablishE911DefaultBearer : IMmfRuleRequest
    {
        public EstablishE911DefaultBearer()
        {
            // Only three fields of the factory object are touched, so the rule is the factory
            // defaults plus these values: value(0) is the first add/modify list entry, and it gets
            // DRB identity 4 and logical channel 6.
            _RRCConnectionReconfiguration connectionReconfiguration = _RRCConnectionReconfiguration.factory();
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).drb_Identity.
                Set(4);
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).logicalChannelIdentity.
                Set(6);
            // The uplink logical channel group of that same first entry is deactivated instead of
            // being given a value.
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).logicalChannelConfig.ul_SpecificParameters.logicalChannelGroup.Deactivate();

            MmfRule = connectionReconfiguration.ToMmfRule();
            // Immediate here versus Scheduled in the dedicated bearer rule is the only setting
            // besides the two numbers that separates the two bearer rules.
            MmrMode = CreateRuleRequest.Types.MmrMode.Immediate;
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.OnRrcConnected;
        }
        public CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }

    public class EstablishE911DedicatedBearer : IMmfRuleRequest
    {
        public EstablishE911DedicatedBearer()
        {
            _RRCConnectionReconfiguration connectionReconfiguration = _RRCConnectionReconfiguration.factory();
            // Identity 5 and channel 7 keep this bearer apart from the default bearer rule's
            // identity 4 and channel 6, both in list entry 0.
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).drb_Identity.
                Set(5);
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).logicalChannelIdentity.
                Set(7);
            connectionReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.
                drb_ToAddModList.value(0).logicalChannelConfig.ul_SpecificParameters.logicalChannelGroup.Deactivate();

            MmfRule = connectionReconfiguration.ToMmfRule();
            MmrMode = CreateRuleRequest.Types.MmrMode.Scheduled;
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.OnRrcConnected;
        }
        public CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }

    public class LteRrcReconfigRelBearer : IMmfRuleRequest
    {
        public LteRrcReconfigRelBearer()
        {
            _RRCConnectionReconfiguration rrcConnReconfiguration = _RRCConnectionReconfiguration.factory();
            // No DRB list entry is set here, unlike the two bearer rules; the only change to the
            // factory object is deactivating the non-critical extension.
            rrcConnReconfiguration.criticalExtensions.c1.rrcConnectionReconfiguration_r8.nonCriticalExtension.Deactivate();

            MmfRule = rrcConnReconfiguration.ToMmfRule();
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.OnRrcConnected;
            MmrMode = CreateRuleRequest.Types.MmrMode.Immediate;
        }
        public CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }

    }

    public class AttachAcceptDectivateRestrictDcnr : IMmfRuleRequest
    {
        public AttachAcceptDectivateRestrictDcnr()
        {
            mddb_eps_nas_all._EpsL3Message attachAcceptMsg = mddb_eps_nas_all._EpsL3Message.factory();
            // The path goes through the EPS mobility management choice to the attach accept's R13
            // network feature support IEs, where RestrictDCNR is set to 0.
            attachAcceptMsg.Choice.PdEpsMobilityManagement.Header.Default.Choice.EmmMsgAttachAccept
                .EpsNetworkFeatureSupportTLV.EpsNetworkFeatureSupportLV.R13IEs.RestrictDCNR.Set(0);

            // Only the attach accept part is turned into the rule string, not the whole L3 message
            // that was built.
            MmfRule = attachAcceptMsg.Choice.PdEpsMobilityManagement.Header.Default.Choice.EmmMsgAttachAccept.ToMmfRule();
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.OnRrcConnected;
            MmrMode = CreateRuleRequest.Types.MmrMode.Scheduled;
        }
        public CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
