// Stand-in for the instrument's EPS NAS codec (mddb_eps_nas_all): the EPS L3 messages the listeners decode and the rules build, the members the code uses.
namespace mddb_eps_nas_all
{
    /// <summary>Network-side (downlink) EPS L3 message.</summary>
    public class _EpsL3Message : CodecObject<_EpsL3Message>
    {
        public _IC_Choice Choice => Get<_IC_Choice>(nameof(Choice));

        public class _IC_Choice : CodecChoice
        {
            public _PdEpsMobilityManagement PdEpsMobilityManagement => Get<_PdEpsMobilityManagement>(nameof(PdEpsMobilityManagement));

            public _PdEpsSessionManagement PdEpsSessionManagement => Get<_PdEpsSessionManagement>(nameof(PdEpsSessionManagement));

            public bool isActive_PdEpsMobilityManagement() => IsActive(nameof(PdEpsMobilityManagement));

            public bool isActive_PdEpsSessionManagement() => IsActive(nameof(PdEpsSessionManagement));
        }
    }

    /// <summary>User-side (uplink) EPS L3 message.</summary>
    public class _EpsL3MessageUser : CodecObject<_EpsL3MessageUser>
    {
        public _EpsL3Message._IC_Choice Choice => Get<_EpsL3Message._IC_Choice>(nameof(Choice));
    }

    public class _PdEpsMobilityManagement : CodecObject<_PdEpsMobilityManagement>
    {
        public _IC_Header Header => Get<_IC_Header>(nameof(Header));

        /// <summary>The service request has its own header; every other EMM message sits under Default.</summary>
        public class _IC_Header : CodecChoice
        {
            public _IC_ServiceRequestMsg ServiceRequestMsg => Get<_IC_ServiceRequestMsg>(nameof(ServiceRequestMsg));

            public _IC_Default Default => Get<_IC_Default>(nameof(Default));

            public bool isActive_ServiceRequestMsg() => IsActive(nameof(ServiceRequestMsg));
        }

        public class _IC_ServiceRequestMsg : CodecObject
        {
            public _EmmMsgServiceRequest EmmMsgServiceRequest => Get<_EmmMsgServiceRequest>(nameof(EmmMsgServiceRequest));
        }

        public class _IC_Default : CodecObject
        {
            public _IC_Choice Choice => Get<_IC_Choice>(nameof(Choice));
        }

        public class _IC_Choice : CodecChoice
        {
            public _EmmMsgAttachAccept EmmMsgAttachAccept => Get<_EmmMsgAttachAccept>(nameof(EmmMsgAttachAccept));

            public _EmmMsgAttachReject EmmMsgAttachReject => Get<_EmmMsgAttachReject>(nameof(EmmMsgAttachReject));

            public _EmmMsgAttachComplete EmmMsgAttachComplete => Get<_EmmMsgAttachComplete>(nameof(EmmMsgAttachComplete));

            public _EmmMsgAttachRequest EmmMsgAttachRequest => Get<_EmmMsgAttachRequest>(nameof(EmmMsgAttachRequest));

            public _EmmMsgDetachRequest EmmMsgDetachRequest => Get<_EmmMsgDetachRequest>(nameof(EmmMsgDetachRequest));

            public _EmmMsgDetachAccept EmmMsgDetachAccept => Get<_EmmMsgDetachAccept>(nameof(EmmMsgDetachAccept));

            public _EmmMsgTrackingAreaUpdateRequest EmmMsgTrackingAreaUpdateRequest => Get<_EmmMsgTrackingAreaUpdateRequest>(nameof(EmmMsgTrackingAreaUpdateRequest));

            public _EmmMsgTrackingAreaUpdateAccept EmmMsgTrackingAreaUpdateAccept => Get<_EmmMsgTrackingAreaUpdateAccept>(nameof(EmmMsgTrackingAreaUpdateAccept));

            public _EmmMsgTrackingAreaUpdateReject EmmMsgTrackingAreaUpdateReject => Get<_EmmMsgTrackingAreaUpdateReject>(nameof(EmmMsgTrackingAreaUpdateReject));

