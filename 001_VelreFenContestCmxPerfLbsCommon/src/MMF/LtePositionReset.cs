/*
 * Builds one MMF mutation rule for the EPS NAS downlink generic NAS transport message, and sends
 * an LPP message so the rule gets a chance to act. The constructor fills the three IMmfRuleRequest
 * properties with fixed values: a rule text, a downlink before-RRC application point and UE mode.
 * TriggerNasMmf then wraps two fixed byte arrays in an LppContainer and sends it through the UE's
 * NAS transport service. The rule has to be in place before TriggerNasMmf runs.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config;
using Mmf = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    /// <summary>
    /// Class for maniputaling MMF mutation rules in the EPS NAS downlink generic NAS transport message
    /// </summary>
    public class LtePositionReset : IMmfRuleRequest
    {
        public LtePositionReset()
        {
            // The rule text has two newline-separated lines: the message selector, then an action
            // that replaces the whole message from its root with a fixed hex string.
            MmfRule = "EpsNasAll.EmmMsgDownlinkGenericNasTransport\nalter message fromroot REPLACE 0F8800";
            ApplyOn = Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.DlBeforeRrc;
            MmrMode = Mmf.Config.CreateRuleRequest.Types.MmrMode.UeMode;
        }

        public Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }
        public Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }
        public string MmfRule { get; set; }

        public void TriggerNasMmf(ISignalingAccess signalingAccess)
        {
            //calling this function after mmf has been set on testplan just to invalidate the NAS context
            var lppContainer = new LppContainer();
            // Both payloads are fixed literals, copied into protobuf ByteStrings and sent as the
            // EPS LPP variant of SendLppRequest.
            byte[] byteArray = new byte[] { 0x31, 0x30, 0x31, 0x30, 0x00 };
            byte[] byteArray2 = new byte[] { 0x80, 0x08 };
            lppContainer.AdditionalInfo = new BytesValue { Value = Google.Protobuf.ByteString.CopyFrom(byteArray) };
            lppContainer.LppMessage = new BytesValue { Value = Google.Protobuf.ByteString.CopyFrom(byteArray2) };
            var oSendLppRequest = new SendLppRequest { SendEpsLpp = lppContainer };

            // The null-conditional only guards signalingAccess itself. When it is null nothing is
            // sent and no error is raised, while a null further along the chain still throws
            // NullReferenceException.
            signalingAccess?.UeConfigurator.UeInstanceService.GetUeNasContext().NasTransportService.SetLpp(oSendLppRequest);
        }
    }
}
