// Stand-in for the instrument's 5GS NAS codec (mddb_nas5g): the 5GS L3 messages the listeners decode and the rules build, the members the code uses.
namespace mddb_nas5g
{
    public class _Nas5gL3Message : CodecObject<_Nas5gL3Message>
    {
        public _IC_Choice Choice => Get<_IC_Choice>(nameof(Choice));

        public class _IC_Choice : CodecChoice
        {
            public _Pd5gMobilityManagement Pd5gMobilityManagement => Get<_Pd5gMobilityManagement>(nameof(Pd5gMobilityManagement));

            public _Pd5gSessionManagement Pd5gSessionManagement => Get<_Pd5gSessionManagement>(nameof(Pd5gSessionManagement));

            public bool isActive_Pd5gMobilityManagement() => IsActive(nameof(Pd5gMobilityManagement));

            public bool isActive_Pd5gSessionManagement() => IsActive(nameof(Pd5gSessionManagement));

            public void setActive_Pd5gMobilityManagement() => Pd5gMobilityManagement.Activate();
        }
    }

    public class _Pd5gMobilityManagement : CodecObject<_Pd5gMobilityManagement>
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
            public _Mm5gMsgRegistrationRequest Mm5gMsgRegistrationRequest => Get<_Mm5gMsgRegistrationRequest>(nameof(Mm5gMsgRegistrationRequest));

            public _Mm5gMsgRegistrationAccept Mm5gMsgRegistrationAccept => Get<_Mm5gMsgRegistrationAccept>(nameof(Mm5gMsgRegistrationAccept));

            public _Mm5gMsgRegistrationComplete Mm5gMsgRegistrationComplete => Get<_Mm5gMsgRegistrationComplete>(nameof(Mm5gMsgRegistrationComplete));

            public _Mm5gMsgRegistrationReject Mm5gMsgRegistrationReject => Get<_Mm5gMsgRegistrationReject>(nameof(Mm5gMsgRegistrationReject));

            public _Mm5gMsgDeregistrationRequestUeOrig Mm5gMsgDeregistrationRequestUeOrig => Get<_Mm5gMsgDeregistrationRequestUeOrig>(nameof(Mm5gMsgDeregistrationRequestUeOrig));

            public _Mm5gMsgDeregistrationAcceptUeOrig Mm5gMsgDeregistrationAcceptUeOrig => Get<_Mm5gMsgDeregistrationAcceptUeOrig>(nameof(Mm5gMsgDeregistrationAcceptUeOrig));

            public _Mm5gMsgDeregistrationRequestUeTerm Mm5gMsgDeregistrationRequestUeTerm => Get<_Mm5gMsgDeregistrationRequestUeTerm>(nameof(Mm5gMsgDeregistrationRequestUeTerm));

            public _Mm5gMsgDeregistrationAcceptUeTerm Mm5gMsgDeregistrationAcceptUeTerm => Get<_Mm5gMsgDeregistrationAcceptUeTerm>(nameof(Mm5gMsgDeregistrationAcceptUeTerm));

            public _Mm5gMsgServiceRequest Mm5gMsgServiceRequest => Get<_Mm5gMsgServiceRequest>(nameof(Mm5gMsgServiceRequest));

            public _Mm5gMsgServiceAccept Mm5gMsgServiceAccept => Get<_Mm5gMsgServiceAccept>(nameof(Mm5gMsgServiceAccept));

            public _Mm5gMsgServiceReject Mm5gMsgServiceReject => Get<_Mm5gMsgServiceReject>(nameof(Mm5gMsgServiceReject));

            public _Mm5gMsgIdentityRequest Mm5gMsgIdentityRequest => Get<_Mm5gMsgIdentityRequest>(nameof(Mm5gMsgIdentityRequest));

            public _Mm5gMsgIdentityResponse Mm5gMsgIdentityResponse => Get<_Mm5gMsgIdentityResponse>(nameof(Mm5gMsgIdentityResponse));

            public _Mm5gMsgAuthenticationRequest Mm5gMsgAuthenticationRequest => Get<_Mm5gMsgAuthenticationRequest>(nameof(Mm5gMsgAuthenticationRequest));

            public _Mm5gMsgAuthenticationResponse Mm5gMsgAuthenticationResponse => Get<_Mm5gMsgAuthenticationResponse>(nameof(Mm5gMsgAuthenticationResponse));

            public _Mm5gMsgSecurityModeCommand Mm5gMsgSecurityModeCommand => Get<_Mm5gMsgSecurityModeCommand>(nameof(Mm5gMsgSecurityModeCommand));

            public _Mm5gMsgSecurityModeComplete Mm5gMsgSecurityModeComplete => Get<_Mm5gMsgSecurityModeComplete>(nameof(Mm5gMsgSecurityModeComplete));