            public _EmmMsgIdentityResponse EmmMsgIdentityResponse => Get<_EmmMsgIdentityResponse>(nameof(EmmMsgIdentityResponse));

            public _EmmMsgGutiReallocationComplete EmmMsgGutiReallocationComplete => Get<_EmmMsgGutiReallocationComplete>(nameof(EmmMsgGutiReallocationComplete));

            public _EmmMsgSecurityModeReject EmmMsgSecurityModeReject => Get<_EmmMsgSecurityModeReject>(nameof(EmmMsgSecurityModeReject));

            public _EmmMsgUplinkNasTransport EmmMsgUplinkNasTransport => Get<_EmmMsgUplinkNasTransport>(nameof(EmmMsgUplinkNasTransport));

            public _EmmMsgInformation EmmMsgInformation => Get<_EmmMsgInformation>(nameof(EmmMsgInformation));

            public bool isActive_EmmMsgAttachAccept() => IsActive(nameof(EmmMsgAttachAccept));

            public bool isActive_EmmMsgAttachReject() => IsActive(nameof(EmmMsgAttachReject));

            public bool isActive_EmmMsgAttachComplete() => IsActive(nameof(EmmMsgAttachComplete));

            public bool isActive_EmmMsgAttachRequest() => IsActive(nameof(EmmMsgAttachRequest));

            public bool isActive_EmmMsgDetachRequest() => IsActive(nameof(EmmMsgDetachRequest));

            public bool isActive_EmmMsgDetachAccept() => IsActive(nameof(EmmMsgDetachAccept));

            public bool isActive_EmmMsgTrackingAreaUpdateRequest() => IsActive(nameof(EmmMsgTrackingAreaUpdateRequest));

            public bool isActive_EmmMsgTrackingAreaUpdateAccept() => IsActive(nameof(EmmMsgTrackingAreaUpdateAccept));

            public bool isActive_EmmMsgTrackingAreaUpdateReject() => IsActive(nameof(EmmMsgTrackingAreaUpdateReject));

            public bool isActive_EmmMsgIdentityResponse() => IsActive(nameof(EmmMsgIdentityResponse));

            public bool isActive_EmmMsgGutiReallocationComplete() => IsActive(nameof(EmmMsgGutiReallocationComplete));

            public bool isActive_EmmMsgSecurityModeReject() => IsActive(nameof(EmmMsgSecurityModeReject));

            public bool isActive_EmmMsgUplinkNasTransport() => IsActive(nameof(EmmMsgUplinkNasTransport));

            public bool isActive_EmmMsgInformation() => IsActive(nameof(EmmMsgInformation));
        }
    }

    public class _PdEpsSessionManagement : CodecObject<_PdEpsSessionManagement>
    {
        public _IC_Header Header => Get<_IC_Header>(nameof(Header));

        public class _IC_Header : CodecObject
        {
            public _IC_Default Default => Get<_IC_Default>(nameof(Default));
        }

        public class _IC_Default : CodecObject
        {
            public _IC_Choice Choice => Get<_IC_Choice>(nameof(Choice));
        }

        public class _IC_Choice : CodecChoice
        {
            public _EsmActivateDefaultEpsBearerContextRequest EsmActivateDefaultEpsBearerContextRequest => Get<_EsmActivateDefaultEpsBearerContextRequest>(nameof(EsmActivateDefaultEpsBearerContextRequest));

            public _EsmActivateDefaultEpsBearerContextAccept EsmActivateDefaultEpsBearerContextAccept => Get<_EsmActivateDefaultEpsBearerContextAccept>(nameof(EsmActivateDefaultEpsBearerContextAccept));

            public _EsmActivateDedicatedEpsBearerContextRequest EsmActivateDedicatedEpsBearerContextRequest => Get<_EsmActivateDedicatedEpsBearerContextRequest>(nameof(EsmActivateDedicatedEpsBearerContextRequest));

            public _EsmActivateDedicatedEpsBearerContextAccept EsmActivateDedicatedEpsBearerContextAccept => Get<_EsmActivateDedicatedEpsBearerContextAccept>(nameof(EsmActivateDedicatedEpsBearerContextAccept));

