using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using Logging = VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// Python test case class implementation of test case 
    /// Test case name: LTE_N27_1_08.621 
    /// Spec Reference: IXNOTIA_10776
    /// Product: KN402
    /// RBS type: CBA_OP3
    /// System verifier HW configuration Type : Test Setup_K1005 = 2 - Callbox (old: LLC/Configuration Type: Test Setup (K1005) = 2 - Callbox)
    /// Pseudonym : Python_2
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8621 : LbsSignalingTestcaseBase
    {
        #region C'Tor
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8621"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8621()
        {
            // TestcaseId is a fixed Guid, and IsVisible uses the same Guid, so both must change
            // together if it is ever replaced.
            var testMetadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8621",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "911 Call followed by L2M Call (PSAP Callback) LTE Band 12 and Band n2",
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,

                // Manually defined Guid ID to ensure consistent cross-version selection of test cases.
                TestcaseId = new Guid("EBC0CB94-F25C-4C22-B08C-9427A86EF286"),
                IsVisible = ReleaseDefinition.IsInRelease(new Guid("EBC0CB94-F25C-4C22-B08C-9427A86EF286")),
                RuntimeInfo = new RuntimeInfo(
                        averageRuntime: TimeSpan.FromMinutes(3),
                        runtimeUncertaintyRange: TimeSpan.FromMinutes(1)),
                // Do not show this test case in CMX if Licenses required to execute this test case are missing
                IsVisibleWhenLicenseMissing = false
            };

            this.Metadata = testMetadata;

            // Statistical evaluation is off, which matches UseSigmaEvaluation being false and
            // NumberOfIterations being 0 in the settings.
            this.StatisticalEvaluationReqiured = false;
        }
        #endregion

        /// <summary>
        /// Gets or sets Test-Metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testcase settings parameters that are available via UI editable will enable
        /// TE preference guided test plan creation.
        /// </summary>
        /// <param name="configurator">This is the configurator-object that enables the test developer
        /// to configure what settings of the settings container will be accessible to the TE preference.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once, before any cell setup is applied.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // One LTE cell at index 0 and one NR cell at index 1 form the EN-DC pair; the indices
            // used below must match this layout.
            var cellScenarioConfiguratorCarrierAggregationEndc = configurator
                        .SetupCellScenario(numberOfCells: 2)
                        .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            cellScenarioConfiguratorCarrierAggregationEndc
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);
            cellScenarioConfiguratorCarrierAggregationEndc
                .SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N2);           

            // The R&D options widen bandwidths and channel positions but keep the same bands,
            // Fdd12 and N2, as the standard setup.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfiguratorCarrierAggregationEndc.SetupLteCell(0).Rnd
                 .EnableAllBandwidths()
                 .SetChannelTypeLowMidHigh()
                 .FilterBands(x => x == LteBand.Fdd12); /// Do not change this band filter

                cellScenarioConfiguratorCarrierAggregationEndc.SetupNrCell(1).Rnd
                  .EnableAllBandwidths()
                  .SetChannelTypeLowMidHigh()
                  .FilterBands(x => x == NrBand.N2); /// Do not change this band filter
            }

            // Each loop is filtered to one value, so the test plan offers exactly one
            // environmental condition, positioning method and protocol.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Standalone).Rnd.All();
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Control)
                .Rnd
                .Filter(x => (x == SignalingProtocolType.Control));
        }

        /// <summary>
        /// Runs the protocol procedure before the LBS server requests locations.
        /// No procedure is needed for this test case.
        /// </summary>
        /// <param name="observarion">outputs operator information, if any</param>
        /// <returns>Method status</returns>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            /// Return empty for no observation or else the observed feedback by the inheriting classes to the test case.
            observarion = string.Empty;
            // None means this step adds no verdict of its own, and the observation is returned
            // empty.
            return LbsVerdict.Inconclusive;
        }

        /// <summary>
        /// Runs the LBS iteration: the emergency call is dropped, followed by an IMS MT call (PSAP callback)
        /// that is released again.
        /// </summary>
        /// <param name="measurementResult">The measurement-result of the present LBS iteration procedure that is going to be performed.
        /// This will include whether there is to be another iteration after completion of the present iteration.
        /// If there are absolutely no parameters that are to be determined by the LBS Server an IterationResult will provide
        /// a simple result matrix with just passed and pass criteria to solely define the result of the
        /// complete test run. Alternative types are the GnssIterationResult or CellIterationResult.</param>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            Logging.DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");

            // release existing Rab and start new call
            RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
            // The deactivate-bearer handler is detached before the call is dropped, so the bearer
            // release that follows the hangup is not handled as an attach error.
            RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000); // we can assume a CallInProgress state has been reached                                                                     

            // TimeSpan.MaxValue as the duration limit lets the hangup prompt wait with no timeout
            // until the operator confirms.
            RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", expectResponse: true, timeout: TimeSpan.MaxValue, commandDescription: "Hangup the Call and press Ok"));
            Logging.DslReport.Information("Drop the call");

            // Setting the attach state to Off after the hangup marks the first call as finished
            // before the network-originated callback is set up.
            RatSignaling.DutAttachProcessHandler.State = AttachProcessState.CellsStarted;
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            Logging.DslReport.Information("Initiating 2nd step L2M Call (PSAP Callback)");
            var imsMtCallSetup = new ImsMtCallSetup(RatSignaling.CommonServiceProvider);
            imsMtCallSetup.EstablishImsMTCall();

            Logging.DslReport.Information("Waiting for 5 seconds");
            // The wait must be at least as long as the progress indicator rule, otherwise the
            // release would start while the call setup is still in progress.
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000); // add waiting at least as long as the progress_indicator rule is configured

            // The release runs only after the callback has been established and the wait has
            // passed; the step order is hangup, wait, MT setup, wait, release.
            var imsMtCallRelease = new ImsMtCallRelease(RatSignaling.CommonServiceProvider); // Observations:\n1) MT IMS Call as setup by synthetic IMS Server is questioned. Cases where SIC wait in state 4: \n 
                                                                                             // MT Call arrival  minimum 0 sec after call-drop.\n 
                                                                                             // Cases with 5 seconds after call-drop - fail. (City Hall -> ongoing call \n 
                                                                                             // Different sequence for other cases in the same test library (A-GPS Works): after call-drop wait for 9+ seconds. Start ImsMt...ReleaseCall ) 
            imsMtCallRelease.ReleaseMtCall();

            // The iteration always reports Ok and a pass once both calls have been handled; no
            // location result is evaluated in this step.
            measurementResult = new IterationResult(LbsServerIterationStatus.Ok, true, "Pass");
        }

        /// <summary>
        /// Runs the one time testcase setup before the test step scenario actions: the common system
        /// settings are configured and the DUT is attached.
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", nameof(RunPreamble));

            // The common setup must run before the attach, since the attach relies on the
            // configured system; InRecoveryMode is passed through unchanged.
            RatSignaling.PerformCommonSetup(this.InRecoveryMode);
            RatSignaling.PerformAttach();
            // This dispatches pending events once without waiting, using TimeSpan.Zero and a stop
            // condition that is always false, before the emergency flow starts.
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false); // NOTE: Magic line - Somehow needed for 911 flow. Don't know what this core does.
        }

        /// <summary>
        /// Runs after the LBS test run and cleans up the test session.
        /// </summary>
        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", nameof(RunPostamble));

            RatSignaling.TestCleanUp(InRecover: false);
        }

        /// <summary>
        /// Test case specific settings jshould be implemented here.
        /// </summary>
        protected override void InitializeSettings()
        {
            LbsConformanceContainer lbsContainer = this.Settings;

            #region Cell identification
            // The order LTE then NR matches cell indices 0 and 1 used in ConfigureTestplanEditor.
            lbsContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    /// Noise injection in NR is currently not recommended because CMX does not support this feature.
                    /// Please confirm by checking with CMX if this option has recently been implemented.
                    /// If it has been implemented, we can move the code snippet that controls the noise into the settings container directly.
                    /// CMX implementation is ongoing. This should be implemented in the driver process chain till CMX gets updated for this parameter control.
                    NoiseEnabled = false, 
                    DownlinkPower = -85d.dBm() // Ref: Spec points to network elements
                }
            };
            #endregion

            #region NetworkSettings

            // Option3 is the EN-DC deployment that matches the LTE-plus-NR cell pair defined
            // above.
            lbsContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            #endregion

            #region Subtest configuration
            lbsContainer.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The time step reuses the cell settings array, cast to
                            // TimeStepCellSettings, so every cell entry must be of a type that
                            // supports that cast.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
            #endregion

            #region LBS

            lbsContainer.LbsSettings = new LbsSettingsContainer
            {
                #region default
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Degree,
                #endregion
            };

            #region Gnss Scenario Settings initialization

            // A writeable copy is taken so that changes to satellites do not alter the shared
            // predefined scenario.
            IGnssTestScenario scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesCollection = scenario1.SatellitesCollection;
            // All satellites are switched off first, so only the eight set below are simulated.
            satellitesCollection.DeactivateAllSatellites();

            // Activate 8 first sats:           

            SpaceVehicleId svid01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Every satellite in both scenarios uses the same power of -130 on the PowerLog scale;
            // the rest of the scenario is left as predefined.
            satellitesCollection.SetSatellitePower(svid01, new PowerLog(-130)); //// Set power to minimum as workaround for CMX issue CI-21478
            satellitesCollection[svid01].IsSimulated = true;

            SpaceVehicleId svid04 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellitesCollection.SetSatellitePower(svid04, new PowerLog(-130));
            satellitesCollection[svid04].IsSimulated = true;

            SpaceVehicleId svid11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection.SetSatellitePower(svid11, new PowerLog(-130));
            satellitesCollection[svid11].IsSimulated = true;

            SpaceVehicleId svid17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection.SetSatellitePower(svid17, new PowerLog(-130));
            satellitesCollection[svid17].IsSimulated = true;

            SpaceVehicleId svid19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesCollection.SetSatellitePower(svid19, new PowerLog(-130));
            satellitesCollection[svid19].IsSimulated = true;

            SpaceVehicleId svid20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection.SetSatellitePower(svid20, new PowerLog(-130));
            satellitesCollection[svid20].IsSimulated = true;

            SpaceVehicleId svid23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesCollection.SetSatellitePower(svid23, new PowerLog(-130));
            satellitesCollection[svid23].IsSimulated = true;

            SpaceVehicleId svid28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection.SetSatellitePower(svid28, new PowerLog(-130));
            satellitesCollection[svid28].IsSimulated = true;
            // Scenario 1 goes in at index 0 and scenario 2 at index 1, and ActiveScenario and
            // GetTestScenario further down rely on these positions.
            lbsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // A writeable copy is taken here too, so the predefined scenario stays unchanged.
            IGnssTestScenario scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesCollection1 = scenario2.SatellitesCollection;
            // As for the first scenario, all satellites are switched off before the eight below
            // are enabled.
            satellitesCollection1.DeactivateAllSatellites();

            SpaceVehicleId svid1P = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection1.SetSatellitePower(svid1P, new PowerLog(-130));
            satellitesCollection1[svid1P].IsSimulated = true;

            SpaceVehicleId svid7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellitesCollection1.SetSatellitePower(svid7, new PowerLog(-130));
            satellitesCollection1[svid7].IsSimulated = true;

            SpaceVehicleId svid8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection1.SetSatellitePower(svid8, new PowerLog(-130));
            satellitesCollection1[svid8].IsSimulated = true;

            SpaceVehicleId svid15 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satellitesCollection1.SetSatellitePower(svid15, new PowerLog(-130));
            satellitesCollection1[svid15].IsSimulated = true;

            SpaceVehicleId svid17P = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection1.SetSatellitePower(svid17P, new PowerLog(-130));
            satellitesCollection1[svid17P].IsSimulated = true;

            SpaceVehicleId svid26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesCollection1.SetSatellitePower(svid26, new PowerLog(-130));
            satellitesCollection1[svid26].IsSimulated = true;

            SpaceVehicleId svid27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellitesCollection1.SetSatellitePower(svid27, new PowerLog(-130));
            satellitesCollection1[svid27].IsSimulated = true;

            SpaceVehicleId svid28P = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection1.SetSatellitePower(svid28P, new PowerLog(-130));
            satellitesCollection1[svid28P].IsSimulated = true;
            lbsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            #endregion
            #endregion

            #region General parameters
            // The emergency call is both used and mandatory, since RunProcedure expects an active
            // 911 call at its start.
            lbsContainer.Common.UseEmergencyCall = true;
            lbsContainer.Common.IsEmergencyCallMandatory = true;
            #endregion

            #region Gnss testcase parameters
            // Index 1 selects scenario2, inserted at position 1 above; the reference location
            // below still reads scenario 0, so the two indices are set on their own and must be
            // changed together when scenarios are reordered.
            lbsContainer.LbsSettings.GnssSettings.ActiveScenario = 1; // Scenario #9152 - 1
            // The active scenario is read only after ActiveScenario is set, so its
            // NominalStartTime matches the scenario that will run.
            IGnssTestScenario activeScenario = lbsContainer.LbsSettings.GnssSettings.GetActiveScenario();

            lbsContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.ConformanceTest;

            lbsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // GpsTimeOfWeek counts seconds from the start of the GPS week, so taking it modulo
            // 86400 (24*60*60) leaves the seconds since midnight of that day; for example 172800 +
            // 3600 = 176400 gives 3600, one hour into the day.
            lbsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            lbsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Scenario Settings
            lbsContainer.LbsSettings.ReferenceLocation = lbsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // LBS server settings
            // Set ETC settings for TTFF - A-GPS - Clock inputs
            lbsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); // Simulated cell ToD
            // TimeJump4ToD is set next to the 1800 ms maximum offset, and both feed the clock
            // inputs for the LBS server.
            lbsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Conformance testing
            lbsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            // The QoS field sent to the device is a whole number of seconds, while the pass limit
            // below keeps 20.3 s, so the device is asked for 20 s and judged against the slightly
            // looser 20.3 s.
            lbsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); // LPP QoS field does not accept 20.3 so set it to 20.
                                                                                                                 ///Set A-GPS Settings

            lbsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WithUncertainty3Microsec;
            // The ETC reset is sent only on request, and a single-shot report is used, so each
            // iteration gives one position fix.
            lbsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnRequest;
            lbsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            /// Clause 4.1 - a), b), c)
            lbsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // The random test location is kept between 0 and 500 m height and within 3000 m of the
            // reference position.
            lbsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            lbsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            lbsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AutonomousGnss;            
            #endregion

            #region Precondition settings
            // ResponseTimeLimit and HorizontalAccuracy here are the pass limits; they are kept
            // apart from the request values above (20 s and 10) so that changing one does not move
            // the other.
            lbsContainer.LbsbsLimitsSettings = new LbsLimitsContainer // based on spec chapter 6.2.1, last table
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.NoSigmaCheck, 50, 67),
                    new SigmaXitem(XSigma.NoSigmaCheck, 100, 95),
                },
                NumberOfIterations = 0,
            };
            #endregion

            // Default container values are applied last; the fields set above are set before this
            // call.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsContainer.LbsSettings);
        }
    }
}
