using mddb_eps_nas_all;

using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;

using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.NSA
{
    /// <summary>
    /// Class to encapsulate methods for sending EMM Detach Request and validating EMM Detach Accept response from UE
    /// </summary>
    public class LteMTDetach
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;
        /// <summary>
        /// The flag is cleared each time a detach request is sent, so each wait needs a new
        /// accept.
        /// </summary>
        private bool receivedEmmDetachAccept;


        /// <summary>
        /// Constructor for class <see cref="LteMTDetach"/>
        /// </summary>
        /// <param name="commonServiceProvider"> instance of <see cref="ILbsCommonServiceProvider"/> </param>
        public LteMTDetach(ILbsCommonServiceProvider commonServiceProvider)
        {
            this.commonServiceProvider = commonServiceProvider;
            this.receivedEmmDetachAccept = false;
        }

        /// <summary>
        /// Method to send EMM Detach Request to UE
        /// </summary>
        /// <param name="waitForDetach">Flag to indicate if this method should wait for UE to respond with EMM Detach accept</param>
        /// <param name="mtDetachCause">Cause code to indicate reason for MT Detach</param>
        /// <returns><see cref="LbsVerdict"/></returns>
        public LbsVerdict SendMtDetach(bool waitForDetach, EmmCause.Types.Enum mtDetachCause = EmmCause.Types.Enum.ReactivationRequired)
        {
            this.receivedEmmDetachAccept = false;
            if (waitForDetach)
            {
                // The handler is only subscribed when waiting is requested. It must be attached
                // before the request is sent, so an accept that arrives quickly is not missed.
                this.commonServiceProvider.PeerMsgListener.OnEmmMsgDetachAccept += EmmDetachAcceptHandler;
            }

            var err = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.SendEmmDetachRequest(mtDetachCause);

            DslTrace.Information($"EMM MT Detach ({mtDetachCause})- ErrorCode {err.Code.Value}");

            // The verdict reflects only whether the request was sent successfully, not whether the
            // UE accepted it.
            return err.Code.Value.Equals(Rs.Mrt.Testenvironment.Signaling.Sri.Common.Result.Types.Type.Success) ? LbsVerdict.Passed : LbsVerdict.Failed;
        }

        /// <summary>
        /// Method to wait for UE to respond with EMM Detach Accept
        /// </summary>
        /// <param name="timer">Time in seconds to wait for EMM Detach Accept</param>
        /// <returns><see cref="LbsVerdict"/></returns>
        public LbsVerdict WaitForEmmDetachAccept(int timer = 5)
        {
            var startTime = DateTime.Now;
            DslTrace.Information($"Wait {timer}s for LTE EmmDetachAccept ...");
            // Dispatching ends early once the handler sets the flag, otherwise after timer
            // seconds.
            this.commonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.FromSeconds(timer), () => this.receivedEmmDetachAccept);
            var elapsed = DateTime.Now - startTime;
            // Only the Seconds component is printed, so a wait of 65.2s would show as 5.200. The
            // milliseconds are padded to three digits, so 7 ms prints as .007.
            DslTrace.Information($"Time taken by dispatcher = {elapsed.Seconds}." + $"{elapsed.Milliseconds.ToString().PadLeft(3, '0')}");
            // Unsubscribing here pairs with the subscription in SendMtDetach when waitForDetach is
            // true. If SendMtDetach ran without waiting, removing a handler that was never added
            // changes nothing.
            this.commonServiceProvider.PeerMsgListener.OnEmmMsgDetachAccept -= this.EmmDetachAcceptHandler;
            return this.receivedEmmDetachAccept ? LbsVerdict.Passed : LbsVerdict.Failed;
        }

        /// <summary>
        /// Handler for EMM Detach Accept event triggered when UE responds with one.
        /// </summary>
        /// <param name="sender">Event originator</param>
        /// <param name="args">Container with peer message as described by <see cref="_EmmMsgDetachAccept"/></param>
        private void EmmDetachAcceptHandler(object sender, PeerMsgEventArgs<_EmmMsgDetachAccept> args)
        {
            DslTrace.Information("Received _EmmMsgDetachAccept");
            this.receivedEmmDetachAccept = true;
        }
    }
}
