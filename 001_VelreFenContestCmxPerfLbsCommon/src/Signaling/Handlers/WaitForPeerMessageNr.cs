/*
 * Blocks a caller until one peer message of type T arrives, or throws TestAbortException. The
 * constructor does all the work. It finds by reflection the listener event whose handler type
 * names T and binds its own private PeerMessageHandler to that event. It then pumps events through
 * the synchronous dispatcher until the handler sets Received or the timer runs out. The two
 * classes are the same apart from the listener they watch, PeerMsgListenerNr or PeerMsgListener.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Handlers
{
    using System;
    using System.Linq;
    using System.Reflection;
    using HelperInterfaces;
    using Mrt.DeviceApi.SharedLib.Logging;
    using Litseners;
    using Exception;

    public class WaitForPeerMessageNr<T>
    {
        /// <summary>
        /// Set by PeerMessageHandler and polled as the dispatcher's stop condition, so it is true
        /// whenever the constructor returns.
        /// </summary>
        public bool Received { get; private set; }
        private T PeerMessage { get; set; }
        private Action<T> Analyzer { get; set; }

        public WaitForPeerMessageNr(ILbsCommonServiceProvider commonServiceProvider, int timer = 60)
        {
            Delegate eventHandler;
            // Matches when T's full name appears anywhere in the full name of an event's handler
            // type, as it does when T is a generic argument of that type; the first match in
            // reflection order is taken.
            var peerMessageEvent = commonServiceProvider.PeerMsgListenerNr.GetType().GetEvents()
                                                      .FirstOrDefault(e => (typeof(T).FullName != null) &&
                                                                            (e.EventHandlerType.FullName != null) &&
                                                                            (e.EventHandlerType.FullName.Contains(typeof(T).FullName)));
            if (peerMessageEvent == null)
            {
                throw new TestAbortException("Peer Message Listener doesn't support message of type " + typeof(T).FullName);
            }
            // Looked up by a name string, so renaming PeerMessageHandler makes this null and the
            // constructor aborts.
            var peerMessageHandlerMethod = typeof(WaitForPeerMessageNr<T>).GetMethod("PeerMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance);
            if (peerMessageHandlerMethod != null)
            {
                // Binds the handler to this instance; CreateDelegate throws ArgumentException if
                // the event's delegate signature does not fit (object, PeerMsgEventArgs<T>).
                eventHandler = Delegate.CreateDelegate(peerMessageEvent.EventHandlerType, this, peerMessageHandlerMethod);
            }
            else
            {
                throw new TestAbortException("Method info for Peer Message Listener of type " + typeof(T).FullName + " is null");
            }
            peerMessageEvent.AddEventHandler(commonServiceProvider.PeerMsgListenerNr, eventHandler);

            Received = false;
            // Events are only delivered while the dispatcher runs, so with timer zero or below
            // nothing is pumped and the check below throws unless Received is already true.
            if (timer > 0)
            {
                DslTrace.Information($"Wait {timer}s for {typeof(T).Name} message", $"{this}");
                // Returns as soon as the predicate sees Received true; for example, a message
                // arriving after 3 s ends a 60 s wait early.
                commonServiceProvider.SignalingAccess.DapiSynchronousDispatcher.DispatchEvents(TimeSpan.FromSeconds(timer),
                    () => Received);
            }
            if (!Received)
            {
                throw new TestAbortException("Peer Message of type " + typeof(T).FullName + " not received");
            }
        }

        private void PeerMessageHandler(object sender, PeerMsgEventArgs<T> args)
        {
            // Set first so that the dispatcher's predicate stops the wait on its next check.
            Received = true;
            PeerMessage = args.PeerMessage;
            DslTrace.Information("Received " + PeerMessage.GetType().Name, $"{this}");
            Analyzer?.Invoke(PeerMessage);
        }
    }

    /// <summary>
    /// Follows the same steps as WaitForPeerMessageNr, but subscribes on PeerMsgListener.
    /// </summary>
    public class WaitForPeerMessage<T>
    {
        public bool Received { get; private set; }
        private T PeerMessage { get; set; }
        private Action<T> Analyzer { get; set; }

        public WaitForPeerMessage(ILbsCommonServiceProvider commonServiceProvider, int timer = 60)
        {
            Delegate eventHandler;
            var peerMessageEvent = commonServiceProvider.PeerMsgListener.GetType().GetEvents()
                                                      .FirstOrDefault(e => (typeof(T).FullName != null) &&
                                                                            (e.EventHandlerType.FullName != null) &&
                                                                            (e.EventHandlerType.FullName.Contains(typeof(T).FullName)));
            if (peerMessageEvent == null)
            {
                throw new TestAbortException("Peer Message Listener doesn't support message of type " + typeof(T).FullName);
            }
            var peerMessageHandlerMethod = typeof(WaitForPeerMessage<T>).GetMethod("PeerMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance);
            if (peerMessageHandlerMethod != null)
            {
                eventHandler = Delegate.CreateDelegate(peerMessageEvent.EventHandlerType, this, peerMessageHandlerMethod);
            }
            else
            {
                throw new TestAbortException("Method info for Peer Message Listener of type " + typeof(T).FullName + " is null");
            }
            peerMessageEvent.AddEventHandler(commonServiceProvider.PeerMsgListener, eventHandler);

            Received = false;
            if (timer > 0)
            {
                DslTrace.Information($"Wait {timer}s for {typeof(T).Name} message", $"{this}");
                commonServiceProvider.SignalingAccess.DapiSynchronousDispatcher.DispatchEvents(TimeSpan.FromSeconds(timer),
                    () => Received);
            }
            if (!Received)
            {
                throw new TestAbortException("Peer Message of type " + typeof(T).FullName + " not received");
            }
        }

        private void PeerMessageHandler(object sender, PeerMsgEventArgs<T> args)
        {
            Received = true;
            PeerMessage = args.PeerMessage;
            DslTrace.Information("Received " + PeerMessage.GetType().Name, $"{this}");
            Analyzer?.Invoke(PeerMessage);
        }
    }
}
