// Stand-in for the radio test instrument: the RRC and NAS messages of the simulated UE and network, encoded with the codec classes.
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>Builds the messages that go over the air; each method returns the encoded bytes.</summary>
    internal static class SimAir
    {
        private const string AllChannelBandwidths = "1111111111";

        // ---- EPS NAS, uplink (UE to network)

        public static byte[] EpsAttachRequest(SimUeProfile ue)
        {
            var m = mddb_eps_nas_all._EpsL3MessageUser.factory();
            var attach = m.Choice.PdEpsMobilityManagement.Header.Default.Choice.EmmMsgAttachRequest;
            attach.UeNetworkCapabilityLV.Octet9.DCNR.Set(ue.DualConnectivityWithNr ? 1 : 0);
            attach.EpsMobileStationClassmark2TLV.MobileStationClassmark2LV.LcsVaCapability.Set(ue.LcsVaCapability ? 1 : 0);
            return m.ToBytes();
        }

        public static byte[] EpsUplinkEmm(string message)
        {
            var m = mddb_eps_nas_all._EpsL3MessageUser.factory();
            var choice = m.Choice.PdEpsMobilityManagement.Header.Default.Choice;
            switch (message)
            {
                case "DetachRequest":
                    choice.EmmMsgDetachRequest.Activate();
                    break;
                case "DetachAccept":
                    choice.EmmMsgDetachAccept.Activate();
                    break;
                case "TrackingAreaUpdateRequest":
                    choice.EmmMsgTrackingAreaUpdateRequest.Activate();
                    break;
                default:
                    throw new System.ArgumentException("no uplink EMM message " + message, nameof(message));
            }

            return m.ToBytes();
        }

        public static byte[] EpsUplinkEsm(string message)
        {
            var m = mddb_eps_nas_all._EpsL3MessageUser.factory();
            var choice = m.Choice.PdEpsSessionManagement.Header.Default.Choice;
            switch (message)
            {
                case "PdnConnectivityRequest":
                    choice.EsmPdnConnectivityRequest.Activate();
                    break;
                case "ActivateDefaultEpsBearerContextAccept":
                    choice.EsmActivateDefaultEpsBearerContextAccept.Activate();
                    break;
                case "ActivateDedicatedEpsBearerContextAccept":
                    choice.EsmActivateDedicatedEpsBearerContextAccept.Activate();
                    break;
                case "DeactivateEpsBearerContextAccept":
                    choice.EsmDeactivateEpsBearerContextAccept.Activate();
                    break;
                default:
                    throw new System.ArgumentException("no uplink ESM message " + message, nameof(message));
            }

            return m.ToBytes();
        }

        // ---- EPS NAS, downlink (network to UE)

        public static byte[] EpsDownlinkEmm(string message)
        {
            var m = mddb_eps_nas_all._EpsL3Message.factory();
            var choice = m.Choice.PdEpsMobilityManagement.Header.Default.Choice;
            switch (message)
            {
                case "AttachAccept":
                    choice.EmmMsgAttachAccept.EpsNetworkFeatureSupportTLV.EpsNetworkFeatureSupportLV.R13IEs.RestrictDCNR.Set(0);
                    break;
                case "AttachReject":
                    choice.EmmMsgAttachReject.Activate();
                    break;
                case "TrackingAreaUpdateAccept":
                    choice.EmmMsgTrackingAreaUpdateAccept.Activate();
                    break;
                case "DetachRequest":
                    choice.EmmMsgDetachRequest.Activate();
                    break;
                case "DetachAccept":
                    choice.EmmMsgDetachAccept.Activate();
                    break;
                default:
                    throw new System.ArgumentException("no downlink EMM message " + message, nameof(message));
            }

            return m.ToBytes();
        }

        public static byte[] EpsDownlinkEsm(string message, int esmCause = 0)
        {
            var m = mddb_eps_nas_all._EpsL3Message.factory();
            var choice = m.Choice.PdEpsSessionManagement.Header.Default.Choice;
            switch (message)
            {
                case "ActivateDefaultEpsBearerContextRequest":
                    choice.EsmActivateDefaultEpsBearerContextRequest.Activate();
                    break;
                case "ActivateDedicatedEpsBearerContextRequest":
                    choice.EsmActivateDedicatedEpsBearerContextRequest.Activate();
                    break;
                case "DeactivateEpsBearerContextRequest":
                    choice.EsmDeactivateEpsBearerContextRequest.EsmCauseV.Set(esmCause);
                    break;
                default:
                    throw new System.ArgumentException("no downlink ESM message " + message, nameof(message));
            }

            return m.ToBytes();
        }

        // ---- 5GS NAS

        public static byte[] FivegsMm(string message, SimPlmn plmn = null)
        {
            var m = mddb_nas5g._Nas5gL3Message.factory();
            var choice = m.Choice.Pd5gMobilityManagement.Header.Default.Choice;
            switch (message)
            {
                case "RegistrationRequest":
                    choice.Mm5gMsgRegistrationRequest.Activate();
                    break;
                case "RegistrationAccept":
                    var features = choice.Mm5gMsgRegistrationAccept.FiveGSNetworkFeatureSupportTLV.FiveGSNetworkFeatureSupportLV;
                    features.IMSVoPS_3GPP.Set(plmn != null && plmn.ImsVoiceOverPsSupported ? 1 : 0);
                    features.EMC.Set(plmn != null && plmn.EmergencyServicesSupported ? 1 : 0);
                    features.EMF.Set(plmn != null && plmn.EmergencyFallbackSupported ? 1 : 0);
                    features.IWKN26.Set(plmn != null && plmn.InterworkingWithoutN26 ? 1 : 0);
                    break;
                case "RegistrationReject":
                    choice.Mm5gMsgRegistrationReject.Activate();
                    break;
                case "RegistrationComplete":
                    choice.Mm5gMsgRegistrationComplete.Activate();
                    break;
                case "ServiceRequest":
                    choice.Mm5gMsgServiceRequest.Activate();
                    break;
                case "ServiceAccept":
                    choice.Mm5gMsgServiceAccept.Activate();
                    break;
                default:
                    throw new System.ArgumentException("no 5GMM message " + message, nameof(message));
            }

            return m.ToBytes();
        }

        public static byte[] FivegsPduSessionEstablishmentRequest()
        {
            var m = mddb_nas5g._Nas5gL3Message.factory();
            m.Choice.Pd5gSessionManagement.Header.Default.Choice.Sm5gPduSessionEstablishmentRequest.Activate();
            return m.ToBytes();
        }

        // ---- LTE RRC

        public static byte[] LteUeCapabilityInformation(SimUeProfile ue)
        {
            var m = mddb_lterrcasn1._UL_DCCH_Message.factory();
            var containers = m.message.c1.ueCapabilityInformation.criticalExtensions.c1.ueCapabilityInformation_r8.ue_CapabilityRAT_ContainerList;
            containers.setElementCount(2);
            containers.value(0).rat_Type.Set(mddb_lterrcasn1._RAT_Type.eutra);
            containers.value(0).ueCapabilityRAT_Container.Set(EutraCapability(ue));
            containers.value(1).rat_Type.Set(mddb_lterrcasn1._RAT_Type.nr);
            containers.value(1).ueCapabilityRAT_Container.Set(NrCapability(ue));
            return m.ToBytes();
        }

        public static byte[] LteMeasurementReportNr(int rsrpIndex, int rsrqIndex)
        {
            var m = mddb_lterrcasn1._UL_DCCH_Message.factory();
            var neighbours = m.message.c1.measurementReport.criticalExtensions.c1.measurementReport_r8.measResults.measResultNeighCells.measResultNeighCellListNR_r15;
            neighbours.setElementCount(1);
            neighbours.value(0).measResultCell_r15.rsrpResult_r15.Set(rsrpIndex);
            neighbours.value(0).measResultCell_r15.rsrqResult_r15.Set(rsrqIndex);
            return m.ToBytes();
        }

        public static byte[] LteScgFailureInformationNr(int failureType)
        {
            var m = mddb_lterrcasn1._UL_DCCH_Message.factory();
            m.message.messageClassExtension.c2.scgFailureInformationNR_r15.criticalExtensions.c1.scgFailureInformationNR_r15.failureReportSCG_NR_r15.failureType_r15.Set(failureType);
            return m.ToBytes();
        }

        public static byte[] LteRrcConnectionReestablishmentRequest(int cause)
        {
            var m = mddb_lterrcasn1._UL_CCCH_Message.factory();
            m.message.c1.rrcConnectionReestablishmentRequest.criticalExtensions.rrcConnectionReestablishmentRequest_r8.reestablishmentCause.Set(cause);
            return m.ToBytes();
        }

        // ---- NR RRC

        public static byte[] NrUeCapabilityInformation(SimUeProfile ue)
        {
            var m = mddb_nrrrcasn1._UL_DCCH_Message.factory();
            var containers = m.message.c1.ueCapabilityInformation.criticalExtensions.ueCapabilityInformation.ue_CapabilityRAT_ContainerList;
            containers.setElementCount(2);
            containers.value(0).rat_Type.Set(mddb_nrrrcasn1._RAT_Type.nr);
            containers.value(0).ue_CapabilityRAT_Container.Set(NrCapability(ue));
            containers.value(1).rat_Type.Set(mddb_nrrrcasn1._RAT_Type.eutra);
            containers.value(1).ue_CapabilityRAT_Container.Set(EutraCapability(ue));
            return m.ToBytes();
        }

        /// <summary>An RRC reconfiguration adding a data radio bearer (for a new PDU session).</summary>
        public static byte[] NrRrcReconfigurationAddDrb(int drbIdentity)
        {
            var m = mddb_nrrrcasn1._DL_DCCH_Message.factory();
            var drbs = m.message.c1.rrcReconfiguration.criticalExtensions.rrcReconfiguration.radioBearerConfig.drb_ToAddModList;
            drbs.setElementCount(1);
            drbs.value(0).drb_Identity.Set(drbIdentity);
            return m.ToBytes();
        }

        public static byte[] NrRrcReestablishmentRequest(int cause)
        {
            var m = mddb_nrrrcasn1._UL_CCCH_Message.factory();
            m.message.c1.rrcReestablishmentRequest.rrcReestablishmentRequest.reestablishmentCause.Set(cause);
            return m.ToBytes();
        }

        // ---- capability containers

        private static byte[] EutraCapability(SimUeProfile ue)
        {
            var capability = mddb_lterrcasn1._UE_EUTRA_Capability.factory();
            var extension = capability.nonCriticalExtension;
            for (var level = 1; level < 24; level++)
            {
                extension = extension.nonCriticalExtension;
            }

            var nr = extension.irat_ParametersNR_r15;
            if (ue.EnDc)
            {
                nr.en_DC_r15.Set(0);
                var bands = ue.NrBands.ToList();
                nr.supportedBandListEN_DC_r15.setElementCount(bands.Count);
                for (var i = 0; i < bands.Count; i++)
                {
                    nr.supportedBandListEN_DC_r15.value(i).bandNR_r15.Set(bands[i]);
                }
            }
            else
            {
                extension.Activate();
            }

            return capability.ToBytes();
        }

        private static byte[] NrCapability(SimUeProfile ue)
        {
            var capability = mddb_nrrrcasn1._UE_NR_Capability.factory();
            var bands = ue.NrBands.ToList();
            var list = capability.rf_Parameters.supportedBandListNR;
            list.setElementCount(bands.Count);
            for (var i = 0; i < bands.Count; i++)
            {
                list.value(i).bandNR.Set(bands[i]);
                if (bands[i] < 257)
                {
                    var fr1 = list.value(i).channelBWs_DL_v1530.fr1;
                    fr1.scs_15kHz.Set(AllChannelBandwidths);
                    fr1.scs_30kHz.Set(AllChannelBandwidths);
                    fr1.scs_60kHz.Set(AllChannelBandwidths);
                }
            }

            return capability.ToBytes();
        }
    }

    /// <summary>What the simulated UE supports.</summary>
    internal sealed class SimUeProfile
    {
        public bool DualConnectivityWithNr { get; set; } = true;

        public bool LcsVaCapability { get; set; } = true;

        public bool EnDc { get; set; } = true;

        public IReadOnlyCollection<int> NrBands { get; set; } = new[]
        {
            1, 2, 3, 5, 7, 8, 12, 13, 14, 18, 20, 25, 26, 28, 29, 30, 38, 40, 41, 48, 53, 66, 70, 71, 75, 76, 77, 78, 79,
            257, 258, 260, 261,
        };
    }
}
