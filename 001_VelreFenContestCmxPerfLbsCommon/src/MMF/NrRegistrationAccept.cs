/*
 * Builds a registration accept rule on a fresh coder. It takes the default
 * Mm5gMsgRegistrationAccept, activates its network feature support element and sets four of its
 * flags. It then serializes only that message to rule text, with Dlr target and Loop mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrRegistrationAccept : IMmfRuleRequest
    {
        public NrRegistrationAccept()
        {
            var coder = mddb_nas5g._Nas5gL3Message.factory();
            var mmRegAccept = coder.Choice.Pd5gMobilityManagement.Header.Default.Choice.Mm5gMsgRegistrationAccept;
            mmRegAccept.FiveGSNetworkFeatureSupportTLV.Activate();

            var networkFeatureSupp = mmRegAccept.FiveGSNetworkFeatureSupportTLV.FiveGSNetworkFeatureSupportLV;
            networkFeatureSupp.IWKN26.Set(0);
            networkFeatureSupp.EMC.Set(0);
            networkFeatureSupp.EMF.Set(1);
            networkFeatureSupp.IMSVoPS_3GPP.Set(1);

            // string.Replace rewrites every occurrence of Nas5g in the generated text, so the
            // message prefix becomes Nas5gAll, matching the fixed rule in NrPositionReset.
            this.MmfRule = mmRegAccept.ToMmfRule().Replace("Nas5g", "Nas5gAll");
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }
        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
