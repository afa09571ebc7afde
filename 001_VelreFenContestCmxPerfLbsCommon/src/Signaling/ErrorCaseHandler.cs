/*
 * Reacts to unwanted signaling from the device by logging it and ending the current step with an
 * exception. Each handler has the (sender, PeerMsgEventArgs<T>) event-handler shape, rejects null
 * args with ArgumentNullException, reads fields of args.PeerMessage, writes a trace or report
 * entry, and then throws unconditionally. SCG failure, LTE and NR reestablishment requests and EPS
 * bearer deactivation raise TestRecoveryException, while a detach request raises
 * TestAbortException. The class has no fields, so no handler depends on another having run.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using mddb_lterrcasn1;
using m5g = mddb_nrrrcasn1;
using Litseners = VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using ErrorArgs = VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using mddb_eps_nas_all;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    public class ErrorCaseHandler
    {
        public void SCGFailureInformationNR_r15Handler(object sender, Litseners.PeerMsgEventArgs<_SCGFailureInformationNR_r15> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "args is null in ErrorCaseHandler.SCGFailureInformationNR_r15Handler");
            }

            _SCGFailureInformationNR_r15 m = args.PeerMessage;

            // Every link in the chain may be absent; if any is null the type stays null and the
            // interpolated messages below show nothing after "failure type".
            int? scgFaiureType = m.criticalExtensions?.c1?.scgFailureInformationNR_r15?.failureReportSCG_NR_r15?.failureType_r15?.get();
            DslTrace.Error($"SCGFailureInformation received with failure type {scgFaiureType}", "SCGFailureInformationNR_r15Handler");
            // The trace is written first so the failure type is recorded before the throw leaves
            // the handler.
            throw new ErrorArgs.TestRecoveryException($"SCGFailureInformation received with failure type {scgFaiureType}");
        }

        public void HandleRrcConnectionReestablishmentRequest(object sender, Litseners.PeerMsgEventArgs<_RRCConnectionReestablishmentRequest> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "args is null in ErrorCaseHandler.HandleRrcConnectionReestablishmentRequest");
            }

            _RRCConnectionReestablishmentRequest m = args.PeerMessage;

            DslTrace.Information("Device sent RrcConnectionReestablishmentRequest", "HandleRrcConnectionReestablishmentRequest");
            // The LTE cause sits under the r8 critical-extension branch; a missing branch or cause
            // leaves it null and selects the second report.
            int? cause = m.criticalExtensions?.rrcConnectionReestablishmentRequest_r8?.reestablishmentCause?.value;
            if (cause.HasValue)
            {
                DslReport.Error("Device sent RrcConnectionReestablishmentRequest with reestablishmentCause : " + cause);
            }
            else
            {
                DslReport.Error("Device sent RrcConnectionReestablishmentRequest but did not set reestablishmentCause");
            }

            // Thrown after either report branch, so the caller never continues past a
            // reestablishment request.
            throw new ErrorArgs.TestRecoveryException("Device sent RrcConnectionReestablishmentRequest");
        }

        public void HandleRrcReestablishmentRequest(object sender, Litseners.PeerMsgEventArgs<m5g._RRCReestablishmentRequest> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "args is null in ErrorCaseHandler.HandleRrcConnectionReestablishmentRequest");
            }

            m5g._RRCReestablishmentRequest m = args.PeerMessage;

            DslTrace.Information("Device sent RrcConnectionReestablishmentRequest", "HandleRrcReestablishmentRequest");
            // The NR message has no critical-extension wrapper; the cause object is null-checked
            // first so .value is read only when it exists.
            if (m.rrcReestablishmentRequest?.reestablishmentCause != null)
            {
                int? cause = m.rrcReestablishmentRequest?.reestablishmentCause.value;
                DslReport.Error("Device sent RrcConnectionReestablishmentRequest with reestablishmentCause : " + cause);
            }
            else
            {
                DslReport.Error("Device sent RrcReestablishmentRequest but did not set reestablishmentCause");
            }

            throw new ErrorArgs.TestRecoveryException("Device sent RrcReestablishmentRequest");
        }

        public void HandleDeactivateEpsBearer(object sender, Litseners.PeerMsgEventArgs<_EsmDeactivateEpsBearerContextRequest> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "args is null in ErrorCaseHandler.HandleDeactivateEpsBearer");
            }

            _EsmDeactivateEpsBearerContextRequest m = args.PeerMessage;

            // Only the ESM cause is logged; the exception text is the same whatever the cause.
            DslTrace.Error($"EsmDeactivateEpsBearerContextRequest received with cause {m.EsmCauseV}", "HandleDeactivateEpsBearer");
            throw new ErrorArgs.TestRecoveryException("E911 Call Disconnected");
        }

        public void HandleEmmMsgDetachRequest(object sender, Litseners.PeerMsgEventArgs<_EmmMsgDetachRequest> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "args is null in ErrorCaseHandler.HandleDeactivateEpsBearer");
            }
            DslTrace.Error("EmmMsgDetachRequest received from UE", "HandleEmmMsgDetachRequest");
            // Unlike the other handlers this raises TestAbortException rather than
            // TestRecoveryException, and the message body is not read.
            throw new ErrorArgs.TestAbortException("EmmMsgDetachRequest received from UE");
        }
    }
}
