/*
 * Builds a rule request, written directly as rule text with no codec object, that removes indexes
 * 5 and 4 of ue_CapabilityRequest in the LTE UECapabilityEnquiry, applied to all cells in
 * DefaultProtected mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class UECapabilityDisableNR : IMmfRuleRequest
    {
        public UECapabilityDisableNR()
        {
            // The first line of the string names the message type and the second holds the remove
            // instruction.
            MmfRule = "LteRrcAsn1.UECapabilityEnquiry\nremove index #criticalExtensions/c1/ueCapabilityEnquiry_r8/ue_CapabilityRequest [5,4],";

            MmrMode = CreateRuleRequest.Types.MmrMode.DefaultProtected;
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.AllCells;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
