/*
 * Runs a GNSS positioning testcase on top of the signaling base class. The preamble prepares the
 * LBS settings, sets up and attaches the device, restarts the LBS server, and fills in the
 * reference channel and IP details. The procedure configures the signal generator and LBS server,
 * checks the generator state, runs the measurement, and then updates the GNSS scenario settings.
 * Settings.LbsSettings is the shared state: most steps take its Clone(), change that object and
 * assign it back, so each step sees what earlier ones wrote. Configuration failures are raised as
 * TestRecoveryException or TestAbortException.
 */
using System;
using System.Linq;
using System.Threading;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using HelperInterfaces = VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    /// <summary>
    /// This base testcase class will manage The GNSS OTA use case.
    /// </summary>
    public class LbsGnssSignalingTestcaseBase : LbsSignalingTestcaseBase
    {
        /// <summary>
        /// Service and configurator are fetched lazily on first use and then reused by later calls;
        /// IsSmbvTriggered reads signalGeneratorConfigurator, so ConfigureSmbv must run before it.
        /// </summary>
        private ILbsSignalGeneratorService smbvservice;
        private ILbsSignalGeneratorConfigurator signalGeneratorConfigurator;
        private ILbsMeasureAndEvaluationService lbsMeasservice;

        /// <summary>
        /// Get the metadata of the current testcase.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #region Preamble

        /// <summary>
        /// The method initializes the setting common for all GNSS procedures.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Set before base.InitializeSettings() so the base initialization already sees the
            // capability check enabled.
            Settings.CheckLbsCapability = true;
            base.InitializeSettings();
        }

        /// <summary>
        /// The method executes all commands relevant for the setup of the DUT and the SMBV.
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", "RunPreamble");
            // The positioning method and SUPL parameters are written into the settings before
            // common setup and attach run.
            ConfigureGnssPositioningMethod();
            RatSignaling.PerformCommonSetup(InRecoveryMode);
            PreferredGnssHighPowerAdjust();
            // Attach comes before the reference channel and IP steps below, which read the cell
            // and UE address from DutAttachProcessHandler.
            RatSignaling.PerformAttach();
            RatSignaling.RestartLbsServer(InRecoveryMode);

            // SUPL server startup only happens for SUPL transport; other transports skip it.
            if (Settings.LbsSettings.SignalingTransport == SignalingTransportMethod.Supl)
            {
                RatSignaling.SuplServerServiceStartup();
            }

            ConfigureLbsReferenceChannelNumber();
            // Pumps the dispatcher with a zero timespan and a predicate that always returns false;
            // the same call is repeated between the procedure steps.
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
            UpdateIpInfo();
        }
        #endregion

        #region Test Procedure

        /// <summary>
        /// The method executes all measurement relevant commands for a GNSS-OTA use case.
        /// </summary>
        /// <param name="measurementResult">The measurementResult reference.</param>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            DslTrace.Debug("Inside RunProcedure", "RunProcedure");
            ConfigureSmbv();
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
            ConfigureLbsServer();
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
            RatSignaling.SendPositioningReset();
            // Needs signalGeneratorConfigurator, which ConfigureSmbv just created, so the two
            // calls must stay in this order.
            IsSmbvTriggered();
            measurementResult = StartLbsMeasurement();
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
            // Runs after the measurement result is obtained, so the scenario changes it makes
            // apply to the settings used afterwards, not to this measurement.
            ConfigureGnssSettings();
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }


        /// <summary>
        /// The method is executed at the end of a testcase.
        /// </summary>
        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", "RunPostamble");
            RatSignaling.TestCleanUp(InRecoveryMode);
        }
        /// <summary>
        /// This method is used to update IP information in the test bed.
        /// </summary>
        protected override void UpdateIpInfo()
        {
            var deploymentMode = (Technologies.Lbs.LbsSettingsContainer)Settings.LbsSettings?.Clone();
            string dapiTempIpString;
            // For a loopback DAPI address, fixed SLP and UE addresses are used and the UE address
            // on the attach handler is overwritten. Otherwise a UE address containing ':' selects
            // the DNS service's primary IPv6 address, and any other selects the IPv4 one.
            if (RatSignaling.CommonServiceProvider.DapiIpAddress == "127.0.0.1")
            {
                dapiTempIpString = "172.22.1.201";
                RatSignaling.DutAttachProcessHandler.UeIpAddress = "172.22.1.100";
            }
            else
            {
                dapiTempIpString = RatSignaling.DutAttachProcessHandler.UeIpAddress.Contains(":")
                    ? RatSignaling.CommonServiceProvider.DnsService.GetIpAddresses().PrimaryIpv6Address.Value
                    : RatSignaling.CommonServiceProvider.DnsService.GetIpAddresses().PrimaryIpv4Address.Value;
            }
            DslTrace.Information("Slp Ip Address: " + dapiTempIpString, "UpdateIpInfo");
            // deploymentMode is null only when Settings.LbsSettings is null; then only the SLP
            // address is logged and nothing is stored.
            if (deploymentMode != null)
            {
                // With EPS fallback, Option1 is forced regardless of the architecture deployment.
                if (Settings.NetworkSettings.EpsFallBack)
                {
                    DslTrace.Information("Setting NetworkDeployment Option1 for EPS-FB ", "UpdateIpInfo");
                    deploymentMode.NetworkDeploymentOption = NetworkDeploymentOptions.Option1;
                }
                else
                {
                    DslTrace.Information($"NetworkDeploymentOption {RatSignaling.ArchitectureDeployment.ToNetworkDeploymentOption()}", "UpdateIpInfo");
                    deploymentMode.NetworkDeploymentOption = RatSignaling.ArchitectureDeployment.ToNetworkDeploymentOption();
                }
                // Same ':' test as above, e.g. a UE address "fd00::5" gives IpVersion.Six.
                // IPAddress.Parse throws FormatException if either string is not a valid address.
                deploymentMode.SuplSettings.IpVersion = RatSignaling.DutAttachProcessHandler.UeIpAddress.Contains(":") ? CommonTypes.IpVersion.Six : CommonTypes.IpVersion.Four;
                deploymentMode.SuplSettings.UeIpAddress = System.Net.IPAddress.Parse(RatSignaling.DutAttachProcessHandler.UeIpAddress);
                deploymentMode.SuplSettings.SlpIpAddress = System.Net.IPAddress.Parse(dapiTempIpString);
                Settings.LbsSettings = deploymentMode;
            }
        }
        #endregion

        #region Extension
        /// <summary>
        /// This method to adjust the satellited visibility during preferred GNSS.
        /// </summary>
        private void PreferredGnssHighPowerAdjust()
        {
            // Skipped in recovery mode. It uses the preferred GNSS standard reported by
            // IDutInformationService and passes the cloned container by ref, so the method may
            // replace it before it is stored.
            if (!InRecoveryMode)
            {
                DslTrace.Debug("OneTime call for PreferredGnssHighPowerAdjust ", "PreferredGnssHighPowerAdjust");
                var lbsSetingsContainer = (LbsSettingsContainer)Settings.LbsSettings?.Clone();
                LbsSignaling.AdjustHighPowerGnssCoarseTimeAssistance(ref lbsSetingsContainer,
                        ServiceProvider.GetService<IDutInformationService>().Lbs.PreferredGnssStandardNr);
                Settings.LbsSettings = lbsSetingsContainer;
            }
        }

        /// <summary>
        /// This method is used to update the GNSS settings container.
        /// </summary>
        private void ConfigureGnssPositioningMethod()
        {
            var containercloned = (LbsSettingsContainer)Settings.LbsSettings.Clone();
            LbsSignaling.SetActiveGnssPositioningMethod(ref containercloned);
            if (Settings.LbsSettings?.SignalingTransport == SignalingTransportMethod.Supl)
            {
                DslTrace.Information("Setting GenericSuplParameters Container", "ConfigureGnssPositioningMethod");
                LbsSignaling.SetGenericSuplParameters(ref containercloned, Settings);
                // Msa maps to UeMsa; every other positioning method maps to UeMsb.
                containercloned.SuplSettings.PositioningMethod = containercloned.MeasurementSettings.PositioningMethod == GnssPositioningMethod.Msa ? SuplPositioningMethod.UeMsa : SuplPositioningMethod.UeMsb;
            }
            Settings.LbsSettings = containercloned;
        }

        /// <summary>
        /// This method is used to update the LBS cell settings channel number container
        /// </summary>
        private void ConfigureLbsReferenceChannelNumber()
        {
            var containerReferenceCellCloned = (LbsSettingsContainer)Settings.LbsSettings.Clone();
            // Only Option2 without EPS fallback takes the channel from the first NR cell; every
            // other case takes it from the first LTE cell. A null handler or cell collection
            // yields a null channel number, but First() throws InvalidOperationException on an
            // empty collection.
            if (RatSignaling.ArchitectureDeployment == PropertyContainer.NetworkArchitectureDeployment.Option2 && !Settings.NetworkSettings.EpsFallBack)
            {
                containerReferenceCellCloned.GetReferenceCellSettings().ChannelNumber =
                    RatSignaling.DutAttachProcessHandler?.NrCell?.First().Value?.CellSettingsCommon?.ChannelNumber;
            }
            else
            {
                containerReferenceCellCloned.GetReferenceCellSettings().ChannelNumber =
                    RatSignaling.DutAttachProcessHandler?.LteCell?.First().Value?.CellSettingsCommon?.ChannelNumber;
            }
            Settings.LbsSettings = containerReferenceCellCloned;
        }

        /// <summary>
        /// This method is used to configure the LBS server.
        /// </summary>
        private void ConfigureLbsServer()
        {
            DslTrace.Information("Configuring LbsServer", "ConfigureLbsServer");
            var result = LbsServerConfigurator.ConfigureLbsServer(Settings.LbsSettings);
            // A failed server configuration becomes a TestRecoveryException that carries the
            // service's message.
            if (!result.Success)
            {
                throw new TestRecoveryException("LbsServer configuration failed with cause " + result.Message);
            }
        }

        /// <summary>
        /// This method is used to Configure the SignalGenerator.
        /// </summary>
        private void ConfigureSmbv()
        {
            try
            {
                DslTrace.Information("Configuring SMBV", "ConfigureSmbv");
                if (smbvservice == null)
                {
                    smbvservice = ServiceProvider.GetService<ILbsSignalGeneratorService>();
                }

                if (signalGeneratorConfigurator == null)
                {
                    signalGeneratorConfigurator = smbvservice.CreateSignalGenerator(null);
                }

                // A negative scenario start time means IP trigger mode. If the "IpTrigger"
                // parameter is exactly "True", a non-negative start time is forced to -1. Example:
                // start time 5 with "True" gives -1 and ipTrigger true; with "False" it stays 5
                // and ipTrigger false.
                bool ipTrigger = Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart < 0;

                if (TcConfigurationReader.GetParameterValue("IpTrigger").Equals("True") && !ipTrigger)
                {
                    // Written directly on Settings.LbsSettings, not on a clone, so the -1 persists
                    // for later steps.
                    Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
                    ipTrigger = true;
                }

                DslTrace.Information($"IP Trigger mode value: {ipTrigger}", "ConfigureSmbv");

                Result result = signalGeneratorConfigurator?.ConfigureSignalGenerator(Settings.LbsSettings, ipTrigger);
                // A null result, possible only if the configurator is null, is treated as success.
                if (null != result && !result.Success)
                {
                    throw new TestAbortException("SMBV configuration failed with cause " + result.Message);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (TestAbortException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                DslTrace.Error(ex.Message, "ConfigureSmbv");
                throw new TestRecoveryException(ex.Message);
            }
        }

        /// <summary>
        /// This method measure and evaluate the GNSS based on the test case.
        /// </summary>
        private IIterationResult StartLbsMeasurement()
        {
            if (lbsMeasservice == null)
            {
                lbsMeasservice = ServiceProvider.GetService<ILbsMeasureAndEvaluationService>();
            }

            // The iteration count drives two arguments: whether iterations are used (count > 0)
            // and the count as a uint. Example: 10 gives true and 10u; 0 gives false and 0u.
            var numberOfIterations = Settings.LbsbsLimitsSettings.NumberOfIterations;
            // Only the Periodical 3GPP test case runs the periodical measurement; all others run
            // the normal one.
            var isPeriodical = Settings.LbsSettings.GnssSettings.TestCase3Gpp == Gnss3GppTestCase.Periodical;
            var message = isPeriodical ? "Starting Periodical LBS measurement" : "Starting LBS measurement";
            DslReport.Information(message);
            var measurementResult = lbsMeasservice.MeasureAndEvaluate(Settings.LbsSettings, Settings.LbsbsLimitsSettings, isPeriodical, (numberOfIterations > 0), Convert.ToUInt32(numberOfIterations));
            // An unsuccessful result is only logged and still returned; only
            // InterimStepIterationFailed aborts the step.
            if (!measurementResult.Success)
            {
                DslTrace.Error("LBS measurement Failed " + measurementResult.Message, "StartLbsMeasurement");
            }

            DslTrace.Information($"Measurementresult.InterimStepIterationResult received from Service: {measurementResult.LbsServerIterationStatus}", "StartLbsMeasurement");
            if (measurementResult.LbsServerIterationStatus == LbsServerIterationStatus.InterimStepIterationFailed)
            {
                DslTrace.Error("LBS measurement Failed " + measurementResult.Message, "StartLbsMeasurement");
                // The failure is raised as TestRecoveryException, so no result is returned for
                // this iteration.
                throw new TestRecoveryException("LBS measurement Failed " + measurementResult.Message);
            }

            return measurementResult;
        }

        /// <summary>
        /// This method is to check if Signal generator is triggered or not
        /// </summary>
        private void IsSmbvTriggered()
        {
            // A failed state query aborts with TestAbortException; on success the query's message
            // is logged.
            Result result = signalGeneratorConfigurator.QueryState();
            if (!result.Success)
            {
                throw new TestAbortException(result.Message);
            }

            DslTrace.Information(result.Message, "IsSmbvTriggered");
        }

        /// <summary>
        /// The method is used to get GNSS simulator relevant information and fill the Settings.LbsSettings.
        /// This method is used to update the SignalGenerator ,  LbsServer .
        /// </summary>
        private void ConfigureGnssSettings()
        {
            var lbsSettingsContainer = (LbsSettingsContainer)Settings.LbsSettings.Clone();
            // The order matters: the active scenario is set first, then start time,
            // simulator-specific, random UE position and server-specific updates act on the same
            // container.
            LbsSignaling.SetActiveScenario(lbsSettingsContainer);
            LbsSignaling.ForwardStartTime(lbsSettingsContainer);
            LbsSignaling.GnssSimulatorSpecific(ref lbsSettingsContainer);
            LbsSignaling.SetRandomUePosition(lbsSettingsContainer);
            IGnssTestScenario currentScenarioSetting = lbsSettingsContainer.GnssSettings.GetActiveScenario();
            // Read after the preceding LbsSignaling calls, so the reference location comes from
            // whichever scenario is active on the container at this point.
            lbsSettingsContainer.ReferenceLocation = currentScenarioSetting.DefaultReferencePosition;
            LbsSignaling.LbsServerSpecific(lbsSettingsContainer);
            // The static scenario counter advances once per call, i.e. once per RunProcedure.
            LbsSignaling.SimulatedScenario += 1;
            Settings.LbsSettings = lbsSettingsContainer;
        }
        #endregion
    }
}
