// Stand-in for the instrument's LTE RRC ASN.1 codec (mddb_lterrcasn1): system information and connection setup, the members the code uses.
namespace mddb_lterrcasn1
{
    public class _SystemInformationBlockType1 : CodecObject<_SystemInformationBlockType1>
    {
        public _IC_cellAccessRelatedInfo cellAccessRelatedInfo => Get<_IC_cellAccessRelatedInfo>(nameof(cellAccessRelatedInfo));

        public CodecInteger freqBandIndicator => Get<CodecInteger>(nameof(freqBandIndicator));

        public _TDD_Config tdd_Config => Get<_TDD_Config>(nameof(tdd_Config));

        public _SystemInformationBlockType1_v890_IEs nonCriticalExtension => Get<_SystemInformationBlockType1_v890_IEs>(nameof(nonCriticalExtension));

        public class _IC_cellAccessRelatedInfo : CodecObject
        {
            public CodecList<_PLMN_IdentityInfo> plmn_IdentityList => Get<CodecList<_PLMN_IdentityInfo>>(nameof(plmn_IdentityList));
        }
    }

    public class _PLMN_IdentityInfo : CodecObject
    {
        public _PLMN_Identity plmn_Identity => Get<_PLMN_Identity>(nameof(plmn_Identity));
    }

    public class _PLMN_Identity : CodecObject
    {
        public CodecList<CodecInteger> mcc => Get<CodecList<CodecInteger>>(nameof(mcc));

        public CodecList<CodecInteger> mnc => Get<CodecList<CodecInteger>>(nameof(mnc));
    }

    public class _TDD_Config : CodecObject
    {
        public CodecInteger subframeAssignment => Get<CodecInteger>(nameof(subframeAssignment));

        public CodecInteger specialSubframePatterns => Get<CodecInteger>(nameof(specialSubframePatterns));
    }

    public class _SystemInformationBlockType1_v890_IEs : CodecObject
    {
        public _IC_lateNonCriticalExtension lateNonCriticalExtension => Get<_IC_lateNonCriticalExtension>(nameof(lateNonCriticalExtension));

        /// <summary>OCTET STRING CONTAINING SystemInformationBlockType1-v8h0-IEs.</summary>
        public class _IC_lateNonCriticalExtension : CodecObject
        {
            public _SystemInformationBlockType1_v8h0_IEs CONTAINING_SystemInformationBlockType1_v8h0_IEs => Get<_SystemInformationBlockType1_v8h0_IEs>(nameof(CONTAINING_SystemInformationBlockType1_v8h0_IEs));
        }
    }

    public class _SystemInformationBlockType1_v8h0_IEs : CodecObject
    {
        public _SystemInformationBlockType1_v9e0_IEs nonCriticalExtension => Get<_SystemInformationBlockType1_v9e0_IEs>(nameof(nonCriticalExtension));
    }

    public class _SystemInformationBlockType1_v9e0_IEs : CodecObject
    {
        public CodecInteger freqBandIndicator_v9e0 => Get<CodecInteger>(nameof(freqBandIndicator_v9e0));
    }

    public class _SystemInformationBlockType2 : CodecObject<_SystemInformationBlockType2>
    {
        public _RadioResourceConfigCommonSIB radioResourceConfigCommon => Get<_RadioResourceConfigCommonSIB>(nameof(radioResourceConfigCommon));
    }

    public class _RadioResourceConfigCommonSIB : CodecObject
    {
        public _PRACH_ConfigSIB prach_Config => Get<_PRACH_ConfigSIB>(nameof(prach_Config));

        public _SoundingRS_UL_ConfigCommon soundingRS_UL_ConfigCommon => Get<_SoundingRS_UL_ConfigCommon>(nameof(soundingRS_UL_ConfigCommon));

        public _PUSCH_ConfigCommon pusch_ConfigCommon => Get<_PUSCH_ConfigCommon>(nameof(pusch_ConfigCommon));

        public _PUCCH_ConfigCommon pucch_ConfigCommon => Get<_PUCCH_ConfigCommon>(nameof(pucch_ConfigCommon));
    }

    public class _PRACH_ConfigSIB : CodecObject
    {
        public CodecInteger rootSequenceIndex => Get<CodecInteger>(nameof(rootSequenceIndex));

        public _PRACH_ConfigInfo prach_ConfigInfo => Get<_PRACH_ConfigInfo>(nameof(prach_ConfigInfo));
    }

    public class _PRACH_ConfigInfo : CodecObject
    {
        public CodecInteger prach_ConfigIndex => Get<CodecInteger>(nameof(prach_ConfigIndex));

        public CodecInteger zeroCorrelationZoneConfig => Get<CodecInteger>(nameof(zeroCorrelationZoneConfig));

        public CodecInteger prach_FreqOffset => Get<CodecInteger>(nameof(prach_FreqOffset));
    }

    public class _SoundingRS_UL_ConfigCommon : CodecChoice
    {
        public _IC_setup setup => Get<_IC_setup>(nameof(setup));

        public class _IC_setup : CodecObject
        {
            public CodecInteger srs_BandwidthConfig => Get<CodecInteger>(nameof(srs_BandwidthConfig));

            public CodecInteger srs_SubframeConfig => Get<CodecInteger>(nameof(srs_SubframeConfig));
        }
    }

    public class _PUSCH_ConfigCommon : CodecObject
    {
        public _IC_pusch_ConfigBasic pusch_ConfigBasic => Get<_IC_pusch_ConfigBasic>(nameof(pusch_ConfigBasic));

        public class _IC_pusch_ConfigBasic : CodecObject
        {
            public CodecInteger pusch_HoppingOffset => Get<CodecInteger>(nameof(pusch_HoppingOffset));
        }
    }

    public class _PUCCH_ConfigCommon : CodecObject
    {
        public CodecInteger nRB_CQI => Get<CodecInteger>(nameof(nRB_CQI));
    }

    /// <summary>No member of SystemInformationBlockType3 is used; the template is sent as it is.</summary>
    public class _SystemInformationBlockType3 : CodecObject<_SystemInformationBlockType3>
    {
    }

    public class _RRCConnectionSetup : CodecObject<_RRCConnectionSetup>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _RRCConnectionSetup_r8_IEs rrcConnectionSetup_r8 => Get<_RRCConnectionSetup_r8_IEs>(nameof(rrcConnectionSetup_r8));
        }
    }

    public class _RRCConnectionSetup_r8_IEs : CodecObject
    {
        public _RadioResourceConfigDedicated radioResourceConfigDedicated => Get<_RadioResourceConfigDedicated>(nameof(radioResourceConfigDedicated));
    }
}
