// Stand-in for the instrument's device API (DAPI): the handle a test reaches the instrument through.
using System;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;

namespace VelreFen.Mrt.DeviceApi.ServiceProvider
{
    public interface IDapiServiceProvider
    {
        /// <summary>Opens the signalling front end (SFA) of the instrument.</summary>
        ISfaAccess GetSfaAccess(bool reset);

        /// <summary>Opens the data front end (DFA): IMS, DNS and external applications.</summary>
        IDfaAccess SetupDfa();

        /// <summary>Sets the call timeout in milliseconds until the returned object is disposed.</summary>
        IDisposable SetTemporaryTimeout(int milliseconds);

        /// <summary>Looks up a service by its resource name.</summary>
        T GetService<T>(string resourceName);
    }

    /// <summary>Delivers instrument events on the calling thread.</summary>
    public interface IDapiSynchronousDispatcher
    {
        /// <summary>
        /// Delivers pending events for at most <paramref name="timeout"/> (instrument time), checking
        /// <paramref name="stop"/> before each event. Returns whether <paramref name="stop"/> became true.
        /// </summary>
        bool DispatchEvents(TimeSpan timeout, Func<bool> stop);
    }
}
