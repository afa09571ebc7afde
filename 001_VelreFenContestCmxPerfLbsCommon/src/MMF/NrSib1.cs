/*
 * Builds an MMF rule that rewrites the downlink NR SIB1 message from a given NR cell's settings
 * and the network deployment option. The constructor takes the codec's SIB1 template and adjusts
 * cell selection, tracking area and RAN area fields, common PDCCH search spaces, downlink and
 * uplink frequency info, RACH target power and paging offset. It then serialises the result into
 * MmfRule. SetAggregationLevel applies one bandwidth-dependent candidate rule to each search space
 * it is given. Under Option2, a second search space and the IMS emergency flag are also edited.
 * ApplyOn and MmrMode are fixed to downlink before-RRC and UE mode.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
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
    /// Class for maniputaling MMF mutation rules in SIB1
    /// </summary>
    public class NrSib1 : IMmfRuleRequest
    {
        /// <summary>
        /// Constructor for NrSib1
        /// </summary>
        /// <param name="nrCell">Nr Cell</param>
        /// <param name="architectureDeployment">Architecture Deployment</param>
        public NrSib1(Signaling.Cell.NR.NrCell nrCell, NetworkArchitectureDeployment architectureDeployment)
        {
            // Every edit below addresses list entries by fixed index, so its effect depends on the
            // template's list layout.
            var sib1 = mddb_nrrrcasn1._SIB1.factory();
            if (sib1 != null)
            {
                // q_RxLevMin is set to -70 only when the band group name does not contain FR2; FR2
                // cells keep the template value. q_QualMin is set and q_RxLevMinSUL removed in
                // every case.
                if (!nrCell.CellSettingsCommon.AsNr.BandGroup.ToString().Contains("FR2"))
                {
                    ((mddb_nrrrcasn1.CodecObject)sib1.cellSelectionInfo.q_RxLevMin).Set(-70);
                }
                ((mddb_nrrrcasn1.CodecObject)sib1.cellSelectionInfo.q_RxLevMinSUL).Deactivate();
                ((mddb_nrrrcasn1.CodecObject)sib1.cellSelectionInfo.q_QualMin).Set(-20);
                ((mddb_nrrrcasn1.CodecObject)sib1.cellAccessRelatedInfo.plmn_IdentityList.value(0).trackingAreaCode).Set("000000000000000000000001");
                ((mddb_nrrrcasn1.CodecObject)sib1.cellAccessRelatedInfo.plmn_IdentityList.value(0).ranac).Set(1);
                // The CORESET zero index is taken from the cell's CoreSet settings, while search
                // space zero is fixed at 0.
                var setup = sib1.servingCellConfigCommon.downlinkConfigCommon.initialDownlinkBWP.pdcch_ConfigCommon.setup;
                ((mddb_nrrrcasn1.CodecObject)setup.controlResourceSetZero).Set(nrCell.NrCellArfcn.CoreSet.CoreSetZeroIndex);
                ((mddb_nrrrcasn1.CodecObject)setup.searchSpaceZero).Set(0);
                var list = setup.commonSearchSpaceList;
                var nrofCandidates = list.value(0).nrofCandidates;
                // Entry 0 of the common search-space list always gets the aggregation rule.
                SetAggregationLevel(nrCell, nrofCandidates);
                // Only Option2 also activates ims_EmergencySupport and edits entry 1 of the same
                // list. Other deployment options leave both as the template has them.
                if (architectureDeployment == NetworkArchitectureDeployment.Option2)
                {
                    //This field has been added as part of Option-2 deployment
                    ((mddb_nrrrcasn1.CodecObject)sib1.ims_EmergencySupport).Activate();
                    var nrofCandidates2 = list.value(1).nrofCandidates;
                    SetAggregationLevel(nrCell, nrofCandidates2);
                }
                var downlinkConfigCommonSIB = sib1.servingCellConfigCommon.downlinkConfigCommon;
                // The downlink edits write the cell's point A carrier offset, the SSB
                // offsetToPointA and the band number. No absolute downlink frequency is written
                // here.
                var downlink = downlinkConfigCommonSIB.frequencyInfoDL;
                ((mddb_nrrrcasn1.CodecObject)downlink.scs_SpecificCarrierList.value(0).offsetToCarrier).Set(nrCell.NrCellArfcn.DownlinkPointA.OffsetToCarrier);
                ((mddb_nrrrcasn1.CodecObject)downlink.offsetToPointA).Set(nrCell.NrCellArfcn.Ssb.OffsetToPointA);
                ((mddb_nrrrcasn1.CodecObject)downlink.frequencyBandList.value(0).freqBandIndicatorNR).Set(nrCell.CellSettingsCommon.AsNr.Band.BandNumber);
                // The uplink fields come from the cell's uplink point A, and p_Max is fixed at 20.
                var uplink = sib1.servingCellConfigCommon.uplinkConfigCommon.frequencyInfoUL;
                ((mddb_nrrrcasn1.CodecObject)uplink.scs_SpecificCarrierList.value(0).offsetToCarrier).Set(nrCell.NrCellArfcn.UplinkPointA.OffsetToCarrier);
                ((mddb_nrrrcasn1.CodecObject)uplink.frequencyBandList.value(0).freqBandIndicatorNR).Set(nrCell.CellSettingsCommon.AsNr.Band.BandNumber);
                ((mddb_nrrrcasn1.CodecObject)uplink.absoluteFrequencyPointA).Set(nrCell.NrCellArfcn.UplinkPointA.Arfcn);
                ((mddb_nrrrcasn1.CodecObject)uplink.p_Max).Set(20);
                // For TDD bands, the uplink point A and band list are deactivated right after
                // being set. The carrier offset and p_Max stay in every case.
                if (nrCell.CellSettingsCommon.AsNr.Band.DuplexingMode == CommonTypes.DuplexingMode.Tdd)
                {
                    ((mddb_nrrrcasn1.CodecObject)uplink.absoluteFrequencyPointA).Deactivate();
                    ((mddb_nrrrcasn1.CodecObject)uplink.frequencyBandList).Deactivate();
                }
                ((mddb_nrrrcasn1.CodecObject)sib1.servingCellConfigCommon.uplinkConfigCommon.initialUplinkBWP.rach_ConfigCommon.setup.rach_ConfigGeneric.preambleReceivedTargetPower).Set(-118);
                ((mddb_nrrrcasn1.CodecObject)downlinkConfigCommonSIB.pcch_Config.nAndPagingFrameOffset.halfT).Set(0);
            }
            // Serialises the edited SIB1, template values plus the edits above, into the rule
            // text. The RACH target power of -118 and halfT paging offset 0 are part of it.
            MmfRule = sib1.ToMmfRule(false);
            ApplyOn = Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.DlBeforeRrc;
            MmrMode = Mmf.Config.CreateRuleRequest.Types.MmrMode.UeMode;
        }

        /// <summary>
        /// Getter and Setter for MMF mode
        /// </summary>
        public Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        /// <summary>
        /// Getter and Setter for applying MMF mutation
        /// </summary>
        public Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        /// <summary>
        /// Getter and Setter for MMF rule string
        /// </summary>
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
            // 8 become 2, 1 and 0, so a 5 MHz cell ends with 0/2/1/0/0.
            if (nrCell.CellSettingsCommon.AsNr.Bandwidth == NrChannelBandwidth.MHz5 || nrCell.CellSettingsCommon.AsNr.Bandwidth == NrChannelBandwidth.MHz10)
            {
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel2).Set(2);
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel4).Set(1);
                ((mddb_nrrrcasn1.CodecObject)nrofCandidates.aggregationLevel8).Set(0);
            }
        }
    }
}
