// Stand-in for the instrument's NR RRC ASN.1 codec (mddb_nrrrcasn1): RRC reconfiguration, cell group and serving cell configuration, the members the code uses.
namespace mddb_nrrrcasn1
{
    public class _RRCReconfiguration : CodecObject<_RRCReconfiguration>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _RRCReconfiguration_IEs rrcReconfiguration => Get<_RRCReconfiguration_IEs>(nameof(rrcReconfiguration));
        }
    }

    public class _RRCReconfiguration_IEs : CodecObject
    {
        public _RadioBearerConfig radioBearerConfig => Get<_RadioBearerConfig>(nameof(radioBearerConfig));

        public _IC_CellGroupConfig secondaryCellGroup => Get<_IC_CellGroupConfig>(nameof(secondaryCellGroup));

        public _RRCReconfiguration_v1530_IEs nonCriticalExtension => Get<_RRCReconfiguration_v1530_IEs>(nameof(nonCriticalExtension));
    }

    public class _RRCReconfiguration_v1530_IEs : CodecObject
    {
        public _IC_CellGroupConfig masterCellGroup => Get<_IC_CellGroupConfig>(nameof(masterCellGroup));
    }

    /// <summary>OCTET STRING CONTAINING CellGroupConfig.</summary>
    public class _IC_CellGroupConfig : CodecObject
    {
        public _CellGroupConfig CONTAINING_CellGroupConfig => Get<_CellGroupConfig>(nameof(CONTAINING_CellGroupConfig));
    }

    public class _RadioBearerConfig : CodecObject
    {
        public CodecList<CodecObject> srb_ToAddModList => Get<CodecList<CodecObject>>(nameof(srb_ToAddModList));

        public CodecList<_DRB_ToAddMod> drb_ToAddModList => Get<CodecList<_DRB_ToAddMod>>(nameof(drb_ToAddModList));

        public _SecurityConfig securityConfig => Get<_SecurityConfig>(nameof(securityConfig));
    }

    public class _DRB_ToAddMod : CodecObject
    {
        public _IC_cnAssociation cnAssociation => Get<_IC_cnAssociation>(nameof(cnAssociation));

        public CodecInteger drb_Identity => Get<CodecInteger>(nameof(drb_Identity));

        public class _IC_cnAssociation : CodecChoice
        {
            public _SDAP_Config sdap_Config => Get<_SDAP_Config>(nameof(sdap_Config));
        }
    }

    public class _SDAP_Config : CodecObject
    {
        public CodecInteger sdap_HeaderUL => Get<CodecInteger>(nameof(sdap_HeaderUL));
    }

    public class _SecurityConfig : CodecObject
    {
        public CodecInteger keyToUse => Get<CodecInteger>(nameof(keyToUse));
    }

    public class _CellGroupConfig : CodecObject<_CellGroupConfig>
    {
        public CodecList<_RLC_BearerConfig> rlc_BearerToAddModList => Get<CodecList<_RLC_BearerConfig>>(nameof(rlc_BearerToAddModList));

        public _SpCellConfig spCellConfig => Get<_SpCellConfig>(nameof(spCellConfig));
    }

    public class _RLC_BearerConfig : CodecObject
    {
        public CodecInteger logicalChannelIdentity => Get<CodecInteger>(nameof(logicalChannelIdentity));

        public _IC_servedRadioBearer servedRadioBearer => Get<_IC_servedRadioBearer>(nameof(servedRadioBearer));

        public _RLC_Config rlc_Config => Get<_RLC_Config>(nameof(rlc_Config));

        public _LogicalChannelConfig mac_LogicalChannelConfig => Get<_LogicalChannelConfig>(nameof(mac_LogicalChannelConfig));

        public class _IC_servedRadioBearer : CodecChoice
        {
            public CodecInteger drb_Identity => Get<CodecInteger>(nameof(drb_Identity));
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
        public CodecInteger sn_FieldLength => Get<CodecInteger>(nameof(sn_FieldLength));

        public CodecInteger t_PollRetransmit => Get<CodecInteger>(nameof(t_PollRetransmit));

        public CodecInteger pollPDU => Get<CodecInteger>(nameof(pollPDU));

        public CodecInteger pollByte => Get<CodecInteger>(nameof(pollByte));

        public CodecInteger maxRetxThreshold => Get<CodecInteger>(nameof(maxRetxThreshold));
    }

    public class _DL_AM_RLC : CodecObject
    {
        public CodecInteger sn_FieldLength => Get<CodecInteger>(nameof(sn_FieldLength));

        public CodecInteger t_Reassembly => Get<CodecInteger>(nameof(t_Reassembly));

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

            public CodecInteger schedulingRequestID => Get<CodecInteger>(nameof(schedulingRequestID));

            public CodecInteger logicalChannelSR_Mask => Get<CodecInteger>(nameof(logicalChannelSR_Mask));

            public CodecInteger logicalChannelSR_DelayTimerApplied => Get<CodecInteger>(nameof(logicalChannelSR_DelayTimerApplied));
        }
    }

    public class _SpCellConfig : CodecObject
    {
        public _ReconfigurationWithSync reconfigurationWithSync => Get<_ReconfigurationWithSync>(nameof(reconfigurationWithSync));

        public _ServingCellConfig spCellConfigDedicated => Get<_ServingCellConfig>(nameof(spCellConfigDedicated));
    }

    public class _ReconfigurationWithSync : CodecObject
    {
        public _ServingCellConfigCommon spCellConfigCommon => Get<_ServingCellConfigCommon>(nameof(spCellConfigCommon));

        public _IC_rach_ConfigDedicated rach_ConfigDedicated => Get<_IC_rach_ConfigDedicated>(nameof(rach_ConfigDedicated));

        public class _IC_rach_ConfigDedicated : CodecChoice
        {
            public _RACH_ConfigDedicated uplink => Get<_RACH_ConfigDedicated>(nameof(uplink));
        }
    }

    public class _RACH_ConfigDedicated : CodecObject
    {
        public _CFRA cfra => Get<_CFRA>(nameof(cfra));
    }

    public class _CFRA : CodecObject
    {
        public _IC_occasions occasions => Get<_IC_occasions>(nameof(occasions));

        public _IC_resources resources => Get<_IC_resources>(nameof(resources));

        public class _IC_occasions : CodecObject
        {
            public _RACH_ConfigGeneric rach_ConfigGeneric => Get<_RACH_ConfigGeneric>(nameof(rach_ConfigGeneric));
        }

        public class _IC_resources : CodecChoice
        {
            public _IC_ssb ssb => Get<_IC_ssb>(nameof(ssb));
        }

        public class _IC_ssb : CodecObject
        {
            public CodecList<_CFRA_SSB_Resource> ssb_ResourceList => Get<CodecList<_CFRA_SSB_Resource>>(nameof(ssb_ResourceList));
        }
    }

    public class _CFRA_SSB_Resource : CodecObject
    {
        public CodecInteger ra_PreambleIndex => Get<CodecInteger>(nameof(ra_PreambleIndex));
    }

    public class _RACH_ConfigGeneric : CodecObject
    {
        public CodecInteger preambleReceivedTargetPower => Get<CodecInteger>(nameof(preambleReceivedTargetPower));
    }

    public class _ServingCellConfig : CodecObject
    {
        public _BWP_DownlinkDedicated initialDownlinkBWP => Get<_BWP_DownlinkDedicated>(nameof(initialDownlinkBWP));

        public _UplinkConfig uplinkConfig => Get<_UplinkConfig>(nameof(uplinkConfig));
    }

    public class _BWP_DownlinkDedicated : CodecObject
    {
        public _IC_pdcch_Config pdcch_Config => Get<_IC_pdcch_Config>(nameof(pdcch_Config));

        public class _IC_pdcch_Config : CodecChoice
        {
            public _PDCCH_Config setup => Get<_PDCCH_Config>(nameof(setup));
        }
    }

    public class _PDCCH_Config : CodecObject
    {
        public CodecList<_SearchSpace> searchSpacesToAddModList => Get<CodecList<_SearchSpace>>(nameof(searchSpacesToAddModList));
    }

    public class _SearchSpace : CodecObject
    {
        public _IC_f130_ nrofCandidates => Get<_IC_f130_>(nameof(nrofCandidates));

        /// <summary>nrofCandidates.</summary>
        public class _IC_f130_ : CodecObject
        {
            public CodecInteger aggregationLevel1 => Get<CodecInteger>(nameof(aggregationLevel1));

            public CodecInteger aggregationLevel2 => Get<CodecInteger>(nameof(aggregationLevel2));

            public CodecInteger aggregationLevel4 => Get<CodecInteger>(nameof(aggregationLevel4));

            public CodecInteger aggregationLevel8 => Get<CodecInteger>(nameof(aggregationLevel8));

            public CodecInteger aggregationLevel16 => Get<CodecInteger>(nameof(aggregationLevel16));
        }
    }

    public class _UplinkConfig : CodecObject
    {
        public _BWP_UplinkDedicated initialUplinkBWP => Get<_BWP_UplinkDedicated>(nameof(initialUplinkBWP));

        public _IC_pusch_ServingCellConfig pusch_ServingCellConfig => Get<_IC_pusch_ServingCellConfig>(nameof(pusch_ServingCellConfig));

        public class _IC_pusch_ServingCellConfig : CodecChoice
        {
            public CodecObject setup => Get<CodecObject>(nameof(setup));

            public void setActive_setup() => setup.Activate();
        }
    }

    public class _BWP_UplinkDedicated : CodecObject
    {
        public _IC_pucch_Config pucch_Config => Get<_IC_pucch_Config>(nameof(pucch_Config));

        public _IC_pusch_Config pusch_Config => Get<_IC_pusch_Config>(nameof(pusch_Config));

        public class _IC_pucch_Config : CodecChoice
        {
            public _PUCCH_Config setup => Get<_PUCCH_Config>(nameof(setup));
        }

        public class _IC_pusch_Config : CodecChoice
        {
            public _PUSCH_Config setup => Get<_PUSCH_Config>(nameof(setup));
        }
    }

    public class _PUCCH_Config : CodecObject
    {
        public CodecList<_PUCCH_ResourceSet> resourceSetToAddModList => Get<CodecList<_PUCCH_ResourceSet>>(nameof(resourceSetToAddModList));

        public CodecList<_PUCCH_Resource> resourceToAddModList => Get<CodecList<_PUCCH_Resource>>(nameof(resourceToAddModList));
    }

    public class _PUCCH_ResourceSet : CodecObject
    {
        public CodecInteger maxPayloadMinus1 => Get<CodecInteger>(nameof(maxPayloadMinus1));
    }

    public class _PUCCH_Resource : CodecObject
    {
        public CodecInteger secondHopPRB => Get<CodecInteger>(nameof(secondHopPRB));
    }

    public class _PUSCH_Config : CodecObject
    {
        public _IC_dmrs_UplinkForPUSCH_MappingTypeA dmrs_UplinkForPUSCH_MappingTypeA => Get<_IC_dmrs_UplinkForPUSCH_MappingTypeA>(nameof(dmrs_UplinkForPUSCH_MappingTypeA));

        public _PUSCH_PowerControl pusch_PowerControl => Get<_PUSCH_PowerControl>(nameof(pusch_PowerControl));

        public class _IC_dmrs_UplinkForPUSCH_MappingTypeA : CodecChoice
        {
            public _DMRS_UplinkConfig setup => Get<_DMRS_UplinkConfig>(nameof(setup));
        }
    }

    public class _DMRS_UplinkConfig : CodecObject
    {
        public CodecInteger dmrs_AdditionalPosition => Get<CodecInteger>(nameof(dmrs_AdditionalPosition));
    }

    public class _PUSCH_PowerControl : CodecObject
    {
        public CodecList<_SRI_PUSCH_PowerControl> sri_PUSCH_MappingToAddModList => Get<CodecList<_SRI_PUSCH_PowerControl>>(nameof(sri_PUSCH_MappingToAddModList));
    }

    public class _SRI_PUSCH_PowerControl : CodecObject
    {
        public CodecInteger sri_PUSCH_PowerControlId => Get<CodecInteger>(nameof(sri_PUSCH_PowerControlId));

        public CodecInteger sri_PUSCH_PathlossReferenceRS_Id => Get<CodecInteger>(nameof(sri_PUSCH_PathlossReferenceRS_Id));

        public CodecInteger sri_P0_PUSCH_AlphaSetId => Get<CodecInteger>(nameof(sri_P0_PUSCH_AlphaSetId));

        public CodecInteger sri_PUSCH_ClosedLoopIndex => Get<CodecInteger>(nameof(sri_PUSCH_ClosedLoopIndex));
    }

    public class _ServingCellConfigCommon : CodecObject
    {
        public _DownlinkConfigCommon downlinkConfigCommon => Get<_DownlinkConfigCommon>(nameof(downlinkConfigCommon));

        public _UplinkConfigCommon uplinkConfigCommon => Get<_UplinkConfigCommon>(nameof(uplinkConfigCommon));
    }

    public class _DownlinkConfigCommon : CodecObject
    {
        public _FrequencyInfoDL frequencyInfoDL => Get<_FrequencyInfoDL>(nameof(frequencyInfoDL));

        public _BWP_DownlinkCommon initialDownlinkBWP => Get<_BWP_DownlinkCommon>(nameof(initialDownlinkBWP));
    }

    public class _FrequencyInfoDL : CodecObject
    {
        public CodecInteger absoluteFrequencySSB => Get<CodecInteger>(nameof(absoluteFrequencySSB));

        public CodecList<CodecInteger> frequencyBandList => Get<CodecList<CodecInteger>>(nameof(frequencyBandList));

        public CodecInteger absoluteFrequencyPointA => Get<CodecInteger>(nameof(absoluteFrequencyPointA));

        public CodecList<_SCS_SpecificCarrier> scs_SpecificCarrierList => Get<CodecList<_SCS_SpecificCarrier>>(nameof(scs_SpecificCarrierList));
    }

    public class _UplinkConfigCommon : CodecObject
    {
        public _FrequencyInfoUL frequencyInfoUL => Get<_FrequencyInfoUL>(nameof(frequencyInfoUL));

        public _BWP_UplinkCommon initialUplinkBWP => Get<_BWP_UplinkCommon>(nameof(initialUplinkBWP));
    }

    public class _FrequencyInfoUL : CodecObject
    {
        public CodecList<CodecInteger> frequencyBandList => Get<CodecList<CodecInteger>>(nameof(frequencyBandList));

        public CodecInteger absoluteFrequencyPointA => Get<CodecInteger>(nameof(absoluteFrequencyPointA));

        public CodecList<_SCS_SpecificCarrier> scs_SpecificCarrierList => Get<CodecList<_SCS_SpecificCarrier>>(nameof(scs_SpecificCarrierList));

        public CodecInteger p_Max => Get<CodecInteger>(nameof(p_Max));
    }

    public class _SCS_SpecificCarrier : CodecObject
    {
        public CodecInteger offsetToCarrier => Get<CodecInteger>(nameof(offsetToCarrier));

        public CodecInteger carrierBandwidth => Get<CodecInteger>(nameof(carrierBandwidth));
    }

    public class _BWP : CodecObject
    {
        public CodecInteger locationAndBandwidth => Get<CodecInteger>(nameof(locationAndBandwidth));
    }

    public class _BWP_DownlinkCommon : CodecObject
    {
        public _BWP genericParameters => Get<_BWP>(nameof(genericParameters));

        public _IC_pdcch_ConfigCommon pdcch_ConfigCommon => Get<_IC_pdcch_ConfigCommon>(nameof(pdcch_ConfigCommon));

        public class _IC_pdcch_ConfigCommon : CodecChoice
        {
            public _PDCCH_ConfigCommon setup => Get<_PDCCH_ConfigCommon>(nameof(setup));
        }
    }

    public class _PDCCH_ConfigCommon : CodecObject
    {
        public CodecInteger controlResourceSetZero => Get<CodecInteger>(nameof(controlResourceSetZero));

        public CodecInteger searchSpaceZero => Get<CodecInteger>(nameof(searchSpaceZero));

        public CodecList<_SearchSpace> commonSearchSpaceList => Get<CodecList<_SearchSpace>>(nameof(commonSearchSpaceList));
    }

    public class _BWP_UplinkCommon : CodecObject
    {
        public _BWP genericParameters => Get<_BWP>(nameof(genericParameters));

        public _IC_rach_ConfigCommon rach_ConfigCommon => Get<_IC_rach_ConfigCommon>(nameof(rach_ConfigCommon));

        public _IC_pucch_ConfigCommon pucch_ConfigCommon => Get<_IC_pucch_ConfigCommon>(nameof(pucch_ConfigCommon));

        public class _IC_rach_ConfigCommon : CodecChoice
        {
            public _RACH_ConfigCommon setup => Get<_RACH_ConfigCommon>(nameof(setup));
        }

        public class _IC_pucch_ConfigCommon : CodecChoice
        {
            public _PUCCH_ConfigCommon setup => Get<_PUCCH_ConfigCommon>(nameof(setup));
        }
    }

    public class _RACH_ConfigCommon : CodecObject
    {
        public _RACH_ConfigGeneric rach_ConfigGeneric => Get<_RACH_ConfigGeneric>(nameof(rach_ConfigGeneric));
    }

    public class _PUCCH_ConfigCommon : CodecObject
    {
        public CodecInteger pucch_ResourceCommon => Get<CodecInteger>(nameof(pucch_ResourceCommon));
    }
}
