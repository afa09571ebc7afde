// Stand-in for the radio test instrument: one in-process simulation of its cells, core network, IMS and the UE under test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Google.Protobuf;
using Rs.Mrt.Common;
using Rs.Mrt.Data.Dns;
using Rs.Mrt.Testenvironment.Signaling.Location;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Services.Data.Dns;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Location;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingExtension;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>
    /// The instrument with the UE under test, in process. Its clock runs only while the test dispatches events
    /// (DispatchEvents and the Wait... calls), so long waits take no wall time. The UE is switched with
    /// <see cref="PowerUe"/> and driven with AT commands (<see cref="SendAtCommand"/>); the Inject... members make
    /// the UE or network produce one error at the next point where it can occur.
    /// </summary>
    public sealed class SimulatedInstrument : IDapiServiceProvider
    {
        /// <summary>Resource name of the location service.</summary>
        public const string LocationServiceName = "//mrt/0/testenvironment/0/signaling/0/location/0";

        private readonly List<string> signallingLog = new List<string>();
        private readonly List<ResourceName> locationServers = new List<ResourceName>();
        private readonly Dictionary<string, string> runningApplications = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Stack<int> timeouts = new Stack<int>();
        private readonly SimSignalingAccess signalingAccess;
        private SimSfaAccess sfa;
        private SimDfaAccess dfa;
        private int locationServerCount;

        public SimulatedInstrument()
        {
            Clock = new SimClock();
            Network = new SimNetwork(this);
            Mmf = new SimMmf(this);
            Ue = new SimUe(this);
            Ims = new SimIms(this);
            Dns = new SimDns(this);
            signalingAccess = new SimSignalingAccess(this);
            timeouts.Push(10000);
        }

        /// <summary>Instrument time since it was created; advances only while events are dispatched.</summary>
        public TimeSpan Now => Clock.Now;

        /// <summary>Whether the UE is registered with the network (EPS attach or 5GS registration).</summary>
        public bool UeRegistered => Ue.EmmRegistered || Ue.MmRegistered;

        /// <summary>How often the UE's positioning information was reset (ETC command or LPP over NAS).</summary>
        public int PositioningResets => Ue.PositioningResets;

        /// <summary>While true, the UE rejects every call the network places to it (ATA does not answer).</summary>
        public bool RejectMtCalls
        {
            get => Ue.RejectMtCalls;
            set => Ue.RejectMtCalls = value;
        }

        /// <summary>While true, the UE never accepts a dedicated EPS bearer (EN-DC bearer, emergency call bearer).</summary>
        public bool DedicatedBearersNeverActive
        {
            get => Ue.DedicatedBearersNeverActive;
            set => Ue.DedicatedBearersNeverActive = value;
        }

        /// <summary>Whether the UE reports EN-DC support (irat-ParametersNR-r15) in its EUTRA capability.</summary>
        public bool UeSupportsEnDc
        {
            get => Ue.Profile.EnDc;
            set => Ue.Profile.EnDc = value;
        }

        /// <summary>The signalling messages and instrument events so far, one line each, with instrument time.</summary>
        public IReadOnlyList<string> SignallingLog => signallingLog.ToList();

        internal SimClock Clock { get; }

        /// <summary>The DAPI call timeout in force (milliseconds).</summary>
        internal int CallTimeout => timeouts.Peek();

        internal SimNetwork Network { get; }

        internal SimMmf Mmf { get; }

        internal SimUe Ue { get; }

        internal SimIms Ims { get; }

        internal IDnsServiceService Dns { get; }

        internal ISignalingAccess SignalingAccess => signalingAccess;

        internal ISignalingAccessWithExtensions SignalingAccessWithExtensions => signalingAccess;

        internal string SignallingLoggerId => sfa != null && !sfa.Disposed ? "signalling-logger-0" : null;

        /// <summary>Switches the UE on or off. On, it registers with the network as soon as a cell of it transmits.</summary>
        public void PowerUe(bool on) => Ue.Power(on);

        /// <summary>An AT command to the UE, answered like a phone: "OK", "NO CARRIER" or "ERROR" (one line, no echo).</summary>
        public string SendAtCommand(string command)
        {
            var text = (command ?? string.Empty).Trim().TrimEnd(';').ToUpperInvariant();
            Log("AT " + text);
            if (text == "AT" || text.StartsWith("ATE", StringComparison.Ordinal))
            {
                return "OK";
            }

            if (text.StartsWith("ATD", StringComparison.Ordinal))
            {
                var number = new string(text.Substring(3).Where(c => char.IsDigit(c) || c == '+' || c == '*' || c == '#').ToArray());
                return number.Length == 0 ? "ERROR" : Ue.Dial(number);
            }

            if (text == "ATA")
            {
                return Ue.Answer();
            }

            if (text == "ATH" || text == "ATH0" || text == "AT+CHUP")
            {
                return Ue.HangUp();
            }

            if (text == "AT+CFUN=1" || text == "AT+CFUN=0")
            {
                Ue.Power(text.EndsWith("1", StringComparison.Ordinal));
                return "OK";
            }

            if (text == "AT+CFUN?")
            {
                return $"+CFUN: {(Ue.Powered ? 1 : 0)}\r\nOK";
            }

            return "ERROR";
        }

        /// <summary>The UE reports a failure of its NR secondary cell group (EN-DC): at once, or when the group is next added.</summary>
        public void InjectScgFailure() => Ue.Arm(SimFault.ScgFailure);

        /// <summary>The UE asks to re-establish its LTE RRC connection: at once, or after its next LTE attach.</summary>
        public void InjectLteRrcReestablishmentRequest() => Ue.Arm(SimFault.LteRrcReestablishment);

        /// <summary>The UE asks to re-establish its NR RRC connection: at once, or after its next NR registration.</summary>
        public void InjectNrRrcReestablishmentRequest() => Ue.Arm(SimFault.NrRrcReestablishment);

        /// <summary>The UE detaches from the EPS: at once, or after its next LTE attach.</summary>
        public void InjectUeDetachRequest() => Ue.Arm(SimFault.UeDetach);

        /// <summary>The network deactivates the bearer of the emergency call (the call drops): at once, or just after the next emergency call connects.</summary>
        public void InjectEmergencyBearerDeactivation() => Ue.Arm(SimFault.EmergencyBearerDeactivation);

        public ISfaAccess GetSfaAccess(bool reset)
        {
            if (sfa != null && !sfa.Disposed && !reset)
            {
                return sfa;
            }

            if (reset)
            {
                Network.Reset("SFA opened with reset");
            }

            sfa = new SimSfaAccess(this);
            return sfa;
        }

        public IDfaAccess SetupDfa()
        {
            if (dfa == null || dfa.Disposed)
            {
                dfa = new SimDfaAccess(this);
            }

            return dfa;
        }

        public IDisposable SetTemporaryTimeout(int milliseconds)
        {
            if (milliseconds <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(milliseconds), milliseconds, "A timeout must be positive");
            }

            timeouts.Push(milliseconds);
            return new TimeoutScope(this);
        }

        public T GetService<T>(string resourceName)
        {
            if (typeof(T) == typeof(ILocationServiceService) && resourceName == LocationServiceName)
            {
                return (T)(object)new SimLocationService(this);
            }

            throw new KeyNotFoundException($"The instrument has no {typeof(T).Name} at '{resourceName}'");
        }

        /// <summary>The instrument behind a handle it gave out.</summary>
        internal static SimulatedInstrument From(object handle)
        {
            switch (handle)
            {
                case SimulatedInstrument instrument:
                    return instrument;
                case SimSfaAccess sfaAccess:
                    return sfaAccess.Instrument;
                case SimDfaAccess dfaAccess:
                    return dfaAccess.Instrument;
                case null:
                    throw new ArgumentNullException(nameof(handle));
                default:
                    throw new ArgumentException($"{handle.GetType().Name} is not a handle of the simulated instrument", nameof(handle));
            }
        }

        /// <summary>An instrument call that blocks for <paramref name="duration"/>; false (nothing done) when that exceeds the call timeout in force.</summary>
        internal bool Spend(TimeSpan duration)
        {
            if (duration.TotalMilliseconds > CallTimeout)
            {
                Log($"call timed out after {CallTimeout} ms");
                return false;
            }

            Clock.Advance(duration);
            return true;
        }

        internal void Log(string line)
        {
            signallingLog.Add(string.Format(CultureInfo.InvariantCulture, "{0,10:0.000} s  {1}", Clock.Now.TotalSeconds, line));
        }

        internal void UplinkEps(byte[] bytes, string what)
        {
            Log("UL EPS NAS " + what);
            Ue.EpsUl.Publish(new EpsUlPeerMsgPub { PeerMsg = Peer(bytes) });
        }

        internal void DownlinkEps(byte[] bytes, string what)
        {
            Log("DL EPS NAS " + what);
            Ue.EpsDl.Publish(new EpsDlPeerMsgPub { PeerMsg = Peer(bytes) });
        }

        internal void UplinkFivegs(byte[] bytes, string what)
        {
            Log("UL 5GS NAS " + what);
            Ue.FivegsUl.Publish(new FivegsUlPeerMsgPub { PeerMsg = Peer(bytes) });
        }

        internal void DownlinkFivegs(byte[] bytes, string what)
        {
            Log("DL 5GS NAS " + what);
            Ue.FivegsDl.Publish(new FivegsDlPeerMsgPub { PeerMsg = Peer(bytes) });
        }

        internal void LteRrc(LteMessageType.Types.Enum type, byte[] bytes, SimCell cell, string what)
        {
            Log("LTE RRC " + what);
            Network.LteEvents.Publish(new LteProtocolEvent
            {
                Message = new LteProtocolEvent.Types.Message { Type = new LteMessageType { Value = type }, Bytes = new BytesValue { Value = ByteString.CopyFrom(bytes) } },
                Cell = new ResourceName { Value = cell?.ResourceName.Value ?? string.Empty },
            });
        }

        internal void NrRrc(NrMessageType.Types.Enum type, byte[] bytes, SimCell cell, string what)
        {
            Log("NR RRC " + what);
            Network.NrEvents.Publish(new NrProtocolEvent
            {
                Message = new NrProtocolEvent.Types.Message { Type = new NrMessageType { Value = type }, Bytes = new BytesValue { Value = ByteString.CopyFrom(bytes) } },
                Cell = new ResourceName { Value = cell?.ResourceName.Value ?? string.Empty },
            });
        }

        internal bool IsApplicationRunning(string path) => path != null && runningApplications.ContainsKey(path);

        internal bool StartApplication(string path, string arguments, TimeSpan timeout)
        {
            if (string.IsNullOrWhiteSpace(path) || timeout <= TimeSpan.Zero)
            {
                return false;
            }

            runningApplications[path] = arguments ?? string.Empty;
            Log($"application {Path.GetFileName(path.Replace('\\', '/'))} started ({arguments})");
            return true;
        }

        internal bool StopApplication(string path)
        {
            if (path == null || !runningApplications.Remove(path))
            {
                return false;
            }

            Log($"application {Path.GetFileName(path.Replace('\\', '/'))} stopped");
            return true;
        }

        /// <summary>Writes the signalling log into the folder; null when the folder does not exist.</summary>
        internal string WriteSignallingLog(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return null;
            }

            var file = Path.Combine(directory, SignallingLoggerId ?? "signalling-logger") + ".log";
            File.WriteAllLines(file, signallingLog);
            return file;
        }

        internal LocationServerList ListLocationServers()
        {
            var list = new LocationServerList();
            list.Resources.AddRange(locationServers);
            return list;
        }

        internal ResourceName CreateLocationServer()
        {
            var server = new ResourceName { Value = $"{LocationServiceName}/server/{locationServerCount++}" };
            locationServers.Add(server);
            Log("location server " + server.Value + " created");
            return server;
        }

        internal void DeleteLocationServer(ResourceName server)
        {
            if (locationServers.RemoveAll(s => s.Value == server?.Value) == 0)
            {
                throw new KeyNotFoundException($"No location server '{server?.Value}'");
            }

            Log("location server " + server.Value + " deleted");
        }

        private static NasPeerMsg Peer(byte[] bytes) => new NasPeerMsg { Bytes = new BytesValue { Value = ByteString.CopyFrom(bytes) } };

        private sealed class TimeoutScope : IDisposable
        {
            private SimulatedInstrument instrument;

            public TimeoutScope(SimulatedInstrument instrument) => this.instrument = instrument;

            public void Dispose()
            {
                if (instrument != null && instrument.timeouts.Count > 1)
                {
                    instrument.timeouts.Pop();
                }

                instrument = null;
            }
        }
    }

    /// <summary>The signalling access of the instrument (UE, core network, dispatcher, MMF, extensions).</summary>
    internal sealed class SimSignalingAccess : ISignalingAccess, ISignalingAccessWithExtensions, IUeConfiguratorExtensions
    {
        private readonly SimulatedInstrument instrument;

        public SimSignalingAccess(SimulatedInstrument instrument) => this.instrument = instrument;

        public IUeConfigurator UeConfigurator => instrument.Ue;

        public ICoreNetworkConfigurator CoreNetworkConfigurator => instrument.Network;

        public IDapiSynchronousDispatcher DapiSynchronousDispatcher => instrument.Clock;

        public IMmfService Mmf => instrument.Mmf;

        IUeConfiguratorExtensions ISignalingAccessWithExtensions.UeConfigurator => this;

        public ErrorCode SendLteRrcConnectionReconfiguration(PeerLocalConfigType.Types.Enum configType) => instrument.Ue.SendLteRrcConnectionReconfiguration();
    }

    /// <summary>The data front end handle; closing it deletes the IMS service and stops the DNS server.</summary>
    internal sealed class SimDfaAccess : IDfaAccess
    {
        public SimDfaAccess(SimulatedInstrument instrument) => Instrument = instrument;

        public SimulatedInstrument Instrument { get; }

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                Instrument.Ims.Delete();
                Instrument.Dns.Stop();
            }
        }
    }

    /// <summary>The DNS server of the emulated network. Its primary addresses are this machine's.</summary>
    internal sealed class SimDns : IDnsServiceService
    {
        private readonly SimulatedInstrument instrument;
        private readonly Lazy<(string V4, string V6)> addresses = new Lazy<(string, string)>(LocalAddresses);

        public SimDns(SimulatedInstrument instrument) => this.instrument = instrument;

        public bool Running { get; private set; }

        public ServerMode.Types.Enum Mode { get; private set; }

        public void Start()
        {
            Running = true;
            instrument.Log($"DNS server started ({Mode})");
        }

        public void Stop()
        {
            if (Running)
            {
                Running = false;
                instrument.Log("DNS server stopped");
            }
        }

        public void SetPrimaryServerMode(ServerMode mode)
        {
            if (Running)
            {
                throw new InvalidOperationException("Stop the DNS server before changing its mode");
            }

            Mode = mode?.Value ?? ServerMode.Types.Enum.External;
        }

        public DnsIpAddresses GetIpAddresses() => new DnsIpAddresses
        {
            PrimaryIpv4Address = new StringUtf8Value { Value = addresses.Value.V4 },
            PrimaryIpv6Address = new StringUtf8Value { Value = addresses.Value.V6 },
        };

        /// <summary>This machine's first IPv4 and IPv6 unicast addresses (loopback if it has none); never the 172.22.1.x test net.</summary>
        private static (string, string) LocalAddresses()
        {
            var unicast = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(a => a.Address))
                .Where(a => !a.ToString().StartsWith("172.22.1.", StringComparison.Ordinal))
                .ToList();
            var v4 = unicast.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
            var v6 = unicast.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6 && !a.IsIPv6LinkLocal) ?? IPAddress.IPv6Loopback;
            return (v4.ToString(), v6.ToString());
        }
    }

    internal sealed class SimLocationService : ILocationServiceService
    {
        private readonly SimulatedInstrument instrument;

        public SimLocationService(SimulatedInstrument instrument) => this.instrument = instrument;

        public LocationServerList ListLocationServers() => instrument.ListLocationServers();

        public ResourceName CreateLocationServer() => instrument.CreateLocationServer();

        public void DeleteLocationServer(ResourceName locationServer) => instrument.DeleteLocationServer(locationServer);
    }
}