            public _EsmDeactivateEpsBearerContextRequest EsmDeactivateEpsBearerContextRequest => Get<_EsmDeactivateEpsBearerContextRequest>(nameof(EsmDeactivateEpsBearerContextRequest));

            public _EsmDeactivateEpsBearerContextAccept EsmDeactivateEpsBearerContextAccept => Get<_EsmDeactivateEpsBearerContextAccept>(nameof(EsmDeactivateEpsBearerContextAccept));

            public _EsmInformationResponse EsmInformationResponse => Get<_EsmInformationResponse>(nameof(EsmInformationResponse));

            public _EsmPdnConnectivityRequest EsmPdnConnectivityRequest => Get<_EsmPdnConnectivityRequest>(nameof(EsmPdnConnectivityRequest));

            public _EsmPdnDisconnectRequest EsmPdnDisconnectRequest => Get<_EsmPdnDisconnectRequest>(nameof(EsmPdnDisconnectRequest));

            public bool isActive_EsmActivateDefaultEpsBearerContextRequest() => IsActive(nameof(EsmActivateDefaultEpsBearerContextRequest));

            public bool isActive_EsmActivateDefaultEpsBearerContextAccept() => IsActive(nameof(EsmActivateDefaultEpsBearerContextAccept));

            public bool isActive_EsmActivateDedicatedEpsBearerContextRequest() => IsActive(nameof(EsmActivateDedicatedEpsBearerContextRequest));

            public bool isActive_EsmActivateDedicatedEpsBearerContextAccept() => IsActive(nameof(EsmActivateDedicatedEpsBearerContextAccept));

            public bool isActive_EsmDeactivateEpsBearerContextRequest() => IsActive(nameof(EsmDeactivateEpsBearerContextRequest));

            public bool isActive_EsmDeactivateEpsBearerContextAccept() => IsActive(nameof(EsmDeactivateEpsBearerContextAccept));

            public bool isActive_EsmInformationResponse() => IsActive(nameof(EsmInformationResponse));

            public bool isActive_EsmPdnConnectivityRequest() => IsActive(nameof(EsmPdnConnectivityRequest));

            public bool isActive_EsmPdnDisconnectRequest() => IsActive(nameof(EsmPdnDisconnectRequest));
        }
    }

    public class _EmmMsgAttachAccept : CodecObject<_EmmMsgAttachAccept>
    {
        public _IC_EpsNetworkFeatureSupportTLV EpsNetworkFeatureSupportTLV => Get<_IC_EpsNetworkFeatureSupportTLV>(nameof(EpsNetworkFeatureSupportTLV));

        public class _IC_EpsNetworkFeatureSupportTLV : CodecObject
        {
            public _IC_EpsNetworkFeatureSupportLV EpsNetworkFeatureSupportLV => Get<_IC_EpsNetworkFeatureSupportLV>(nameof(EpsNetworkFeatureSupportLV));
        }

        public class _IC_EpsNetworkFeatureSupportLV : CodecObject
        {
            public _IC_R13IEs R13IEs => Get<_IC_R13IEs>(nameof(R13IEs));
        }

        public class _IC_R13IEs : CodecObject
        {
            public CodecInteger RestrictDCNR => Get<CodecInteger>(nameof(RestrictDCNR));
        }
    }

    /// <summary>
    /// In this stub, this class and the other empty message classes below expose no information
    /// elements. Code can test which choice is active but can reach nothing inside the message,
    /// unlike a class generated for the full message, which has a member for each element.
    /// </summary>
    public class _EmmMsgAttachReject : CodecObject<_EmmMsgAttachReject>
    {
    }

    public class _EmmMsgAttachComplete : CodecObject<_EmmMsgAttachComplete>
    {
    }

    public class _EmmMsgAttachRequest : CodecObject<_EmmMsgAttachRequest>
    {
        public _IC_UeNetworkCapabilityLV UeNetworkCapabilityLV => Get<_IC_UeNetworkCapabilityLV>(nameof(UeNetworkCapabilityLV));

        public _IC_EpsMobileStationClassmark2TLV EpsMobileStationClassmark2TLV => Get<_IC_EpsMobileStationClassmark2TLV>(nameof(EpsMobileStationClassmark2TLV));

