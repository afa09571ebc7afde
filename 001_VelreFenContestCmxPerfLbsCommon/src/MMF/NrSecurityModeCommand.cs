/*
 * Builds a security mode command rule. It first makes the mobility management choice active on a
 * fresh coder, then the security mode command choice. Next it activates the selected EPS
 * algorithms element and sets ciphering to EEA2 and integrity to EIA2. Finally it serializes the
 * message with the Nas5g prefix rewritten to Nas5gAll, targeting Dlr in Loop mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrSecurityModeCommand : IMmfRuleRequest
    {
        public NrSecurityModeCommand()
        {
            var coder = mddb_nas5g._Nas5gL3Message.factory();
            // The outer choice is activated before the inner one, and both come before
            // Mm5gMsgSecurityModeCommand is read below.
            coder.Choice.setActive_Pd5gMobilityManagement();
            coder.Choice.Pd5gMobilityManagement.Header.Default.Choice.setActive_Mm5gMsgSecurityModeCommand();

            var nasSecurityMods = coder.Choice.Pd5gMobilityManagement.Header.Default.Choice.Mm5gMsgSecurityModeCommand;

            // The outer TV element is activated first. Each of its two algorithm fields is then
            // activated and set in turn.
            nasSecurityMods.SelectedEPSNASSecurityAlgorithmsTV.Activate();
            nasSecurityMods.SelectedEPSNASSecurityAlgorithmsTV.EpsCipheringAlgorithm.Activate();
            nasSecurityMods.SelectedEPSNASSecurityAlgorithmsTV.EpsCipheringAlgorithm.Set(mddb_nas5g._EpsCipheringAlgorithm.EPS_ENCRYPTION_ALGO_EEA2);
            nasSecurityMods.SelectedEPSNASSecurityAlgorithmsTV.EpsIntegrityAlgorithm.Activate();
            nasSecurityMods.SelectedEPSNASSecurityAlgorithmsTV.EpsIntegrityAlgorithm.Set(mddb_nas5g._EpsIntegrityAlgorithm.EPS_INTEGRITY_ALGO_EIA2);

            // As in NrRegistrationAccept, every Nas5g in the text becomes Nas5gAll.
            this.MmfRule = nasSecurityMods.ToMmfRule().Replace("Nas5g", "Nas5gAll");
            this.MmrMode = MmrMode.Loop;
            this.ApplyOn = MmrApplyOn.Dlr;
        }
        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
