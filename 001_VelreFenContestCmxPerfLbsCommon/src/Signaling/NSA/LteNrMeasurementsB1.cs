using mddb_lterrcasn1;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.NSA
{
    /// <summary>
    /// Class defines methods to handle Cell Measurement from UE
    /// </summary>
    public class LteNrMeasurementsB1 : ISequenceMachine
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// Constructor for <see cref=" LteNrMeasurementsB1" /> class
        /// </summary>
        /// <param name="commonServiceProvider">Instance of <see cref="ILbsCommonServiceProvider" /></param>
        /// <param name="measReportExpected">flag indicating whether a measurement report is expected or not</param>
        public LteNrMeasurementsB1(ILbsCommonServiceProvider commonServiceProvider, bool measReportExpected = true)
        {
            this.commonServiceProvider = commonServiceProvider;
            this.MeasReportExpected = measReportExpected;
            this.Timeout = 60;
        }

        /// <summary>
        /// The state of the sequence machine.
        /// </summary>
        public SequenceState State { get; private set; }

        /// <summary>
        /// flag indicating whether a measurement report is expected or not
        /// </summary>
        private bool MeasReportExpected { get; }

        /// <summary>
        /// Timeout value in seconds to wait for Measurement Report
        /// </summary>
        private int Timeout { get; }

        /// <summary>
        /// Method to start Cell Measurement.
        /// </summary>
        /// <returns>return verdict as per the outcome of measurement reception.</returns>
        public LbsVerdict StartMeasurement()
        {
            // Subscribe to _MeasurementReport Event
            this.commonServiceProvider.PeerMsgListener.OnMeasurementReport += this.HandleMeasurementReport;

            this.State = SequenceState.Initial;

            this.WaitForMeasReport();

            // UnSubscribe from _MeasurementReport Event
            this.commonServiceProvider.PeerMsgListener.OnMeasurementReport -= this.HandleMeasurementReport;

            // A received report ends the wait in SuccessfulCompleted or FailedCompleted and is
            // judged by the handler. A state still Waiting means no report arrived within the
            // timeout, which passes only when no report was expected.
            return this.State == SequenceState.SuccessfulCompleted ? LbsVerdict.Passed : this.State == SequenceState.Waiting && !this.MeasReportExpected ? LbsVerdict.Passed : LbsVerdict.Failed;
        }

        /// <summary>
        /// method to handle timeout and criteria completion check.
        /// </summary>
        /// <param name="timeout">timeout duration</param>
        /// <param name="completionCriteria">completion criteria</param>
        /// <returns><see cref="bool"/> indicating whether completion criteria was met or not.</returns>
        public bool WaitForCriteriaCompletion(TimeSpan timeout, Func<bool> completionCriteria)
        {
            // This member is part of ISequenceMachine, but this class waits through
            // WaitForMeasReport instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handler for Measurement Report Event
        /// </summary>
        /// <param name="sender">instance of event sender.</param>
        /// <param name="args">instance of sent msg <see cref="PeerMsgEventArgs{T}"/> where T is of type <see cref="_MeasurementReport"/></param>
        private void HandleMeasurementReport(object sender, PeerMsgEventArgs<_MeasurementReport> args)
        {
            // Reports are only judged while waiting. Once the state has left Waiting, later
            // reports are ignored, so the first report decides the verdict.
            if (this.State == SequenceState.Waiting)
            {
                var peerMeasReportMsg = args.PeerMessage;
                DslTrace.Information("Device sent a measurement report");

                // Only the first NR neighbour cell in the list is read. Any missing level in the
                // chain, including an empty or absent NR neighbour list, yields null rather than
                // throwing.
                int? rsrp = peerMeasReportMsg.criticalExtensions?.c1?.measurementReport_r8?.measResults?.measResultNeighCells?
                        .measResultNeighCellListNR_r15?.value(0)
                            ?.measResultCell_r15?
                                .rsrpResult_r15?.value;

                int? rsrq = peerMeasReportMsg.criticalExtensions?.c1?.measurementReport_r8?.measResults?.measResultNeighCells?
                        .measResultNeighCellListNR_r15?.value(0)
                            ?.measResultCell_r15?
                                .rsrqResult_r15?.value;

                if (rsrp is null || rsrq is null)
                {
                    DslReport.Information("Device sent a measurement report but did not reported both RSRP and RSRQ measurements");
                    // A report without both values counts as no usable measurement, so the
                    // expectation is inverted. It fails when a report was expected and passes when
                    // none was.
                    this.State = this.MeasReportExpected ? SequenceState.FailedCompleted : SequenceState.SuccessfulCompleted;
                }
                else
                {
                    DslReport.Information($"Device reported NR cell measurements values as RSRP : {rsrp} and RSRQ {rsrq}");
                    this.State = this.MeasReportExpected ? SequenceState.SuccessfulCompleted : SequenceState.FailedCompleted;
                }
            }
        }

        /// <summary>
        /// Method to handle timeout and criteria completion check.
        /// </summary>
        private void WaitForMeasReport()
        {
            // Waiting must be set before dispatching, since the handler ignores reports in any
            // other state.
            this.State = SequenceState.Waiting;
            var startTime = DateTime.Now;
            DslReport.Information($"Wait {this.Timeout}s for NR Cell Measurement report from UE ...");
            // The wait ends early as soon as the handler moves the state to either completed
            // value. Otherwise it runs the full Timeout seconds, 60 as set in the constructor.
            _ = this.commonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.FromSeconds(this.Timeout), () => this.State is not SequenceState.Initial and not SequenceState.Waiting);
            TimeSpan elapsed = DateTime.Now - startTime;

            DslTrace.Information($"Time taken by dispatcher = {elapsed.Seconds}." + $"{elapsed.Milliseconds.ToString().PadLeft(3, '0')}");
        }
    }
}
