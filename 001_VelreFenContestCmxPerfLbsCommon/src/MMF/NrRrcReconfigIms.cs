/*
 * Creates a default RRCReconfiguration from its factory and edits its radio bearer and master cell
 * group parts around one data bearer. It then serializes the object to rule text targeting Dlr in
 * Loop mode. If the factory returns null, nothing is assigned, so MmfRule stays null and ApplyOn
 * and MmrMode keep their default values.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrRrcReconfigIms : IMmfRuleRequest
    {
        public NrRrcReconfigIms()
        {
            var rrcReconfiguration = mddb_nrrrcasn1._RRCReconfiguration.factory();
            if (rrcReconfiguration != null)
            {
                var reconfigurationIEs = rrcReconfiguration.criticalExtensions.rrcReconfiguration;
                // The srb list is deactivated, while the first drb entry gets identity 2.
                reconfigurationIEs.radioBearerConfig.srb_ToAddModList.Deactivate();
                reconfigurationIEs.radioBearerConfig.drb_ToAddModList.value(0).drb_Identity.Set(2);
                // The first RLC bearer entry is linked to drb identity 2 below, which is the same
                // value set on the drb list above. If one of these values changes, the other must
                // change with it.
                var rlc_Config = reconfigurationIEs.nonCriticalExtension.masterCellGroup.CONTAINING_CellGroupConfig.rlc_BearerToAddModList.value(0);
                rlc_Config.logicalChannelIdentity.Set(3);
                rlc_Config.servedRadioBearer.drb_Identity.Set(2);
                // The RLC config and then its ul and dl AM parts are activated before their fields
                // are set. Each Set takes a raw field value as written.
                rlc_Config.rlc_Config.Activate();
                rlc_Config.rlc_Config.am.ul_AM_RLC.Activate();
                rlc_Config.rlc_Config.am.ul_AM_RLC.sn_FieldLength.Set(1);
                rlc_Config.rlc_Config.am.ul_AM_RLC.t_PollRetransmit.Set(15);
                rlc_Config.rlc_Config.am.ul_AM_RLC.pollPDU.Set(18);
                rlc_Config.rlc_Config.am.ul_AM_RLC.pollByte.Set(14);
                rlc_Config.rlc_Config.am.ul_AM_RLC.maxRetxThreshold.Set(5);
                rlc_Config.rlc_Config.am.dl_AM_RLC.Activate();
                rlc_Config.rlc_Config.am.dl_AM_RLC.sn_FieldLength.Set(1);
                rlc_Config.rlc_Config.am.dl_AM_RLC.t_Reassembly.Set(16);
                rlc_Config.rlc_Config.am.dl_AM_RLC.t_StatusProhibit.Set(6);

                // ToMmfRule gets false here, while the XML-based factories pass true.
                this.MmfRule = rrcReconfiguration.ToMmfRule(false);
                this.ApplyOn = MmrApplyOn.Dlr;
                this.MmrMode = MmrMode.Loop;
            }
        }
        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
