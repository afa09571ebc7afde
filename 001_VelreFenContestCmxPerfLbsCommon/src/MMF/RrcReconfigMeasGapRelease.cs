/*
 * Builds a rule request for LTE RRCConnectionReconfiguration that releases the measurement gap
 * configuration. An unmodified factory message is serialised with ToMmfRule(false), and a textual
 * instruction is appended that inserts a release node at measConfig/measGapConfig. The rule
 * applies to all cells in the default mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class RrcReconfigMeasGapRelease : IMmfRuleRequest
    {
        public RrcReconfigMeasGapRelease()
        {
            var codecContext = mddb_lterrcasn1._RRCConnectionReconfiguration.factory();

            MmfRule = codecContext.ToMmfRule(false);

            MmfRule += @"insert node release into #criticalExtensions/c1/rrcConnectionReconfiguration_r8/measConfig/measGapConfig";
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.Default;
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.AllCells;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
