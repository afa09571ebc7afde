// Stand-in for the instrument's LTE RRC ASN.1 codec (mddb_lterrcasn1): the channel messages the listeners decode and the UE capability, the members the code uses.
namespace mddb_lterrcasn1
{
    public class _UL_DCCH_Message : CodecObject<_UL_DCCH_Message>
    {
        public _IC_message message => Get<_IC_message>(nameof(message));

        public class _IC_message : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public _IC_messageClassExtension messageClassExtension => Get<_IC_messageClassExtension>(nameof(messageClassExtension));

            public bool isActive_c1() => IsActive(nameof(c1));

            public bool isActive_messageClassExtension() => IsActive(nameof(messageClassExtension));
        }

        public class _IC_c1 : CodecChoice
        {
            public _MeasurementReport measurementReport => Get<_MeasurementReport>(nameof(measurementReport));

            public _RRCConnectionReconfigurationComplete rrcConnectionReconfigurationComplete => Get<_RRCConnectionReconfigurationComplete>(nameof(rrcConnectionReconfigurationComplete));

            public _RRCConnectionSetupComplete rrcConnectionSetupComplete => Get<_RRCConnectionSetupComplete>(nameof(rrcConnectionSetupComplete));

            public _SecurityModeFailure securityModeFailure => Get<_SecurityModeFailure>(nameof(securityModeFailure));

            public _UECapabilityInformation ueCapabilityInformation => Get<_UECapabilityInformation>(nameof(ueCapabilityInformation));

            public bool isActive_measurementReport() => IsActive(nameof(measurementReport));

            public bool isActive_rrcConnectionReconfigurationComplete() => IsActive(nameof(rrcConnectionReconfigurationComplete));

            public bool isActive_rrcConnectionSetupComplete() => IsActive(nameof(rrcConnectionSetupComplete));

            public bool isActive_securityModeFailure() => IsActive(nameof(securityModeFailure));

            public bool isActive_ueCapabilityInformation() => IsActive(nameof(ueCapabilityInformation));
        }

        public class _IC_messageClassExtension : CodecChoice
        {
            public _IC_c2 c2 => Get<_IC_c2>(nameof(c2));

            public bool isActive_c2() => IsActive(nameof(c2));
        }

        public class _IC_c2 : CodecChoice
        {
            public _SCGFailureInformationNR_r15 scgFailureInformationNR_r15 => Get<_SCGFailureInformationNR_r15>(nameof(scgFailureInformationNR_r15));

            public bool isActive_scgFailureInformationNR_r15() => IsActive(nameof(scgFailureInformationNR_r15));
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
            public _RRCConnectionReconfiguration rrcConnectionReconfiguration => Get<_RRCConnectionReconfiguration>(nameof(rrcConnectionReconfiguration));

            public _RRCConnectionRelease rrcConnectionRelease => Get<_RRCConnectionRelease>(nameof(rrcConnectionRelease));

            public bool isActive_rrcConnectionReconfiguration() => IsActive(nameof(rrcConnectionReconfiguration));

