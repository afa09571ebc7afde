using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using RsNrCrrcMMi = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF.FDD
{
    /// <summary>
    /// Mmf rule for NrCrrc.CrrcCellResourceAllocationReq for FDD frequency bands
    /// </summary>
    public class NrCrrcCellResourceAllocationReqFdd : IMmfRuleRequest
    {
        #region Constructors

        /// <summary>
        /// Rewrites three random access frequency allocations in the cell resource allocation
        /// request. Each value must stay inside the range given next to it: 0 to 274 for the first
        /// two and 0 to 251 for the third.
        /// </summary>
        public NrCrrcCellResourceAllocationReqFdd()
        {
            // Lines are joined with newlines, and every replace clause except the last ends with a
            // comma.
            MmfRule = "NrCrrc.CrrcCellResourceAllocationReq\n" +
                      "replace value of node #randomAccess/rarConfig/rarAssignment/fixedRaDlAssignmentDci1_0/pdschAssignment/fixedFreqAlloc/freqAlloc with \"239\",\n" +//RnD recommended value, range value[0, 274]
                      "replace value of node #randomAccess/msg3Config/msg3UlGrant/freqRa with \"100\",\n" +//RnD recommended value, range value [0, 274]
                      "replace value of node #randomAccess/msg4Config/msg4Assignment/fixedRaDlAssignmentDci1_0/pdschAssignment/fixedFreqAlloc/freqAlloc with \"72\"";//RnD recommended value, range value [0,251]
        }

        #endregion
        #region Properties

        /// <summary>
        /// Mmr Mode. 
        /// </summary>
        public RsNrCrrcMMi.MmrMode MmrMode { get; set; }

        /// <summary>
        /// Apply On field.
        /// </summary>
        public RsNrCrrcMMi.MmrApplyOn ApplyOn { get; set; }

        /// <summary>
        /// Mmf rule to avoid setting of PRACH resources in the same frequency region as the UL PUSCH data
        /// </summary>
        public string MmfRule { get; set; }

        #endregion
    }
}
