/*
 * Builds a fixed-text rule request that replaces the dlPointAArfcn and ulPointAArfcn values in
 * NrCrrc.CrrcCellConfigReq with the point A Arfcn values of a given NrCell, applied on Dlr in Loop
 * mode.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrCrrcCellConfigReq : IMmfRuleRequest
    {
        public NrCrrcCellConfigReq(NrCell nrCell)
        {
            // nrCell, its NrCellArfcn and both point A objects must be non-null, because they are
            // read here without checks.
            var dlPointAArfcn = nrCell.NrCellArfcn.DownlinkPointA.Arfcn;
            var ulPointAArfcn = nrCell.NrCellArfcn.UplinkPointA.Arfcn;

            // The first line names the message, followed by two replace clauses joined by a comma.
            // Each value is quoted, so an Arfcn of 643334 gives with "643334".
            this.MmfRule = string.Format("NrCrrc.CrrcCellConfigReq\nreplace value of node #cellConfig/dlPointAArfcn with \"{0}\",\nreplace value of node #cellConfig/ulPointAArfcn with \"{1}\"", dlPointAArfcn,
                ulPointAArfcn);
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }

        public MmrMode MmrMode { get; set; }
        public MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }
    }
}
