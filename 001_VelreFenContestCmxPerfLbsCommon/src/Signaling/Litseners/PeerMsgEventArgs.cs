using System;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners
{
    /// <summary>
    /// Container to keep peer messages. This class encapsulates the peer message within its property as described by it.
    /// </summary>
    /// <typeparam name="T">Type of the peer message</typeparam>
    public class PeerMsgEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Constructor for the <see cref="PeerMsgEventArgs{T}"/> class
        /// </summary>
        /// <param name="peerMessage">Peer message </param>
        public PeerMsgEventArgs(T peerMessage)
        {
            // The message is stored as given, with no copy or null check, so handlers see the same
            // instance the listener raised.
            this.PeerMessage = peerMessage;
        }

        /// <summary>
        /// Peer message as described by <paramref name="T"/>
        /// </summary>
        public T PeerMessage { get; }
    }
}
