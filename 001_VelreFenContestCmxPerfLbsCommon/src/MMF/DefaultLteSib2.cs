/*
 * Builds a rule request that rewrites LTE SystemInformationBlockType2 from an XML template,
 * adapting its radio resource configuration to the duplex mode and channel bandwidth of the first
 * LTE cell of the attach handler. The constructor decodes the template and applies TDD-specific
 * PRACH and sounding settings. It then sets the PRACH frequency offset, PUSCH hopping offset and
 * nRB-CQI from three bandwidth lookup helpers and serialises the result into MmfRule. ApplyOn and
 * MmrMode are fixed to all cells and the default mode.
 */
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class DefaultLteSib2 : IMmfRuleRequest
    {
        public DefaultLteSib2(DutAttachProcessHandler dutAttachProcessHandler)
        {
            var xml2 = MmfHelper.LoadXml("Lte_SystemInformationBlockType2.xml");
            var codecContext2 = xml2.ToLteRrcAsn1Object() as mddb_lterrcasn1._SystemInformationBlockType2;
            if (codecContext2 != null)
            {
                var r2 = codecContext2.radioResourceConfigCommon;
                if (dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.DuplexingMode == DuplexingMode.Tdd)
                {
                    // TDD
                    r2.prach_Config.rootSequenceIndex.set(0);
                    r2.prach_Config.prach_ConfigInfo.prach_ConfigIndex.set(51);
                    r2.prach_Config.prach_ConfigInfo.zeroCorrelationZoneConfig.set(4);
                    r2.soundingRS_UL_ConfigCommon.setup.srs_BandwidthConfig.set(4);
                    r2.soundingRS_UL_ConfigCommon.setup.srs_SubframeConfig.set(4); // add (by default srs_SubframeConfig=15, not available in TDD)
                }
                // The bandwidth is read once and reused for the 5 MHz check and all three lookups
                // below.
                var lteChannelBandwidth = dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Bandwidth;
                // For 5 MHz the sounding bandwidth config becomes 3 regardless of duplex mode, so
                // a 5 MHz TDD cell ends with 3 rather than the 4 set just above; this check must
                // stay after the TDD block.
                if (lteChannelBandwidth == ChannelBandwidth.MHz5) //add( #384556-[Lbs][LTE][SPUC] TDD Config 0 with 5MHz channelBW )
                {
                    //prach_ConfigIndex < (sr_BandwidthConfig* 8) + 26 
                    //sr_BandwidthConfig =< 3 for 5MHz BW -> prach_ConfigIndex must be set to min. 26 for 5MHz BW
                    r2.soundingRS_UL_ConfigCommon.setup.srs_BandwidthConfig.set(3);// 0.. 7 for lteChannelWidth==ChannelWidth.MHz10: [0]
                }
                // The three lookups run for every bandwidth and duplex mode, replacing whatever
                // the template held in these fields.
                r2.prach_Config.prach_ConfigInfo.prach_FreqOffset.set(PrachFreqOffset(lteChannelBandwidth));
                r2.pusch_ConfigCommon.pusch_ConfigBasic.pusch_HoppingOffset.set(PuschHoppingOffset(lteChannelBandwidth));
                r2.pucch_ConfigCommon.nRB_CQI.set(NrbCqi(lteChannelBandwidth));
            }

            MmfRule = codecContext2.ToMmfRule(true);
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.AllCells;
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.Default;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }

        /// <summary>
        /// Maps the channel bandwidth to the PRACH frequency offset by exact equality; any
        /// bandwidth other than 1.4, 3, 5, 10 or 15 MHz, such as 20 MHz, falls through to 8.
        /// </summary>
        private static int PrachFreqOffset(Frequency lteChannelBandwidth)
        {
            return lteChannelBandwidth == 1.4.MHz() ? 0
                   : lteChannelBandwidth == 3d.MHz() ? 1
                   : lteChannelBandwidth == 5d.MHz() ? 2
                   : lteChannelBandwidth == 10d.MHz() ? 4
                   : lteChannelBandwidth == 15d.MHz() ? 6
                   : 8;
        }

        /// <summary>
        /// Same pattern for the PUSCH hopping offset: each value is twice the PRACH offset, e.g. 10
        /// MHz gives 4 there and 8 here, with 16 as the fallback.
        /// </summary>
        private static int PuschHoppingOffset(Frequency lteChannelBandwidth)
        {
            return lteChannelBandwidth == 1.4.MHz() ? 0
                   : lteChannelBandwidth == 3d.MHz() ? 2
                   : lteChannelBandwidth == 5d.MHz() ? 4
                   : lteChannelBandwidth == 10d.MHz() ? 8
                   : lteChannelBandwidth == 15d.MHz() ? 12
                   : 16;
        }

        /// <summary>
        /// Follows the PRACH offsets except that 3 MHz also maps to 0; e.g. 15 MHz gives 6 and
        /// unmatched bandwidths give 8.
        /// </summary>
        private static int NrbCqi(Frequency lteChannelBandwidth)
        {
            return lteChannelBandwidth == 1.4.MHz() ? 0
                   : lteChannelBandwidth == 3d.MHz() ? 0
                   : lteChannelBandwidth == 5d.MHz() ? 2
                   : lteChannelBandwidth == 10d.MHz() ? 4
                   : lteChannelBandwidth == 15d.MHz() ? 6
                   : 8;
        }
    }
}
