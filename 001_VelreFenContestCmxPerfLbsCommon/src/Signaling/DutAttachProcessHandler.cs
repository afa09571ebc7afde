/*
 * Drives a device under test through cell setup and attach for a location test, using the network
 * deployment option read from the core network settings. Callers run CreateCellorCells, then
 * StartCellorCells, then PerformCommonAttach, and tear down with StopAllCells, DeleteAllCells and
 * Dispose; each step advances the public State. Option1 and the Option3 family build LTE cells in
 * one EPS tracking area, and Option3 variants add their NR cells to that same area. Option2 builds
 * NR cells in a 5GS tracking area, plus LTE cells in a second EPS tracking area when EPS fallback
 * is set. Attach subscribes error and capability handlers to the provider's peer-message
 * listeners, waits on the UE configurator's signaling sequences, and then handles capabilities,
 * IMS, NSA, the UE IP and an optional emergency call. Failures other than thread aborts are logged
 * and rethrown as TestRecoveryException.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Exception;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
    using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Lte;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Nr;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
    using Result = Rs.Mrt.Testenvironment.Signaling.Sri.Common.Result;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps.Pubsub;
    using Litseners;
    using VelreFen.Mrt.DeviceApi.ServiceProvider;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;
    using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Ue.Nas;
    using System.Linq;
    using Handlers;
    using Ims;
    using NSA;
    using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
    using VelreFen.Contest.Technologies.Lbs;
    using Cell.NR;
    using MMF;

    /// <summary>
    /// Owns the LTE and NR cell objects it creates and the event subscriptions it adds to the
    /// shared peer-message listeners, which Dispose releases.
    /// </summary>
    public class DutAttachProcessHandler : IDisposable
    {
        /// <summary>
        /// Supplies the deployment option, the tracking areas that cells are created in, and the
        /// tracking-area list that DeleteAllCells removes cells from and then empties.
        /// </summary>
        private readonly CoreNetworkConfigurator coreNetworkConfigurator;

        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// Holds every cell configuration for the test; CreateLteCell and CreateNrCell each walk
        /// the whole list and keep only entries whose CellData has the matching LTE or NR settings
        /// type.
        /// </summary>
        private readonly IReadOnlyList<ICellConfigurationWithPath<ICellSettingsCommon>> cellSettingsCommon;

        private readonly LbsConformanceContainer settings;

        /// <summary>
        /// Collects each LTE cell's service configurator at creation so DeleteAllCells can remove
        /// it from its tracking area later.
        /// </summary>
        private readonly IList<ILteCellServiceConfigurator> lteCellServiceConfigurators;

        private readonly IList<INrCellServiceConfigurator> nrCellServiceConfigurators;

        /// <summary>
        /// Receives UE capability and attach request messages while an attach is in progress, and
        /// is queried afterwards by CheckUeCapability.
        /// </summary>
        private readonly UeCapabilityHandler ueCapabilityHandler;

        /// <summary>
        /// Set at the end of the first Dispose call so later calls return at once.
        /// </summary>
        private bool disposed;

        public DutAttachProcessHandler(
            CoreNetworkConfigurator coreNetworkConfigurator,
            ILbsCommonServiceProvider commonServiceProvider,
            IReadOnlyList<ICellConfigurationWithPath<ICellSettingsCommon>> cellSettingsCommon,
            LbsConformanceContainer settings)
        {
            this.coreNetworkConfigurator = coreNetworkConfigurator;
            this.commonServiceProvider = commonServiceProvider;
            this.cellSettingsCommon = cellSettingsCommon;
            this.settings = settings;
            // Cached for EstablishDedicatedEpsBearerNr; the other methods reach the UE
            // configurator through commonServiceProvider.SignalingAccess each time.
            this.UeConfigurator = commonServiceProvider.SignalingAccess.UeConfigurator;
            this.State = AttachProcessState.CellsNotCreated;
            // The deployment option is read once here, and every method branches on this stored
            // value.
            this.ArchitectureDeployment = coreNetworkConfigurator.Settings.DeploymentOption;
            this.lteCellServiceConfigurators = new List<ILteCellServiceConfigurator>();
            this.nrCellServiceConfigurators = new List<INrCellServiceConfigurator>();
            this.ueCapabilityHandler = new UeCapabilityHandler(commonServiceProvider);
            this.ErrorHandler = new ErrorCaseHandler();
        }

        /// <summary>
        /// Moves from CellsNotCreated through CellsCreated and CellsStarted to the attached states
        /// as the lifecycle methods succeed; no catch block changes it, so a failed step does not
        /// advance it.
        /// </summary>
        public AttachProcessState State { get; set; }

        /// <summary>
        /// FetchUeInternetIp replaces this value when the network reports an address, and a
        /// successful emergency call replaces it again with the emergency IP; otherwise the initial
        /// value stays.
        /// </summary>
        public string UeIpAddress { get; set; } = "172.22.1.100";

        public ErrorCaseHandler ErrorHandler { get; }

        private NetworkArchitectureDeployment ArchitectureDeployment { get; }

        /// <summary>
        /// Written only by HandleEmmAttach and read by the completion check of the SIM-less LTE
        /// attach. Starting at DEREGISTERED keeps that check false until an attach publication
        /// reports registration.
        /// </summary>
        private EmmRegistrationState EmmRegState { get; set; } = new EmmRegistrationState { Value = EmmRegistrationState.Types.Enum.DEREGISTERED };

        private IUeConfigurator UeConfigurator { get; }

        /// <summary>
        /// Keyed by CellId, so Dictionary.Add in CreateLteCell throws on a repeated CellId, which
        /// CreateCellorCells turns into a TestRecoveryException. Later methods use First() as the
        /// LTE cell to start, redirect to or read settings from, and that call throws on an empty
        /// dictionary.
        /// </summary>
        public Dictionary<int, Cell.LTE.LteCell> LteCell { get; } = new Dictionary<int, Signaling.Cell.LTE.LteCell>();

        /// <summary>
        /// Keyed by CellId, as LteCell is. On an empty dictionary every First() call on it throws
        /// InvalidOperationException, which is why PerformCommonAttach tests Count before reading
        /// the FR2 flag.
        /// </summary>
        public Dictionary<int, NrCell> NrCell { get; } = new Dictionary<int, NrCell>();

        /// <summary>
        /// Runs the shared cleanup once and suppresses finalization, following the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the tracking areas and cell objects for the deployment option and sets State to
        /// CellsCreated on success. For example, Option3A takes the first branch: one EPS tracking
        /// area receives every LTE configuration and then every NR configuration. Option2 without
        /// EPS fallback adds only a 5GS tracking area holding the NR cells. Any other option is
        /// reported and throws NotImplementedException, which the catch rewraps.
        /// </summary>
        public void CreateCellorCells()
        {
            try
            {
                // State is reset first, so a failure below leaves it at CellsNotCreated.
                this.State = AttachProcessState.CellsNotCreated;
                if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1 ||
                    this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 ||
                    this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A ||
                    this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
                {
                    // The EPS peer-message listener is created before any cell so later steps such
                    // as LteAttach and NsaDeployment can subscribe to it.
                    this.commonServiceProvider.PeerMsgListener = new PeerMsgListener(this.commonServiceProvider);
                    ITrackingAreaConfigurator trackingArea3 = this.coreNetworkConfigurator.AddEpsTrackingArea();
                    // When the tracking-area list is null, the area is not recorded, but cells are
                    // still created in it.
                    this.coreNetworkConfigurator.TrackingAreaConfigurator?.Add(trackingArea3);
                    this.CreateLteCell(trackingArea3);
                    if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 ||
                        this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A ||
                        this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
                    {
                        this.CreateNrCell(trackingArea3);
                    }
                }
                else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
                {
                    this.commonServiceProvider.PeerMsgListenerNr = new PeerMsgListenerNr(this.commonServiceProvider);
                    ITrackingAreaConfigurator trackingArea2 = this.coreNetworkConfigurator.Add5GsTrackingArea();
                    this.coreNetworkConfigurator.TrackingAreaConfigurator?.Add(trackingArea2);
                    this.CreateNrCell(trackingArea2);
                    // With EPS fallback, the LTE tracking area is added after the 5GS one, which
                    // is why DeleteAllCells addresses it at index 1.
                    if (this.settings.NetworkSettings.EpsFallBack) 
                    {
                        this.commonServiceProvider.PeerMsgListener = new PeerMsgListener(this.commonServiceProvider);
                        ITrackingAreaConfigurator trackingArea3 = this.coreNetworkConfigurator.AddEpsTrackingArea();
                        this.coreNetworkConfigurator.TrackingAreaConfigurator?.Add(trackingArea3);
                        this.CreateLteCell(trackingArea3);
                    }
                }
                else
                {
                    DslReport.Error($"Architecture option {this.ArchitectureDeployment} selected not yet available nor implemented for LBS scenario");
                    throw new NotImplementedException();
                }

                this.State = AttachProcessState.CellsCreated;
            }
            catch (System.Exception e)
            {
                // Thread aborts are rethrown untouched so the run can stop. Every other exception
                // is logged and replaced by a TestRecoveryException that keeps only its message.
                if (e is ThreadAbortException)
                {
                    throw;
                }

                DslTrace.Error(e.Message, nameof(this.CreateCellorCells));
                throw new TestRecoveryException(e.Message);
            }
        }

        /// <summary>
        /// Starts the first cell of each radio type the option uses and sets State to CellsStarted.
        /// For Option2, only the NR cell starts here even when EPS fallback is set; SaAttach starts
        /// the LTE cell once the PDU session is active. An empty cell dictionary makes First()
        /// throw, which surfaces as a TestRecoveryException.
        /// </summary>
        public void StartCellorCells()
        {
            try
            {
                if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1)
                {
                    DslReport.Information("Starting LTE Cell");
                    // Only the first LTE cell is started; any further LTE cells stay created but
                    // are not started.
                    this.LteCell.First().Value.StartCell();
                }
                else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
                {
                    DslReport.Information("Starting NR Cell");
                    this.NrCell.First().Value.StartCell();
                }
                else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 ||
                         this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A ||
                         this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
                {
                    DslReport.Information("Starting LTE Cell");
                    this.LteCell.First().Value.StartCell();
                    DslReport.Information("Starting NR Cell");
                    this.NrCell.First().Value.StartCell();
                }
                else
                {
                    DslReport.Error($"Architecture option {this.ArchitectureDeployment} selected not yet available nor implemented for LBS scenario");
                    throw new NotImplementedException();
                }

                this.State = AttachProcessState.CellsStarted;
            }
            catch (System.Exception e)
            {
                if (e is ThreadAbortException)
                {
                    throw;
                }

                DslTrace.Error(e.Message, nameof(this.StartCellorCells));
                throw new TestRecoveryException(e.Message);
            }
        }

        /// <summary>
        /// Attaches the device for the deployment option, then in order checks capabilities, waits
        /// for IMS registration, adds NR for NSA, reads the internet IP and optionally sets up an
        /// emergency call. Only Option1, Option3 and Option2 pass the first branch; any other
        /// option throws NotImplementedException before anything else runs. This method has no
        /// catch of its own, so TestRecoveryException and other exceptions from the helpers
        /// propagate directly.
        /// </summary>
        public void PerformCommonAttach(ImsSignaling imsSignaling)
        {
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1 ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3)
            {
                this.LteAttach();
            }
            else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                this.SaAttach();
            }
            else
            {
                DslReport.Error($"Architecture option {this.ArchitectureDeployment} selected not yet available nor implemented for LBS scenario");
                throw new NotImplementedException();
            }

            // Bypass check if Ignore Capability check
            if (!(this.commonServiceProvider.DutInformationService.Rrm.IngoreUeCapability) && this.commonServiceProvider.DapiIpAddress != "127.0.0.1")
            {
                // Do not perform UE Capability check when FR2 is enabled
                // MMW CA does not upsize MIMO to support COMBO between non-supported band and supported band (999) 
                if (this.NrCell.Count == 0 || !this.NrCell.First().Value.NrCellSettings.EnableFr2)
                {
                    // Runs when the ignore flag is off, the device API is not on the loopback
                    // address, and either no NR cell exists or the first NR cell does not have
                    // EnableFr2 set.
                    this.CheckUeCapability();
                }
                else
                {
                    DslTrace.Information("Skipping Capability check for FR2", nameof(this.PerformCommonAttach));
                }
            }
            else
            {
                DslReport.Warning("IngoreUeCapability check enabled");
                // The skipped check is recorded as a restriction on the verdict, so the result
                // shows that capabilities were not verified.
                this.commonServiceProvider.VerdictReporter.AddRestriction(
                    RestrictionType.IntegrationModeEnabled, "IngoreUeCapability check enabled");
            }

            // DUT Attach to IMS
            if (this.IsImsEnabled())
            {
                // Waits for IMS registration, passing the emergency-call setting on; State becomes
                // DutAttachedIms once the wait returns.
                imsSignaling.WaitforImsRegistration(this.settings.Common.UseEmergencyCall);
                this.State = AttachProcessState.DutAttachedIms;
            }

            // Trigger Nr addition
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
            {
                this.NsaDeployment();
            }

            // Reads the address from the default EPS bearer or the 5GS PDU session that the attach
            // above set up.
            this.FetchUeInternetIp();

            // DUT Attach to IMS EmergencySetup
            if (this.settings.Common.UseEmergencyCall && !this.settings.IsSimless)
            {
                DslTrace.Information("Emergency Call Required by test case setting", nameof(this.PerformCommonAttach));
                var ec = new ImsMoCallSetup(this.commonServiceProvider);
                // With EPS fallback, the call is dialed over NR. Once the 5G Service Accept
                // arrives, the first NR cell is redirected to the downlink channel number of the
                // first LTE cell. If no Service Accept is seen, the redirect is skipped and the
                // call-setup wait still runs.
                if (this.settings.NetworkSettings.EpsFallBack) 
                {
                    ec.ConfigureImsCallSignalingType();
                    ec.Dial911();
                    var waitMmResponse = new WaitForPeerMessageNr<mddb_nas5g._Mm5gMsgServiceAccept>(this.commonServiceProvider, 60);
                    if (waitMmResponse.Received)
                    {
                        DslTrace.Information("Service Accept Sent", nameof(this.PerformCommonAttach));
                        DslReport.Information("Triggering Redirection for EPS-FB");
                        this.NrCell.First().Value.RedirectReq((uint)this.LteCell.First().Value.CellSettingsCommon.ChannelNumber.Ndl);
                    }

                    ec.WaitforImsMoCallSetup(0);
                }
                else
                {
                    ec.EstablishImsMoCall(0);
                }

                // The emergency IP overrides the internet address chosen by FetchUeInternetIp, and
                // State moves to DutAttachedEmergency.
                this.UeIpAddress = ec.EmergencyIpAddress;
                this.State = AttachProcessState.DutAttachedEmergency;

                // From this point, a network request to deactivate an EPS bearer is handed to the
                // error handler.
                this.commonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest += new PeerMsgEventHandler<mddb_eps_nas_all._EsmDeactivateEpsBearerContextRequest>(this.ErrorHandler.HandleDeactivateEpsBearer);
            }
        }

        /// <summary>
        /// Stops every created cell, LTE first and then NR, and then powers the device off through
        /// the automation service. The cell objects stay in the dictionaries until DeleteAllCells
        /// clears them.
        /// </summary>
        public void StopAllCells()
        {
            foreach (Cell.LTE.LteCell cell in this.LteCell.Values)
            {
                cell.StopCell();
            }

            foreach (NrCell cell in this.NrCell.Values)
            {
                cell.StopCell();
            }

            this.commonServiceProvider.AutomationService.PowerDut(false);
        }

        /// <summary>
        /// Removes each collected cell service configurator from its tracking area, clears the
        /// configurator lists and cell dictionaries, and finally empties the tracking-area list.
        /// </summary>
        public void DeleteAllCells()
        {
            if (this.lteCellServiceConfigurators != null)
            {
                foreach (ILteCellServiceConfigurator lteCellServiceConfigurator in this.lteCellServiceConfigurators)
                {
                    if (this.settings.NetworkSettings.EpsFallBack)
                    {
                        // Index 1 is the EPS tracking area that the Option2 path with EPS fallback
                        // adds after the 5GS one; without fallback, the LTE cells are in the first
                        // tracking area.
                        this.coreNetworkConfigurator.TrackingAreaConfigurator?[1].RemoveLteCell(lteCellServiceConfigurator);
                    }
                    else
                    {
                        this.coreNetworkConfigurator.TrackingAreaConfigurator?.First().RemoveLteCell(lteCellServiceConfigurator);
                    }
                }

                this.lteCellServiceConfigurators.Clear();
                this.LteCell?.Clear();
            }

            if (this.nrCellServiceConfigurators != null)
            {
                foreach (INrCellServiceConfigurator nrCellServiceConfigurator in this.nrCellServiceConfigurators)
                {
                    // NR cells are in the first tracking area for every option that creates them:
                    // the 5GS area for Option2 and the shared EPS area for the Option3 family.
                    this.coreNetworkConfigurator.TrackingAreaConfigurator?.First().RemoveNrCell(nrCellServiceConfigurator);
                }

                this.nrCellServiceConfigurators.Clear();
                this.NrCell?.Clear();
            }

            // Cleared only after the removals, because the loops above index into this list.
            this.coreNetworkConfigurator.TrackingAreaConfigurator?.Clear();
        }

        // Supporting functions =======================================
        private void CreateLteCell(ITrackingAreaConfigurator trackingAreaConfigurator)
        {
            // Each LTE configuration is registered in LteCell before CreateCell runs in the given
            // tracking area, and its service configurator is collected only after CreateCell
            // returns.
            foreach (ICellConfigurationWithPath<ICellSettingsCommon> cell in this.cellSettingsCommon)
            {
                if (cell.CellData is ICellSettingsLte)
                {
                    this.LteCell.Add(cell.CellId, new Signaling.Cell.LTE.LteCell(this.commonServiceProvider, cell));
                    DslReport.Information($"Create LTE Cell [CellId:{cell.CellId}, Band: {cell.Band}]");
                    this.LteCell[cell.CellId].CreateCell(trackingAreaConfigurator);
                    this.lteCellServiceConfigurators.Add(this.LteCell[cell.CellId].LteCellServiceConfigurator);
                }
            }
        }

        /// <summary>
        /// Mirrors CreateLteCell for NR settings, without the per-cell report.
        /// </summary>
        private void CreateNrCell(ITrackingAreaConfigurator trackingAreaConfigurator)
        {
            foreach (ICellConfigurationWithPath<ICellSettingsCommon> cell in this.cellSettingsCommon)
            {
                if (cell.CellData is ICellSettingsNr)
                {
                    this.NrCell.Add(cell.CellId, new NrCell(this.commonServiceProvider, cell));
                    this.NrCell[cell.CellId].CreateCell(trackingAreaConfigurator);
                    this.nrCellServiceConfigurators.Add(this.NrCell[cell.CellId].NrCellServiceConfigurator);
                }
            }
        }

        /// <summary>
        /// Adds the NR leg to an LTE attach. It subscribes the SCG failure handler, optionally
        /// checks NR visibility with a B1 measurement, requests a dedicated EPS bearer and waits
        /// for the UE to report NSA deployment. State becomes DutAttachedNr only when both the
        /// bearer request and the wait succeed; otherwise a TestRecoveryException is thrown and
        /// rewrapped with the same message by the catch.
        /// </summary>
        private void NsaDeployment()
        {
            try
            {
                this.commonServiceProvider.PeerMsgListener.OnSCGFailureInformationNR_r15 += new PeerMsgEventHandler<mddb_lterrcasn1._SCGFailureInformationNR_r15>(this.ErrorHandler.SCGFailureInformationNR_r15Handler);

                // The measurement step is skipped when the test parameter is "False", on a
                // loopback device API, or for cells built with EnableFr2. A failed measurement
                // only warns and does not stop the deployment.
                if (!TcConfigurationReader.GetParameterValue("ConfigureNrMeasurement").Equals("False") && this.commonServiceProvider.DapiIpAddress != "127.0.0.1" && !this.NrCell.First().Value.NrCellSettings.EnableFr2)
                {
                    // Equals is an exact, case-sensitive comparison, so only the text False turns
                    // the measurement off. While on, the B1 MMF rule stays active only around the
                    // reconfiguration and measurement and is deleted afterwards.
                    var sendB1Mmr = new RrcReconfigMeasurementB1(this.NrCell.First().Value);
                    IMmfRuleIdentifier ruleIdentifier =
                        this.commonServiceProvider.MmfConfigurator.ActivateRule(sendB1Mmr);

                    DslTrace.Information("B1 Measurement IE is Configured RRCConnectionReConfiguration", nameof(this.NsaDeployment));
                    // The reconfiguration is triggered after the rule is activated, so the B1
                    // measurement configuration goes out with it.
                    this.LteCell.First().Value.TriggerRrcConnectionReconfiguration();
                    DslTrace.Information("Measurement Reconfiguration is sent to DUT", nameof(this.NsaDeployment));

                    var measurementsB1 = new LteNrMeasurementsB1(this.commonServiceProvider, true);

                    DslReport.Information("Verify Nr Cell is visible to UE by Measurement");
                    if (measurementsB1.StartMeasurement() == LbsVerdict.Passed)
                    {
                        DslReport.Information("Nr Cell is visible to UE");
                        this.commonServiceProvider.DispatcherSleep(3000);
                    }
                    else
                    {
                        DslReport.Warning("Nr Cell is not visible to UE");
                    }

                    // delete rule
                    this.commonServiceProvider.MmfConfigurator.DeleteRule(ruleIdentifier);
                }

                // The temporary device API timeout applies while the dedicated bearer is requested
                // and is disposed right after.
                var temporaryTimeoutDisposable = this.commonServiceProvider.DapiHandle.SetTemporaryTimeout(20000);
                var nsaDeploymentResult = this.EstablishDedicatedEpsBearerNr();
                DslTrace.Information("5G cell added to Lte network", nameof(this.NsaDeployment));
                temporaryTimeoutDisposable.Dispose();

                // UE Message Waits
                if (nsaDeploymentResult == LbsVerdict.Passed)
                {
                    // The NSA wait has a two-second limit and no callback; any result other than
                    // Successful counts as Failed.
                    var result = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeAsContextConfigurator.WaitForNsaDeployment(TimeSpan.FromSeconds(2), null);
                    nsaDeploymentResult = result == SequenceState.Successful ? LbsVerdict.Passed : LbsVerdict.Failed;
                }

                if (nsaDeploymentResult == LbsVerdict.Passed)
                {
                    DslReport.Information($"Nsa Deployment - Nr Msg3 Received {nsaDeploymentResult}");
                    this.State = AttachProcessState.DutAttachedNr;
                }
                else
                {
                    DslTrace.Error(" NSA Deployment failed: ErrorReturn: " + nsaDeploymentResult, nameof(this.NsaDeployment));
                    throw new TestRecoveryException(" NSA Deployment failed");
                }
            }
            catch (System.Exception e)
            {
                if (e is ThreadAbortException)
                {
                    throw;
                }

                DslTrace.Error(e.Message, nameof(this.NsaDeployment));
                throw new TestRecoveryException(e.Message);
            }
        }

        /// <summary>
        /// Waits up to timer seconds for the LTE attach, then for an active default EPS bearer,
        /// setting State to DutAttachedLte after the attach. For example, the default of 500
        /// becomes TimeSpan.FromSeconds(500), a 500-second wait. Failure of either wait ends in a
        /// TestRecoveryException.
        /// </summary>
        private void LteAttach(int timer = 500)
        {
            try
            {
                // The error handlers stay subscribed until Dispose removes them. The capability
                // handlers are added before the wait so they receive the capability and attach
                // request messages exchanged during attach.
                this.commonServiceProvider.PeerMsgListener.OnRrcConnectionReestablishmentRequest += new PeerMsgEventHandler<mddb_lterrcasn1._RRCConnectionReestablishmentRequest>(this.ErrorHandler.HandleRrcConnectionReestablishmentRequest);
                this.commonServiceProvider.PeerMsgListener.OnEmmMsgDetachRequest += new PeerMsgEventHandler<mddb_eps_nas_all._EmmMsgDetachRequest>(this.ErrorHandler.HandleEmmMsgDetachRequest);
                this.commonServiceProvider.PeerMsgListener.OnUECapabilityInformation += new PeerMsgEventHandler<mddb_lterrcasn1._UECapabilityInformation>(this.ueCapabilityHandler.HandleRrcPeerMsg);
                this.commonServiceProvider.PeerMsgListener.OnEmmMsgAttachRequest += new PeerMsgEventHandler<mddb_eps_nas_all._EmmMsgAttachRequest>(this.ueCapabilityHandler.HandleEmmMsgAttachRequest);

                DslReport.Information($"Wait {timer}s for LTE attach ...");

                // For SIM-less runs, the wait also gets HandleEmmAttach as a callback and
                // completes when EmmRegState reports REGISTERED; otherwise the configurator's own
                // attach wait decides.
                var sequenceResult = this.settings.IsSimless ? this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.WaitForAttach(TimeSpan.FromSeconds(timer), this.HandleEmmAttach, () => this.EmmRegState.Value == EmmRegistrationState.Types.Enum.REGISTERED) : this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.WaitForAttach(TimeSpan.FromSeconds(timer));
                if (sequenceResult == SequenceState.Successful)
                {
                    DslReport.Information("LTE Attach Successful");
                    this.State = AttachProcessState.DutAttachedLte;
                    // The capability handlers are removed once the attach succeeds. Unsubscribing
                    // with a new delegate works because delegates compare equal by target and
                    // method.
                    this.commonServiceProvider.PeerMsgListener.OnUECapabilityInformation -= new PeerMsgEventHandler<mddb_lterrcasn1._UECapabilityInformation>(this.ueCapabilityHandler.HandleRrcPeerMsg);
                    this.commonServiceProvider.PeerMsgListener.OnEmmMsgAttachRequest -= new PeerMsgEventHandler<mddb_eps_nas_all._EmmMsgAttachRequest>(this.ueCapabilityHandler.HandleEmmMsgAttachRequest);

                    // Completes when any default EPS bearer configurator reports ACTIVE, within a
                    // 60-second limit.
                    sequenceResult = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.WaitForDefaultBearerActivation(5, TimeSpan.FromSeconds(60), null, () => this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.EpsDefaultBearerConfigurators.Any(e => EpsBearerStatus.Types.Enum.ACTIVE.Equals(e.EpsBearerStatus)));

                    if (sequenceResult == SequenceState.Successful)
                    {
                        DslTrace.Information("Eps Default Bearer Activated", nameof(this.LteAttach));

                        // SIM-less runs activate a security mode MMF rule and then send an AT
                        // command request asking for 911 to be dialed.
                        if (this.settings.IsSimless)
                        {
                            DslReport.Information("Activating SecMode MMF");
                            SecModeCommand secCommandMmf = new SecModeCommand();
                            this.commonServiceProvider.MmfConfigurator.ActivateRule(secCommandMmf);

                            this.commonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATD 911", true, TimeSpan.MaxValue, "Dial 911 and press OK."));
                            DslReport.Information("Dial 911");
                        }

                        // Returns only on the fully successful path; every other path falls
                        // through to the failure below.
                        return;
                    }
                }

                // Reached when either wait is not Successful; the catch below rewraps this
                // exception with the same message.
                DslTrace.Error("LTE registration failed", nameof(this.LteAttach));
                throw new TestRecoveryException("LTE registration failed");
            }
            catch (System.Exception e)
            {
                if (e is ThreadAbortException)
                {
                    throw;
                }

                DslTrace.Error(e.Message, nameof(this.LteAttach));
                throw new TestRecoveryException(e.Message);
            }
        }

        /// <summary>
        /// Waits up to timer seconds for NR registration and sets State to DutAttachedNr. It then
        /// waits up to 60 seconds for any 5GS PDU session to become ACTIVE. With EPS fallback, the
        /// first LTE cell is started only after that PDU session succeeds.
        /// </summary>
        private void SaAttach(int timer = 500)
        {
            try
            {
                DslReport.Information($"Wait {timer}s for NR attach ...");

                this.commonServiceProvider.PeerMsgListenerNr.OnRrcReestablishmentRequest += new PeerMsgEventHandler<mddb_nrrrcasn1._RRCReestablishmentRequest>(this.ErrorHandler.HandleRrcReestablishmentRequest);
                this.commonServiceProvider.PeerMsgListenerNr.OnNrUeCapabilityInformation += new PeerMsgEventHandler<mddb_nrrrcasn1._UECapabilityInformation>(this.ueCapabilityHandler.HandleRrcPeerMsg);

                SequenceState sequenceResult = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.WaitForRegister(TimeSpan.FromSeconds(timer));

                if (sequenceResult == SequenceState.Successful)
                {
                    this.State = AttachProcessState.DutAttachedNr;
                    DslReport.Information("NR registration successful");

                    if (this.IsImsEnabled())
                    {
                        // Wait for Nr RrcReconfig to Complete
                        var waitForReconfig = new WaitForPeerMessageNr<mddb_nrrrcasn1._RRCReconfiguration>(this.commonServiceProvider, 60);
                        // The IMS reconfiguration MMF rule is activated only if the NR RRC
                        // reconfiguration was received; otherwise the attach continues without it.
                        if (waitForReconfig.Received)
                        {
                            var nrRrcReconfigIms = new NrRrcReconfigIms();
                            this.commonServiceProvider.MmfConfigurator.ActivateRule(nrRrcReconfigIms);
                        }
                    }

                    DslReport.Information($"Waiting for NR PDU Session Activation");
                    sequenceResult = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.WaitForPduSessionActivation("DNN", TimeSpan.FromSeconds(60), null, () => this.commonServiceProvider.SignalingAccess.UeConfigurator.UeNasContextConfigurator.FiveGsPduSessionConfigurators.Any(e => FivegsPduSessionStatus.Types.Enum.ACTIVE.Equals(e.FivegsPduSessionStatus)));
                    // The NR capability handler is removed before the PDU session result is
                    // checked, so it is released on success and on failure alike.
                    this.commonServiceProvider.PeerMsgListenerNr.OnNrUeCapabilityInformation -= new PeerMsgEventHandler<mddb_nrrrcasn1._UECapabilityInformation>(this.ueCapabilityHandler.HandleRrcPeerMsg);
                    if (sequenceResult == SequenceState.Successful)
                    {
                        DslReport.Information($" NR PDU Session Activated");
                    }
                    else
                    {
                        DslTrace.Error(" NR PDU Session Activation failed", nameof(this.SaAttach));
                        throw new TestRecoveryException("NR PDU Session Activation failed");
                    }

                    if (this.settings.NetworkSettings.EpsFallBack) 
                    {
                        DslReport.Information("Starting LTE Cell");
                        this.LteCell.First().Value.StartCell();
                    }
                }
                else
                {
                    DslTrace.Error("NR registration failed", nameof(this.SaAttach));
                    throw new TestRecoveryException("NR registration failed");
                }
            }
            catch (System.Exception e)
            {
                if (e is ThreadAbortException)
                {
                    throw;
                }

                DslTrace.Error(e.Message, nameof(this.SaAttach));
                throw new TestRecoveryException(e.Message);
            }
        }

        /// <summary>
        /// Chooses capability checks by option. Option1 and Option3 check location capability when
        /// CheckLbsCapability is set. The Option3 family checks DC-NR, EN-DC and NR band support,
        /// and Option2 checks standalone NR band support; both band checks use the first NR cell's
        /// settings. Option3 therefore gets both the location and the NSA checks.
        /// </summary>
        private void CheckUeCapability()
        {
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1 ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3)
            {
                if (this.settings.CheckLbsCapability)
                {
                    this.ueCapabilityHandler.CheckLocationCapabilitySupport();
                }
            }

            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
            {
                this.ueCapabilityHandler.CheckDcnrSupport();
                this.ueCapabilityHandler.CheckEndcSupport();
                this.ueCapabilityHandler.CheckNrBandSupport(this.NrCell.First().Value.CellSettingsCommon);
            }

            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                this.ueCapabilityHandler.CheckSaNrBandSupport(this.NrCell.First().Value.CellSettingsCommon);
            }
        }

        /// <summary>
        /// Requests a dedicated EPS bearer with a null argument and maps a Success result code to
        /// Passed, and any other code to Failed.
        /// </summary>
        private LbsVerdict EstablishDedicatedEpsBearerNr()
        {
            ErrorCode errorCode = this.UeConfigurator.UeNasContextConfigurator.EstablishDedicatedEpsBearer(null);
            return errorCode.Code.Value.Equals(Result.Types.Type.Success) ? LbsVerdict.Passed : LbsVerdict.Failed;
        }

        /// <summary>
        /// Callback for the SIM-less attach wait; storing the published registration state is what
        /// lets that wait's completion check succeed.
        /// </summary>
        private void HandleEmmAttach(EmmAttachPub message)
        {
            DslTrace.Information($"Lte Attach State Evaluator: received Emm Attach {message.RegistrationState}", nameof(this.HandleEmmAttach));
            this.EmmRegState = message.RegistrationState;
        }

        /// <summary>
        /// Reads the data network name and the IPv4 and IPv6 addresses of the fixed PDU session
        /// resource for Option2, or of the fixed default EPS bearer resource otherwise, and picks
        /// UeIpAddress from them. For example, with both addresses present UeIpAddress ends as the
        /// IPv6 one, or as the IPv4 one when InitialTransportMethod is IpV4. With neither present,
        /// it keeps its previous value.
        /// </summary>
        private void FetchUeInternetIp()
        {
            string ueInternetIp4;
            string ueInternetIp6;
            string pdnValue;
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                var pduSessionIdentity = new Rs.Mrt.Common.ResourceName
                {
                    Value = "//mrt/0/testenvironment/0/signaling/0/sri/0/ueservice/0/ue/0/nascontext/0/sm5g/0/fivegspdusession/0",
                };
                // Each value comes from a separate GetFivegsPduSessionMessage call, and
                // null-conditional access leaves a missing part as null.
                pdnValue = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().Sm5gService
                    .GetFivegsPduSessionMessage(pduSessionIdentity).DataNetworkName?.Value;
                DslTrace.Information("Ue Internet PDN " + pdnValue, nameof(FetchUeInternetIp));

                ueInternetIp4 = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().Sm5gService
                    .GetFivegsPduSessionMessage(pduSessionIdentity).PduAddress?.Ip4?.Value;
                DslTrace.Information("Ue Internet IPv4 " + ueInternetIp4, nameof(FetchUeInternetIp));

                ueInternetIp6 = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().Sm5gService
                    .GetFivegsPduSessionMessage(pduSessionIdentity).PduAddress?.Ip6?.Value;
                DslTrace.Information("Ue Internet IPv6 " + ueInternetIp6, nameof(FetchUeInternetIp));
            }
            else
            {
                var epsBearerIdentity = new Rs.Mrt.Common.ResourceName
                {
                    Value = "//mrt/0/testenvironment/0/signaling/0/sri/0/ueservice/0/ue/0/nascontext/0/esm/0/epsdefaultbearer/0",
                };

                pdnValue = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().EsmService
                    .GetEpsDefaultBearerMessage(epsBearerIdentity).AccessPointName?.Value;
                DslTrace.Information("Ue Internet PDN " + pdnValue, nameof(FetchUeInternetIp));

                ueInternetIp4 = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().EsmService
                    .GetEpsDefaultBearerMessage(epsBearerIdentity).PdnAddr?.Ip4?.Value;
                DslTrace.Information("Ue Internet IPv4 " + ueInternetIp4, nameof(FetchUeInternetIp));

                ueInternetIp6 = this.commonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().EsmService
                    .GetEpsDefaultBearerMessage(epsBearerIdentity).PdnAddr?.Ip6?.Value;
                DslTrace.Information("Ue Internet IPv6 " + ueInternetIp6, nameof(FetchUeInternetIp));
            }

            // Stick to active stack IP for audio session
            if (!string.IsNullOrEmpty(ueInternetIp4))
            {
                this.UeIpAddress = ueInternetIp4;
            }

            // Runs after the IPv4 step, so an available IPv6 address overrides it.
            if (!string.IsNullOrEmpty(ueInternetIp6))
            {
                this.UeIpAddress = ueInternetIp6;
            }

            // Restores IPv4 when SUPL is set to start over IPv4 and an IPv4 address exists.
            if (this.settings.LbsSettings.SuplSettings.InitialTransportMethod == SuplInitTransportMethodsToUse.IpV4 &&
                !string.IsNullOrEmpty(ueInternetIp4))
            {
                this.UeIpAddress = ueInternetIp4;
            }

            DslTrace.Information("Internet Ip Address: " + this.UeIpAddress, nameof(FetchUeInternetIp));
        }

        /// <summary>
        /// Removes the error handlers added during attach and disposes the peer-message listener
        /// for the option. Option1 and Option3 release the EPS listener, Option3 also removes the
        /// SCG failure handler, and Option2 releases the NR listener. The disposing flag follows
        /// the standard pattern, and this class declares no finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                DslTrace.Information("DutAttachProcessHandler dispose", nameof(this.Dispose));
                if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1 ||
                    this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3)
                {
                    this.commonServiceProvider.PeerMsgListener.OnRrcConnectionReestablishmentRequest -= new PeerMsgEventHandler<mddb_lterrcasn1._RRCConnectionReestablishmentRequest>(this.ErrorHandler.HandleRrcConnectionReestablishmentRequest);
                    this.commonServiceProvider.PeerMsgListener.OnEmmMsgDetachRequest -= new PeerMsgEventHandler<mddb_eps_nas_all._EmmMsgDetachRequest>(this.ErrorHandler.HandleEmmMsgDetachRequest);
                    this.commonServiceProvider.PeerMsgListener.Dispose();
                }

                if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3)
                {
                    this.commonServiceProvider.PeerMsgListener.OnSCGFailureInformationNR_r15 -= new PeerMsgEventHandler<mddb_lterrcasn1._SCGFailureInformationNR_r15>(this.ErrorHandler.SCGFailureInformationNR_r15Handler);
                }

                if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
                {
                    this.commonServiceProvider.PeerMsgListenerNr.OnRrcReestablishmentRequest -= new PeerMsgEventHandler<mddb_nrrrcasn1._RRCReestablishmentRequest>(this.ErrorHandler.HandleRrcReestablishmentRequest);
                    this.commonServiceProvider.PeerMsgListenerNr.Dispose();
                }

                DslTrace.Information("DutAttachProcessHandler dispose called", nameof(this.Dispose));
            }
            this.disposed = true;
        }

        /// <summary>
        /// True when the device's PDN types include IMS or Emergency, or the test asks for an
        /// emergency call, and the run is not SIM-less. For example, a SIM-less run with the
        /// emergency-call setting returns false.
        /// </summary>
        private bool IsImsEnabled()
        {
            if ((this.commonServiceProvider.DutInformationService.Parameters.CommonParameters.PdnConfigurationsExtended.PdnTypes.Contains(PdnType.Ims) ||
                this.commonServiceProvider.DutInformationService.Parameters.CommonParameters.PdnConfigurationsExtended.PdnTypes.Contains(PdnType.Emergency) ||
                this.settings.Common.UseEmergencyCall) &&
                !this.settings.IsSimless)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When a 5G Service Accept arrives, redirects the first NR cell to the first LTE cell's
        /// downlink channel, then unsubscribes itself so it acts once per subscription.
        /// </summary>
        private void HandleOnMm5gMsgServiceAccept(object sender, PeerMsgEventArgs<mddb_nas5g._Mm5gMsgServiceAccept> args)
        {
            DslReport.Information("Mm5gMsgServiceAccept received");
            DslReport.Information("Triggering Redirection for EPS-FB");
            this.NrCell.First().Value.RedirectReq((uint)this.LteCell.First().Value.CellSettingsCommon.ChannelNumber.Ndl);
            this.commonServiceProvider.PeerMsgListenerNr.OnMm5gMsgServiceAccept -= new PeerMsgEventHandler<mddb_nas5g._Mm5gMsgServiceAccept>(this.HandleOnMm5gMsgServiceAccept);
        }
    }
}
