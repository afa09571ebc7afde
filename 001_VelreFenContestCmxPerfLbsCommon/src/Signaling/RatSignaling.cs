/*
 * Runs the signaling side of an LBS test, in three stages. First, PerformCommonSetup sets up path
 * search, the active cell table, the common service provider, the core network configurator and
 * signaling-log retrieval. Next, PerformAttach picks the deployment option, creates cells,
 * activates MMF rules, DNS, IMS and stack logging, starts the cells and attaches the DUT. Finally,
 * TestCleanUp releases the attach, tears down the test system and uploads logs.
 * ArchitectureDeployment is set by PerformAttach and read by ConfigureMmf, ConfigureStacklogging,
 * SetNetworkFeatures and TriggerNasMmf, so these need PerformAttach to have run. Setup must come
 * before attach, because attach dereferences the configurator and provider that setup creates.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
    using Google.Protobuf;
    using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
    using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Logging;
    using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.LTE;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Location;
    using VelreFen.Mrt.DeviceApi.ServiceProvider;
    using VelreFen.Mrt.DeviceApi.SharedLib.DataServices.ExtApp;
    using VelreFen.Mrt.DeviceApi.SharedLib.CmxControl.Logging;
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
    using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
    using VelreFen.Contest.EnvironmentVerificationLib;

    /// <summary>
    /// Signaling handling for the LBS TC's.
    /// Objects are:
    /// - Common Settings for the test cases
    /// - DAPI Communication object as CommonServiceProvider
    /// - methods like Setup and CleanUp
    /// </summary>
    public sealed class RatSignaling
    {
        /// <summary>
        /// Platform provider passed in by the caller and checked for null by the constructor. It
        /// supplies the path search, signal generator, server configuration and reporter services.
        /// </summary>
        private readonly IContestPlatformServiceProvider serviceProvider;
        /// <summary>
        /// Test case settings, checked for null by the constructor. They give the sub tests, cell,
        /// network, LBS and common settings read throughout the class.
        /// </summary>
        private readonly LbsConformanceContainer settings;
        /// <summary>
        /// Created by PerformCommonSetup from NetworkSettings and is otherwise null. PerformAttach
        /// dereferences it directly, while TestCleanUp uses a null-conditional call, so cleanup
        /// still works if setup never ran.
        /// </summary>
        private CoreNetworkConfigurator coreNetworkConfigurator;

        /// <summary>
        /// Set by SuplServerServiceStartup. TestSystemCleanUp stops it and clears the field only
        /// while the application state is running.
        /// </summary>
        private ExternalApplicationControlProvider externalApplicationControlProvider;
        /// <summary>
        /// Assigned only by RestartLbsServer, and only when the DAPI address is not the loopback
        /// address. While it is null, DeleteLocationServer does nothing.
        /// </summary>
        private ILocationServiceService locationService;
        /// <summary>
        /// Becomes true after the first completed positioning reset. With OnlyFirstEtcReset, this
        /// makes every later SendPositioningReset call return early.
        /// </summary>
        private bool firstEtcResetDone;
        /// <summary>
        /// Set only after the cells are started in PerformAttach. It makes TestSystemCleanUp stop
        /// network emulation at most once, and only when it was actually started.
        /// </summary>
        private bool networkEmulationStarted = false;

        /// <summary>
        /// Both arguments are required. A null for either one throws ArgumentNullException before
        /// any field is set.
        /// </summary>
        public RatSignaling(IContestPlatformServiceProvider serviceProvider, LbsConformanceContainer settings)
        {
            if (serviceProvider == null)
            {
                throw new System.ArgumentNullException(nameof(serviceProvider), "serviceProvider is null in Lbs.Common.RATSignaling");
            }
            if (settings == null)
            {
                throw new System.ArgumentNullException(nameof(settings), "LbsConformanceContainer is null in Lbs.Common.RATSignaling");
            }
            this.serviceProvider = serviceProvider;
            this.settings = settings;
            // Only the first entry of SubTests is taken as the active sub test. No other entry is
            // read here.
            this.ActiveSubTest = this.settings.SubTests[0];
            // Stays null until PerformAttach creates the handler. TestCleanUp uses that null to
            // tell that no attach was set up.
            this.DutAttachProcessHandler = null;
            this.firstEtcResetDone = false;
        }

        /// <summary>
        /// Get-only, so the active sub test is fixed for the lifetime of the instance.
        /// </summary>
        public ISubTestSettings ActiveSubTest { get; }

        /// <summary>
        /// Gets the LbsCommon service provider.
        /// </summary>
        /// <value>
        /// The LbsCommonServiceProvider.
        /// </value>
        public ILbsCommonServiceProvider CommonServiceProvider { get; private set; }

        /// <summary>
        /// Created in PerformAttach and reset to CellsNotCreated state in TestCleanUp. Its State
        /// decides which release steps TestCleanUp runs.
        /// </summary>
        public DutAttachProcessHandler DutAttachProcessHandler { get; private set; }

        /// <summary>
        /// Gets the network architecture deployment.
        /// </summary>
        /// <value>
        /// The network architecture deployment.
        /// </value>
        public NetworkArchitectureDeployment ArchitectureDeployment { get; private set; }

        /// <summary>
        /// Setting this to true shows that testsystem was completly cleaned up. In recovery mode there will skeeped an additional cleanup.
        /// </summary>
        /// <value>
        /// true if testsystem cleanup is done, false if not.
        /// </value>
        public bool IsTestSystemCleanUpDone { get; set; }

        /// <summary>
        /// The cells of the active path-search table. They are resolved in PerformCommonSetup and
        /// handed to DutAttachProcessHandler when the cells are created.
        /// </summary>
        private IReadOnlyList<ICellConfigurationWithPath<ICellSettingsCommon>> ExecutionCellSettings { get; set; }

        /// <summary>
        /// Holds the temporary target folder made by RetrieveLogId. It is kept even after
        /// CmxLogging is cleared, so RetrieveSignalingLogs can still delete that folder.
        /// </summary>
        private CmxLoggingConfiguration CmxLogConfig { get; set; }

        /// <summary>
        /// Null when the DAPI address is the loopback address, when RetrieveLoggerId fails, or
        /// after logs were retrieved once. Any of these makes RetrieveSignalingLogs skip the
        /// download.
        /// </summary>
        private CmxLoggingConfigurator CmxLogging { get; set; }

        /// <summary>
        /// Assigned only in OneTimePathSearchConfig and read by PerformCommonSetup to find the
        /// active cell table.
        /// </summary>
        private IPathSearchService PathSearchService { get; set; }

        /// <summary>
        /// Created in PerformAttach only when IMS or emergency service is needed. Otherwise it
        /// stays null and is passed as null to PerformCommonAttach.
        /// </summary>
        private ImsSignaling ImsSignaling { get; set; }

        /// <summary>
        /// Set on the first SetVerdict call and never cleared, so the first reported verdict stays
        /// in place.
        /// </summary>
        private bool IsVerdictSet { get; set; }

        /// <summary>
        /// In recovery mode the path search configuration is skipped. PathSearchService is assigned
        /// only there, so a recovery-mode call relies on an earlier non-recovery call on this same
        /// instance.
        /// </summary>
        public void PerformCommonSetup(bool inRecoverymode = false)
        {
            DslTrace.Debug("Inside PerformCommonSetup");
            // Cleared at the start of setup, so the test sees cleanup as pending until
            // TestSystemCleanUp sets it again.
            this.IsTestSystemCleanUpDone = false;

            // configure path search
            if (!inRecoverymode)
            {
                this.OneTimePathSearchConfig();
            }

            // Takes the cells of whichever path-search table is active. These decide which cells
            // DutAttachProcessHandler later creates.
            this.ExecutionCellSettings = this.PathSearchService.GetActiveTable(this.settings.CellSettings).Cells;

            // create lbs common service provider.
            this.CommonServiceProvider = new LbsCommonServiceProvider(this.serviceProvider);

            // A new configurator is built on every setup call, bound to the provider created just
            // above.
            this.coreNetworkConfigurator = new CoreNetworkConfigurator(this.settings.NetworkSettings, this.CommonServiceProvider);

            // Must follow the provider creation, because it reads DapiIpAddress and DapiHandle
            // from that provider.
            this.RetrieveLogId();
        }

        public void PerformAttach()
        {
            // The string comparison is case-sensitive against "True". "True" selects Option1,
            // while "true" falls through to the next check. LteAttach is checked first, so if both
            // flags are "True", Option1 wins.
            if(TcConfigurationReader.GetParameterValue("LteAttach").Equals(true.ToString()))
            {
                coreNetworkConfigurator.Settings.DeploymentOption = NetworkArchitectureDeployment.Option1;
            }
            else if(TcConfigurationReader.GetParameterValue("SaAttach").Equals(true.ToString()))
            {
                coreNetworkConfigurator.Settings.DeploymentOption = NetworkArchitectureDeployment.Option2;
            }
            else
            {
                DslTrace.Information("Using Default TestCase NetworkArchitectureDeployment ");
            }
            DslTrace.Information($"NetworkArchitectureDeployment Option {coreNetworkConfigurator.Settings.DeploymentOption}");
            // This copy is the value that the MMF, stack logging, network feature and LPP steps
            // branch on.
            ArchitectureDeployment = coreNetworkConfigurator.Settings.DeploymentOption;
            // The DUT is powered off while cells, MMF rules, DNS, IMS and logging are set up. It
            // is powered on only after the cells are started and network features are set.
            this.CommonServiceProvider.AutomationService.PowerDut(false);

            // create common stuff
            this.DutAttachProcessHandler = new DutAttachProcessHandler(this.coreNetworkConfigurator, this.CommonServiceProvider, this.ExecutionCellSettings, this.settings);
            // Cells must exist before ConfigureMmf, because the NR rules take the first NR cell
            // from this handler.
            this.DutAttachProcessHandler.CreateCellorCells();

            // configure mmf
            this.ConfigureMmf();

            // configure dns
            this.ConfigureDnsServer();

            // Setup IMS server for IMS or emergency PDN for both LTE and NR
            if (this.CommonServiceProvider.DutInformationService.Parameters.CommonParameters.PdnConfigurationsExtended.PdnTypes.Contains(PdnType.Ims) || this.CommonServiceProvider.DutInformationService.Parameters.CommonParameters.PdnConfigurationsExtended.PdnTypes.Contains(PdnType.Emergency) || this.settings.Common.UseEmergencyCall)
            {
                // Chosen when the DUT's extended PDN types include IMS or Emergency, or when an
                // emergency call is configured. If none of these holds, no IMS service is
                // configured.
                this.ImsSignaling = new ImsSignaling(this.CommonServiceProvider);
                this.ImsSignaling.ConfigureImsService();
            }

            // configure stack logging
            this.ConfigureStacklogging();

            // start cells
            this.DutAttachProcessHandler.StartCellorCells();
            // Set right after the cells start, so cleanup stops network emulation only if this
            // point was reached.
            this.networkEmulationStarted = true;

            // SetNetworkFeatures
            this.SetNetworkFeatures();

            // Power-on comes after SetNetworkFeatures, so the PLMN feature values are already in
            // place when the DUT registers.
            this.CommonServiceProvider.AutomationService.PowerDut(true);

            // The attach receives the IMS signaling object, which may be null when IMS was not
            // needed.
            this.DutAttachProcessHandler.PerformCommonAttach(this.ImsSignaling);

            // Called with a zero timeout and a condition that always returns false, once after the
            // attach completes.
            this.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }

        /// <summary>
        /// Releases the attach when the handler's state allows it. The finally block deletes cells
        /// and the tracking area, tears down the test system and uploads logs, even when the
        /// release fails.
        /// </summary>
        public void TestCleanUp(bool InRecover = false)
        {
            try
            {
                // If DutAttach is created, proceed with DetachProcedure.
                if (this.DutAttachProcessHandler != null)
                {
                    // Release runs only for states at or above DutAttachedLte, so this depends
                    // on the numeric order of the AttachProcessState values. Reordering the enum
                    // changes which states are released.
                    if (this.DutAttachProcessHandler.State >= AttachProcessState.DutAttachedLte)
                    {
                        // If an emergency call is active hangup the call first
                        if (this.DutAttachProcessHandler.State == AttachProcessState.DutAttachedEmergency)
                        {
                            // The bearer-deactivation handler is unsubscribed before the hang-up.
                            // A deactivate request that arrives while the call is dropped
                            // therefore no longer reaches ErrorHandler.HandleDeactivateEpsBearer.
                            this.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= this.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
                            // The timeout is TimeSpan.MaxValue and a response is expected, so the AT
                            // command waits for the operator prompt to be acknowledged.
                            this.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest(command: "ATH", expectResponse: true, timeout: TimeSpan.MaxValue, "Hangup the Call and press Ok"));
                            DslReport.Information("Drop the call");
                            // A fixed one-second dispatcher sleep after the call drop, before the
                            // cells are disposed.
                            this.CommonServiceProvider.DispatcherSleep(1000);
                        }

                        // cleanup all cells gracefully
                        this.DutAttachProcessHandler.Dispose();

                        // detach the UE from the LTE cell when not in EPS fallback
                        if (this.DutAttachProcessHandler.LteCell.Count > 0 && !this.settings.NetworkSettings.EpsFallBack)
                        {
                            // Only the first LTE cell is detached, and only when at least one LTE
                            // cell exists and EPS fallback is off.
                            this.DutAttachProcessHandler.LteCell.First().Value.MtDetach(false);
                        }

                        // Marks the handler as having no cells, so the state-based release above
                        // is not repeated.
                        this.DutAttachProcessHandler.State = AttachProcessState.CellsNotCreated;
                    }
                    else
                    {
                        DslTrace.Error("DUT not attached skipping release");
                    }
                }
                else
                {
                    DslTrace.Error("DUT not attached.");
                }
            }
            catch (System.Exception e)
            {
                // An ApplicationException from the release is logged and swallowed. Any other
                // exception is logged and rethrown, but the finally block still runs before it
                // propagates.
                if (e is System.ApplicationException)
                {
                    DslTrace.Error($"{e.GetType()} >>>>  {e.Message} ");
                }
                else
                {
                    DslTrace.Error("Exception in TestCleanUp: " + e.Message);
                    throw;
                }
            }
            finally
            {
                // Null-conditional calls let cleanup run even when attach or setup never created
                // these objects.
                this.DutAttachProcessHandler?.DeleteAllCells();
                this.coreNetworkConfigurator?.DeleteTrackingArea();

                // The recovery flag is passed on, so in recovery mode the location server is kept
                // for RestartLbsServer to reuse.
                this.TestSystemCleanUp(InRecover);
                // CommonServiceProvider is dereferenced without a null check here, so
                // PerformCommonSetup must have run before TestCleanUp.
                if (this.CommonServiceProvider.DapiIpAddress != "127.0.0.1")
                {
                    this.RetrieveSignalingLogs();
                }
            }
        }

        public void SendPositioningReset()
        {
            // Example: NoEtcReset always returns early. OnlyFirstEtcReset runs on the first call,
            // sets the flag, then returns early on every later call. Any other value sends a reset
            // on every call.
            var etcResetFrequency = this.settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency;
            if (etcResetFrequency == EtcResetSendingFrequencyType.NoEtcReset || (etcResetFrequency == EtcResetSendingFrequencyType.OnlyFirstEtcReset && this.firstEtcResetDone))
            {
                DslTrace.Information("Skipping ETC Reset");
                return;
            }

            // The idle times before and after the reset come from the DUT information parameters,
            // not from the test settings.
            Time idleTimeBeforeReset = this.CommonServiceProvider.DutInformationService.Parameters.CommonParameters.IdleTimeBeforeGnssReset;
            Time idleTimeAfterReset = this.CommonServiceProvider.DutInformationService.Parameters.CommonParameters.IdleTimeAfterGnssReset;

            // NR standalone (Option2) or EPS fallback sends the reset as an LPP message through an
            // MMF rule and NAS transport. All other options use a DAPI ETC trigger command.
            if (this.settings.NetworkSettings.DeploymentOption == NetworkArchitectureDeployment.Option2 || this.settings.NetworkSettings.EpsFallBack)
            {
                if (this.settings.NetworkSettings.EpsFallBack)
                {
                    // With EPS fallback the LTE position reset rule is chosen, even when the
                    // deployment option is Option2.
                    this.CommonServiceProvider.MmfConfigurator.ActivateRule(new LtePositionReset());
                }
                else
                {
                    this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrPositionReset());
                }

                DslReport.Information($"Waiting for {idleTimeBeforeReset.Seconds} seconds before-reset");
                this.CommonServiceProvider.DispatcherSleep(idleTimeBeforeReset.Milliseconds);

                DslReport.Information("Sending Position Reset via MMF");
                // Sends the LPP message that the rule activated above applies to.
                this.TriggerNasMmf();

                DslReport.Information($"Waiting for {idleTimeAfterReset.Seconds} seconds after-reset");
                this.CommonServiceProvider.DispatcherSleep(idleTimeAfterReset.Milliseconds);
            }
            else
            {
                // The request carries only the reset of the UE's stored positioning information.
                var etcTriggerCommand = new EtcTriggerCommandRequest()
                {
                    ResetUePositioning = new EtcResetUePositioningStoredInfo()
                };
                DslReport.Information($"Waiting for {idleTimeBeforeReset.Seconds} seconds before-reset");
                this.CommonServiceProvider.DispatcherSleep(idleTimeBeforeReset.Milliseconds);

                DslReport.Information("Sending Position Reset via DAPI");
                // Sent through the UE NAS context's ETC service, between the same before and after
                // waits as the MMF branch.
                this.CommonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().EtcService.TriggerCommand(etcTriggerCommand);
                DslReport.Information($"Waiting for {idleTimeAfterReset.Seconds} seconds after-reset");
                this.CommonServiceProvider.DispatcherSleep(idleTimeAfterReset.Milliseconds);
            }

            // Set only after a reset completes. An exception from either branch leaves the flag
            // unchanged.
            this.firstEtcResetDone = true;
        }

        public void SuplServerServiceStartup()
        {
            try
            {
                DslReport.Information("Starting SuplServer");
                this.externalApplicationControlProvider = new ExternalApplicationControlProvider(@"C:\Program Files (x86)\VelreFen\Stack\SuplServer\3.18\DAU\suplserver");
                // The DAPI timeout is changed to 30000 for the service creation only. The returned
                // object is disposed right after that call.
                var timeout = this.CommonServiceProvider.DapiHandle.SetTemporaryTimeout(30000);
                DslTrace.Information("CreateExternalApplicationControlService");
                this.externalApplicationControlProvider.CreateExternalApplicationControlService(this.CommonServiceProvider.DfaAccess);
                timeout.Dispose();

                // Command-line arguments are set after the control service exists and before the
                // application is started.
                this.externalApplicationControlProvider.ExternalApplicationControlConfiguration.Arguments = "-l /var/log/DAU/suplserver.txt";
                DslTrace.Information("Start Supl Application");
                // A false result throws TestAbortException. The catch below wraps it again, so the
                // message becomes "Exception with SuplServerServiceStartup:Supl Startup failed".
                bool returnResult = this.externalApplicationControlProvider.StartApplication(this.CommonServiceProvider.DapiHandle, 30);
                if (!returnResult)
                {
                    DslReport.Error($"Supl Startup failed");
                    throw new TestAbortException($"Supl Startup failed");
                }
            }
            catch (System.Exception exception)
            {
                // Every failure, including the abort thrown above, is logged and turned into a
                // TestAbortException carrying the original message.
                DslTrace.Error("Exception with SuplServerServiceStartup: " + exception.Message);
                throw new TestAbortException($"Exception with SuplServerServiceStartup:" + exception.Message);
            }
        }

        public void RestartLbsServer(bool inRecoverymode)
        {
            try
            {
                // Does nothing when the DAPI address is the loopback address, so locationService
                // then stays null.
                if (this.CommonServiceProvider.DapiIpAddress != "127.0.0.1")
                {
                    this.locationService = this.CommonServiceProvider.DapiHandle.GetService<ILocationServiceService>("//mrt/0/testenvironment/0/signaling/0/location/0");

                    // delete existing servers if not in recovery mode
                    if (!inRecoverymode)
                    {
                        // Outside recovery mode, existing servers are removed first, so a fresh
                        // one is created below. In recovery mode, existing servers are kept.
                        this.DeleteLocationServer();
                    }

                    // CalculateSize returns the serialized size of the list response. Zero means
                    // the response has no fields set, which here is taken as no running location
                    // server.
                    if (this.locationService.ListLocationServers().CalculateSize() == 0)
                    {
                        DslReport.Information("Starting LbsServer");
                        // The DAPI timeout is set to 5000 only around CreateLocationServer.
                        var timeout = this.CommonServiceProvider.DapiHandle.SetTemporaryTimeout(5000);
                        this.locationService.CreateLocationServer();
                        timeout.Dispose();
                    }
                    else
                    {
                        DslReport.Information("LbsServer is already running. Not restarting");
                    }
                }
            }
            catch (System.Exception exception)
            {
                DslTrace.Error("Exception with RestartLbsServer: " + exception.Message);
                // Any failure is logged and rethrown as TestRecoveryException with the original
                // message.
                throw new TestRecoveryException($"Exception with RestartLbsServer:" + exception.Message);
            }
        }

        /// <summary>
        /// Tears down in a fixed order: SUPL server, location server, DFA, core network, network
        /// emulation, SFA. It then sets IsTestSystemCleanUpDone.
        /// </summary>
        public void TestSystemCleanUp(bool InRecover)
        {
            // stop supl
            if (this.externalApplicationControlProvider != null)

            {
                // The SUPL server is stopped and the provider cleared only while it is running. In
                // any other state the provider stays referenced.
                if (this.externalApplicationControlProvider.State == VelreFen.Mrt.Data.Externalapplicationcontrol.ExternalApplicationState.Types.Enum.Runningexternal)
                {
                    DslTrace.Information("Stopping supl server ");
                    this.externalApplicationControlProvider.StopApplication(this.CommonServiceProvider.DapiHandle, 20);
                    this.externalApplicationControlProvider = null;
                }
            }

            // In recovery mode the location server is not deleted, matching RestartLbsServer,
            // which then reuses it.
            if (!InRecover)
            {
                // delete location server
                this.DeleteLocationServer();
                DslTrace.Information("Location Server Deleted");
            }

            // If CommonServiceProvider is null, the comparison is null against a string and so is
            // true. The null-conditional calls inside then do nothing.
            if (this.CommonServiceProvider?.DapiIpAddress != "127.0.0.1")
            {
                // delete dfa
                this.CommonServiceProvider?.DfaAccess?.Dispose();
                DslTrace.Information("Dfa Deleted");
            }

            // delete core
            this.CommonServiceProvider?.SignalingAccess?.CoreNetworkConfigurator?.Dispose();
            DslTrace.Information("Core network Deleted");

            // delete network emulator
            if (this.networkEmulationStarted)
            {
                DslTrace.Information("Stopping Network Emulation");
                this.CommonServiceProvider?.SfaAccess?.StopNetworkEmulation();
                this.networkEmulationStarted = false;
            }

            // delete sfa
            this.CommonServiceProvider?.SfaAccess?.Dispose();
            DslTrace.Information("SFA Access Deleted");

            // flag to tell testcase that cleanup is done.
            this.IsTestSystemCleanUpDone = true;
        }

        /// <summary>
        /// Downloads the system simulator signaling logs, zips them into a temporary file and
        /// copies that file into a report artifact. The temporary file and log folder are removed
        /// whether or not this works.
        /// </summary>
        public void RetrieveSignalingLogs()
        {
            string tempZipFile = null;

            try
            {
                // A fixed five-second pause before the download starts.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                // Downloads unless the parameter is exactly "False". Example: a missing value or
                // "false" in lower case still downloads. CmxLogging must also be non-null.
                if ((TcConfigurationReader.GetParameterValue("RetrieveSignalingLogs").IsNullOrEmpty() || !TcConfigurationReader.GetParameterValue("RetrieveSignalingLogs").Equals(false.ToString())) && this.CmxLogging != null)
                {
                    DslReport.Information("Downloading signaling logs from system simulator");
                    ICmxLoggingRetrieveResults cmxLogResult = this.CmxLogging.RetrieveLogs();
                    // Download errors are only reported. The upload below still runs on whatever
                    // files arrived.
                    if (cmxLogResult != null && cmxLogResult.ErrorMessages.Any())
                    {
                        cmxLogResult.ErrorMessages.ToList().ForEach(msg =>
                        {
                            DslReport.Information("Error During Download: " + msg);
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(this.CmxLogConfig.TargetDirectory) && Directory.Exists(this.CmxLogConfig.TargetDirectory))
                    {
                        if (Directory.EnumerateFileSystemEntries(this.CmxLogConfig.TargetDirectory).Any())
                        {
                            DslTrace.Information("Compressing and uploading signaling logs into test report");

                            // GetTempFileName creates an empty file, so it is deleted again.
                            // CreateFromDirectory throws when the destination archive already
                            // exists.
                            tempZipFile = System.IO.Path.GetTempFileName();
                            File.Delete(tempZipFile);
                            DslTrace.Debug("Compressing and uploading signaling logs into test report as '" + tempZipFile + "' (tempZipFile='" + tempZipFile + "')");
                            // With includeBaseDirectory false, the log files sit at the root of
                            // the archive rather than inside a folder.
                            ZipFile.CreateFromDirectory(
                                sourceDirectoryName: this.CmxLogConfig.TargetDirectory,
                                destinationArchiveFileName: tempZipFile,
                                compressionLevel: CompressionLevel.Optimal,
                                includeBaseDirectory: false);

                            FileInfo fi = new FileInfo(tempZipFile);
                            DslTrace.Information($"Compressed signaling log size {fi.Length} byte (tempZipFile='{fi.FullName}')");

                            // The artifact name takes a local 14-digit timestamp, for example
                            // "SignallingLogs/TPR" followed by the digits and ".zip".
                            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                            // Both the artifact stream and the file stream are disposed by the
                            // using blocks, even if the copy throws.
                            using (var resultStream = this.serviceProvider.GetService<IReporterService>().RegisterReportArtifact(ArtifactTypes.Log, "SignallingLogs/TPR" + timestamp + ".zip"))
                            {
                                using (var fileStream = fi.OpenRead())
                                {
                                    fileStream.CopyTo(resultStream);
                                }
                            }

                            DslTrace.Debug("Compressed signaling log '" + fi.FullName + "' successfully copied to CONTEST report artifact stream");
                        }
                        else
                        {
                            DslReport.Warning("Failed to upload signaling logs: Folder that should be containing it is completely empty");
                        }
                    }
                }
                else
                {
                    DslTrace.Error("No Signaling Log Download or not requested");
                }
            }
            catch (System.Exception exp)
            {
                // Exceptions that CanSwallow rejects are rethrown after the finally block runs.
                // Any other exception is reported as an upload error.
                if (!exp.CanSwallow())
                {
                    throw;
                }

                DslReport.Error("Failed to upload signaling logs: Caught exception: " + exp.Message);
            }
            finally
            {
                // The temporary archive is deleted only if it was created and still exists.
                if (!string.IsNullOrWhiteSpace(tempZipFile) && File.Exists(tempZipFile))
                {
                    File.Delete(tempZipFile);
                    DslTrace.Information("Temporary signaling log file '" + tempZipFile + "' deleted");
                }

                // The temporary log folder from RetrieveLogId is removed whether or not the upload
                // worked, so each run leaves no files behind. CmxLogging is then cleared, so a
                // second call skips the download branch. Without RetrieveLogId there is no folder.
                if (!string.IsNullOrWhiteSpace(this.CmxLogConfig?.TargetDirectory) && Directory.Exists(this.CmxLogConfig.TargetDirectory))
                {
                    Directory.Delete(this.CmxLogConfig.TargetDirectory, recursive: true);
                    DslTrace.Information("Signaling log upload folder '" + this.CmxLogConfig.TargetDirectory + "' deleted");
                }

                this.CmxLogging = null;
            }
        }

        /// <summary>
        /// Reset the test verdict.
        /// </summary>
        /// <param name="verdict">new test verdict</param>
        /// <param name="observ">observation message for test verdict</param>
        public void SetVerdict(Verdict verdict, string observ = "")
        {
            // Overiding the Verdict Is Not Allowed so first check whether the Verdict Present in this Testcase If Not Set it else dont.
            if (!this.IsVerdictSet)
            {
                // Only the first call reaches the verdict reporter. A later call with another
                // verdict is traced and ignored.
                var reporter = this.serviceProvider.GetService<IReporterService>();
                var verdictReporter = reporter.GetReporter<IVerdictReporter>();
                verdictReporter.SetCurrentVerdict(verdict, observ);
                this.IsVerdictSet = true;
            }
            else
            {
                DslTrace.Information("Final Verdict is already set, not setting again..");
            }
        }

        /// <summary>
        /// Deletes every location server that the service currently lists. It is a no-op while
        /// locationService is null, for example on a loopback setup or before RestartLbsServer.
        /// </summary>
        private void DeleteLocationServer()
        {
            if (this.locationService != null)
            {
                foreach (var locationServerResource in this.locationService.ListLocationServers().Resources)
                {
                    DslTrace.Information($"Deleting Location server {locationServerResource}");
                    this.locationService.DeleteLocationServer(locationServerResource);
                }
            }
        }

        /// <summary>
        /// Builds an LPP container from two fixed byte arrays and sends it over NAS transport. The
        /// branch choice decides whether it goes out as an EPS or a 5GS LPP message.
        /// </summary>
        private void TriggerNasMmf()
        {
            // trigger Nas mmf for LPP
            LppContainer lppContainer = new LppContainer();
            byte[] lpp_dummyAdditionalInfo = new byte[] { 0x31, 0x30, 0x31, 0x30, 0x00 };
            byte[] lpp_dummyMessage = new byte[] { 0x80, 0x08 };

            lppContainer.AdditionalInfo = new Rs.Mrt.Common.BytesValue
            {
                Value = ByteString.CopyFrom(lpp_dummyAdditionalInfo),
            };

            lppContainer.LppMessage = new Rs.Mrt.Common.BytesValue
            {
                Value = ByteString.CopyFrom(lpp_dummyMessage),
            };

            SendLppRequest sendLppRequest;

            // Only the Option2 case is traced, together with whether EPS fallback is on.
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                string LppType = "Network option Type: 2, ";
                LppType += this.settings.NetworkSettings.EpsFallBack ? " EPS FB Enabled" :
                       "EPS FB Disabled";
                DslTrace.Information($"{LppType}");
            }

            // Example: Option1 gives EPS LPP. Option2 with EPS fallback gives EPS LPP. Only
            // Option2 without fallback gives 5GS LPP.
            if (this.ArchitectureDeployment != NetworkArchitectureDeployment.Option2 || this.settings.NetworkSettings.EpsFallBack)
            {
                sendLppRequest = new SendLppRequest() { SendEpsLpp = lppContainer };
            }
            else
            {
                sendLppRequest = new SendLppRequest() { Send5GsLpp = lppContainer };
            }

            // The request is sent through the UE NAS context of the signaling access.
            this.CommonServiceProvider.SignalingAccess.UeConfigurator.UeInstanceService.GetUeNasContext().NasTransportService.SetLpp(sendLppRequest);
        }

        /// <summary>
        /// Configures and activates path search from the cell and LBS settings, then applies
        /// calibration path-loss compensation. Any failure is reported and turned into
        /// TestNotApplicableException.
        /// </summary>
        private void OneTimePathSearchConfig()
        {
            try
            {
                DslTrace.Debug("Inside OneTimePathSearchConfig");
                this.PathSearchService = this.serviceProvider.GetService<IPathSearchService>();
                var generator = this.serviceProvider.GetService<ILbsSignalGeneratorService>();
                var serverGenerator = this.serviceProvider.GetService<ILbsServerConfigurationService>();
                var commonPathSearch = new CommonPathSearch(this.PathSearchService, this.settings.CellSettings, this.settings.LbsSettings, generator, serverGenerator);
                // Activation comes before CompensatePathLossByCalibration, which runs on the
                // configured paths.
                commonPathSearch.ConfigureAndActivate();
                this.PathSearchService.CompensatePathLossByCalibration();
            }
            catch (System.Exception ex)
            {
                DslReport.Error(ex.Message ?? "");
                throw new TestNotApplicableException();
            }
        }

        /// <summary>
        /// On a non-loopback DAPI address, stops the DNS service, sets the primary server mode to
        /// internal and starts it again. Any failure becomes TestRecoveryException.
        /// </summary>
        private void ConfigureDnsServer()
        {
            try
            {
                if (this.CommonServiceProvider.DapiIpAddress != "127.0.0.1")
                {
                    DslTrace.Information("Configuring DNS Server");
                    this.CommonServiceProvider.DnsService.Stop();
                    var mode = new Rs.Mrt.Data.Dns.ServerMode() { Value = Rs.Mrt.Data.Dns.ServerMode.Types.Enum.Internal };
                    this.CommonServiceProvider.DnsService.SetPrimaryServerMode(mode);
                    this.CommonServiceProvider.DnsService.Start();
                }
            }
            catch (System.Exception ex)
            {
                DslTrace.Error("Exception with ConfigureDnsServer: " + ex.Message);
                throw new TestRecoveryException(ex.Message);
            }
        }

        /// <summary>
        /// Option1 and Option3 get the LTE SIB and RRC rules. Option2 gets the NR standalone rules.
        /// Option3, 3A and 3X get the DCNR restriction rule. So Option3 receives both the LTE set
        /// and the Option3 set.
        /// </summary>
        private void ConfigureMmf()
        {
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1 ||
                this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3)
            {
                // Lte sib1 mmf
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(
                    new DefaultLteSib1(
                        this.CommonServiceProvider,
                        this.DutAttachProcessHandler));

                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new DefaultLteSib2(this.DutAttachProcessHandler));
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(
                    new RrcXmlFactory(
                        xmlfile: "Lte_SystemInformationBlockType3.xml",
                        mmrApplyOn: Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.NotApplicable));

                // for lte only
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new DefaultRrcConnectionSetup(this.DutAttachProcessHandler));
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new RrcConnectionReconfiguration());
            }

            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                // First on an empty NrCell collection throws, so Option2 needs at least one NR
                // cell from CreateCellorCells.
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrCrrcCellConfigReq(this.DutAttachProcessHandler.NrCell.First().Value));
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrSib1(this.DutAttachProcessHandler.NrCell.First().Value, this.ArchitectureDeployment));
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrRrcReconfigSa());
                if (this.settings.NetworkSettings.EpsFallBack)
                {
                    DslTrace.Information("Enabling SecurityMode MMF for EPSFB");
                    // The NR security mode command rule is added only for Option2 with EPS
                    // fallback.
                    this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrSecurityModeCommand());
                }
            }

            if ((this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3
                || this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A) || this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
            {
                this.CommonServiceProvider.MmfConfigurator.ActivateRule(new AttachAcceptDectivateRestrictDcnr());
                // With FR2 enabled, only the DCNR restriction rule is active for the Option3
                // family. The NR SIB1 and reconfiguration rules are skipped.
                if (!this.DutAttachProcessHandler.NrCell.First().Value.NrCellSettings.EnableFr2)
                {
                    this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrSib1(this.DutAttachProcessHandler.NrCell.First().Value, this.ArchitectureDeployment));
                    this.CommonServiceProvider.MmfConfigurator.ActivateRule(new NrRrcReconfig(this.DutAttachProcessHandler.NrCell.First().Value));
                }
            }
        }

        private void ConfigureStacklogging()
        {
            // Example: with L1 messages included, the RRM signaling level is used. Without them,
            // the level is fixed at 1.
            uint dutSignalingLogLevel = (uint)(this.CommonServiceProvider.DutInformationService.Rrm.LoggingIncludeL1Messages ? (int)this.CommonServiceProvider.DutInformationService.Rrm.SignallingLoggingLevel : 1);
            // Default UPC level of 2, used when the UpcStackLogLevel parameter is empty.
            int UpcLogLevel = 2;

            if (!TcConfigurationReader.GetParameterValue("UpcStackLogLevel").IsNullOrEmpty())
            {
                // A value that is not an integer makes TryParse write 0 into UpcLogLevel. For
                // example, "abc" logs the error and then uses level 0.
                bool status = int.TryParse(TcConfigurationReader.GetParameterValue("UpcStackLogLevel"), out UpcLogLevel);
                if (!status)
                {
                    DslTrace.Error("Failed to parse UpcStackLogLevel from LbsTcConfigurator file");
                }
            }

            // Option1 configures LTE only, and Option2 configures NR only. The Option3 family sets
            // LTE and NR signaling levels but only LTE UPC logging. Any other option logs an error
            // and configures nothing.
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option1)
            {
                StackLogging.ConfigureLteStackLogging(this.CommonServiceProvider.SignalingAccess, dutSignalingLogLevel);
                StackLogging.ConfigureLteUpcStackLogging(this.CommonServiceProvider.SignalingAccess, UpcLogLevel);
            }
            else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                StackLogging.ConfigureNrStackLogging(this.CommonServiceProvider.SignalingAccess, dutSignalingLogLevel);
                StackLogging.ConfigureNrUpcStackLogging(this.CommonServiceProvider.SignalingAccess, UpcLogLevel);
            }
            else if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3 || this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3A || this.ArchitectureDeployment == NetworkArchitectureDeployment.Option3X)
            {
                StackLogging.ConfigureLteStackLogging(this.CommonServiceProvider.SignalingAccess, dutSignalingLogLevel);
                StackLogging.ConfigureNrStackLogging(this.CommonServiceProvider.SignalingAccess, dutSignalingLogLevel);
                StackLogging.ConfigureLteUpcStackLogging(this.CommonServiceProvider.SignalingAccess, UpcLogLevel);
            }
            else
            {
                DslTrace.Error($"Invalid {this.ArchitectureDeployment} type");
            }
        }

        /// <summary>
        /// Only for a non-loopback DAPI address, creates a randomly named temporary folder and a
        /// logging configurator that targets it. RetrieveSignalingLogs later fills and deletes that
        /// folder.
        /// </summary>
        private void RetrieveLogId()
        {
            if (this.CommonServiceProvider.DapiIpAddress != "127.0.0.1")
            {
                string upcConfigTarget = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(upcConfigTarget);

                this.CmxLogConfig = new CmxLoggingConfiguration(
                    this.CommonServiceProvider.DapiHandle,
                    this.CommonServiceProvider.DapiIpAddress)
                {
                    TargetDirectory = upcConfigTarget,
                };

                this.CmxLogging = new CmxLoggingConfigurator(this.CmxLogConfig);
                DslTrace.Information("Set up Signaling Log Retrieve to folder: " + this.CmxLogConfig.TargetDirectory);
                // On failure only CmxLogging is cleared. CmxLogConfig and its folder remain, so
                // RetrieveSignalingLogs still deletes the folder.
                if (!this.CmxLogging.RetrieveLoggerId())
                {
                    DslTrace.Error("Error in RetrieveLoggerId");
                    this.CmxLogging = null;
                }
            }
        }

        /// <summary>
        /// Changes PLMN feature flags only for Option2 with EPS fallback. Emergency services become
        /// not supported, emergency fallback and IMS voice over PS become supported, and
        /// interworking without N26 becomes not supported. It runs after the cells start and before
        /// DUT power-on.
        /// </summary>
        private void SetNetworkFeatures()
        {
            if (this.ArchitectureDeployment == NetworkArchitectureDeployment.Option2)
            {
                // set imsvooverps to networkfeaturesupport message
                if (this.settings.NetworkSettings.EpsFallBack)
                {
                    this.coreNetworkConfigurator.PlmnConfigurator.EmergencyServices = Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.FivegsNwFeatureSupport.Types.EmergencyServices.NwFeatureOneOfOneofCase.NotSupported;
                    this.coreNetworkConfigurator.PlmnConfigurator.EmergencyServicesFb = Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.FivegsNwFeatureSupport.Types.EmergencyServicesFallback.NwFeatureOneOfOneofCase.Supported;
                    this.coreNetworkConfigurator.PlmnConfigurator.ImsVoiceOverPs = Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.FivegsNwFeatureSupport.Types.ImsVoiceOverPs.NwFeatureOneOfOneofCase.Supported;
                    this.coreNetworkConfigurator.PlmnConfigurator.InterworkingWithoutN26Interface = Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.FivegsNwFeatureSupport.Types.InterworkingWithoutN26.NwFeatureOneOfOneofCase.NotSupported;
                }
            }
        }
    }
}
