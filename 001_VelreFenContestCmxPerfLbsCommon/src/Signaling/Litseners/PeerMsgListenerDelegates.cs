/*
 * Handler signature for peer message events whose arguments carry a payload of type T.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners
{
    public delegate void PeerMsgEventHandler<T>(object sender, PeerMsgEventArgs<T> e);
}
