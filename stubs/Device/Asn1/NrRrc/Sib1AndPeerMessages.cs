// Stand-in for the instrument's NR RRC ASN.1 codec (mddb_nrrrcasn1): SIB1, the channel messages the listeners decode and the UE capabilities, the members the code uses.
namespace mddb_nrrrcasn1
{
    /// <summary>
    /// Declares only four of SIB1's members. The NR RRC type has more, such as si-SchedulingInfo,
    /// ue-TimersAndConstants and uac-BarringInfo. XML or bytes naming any of those make the member
    /// lookup throw InvalidDataException.
    /// </summary>
    public class _SIB1 : CodecObject<_SIB1>
    {
        public _IC_cellSelectionInfo cellSelectionInfo => Get<_IC_cellSelectionInfo>(nameof(cellSelectionInfo));

        public _CellAccessRelatedInfo cellAccessRelatedInfo => Get<_CellAccessRelatedInfo>(nameof(cellAccessRelatedInfo));

        public _ServingCellConfigCommonSIB servingCellConfigCommon => Get<_ServingCellConfigCommonSIB>(nameof(servingCellConfigCommon));

        /// <summary>ENUMERATED {true}: present or not.</summary>
        public CodecInteger ims_EmergencySupport => Get<CodecInteger>(nameof(ims_EmergencySupport));

        public class _IC_cellSelectionInfo : CodecObject
        {
            public CodecInteger q_RxLevMin => Get<CodecInteger>(nameof(q_RxLevMin));

            public CodecInteger q_RxLevMinSUL => Get<CodecInteger>(nameof(q_RxLevMinSUL));

            public CodecInteger q_QualMin => Get<CodecInteger>(nameof(q_QualMin));
        }
    }

    public class _CellAccessRelatedInfo : CodecObject
    {
        public CodecList<_PLMN_IdentityInfo> plmn_IdentityList => Get<CodecList<_PLMN_IdentityInfo>>(nameof(plmn_IdentityList));
    }

    public class _PLMN_IdentityInfo : CodecObject
    {
        public CodecBitString trackingAreaCode => Get<CodecBitString>(nameof(trackingAreaCode));

        public CodecInteger ranac => Get<CodecInteger>(nameof(ranac));
    }

    public class _ServingCellConfigCommonSIB : CodecObject
    {
        public _DownlinkConfigCommonSIB downlinkConfigCommon => Get<_DownlinkConfigCommonSIB>(nameof(downlinkConfigCommon));

        public _UplinkConfigCommonSIB uplinkConfigCommon => Get<_UplinkConfigCommonSIB>(nameof(uplinkConfigCommon));
    }

    public class _DownlinkConfigCommonSIB : CodecObject
    {
        public _FrequencyInfoDL_SIB frequencyInfoDL => Get<_FrequencyInfoDL_SIB>(nameof(frequencyInfoDL));

        public _BWP_DownlinkCommon initialDownlinkBWP => Get<_BWP_DownlinkCommon>(nameof(initialDownlinkBWP));

        public _PCCH_Config pcch_Config => Get<_PCCH_Config>(nameof(pcch_Config));
    }

    public class _FrequencyInfoDL_SIB : CodecObject
    {
        public CodecList<_NR_MultiBandInfo> frequencyBandList => Get<CodecList<_NR_MultiBandInfo>>(nameof(frequencyBandList));

        public CodecInteger offsetToPointA => Get<CodecInteger>(nameof(offsetToPointA));

        public CodecList<_SCS_SpecificCarrier> scs_SpecificCarrierList => Get<CodecList<_SCS_SpecificCarrier>>(nameof(scs_SpecificCarrierList));
    }

    public class _NR_MultiBandInfo : CodecObject
    {
        public CodecInteger freqBandIndicatorNR => Get<CodecInteger>(nameof(freqBandIndicatorNR));
    }

    public class _PCCH_Config : CodecObject
    {
        public _IC_nAndPagingFrameOffset nAndPagingFrameOffset => Get<_IC_nAndPagingFrameOffset>(nameof(nAndPagingFrameOffset));

        /// <summary>
        /// Only halfT is declared. The NR RRC CHOICE also has oneT, quarterT, oneEighthT and
        /// oneSixteenthT, and input holding one of them fails the member lookup.
        /// </summary>
        public class _IC_nAndPagingFrameOffset : CodecChoice
        {
            public CodecInteger halfT => Get<CodecInteger>(nameof(halfT));
        }
    }

    public class _UplinkConfigCommonSIB : CodecObject
    {
        public _FrequencyInfoUL_SIB frequencyInfoUL => Get<_FrequencyInfoUL_SIB>(nameof(frequencyInfoUL));

