// Stand-in for the device API's data front end (DFA): IMS server control, DNS server and external application control.
using System;
using System.Collections.Generic;
using Rs.Mrt.Common.Data.Imsservercontrol.Ims;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue.Call;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.Simulation;

namespace VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa
{
    public interface IDfaAccess : IDisposable
    {
    }
}

namespace VelreFen.Mrt.DeviceApi.Services.Data.Dns
{
    public interface IDnsServiceService
    {
        void Start();

        void Stop();

        void SetPrimaryServerMode(Rs.Mrt.Data.Dns.ServerMode mode);

        Rs.Mrt.Data.Dns.DnsIpAddresses GetIpAddresses();
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa.Dns
{
    using VelreFen.Mrt.DeviceApi.Services.Data.Dns;
    using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;

    public class DnsConfigurator
    {
        public IDnsServiceService DnsServiceService { get; private set; }

        public void CreateDnsService(IDfaAccess dfaAccess)
        {
            DnsServiceService = SimulatedInstrument.From(dfaAccess).Dns;
        }
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims
{
    using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;

    public interface IImsNetworkConfigurator
    {
        ImsAuthenticationScheme.Types.Enum AuthenticationScheme { get; set; }

        ImsIPSecEncryptionAlgorithm.Types.Enum IpSecEncryptionAlgorithm { get; set; }

        ImsIPSecIntegrityAlgorithm.Types.Enum IpSecIntegrityAlgorithm { get; set; }
    }

    /// <summary>A UE (client) registered at the IMS server.</summary>
    public interface IImsClientConfigurator
    {
        ImsRegistrationState.Types.Enum ImsRegistrationState { get; }

        string UeIpAddress { get; }
    }

    public interface ICallConfigurator
    {
        ImsCallState.Types.Enum CallState { get; }
    }

    public interface IVirtualUeService
    {
        void SetSignallingType(ImsSignallingType.Types.Enum signallingType);
    }

    /// <summary>The IMS server's emulated far end of calls to and from the UE.</summary>
    public interface IVirtualUeConfigurator
    {
        IVirtualUeService VirtualUeService { get; }

        IEnumerable<ICallConfigurator> CallConfigurators { get; }

        /// <summary>The configurator of the call with the given index (0 = the first call of this virtual UE).</summary>
        ICallConfigurator AddCallConfigurator(int callIndex);

        /// <summary>Starts a call from the virtual UE to the UE.</summary>
        ICallConfigurator CreateCall(CreateCallRequest request);

        SequenceState WaitForNextCall(TimeSpan timeout, Action<ICallConfigurator> handler, Func<bool> completionCriteria);

        SequenceState ReleaseCall(int callIndex, ReleaseCallRequest request);
    }

    public interface IImsConfigurator
    {
        IImsNetworkConfigurator NetworkConfigurator { get; }

        IEnumerable<IImsClientConfigurator> ClientConfigurators { get; }

        IReadOnlyList<IVirtualUeConfigurator> VirtualUeConfigurators { get; }

        IVirtualUeConfigurator GetDefaultVirtualUe();

        SequenceState WaitForClient(TimeSpan timeout);
    }

    public class ImsControlServiceConfigurator
    {
        private SimulatedInstrument instrument;

        public IImsConfigurator ImsConfigurator => instrument?.Ims;

        public void CreateImsService(IDfaAccess dfaAccess)
        {
            instrument = SimulatedInstrument.From(dfaAccess);
            instrument.Ims.Create();
        }

        public void Start() => instrument.Ims.Start();

        public void Stop() => instrument.Ims.Stop();
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.DataServices.ExtApp
{
    using VelreFen.Mrt.Data.Externalapplicationcontrol;
    using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;

    public class ExternalApplicationControlConfiguration
    {
        public string Arguments { get; set; }
    }

    /// <summary>Starts and stops an application installed on the instrument.</summary>
    public class ExternalApplicationControlProvider
    {
        private readonly string applicationPath;
        private SimulatedInstrument instrument;

        public ExternalApplicationControlProvider(string applicationPath)
        {
            this.applicationPath = applicationPath;
        }

        public ExternalApplicationControlConfiguration ExternalApplicationControlConfiguration { get; } = new ExternalApplicationControlConfiguration();

        public ExternalApplicationState.Types.Enum State =>
            instrument != null && instrument.IsApplicationRunning(applicationPath)
                ? ExternalApplicationState.Types.Enum.Runningexternal
                : ExternalApplicationState.Types.Enum.Stoppedexternal;

        public void CreateExternalApplicationControlService(IDfaAccess dfaAccess)
        {
            instrument = SimulatedInstrument.From(dfaAccess);
        }

        /// <summary>Starts the application; false if it is not installed or did not start within the timeout (seconds).</summary>
        public bool StartApplication(IDapiServiceProvider dapi, int timeoutSeconds)
        {
            return SimulatedInstrument.From(dapi).StartApplication(applicationPath, ExternalApplicationControlConfiguration.Arguments, TimeSpan.FromSeconds(timeoutSeconds));
        }

        public bool StopApplication(IDapiServiceProvider dapi, int timeoutSeconds)
        {
            return SimulatedInstrument.From(dapi).StopApplication(applicationPath);
        }
    }
}

namespace VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Location
{
    using Rs.Mrt.Testenvironment.Signaling.Location;

    /// <summary>The instrument's location servers (LPP/SUPL endpoints inside the network emulation).</summary>
    public interface ILocationServiceService
    {
        LocationServerList ListLocationServers();

        Rs.Mrt.Common.ResourceName CreateLocationServer();

        void DeleteLocationServer(Rs.Mrt.Common.ResourceName locationServer);
    }
}

namespace Rs.Mrt.Testenvironment.Signaling.Location
{
    using Google.Protobuf.Collections;

    public sealed class LocationServerList
    {
        public RepeatedField<Rs.Mrt.Common.ResourceName> Resources { get; } = new RepeatedField<Rs.Mrt.Common.ResourceName>();

        /// <summary>Size of the message on the wire; 0 when no server is listed.</summary>
        public int CalculateSize()
        {
            var size = 0;
            foreach (var resource in Resources)
            {
                var length = System.Text.Encoding.UTF8.GetByteCount(resource.Value ?? string.Empty);
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeLengthSize(length + 2) + length;
            }

            return size;
        }
    }
}