            public _Mm5gMsgSecurityModeReject Mm5gMsgSecurityModeReject => Get<_Mm5gMsgSecurityModeReject>(nameof(Mm5gMsgSecurityModeReject));

            public _Mm5gMsgUlNasTransport Mm5gMsgUlNasTransport => Get<_Mm5gMsgUlNasTransport>(nameof(Mm5gMsgUlNasTransport));

            public _Mm5gMsgDlNasTransport Mm5gMsgDlNasTransport => Get<_Mm5gMsgDlNasTransport>(nameof(Mm5gMsgDlNasTransport));

            public bool isActive_Mm5gMsgRegistrationRequest() => IsActive(nameof(Mm5gMsgRegistrationRequest));

            public bool isActive_Mm5gMsgRegistrationAccept() => IsActive(nameof(Mm5gMsgRegistrationAccept));

            public bool isActive_Mm5gMsgRegistrationComplete() => IsActive(nameof(Mm5gMsgRegistrationComplete));

            public bool isActive_Mm5gMsgRegistrationReject() => IsActive(nameof(Mm5gMsgRegistrationReject));

            public bool isActive_Mm5gMsgDeregistrationRequestUeOrig() => IsActive(nameof(Mm5gMsgDeregistrationRequestUeOrig));

            public bool isActive_Mm5gMsgDeregistrationAcceptUeOrig() => IsActive(nameof(Mm5gMsgDeregistrationAcceptUeOrig));

            public bool isActive_Mm5gMsgDeregistrationRequestUeTerm() => IsActive(nameof(Mm5gMsgDeregistrationRequestUeTerm));

            public bool isActive_Mm5gMsgDeregistrationAcceptUeTerm() => IsActive(nameof(Mm5gMsgDeregistrationAcceptUeTerm));

            public bool isActive_Mm5gMsgServiceRequest() => IsActive(nameof(Mm5gMsgServiceRequest));

            public bool isActive_Mm5gMsgServiceAccept() => IsActive(nameof(Mm5gMsgServiceAccept));

            public bool isActive_Mm5gMsgServiceReject() => IsActive(nameof(Mm5gMsgServiceReject));

            public bool isActive_Mm5gMsgIdentityRequest() => IsActive(nameof(Mm5gMsgIdentityRequest));

            public bool isActive_Mm5gMsgIdentityResponse() => IsActive(nameof(Mm5gMsgIdentityResponse));

            public bool isActive_Mm5gMsgAuthenticationRequest() => IsActive(nameof(Mm5gMsgAuthenticationRequest));

            public bool isActive_Mm5gMsgAuthenticationResponse() => IsActive(nameof(Mm5gMsgAuthenticationResponse));

            public bool isActive_Mm5gMsgSecurityModeCommand() => IsActive(nameof(Mm5gMsgSecurityModeCommand));

            public bool isActive_Mm5gMsgSecurityModeComplete() => IsActive(nameof(Mm5gMsgSecurityModeComplete));

            public bool isActive_Mm5gMsgSecurityModeReject() => IsActive(nameof(Mm5gMsgSecurityModeReject));

            public bool isActive_Mm5gMsgUlNasTransport() => IsActive(nameof(Mm5gMsgUlNasTransport));

            public bool isActive_Mm5gMsgDlNasTransport() => IsActive(nameof(Mm5gMsgDlNasTransport));

