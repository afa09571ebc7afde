using RsNrCrrcMMi = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF.FDD
{
    /// <summary>
    /// Mmf rule for NrCrrc.CrrcUeSchedulerConfigReq for FDD frequency bands
    /// </summary>
    public class NrCrrcUeSchedulerConfigReqFdd : IMmfRuleRequest
    {
        #region Constructors
        /// <summary>
        /// The rule is empty, so nothing is replaced until a caller assigns MmfRule; the mode and
        /// direction still default to NotSet and uplink.
        /// </summary>
        public NrCrrcUeSchedulerConfigReqFdd()
        {
            MmfRule = string.Empty;
            ApplyOn = RsNrCrrcMMi.MmrApplyOn.OnUplink;
            MmrMode = RsNrCrrcMMi.MmrMode.NotSet;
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
        /// Mmf rule to set parameters in the NrCrrc.CrrcUeSchedulerConfigReq primitive.
        /// </summary>
        public string MmfRule { get; set; }

        #endregion
    }
}
