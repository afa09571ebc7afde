// Stand-in for the device API's signalling access: SFA, UE, NAS/AS contexts, core network, PLMN, tracking areas and cells.
using System;
using System.Collections.Generic;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Ue.Config;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Nas.Config;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Ue.Nas;

namespace VelreFen.Mrt.DeviceApi.SharedLib.CmxControl
{
    /// <summary>The signalling front end: network emulation on or off.</summary>
    public interface ISfaAccess : IDisposable
    {
        void StartNetworkEmulation();

        void StopNetworkEmulation();
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore
{
    public interface ISignalingAccess
    {
        IUeConfigurator UeConfigurator { get; }

        ICoreNetworkConfigurator CoreNetworkConfigurator { get; }

        IDapiSynchronousDispatcher DapiSynchronousDispatcher { get; }

        IMmfService Mmf { get; }
    }

    public static class SignalingConfigurator
    {
        public static ISignalingAccess GetSignalingAccess(ISfaAccess sfaAccess)
        {
            return Simulation.SimulatedInstrument.From(sfaAccess).SignalingAccess;
        }
    }

    public interface IUeConfigurator
    {
        IUeInstanceService UeInstanceService { get; }

        IUeNasContextConfigurator UeNasContextConfigurator { get; }

        IUeAsContextConfigurator UeAsContextConfigurator { get; }
    }

    public interface IUeInstanceService
    {
        /// <summary>The NAS context of the default UE.</summary>
        IUeNasContextService GetUeNasContext();
    }

    public interface IConnectionControlService
    {
        ErrorCode TriggerCommand(ConnectionTriggerCommandReq request);
    }

    public interface IUeAsContextConfigurator
    {
        IConnectionControlService ConnectionControlService { get; }

        SequenceState WaitForNsaDeployment(TimeSpan timeout, Func<bool> completionCriteria);

        ErrorCode SendLteRrcConnectionRelease(LteRrcReleaseCause.Types.Enum cause);
    }

    public interface IEpsNasBehaviorConfigurator
    {
        /// <summary>A copy of the behaviour in force; change it and hand it to SetDefaultBehavior.</summary>
        EpsNasDefaultBehavior DefaultBehavior { get; }

        void SetDefaultBehavior(EpsNasDefaultBehavior behavior);

        void SetUplaneLoggingLevel(UplaneLogging logging);
    }

    public interface IFivegsNasBehaviorService
    {
        ErrorCode CreateBehavior(CreateBehaviorRequest request);
    }

    public interface IFivegsNasBehaviorConfigurator
    {
        IFivegsNasBehaviorService FivegsNasBehaviorService { get; }

        void SetUplaneLoggingLevel(UplaneLogging logging);
    }

    public interface IAsConfigurator
    {
        ILteServiceService GetLteService();

        INrServiceService GetNrService();

        ErrorCode ActivatePendingModifications(PendingModificationsReq request);
    }

    public interface ICoreNetworkConfigurator : IDisposable
    {
        IEpsNasBehaviorConfigurator EpsNasBehaviorConfigurator { get; }

        IFivegsNasBehaviorConfigurator FivegsNasBehaviorConfigurator { get; }

        IAsConfigurator As { get; }

        IPlmnConfigurator AddPlmn(CreatePlmnRequest request);

        void RemovePlmn(IPlmnConfigurator plmn);

        ISubscriberConfigurator AddSubscriber(CreateSubscriberRequest request);

        void RemoveSubscriber(ISubscriberConfigurator subscriber);

        ErrorCode ConfigureLteLoggingRequest(LteLoggingConfigReq request);

        ErrorCode ConfigureNrLoggingRequest(NrLoggingConfigReq request);
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas
{
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Lte;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Nr;

    public interface ITrackingAreaConfigurator
    {
        ILteCellServiceConfigurator AddLteCell(Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.CreateCellReq request);

        INrCellServiceConfigurator AddNrCell(Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config.CreateCellReq request);

        void RemoveLteCell(ILteCellServiceConfigurator cell);

        void RemoveNrCell(INrCellServiceConfigurator cell);
    }

    public interface IEpsTrackingAreaConfigurator : ITrackingAreaConfigurator
    {
    }

    public interface IFiveGsTrackingAreaConfigurator : ITrackingAreaConfigurator
    {
    }

    public interface IPlmnConfigurator
    {
        IEpsTrackingAreaConfigurator AddEpsTrackingArea(CreateEpsTrackingAreaRequest request);

        IFiveGsTrackingAreaConfigurator Add5GsTrackingArea(Create5gsTrackingAreaRequest request);

        void RemoveTrackingArea(IEpsTrackingAreaConfigurator trackingArea);

        void RemoveTrackingArea(IFiveGsTrackingAreaConfigurator trackingArea);

        FivegsNwFeatureSupport.Types.EmergencyServices.NwFeatureOneOfOneofCase EmergencyServices { get; set; }

        FivegsNwFeatureSupport.Types.EmergencyServicesFallback.NwFeatureOneOfOneofCase EmergencyServicesFb { get; set; }

        FivegsNwFeatureSupport.Types.ImsVoiceOverPs.NwFeatureOneOfOneofCase ImsVoiceOverPs { get; set; }

        FivegsNwFeatureSupport.Types.InterworkingWithoutN26.NwFeatureOneOfOneofCase InterworkingWithoutN26Interface { get; set; }
    }

    public interface ISubscriberConfigurator
    {
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Ue.Nas
{
    public interface IEpsDedicatedBearerConfigurator
    {
        EpsQci.Types.Enum EpsQci { get; }

        EpsBearerStatus.Types.Enum EpsBearerStatus { get; }
    }

    public interface IEpsDefaultBearerConfigurator : ISequenceMachine
    {
        EpsBearerStatus.Types.Enum EpsBearerStatus { get; }

        IEnumerable<IEpsDedicatedBearerConfigurator> DedicatedBearerConfigurators { get; }
    }

    public interface IFiveGsPduSessionConfigurator
    {
        FivegsPduSessionStatus.Types.Enum FivegsPduSessionStatus { get; }
    }

    public interface IUeNasContextConfigurator
    {
        IEnumerable<IEpsDefaultBearerConfigurator> EpsDefaultBearerConfigurators { get; }

        IEnumerable<IFiveGsPduSessionConfigurator> FiveGsPduSessionConfigurators { get; }

        SequenceState WaitForAttach(TimeSpan timeout);

        SequenceState WaitForAttach(TimeSpan timeout, Action<EmmAttachPub> handler, Func<bool> completionCriteria);

        SequenceState WaitForDefaultBearerActivation(int epsBearerId, TimeSpan timeout, Action<IEpsDefaultBearerConfigurator> handler, Func<bool> completionCriteria);

        SequenceState WaitForRegister(TimeSpan timeout);

        SequenceState WaitForPduSessionActivation(string dataNetworkName, TimeSpan timeout, Action<IFiveGsPduSessionConfigurator> handler, Func<bool> completionCriteria);

        ErrorCode EstablishDedicatedEpsBearer(EpsDefaultBearerConfig config);

        ErrorCode SendEmmDetachRequest(EmmCause.Types.Enum cause);
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Lte
{
    public interface ILteCellService
    {
        ResourceName ResourceName { get; }

        ErrorCode StartCell();

        ErrorCode StopCell();
    }

    public interface ILteCellServiceConfigurator
    {
        ILteCellService LteCellService { get; }
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Nr
{
    using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Nr.Config;

    public interface INrCellServiceConfigurator
    {
        INrCellService NrCellService { get; }

        /// <summary>The request the cell was created with.</summary>
        Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config.CreateCellReq CreatedCellReq { get; }
    }
}

namespace VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Nr.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub;

    public interface INrCellSchedulerService
    {
        ErrorCode ConfigureInitialUeScheduling(InitialUeSchedulingReq request);
    }

    public interface INrCellService
    {
        ResourceName ResourceName { get; }

        ErrorCode StartCell();

        ErrorCode StopCell();

        ErrorCode SetCellPower(CellPowerReq request);

        INrCellSchedulerService GetCellScheduler();

        CellFrequencyBandPub GetCellFrequencyBand();
    }
}

namespace VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;

    public interface ILteServiceService
    {
        IPubSubService<LteProtocolEvent> GetProtocolEvent();
    }

    public interface INrServiceService
    {
        IPubSubService<NrProtocolEvent> GetProtocolEvent();
    }
}

namespace VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Nas.Config
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Pubsub;

    public interface IEtcService
    {
        ErrorCode TriggerCommand(EtcTriggerCommandRequest request);
    }

    public interface INasTransportService
    {
        ErrorCode SetLpp(SendLppRequest request);
    }

    public interface ISm5gService
    {
        FivegsPduSession GetFivegsPduSessionMessage(ResourceName pduSession);
    }

    public interface IEsmService
    {
        EpsDefaultBearer GetEpsDefaultBearerMessage(ResourceName defaultBearer);
    }

    public interface IUeNasContextService
    {
        IPubSubService<EpsDlPeerMsgPub> EpsDlPeerMsgService { get; }

        IPubSubService<EpsUlPeerMsgPub> EpsUlPeerMsgService { get; }

        IPubSubService<FivegsDlPeerMsgPub> FivegsDlPeerMsgService { get; }

        IPubSubService<FivegsUlPeerMsgPub> FivegsUlPeerMsgService { get; }

        IEtcService EtcService { get; }

        INasTransportService NasTransportService { get; }

        ISm5gService Sm5gService { get; }

        IEsmService EsmService { get; }
    }
}

namespace VelreFen.Mrt.DeviceApi.SharedLib.SignalingExtension
{
    using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;

    public interface IUeConfiguratorExtensions
    {
        ErrorCode SendLteRrcConnectionReconfiguration(PeerLocalConfigType.Types.Enum configType);
    }

    public interface ISignalingAccessWithExtensions
    {
        IUeConfiguratorExtensions UeConfigurator { get; }
    }

    public static class SignalingExtensionsFactory
    {
        public static ISignalingAccessWithExtensions GetSignalingAccessWithExtensions(ISfaAccess sfaAccess)
        {
            return Simulation.SimulatedInstrument.From(sfaAccess).SignalingAccessWithExtensions;
        }
    }
}
