// Stand-in for the radio test instrument: its IMS server (registered clients, virtual UEs and their calls).
using System;
using System.Collections.Generic;
using System.Linq;
using Rs.Mrt.Common.Data.Imsservercontrol.Ims;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue.Call;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>The IMS server: the UE registers here, calls go between the UE and a virtual UE (the far end).</summary>
    internal sealed class SimIms : IImsConfigurator, IImsNetworkConfigurator
    {
        private readonly SimulatedInstrument instrument;
        private readonly List<SimImsClient> clients = new List<SimImsClient>();
        private readonly List<SimVirtualUe> virtualUes = new List<SimVirtualUe>();

        public SimIms(SimulatedInstrument instrument) => this.instrument = instrument;

        public bool Created { get; private set; }

        public bool Running { get; private set; }

        public ImsAuthenticationScheme.Types.Enum AuthenticationScheme { get; set; }

        public ImsIPSecEncryptionAlgorithm.Types.Enum IpSecEncryptionAlgorithm { get; set; }

        public ImsIPSecIntegrityAlgorithm.Types.Enum IpSecIntegrityAlgorithm { get; set; }

        public IImsNetworkConfigurator NetworkConfigurator => this;

        public IEnumerable<IImsClientConfigurator> ClientConfigurators => clients.ToList();

        public IReadOnlyList<IVirtualUeConfigurator> VirtualUeConfigurators => virtualUes.ToList();

        public bool IsRegistered => clients.Any(c => c.ImsRegistrationState == ImsRegistrationState.Types.Enum.Registered);

        public void Create()
        {
            if (!Created)
            {
                Created = true;
                Running = true;
                instrument.Log("IMS service created");
            }
        }

        public void Start()
        {
            CheckCreated();
            if (!Running)
            {
                Running = true;
                instrument.Log("IMS service started");
                instrument.Ue.OnImsStarted();
            }
        }

        public void Stop()
        {
            CheckCreated();
            if (Running)
            {
                Running = false;
                clients.Clear();
                foreach (var virtualUe in virtualUes)
                {
                    virtualUe.EndAllCalls();
                }

                instrument.Log("IMS service stopped");
            }
        }

        /// <summary>The IMS service goes with its DFA.</summary>
        public void Delete()
        {
            if (Created)
            {
                Stop();
                Created = false;
                virtualUes.Clear();
                instrument.Log("IMS service deleted");
            }
        }

        public IVirtualUeConfigurator GetDefaultVirtualUe() => DefaultVirtualUe;

        public SimVirtualUe DefaultVirtualUe
        {
            get
            {
                CheckCreated();
                if (virtualUes.Count == 0)
                {
                    virtualUes.Add(new SimVirtualUe(instrument, "virtualue/0"));
                }

                return virtualUes[0];
            }
        }

        public SequenceState WaitForClient(TimeSpan timeout) => instrument.Clock.Wait(timeout, () => IsRegistered, SequenceState.Completed);

        /// <summary>A REGISTER from the UE; accepted while the server runs.</summary>
        public bool Register(string ueIpAddress)
        {
            if (!Running)
            {
                return false;
            }

            clients.Clear();
            clients.Add(new SimImsClient(ueIpAddress));
            instrument.Log($"IMS client {ueIpAddress} registered");
            return true;
        }

        public void Deregister()
        {
            if (clients.Count > 0)
            {
                clients.Clear();
                instrument.Log("IMS client deregistered");
            }
        }

        /// <summary>The address of the registered client, or null.</summary>
        public string RegisteredAddress => clients.FirstOrDefault(c => c.ImsRegistrationState == ImsRegistrationState.Types.Enum.Registered)?.UeIpAddress;

        private void CheckCreated()
        {
            if (!Created)
            {
                throw new InvalidOperationException("No IMS service; create it first");
            }
        }
    }

    internal sealed class SimImsClient : IImsClientConfigurator
    {
        public SimImsClient(string ueIpAddress) => UeIpAddress = ueIpAddress;

        public ImsRegistrationState.Types.Enum ImsRegistrationState => Rs.Mrt.Common.Data.Imsservercontrol.Ims.ImsRegistrationState.Types.Enum.Registered;

        public string UeIpAddress { get; }
    }

    /// <summary>One call between the UE and a virtual UE.</summary>
    internal sealed class SimCall : ICallConfigurator
    {
        public SimCall(bool mobileOriginated, bool emergency)
        {
            MobileOriginated = mobileOriginated;
            Emergency = emergency;
        }

        public bool MobileOriginated { get; }

        public bool Emergency { get; }

        public ImsCallState.Types.Enum CallState { get; set; }

        public bool Ended => CallState == ImsCallState.Types.Enum.Released || CallState == ImsCallState.Types.Enum.RemoteRejected;

        public override string ToString() => CallState.ToString();
    }

    /// <summary>The far end of calls: its current calls are listed by index (ended calls leave the list).</summary>
    internal sealed class SimVirtualUe : IVirtualUeConfigurator, IVirtualUeService
    {
        private readonly SimulatedInstrument instrument;
        private readonly List<SimCall> calls = new List<SimCall>();

        public SimVirtualUe(SimulatedInstrument instrument, string name)
        {
            this.instrument = instrument;
            Name = name;
        }

        public string Name { get; }

        public ImsSignallingType.Types.Enum SignallingType { get; private set; }

        public IVirtualUeService VirtualUeService => this;

        public IEnumerable<ICallConfigurator> CallConfigurators => calls.ToList();

        public void SetSignallingType(ImsSignallingType.Types.Enum signallingType) => SignallingType = signallingType;

        /// <summary>The current call at that index; if there is none yet, a view of whichever call holds that index.</summary>
        public ICallConfigurator AddCallConfigurator(int callIndex)
        {
            return callIndex >= 0 && callIndex < calls.Count ? calls[callIndex] : new CallSlot(this, callIndex);
        }

        public ICallConfigurator CreateCall(CreateCallRequest request)
        {
            var call = new SimCall(false, false);
            calls.Add(call);
            instrument.Log($"IMS {Name}: {request?.CallType?.Value ?? ImsCallType.Types.Enum.Telephony} call to the UE");
            instrument.Ue.OnIncomingCall(call);
            return call;
        }

        public SequenceState WaitForNextCall(TimeSpan timeout, Action<ICallConfigurator> handler, Func<bool> completionCriteria)
        {
            var before = calls.Count;
            return instrument.Clock.Wait(timeout, () =>
            {
                if (handler != null && calls.Count > before)
                {
                    handler(calls[calls.Count - 1]);
                    before = calls.Count;
                }

                return completionCriteria?.Invoke() ?? calls.Any(c => c.CallState == ImsCallState.Types.Enum.CallInProgress);
            }, SequenceState.Completed);
        }

        public SequenceState ReleaseCall(int callIndex, ReleaseCallRequest request)
        {
            if (callIndex < 0 || callIndex >= calls.Count)
            {
                return SequenceState.FailedCompleted;
            }

            var call = calls[callIndex];
            instrument.Log($"IMS {Name}: call {callIndex} released ({request?.Reason})");
            End(call, ImsCallState.Types.Enum.Released);
            instrument.Ue.OnCallEndedByNetwork(call);
            return SequenceState.Successful;
        }

        /// <summary>A call from the UE reaches this virtual UE.</summary>
        public SimCall AddMobileOriginated(bool emergency)
        {
            var call = new SimCall(true, emergency) { CallState = ImsCallState.Types.Enum.CallInProgress };
            calls.Add(call);
            instrument.Log($"IMS {Name}: {(emergency ? "emergency " : string.Empty)}call from the UE");
            return call;
        }

        public void End(SimCall call, ImsCallState.Types.Enum state)
        {
            call.CallState = state;
            calls.Remove(call);
        }

        public void EndAllCalls()
        {
            foreach (var call in calls.ToList())
            {
                End(call, ImsCallState.Types.Enum.Released);
            }
        }

        private sealed class CallSlot : ICallConfigurator
        {
            private readonly SimVirtualUe owner;
            private readonly int index;

            public CallSlot(SimVirtualUe owner, int index)
            {
                this.owner = owner;
                this.index = index;
            }

            public ImsCallState.Types.Enum CallState => index < owner.calls.Count ? owner.calls[index].CallState : ImsCallState.Types.Enum.Idle;

            public override string ToString() => CallState.ToString();
        }
    }
}
