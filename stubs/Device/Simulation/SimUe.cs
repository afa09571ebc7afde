// Stand-in for the radio test instrument: the simulated UE under test (attach, registration, bearers, PDU sessions, EN-DC, calls, faults) and its NAS/AS contexts.
using System;
using System.Collections.Generic;
using System.Linq;
using Rs.Mrt.Common;
using Rs.Mrt.Common.Data.Imsservercontrol.Ims;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Ue.Config;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Nas.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Ue.Nas;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    internal enum SimRat
    {
        None,
        Lte,
        Nr,
    }

    /// <summary>Errors the simulated UE or network can be made to produce once (see SimulatedInstrument).</summary>
    internal enum SimFault
    {
        ScgFailure,
        LteRrcReestablishment,
        NrRrcReestablishment,
        UeDetach,
        EmergencyBearerDeactivation,
    }

    internal sealed class SimDedicatedBearer : IEpsDedicatedBearerConfigurator
    {
        public int Ebi { get; set; }

        public EpsQci.Types.Enum EpsQci { get; set; }

        public EpsBearerStatus.Types.Enum EpsBearerStatus { get; set; }

        public bool Emergency { get; set; }
    }

    internal sealed class SimDefaultBearer : IEpsDefaultBearerConfigurator
    {
        private readonly SimClock clock;

        public SimDefaultBearer(SimClock clock) => this.clock = clock;

        public int Ebi { get; set; }

        public string Apn { get; set; }

        public EpsQci.Types.Enum Qci { get; set; }

        public string Ip4 { get; set; }

        public string Ip6 { get; set; }

        public EpsBearerStatus.Types.Enum EpsBearerStatus { get; set; }

        public List<SimDedicatedBearer> Dedicated { get; } = new List<SimDedicatedBearer>();

        public IEnumerable<IEpsDedicatedBearerConfigurator> DedicatedBearerConfigurators => Dedicated.ToList();

        public SequenceState State => EpsBearerStatus == Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.EpsBearerStatus.Types.Enum.ACTIVE ? SequenceState.Successful : SequenceState.Waiting;

        public bool WaitForCriteriaCompletion(TimeSpan timeout, Func<bool> completionCriteria) => clock.DispatchEvents(timeout, completionCriteria);
    }

    internal sealed class SimPduSession : IFiveGsPduSessionConfigurator
    {
        public int Id { get; set; }

        public string Dnn { get; set; }

        public string Ip4 { get; set; }

        public string Ip6 { get; set; }

        public FivegsPduSessionStatus.Types.Enum FivegsPduSessionStatus { get; set; }
    }

    /// <summary>
    /// The UE: it camps on a running cell when powered, attaches (LTE) or registers (NR SA), brings up its default
    /// bearers / PDU sessions and its IMS registration, answers the network's procedures and makes and takes calls.
    /// Every step is an event in instrument time; a step of a procedure the UE has left (coverage lost, power off) is dropped.
    /// </summary>
    internal sealed class SimUe : IUeConfigurator, IUeInstanceService, IUeNasContextService, IUeNasContextConfigurator,
        IUeAsContextConfigurator, IConnectionControlService, IEtcService, INasTransportService, ISm5gService, IEsmService
    {
        private readonly SimulatedInstrument instrument;
        private readonly HashSet<SimFault> armedFaults = new HashSet<SimFault>();
        private int generation;
        private int nextAddress = 2;

        public SimUe(SimulatedInstrument instrument) => this.instrument = instrument;

        public SimUeProfile Profile { get; } = new SimUeProfile();

        public bool Powered { get; private set; }

        public SimRat Rat { get; private set; }

        public SimLteCell LteCell { get; private set; }

        public SimNrCell NrCell { get; private set; }

        public bool EmmRegistered { get; private set; }

        public bool MmRegistered { get; private set; }

        public bool NsaDeployed { get; private set; }

        public bool RejectMtCalls { get; set; }

        public bool DedicatedBearersNeverActive { get; set; }

        public int PositioningResets { get; private set; }

        public List<SimDefaultBearer> DefaultBearers { get; } = new List<SimDefaultBearer>();

        public List<SimPduSession> PduSessions { get; } = new List<SimPduSession>();

        public SimCall ActiveCall { get; private set; }

        public SimCall IncomingCall { get; private set; }

        public SimStream<EpsDlPeerMsgPub> EpsDl { get; } = new SimStream<EpsDlPeerMsgPub>();

        public SimStream<EpsUlPeerMsgPub> EpsUl { get; } = new SimStream<EpsUlPeerMsgPub>();

        public SimStream<FivegsDlPeerMsgPub> FivegsDl { get; } = new SimStream<FivegsDlPeerMsgPub>();

        public SimStream<FivegsUlPeerMsgPub> FivegsUl { get; } = new SimStream<FivegsUlPeerMsgPub>();

        public SimStream<EmmAttachPub> EmmAttach { get; } = new SimStream<EmmAttachPub>();

        private bool Registering { get; set; }

        private bool PendingEmergencyFallback { get; set; }

        private SimClock Clock => instrument.Clock;

        private SimNetwork Network => instrument.Network;

        // ---------------------------------------------------------------- handles of the device API

        public IUeInstanceService UeInstanceService => this;

        public IUeNasContextConfigurator UeNasContextConfigurator => this;

        public IUeAsContextConfigurator UeAsContextConfigurator => this;

        public IConnectionControlService ConnectionControlService => this;

        public IUeNasContextService GetUeNasContext() => this;

        IPubSubService<EpsDlPeerMsgPub> IUeNasContextService.EpsDlPeerMsgService => EpsDl;

        IPubSubService<EpsUlPeerMsgPub> IUeNasContextService.EpsUlPeerMsgService => EpsUl;

        IPubSubService<FivegsDlPeerMsgPub> IUeNasContextService.FivegsDlPeerMsgService => FivegsDl;

        IPubSubService<FivegsUlPeerMsgPub> IUeNasContextService.FivegsUlPeerMsgService => FivegsUl;

        public IEtcService EtcService => this;

        public INasTransportService NasTransportService => this;

        public ISm5gService Sm5gService => this;

        public IEsmService EsmService => this;

        public IEnumerable<IEpsDefaultBearerConfigurator> EpsDefaultBearerConfigurators => DefaultBearers.ToList();

        public IEnumerable<IFiveGsPduSessionConfigurator> FiveGsPduSessionConfigurators => PduSessions.ToList();

        // ---------------------------------------------------------------- waits

        public SequenceState WaitForAttach(TimeSpan timeout) => Clock.Wait(timeout, () => EmmRegistered);

        public SequenceState WaitForAttach(TimeSpan timeout, Action<EmmAttachPub> handler, Func<bool> completionCriteria)
        {
            using (handler == null ? null : EmmAttach.Subscribe(handler))
            {
                return Clock.Wait(timeout, completionCriteria ?? (() => EmmRegistered));
            }
        }

        public SequenceState WaitForDefaultBearerActivation(int epsBearerId, TimeSpan timeout, Action<IEpsDefaultBearerConfigurator> handler, Func<bool> completionCriteria)
        {
            var seen = new HashSet<SimDefaultBearer>();
            return Clock.Wait(timeout, () =>
            {
                foreach (var bearer in DefaultBearers.Where(b => b.EpsBearerStatus == EpsBearerStatus.Types.Enum.ACTIVE && seen.Add(b)))
                {
                    handler?.Invoke(bearer);
                }

                return completionCriteria?.Invoke()
                       ?? DefaultBearers.Any(b => b.Ebi == epsBearerId && b.EpsBearerStatus == EpsBearerStatus.Types.Enum.ACTIVE);
            });
        }

        public SequenceState WaitForRegister(TimeSpan timeout) => Clock.Wait(timeout, () => MmRegistered);

        public SequenceState WaitForPduSessionActivation(string dataNetworkName, TimeSpan timeout, Action<IFiveGsPduSessionConfigurator> handler, Func<bool> completionCriteria)
        {
            var seen = new HashSet<SimPduSession>();
            return Clock.Wait(timeout, () =>
            {
                foreach (var session in PduSessions.Where(s => s.FivegsPduSessionStatus == FivegsPduSessionStatus.Types.Enum.ACTIVE && seen.Add(s)))
                {
                    handler?.Invoke(session);
                }

                return completionCriteria?.Invoke()
                       ?? PduSessions.Any(s => s.Dnn == dataNetworkName && s.FivegsPduSessionStatus == FivegsPduSessionStatus.Types.Enum.ACTIVE);
            });
        }

        public SequenceState WaitForNsaDeployment(TimeSpan timeout, Func<bool> completionCriteria) =>
            Clock.Wait(timeout, () => NsaDeployed && (completionCriteria?.Invoke() ?? true));

        // ---------------------------------------------------------------- power, coverage, faults

        public void Power(bool on)
        {
            if (on == Powered)
            {
                return;
            }

            if (on)
            {
                Powered = true;
                instrument.Log("UE powered on");
                TryCamp();
                return;
            }

            if (Rat == SimRat.Lte && EmmRegistered && LteCell.Started)
            {
                var detach = SimAir.EpsUplinkEmm("DetachRequest");
                Clock.After(0.05, "UE switch-off detach", () => instrument.UplinkEps(detach, "EMM DetachRequest (switch off)"));
            }

            Powered = false;
            LeaveNetwork("UE powered off");
        }

        public void Arm(SimFault fault)
        {
            armedFaults.Add(fault);
            instrument.Log($"fault armed: {fault}");
            switch (fault)
            {
                case SimFault.ScgFailure when NsaDeployed:
                case SimFault.LteRrcReestablishment when Rat == SimRat.Lte && EmmRegistered:
                case SimFault.UeDetach when Rat == SimRat.Lte && EmmRegistered:
                case SimFault.NrRrcReestablishment when Rat == SimRat.Nr && MmRegistered:
                case SimFault.EmergencyBearerDeactivation when ActiveCall != null && ActiveCall.Emergency && ActiveCall.CallState == ImsCallState.Types.Enum.RemoteAccepted:
                    Fire(fault, 0.5);
                    break;
            }
        }

        /// <summary>Camps on a running cell and registers, if powered and not registered yet: a standalone NR cell first, else LTE.</summary>
        public void TryCamp()
        {
            if (!Powered || Rat != SimRat.None || !Network.EmulationRunning)
            {
                return;
            }

            var nrCell = Network.Plmns.SelectMany(p => p.TrackingAreas).Where(t => t.IsFivegs).SelectMany(t => t.NrCells).FirstOrDefault(c => c.Started);
            if (nrCell != null)
            {
                Register(nrCell);
                return;
            }

            var lteCell = Network.Plmns.SelectMany(p => p.TrackingAreas).Where(t => !t.IsFivegs).SelectMany(t => t.LteCells).FirstOrDefault(c => c.Started);
            if (lteCell != null)
            {
                Attach(lteCell);
            }
        }

        /// <summary>A cell stopped or went away (null: all of them); the UE loses what it had on it.</summary>
        public void OnCoverageLost(SimCell cell)
        {
            if (cell != null && NsaDeployed && cell == NsaCell)
            {
                NsaDeployed = false;
                instrument.Log("EN-DC leg lost");
            }

            if (Rat == SimRat.None || (cell != null && cell != LteCell && cell != NrCell))
            {
                return;
            }

            if (cell == null || (Rat == SimRat.Lte && cell == LteCell) || (Rat == SimRat.Nr && cell == NrCell))
            {
                LeaveNetwork("coverage lost");
                TryCamp();
            }
        }

        private SimNrCell NsaCell { get; set; }

        private void LeaveNetwork(string why)
        {
            generation++;
            var wasRegistered = EmmRegistered;
            Rat = SimRat.None;
            LteCell = null;
            NrCell = null;
            EmmRegistered = false;
            MmRegistered = false;
            Registering = false;
            NsaDeployed = false;
            NsaCell = null;
            PendingEmergencyFallback = false;
            DefaultBearers.Clear();
            PduSessions.Clear();
            EndCalls();
            instrument.Ims.Deregister();
            instrument.Log("UE left the network: " + why);
            if (wasRegistered)
            {
                EmmAttach.Publish(new EmmAttachPub { RegistrationState = new EmmRegistrationState { Value = EmmRegistrationState.Types.Enum.DEREGISTERED } });
            }
        }

        /// <summary>A step of the UE's current procedures; dropped if the UE left the network meanwhile.</summary>
        private void Step(double seconds, string what, Action action)
        {
            var current = generation;
            Clock.After(seconds, what, () =>
            {
                if (current == generation)
                {
                    action();
                }
            });
        }

        private void Fire(SimFault fault, double seconds)
        {
            if (!armedFaults.Remove(fault))
            {
                return;
            }

            switch (fault)
            {
                case SimFault.ScgFailure:
                    Step(seconds, "SCG failure", () =>
                    {
                        NsaDeployed = false;
                        instrument.LteRrc(LteMessageType.Types.Enum.UlDcchMessage, SimAir.LteScgFailureInformationNr(0), LteCell, "UL-DCCH SCGFailureInformationNR-r15 (t310 expiry)");
                    });
                    break;
                case SimFault.LteRrcReestablishment:
                    Step(seconds, "LTE RRC re-establishment", () =>
                        instrument.LteRrc(LteMessageType.Types.Enum.UlCcchMessage, SimAir.LteRrcConnectionReestablishmentRequest(2), LteCell, "UL-CCCH RRCConnectionReestablishmentRequest (other failure)"));
                    break;
                case SimFault.NrRrcReestablishment:
                    Step(seconds, "NR RRC re-establishment", () =>
                        instrument.NrRrc(NrMessageType.Types.Enum.UlCcch, SimAir.NrRrcReestablishmentRequest(2), NrCell, "UL-CCCH RRCReestablishmentRequest (other failure)"));
                    break;
                case SimFault.UeDetach:
                    Step(seconds, "UE detach", () =>
                    {
                        instrument.UplinkEps(SimAir.EpsUplinkEmm("DetachRequest"), "EMM DetachRequest");
                        Step(0.1, "detach accept", () =>
                        {
                            instrument.DownlinkEps(SimAir.EpsDownlinkEmm("DetachAccept"), "EMM DetachAccept");
                            LeaveNetwork("UE detached");
                            Clock.After(1, "UE reselects", TryCamp);
                        });
                    });
                    break;
                case SimFault.EmergencyBearerDeactivation:
                    Step(seconds, "emergency bearer deactivation", () =>
                    {
                        var bearer = DefaultBearers.SelectMany(b => b.Dedicated).FirstOrDefault(d => d.Emergency);
                        if (bearer != null)
                        {
                            ReleaseDedicatedBearer(bearer, 38);
                        }

                        if (ActiveCall != null)
                        {
                            EndCall(ActiveCall, ImsCallState.Types.Enum.Released);
                        }
                    });
                    break;
            }
        }

        // ---------------------------------------------------------------- LTE attach

        private void Attach(SimLteCell cell)
        {
            Rat = SimRat.Lte;
            LteCell = cell;
            Registering = true;
            instrument.Log($"UE camps on LTE cell {cell.ResourceName}");
            Step(0.3, "attach request", () =>
            {
                instrument.UplinkEps(SimAir.EpsAttachRequest(Profile), "EMM AttachRequest");
                Step(0.3, "UE capability", () =>
                {
                    instrument.LteRrc(LteMessageType.Types.Enum.UlDcchMessage, SimAir.LteUeCapabilityInformation(Profile), cell, "UL-DCCH UECapabilityInformation");
                    Step(0.3, "attach accept", () => AcceptAttach(cell));
                });
            });
        }

        private void AcceptAttach(SimLteCell cell)
        {
            Registering = false;
            if (Network.ServingPlmn == null)
            {
                instrument.DownlinkEps(SimAir.EpsDownlinkEmm("AttachReject"), "EMM AttachReject (no subscriber)");
                LeaveNetwork("attach rejected");
                return;
            }

            instrument.DownlinkEps(SimAir.EpsDownlinkEmm("AttachAccept"), "EMM AttachAccept");
            EmmRegistered = true;
            EmmAttach.Publish(new EmmAttachPub { RegistrationState = new EmmRegistrationState { Value = EmmRegistrationState.Types.Enum.REGISTERED } });
            var bearer = NewDefaultBearer("internet", Network.AttachBearerConfig);
            instrument.DownlinkEps(SimAir.EpsDownlinkEsm("ActivateDefaultEpsBearerContextRequest"), $"ESM ActivateDefaultEpsBearerContextRequest (EBI {bearer.Ebi}, {bearer.Apn})");
            Step(0.1, "default bearer accept", () =>
            {
                instrument.UplinkEps(SimAir.EpsUplinkEsm("ActivateDefaultEpsBearerContextAccept"), $"ESM ActivateDefaultEpsBearerContextAccept (EBI {bearer.Ebi})");
                bearer.EpsBearerStatus = EpsBearerStatus.Types.Enum.ACTIVE;
                Fire(SimFault.LteRrcReestablishment, 0.5);
                Fire(SimFault.UeDetach, 1.0);
                StartImsPdn();
            });
        }

        private SimDefaultBearer NewDefaultBearer(string apn, EpsDefaultBearerConfig config)
        {
            var qci = config?.QosClassIdentifier?.Value ?? EpsQci.Types.Enum.Qci9;
            var pdnType = config?.PreferredPdnType?.Value ?? EpsPdnType.Types.Enum.Ipv4v6;
            var bearer = new SimDefaultBearer(Clock)
            {
                Ebi = 5 + DefaultBearers.Count + DefaultBearers.Sum(b => b.Dedicated.Count),
                Apn = apn,
                Qci = qci,
                EpsBearerStatus = EpsBearerStatus.Types.Enum.INACTIVE,
            };
            AssignAddresses(apn, pdnType == EpsPdnType.Types.Enum.Ipv4v6, out var ip4, out var ip6);
            bearer.Ip4 = ip4;
            bearer.Ip6 = ip6;
            DefaultBearers.Add(bearer);
            return bearer;
        }

        private void AssignAddresses(string apn, bool withIpv4, out string ip4, out string ip6)
        {
            var net = apn == "internet" ? 1 : 2;
            var host = nextAddress++;
            ip4 = withIpv4 ? $"10.{60 + net}.0.{host}" : null;
            ip6 = $"fd00:{net}::{host:x}";
        }

        /// <summary>With an IMS server running, the UE opens its IMS PDN (LTE) or PDU session (NR) and registers.</summary>
        private void StartImsPdn()
        {
            if (!instrument.Ims.Running || instrument.Ims.IsRegistered)
            {
                return;
            }

            if (Rat == SimRat.Lte && EmmRegistered && DefaultBearers.All(b => b.Apn != "ims"))
            {
                Step(0.5, "IMS PDN connectivity", () =>
                {
                    instrument.UplinkEps(SimAir.EpsUplinkEsm("PdnConnectivityRequest"), "ESM PdnConnectivityRequest (ims)");
                    Step(0.2, "IMS default bearer", () =>
                    {
                        var bearer = NewDefaultBearer("ims", Network.PdnConnectivityBearerConfig);
                        instrument.DownlinkEps(SimAir.EpsDownlinkEsm("ActivateDefaultEpsBearerContextRequest"), $"ESM ActivateDefaultEpsBearerContextRequest (EBI {bearer.Ebi}, ims)");
                        Step(0.1, "IMS default bearer accept", () =>
                        {
                            instrument.UplinkEps(SimAir.EpsUplinkEsm("ActivateDefaultEpsBearerContextAccept"), $"ESM ActivateDefaultEpsBearerContextAccept (EBI {bearer.Ebi})");
                            bearer.EpsBearerStatus = EpsBearerStatus.Types.Enum.ACTIVE;
                            Step(0.7, "IMS registration", () => instrument.Ims.Register(bearer.Ip6 ?? bearer.Ip4));
                        });
                    });
                });
            }
            else if (Rat == SimRat.Nr && MmRegistered && PduSessions.All(s => s.Dnn != "ims"))
            {
                Step(0.4, "IMS PDU session", () => EstablishPduSession("ims", session =>
                    Step(0.8, "IMS registration", () => instrument.Ims.Register(session.Ip6 ?? session.Ip4))));
            }
            else if (DefaultBearers.Any(b => b.Apn == "ims") || PduSessions.Any(s => s.Dnn == "ims"))
            {
                var address = DefaultBearers.Where(b => b.Apn == "ims").Select(b => b.Ip6 ?? b.Ip4)
                    .Concat(PduSessions.Where(s => s.Dnn == "ims").Select(s => s.Ip6 ?? s.Ip4)).First();
                Step(0.7, "IMS registration", () => instrument.Ims.Register(address));
            }
        }

        public void OnImsStarted() => StartImsPdn();

        // ---------------------------------------------------------------- NR standalone registration

        private void Register(SimNrCell cell)
        {
            Rat = SimRat.Nr;
            NrCell = cell;
            Registering = true;
            instrument.Log($"UE camps on NR cell {cell.ResourceName}");
            Step(0.3, "registration request", () =>
            {
                instrument.UplinkFivegs(SimAir.FivegsMm("RegistrationRequest"), "5GMM RegistrationRequest");
                Step(0.3, "UE capability", () =>
                {
                    instrument.NrRrc(NrMessageType.Types.Enum.UlDcch, SimAir.NrUeCapabilityInformation(Profile), cell, "UL-DCCH UECapabilityInformation");
                    Step(0.3, "registration accept", () => AcceptRegistration(cell));
                });
            });
        }

        private void AcceptRegistration(SimNrCell cell)
        {
            Registering = false;
            var plmn = Network.ServingPlmn;
            if (plmn == null)
            {
                instrument.DownlinkFivegs(SimAir.FivegsMm("RegistrationReject"), "5GMM RegistrationReject (no subscriber)");
                LeaveNetwork("registration rejected");
                return;
            }

            instrument.DownlinkFivegs(SimAir.FivegsMm("RegistrationAccept", plmn), "5GMM RegistrationAccept");
            MmRegistered = true;
            Step(0.1, "registration complete", () =>
            {
                instrument.UplinkFivegs(SimAir.FivegsMm("RegistrationComplete"), "5GMM RegistrationComplete");
                Fire(SimFault.NrRrcReestablishment, 0.5);
                Step(0.3, "internet PDU session", () => EstablishPduSession("internet", session => StartImsPdn()));
            });
        }

        private void EstablishPduSession(string dnn, Action<SimPduSession> established)
        {
            instrument.UplinkFivegs(SimAir.FivegsPduSessionEstablishmentRequest(), $"5GSM PduSessionEstablishmentRequest ({dnn})");
            var session = new SimPduSession { Id = PduSessions.Count + 1, Dnn = dnn, FivegsPduSessionStatus = FivegsPduSessionStatus.Types.Enum.INACTIVE };
            AssignAddresses(dnn, dnn == "internet", out var ip4, out var ip6);
            session.Ip4 = ip4;
            session.Ip6 = ip6;
            PduSessions.Add(session);
            Step(0.2, "DRB setup", () =>
            {
                instrument.NrRrc(NrMessageType.Types.Enum.DlDcch, SimAir.NrRrcReconfigurationAddDrb(session.Id), NrCell, $"DL-DCCH RRCReconfiguration (DRB {session.Id})");
                Step(0.1, "PDU session active", () =>
                {
                    session.FivegsPduSessionStatus = FivegsPduSessionStatus.Types.Enum.ACTIVE;
                    instrument.Log($"PDU session {session.Id} ({dnn}) active");
                    established(session);
                });
            });
        }

        // ---------------------------------------------------------------- network-initiated procedures

        public ErrorCode EstablishDedicatedEpsBearer(EpsDefaultBearerConfig config)
        {
            if (Rat != SimRat.Lte || !EmmRegistered || DefaultBearers.Count == 0)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not attached");
            }

            var bearer = AddDedicatedBearer(DefaultBearers[0], config?.QosClassIdentifier?.Value ?? DefaultBearers[0].Qci, false, () =>
            {
                var nrCell = Network.Plmns.SelectMany(p => p.TrackingAreas).Where(t => !t.IsFivegs).SelectMany(t => t.NrCells).FirstOrDefault(c => c.Started);
                if (nrCell != null && Profile.EnDc)
                {
                    Step(0.3, "EN-DC secondary cell group", () =>
                    {
                        NsaDeployed = true;
                        NsaCell = nrCell;
                        instrument.Log($"EN-DC: secondary cell group on {nrCell.ResourceName} added");
                        Fire(SimFault.ScgFailure, 1.0);
                    });
                }
            });
            return ErrorCode.Of(Result.Types.Type.Success, $"dedicated bearer EBI {bearer.Ebi} requested");
        }

        private SimDedicatedBearer AddDedicatedBearer(SimDefaultBearer linked, EpsQci.Types.Enum qci, bool emergency, Action active)
        {
            var bearer = new SimDedicatedBearer
            {
                Ebi = 5 + DefaultBearers.Count + DefaultBearers.Sum(b => b.Dedicated.Count),
                EpsQci = qci,
                EpsBearerStatus = EpsBearerStatus.Types.Enum.INACTIVE,
                Emergency = emergency,
            };
            linked.Dedicated.Add(bearer);
            Step(0.3, "dedicated bearer request", () =>
            {
                instrument.DownlinkEps(SimAir.EpsDownlinkEsm("ActivateDedicatedEpsBearerContextRequest"), $"ESM ActivateDedicatedEpsBearerContextRequest (EBI {bearer.Ebi}, {qci})");
                if (DedicatedBearersNeverActive)
                {
                    instrument.Log($"UE does not answer the dedicated bearer request (EBI {bearer.Ebi})");
                    return;
                }

                Step(0.1, "dedicated bearer accept", () =>
                {
                    instrument.UplinkEps(SimAir.EpsUplinkEsm("ActivateDedicatedEpsBearerContextAccept"), $"ESM ActivateDedicatedEpsBearerContextAccept (EBI {bearer.Ebi})");
                    bearer.EpsBearerStatus = EpsBearerStatus.Types.Enum.Active;
                    active();
                });
            });
            return bearer;
        }

        private void ReleaseDedicatedBearer(SimDedicatedBearer bearer, int esmCause)
        {
            instrument.DownlinkEps(SimAir.EpsDownlinkEsm("DeactivateEpsBearerContextRequest", esmCause), $"ESM DeactivateEpsBearerContextRequest (EBI {bearer.Ebi}, cause {esmCause})");
            Step(0.1, "bearer deactivation accept", () =>
            {
                instrument.UplinkEps(SimAir.EpsUplinkEsm("DeactivateEpsBearerContextAccept"), $"ESM DeactivateEpsBearerContextAccept (EBI {bearer.Ebi})");
                foreach (var defaultBearer in DefaultBearers)
                {
                    defaultBearer.Dedicated.Remove(bearer);
                }
            });
        }

        public ErrorCode SendEmmDetachRequest(EmmCause.Types.Enum cause)
        {
            if (Rat != SimRat.Lte || !EmmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not attached");
            }

            Step(0.1, "network detach", () =>
            {
                instrument.DownlinkEps(SimAir.EpsDownlinkEmm("DetachRequest"), $"EMM DetachRequest ({cause})");
                Step(0.2, "detach accept", () =>
                {
                    instrument.UplinkEps(SimAir.EpsUplinkEmm("DetachAccept"), "EMM DetachAccept");
                    LeaveNetwork("detached by the network");
                    Clock.After(1, "UE re-attaches", TryCamp);
                });
            });
            return ErrorCode.Of(Result.Types.Type.Success);
        }

        public ErrorCode SendLteRrcConnectionRelease(LteRrcReleaseCause.Types.Enum cause)
        {
            if (Rat != SimRat.Lte || !EmmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not connected on LTE");
            }

            NsaDeployed = false;
            instrument.Log($"LTE RRC connection released ({cause})");
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        /// <summary>An RRC connection reconfiguration; with an NR measurement configured by MMF, the UE reports the NR cell it sees (B1).</summary>
        public ErrorCode SendLteRrcConnectionReconfiguration()
        {
            if (Rat != SimRat.Lte || !EmmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not connected on LTE");
            }

            var threshold = instrument.Mmf.NrMeasurementThreshold();
            instrument.Log("DL-DCCH RRCConnectionReconfiguration" + (threshold.HasValue ? $" (NR measurement, B1 RSRP index {threshold})" : string.Empty));
            if (threshold.HasValue)
            {
                Step(0.4, "NR measurement", () =>
                {
                    var nrCell = Network.Plmns.SelectMany(p => p.TrackingAreas).Where(t => !t.IsFivegs).SelectMany(t => t.NrCells).FirstOrDefault(c => c.Started);
                    if (nrCell == null)
                    {
                        return;
                    }

                    var rsrp = Math.Max(0, Math.Min(127, (int)Math.Floor(nrCell.ReferencePower + 156)));
                    var rsrq = Math.Max(0, Math.Min(127, (int)Math.Round((-10.8 + 43) * 2)));
                    if (rsrp >= threshold.Value)
                    {
                        instrument.LteRrc(LteMessageType.Types.Enum.UlDcchMessage, SimAir.LteMeasurementReportNr(rsrp, rsrq), LteCell, $"UL-DCCH MeasurementReport (NR RSRP {rsrp}, RSRQ {rsrq})");
                    }
                });
            }

            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        /// <summary>An RRC release; with a redirection to an LTE carrier the UE moves to LTE and updates its tracking area there.</summary>
        public ErrorCode TriggerCommand(ConnectionTriggerCommandReq request)
        {
            if (request?.RrcRelease == null)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "No command");
            }

            if (Rat != SimRat.Nr || !MmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not connected on NR");
            }

            var earfcn = request.RrcRelease.RedirectCarrier?.Lte?.Earfcn?.Value;
            instrument.Log($"NR RRC release, redirection to EARFCN {earfcn}");
            if (earfcn == null)
            {
                return ErrorCode.Of(Result.Types.Type.Ok);
            }

            Step(0.2, "redirection", () =>
            {
                var lteCells = Network.Plmns.SelectMany(p => p.TrackingAreas).Where(t => !t.IsFivegs).SelectMany(t => t.LteCells).Where(c => c.Started).ToList();
                var target = lteCells.FirstOrDefault(c => c.DlEarfcn == earfcn) ?? lteCells.FirstOrDefault();
                if (target == null)
                {
                    instrument.Log("no LTE cell found after redirection; UE stays on NR");
                    return;
                }

                Rat = SimRat.Lte;
                LteCell = target;
                NrCell = null;
                MmRegistered = false;
                instrument.Log($"UE camps on LTE cell {target.ResourceName}");
                Step(0.3, "tracking area update", () =>
                {
                    instrument.UplinkEps(SimAir.EpsUplinkEmm("TrackingAreaUpdateRequest"), "EMM TrackingAreaUpdateRequest");
                    Step(0.3, "tracking area update accept", () =>
                    {
                        foreach (var session in PduSessions.Where(s => s.FivegsPduSessionStatus == FivegsPduSessionStatus.Types.Enum.ACTIVE))
                        {
                            var bearer = new SimDefaultBearer(Clock)
                            {
                                Ebi = 5 + DefaultBearers.Count,
                                Apn = session.Dnn,
                                Qci = session.Dnn == "ims" ? EpsQci.Types.Enum.Qci5 : EpsQci.Types.Enum.Qci9,
                                Ip4 = session.Ip4,
                                Ip6 = session.Ip6,
                                EpsBearerStatus = EpsBearerStatus.Types.Enum.ACTIVE,
                            };
                            DefaultBearers.Add(bearer);
                        }

                        EmmRegistered = true;
                        instrument.DownlinkEps(SimAir.EpsDownlinkEmm("TrackingAreaUpdateAccept"), "EMM TrackingAreaUpdateAccept");
                        if (PendingEmergencyFallback)
                        {
                            PendingEmergencyFallback = false;
                            StartCall(true);
                        }
                    });
                });
            });
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        public ErrorCode TriggerCommand(EtcTriggerCommandRequest request)
        {
            if (request?.ResetUePositioning == null)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "No command");
            }

            if (!EmmRegistered && !MmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not registered");
            }

            PositioningResets++;
            instrument.Log("ETC: UE positioning stored information reset");
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        public ErrorCode SetLpp(SendLppRequest request)
        {
            var eps = request?.SendEpsLpp != null;
            var container = eps ? request.SendEpsLpp : request?.Send5GsLpp;
            if (container?.LppMessage?.Value == null)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "No LPP message");
            }

            if (eps ? Rat != SimRat.Lte || !EmmRegistered : Rat != SimRat.Nr || !MmRegistered)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "UE not registered on " + (eps ? "EPS" : "5GS"));
            }

            PositioningResets++;
            instrument.Log((eps ? "EMM DownlinkGenericNasTransport" : "5GMM DlNasTransport") + $" (LPP, {container.LppMessage.Value.Length} bytes)");
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        public EpsDefaultBearer GetEpsDefaultBearerMessage(ResourceName defaultBearer)
        {
            var bearer = ByIndex(DefaultBearers, defaultBearer);
            return bearer == null ? new EpsDefaultBearer() : new EpsDefaultBearer
            {
                AccessPointName = new StringUtf8Value { Value = bearer.Apn },
                PdnAddr = new PdnAddress
                {
                    Ip4 = bearer.Ip4 == null ? null : new StringUtf8Value { Value = bearer.Ip4 },
                    Ip6 = bearer.Ip6 == null ? null : new StringUtf8Value { Value = bearer.Ip6 },
                },
            };
        }

        public FivegsPduSession GetFivegsPduSessionMessage(ResourceName pduSession)
        {
            var session = ByIndex(PduSessions, pduSession);
            return session == null ? new FivegsPduSession() : new FivegsPduSession
            {
                DataNetworkName = new StringUtf8Value { Value = session.Dnn },
                PduAddress = new PduAddress
                {
                    Ip4 = session.Ip4 == null ? null : new StringUtf8Value { Value = session.Ip4 },
                    Ip6 = session.Ip6 == null ? null : new StringUtf8Value { Value = session.Ip6 },
                },
            };
        }

        /// <summary>The element a resource name ending in "/index" names.</summary>
        private static T ByIndex<T>(List<T> items, ResourceName name)
            where T : class
        {
            var text = name?.Value ?? string.Empty;
            return int.TryParse(text.Substring(text.LastIndexOf('/') + 1), out var index) && index >= 0 && index < items.Count ? items[index] : null;
        }

        // ---------------------------------------------------------------- calls

        /// <summary>ATD: dials; an emergency number gives an emergency call. Returns the phone's answer.</summary>
        public string Dial(string number)
        {
            var emergency = number == "911" || number == "112";
            if (!instrument.Ims.Running || !(EmmRegistered || MmRegistered))
            {
                return "NO CARRIER";
            }

            instrument.Log($"UE dials {number}");
            if (Rat == SimRat.Nr && emergency && Network.ServingPlmn != null && Network.ServingPlmn.EmergencyFallbackSupported && !Network.ServingPlmn.EmergencyServicesSupported)
            {
                Step(0.3, "service request", () =>
                {
                    instrument.UplinkFivegs(SimAir.FivegsMm("ServiceRequest"), "5GMM ServiceRequest (emergency services fallback)");
                    Step(0.2, "service accept", () =>
                    {
                        instrument.DownlinkFivegs(SimAir.FivegsMm("ServiceAccept"), "5GMM ServiceAccept");
                        PendingEmergencyFallback = true;
                    });
                });
                return "OK";
            }

            StartCall(emergency);
            return "OK";
        }

        private void StartCall(bool emergency)
        {
            void Connect()
            {
                Step(0.3, "INVITE", () =>
                {
                    var call = instrument.Ims.DefaultVirtualUe.AddMobileOriginated(emergency);
                    ActiveCall = call;
                    Step(1.0, "answer", () =>
                    {
                        if (call.Ended)
                        {
                            return;
                        }

                        call.CallState = ImsCallState.Types.Enum.RemoteAccepted;
                        instrument.Log($"{(emergency ? "emergency " : string.Empty)}call connected");
                        if (emergency)
                        {
                            Fire(SimFault.EmergencyBearerDeactivation, 0.5);
                        }
                    });
                });
            }

            if (Rat == SimRat.Lte && emergency && DefaultBearers.Count > 0)
            {
                AddDedicatedBearer(DefaultBearers.Last(), EpsQci.Types.Enum.Qci7, true, Connect);
            }
            else
            {
                Connect();
            }
        }

        /// <summary>A call from the IMS server rings; the UE rejects it when told to.</summary>
        public void OnIncomingCall(SimCall call)
        {
            if (!instrument.Ims.IsRegistered || ActiveCall != null)
            {
                Step(2.0, "call not delivered", () => instrument.Ims.DefaultVirtualUe.End(call, ImsCallState.Types.Enum.Released));
                return;
            }

            Step(0.5, "ringing", () =>
            {
                call.CallState = ImsCallState.Types.Enum.CallInProgress;
                IncomingCall = call;
                instrument.Log("UE rings");
                if (RejectMtCalls)
                {
                    Step(1.0, "UE rejects", () => RejectIncoming("UE rejects the call"));
                }
            });
        }

        /// <summary>ATA: answers a ringing call.</summary>
        public string Answer()
        {
            var call = IncomingCall;
            if (call == null || RejectMtCalls)
            {
                return "NO CARRIER";
            }

            IncomingCall = null;
            ActiveCall = call;
            Step(0.3, "answer", () =>
            {
                call.CallState = ImsCallState.Types.Enum.RemoteAccepted;
                instrument.Log("UE answered the call");
            });
            return "OK";
        }

        /// <summary>ATH: hangs up the active call or rejects a ringing one.</summary>
        public string HangUp()
        {
            if (IncomingCall != null)
            {
                RejectIncoming("UE rejects the call (ATH)");
            }

            if (ActiveCall != null)
            {
                var call = ActiveCall;
                instrument.Log("UE hangs up");
                EndCall(call, ImsCallState.Types.Enum.Released);
            }

            return "OK";
        }

        private void RejectIncoming(string why)
        {
            var call = IncomingCall;
            IncomingCall = null;
            if (call != null && !call.Ended)
            {
                instrument.Log(why);
                FindVirtualUe(call)?.End(call, ImsCallState.Types.Enum.RemoteRejected);
            }
        }

        /// <summary>Ends a call; an emergency call also takes its dedicated bearer down.</summary>
        private void EndCall(SimCall call, ImsCallState.Types.Enum state)
        {
            if (ActiveCall == call)
            {
                ActiveCall = null;
            }

            FindVirtualUe(call)?.End(call, state);
            if (call.Emergency)
            {
                var bearer = DefaultBearers.SelectMany(b => b.Dedicated).FirstOrDefault(d => d.Emergency);
                if (bearer != null)
                {
                    Step(0.3, "emergency bearer release", () => ReleaseDedicatedBearer(bearer, 36));
                }
            }
        }

        public void OnCallEndedByNetwork(SimCall call)
        {
            if (IncomingCall == call)
            {
                IncomingCall = null;
            }

            if (ActiveCall == call)
            {
                ActiveCall = null;
                if (call.Emergency)
                {
                    EndCall(call, ImsCallState.Types.Enum.Released);
                }
            }
        }

        private void EndCalls()
        {
            IncomingCall = null;
            ActiveCall = null;
            if (instrument.Ims.Created)
            {
                foreach (var virtualUe in instrument.Ims.VirtualUeConfigurators.Cast<SimVirtualUe>())
                {
                    virtualUe.EndAllCalls();
                }
            }
        }

        private SimVirtualUe FindVirtualUe(SimCall call)
        {
            return instrument.Ims.Created
                ? instrument.Ims.VirtualUeConfigurators.Cast<SimVirtualUe>().FirstOrDefault(v => v.CallConfigurators.Contains(call))
                : null;
        }
    }
}
