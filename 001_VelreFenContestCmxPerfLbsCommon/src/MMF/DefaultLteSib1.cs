/*
 * Builds a rule request that rewrites LTE SystemInformationBlockType1 from an XML template. It
 * fills in the PLMN identity from the active SIM card, and the band and duplex settings from the
 * first LTE cell known to the attach handler. All work happens in the constructor: the XML is
 * decoded to an ASN.1 object, edited in place, then serialised with ToMmfRule into MmfRule.
 * ApplyOn and MmrMode are fixed to all cells and the default mode, and the three properties are
 * what IMmfRuleRequest users read after construction.
 */
using System.Linq;
using mddb_lterrcasn1;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CommonTypes;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class DefaultLteSib1 : IMmfRuleRequest
    {
        public DefaultLteSib1(ILbsCommonServiceProvider commonServiceProvider, DutAttachProcessHandler dutAttachProcessHandler)
        {
            var xml1 = MmfHelper.LoadXml("Lte_SystemInformationBlockType1.xml");
            var codecContext1 = xml1.ToLteRrcAsn1Object() as _SystemInformationBlockType1;
            // Each SIM digit string is split into characters so that digit i lands in element i of
            // the first PLMN identity entry; for example an MCC of "123" writes '1', '2' and '3'
            // into elements 0 to 2.
            var mccFromSimCard = commonServiceProvider.DutInformationService.GetActiveSimCard().Mcc.Current.ToCharArray();
            var mncFromSimCard = commonServiceProvider.DutInformationService.GetActiveSimCard().Mnc.Current.ToCharArray();
            // If the XML does not decode to a SystemInformationBlockType1, the cast yields null
            // and every edit below is skipped.
            if (codecContext1 != null)
            {
                for (var i = 0; i < mccFromSimCard.Length; i++)
                {
                    codecContext1.cellAccessRelatedInfo.plmn_IdentityList.value(0).plmn_Identity.mcc.value(i).set(mccFromSimCard[i]);
                }

                // Only as many MNC elements are written as the SIM has digits, so a two-digit MNC
                // sets elements 0 and 1 and leaves any further template element as loaded.
                for (var j = 0; j < mncFromSimCard.Length; j++)
                {
                    codecContext1.cellAccessRelatedInfo.plmn_IdentityList.value(0).plmn_Identity.mnc.value(j).set(mncFromSimCard[j]);
                }

                //Irres #418149 - [_Scell][Lbs] TS36.133_Lbs_9.5.3.2 FAIL - Cell not removed from Scell list by gNB, after MR Switch
                if (dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.BandNumber <= 64)
                {
                    // Band numbers up to 64 fit the base freqBandIndicator field and are written
                    // directly, e.g. band 7 gives 7.
                    codecContext1.freqBandIndicator.set(dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.BandNumber);
                }
                else
                {
                    codecContext1.freqBandIndicator.set(64);  //64 is used as fix upper limit for LTE bands >64
                    // For higher bands the real number goes into freqBandIndicator_v9e0 inside the
                    // late non-critical extension, e.g. band 66 gives 64 in the base field and 66
                    // here.
                    codecContext1.nonCriticalExtension.lateNonCriticalExtension.CONTAINING_SystemInformationBlockType1_v8h0_IEs.nonCriticalExtension.freqBandIndicator_v9e0.set(dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.BandNumber);
                }

                if (dutAttachProcessHandler.LteCell.Values.First().CellSettingsCommon.Band.DuplexingMode == DuplexingMode.Tdd)
                {
                    // tdd_Config is activated before its subframe assignment and special subframe
                    // pattern are set; FDD cells leave it as the template has it.
                    codecContext1.tdd_Config.Activate();
                    codecContext1.tdd_Config.subframeAssignment.set(1);
                    codecContext1.tdd_Config.specialSubframePatterns.set(6);
                }
            }

            // The template-based builders pass true to ToMmfRule, while the builders that start
            // from a factory message pass false.
            MmfRule = codecContext1.ToMmfRule(true);
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.AllCells;
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.Default;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
