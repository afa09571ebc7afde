/*
 * Builds a rule request for the LTE SecurityModeCommand that sets integrityProtAlgorithm in the
 * release 8 security configuration to 0 on a factory message and serialises that with
 * ToMmfRule(false). It uses the DefaultProtected mode rather than Default, and applies to all
 * cells.
 */
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class SecModeCommand : IMmfRuleRequest
    {
        public SecModeCommand()
        {
            var mddbPacket = mddb_lterrcasn1._SecurityModeCommand.factory();
            mddbPacket.criticalExtensions.c1.securityModeCommand_r8.securityConfigSMC.securityAlgorithmConfig.integrityProtAlgorithm.Set(0); // Deactivating IP as explicitly not supported by the DUT
            MmfRule = mddbPacket.ToMmfRule(false);

            MmrMode = CreateRuleRequest.Types.MmrMode.DefaultProtected;
            ApplyOn = CreateRuleRequest.Types.MmrApplyOn.AllCells;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
