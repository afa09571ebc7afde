/*
 * Builds a rule request that rewrites the LTE RRCConnectionSetup from an XML template. It sets the
 * dedicated scheduling request PUCCH resource index from the first LTE cell's channel bandwidth
 * and, for TDD cells, the ACK/NACK feedback mode. The result is serialised into MmfRule and
 * applied to all cells in the default mode.
 */
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class DefaultRrcConnectionSetup : IMmfRuleRequest
    {
        public DefaultRrcConnectionSetup(DutAttachProcessHandler dutAttachProcessHandler)
        {
            var xml3 = MmfHelper.LoadXml("Lte_RrcConnectionSetup.xml");
            var codecContext3 = xml3.ToLteRrcAsn1Object() as mddb_lterrcasn1._RRCConnectionSetup;
            if (codecContext3 != null)
            {
                // r3 is the dedicated radio resource configuration of the release 8 branch, which
                // both edits below target.
                var r3 = codecContext3.criticalExtensions.c1.rrcConnectionSetup_r8.radioResourceConfigDedicated;
                r3.physicalConfigDedicated.schedulingRequestConfig.setup.sr_PUCCH_ResourceIndex.set(Fetch_Sr_PUCCH_ResourceIndex(dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Bandwidth));
                if (dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.DuplexingMode == DuplexingMode.Tdd)
                {
                    // Values “0” and “1” shall be used in FDD. Values “0”, “1” and “2” shall be used in TDD.
                    r3.physicalConfigDedicated.pucch_ConfigDedicated.tdd_AckNackFeedbackMode.set(1);
                }
            }

            MmfRule = codecContext3.ToMmfRule(true);
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.AllCells;
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.Default;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }

        /// <summary>
        /// Maps bandwidth to sr_PUCCH_ResourceIndex by exact equality: 1.4 MHz gives 0, 10 MHz
        /// gives 41, and any bandwidth not listed, such as 20 MHz, gives 84.
        /// </summary>
        private static int Fetch_Sr_PUCCH_ResourceIndex(Frequency lteChannelBandwidth)
        {
            return lteChannelBandwidth == 1.4.MHz() ? 0
                   : lteChannelBandwidth == 3d.MHz() ? 10
                   : lteChannelBandwidth == 5d.MHz() ? 20
                   : lteChannelBandwidth == 10d.MHz() ? 41
                   : lteChannelBandwidth == 15d.MHz() ? 62
                   : 84;
        }
    }
}
