/*
 * Supplies a fixed rule request that alters Nas5gAll.Mm5gMsgDlNasTransport from its root with a
 * literal hex replacement, applied on Dlr in Loop mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrPositionReset : IMmfRuleRequest
    {
        public NrPositionReset()
        {
            // The first line names the message to match, and the second line is the action applied
            // to it.
            this.MmfRule = "Nas5gAll.Mm5gMsgDlNasTransport\nalter message fromroot REPLACE 0F8800";
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }

        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