            public bool isActive_rrcConnectionRelease() => IsActive(nameof(rrcConnectionRelease));
        }
    }

    public class _PCCH_Message : CodecObject<_PCCH_Message>
    {
        public _IC_message message => Get<_IC_message>(nameof(message));

        public class _IC_message : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public bool isActive_c1() => IsActive(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _Paging paging => Get<_Paging>(nameof(paging));

            public bool isActive_paging() => IsActive(nameof(paging));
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
            public _RRCConnectionReestablishmentRequest rrcConnectionReestablishmentRequest => Get<_RRCConnectionReestablishmentRequest>(nameof(rrcConnectionReestablishmentRequest));

            public _RRCConnectionRequest rrcConnectionRequest => Get<_RRCConnectionRequest>(nameof(rrcConnectionRequest));

            public bool isActive_rrcConnectionReestablishmentRequest() => IsActive(nameof(rrcConnectionReestablishmentRequest));

            public bool isActive_rrcConnectionRequest() => IsActive(nameof(rrcConnectionRequest));
        }
    }

    /// <summary>
    /// In this stub, this class and the other empty message classes below have no members. Only
    /// their place in the channel choice can be tested, whereas a class generated from the RRC
    /// ASN.1 exposes the message's fields.
    /// </summary>
    public class _RRCConnectionRelease : CodecObject<_RRCConnectionRelease>
    {
    }

    public class _Paging : CodecObject<_Paging>
    {
    }

    public class _RRCConnectionRequest : CodecObject<_RRCConnectionRequest>
    {
    }

    public class _SecurityModeFailure : CodecObject<_SecurityModeFailure>
    {
    }

    public class _RRCConnectionReestablishmentRequest : CodecObject<_RRCConnectionReestablishmentRequest>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_rrcConnectionReestablishmentRequest_r8 rrcConnectionReestablishmentRequest_r8 => Get<_IC_rrcConnectionReestablishmentRequest_r8>(nameof(rrcConnectionReestablishmentRequest_r8));
        }

        public class _IC_rrcConnectionReestablishmentRequest_r8 : CodecObject
        {
            public CodecInteger reestablishmentCause => Get<CodecInteger>(nameof(reestablishmentCause));
        }
    }

    public class _RRCConnectionSetupComplete : CodecObject<_RRCConnectionSetupComplete>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _IC_rrcConnectionSetupComplete_r8 rrcConnectionSetupComplete_r8 => Get<_IC_rrcConnectionSetupComplete_r8>(nameof(rrcConnectionSetupComplete_r8));
        }

        public class _IC_rrcConnectionSetupComplete_r8 : CodecObject
        {
            public CodecInteger selectedPLMN_Identity => Get<CodecInteger>(nameof(selectedPLMN_Identity));
        }
    }

    public class _RRCConnectionReconfigurationComplete : CodecObject<_RRCConnectionReconfigurationComplete>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_nonCriticalExtension rrcConnectionReconfigurationComplete_r8 => Get<_IC_nonCriticalExtension>(nameof(rrcConnectionReconfigurationComplete_r8));
        }

        /// <summary>The r8 body and each of its nested nonCriticalExtension levels (v8a0 ... v1510).</summary>
        public class _IC_nonCriticalExtension : CodecObject
        {
            /// <summary>
            /// The stub uses this one class for the r8 body and for every extension level beneath
            /// it, so every level offers scg_ConfigResponseNR_r15. In the RRC ASN.1, each level is
            /// a separate type, and only one of those types carries that field.
            /// </summary>
            public _IC_nonCriticalExtension nonCriticalExtension => Get<_IC_nonCriticalExtension>(nameof(nonCriticalExtension));

            public CodecOctetString scg_ConfigResponseNR_r15 => Get<CodecOctetString>(nameof(scg_ConfigResponseNR_r15));
        }
    }

    public class _MeasurementReport : CodecObject<_MeasurementReport>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _IC_measurementReport_r8 measurementReport_r8 => Get<_IC_measurementReport_r8>(nameof(measurementReport_r8));
        }

        public class _IC_measurementReport_r8 : CodecObject
        {
            public _MeasResults measResults => Get<_MeasResults>(nameof(measResults));
        }
    }

    public class _MeasResults : CodecObject
    {
        public _IC_measResultNeighCells measResultNeighCells => Get<_IC_measResultNeighCells>(nameof(measResultNeighCells));

        public class _IC_measResultNeighCells : CodecChoice
        {
            public CodecList<_MeasResultCellNR_r15> measResultNeighCellListNR_r15 => Get<CodecList<_MeasResultCellNR_r15>>(nameof(measResultNeighCellListNR_r15));
        }
    }

    public class _MeasResultCellNR_r15 : CodecObject
    {
        public _MeasResultNR_r15 measResultCell_r15 => Get<_MeasResultNR_r15>(nameof(measResultCell_r15));
    }

    public class _MeasResultNR_r15 : CodecObject
    {
        public CodecInteger rsrpResult_r15 => Get<CodecInteger>(nameof(rsrpResult_r15));

        public CodecInteger rsrqResult_r15 => Get<CodecInteger>(nameof(rsrqResult_r15));
    }

    public class _SCGFailureInformationNR_r15 : CodecObject<_SCGFailureInformationNR_r15>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _IC_scgFailureInformationNR_r15 scgFailureInformationNR_r15 => Get<_IC_scgFailureInformationNR_r15>(nameof(scgFailureInformationNR_r15));
        }

        public class _IC_scgFailureInformationNR_r15 : CodecObject
        {
            public _IC_failureReportSCG_NR_r15 failureReportSCG_NR_r15 => Get<_IC_failureReportSCG_NR_r15>(nameof(failureReportSCG_NR_r15));
        }

        public class _IC_failureReportSCG_NR_r15 : CodecObject
        {
            public CodecInteger failureType_r15 => Get<CodecInteger>(nameof(failureType_r15));
        }
    }

    /// <summary>
    /// This enum names only indices 0, 5 and 6, and the RRC ASN.1 RAT-Type defines more values than
    /// these. CodecEnumerated converts with Enum.ToObject, which does not throw, so a decoded index
    /// of 1 to 4 comes back as an unnamed _RAT_Type value.
    /// </summary>
    public enum _RAT_Type
    {
        eutra = 0,
        nr = 5,
        eutra_nr = 6,
    }

    public class _UECapabilityInformation : CodecObject<_UECapabilityInformation>
    {
        public _IC_criticalExtensions criticalExtensions => Get<_IC_criticalExtensions>(nameof(criticalExtensions));

        public class _IC_criticalExtensions : CodecChoice
        {
            public _IC_c1 c1 => Get<_IC_c1>(nameof(c1));

            public bool isActive_c1() => IsActive(nameof(c1));
        }

        public class _IC_c1 : CodecChoice
        {
            public _IC_ueCapabilityInformation_r8 ueCapabilityInformation_r8 => Get<_IC_ueCapabilityInformation_r8>(nameof(ueCapabilityInformation_r8));

            public bool isActive_ueCapabilityInformation_r8() => IsActive(nameof(ueCapabilityInformation_r8));
        }

        public class _IC_ueCapabilityInformation_r8 : CodecObject
        {
            public CodecList<_UE_CapabilityRAT_Container> ue_CapabilityRAT_ContainerList => Get<CodecList<_UE_CapabilityRAT_Container>>(nameof(ue_CapabilityRAT_ContainerList));
        }
    }

    public class _UE_CapabilityRAT_Container : CodecObject
    {
        public CodecEnumerated<_RAT_Type> rat_Type => Get<CodecEnumerated<_RAT_Type>>(nameof(rat_Type));

        /// <summary>The encoded capability of that RAT (e.g. a UE_EUTRA_Capability's ToBytes()).</summary>
        public CodecOctetString ueCapabilityRAT_Container => Get<CodecOctetString>(nameof(ueCapabilityRAT_Container));
    }

    public class _UE_EUTRA_Capability : CodecObject<_UE_EUTRA_Capability>
    {
        public _IC_nonCriticalExtension nonCriticalExtension => Get<_IC_nonCriticalExtension>(nameof(nonCriticalExtension));

        /// <summary>Each nested nonCriticalExtension level (v920 ... v1510); irat_ParametersNR_r15 is read at the 24th.</summary>
        public class _IC_nonCriticalExtension : CodecObject
        {
            /// <summary>
            /// The stub uses the same class at every nesting level, so irat_ParametersNR_r15 can be
            /// read at any depth. In the RRC ASN.1, that field belongs to the type of a single
            /// extension level.
            /// </summary>
            public _IC_nonCriticalExtension nonCriticalExtension => Get<_IC_nonCriticalExtension>(nameof(nonCriticalExtension));

            public _IRAT_ParametersNR_r15 irat_ParametersNR_r15 => Get<_IRAT_ParametersNR_r15>(nameof(irat_ParametersNR_r15));
        }
    }

    public class _IRAT_ParametersNR_r15 : CodecObject
    {
        /// <summary>ENUMERATED {supported}: 0 when present.</summary>
        public CodecInteger en_DC_r15 => Get<CodecInteger>(nameof(en_DC_r15));

        public CodecList<_SupportedBandNR_r15> supportedBandListEN_DC_r15 => Get<CodecList<_SupportedBandNR_r15>>(nameof(supportedBandListEN_DC_r15));

        public bool isActive_supportedBandListEN_DC_r15() => IsActive(nameof(supportedBandListEN_DC_r15));
    }

    public class _SupportedBandNR_r15 : CodecObject
    {
        public CodecInteger bandNR_r15 => Get<CodecInteger>(nameof(bandNR_r15));
    }
}