        public bool isActive_EpsMobileStationClassmark2TLV() => IsActive(nameof(EpsMobileStationClassmark2TLV));

        public class _IC_UeNetworkCapabilityLV : CodecObject
        {
            public _IC_Octet9 Octet9 => Get<_IC_Octet9>(nameof(Octet9));

            public bool isActive_Octet9() => IsActive(nameof(Octet9));
        }

        public class _IC_Octet9 : CodecObject
        {
            public CodecInteger DCNR => Get<CodecInteger>(nameof(DCNR));
        }

        public class _IC_EpsMobileStationClassmark2TLV : CodecObject
        {
            public _IC_MobileStationClassmark2LV MobileStationClassmark2LV => Get<_IC_MobileStationClassmark2LV>(nameof(MobileStationClassmark2LV));
        }

        public class _IC_MobileStationClassmark2LV : CodecObject
        {
            public CodecInteger LcsVaCapability => Get<CodecInteger>(nameof(LcsVaCapability));
        }
    }

    public class _EmmMsgDetachRequest : CodecObject<_EmmMsgDetachRequest>
    {
    }

    public class _EmmMsgDetachAccept : CodecObject<_EmmMsgDetachAccept>
    {
    }

    public class _EmmMsgTrackingAreaUpdateRequest : CodecObject<_EmmMsgTrackingAreaUpdateRequest>
    {
    }

    public class _EmmMsgTrackingAreaUpdateAccept : CodecObject<_EmmMsgTrackingAreaUpdateAccept>
    {
    }

    public class _EmmMsgTrackingAreaUpdateReject : CodecObject<_EmmMsgTrackingAreaUpdateReject>
    {
    }

    public class _EmmMsgIdentityResponse : CodecObject<_EmmMsgIdentityResponse>
    {
    }

    public class _EmmMsgGutiReallocationComplete : CodecObject<_EmmMsgGutiReallocationComplete>
    {
    }

    public class _EmmMsgSecurityModeReject : CodecObject<_EmmMsgSecurityModeReject>
    {
    }

    public class _EmmMsgUplinkNasTransport : CodecObject<_EmmMsgUplinkNasTransport>
    {
    }

    public class _EmmMsgInformation : CodecObject<_EmmMsgInformation>
    {
    }

    public class _EmmMsgServiceRequest : CodecObject<_EmmMsgServiceRequest>
    {
    }

    public class _EsmActivateDefaultEpsBearerContextRequest : CodecObject<_EsmActivateDefaultEpsBearerContextRequest>
    {
    }

    public class _EsmActivateDefaultEpsBearerContextAccept : CodecObject<_EsmActivateDefaultEpsBearerContextAccept>
    {
    }

    public class _EsmActivateDedicatedEpsBearerContextRequest : CodecObject<_EsmActivateDedicatedEpsBearerContextRequest>
    {
    }

    public class _EsmActivateDedicatedEpsBearerContextAccept : CodecObject<_EsmActivateDedicatedEpsBearerContextAccept>
    {
    }

    public class _EsmDeactivateEpsBearerContextRequest : CodecObject<_EsmDeactivateEpsBearerContextRequest>
    {
        public CodecInteger EsmCauseV => Get<CodecInteger>(nameof(EsmCauseV));
    }

    public class _EsmDeactivateEpsBearerContextAccept : CodecObject<_EsmDeactivateEpsBearerContextAccept>
    {
    }

    public class _EsmInformationResponse : CodecObject<_EsmInformationResponse>
    {
    }

    public class _EsmPdnConnectivityRequest : CodecObject<_EsmPdnConnectivityRequest>
    {
    }

    public class _EsmPdnDisconnectRequest : CodecObject<_EsmPdnDisconnectRequest>
    {
    }

    public class _AccessPointNameLV : CodecObject
    {
        /// <summary>The APN octets: each label as a length octet followed by its characters.</summary>
        public class _IC_AccessPointNameLV_AccessPointName : CodecOctetString
        {
        }
    }

    public class _IPv4Address : CodecOctetString
    {
    }

    public class _IPv6Address : CodecOctetString
    {
    }
}