        public _BWP_UplinkCommon initialUplinkBWP => Get<_BWP_UplinkCommon>(nameof(initialUplinkBWP));
    }

    public class _FrequencyInfoUL_SIB : CodecObject
    {
        public CodecList<_NR_MultiBandInfo> frequencyBandList => Get<CodecList<_NR_MultiBandInfo>>(nameof(frequencyBandList));

        public CodecInteger absoluteFrequencyPointA => Get<CodecInteger>(nameof(absoluteFrequencyPointA));

        public CodecList<_SCS_SpecificCarrier> scs_SpecificCarrierList => Get<CodecList<_SCS_SpecificCarrier>>(nameof(scs_SpecificCarrierList));

        public CodecInteger p_Max => Get<CodecInteger>(nameof(p_Max));
    }

    public class _UL_DCCH_Message : CodecObject<_UL_DCCH_Message>
    {
        public _IC_message message => Get<_IC_message>(nameof(message));

        public class _IC_message : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public bool isActive_c1() => IsActive(nameof(c1));
        }

        /// <summary>
        /// Four alternatives only. NR RRC's UL-DCCH c1 also carries measurementReport,
        /// securityModeComplete, ulInformationTransfer and others, and a message with one of those
        /// throws InvalidDataException when read.
        /// </summary>
        public class _IC_c1 : CodecChoice
        {
            public _RRCReconfigurationComplete rrcReconfigurationComplete => Get<_RRCReconfigurationComplete>(nameof(rrcReconfigurationComplete));

            public _RRCSetupComplete rrcSetupComplete => Get<_RRCSetupComplete>(nameof(rrcSetupComplete));

            public _SecurityModeFailure securityModeFailure => Get<_SecurityModeFailure>(nameof(securityModeFailure));

            public _UECapabilityInformation ueCapabilityInformation => Get<_UECapabilityInformation>(nameof(ueCapabilityInformation));

            public bool isActive_rrcReconfigurationComplete() => IsActive(nameof(rrcReconfigurationComplete));

            public bool isActive_rrcSetupComplete() => IsActive(nameof(rrcSetupComplete));

            public bool isActive_securityModeFailure() => IsActive(nameof(securityModeFailure));

