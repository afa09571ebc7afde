// Stand-in for the radio test instrument: the emulated network (SFA, core network, PLMN, subscriber, tracking areas, LTE and NR cells, NAS behaviours, logging).
using System;
using System.Collections.Generic;
using System.Linq;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Config;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Lte;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using LteConfig = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config;
using NrConfig = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using NwFeature = Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.FivegsNwFeatureSupport.Types;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>
    /// The signalling front end handle. Closing it tears the emulated network down; like every handle of the
    /// instrument it names the front end, so a closed handle still reaches it.
    /// </summary>
    internal sealed class SimSfaAccess : ISfaAccess
    {
        public SimSfaAccess(SimulatedInstrument instrument) => Instrument = instrument;

        public SimulatedInstrument Instrument { get; }

        public bool Disposed { get; private set; }

        public void StartNetworkEmulation() => Instrument.Network.StartEmulation();

        public void StopNetworkEmulation() => Instrument.Network.StopEmulation();

        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                Instrument.Network.Reset("SFA closed");
            }
        }
    }

    /// <summary>The emulated core and radio network the UE registers with.</summary>
    internal sealed class SimNetwork : ICoreNetworkConfigurator, IAsConfigurator, ILteServiceService, INrServiceService,
        IEpsNasBehaviorConfigurator, IFivegsNasBehaviorConfigurator, IFivegsNasBehaviorService
    {
        private readonly SimulatedInstrument instrument;
        private EpsNasDefaultBehavior epsDefaultBehavior = new EpsNasDefaultBehavior();
        private int cellCount;
        private int plmnCount;

        public SimNetwork(SimulatedInstrument instrument) => this.instrument = instrument;

        public bool EmulationRunning { get; private set; }

        public List<SimPlmn> Plmns { get; } = new List<SimPlmn>();

        public List<SimSubscriber> Subscribers { get; } = new List<SimSubscriber>();

        public List<CreateBehaviorRequest> FivegsBehaviors { get; } = new List<CreateBehaviorRequest>();

        public SimStream<LteProtocolEvent> LteEvents { get; } = new SimStream<LteProtocolEvent>();

        public SimStream<NrProtocolEvent> NrEvents { get; } = new SimStream<NrProtocolEvent>();

        public LteLoggingConfigReq LteLogging { get; private set; }

        public NrLoggingConfigReq NrLogging { get; private set; }

        public UplaneLogging EpsUplaneLogging { get; private set; }

        public UplaneLogging FivegsUplaneLogging { get; private set; }

        public IEpsNasBehaviorConfigurator EpsNasBehaviorConfigurator => this;

        public IFivegsNasBehaviorConfigurator FivegsNasBehaviorConfigurator => this;

        public IFivegsNasBehaviorService FivegsNasBehaviorService => this;

        public IAsConfigurator As => this;

        public EpsNasDefaultBehavior DefaultBehavior => SimCopy.Of(epsDefaultBehavior);

        /// <summary>Is the subscriber known and its PLMN configured, so the network accepts a registration?</summary>
        public SimPlmn ServingPlmn => Subscribers.Count > 0 ? Plmns.FirstOrDefault() : null;

        public IEnumerable<SimLteCell> LteCells => Plmns.SelectMany(p => p.TrackingAreas).SelectMany(t => t.LteCells);

        public IEnumerable<SimNrCell> NrCells => Plmns.SelectMany(p => p.TrackingAreas).SelectMany(t => t.NrCells);

        public EpsDefaultBearerConfig AttachBearerConfig =>
            epsDefaultBehavior.EmmAttach?.Choice?.Attach?.Subbehavior?.PdnConnectivity?.DefaultBearerActivateRequest?.Config;

        public EpsDefaultBearerConfig PdnConnectivityBearerConfig =>
            epsDefaultBehavior.EpsPdnConnectivity?.Choice?.DefaultBearerActivateRequest?.Config;

        public void StartEmulation()
        {
            if (!EmulationRunning)
            {
                EmulationRunning = true;
                instrument.Log("network emulation started");
                instrument.Ue.TryCamp();
            }
        }

        public void StopEmulation()
        {
            if (EmulationRunning)
            {
                EmulationRunning = false;
                foreach (var cell in LteCells.Cast<SimCell>().Concat(NrCells))
                {
                    cell.Started = false;
                }

                instrument.Log("network emulation stopped");
                instrument.Ue.OnCoverageLost(null);
            }
        }

        /// <summary>Drops the whole configuration: cells, tracking areas, PLMNs, subscribers and behaviours.</summary>
        public void Reset(string why)
        {
            EmulationRunning = false;
            Plmns.Clear();
            plmnCount = 0;
            Subscribers.Clear();
            FivegsBehaviors.Clear();
            epsDefaultBehavior = new EpsNasDefaultBehavior();
            instrument.Mmf.Clear();
            instrument.Log("network reset: " + why);
            instrument.Ue.OnCoverageLost(null);
        }

        public string NextCellName(string rat) => $"//mrt/0/testenvironment/0/signaling/0/sri/0/{rat}/0/cell/{cellCount++}";

        public IPlmnConfigurator AddPlmn(CreatePlmnRequest request)
        {
            var plmn = new SimPlmn(instrument, $"plmn/{plmnCount++}", request.Mcc?.Value, request.Mnc?.Value);
            Plmns.Add(plmn);
            instrument.Log($"PLMN {plmn.Mcc}-{plmn.Mnc} added");
            return plmn;
        }

        public void RemovePlmn(IPlmnConfigurator plmn)
        {
            if (Plmns.Remove((SimPlmn)plmn))
            {
                instrument.Ue.OnCoverageLost(null);
            }
        }

        /// <summary>
        /// The IMSI and the secret key must both be present, but only the IMSI is kept, so the
        /// simulated network never authenticates the UE with the key, unlike a real core network,
        /// which runs EPS or 5G AKA with it.
        /// </summary>
        public ISubscriberConfigurator AddSubscriber(CreateSubscriberRequest request)
        {
            if (string.IsNullOrEmpty(request.Imsi?.Value) || string.IsNullOrEmpty(request.SecretKey?.Value))
            {
                throw new ArgumentException("A subscriber needs an IMSI and a secret key", nameof(request));
            }

            var subscriber = new SimSubscriber(request.Imsi.Value);
            Subscribers.Add(subscriber);
            instrument.Log($"subscriber {subscriber.Imsi} added");
            return subscriber;
        }

        public void RemoveSubscriber(ISubscriberConfigurator subscriber) => Subscribers.Remove((SimSubscriber)subscriber);

        public ErrorCode ConfigureLteLoggingRequest(LteLoggingConfigReq request)
        {
            LteLogging = request;
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        public ErrorCode ConfigureNrLoggingRequest(NrLoggingConfigReq request)
        {
            NrLogging = request;
            return ErrorCode.Of(Result.Types.Type.Ok);
        }

        /// <summary>Deletes the core network configuration (PLMNs with their cells, subscribers, behaviours).</summary>
        public void Dispose()
        {
            Plmns.Clear();
            plmnCount = 0;
            Subscribers.Clear();
            FivegsBehaviors.Clear();
            epsDefaultBehavior = new EpsNasDefaultBehavior();
            instrument.Log("core network deleted");
            instrument.Ue.OnCoverageLost(null);
        }

        public void SetDefaultBehavior(EpsNasDefaultBehavior behavior)
        {
            epsDefaultBehavior = SimCopy.Of(behavior ?? throw new ArgumentNullException(nameof(behavior)));
        }

        void IEpsNasBehaviorConfigurator.SetUplaneLoggingLevel(UplaneLogging logging) => EpsUplaneLogging = logging;

        void IFivegsNasBehaviorConfigurator.SetUplaneLoggingLevel(UplaneLogging logging) => FivegsUplaneLogging = logging;

        public ErrorCode CreateBehavior(CreateBehaviorRequest request)
        {
            if (request?.Behavior == null)
            {
                return ErrorCode.Of(Result.Types.Type.Error, "No behaviour given");
            }

            FivegsBehaviors.Add(request);
            return ErrorCode.Of(Result.Types.Type.None);
        }

        public ILteServiceService GetLteService() => this;

        public INrServiceService GetNrService() => this;

        public ErrorCode ActivatePendingModifications(PendingModificationsReq request)
        {
            foreach (var cell in NrCells)
            {
                cell.ApplyPendingPower();
            }

            return ErrorCode.Of(Result.Types.Type.None);
        }

        IPubSubService<LteProtocolEvent> ILteServiceService.GetProtocolEvent() => LteEvents;

        IPubSubService<NrProtocolEvent> INrServiceService.GetProtocolEvent() => NrEvents;
    }

    internal sealed class SimSubscriber : ISubscriberConfigurator
    {
        public SimSubscriber(string imsi) => Imsi = imsi;

        public string Imsi { get; }
    }

    /// <summary>
    /// A PLMN of the core network, addressed by its resource name: after the network is set up again, a handle of
    /// the earlier PLMN reaches the PLMN now holding that name.
    /// </summary>
    internal sealed class SimPlmn : IPlmnConfigurator
    {
        private readonly SimulatedInstrument instrument;

        public SimPlmn(SimulatedInstrument instrument, string name, string mcc, string mnc)
        {
            this.instrument = instrument;
            Name = name;
            Mcc = mcc;
            Mnc = mnc;
        }

        public string Name { get; }

        public string Mcc { get; }

        public string Mnc { get; }

        public List<SimTrackingArea> TrackingAreas { get; } = new List<SimTrackingArea>();

        public NwFeature.EmergencyServices.NwFeatureOneOfOneofCase EmergencyServices { get; set; } = NwFeature.EmergencyServices.NwFeatureOneOfOneofCase.Supported;

        public NwFeature.EmergencyServicesFallback.NwFeatureOneOfOneofCase EmergencyServicesFb { get; set; } = NwFeature.EmergencyServicesFallback.NwFeatureOneOfOneofCase.NotSupported;

        public NwFeature.ImsVoiceOverPs.NwFeatureOneOfOneofCase ImsVoiceOverPs { get; set; } = NwFeature.ImsVoiceOverPs.NwFeatureOneOfOneofCase.Supported;

        public NwFeature.InterworkingWithoutN26.NwFeatureOneOfOneofCase InterworkingWithoutN26Interface { get; set; } = NwFeature.InterworkingWithoutN26.NwFeatureOneOfOneofCase.NotSupported;

        public bool EmergencyServicesSupported => EmergencyServices == NwFeature.EmergencyServices.NwFeatureOneOfOneofCase.Supported;

        public bool EmergencyFallbackSupported => EmergencyServicesFb == NwFeature.EmergencyServicesFallback.NwFeatureOneOfOneofCase.Supported;

        public bool ImsVoiceOverPsSupported => ImsVoiceOverPs == NwFeature.ImsVoiceOverPs.NwFeatureOneOfOneofCase.Supported;

        public bool InterworkingWithoutN26 => InterworkingWithoutN26Interface == NwFeature.InterworkingWithoutN26.NwFeatureOneOfOneofCase.Supported;

        /// <summary>The PLMN that holds this name now (this one, unless the network was set up again).</summary>
        private SimPlmn Live => instrument.Network.Plmns.FirstOrDefault(p => p.Name == Name) ?? this;

        public IEpsTrackingAreaConfigurator AddEpsTrackingArea(CreateEpsTrackingAreaRequest request)
        {
            var area = new SimEpsTrackingArea(instrument, request.Tac?.Value ?? 1);
            Live.TrackingAreas.Add(area);
            return area;
        }

        public IFiveGsTrackingAreaConfigurator Add5GsTrackingArea(Create5gsTrackingAreaRequest request)
        {
            var area = new SimFivegsTrackingArea(instrument, request.Tac?.Value ?? 1);
            Live.TrackingAreas.Add(area);
            return area;
        }

        public void RemoveTrackingArea(IEpsTrackingAreaConfigurator trackingArea) => Live.Remove((SimTrackingArea)trackingArea);

        public void RemoveTrackingArea(IFiveGsTrackingAreaConfigurator trackingArea) => Live.Remove((SimTrackingArea)trackingArea);

        private void Remove(SimTrackingArea area)
        {
            if (TrackingAreas.Remove(area))
            {
                foreach (var cell in area.LteCells.Cast<SimCell>().Concat(area.NrCells).ToList())
                {
                    area.Remove(cell);
                }
            }
        }
    }

    internal abstract class SimTrackingArea : ITrackingAreaConfigurator
    {
        private readonly SimulatedInstrument instrument;

        protected SimTrackingArea(SimulatedInstrument instrument, uint tac)
        {
            this.instrument = instrument;
            Tac = tac;
        }

        public uint Tac { get; }

        /// <summary>5GS tracking areas carry standalone NR cells; EPS ones LTE cells and their NR (EN-DC) partners.</summary>
        public abstract bool IsFivegs { get; }

        public List<SimLteCell> LteCells { get; } = new List<SimLteCell>();

        public List<SimNrCell> NrCells { get; } = new List<SimNrCell>();

        public ILteCellServiceConfigurator AddLteCell(LteConfig.CreateCellReq request)
        {
            var cell = new SimLteCell(instrument, this, request ?? throw new ArgumentNullException(nameof(request)));
            LteCells.Add(cell);
            instrument.Log($"LTE cell {cell.ResourceName} added (EARFCN {cell.DlEarfcn})");
            return cell;
        }

        public INrCellServiceConfigurator AddNrCell(NrConfig.CreateCellReq request)
        {
            var cell = new SimNrCell(instrument, this, request ?? throw new ArgumentNullException(nameof(request)));
            NrCells.Add(cell);
            instrument.Log($"NR cell {cell.ResourceName} added ({(IsFivegs ? "SA" : "EN-DC")})");
            return cell;
        }

        public void RemoveLteCell(ILteCellServiceConfigurator cell) => Remove((SimCell)cell);

        public void RemoveNrCell(INrCellServiceConfigurator cell) => Remove((SimCell)cell);

        public void Remove(SimCell cell)
        {
            var removed = cell is SimLteCell lte ? LteCells.Remove(lte) : NrCells.Remove((SimNrCell)cell);
            if (removed)
            {
                cell.Started = false;
                cell.Removed = true;
                instrument.Log($"cell {cell.ResourceName} removed");
                instrument.Ue.OnCoverageLost(cell);
            }
        }
    }

    internal sealed class SimEpsTrackingArea : SimTrackingArea, IEpsTrackingAreaConfigurator
    {
        public SimEpsTrackingArea(SimulatedInstrument instrument, uint tac)
            : base(instrument, tac)
        {
        }

        public override bool IsFivegs => false;
    }

    internal sealed class SimFivegsTrackingArea : SimTrackingArea, IFiveGsTrackingAreaConfigurator
    {
        public SimFivegsTrackingArea(SimulatedInstrument instrument, uint tac)
            : base(instrument, tac)
        {
        }

        public override bool IsFivegs => true;
    }

    internal abstract class SimCell
    {
        protected SimCell(SimulatedInstrument instrument, SimTrackingArea trackingArea, string resourceName)
        {
            Instrument = instrument;
            TrackingArea = trackingArea;
            ResourceName = new ResourceName { Value = resourceName };
        }

        public ResourceName ResourceName { get; }

        public SimTrackingArea TrackingArea { get; }

        public bool Started { get; set; }

        public bool Removed { get; set; }

        /// <summary>Downlink reference power (RS or SSB EPRE) in dBm.</summary>
        public abstract double ReferencePower { get; }

        protected SimulatedInstrument Instrument { get; }

        /// <summary>How long starting the cell takes on the instrument.</summary>
        protected abstract TimeSpan StartDuration { get; }

        /// <summary>Starts transmitting; fails when the network emulation is not running, the cell was removed or the start outlasts the call timeout.</summary>
        protected string Start()
        {
            if (Removed)
            {
                return "cell was removed";
            }

            if (!Instrument.Network.EmulationRunning)
            {
                return "network emulation is not running";
            }

            if (!Instrument.Spend(StartDuration))
            {
                return $"cell start takes {StartDuration.TotalSeconds} s, more than the call timeout";
            }

            Started = true;
            Instrument.Log($"cell {ResourceName} started");
            Instrument.Ue.TryCamp();
            return null;
        }

        protected void Stop()
        {
            Started = false;
            Instrument.Log($"cell {ResourceName} stopped");
            Instrument.Ue.OnCoverageLost(this);
        }
    }

    internal sealed class SimLteCell : SimCell, ILteCellServiceConfigurator, ILteCellService
    {
        public SimLteCell(SimulatedInstrument instrument, SimTrackingArea trackingArea, LteConfig.CreateCellReq request)
            : base(instrument, trackingArea, instrument.Network.NextCellName("lte"))
        {
            Request = request;
        }

        public LteConfig.CreateCellReq Request { get; }

        public uint DlEarfcn => Request.Band?.Fdd?.DlEarfcn?.Value ?? Request.Band?.Tdd?.Earfcn?.Value ?? 0;

        public override double ReferencePower => Request.Power?.Dl?.TxConfig?.RsEpre?.Value ?? -85;

        protected override TimeSpan StartDuration => TimeSpan.FromSeconds(3);

        public ILteCellService LteCellService => this;

        public ErrorCode StartCell()
        {
            var failure = Start();
            return failure == null ? ErrorCode.Of(Result.Types.Type.Ok) : ErrorCode.Of(Result.Types.Type.Error, failure);
        }

        public ErrorCode StopCell()
        {
            Stop();
            return ErrorCode.Of(Result.Types.Type.Ok);
        }
    }

    internal sealed class SimNrCell : SimCell, INrCellServiceConfigurator, INrCellService, INrCellSchedulerService
    {
        private NrConfig.CellPowerReq pendingPower;

        public SimNrCell(SimulatedInstrument instrument, SimTrackingArea trackingArea, NrConfig.CreateCellReq request)
            : base(instrument, trackingArea, instrument.Network.NextCellName("nr"))
        {
            CreatedCellReq = request;
        }

        public NrConfig.CreateCellReq CreatedCellReq { get; }

        public INrCellService NrCellService => this;

        public NrConfig.InitialUeSchedulingReq InitialUeScheduling { get; private set; }

        public override double ReferencePower => CreatedCellReq.Power?.Dl?.TxConfig?.SsbEpre?.Value ?? -85;

        public bool IsStandalone => TrackingArea.IsFivegs;

        protected override TimeSpan StartDuration => TimeSpan.FromSeconds(25);

        public ErrorCode StartCell()
        {
            var failure = Start();
            return failure == null ? ErrorCode.Of(Result.Types.Type.None) : ErrorCode.Of(Result.Types.Type.Error, failure);
        }

        public ErrorCode StopCell()
        {
            Stop();
            return ErrorCode.Of(Result.Types.Type.None);
        }

        /// <summary>Stages a power change; it takes effect with ActivatePendingModifications.</summary>
        public ErrorCode SetCellPower(NrConfig.CellPowerReq request)
        {
            pendingPower = request;
            return ErrorCode.Of(Result.Types.Type.None);
        }

        public void ApplyPendingPower()
        {
            if (pendingPower == null)
            {
                return;
            }

            var power = pendingPower.Power;
            CreatedCellReq.Power = CreatedCellReq.Power ?? new Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common.CellPower();
            if (power?.Dl != null)
            {
                CreatedCellReq.Power.Dl = power.Dl;
            }

            if (power?.Ul != null)
            {
                CreatedCellReq.Power.Ul = power.Ul;
            }

            pendingPower = null;
        }

        public INrCellSchedulerService GetCellScheduler() => this;

        public ErrorCode ConfigureInitialUeScheduling(NrConfig.InitialUeSchedulingReq request)
        {
            InitialUeScheduling = request;
            return ErrorCode.Of(Result.Types.Type.None);
        }

        /// <summary>The band as the running cell reports it (FR1 subcarrier spacing; an FR2 cell has no FR1 part).</summary>
        public CellFrequencyBandPub GetCellFrequencyBand()
        {
            if (CreatedCellReq.Band?.FrequencyRange?.ChoiceCase == NrConfig.CellFrequencyBand.Types.FrequencyRange.ChoiceOneofCase.Fr2)
            {
                return new CellFrequencyBandPub { FrequencyRange = new CellFrequencyBandPub.Types.FrequencyRange() };
            }

            var spacing = CreatedCellReq.Band?.FrequencyRange?.Fr1?.SubcarrierSpacingCommon?.Value
                          ?? CellFrequencyBandPub.Types.Fr1.Types.SubCarrierSpacing.Types.Enum.Enum30khz;
            return new CellFrequencyBandPub
            {
                FrequencyRange = new CellFrequencyBandPub.Types.FrequencyRange
                {
                    Fr1 = new CellFrequencyBandPub.Types.Fr1
                    {
                        SubcarrierSpacingCommon = new CellFrequencyBandPub.Types.Fr1.Types.SubCarrierSpacing { Value = spacing },
                    },
                },
            };
        }
    }

    /// <summary>Copies of behaviour messages, so a behaviour read back is changed only through SetDefaultBehavior.</summary>
    internal static class SimCopy
    {
        /// <summary>
        /// Carries over only the attach and PDN connectivity default bearer QCI and preferred PDN
        /// type, so any other field set through SetDefaultBehavior is dropped here and is missing
        /// when read back, unlike a protobuf Clone(), which copies every field.
        /// </summary>
        public static EpsNasDefaultBehavior Of(EpsNasDefaultBehavior b) => new EpsNasDefaultBehavior
        {
            EmmAttach = b.EmmAttach == null ? null : new EmmAttachBehaviorRequest { Choice = Of(b.EmmAttach.Choice) },
            EpsPdnConnectivity = b.EpsPdnConnectivity == null ? null : new EpsPdnConnectivityBehaviorRequest { Choice = Of(b.EpsPdnConnectivity.Choice) },
        };

        private static EmmAttachBehavior Of(EmmAttachBehavior b)
        {
            if (b == null)
            {
                return null;
            }

            var copy = new EmmAttachBehavior();
            if (b.Attach != null)
            {
                copy.Attach = new EmmAttachProcedure
                {
                    Subbehavior = b.Attach.Subbehavior == null ? null : new EmmAttachSubBehaviors
                    {
                        PdnConnectivity = b.Attach.Subbehavior.PdnConnectivity == null ? null : new EpsPdnConnectivitySubBehavior
                        {
                            DefaultBearerActivateRequest = Of(b.Attach.Subbehavior.PdnConnectivity.DefaultBearerActivateRequest),
                        },
                    },
                };
            }

            return copy;
        }

        private static EpsPdnConnectivityBehavior Of(EpsPdnConnectivityBehavior b)
        {
            if (b == null)
            {
                return null;
            }

            var copy = new EpsPdnConnectivityBehavior();
            if (b.DefaultBearerActivateRequest != null)
            {
                copy.DefaultBearerActivateRequest = Of(b.DefaultBearerActivateRequest);
            }

            return copy;
        }

        private static EpsDefaultBearerActivate Of(EpsDefaultBearerActivate a) => a == null ? null : new EpsDefaultBearerActivate
        {
            Config = a.Config == null ? null : new EpsDefaultBearerConfig
            {
                QosClassIdentifier = a.Config.QosClassIdentifier == null ? null : new EpsQci { Value = a.Config.QosClassIdentifier.Value },
                PreferredPdnType = a.Config.PreferredPdnType == null ? null : new EpsPdnType { Value = a.Config.PreferredPdnType.Value },
            },
        };
    }
}
