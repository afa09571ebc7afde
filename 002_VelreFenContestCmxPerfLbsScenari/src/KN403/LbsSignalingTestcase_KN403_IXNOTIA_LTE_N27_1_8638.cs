/*
 * Defines an LBS signalling test case that starts with a 911 call over a 5G standalone network,
 * falls back to LTE, hangs up, and then places a second 911 call. ConfigureTestplanEditor limits
 * what the test plan editor offers: an NR cell on band N5, an LTE cell on FDD band 12, and fixed
 * GNSS method, environment and protocol choices. Wider choices are allowed only when R&D
 * availability is reported. InitializeSettings fills the shared Settings container with the cells,
 * the network deployment, one timed sub-test, two GPS satellite scenarios and the positioning
 * limits. RunPreamble performs the common setup and attach, RunProcedure runs the hang-up and
 * redial sequence, and RunPostamble cleans up.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403
{
    using System;
    using System.Linq;

    using Interfaces.TestcaseInformation.TestplanEditor;

    using Lbs.Common;
    using Common.Config;
    using Common.HelperInterfaces;
    using Common.MMF;
    using Common.Signaling.Ims;

    using PropertyContainer;

    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

    using Semver;

    /// <summary>
    /// Every stage reaches the signalling stack through RatSignaling and its CommonServiceProvider,
    /// which come from LbsSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8638 : LbsSignalingTestcaseBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8638"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8638()
        {
            // The same fixed id is stored in the metadata and passed to
            // ReleaseDefinition.IsInRelease, so the test case's visibility is tied to this id.
            var testcaseId = new Guid("9DEBC176-D862-459D-9741-D839B93746FD");

            // The version is parsed with SemVersionStyles.Strict, so a build version string that
            // is not strict semantic versioning makes this constructor throw. RuntimeInfo is given
            // 3 minutes and 1 minute.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8638",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call on 5G SA Option 2 N5 network follows Emergency fallback, PSAP Answer, and UE Release followed by 2nd 911 Call",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN403,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(new TimeSpan(0, 3, 0), new TimeSpan(0, 1, 0)),
                IsVisibleWhenLicenseMissing = false,
            };

            // Statistical evaluation is off because RunProcedure reports a single fixed pass
            // rather than a series of position samples.
            this.StatisticalEvaluationReqiured = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the testcase metadata, like testcase number, title, specification reference, purpose, etc.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Configures the editor for the scenario
        /// </summary>
        /// <param name="configurator">The configurator defined by the editor</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Without this guard the first SetupCellScenario call would dereference null.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }


            // Two cells are set up: index 0 is NR and index 1 is LTE, which is the same order as
            // the CellSettings array built in InitializeSettings.
            var scenario = configurator.SetupCellScenario(2u);

            // The NR cell is pinned to 10 MHz, both as its bandwidth and as its preferred or
            // maximum bandwidth, and only band N5 can be picked.
            scenario.SetupNrCell(0)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N5);

            // The LTE cell takes its bandwidth from a per-band provider instead of a fixed value,
            // and only FDD band 12 can be picked.
            scenario.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);

            // When R&D availability is reported, all bandwidths and low, mid and high channel
            // types are opened up, but the band filters are applied again, so the bands stay N5
            // and FDD band 12.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);

                scenario.SetupLteCell(1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd12);
            }
            // The normal view offers only the Nn condition, while the R&D view offers every value.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();


            // The same pattern applies here: only stand-alone or autonomous positioning normally,
            // and every method under R&D.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.StandAloneOrAutonomous).Rnd.All();

            // Unlike the two loops above, the R&D view is also filtered, so LPP is the only
            // protocol in both views.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Runs the protocol procedure of the testcase.
        /// </summary>
        /// <param name="observarion">ES observation</param>
        /// <returns>Returns the verdict of the protocol.</returns>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            // No protocol checks are made here: the verdict is always Passed and the observation
            // is an empty string.
            var errorDetail = string.Empty;
            var verdict = LbsVerdict.Passed;
            observarion = errorDetail;
            return verdict;

        }

        /// <summary>
        /// Runs the procedure for this testcase
        /// </summary>
        /// <param name="measurementResult">This is the result of the specified measurement evaluations like Y95 or Median (most probably not necessary for KN403 usecases). Notice that double.Nan values are not evaluated.</param>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            // The log states that the first emergency call is active, so the attach in RunPreamble
            // is expected to have left a call up.
            DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");
            // An MMF rule is activated before the hang-up so that it is already in place when the
            // bearer is released.
            this.RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
            // The attach error handler is unsubscribed from bearer-deactivation requests first, so
            // the deactivation that follows the hang-up does not reach that handler.
            this.RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= this.RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            // This sleep gives the 5-second delay that the log message above announces.
            this.RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // ATH is sent with an unlimited timeout and an operator prompt, so the step waits for
            // as long as it takes for the call to be hung up and confirmed.
            this.RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
            DslReport.Information("Drop the call");
            // A second 5-second pause separates the release from the new call setup.
            this.RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            DslReport.Information("Initiating 2nd step. Dial yet another E911 call");

            // The second emergency call is set up over IMS through the same service provider, and
            // the argument 1 is passed as given.
            var imsMoCall = new ImsMoCallSetup(this.RatSignaling.CommonServiceProvider);
            imsMoCall.EstablishImsMoCall(1);
            DslReport.Information("Waiting for 5 seconds");
            this.RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // This line is reached only if none of the calls above throws, and it always reports a
            // successful iteration with the text "Pass".
            measurementResult = new IterationResult(
                LbsServerIterationStatus.IterationSuccessful, true, "Pass");
        }

        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", nameof(this.RunPreamble));

            // Common setup has to run before attach, and it is told whether the test is running in
            // recovery mode.
            this.RatSignaling.PerformCommonSetup(this.InRecoveryMode);
            this.RatSignaling.PerformAttach(); // common attach

            // The dispatcher is run with a zero time span and a stop condition that always returns
            // false.
            this.RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(
                TimeSpan.Zero,
                () => false);
        }

        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", nameof(this.RunPostamble));

            // Cleanup is called with false.
            this.RatSignaling.TestCleanUp(false);
        }

        /// <summary>
        /// Initializes the container class with the specific configuration. Use IndividualSettings.Param[Name] to initialize the param set.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Every setting below is written into the shared Settings object through this local
            // alias.
            var container = this.Settings;

            // NR comes first and LTE second, to match the cell indices used in
            // ConfigureTestplanEditor. Both cells use SISO, -85 dBm downlink power, no noise and
            // physical cell id 0.
            container.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Both cells use physical cell id 0; the LTE entry writes it as 00, which is
                    // the same value.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    // set to false if Interference shall be enabled
                    NoiseEnabled = false,

                    DownlinkPower = -85.0.dBm(),
                },
                new LteCellSettings
                {
                    PhysicalCellId = 00,

                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    // set to false if Interference shall be enabled
                    NoiseEnabled = false,

                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Option 2 with EPS fallback is the network setup in which the 5G emergency call falls
            // back to LTE.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true,
            };


            // There is one sub-test with a single time step that lasts 60 seconds.
            container.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // LINQ Cast throws InvalidCastException if any cell settings object is
                            // not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                }
            };

            // The all-zero reference location set here is replaced later, at the ReferenceLocation
            // assignment taken from scenario 0.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.NorthEastTimesRoot2Over2,
            };

            //This is to add the scenario
            var s1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // Each scenario starts from a copy of a predefined one with all satellites switched
            // off. Eight GPS vehicles are then switched on at -130 and marked as simulated; the -1
            // argument is passed as given.
            var collection1 = s1.SatellitesCollection;
            collection1.DeactivateAllSatellites();
            var sat1Sc1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            collection1.SetSatellitePower(sat1Sc1, new PowerLog(-130));
            collection1[sat1Sc1].IsSimulated = true;

            var sat2Sc1 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            collection1.SetSatellitePower(sat2Sc1, new PowerLog(-130));
            collection1[sat2Sc1].IsSimulated = true;

            var sat3Sc1 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            collection1.SetSatellitePower(sat3Sc1, new PowerLog(-130));
            collection1[sat3Sc1].IsSimulated = true;

            var sat4Sc1 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            collection1.SetSatellitePower(sat4Sc1, new PowerLog(-130));
            collection1[sat4Sc1].IsSimulated = true;

            var sat5Sc1 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            collection1.SetSatellitePower(sat5Sc1, new PowerLog(-130));
            collection1[sat5Sc1].IsSimulated = true;

            var sat6Sc1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            collection1.SetSatellitePower(sat6Sc1, new PowerLog(-130));
            collection1[sat6Sc1].IsSimulated = true;

            var sat7Sc1 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            collection1.SetSatellitePower(sat7Sc1, new PowerLog(-130));
            collection1[sat7Sc1].IsSimulated = true;

            var sat8Sc1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            collection1.SetSatellitePower(sat8Sc1, new PowerLog(-130));
            collection1[sat8Sc1].IsSimulated = true;

            // The first scenario is inserted at index 0.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, s1);


            // The second scenario follows the same pattern with a different set of eight vehicles,
            // sharing vehicles 1, 17 and 28 with the first.
            var s2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var collection2 = s2.SatellitesCollection;
            collection2.DeactivateAllSatellites();
            var sat1Sc2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            collection2.SetSatellitePower(sat1Sc2, new PowerLog(-130));
            collection2[sat1Sc2].IsSimulated = true;

            var sat2Sc2 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            collection2.SetSatellitePower(sat2Sc2, new PowerLog(-130));
            collection2[sat2Sc2].IsSimulated = true;

            var sat3Sc2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            collection2.SetSatellitePower(sat3Sc2, new PowerLog(-130));
            collection2[sat3Sc2].IsSimulated = true;

            var sat4Sc2 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            collection2.SetSatellitePower(sat4Sc2, new PowerLog(-130));
            collection2[sat4Sc2].IsSimulated = true;

            var sat5Sc2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            collection2.SetSatellitePower(sat5Sc2, new PowerLog(-130));
            collection2[sat5Sc2].IsSimulated = true;

            var sat6Sc2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            collection2.SetSatellitePower(sat6Sc2, new PowerLog(-130));
            collection2[sat6Sc2].IsSimulated = true;

            var sat7Sc2 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            collection2.SetSatellitePower(sat7Sc2, new PowerLog(-130));
            collection2[sat7Sc2].IsSimulated = true;

            var sat8Sc2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            collection2.SetSatellitePower(sat8Sc2, new PowerLog(-130));
            collection2[sat8Sc2].IsSimulated = true;
            // The second scenario is inserted at index 1, so ActiveScenario = 1 below selects it.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, s2);

            // Both flags are set, so the test runs with an emergency call that is required.
            container.Common.UseEmergencyCall = true;
            container.Common.IsEmergencyCallMandatory = true;
            // The active scenario is chosen first, and it is then read back so its start time can
            // feed the measurement timing.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.MultiSatellite;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week modulo 86400 gives the seconds into the day. For example,
            // 100000 s of the week gives 13600 s, which is 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is taken from the scenario at index 0, not from the active
            // scenario.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance allows up to 1.8 s of offset and a time jump of 120 s.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS element asks for horizontal accuracy 10 and a response time of 20 s.
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Rough;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeAllLoc;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Testcase9_2_5_3_10;
            // The response-time limit works out to 35400 - 15100 = 20300 ms, or 20.3 s. The sigma
            // limits are filled in even though UseSigmaEvaluation is false above.
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromMilliseconds(35400) - TimeSpan.FromMilliseconds(15100), //(Time from UL Position Request to Position response) - (time from paging and RRC to UL Position request)
                HorizontalAccuracy = Length.FromMeters(31.3), //this should match the FCC limits see 3GPP TR 37.857 section 12.4.1
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
            {
                new SigmaXitem(XSigma.Sigma1, 50, 67), new SigmaXitem(XSigma.Sigma1, 100, 95),
            },
                NumberOfIterations = 0,
            };

            // Default container initialization runs last, after all the explicit LBS values above
            // have been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }

        #endregion
    }
}
