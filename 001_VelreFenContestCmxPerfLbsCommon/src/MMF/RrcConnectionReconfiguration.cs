/*
 * Builds a rule request for LTE RRCConnectionReconfiguration that configures the first DRB entry
 * for RLC acknowledged mode and adjusts MAC and physical layer dedicated settings. Unlike the
 * template-based builders, it starts from an empty factory message and sets only the fields it
 * needs. It serialises them with ToMmfRule(false) and appends an extra textual insert instruction
 * for the periodic CQI report. ApplyOn and MmrMode are fixed to all cells and the default mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class RrcConnectionReconfiguration : IMmfRuleRequest
    {
        public RrcConnectionReconfiguration()
        {
            var codecContext = mddb_lterrcasn1._RRCConnectionReconfiguration.factory();

            // drbs is element 0 of drb_ToAddModList, so only the first DRB entry of the message is
            // configured.
            var drbs = codecContext.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.drb_ToAddModList.value(0);
            // pdcp config
            drbs.pdcp_Config.discardTimer.Set(mddb_lterrcasn1._PDCP_Config._IC_f778_.infinity);
            // PDCP is switched from the UM to the AM branch before statusReportRequired is set, so
            // the value lands on the branch that is active.
            drbs.pdcp_Config.rlc_UM.Deactivate();
            drbs.pdcp_Config.rlc_AM.Activate();
            drbs.pdcp_Config.rlc_AM.statusReportRequired.Set(1);

            // rlc config
            drbs.rlc_Config.um_Bi_Directional.Deactivate();
            // With the UM bidirectional branch deactivated, both the uplink and downlink AM
            // sub-configurations are activated before their timers and poll values are set.
            drbs.rlc_Config.am.ul_AM_RLC.Activate();
            drbs.rlc_Config.am.ul_AM_RLC.t_PollRetransmit.Set(15);
            drbs.rlc_Config.am.ul_AM_RLC.pollPDU.Set(5);
            drbs.rlc_Config.am.ul_AM_RLC.pollByte.Set(4);
            drbs.rlc_Config.am.ul_AM_RLC.maxRetxThreshold.Set(3);
            drbs.rlc_Config.am.dl_AM_RLC.Activate();
            drbs.rlc_Config.am.dl_AM_RLC.t_Reordering.Set(16);
            drbs.rlc_Config.am.dl_AM_RLC.t_StatusProhibit.Set(12);

            // logical channel config
            drbs.logicalChannelConfig.ul_SpecificParameters.priority.Set(6);
            drbs.logicalChannelConfig.ul_SpecificParameters.prioritisedBitRate.Set(0);
            drbs.logicalChannelConfig.ul_SpecificParameters.bucketSizeDuration.Set(1);
            drbs.logicalChannelConfig.ul_SpecificParameters.logicalChannelGroup.Set(1);

            // mac Configuartion
            var macConfig = codecContext.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.mac_MainConfig.explicitValue;
            // The MAC settings are written into the explicitValue alternative of mac_MainConfig.
            macConfig.ul_SCH_Config.maxHARQ_Tx.Set(4);
            macConfig.ul_SCH_Config.periodicBSR_Timer.Set(3); // according to ttu 18 can be used as well!?
            macConfig.ul_SCH_Config.retxBSR_Timer.Set(0);
            macConfig.ul_SCH_Config.ttiBundling.Set(0); // could be changed to 1
            macConfig.timeAlignmentTimerDedicated.Set(1); // according to ttu can be used as well ?

            // rrc Config
            var physConfig = codecContext.criticalExtensions.c1.rrcConnectionReconfiguration_r8.radioResourceConfigDedicated.physicalConfigDedicated;
            // PDSCH, PUCCH, uplink power control and scheduling request configs are deactivated,
            // while the TPC, CQI and sounding entries below are activated or set to release.
            physConfig.pdsch_ConfigDedicated.Deactivate();
            physConfig.pucch_ConfigDedicated.Deactivate();
            physConfig.uplinkPowerControlDedicated.Deactivate();
            physConfig.schedulingRequestConfig.Deactivate();
            physConfig.tpc_PDCCH_ConfigPUCCH.Activate();
            // Each TPC RNTI is given as a 16-character bit string, one for PUCCH and one for
            // PUSCH, both with format 3 index 1.
            physConfig.tpc_PDCCH_ConfigPUCCH.setup.tpc_RNTI.Set("0000001111111111");
            physConfig.tpc_PDCCH_ConfigPUCCH.setup.tpc_Index.indexOfFormat3.Set(1);
            physConfig.tpc_PDCCH_ConfigPUSCH.Activate();
            physConfig.tpc_PDCCH_ConfigPUSCH.setup.tpc_RNTI.Set("0000000111111010");
            physConfig.tpc_PDCCH_ConfigPUSCH.setup.tpc_Index.indexOfFormat3.Set(1);
            physConfig.cqi_ReportConfig.Activate();
            physConfig.cqi_ReportConfig.cqi_ReportModeAperiodic.Set(3);
            physConfig.cqi_ReportConfig.nomPDSCH_RS_EPRE_Offset.Set(0);
            // Periodic CQI reporting and dedicated sounding are both put into their release
            // alternative.
            physConfig.cqi_ReportConfig.cqi_ReportPeriodic.setActive_release();
            physConfig.soundingRS_UL_ConfigDedicated.setActive_release();

            MmfRule = codecContext.ToMmfRule(false);

            // The extra insert instruction targets the same cqi_ReportPeriodic path set to release
            // above and is appended after the generated text, so it follows the serialised message
            // in MmfRule.
            MmfRule += @"insert node release into #criticalExtensions/c1/rrcConnectionReconfiguration_r8/radioResourceConfigDedicated/physicalConfigDedicated/cqi_ReportConfig/cqi_ReportPeriodic,";
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.Default;
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.AllCells;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
