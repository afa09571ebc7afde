// Stand-in for the radio test instrument: one in-process simulation of its cells, core network, IMS and the UE under test.
using System;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    public sealed class SimulatedInstrument : IDapiServiceProvider
    {
        internal SharedLib.SignalingCore.ISignalingAccess SignalingAccess => throw new NotImplementedException();

        internal SharedLib.SignalingExtension.ISignalingAccessWithExtensions SignalingAccessWithExtensions => throw new NotImplementedException();

        internal Services.Data.Dns.IDnsServiceService Dns => throw new NotImplementedException();

        internal SimIms Ims => throw new NotImplementedException();

        internal string SignallingLoggerId => throw new NotImplementedException();

        public ISfaAccess GetSfaAccess(bool reset) => throw new NotImplementedException();

        public IDfaAccess SetupDfa() => throw new NotImplementedException();

        public IDisposable SetTemporaryTimeout(int milliseconds) => throw new NotImplementedException();

        public T GetService<T>(string resourceName) => throw new NotImplementedException();

        internal static SimulatedInstrument From(object handle) => throw new NotImplementedException();

        internal bool IsApplicationRunning(string path) => throw new NotImplementedException();

        internal bool StartApplication(string path, string arguments, TimeSpan timeout) => throw new NotImplementedException();

        internal bool StopApplication(string path) => throw new NotImplementedException();

        internal string WriteSignallingLog(string directory) => throw new NotImplementedException();

        public void PowerUe(bool on) { }

        public string SendAtCommand(string command) { return "OK"; }
    }

    internal abstract class SimIms : SharedLib.DataServices.Dfa.Ims.IImsConfigurator
    {
        public abstract SharedLib.DataServices.Dfa.Ims.IImsNetworkConfigurator NetworkConfigurator { get; }

        public abstract System.Collections.Generic.IEnumerable<SharedLib.DataServices.Dfa.Ims.IImsClientConfigurator> ClientConfigurators { get; }

        public abstract System.Collections.Generic.IReadOnlyList<SharedLib.DataServices.Dfa.Ims.IVirtualUeConfigurator> VirtualUeConfigurators { get; }

        public abstract SharedLib.DataServices.Dfa.Ims.IVirtualUeConfigurator GetDefaultVirtualUe();

        public abstract SharedLib.CommonFramework.SequenceState WaitForClient(TimeSpan timeout);

        internal abstract void Create();

        internal abstract void Start();

        internal abstract void Stop();
    }
}
