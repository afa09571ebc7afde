/*
 * Supplies a rule request with empty rule text and the same Dlr target and Loop mode as the other
 * requests here. A caller can fill MmfRule afterwards through its public setter.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrCrrcUeSchedulerConfigReq : IMmfRuleRequest
    {
        public NrCrrcUeSchedulerConfigReq()
        {
            this.MmfRule = string.Empty;
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }

        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
