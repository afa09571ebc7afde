// Stand-in for the device API's message modification framework (MMF): rules that change messages the instrument sends.
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Mrt.DeviceApi.SharedLib.Mmf
{
    /// <summary>A rule: the MMF rule text, the mode and where it applies.</summary>
    public interface IMmfRuleRequest
    {
        CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        string MmfRule { get; set; }
    }

    /// <summary>Names an active rule so it can be deleted.</summary>
    public interface IMmfRuleIdentifier
    {
        int RuleId { get; }
    }

    /// <summary>The instrument's MMF service as the signalling access hands it out.</summary>
    public interface IMmfService
    {
    }

    public interface IMmfConfigurator
    {
        IMmfRuleIdentifier ActivateRule(IMmfRuleRequest rule);

        void DeleteRule(IMmfRuleIdentifier ruleIdentifier);
    }

    public static class MmfFactory
    {
        public static IMmfConfigurator GetMmfConfigurator(IMmfService mmfService)
        {
            return (IMmfConfigurator)mmfService;
        }
    }
}
