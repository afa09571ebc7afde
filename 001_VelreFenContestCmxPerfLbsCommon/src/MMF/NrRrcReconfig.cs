/*
 * Builds an MMF rule that patches the downlink NR RRCReconfiguration message to match a given NR
 * cell. The constructor takes a template message from the codec factory and edits the
 * CellGroupConfig nested in its secondaryCellGroup field by field: the first RLC bearer, common
 * and dedicated serving-cell frequency and search-space settings, contention-free RACH, PUCCH and
 * PUSCH. It then serialises the edited message into MmfRule. SetAggregationLevel applies the same
 * bandwidth-dependent candidate rule to both the common and the dedicated search space. ApplyOn
 * and MmrMode are fixed to downlink before-RRC and UE mode.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;
using System;
using CommonTypes = VelreFen.Contest.CommonTypes;
using Mmf = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    /// <summary>
    /// Class for maniputaling MMF mutation rules in rrc RECONFIGURATION message
    /// </summary>
    public class NrRrcReconfig : IMmfRuleRequest
    {
        public NrRrcReconfig(Signaling.Cell.NR.NrCell nrCell)
        {
            // Edits below address list entries by fixed index (value(0), value(3), value(0) to
            // value(15)), so their effect depends on the template's list layout.
            var rrcc = mddb_nrrrcasn1._RRCReconfiguration.factory();
            if (rrcc != null)
            {
                // The UM bidirectional option of the first bearer's RLC config is deactivated and
                // its am option is filled in instead. sn_FieldLength gets the same codec value 1
                // for both uplink and downlink AM.
                var second = rrcc.criticalExtensions.rrcReconfiguration.secondaryCellGroup.CONTAINING_CellGroupConfig;
                ((mddb_nrrrcasn1.CodecObject)second.rlc_BearerToAddModList.value(0).rlc_Config.um_Bi_Directional).Deactivate();
                var delivery = second.rlc_BearerToAddModList.value(0).rlc_Config.am;
                var ulam_rlc = delivery.ul_AM_RLC;
                ((mddb_nrrrcasn1.CodecObject)ulam_rlc.sn_FieldLength).Set(1);
                ((mddb_nrrrcasn1.CodecObject)ulam_rlc.t_PollRetransmit).Set(15);
                ((mddb_nrrrcasn1.CodecObject)ulam_rlc.pollPDU).Set(18);
                ((mddb_nrrrcasn1.CodecObject)ulam_rlc.pollByte).Set(14);
                ((mddb_nrrrcasn1.CodecObject)ulam_rlc.maxRetxThreshold).Set(5);
                var dlam_rlc = delivery.dl_AM_RLC;
                ((mddb_nrrrcasn1.CodecObject)dlam_rlc.sn_FieldLength).Set(1);
                ((mddb_nrrrcasn1.CodecObject)dlam_rlc.t_Reassembly).Set(16);
                ((mddb_nrrrcasn1.CodecObject)dlam_rlc.t_StatusProhibit).Set(6);
                var sp_cell_config = second.spCellConfig.reconfigurationWithSync.spCellConfigCommon;
                // The candidate counts come from entry 0 of the common search-space list in the
                // initial downlink BWP's common PDCCH config.
                var nr_of_candidates = sp_cell_config.downlinkConfigCommon.initialDownlinkBWP.pdcch_ConfigCommon.setup.commonSearchSpaceList.value(0).nrofCandidates;
                SetAggregationLevel(nrCell, nr_of_candidates);
                // The downlink frequency fields are copied from the cell: SSB channel number, band
                // number, point A carrier offset and point A ARFCN. This keeps the message
                // consistent with the configured cell.
                var downlink = sp_cell_config.downlinkConfigCommon.frequencyInfoDL;
                ((mddb_nrrrcasn1.CodecObject)downlink.absoluteFrequencySSB).Set(nrCell.NrCellArfcn.Ssb.Frequency.GetChannelNumber());
                ((mddb_nrrrcasn1.CodecObject)downlink.frequencyBandList.value(0)).Set(nrCell.CellSettingsCommon.AsNr.Band.BandNumber);
                ((mddb_nrrrcasn1.CodecObject)downlink.scs_SpecificCarrierList.value(0).offsetToCarrier).Set(nrCell.NrCellArfcn.DownlinkPointA.OffsetToCarrier);
                ((mddb_nrrrcasn1.CodecObject)downlink.absoluteFrequencyPointA).Set(nrCell.NrCellArfcn.DownlinkPointA.Arfcn);
                // The same fixed target power of -118 is written again to the dedicated CFRA
                // occasions below, so both RACH configurations carry one value.
                var rach = sp_cell_config.uplinkConfigCommon.initialUplinkBWP.rach_ConfigCommon.setup.rach_ConfigGeneric;
                ((mddb_nrrrcasn1.CodecObject)rach.preambleReceivedTargetPower).Set(-118);
                var uplink = sp_cell_config.uplinkConfigCommon.frequencyInfoUL;
                ((mddb_nrrrcasn1.CodecObject)uplink.frequencyBandList.value(0)).Set(nrCell.CellSettingsCommon.AsNr.Band.BandNumber);
                ((mddb_nrrrcasn1.CodecObject)uplink.scs_SpecificCarrierList.value(0).offsetToCarrier).Set(nrCell.NrCellArfcn.UplinkPointA.OffsetToCarrier);
                ((mddb_nrrrcasn1.CodecObject)uplink.absoluteFrequencyPointA).Set(nrCell.NrCellArfcn.UplinkPointA.Arfcn);
                ((mddb_nrrrcasn1.CodecObject)uplink.p_Max).Set(20);
                // For TDD bands, the uplink point A and band list are deactivated right after
                // being set, so only non-TDD bands keep them. The uplink carrier offset and p_Max
                // stay in every case.
                if (nrCell.CellSettingsCommon.AsNr.Band.DuplexingMode == CommonTypes.DuplexingMode.Tdd)
                {
                    ((mddb_nrrrcasn1.CodecObject)uplink.absoluteFrequencyPointA).Deactivate();
                    ((mddb_nrrrcasn1.CodecObject)uplink.frequencyBandList).Deactivate();
                }
                ((mddb_nrrrcasn1.CodecObject)sp_cell_config.uplinkConfigCommon.initialUplinkBWP.pucch_ConfigCommon.setup.pucch_ResourceCommon).Set(0);
                // The dedicated search space at index 0 gets the same aggregation-level rule as
                // the common one.
                var nr_of_candidates2 = second.spCellConfig.spCellConfigDedicated.initialDownlinkBWP.pdcch_Config.setup.searchSpacesToAddModList.value(0).nrofCandidates;
                SetAggregationLevel(nrCell, nr_of_candidates2);
                // The dedicated uplink config is the parent for all the PUCCH and PUSCH edits that
                // follow.
                var second2 = second.spCellConfig.spCellConfigDedicated.uplinkConfig;

                ((mddb_nrrrcasn1.CodecObject)second2.initialUplinkBWP.pucch_Config.setup.resourceSetToAddModList.value(3).maxPayloadMinus1).Deactivate();

                // The first SSB resource of the contention-free RACH gets the fixed preamble index
                // 8.
                var dif = second.spCellConfig.reconfigurationWithSync.rach_ConfigDedicated.uplink.cfra.resources.ssb.ssb_ResourceList.value(0).ra_PreambleIndex;
                ((mddb_nrrrcasn1.CodecObject)dif).Set(8);
                var setup = second.spCellConfig.reconfigurationWithSync.rach_ConfigDedicated.uplink.cfra.occasions.rach_ConfigGeneric.preambleReceivedTargetPower;
                ((mddb_nrrrcasn1.CodecObject)setup).Set(-118);

                mddb_nrrrcasn1._PUSCH_Config pusch_Config;
                mddb_nrrrcasn1._SRI_PUSCH_PowerControl sriPuschPowerControl;
                // The FR1/FR2 decision is a text test on the band group's name: any name
                // containing FR2 skips the secondHopPRB update. The same test selects
                // dmrs_AdditionalPosition below.
                if (!nrCell.CellSettingsCommon.AsNr.BandGroup.ToString().Contains("FR2"))
                {
                    // secondHopPRB depends on subcarrier spacing: 15 kHz gives 51, 30 kHz gives 23
                    // and 60 kHz gives 10. Any other spacing logs an error and keeps the starting
                    // value 23, so the loop still runs.
                    int secondhopPRB = 23;
                    if (nrCell.CellSettingsCommon.AsNr.Scs == NrSubcarrierSpacing.KHz15)
                    {
                        secondhopPRB = 51;
                    }
                    else if (nrCell.CellSettingsCommon.AsNr.Scs == NrSubcarrierSpacing.KHz30)
                    {
                        secondhopPRB = 23;
                    }
                    else if (nrCell.CellSettingsCommon.AsNr.Scs == NrSubcarrierSpacing.KHz60)
                    {
                        secondhopPRB = 10;
                    }
                    else
                        DslReport.Error($"Invalid Scs{nrCell.CellSettingsCommon.AsNr.Scs}");
                    // All 16 PUCCH resources, indexes 0 to 15, receive the same secondHopPRB. For
                    // example, a 15 kHz FR1 cell writes 51 into each of them.
                    for (int i = 0; i < 16; i++)
                    {
                        var setup2 = second2.initialUplinkBWP.pucch_Config.setup.resourceToAddModList.value(i).secondHopPRB;
                        ((mddb_nrrrcasn1.CodecObject)setup2).Set(secondhopPRB);
                    }
                }
                pusch_Config = second2.initialUplinkBWP.pusch_Config.setup;
                // dmrs_AdditionalPosition is 0 when the band group name contains FR2 and 1
                // otherwise, so an FR1 cell writes 1. After that, all four fields of the first SRI
                // PUSCH power control mapping are set to 0.
                var put = pusch_Config.dmrs_UplinkForPUSCH_MappingTypeA.setup.dmrs_AdditionalPosition;
                ((mddb_nrrrcasn1.CodecObject)put).Set(nrCell.CellSettingsCommon.AsNr.BandGroup.ToString().Contains("FR2") ? 0 : 1);

                // Isue: pusch-Config->sri-PUSCH-PowerControl->sri-P0-PUSCH-AlphaSetId
                sriPuschPowerControl = pusch_Config.pusch_PowerControl.sri_PUSCH_MappingToAddModList.value(0);
                ((mddb_nrrrcasn1.CodecObject)sriPuschPowerControl.sri_PUSCH_PowerControlId).Set(0);
                ((mddb_nrrrcasn1.CodecObject)sriPuschPowerControl.sri_PUSCH_PathlossReferenceRS_Id).Set(0);
                ((mddb_nrrrcasn1.CodecObject)sriPuschPowerControl.sri_P0_PUSCH_AlphaSetId).Set(0);
                ((mddb_nrrrcasn1.CodecObject)sriPuschPowerControl.sri_PUSCH_ClosedLoopIndex).Set(0);

                // This only marks the setup choice of pusch_ServingCellConfig as active; none of
                // its inner fields are edited here.
                second2.pusch_ServingCellConfig.setActive_setup();
            }

            // Serialises the whole message, template values plus every edit above, into the rule
            // text held by MmfRule.
            MmfRule = rrcc.ToMmfRule(false);
            ApplyOn = Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.DlBeforeRrc;
            MmrMode = Mmf.Config.CreateRuleRequest.Types.MmrMode.UeMode;

        }
        public Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }

        /// <summary>
        /// To change aggeration level for phycsical downlink control channel
        /// </summary>
        /// <param name="nrCell">object of NrCell</param>
        /// <param name="nrofCandidates">ASN1 Codec object</param>
        private static void SetAggregationLevel(Signaling.Cell.NR.NrCell nrCell, mddb_nrrrcasn1._SearchSpace._IC_f130_ nrofCandidates)
        {
            ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel1).Set(0);
            ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel2).Set(4);
            ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel4).Set(2);
            ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel8).Set(1);
            ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel16).Set(0);
            // The defaults write 0/4/2/1/0 for levels 1/2/4/8/16. At 5 or 10 MHz, levels 2, 4 and
            // 8 are overwritten with 2, 1 and 0, so a 10 MHz cell ends with 0/2/1/0/0. Every other
            // bandwidth keeps the defaults.
            if (nrCell.CellSettingsCommon.AsNr.Bandwidth == NrChannelBandwidth.MHz5 || nrCell.CellSettingsCommon.AsNr.Bandwidth == NrChannelBandwidth.MHz10)
            {
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel2).Set(2);
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel4).Set(1);
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel8).Set(0);
            }
        }
    }
}