            public void setActive_Mm5gMsgSecurityModeCommand() => Mm5gMsgSecurityModeCommand.Activate();
        }
    }

    public class _Pd5gSessionManagement : CodecObject<_Pd5gSessionManagement>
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
            public _Sm5gPduSessionEstablishmentRequest Sm5gPduSessionEstablishmentRequest => Get<_Sm5gPduSessionEstablishmentRequest>(nameof(Sm5gPduSessionEstablishmentRequest));

            public _Sm5gPduSessionEstablishmentReject Sm5gPduSessionEstablishmentReject => Get<_Sm5gPduSessionEstablishmentReject>(nameof(Sm5gPduSessionEstablishmentReject));

            public bool isActive_Sm5gPduSessionEstablishmentRequest() => IsActive(nameof(Sm5gPduSessionEstablishmentRequest));

            public bool isActive_Sm5gPduSessionEstablishmentReject() => IsActive(nameof(Sm5gPduSessionEstablishmentReject));
        }
    }

    public class _Mm5gMsgRegistrationRequest : CodecObject<_Mm5gMsgRegistrationRequest>
    {
    }

    public class _Mm5gMsgRegistrationAccept : CodecObject<_Mm5gMsgRegistrationAccept>
    {
        public _IC_FiveGSNetworkFeatureSupportTLV FiveGSNetworkFeatureSupportTLV => Get<_IC_FiveGSNetworkFeatureSupportTLV>(nameof(FiveGSNetworkFeatureSupportTLV));

        public class _IC_FiveGSNetworkFeatureSupportTLV : CodecObject
        {
            public _IC_FiveGSNetworkFeatureSupportLV FiveGSNetworkFeatureSupportLV => Get<_IC_FiveGSNetworkFeatureSupportLV>(nameof(FiveGSNetworkFeatureSupportLV));
        }

        public class _IC_FiveGSNetworkFeatureSupportLV : CodecObject
        {
            public CodecInteger IMSVoPS_3GPP => Get<CodecInteger>(nameof(IMSVoPS_3GPP));

            public CodecInteger EMC => Get<CodecInteger>(nameof(EMC));

            public CodecInteger EMF => Get<CodecInteger>(nameof(EMF));

            public CodecInteger IWKN26 => Get<CodecInteger>(nameof(IWKN26));
        }
    }

    public class _Mm5gMsgRegistrationComplete : CodecObject<_Mm5gMsgRegistrationComplete>
    {
    }

    public class _Mm5gMsgRegistrationReject : CodecObject<_Mm5gMsgRegistrationReject>
    {
    }

    public class _Mm5gMsgDeregistrationRequestUeOrig : CodecObject<_Mm5gMsgDeregistrationRequestUeOrig>
    {
    }

    public class _Mm5gMsgDeregistrationAcceptUeOrig : CodecObject<_Mm5gMsgDeregistrationAcceptUeOrig>
    {
    }

    public class _Mm5gMsgDeregistrationRequestUeTerm : CodecObject<_Mm5gMsgDeregistrationRequestUeTerm>
    {
    }

    public class _Mm5gMsgDeregistrationAcceptUeTerm : CodecObject<_Mm5gMsgDeregistrationAcceptUeTerm>
    {
    }

    public class _Mm5gMsgServiceRequest : CodecObject<_Mm5gMsgServiceRequest>
    {
    }

    public class _Mm5gMsgServiceAccept : CodecObject<_Mm5gMsgServiceAccept>
    {
    }

    public class _Mm5gMsgServiceReject : CodecObject<_Mm5gMsgServiceReject>
    {
    }

    public class _Mm5gMsgIdentityRequest : CodecObject<_Mm5gMsgIdentityRequest>
    {
    }

    public class _Mm5gMsgIdentityResponse : CodecObject<_Mm5gMsgIdentityResponse>
    {
    }

    public class _Mm5gMsgAuthenticationRequest : CodecObject<_Mm5gMsgAuthenticationRequest>
    {
    }

    public class _Mm5gMsgAuthenticationResponse : CodecObject<_Mm5gMsgAuthenticationResponse>
    {
    }

    public class _Mm5gMsgSecurityModeCommand : CodecObject<_Mm5gMsgSecurityModeCommand>
    {
        public _IC_SelectedEPSNASSecurityAlgorithmsTV SelectedEPSNASSecurityAlgorithmsTV => Get<_IC_SelectedEPSNASSecurityAlgorithmsTV>(nameof(SelectedEPSNASSecurityAlgorithmsTV));

        public class _IC_SelectedEPSNASSecurityAlgorithmsTV : CodecObject
        {
            public CodecInteger EpsCipheringAlgorithm => Get<CodecInteger>(nameof(EpsCipheringAlgorithm));

            public CodecInteger EpsIntegrityAlgorithm => Get<CodecInteger>(nameof(EpsIntegrityAlgorithm));
        }
    }

    public class _Mm5gMsgSecurityModeComplete : CodecObject<_Mm5gMsgSecurityModeComplete>
    {
    }

    public class _Mm5gMsgSecurityModeReject : CodecObject<_Mm5gMsgSecurityModeReject>
    {
    }

    public class _Mm5gMsgUlNasTransport : CodecObject<_Mm5gMsgUlNasTransport>
    {
    }

    public class _Mm5gMsgDlNasTransport : CodecObject<_Mm5gMsgDlNasTransport>
    {
    }

    public class _Sm5gPduSessionEstablishmentRequest : CodecObject<_Sm5gPduSessionEstablishmentRequest>
    {
    }

    public class _Sm5gPduSessionEstablishmentReject : CodecObject<_Sm5gPduSessionEstablishmentReject>
    {
    }

    public enum _EpsCipheringAlgorithm
    {
        EPS_ENCRYPTION_ALGO_EEA2 = 2,
    }

    public enum _EpsIntegrityAlgorithm
    {
        EPS_INTEGRITY_ALGO_EIA2 = 2,
    }
}
