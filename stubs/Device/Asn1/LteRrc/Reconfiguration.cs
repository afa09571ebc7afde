// Stand-in for the instrument's LTE RRC ASN.1 codec (mddb_lterrcasn1): RRC connection reconfiguration and security mode command, the members the code uses.
namespace mddb_lterrcasn1
{
    /// <summary>
    /// Maps two LTE RRC messages, the connection reconfiguration and the security mode command,
    /// onto a tree of typed nodes. The two message roots derive from CodecObject&lt;T&gt;, so they
    /// get the factory methods, while the nested types only navigate. Every property fetches its
    /// child by passing its own member name to Get&lt;T&gt;, so renaming a property changes which
    /// child it reads. Every setActive_ method calls Activate on the choice member of the same
    /// name. The enums hold only a few values each.
    /// </summary>
    public class _RRCConnectionReconfiguration : CodecObject<_RRCConnectionReconfiguration>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _RRCConnectionReconfiguration_r8_IEs rrcConnectionReconfiguration_r8 => Get<_RRCConnectionReconfiguration_r8_IEs>(nameof(rrcConnectionReconfiguration_r8));
        }
    }

    public class _RRCConnectionReconfiguration_r8_IEs : CodecObject
    {
        public _MeasConfig measConfig => Get<_MeasConfig>(nameof(measConfig));

        public _RadioResourceConfigDedicated radioResourceConfigDedicated => Get<_RadioResourceConfigDedicated>(nameof(radioResourceConfigDedicated));

        public CodecObject nonCriticalExtension => Get<CodecObject>(nameof(nonCriticalExtension));
    }

    public class _RadioResourceConfigDedicated : CodecObject
    {
        public CodecList<_DRB_ToAddMod> drb_ToAddModList => Get<CodecList<_DRB_ToAddMod>>(nameof(drb_ToAddModList));

        public _IC_mac_MainConfig mac_MainConfig => Get<_IC_mac_MainConfig>(nameof(mac_MainConfig));

        public _PhysicalConfigDedicated physicalConfigDedicated => Get<_PhysicalConfigDedicated>(nameof(physicalConfigDedicated));

        public class _IC_mac_MainConfig : CodecChoice
        {
            public _MAC_MainConfig explicitValue => Get<_MAC_MainConfig>(nameof(explicitValue));
        }
    }

    public class _DRB_ToAddMod : CodecObject
    {
        public CodecInteger drb_Identity => Get<CodecInteger>(nameof(drb_Identity));

        public _PDCP_Config pdcp_Config => Get<_PDCP_Config>(nameof(pdcp_Config));

        public _RLC_Config rlc_Config => Get<_RLC_Config>(nameof(rlc_Config));

        public CodecInteger logicalChannelIdentity => Get<CodecInteger>(nameof(logicalChannelIdentity));

        public _LogicalChannelConfig logicalChannelConfig => Get<_LogicalChannelConfig>(nameof(logicalChannelConfig));
    }

    public class _PDCP_Config : CodecObject
    {
        public CodecInteger discardTimer => Get<CodecInteger>(nameof(discardTimer));

        public _IC_rlc_AM rlc_AM => Get<_IC_rlc_AM>(nameof(rlc_AM));

        public CodecObject rlc_UM => Get<CodecObject>(nameof(rlc_UM));

        /// <summary>discardTimer.</summary>
        public enum _IC_f778_
        {
            infinity = 7,
        }

        public class _IC_rlc_AM : CodecObject
        {
            public CodecInteger statusReportRequired => Get<CodecInteger>(nameof(statusReportRequired));
        }
    }

    public class _RLC_Config : CodecChoice
    {
        public _IC_am am => Get<_IC_am>(nameof(am));

        public CodecObject um_Bi_Directional => Get<CodecObject>(nameof(um_Bi_Directional));

        public class _IC_am : CodecObject
        {
            public _UL_AM_RLC ul_AM_RLC => Get<_UL_AM_RLC>(nameof(ul_AM_RLC));

            public _DL_AM_RLC dl_AM_RLC => Get<_DL_AM_RLC>(nameof(dl_AM_RLC));
        }
    }

    public class _UL_AM_RLC : CodecObject
    {
        public CodecInteger t_PollRetransmit => Get<CodecInteger>(nameof(t_PollRetransmit));

        public CodecInteger pollPDU => Get<CodecInteger>(nameof(pollPDU));

        public CodecInteger pollByte => Get<CodecInteger>(nameof(pollByte));

        public CodecInteger maxRetxThreshold => Get<CodecInteger>(nameof(maxRetxThreshold));
    }

    public class _DL_AM_RLC : CodecObject
    {
        public CodecInteger t_Reordering => Get<CodecInteger>(nameof(t_Reordering));

        public CodecInteger t_StatusProhibit => Get<CodecInteger>(nameof(t_StatusProhibit));
    }

    public class _LogicalChannelConfig : CodecObject
    {
        public _IC_ul_SpecificParameters ul_SpecificParameters => Get<_IC_ul_SpecificParameters>(nameof(ul_SpecificParameters));

        public class _IC_ul_SpecificParameters : CodecObject
        {
            public CodecInteger priority => Get<CodecInteger>(nameof(priority));

            public CodecInteger prioritisedBitRate => Get<CodecInteger>(nameof(prioritisedBitRate));

            public CodecInteger bucketSizeDuration => Get<CodecInteger>(nameof(bucketSizeDuration));

            public CodecInteger logicalChannelGroup => Get<CodecInteger>(nameof(logicalChannelGroup));
        }
    }

    public class _MAC_MainConfig : CodecObject
    {
        public _IC_ul_SCH_Config ul_SCH_Config => Get<_IC_ul_SCH_Config>(nameof(ul_SCH_Config));

        public CodecInteger timeAlignmentTimerDedicated => Get<CodecInteger>(nameof(timeAlignmentTimerDedicated));

        public class _IC_ul_SCH_Config : CodecObject
        {
            public CodecInteger maxHARQ_Tx => Get<CodecInteger>(nameof(maxHARQ_Tx));

            public CodecInteger periodicBSR_Timer => Get<CodecInteger>(nameof(periodicBSR_Timer));

            public CodecInteger retxBSR_Timer => Get<CodecInteger>(nameof(retxBSR_Timer));

            public CodecInteger ttiBundling => Get<CodecInteger>(nameof(ttiBundling));
        }
    }

    public class _PhysicalConfigDedicated : CodecObject
    {
        public CodecObject pdsch_ConfigDedicated => Get<CodecObject>(nameof(pdsch_ConfigDedicated));

        public _PUCCH_ConfigDedicated pucch_ConfigDedicated => Get<_PUCCH_ConfigDedicated>(nameof(pucch_ConfigDedicated));

        public CodecObject uplinkPowerControlDedicated => Get<CodecObject>(nameof(uplinkPowerControlDedicated));

        public _TPC_PDCCH_Config tpc_PDCCH_ConfigPUCCH => Get<_TPC_PDCCH_Config>(nameof(tpc_PDCCH_ConfigPUCCH));

        public _TPC_PDCCH_Config tpc_PDCCH_ConfigPUSCH => Get<_TPC_PDCCH_Config>(nameof(tpc_PDCCH_ConfigPUSCH));

        public _CQI_ReportConfig cqi_ReportConfig => Get<_CQI_ReportConfig>(nameof(cqi_ReportConfig));

        public _SoundingRS_UL_ConfigDedicated soundingRS_UL_ConfigDedicated => Get<_SoundingRS_UL_ConfigDedicated>(nameof(soundingRS_UL_ConfigDedicated));

        public _SchedulingRequestConfig schedulingRequestConfig => Get<_SchedulingRequestConfig>(nameof(schedulingRequestConfig));
    }

    public class _PUCCH_ConfigDedicated : CodecObject
    {
        public CodecInteger tdd_AckNackFeedbackMode => Get<CodecInteger>(nameof(tdd_AckNackFeedbackMode));
    }

    public class _SchedulingRequestConfig : CodecChoice
    {
        public _IC_setup setup => Get<_IC_setup>(nameof(setup));

        public class _IC_setup : CodecObject
        {
            public CodecInteger sr_PUCCH_ResourceIndex => Get<CodecInteger>(nameof(sr_PUCCH_ResourceIndex));
        }
    }

    public class _TPC_PDCCH_Config : CodecChoice
    {
        public _IC_setup setup => Get<_IC_setup>(nameof(setup));

        public class _IC_setup : CodecObject
        {
            public CodecBitString tpc_RNTI => Get<CodecBitString>(nameof(tpc_RNTI));

            public _TPC_Index tpc_Index => Get<_TPC_Index>(nameof(tpc_Index));
        }
    }

    public class _TPC_Index : CodecChoice
    {
        public CodecInteger indexOfFormat3 => Get<CodecInteger>(nameof(indexOfFormat3));
    }

    public class _CQI_ReportConfig : CodecObject
    {
        public CodecInteger cqi_ReportModeAperiodic => Get<CodecInteger>(nameof(cqi_ReportModeAperiodic));

        public CodecInteger nomPDSCH_RS_EPRE_Offset => Get<CodecInteger>(nameof(nomPDSCH_RS_EPRE_Offset));

        public _CQI_ReportPeriodic cqi_ReportPeriodic => Get<_CQI_ReportPeriodic>(nameof(cqi_ReportPeriodic));
    }

    public class _CQI_ReportPeriodic : CodecChoice
    {
        public CodecObject release => Get<CodecObject>(nameof(release));

        public void setActive_release() => release.Activate();
    }

    public class _SoundingRS_UL_ConfigDedicated : CodecChoice
    {
        public CodecObject release => Get<CodecObject>(nameof(release));

        public void setActive_release() => release.Activate();
    }

    public class _MeasConfig : CodecObject
    {
        public CodecList<_MeasObjectToAddMod> measObjectToAddModList => Get<CodecList<_MeasObjectToAddMod>>(nameof(measObjectToAddModList));

        public CodecList<_ReportConfigToAddMod> reportConfigToAddModList => Get<CodecList<_ReportConfigToAddMod>>(nameof(reportConfigToAddModList));

        public CodecList<_MeasIdToAddMod> measIdToAddModList => Get<CodecList<_MeasIdToAddMod>>(nameof(measIdToAddModList));

        public _MeasGapConfig measGapConfig => Get<_MeasGapConfig>(nameof(measGapConfig));
    }

    public class _MeasObjectToAddMod : CodecObject
    {
        public _IC_measObject measObject => Get<_IC_measObject>(nameof(measObject));

        public class _IC_measObject : CodecChoice
        {
            public _MeasObjectNR_r15 measObjectNR_r15 => Get<_MeasObjectNR_r15>(nameof(measObjectNR_r15));

            public void setActive_measObjectNR_r15() => measObjectNR_r15.Activate();
        }
    }

    public class _MeasObjectNR_r15 : CodecObject
    {
        public CodecInteger carrierFreq_r15 => Get<CodecInteger>(nameof(carrierFreq_r15));

        public _RS_ConfigSSB_NR_r15 rs_ConfigSSB_r15 => Get<_RS_ConfigSSB_NR_r15>(nameof(rs_ConfigSSB_r15));

        public CodecInteger quantityConfigSet_r15 => Get<CodecInteger>(nameof(quantityConfigSet_r15));

        public _IC_Extension_Addition_Group Extension_Addition_Group => Get<_IC_Extension_Addition_Group>(nameof(Extension_Addition_Group));

        public class _IC_Extension_Addition_Group : CodecObject
        {
            public _IC_bandNR_r15 bandNR_r15 => Get<_IC_bandNR_r15>(nameof(bandNR_r15));
        }

        public class _IC_bandNR_r15 : CodecChoice
        {
            public CodecInteger setup => Get<CodecInteger>(nameof(setup));
        }
    }

    public class _RS_ConfigSSB_NR_r15 : CodecObject
    {
        public _MTC_SSB_NR_r15 measTimingConfig_r15 => Get<_MTC_SSB_NR_r15>(nameof(measTimingConfig_r15));

        public CodecInteger subcarrierSpacingSSB_r15 => Get<CodecInteger>(nameof(subcarrierSpacingSSB_r15));

        /// <summary>subcarrierSpacingSSB-r15.</summary>
        public enum _IC_f1623_
        {
            kHz15 = 0,
            kHz30 = 1,
            kHz120 = 2,
        }
    }

    public class _MTC_SSB_NR_r15 : CodecObject
    {
        public _IC_periodicityAndOffset_r15 periodicityAndOffset_r15 => Get<_IC_periodicityAndOffset_r15>(nameof(periodicityAndOffset_r15));

        public CodecInteger ssb_Duration_r15 => Get<CodecInteger>(nameof(ssb_Duration_r15));

        /// <summary>ssb-Duration-r15.</summary>
        public enum _IC_f612_
        {
            sf5 = 4,
        }

        public class _IC_periodicityAndOffset_r15 : CodecChoice
        {
            public CodecInteger sf5_r15 => Get<CodecInteger>(nameof(sf5_r15));
        }
    }

    public class _ReportConfigToAddMod : CodecObject
    {
        public _IC_reportConfig reportConfig => Get<_IC_reportConfig>(nameof(reportConfig));

        public class _IC_reportConfig : CodecChoice
        {
            public _ReportConfigInterRAT reportConfigInterRAT => Get<_ReportConfigInterRAT>(nameof(reportConfigInterRAT));
        }
    }

    /// <summary>Only its reportAmount values are used (for the inter-RAT report config too).</summary>
    public class _ReportConfigEUTRA : CodecObject
    {
        /// <summary>reportAmount.</summary>
        public enum _IC_f1651_
        {
            r2 = 1,
            infinity = 7,
        }
    }

    public enum _ReportInterval
    {
        ms2048 = 5,
    }

    public class _ReportConfigInterRAT : CodecObject
    {
        public _IC_triggerType triggerType => Get<_IC_triggerType>(nameof(triggerType));

        public CodecInteger maxReportCells => Get<CodecInteger>(nameof(maxReportCells));

        public CodecInteger reportInterval => Get<CodecInteger>(nameof(reportInterval));

        public CodecInteger reportAmount => Get<CodecInteger>(nameof(reportAmount));

        public _IC_Extension_Addition_Group_7 Extension_Addition_Group_7 => Get<_IC_Extension_Addition_Group_7>(nameof(Extension_Addition_Group_7));

        public class _IC_triggerType : CodecChoice
        {
            public _IC_event_ event_ => Get<_IC_event_>(nameof(event_));

            public _IC_periodical periodical => Get<_IC_periodical>(nameof(periodical));

            public void setActive_periodical() => periodical.Activate();
        }

        public class _IC_event_ : CodecObject
        {
            public _IC_eventId eventId => Get<_IC_eventId>(nameof(eventId));

            public CodecInteger hysteresis => Get<CodecInteger>(nameof(hysteresis));

            public CodecInteger timeToTrigger => Get<CodecInteger>(nameof(timeToTrigger));
        }

        public class _IC_eventId : CodecChoice
        {
            public _IC_eventB1_NR_r15 eventB1_NR_r15 => Get<_IC_eventB1_NR_r15>(nameof(eventB1_NR_r15));
        }

        public class _IC_eventB1_NR_r15 : CodecObject
        {
            public _ThresholdNR_r15 b1_ThresholdNR_r15 => Get<_ThresholdNR_r15>(nameof(b1_ThresholdNR_r15));

            public CodecInteger reportOnLeave_r15 => Get<CodecInteger>(nameof(reportOnLeave_r15));
        }

        public class _IC_periodical : CodecObject
        {
            public CodecInteger purpose => Get<CodecInteger>(nameof(purpose));
        }

        public class _IC_Extension_Addition_Group_7 : CodecObject
        {
            public _ReportQuantityNR_r15 reportQuantityCellNR_r15 => Get<_ReportQuantityNR_r15>(nameof(reportQuantityCellNR_r15));
        }
    }

    public class _ThresholdNR_r15 : CodecChoice
    {
        public CodecInteger nr_RSRP_r15 => Get<CodecInteger>(nameof(nr_RSRP_r15));
    }

    public class _ReportQuantityNR_r15 : CodecObject
    {
        public CodecInteger ss_rsrp => Get<CodecInteger>(nameof(ss_rsrp));

        public CodecInteger ss_rsrq => Get<CodecInteger>(nameof(ss_rsrq));

        public CodecInteger ss_sinr => Get<CodecInteger>(nameof(ss_sinr));
    }

    public class _MeasGapConfig : CodecChoice
    {
        public _IC_setup setup => Get<_IC_setup>(nameof(setup));

        public void setActive_setup() => setup.Activate();

        public class _IC_setup : CodecObject
        {
            public _IC_gapOffset gapOffset => Get<_IC_gapOffset>(nameof(gapOffset));
        }

        public class _IC_gapOffset : CodecChoice
        {
            public CodecInteger gp0 => Get<CodecInteger>(nameof(gp0));

            public void setActive_gp0() => gp0.Activate();
        }
    }

    public class _MeasIdToAddMod : CodecObject
    {
        public CodecInteger measId => Get<CodecInteger>(nameof(measId));

        public CodecInteger measObjectId => Get<CodecInteger>(nameof(measObjectId));

        public CodecInteger reportConfigId => Get<CodecInteger>(nameof(reportConfigId));
    }

    public class _SecurityModeCommand : CodecObject<_SecurityModeCommand>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _IC_securityModeCommand_r8 securityModeCommand_r8 => Get<_IC_securityModeCommand_r8>(nameof(securityModeCommand_r8));
        }

        public class _IC_securityModeCommand_r8 : CodecObject
        {
            public _IC_securityConfigSMC securityConfigSMC => Get<_IC_securityConfigSMC>(nameof(securityConfigSMC));
        }

        public class _IC_securityConfigSMC : CodecObject
        {
            public _IC_securityAlgorithmConfig securityAlgorithmConfig => Get<_IC_securityAlgorithmConfig>(nameof(securityAlgorithmConfig));
        }

        public class _IC_securityAlgorithmConfig : CodecObject
        {
            public CodecInteger integrityProtAlgorithm => Get<CodecInteger>(nameof(integrityProtAlgorithm));
        }
    }
}