            public bool isActive_ueCapabilityInformation() => IsActive(nameof(ueCapabilityInformation));
        }
    }

    public class _DL_DCCH_Message : CodecObject<_DL_DCCH_Message>
    {
        public _IC_message message => Get<_IC_message>(nameof(message));

        public class _IC_message : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public bool isActive_c1() => IsActive(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _RRCReconfiguration rrcReconfiguration => Get<_RRCReconfiguration>(nameof(rrcReconfiguration));

            public bool isActive_rrcReconfiguration() => IsActive(nameof(rrcReconfiguration));
        }
    }

    public class _UL_CCCH_Message : CodecObject<_UL_CCCH_Message>
    {
        public _IC_message message => Get<_IC_message>(nameof(message));

        public class _IC_message : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public bool isActive_c1() => IsActive(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _RRCReestablishmentRequest rrcReestablishmentRequest => Get<_RRCReestablishmentRequest>(nameof(rrcReestablishmentRequest));

            public _RRCSetupRequest rrcSetupRequest => Get<_RRCSetupRequest>(nameof(rrcSetupRequest));

            public bool isActive_rrcReestablishmentRequest() => IsActive(nameof(rrcReestablishmentRequest));

            public bool isActive_rrcSetupRequest() => IsActive(nameof(rrcSetupRequest));
        }
    }

    /// <summary>
    /// Empty in this stub, so the NR RRC message's transaction identifier and critical extensions
    /// can be neither set nor read. Input that carries them throws when read.
    /// </summary>
    public class _RRCReconfigurationComplete : CodecObject<_RRCReconfigurationComplete>
    {
    }

    /// <summary>
    /// Also empty, though the NR RRC message carries the UE identity and establishment cause.
    /// </summary>
    public class _RRCSetupRequest : CodecObject<_RRCSetupRequest>
    {
    }

    public class _SecurityModeFailure : CodecObject<_SecurityModeFailure>
    {
    }

    public class _RRCSetupComplete : CodecObject<_RRCSetupComplete>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_rrcSetupComplete rrcSetupComplete => Get<_IC_rrcSetupComplete>(nameof(rrcSetupComplete));
        }

        public class _IC_rrcSetupComplete : CodecObject
        {
            public CodecInteger selectedPLMN_Identity => Get<CodecInteger>(nameof(selectedPLMN_Identity));
        }
    }

    public class _RRCReestablishmentRequest : CodecObject<_RRCReestablishmentRequest>
    {
        public _IC_rrcReestablishmentRequest rrcReestablishmentRequest => Get<_IC_rrcReestablishmentRequest>(nameof(rrcReestablishmentRequest));

        public class _IC_rrcReestablishmentRequest : CodecObject
        {
            public CodecInteger reestablishmentCause => Get<CodecInteger>(nameof(reestablishmentCause));
        }
    }

    public enum _RAT_Type
    {
        nr = 0,
        eutra_nr = 1,
        eutra = 2,
    }

    public class _UECapabilityInformation : CodecObject<_UECapabilityInformation>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_ueCapabilityInformation ueCapabilityInformation => Get<_IC_ueCapabilityInformation>(nameof(ueCapabilityInformation));

            public bool isActive_ueCapabilityInformation() => IsActive(nameof(ueCapabilityInformation));
        }

        public class _IC_ueCapabilityInformation : CodecObject
        {
            public CodecList<_UE_CapabilityRAT_Container> ue_CapabilityRAT_ContainerList => Get<CodecList<_UE_CapabilityRAT_Container>>(nameof(ue_CapabilityRAT_ContainerList));
        }
    }

    public class _UE_CapabilityRAT_Container : CodecObject
    {
        public CodecEnumerated<_RAT_Type> rat_Type => Get<CodecEnumerated<_RAT_Type>>(nameof(rat_Type));

        /// <summary>The encoded capability of that RAT (e.g. a UE_NR_Capability's ToBytes()).</summary>
        public CodecOctetString ue_CapabilityRAT_Container => Get<CodecOctetString>(nameof(ue_CapabilityRAT_Container));
    }

    public class _UE_NR_Capability : CodecObject<_UE_NR_Capability>
    {
        public _RF_Parameters rf_Parameters => Get<_RF_Parameters>(nameof(rf_Parameters));
    }

    public class _RF_Parameters : CodecObject
    {
        public CodecList<_BandNR> supportedBandListNR => Get<CodecList<_BandNR>>(nameof(supportedBandListNR));
    }

    public class _BandNR : CodecObject
    {
        public CodecInteger bandNR => Get<CodecInteger>(nameof(bandNR));

        public _IC_channelBWs_DL_v1530 channelBWs_DL_v1530 => Get<_IC_channelBWs_DL_v1530>(nameof(channelBWs_DL_v1530));

        public bool isActive_channelBWs_DL_v1530() => IsActive(nameof(channelBWs_DL_v1530));

        public class _IC_channelBWs_DL_v1530 : CodecChoice
        {
            public _IC_fr1 fr1 => Get<_IC_fr1>(nameof(fr1));

            public bool isActive_fr1() => IsActive(nameof(fr1));
        }

        /// <summary>One bit per channel bandwidth (5, 10, 15, 20, 25, 30, 40, 50, 60, 80 MHz), leftmost first.</summary>
        public class _IC_fr1 : CodecObject
        {
            public CodecBitString scs_15kHz => Get<CodecBitString>(nameof(scs_15kHz));

            public CodecBitString scs_30kHz => Get<CodecBitString>(nameof(scs_30kHz));

            public CodecBitString scs_60kHz => Get<CodecBitString>(nameof(scs_60kHz));
        }
    }

    public class _UE_MRDC_Capability : CodecObject<_UE_MRDC_Capability>
    {
        public _RF_ParametersMRDC rf_ParametersMRDC => Get<_RF_ParametersMRDC>(nameof(rf_ParametersMRDC));
    }

    public class _RF_ParametersMRDC : CodecObject
    {
        public CodecList<_BandCombination> supportedBandCombinationList => Get<CodecList<_BandCombination>>(nameof(supportedBandCombinationList));
    }

    public class _BandCombination : CodecObject
    {
        public CodecList<_BandParameters> bandList => Get<CodecList<_BandParameters>>(nameof(bandList));
    }

    public class _BandParameters : CodecChoice
    {
        public _IC_eutra eutra => Get<_IC_eutra>(nameof(eutra));

        public _IC_nr nr => Get<_IC_nr>(nameof(nr));

        public bool isActive_eutra() => IsActive(nameof(eutra));

        public bool isActive_nr() => IsActive(nameof(nr));

        public class _IC_eutra : CodecObject
        {
            public CodecInteger bandEUTRA => Get<CodecInteger>(nameof(bandEUTRA));

            public CodecInteger ca_BandwidthClassUL_EUTRA => Get<CodecInteger>(nameof(ca_BandwidthClassUL_EUTRA));
        }

        public class _IC_nr : CodecObject
        {
            public CodecInteger bandNR => Get<CodecInteger>(nameof(bandNR));

            public CodecInteger ca_BandwidthClassUL_NR => Get<CodecInteger>(nameof(ca_BandwidthClassUL_NR));
        }
    }
}
