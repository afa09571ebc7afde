/*
 * Configures one location test that checks A-GPS and A-Galileo reception over a two-cell EN-DC
 * radio setup, with one LTE cell and one FR2 NR cell, using control-plane signaling. The
 * constructor fills the metadata that identifies and describes the test case.
 * ConfigureTestplanEditor declares the cell, band and loop choices the test plan editor offers.
 * InitializeSettings builds the runtime Settings object: cells, network, one subtest, two GNSS
 * satellite scenarios, measurement parameters and pass limits. Within InitializeSettings the order
 * matters, because later steps read values that earlier steps assign.
 */
using System;
using System.Linq;
using System.Threading;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Test case class whose behaviour comes entirely from its metadata, its editor configuration
    /// and the settings built in InitializeSettings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_8 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_2_1_8"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_8()
        {
            // The GUID is kept in a local so that TestcaseId and the ReleaseDefinition.IsInRelease
            // lookup use exactly the same value.
            var testcaseId = new Guid("627A36C5-CCFF-48C7-AED1-903A5884728B");
            // The version is parsed from GitVersionInformation.SemVer with the strict style, so a
            // version string that is not strict SemVer makes the Semver library throw while this
            // constructor runs.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-8",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                // HW/ SW versions shall be set also in the test plan editor!!!
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }



        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public override ITestMetadata Metadata { get; set; }



        /// <summary>
        /// Declares which cells, bands and enum loop values the test plan editor offers; it fills
        /// the configurator and returns nothing.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once, before any cell setup is attempted on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The two cells are one LTE cell and one NR cell, matching the EN-DC split passed to
            // SetupEnDc below.
            const uint numberOfCells = 2;
            const uint numberOfEndcLteCells = 1;
            const uint numberOfEndcNrCells = 1;

            // Cell setup.
            var cells = configurator.SetupCellScenario(numberOfCells)
                .SetupEnDc(numberOfEndcLteCells, numberOfEndcNrCells);

            // Index 0 is the LTE cell and index 1 the NR cell; these indexes match the order of
            // the Settings.CellSettings array built in InitializeSettings.
            cells.SetupLteCell(0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell keeps only bands in NrBandExtensions.EnumValuesFr2, and NrBand.None is
            // removed explicitly by the second condition.
            cells.SetupNrCell(1)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider()) 
            .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // This branch runs only when GetRnDAvailabilityForTestCase returns true. It then opens
            // all bandwidths and low/mid/high channel types on both cells; Nop closes each fluent
            // chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase()) //RnD
            {


                // Cell Settings.
                cells.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                cells.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Testplan editor configuration
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Only the APgps and ApGalileo positioning methods are offered for looping, both in
            // the normal list and in the Rnd list.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.APgps || x == GnssPositioningMethod.ApGalileo).Rnd.All();
            // Control plane is the only signaling protocol left in the normal list and in the Rnd
            // list.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.ControlPlane).Rnd.Filter(x => x == SignalingProtocolType.ControlPlane);
        }



        /// <summary>
        /// Builds the complete Settings object in dependency order: cells first, then network,
        /// subtests, LBS settings, GNSS scenarios, measurement values and limits.
        /// </summary>
        protected override void InitializeSettings()

        {
            // The array order (LTE at 0, NR at 1) must match the cell indexes used in
            // ConfigureTestplanEditor.
            Settings.CellSettings = new ICellSettingsCommon[]
            {

                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),

                },
                 new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),

                },
            };
            // Option 3 is the EN-DC deployment with LTE as anchor; EPS fallback is switched off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false


            };
            // One subtest with one time step is defined.
            Settings.SubTests = new[]
           {

                    new SubTestContainer
                    {

                        // This must run after CellSettings is assigned, because the time step
                        // reads that array. LINQ Cast throws InvalidCastException if an element is
                        // not a TimeStepCellSettings.
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {

                                // The time step is limited to 60 seconds.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            }
                        }
                    }
            };
            // SMS is the signaling transport and positions use the integer angle format. The zero
            // reference location given here is replaced later from scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Sms,
                AngleFormat = PositionAngleFormat.Integer



            };

            // Work is done on the object returned by CreateWriteableCopy, cast to
            // IGnssTestScenario to reach SatellitesCollection.
            var scenarioTestGps508 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8 = scenarioTestGps508.SatellitesCollection;

            // All satellites are deactivated first, so only the six satellites configured below
            // are active in this scenario.
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.DeactivateAllSatellites(); // Disable all satellites

            var SVID_20_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 is set to -141, five units above the -146 given to the other five satellites
            // in this scenario.
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_20_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8, new PowerLog(-141));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_20_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8].IsSimulated = true;


            var SVID_28_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_28_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_28_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8].IsSimulated = true;


            var SVID_32_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_32_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_32_gps_EutraPerformanceTestScenario1ForSubclause7Subtest8].IsSimulated = true;


            var SVID_5_gal_Eutra_Performance_Test_Scenario_1_for_Subclause_7_Subtest_8 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_5_gal_Eutra_Performance_Test_Scenario_1_for_Subclause_7_Subtest_8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_5_gal_Eutra_Performance_Test_Scenario_1_for_Subclause_7_Subtest_8].IsSimulated = true;


            var SVID_11_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_11_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_11_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8].IsSimulated = true;


            var SVID_18_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8.SetSatellitePower(SVID_18_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario1ForSubclause7Subtest8[SVID_18_gal_EutraPerformanceTestScenario1ForSubclause7Subtest8].IsSimulated = true;





          
            // Scenario 1 goes in at index 0; GetTestScenario(0) later reads its default reference
            // position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioTestGps508);


            // The second scenario is built the same way: every satellite is disabled, then three
            // GPS and three Galileo satellites are powered and marked simulated.
            var scenarioTestGaler506 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8 = scenarioTestGaler506.SatellitesCollection;

            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.DeactivateAllSatellites(); // Disable all satellites

            var SVID_1_gps_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // GPS 1 is set to -141, and the other five satellites to -146.
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_1_gps_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-141));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_1_gps_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            var SVID_8_gps_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_8_gps_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_8_gps_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            var SVID_26_gps_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_26_gps_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_26_gps_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            var SVID_15_gal_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_15_gal_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_15_gal_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            // Galileo 26 is a different vehicle from GPS 26, because SpaceVehicleId includes the
            // GNSS standard.
            var SVID_26_gal_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_26_gal_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_26_gal_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            var SVID_30_gal_EPerformanceTestScenario2ForSubclause7Subtest8 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8.SetSatellitePower(SVID_30_gal_EPerformanceTestScenario2ForSubclause7Subtest8, new PowerLog(-146));
            satellitesEutraPerformanceTestScenario2ForSubclause7Subtest8[SVID_30_gal_EPerformanceTestScenario2ForSubclause7Subtest8].IsSimulated = true;


            // Scenario 2 goes in at index 1, the index that ActiveScenario selects next.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioTestGaler506);



            // The active scenario must be chosen after both inserts, because GetActiveScenario is
            // read at once to derive the timing values.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // GNSS testing is switched on with the TTFF-without-model test type.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TtffNoModel;

            // The start date and time come from the active scenario (index 1), not from scenario
            // 0.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s of the
            // week % 86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            // CMW system time at scenario start is set to zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location is taken from scenario 0, while the timing above comes from
            // scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day offset is bounded at 1800 ms, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS request asks for horizontal accuracy value 19 and a 20 s response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utran;
            // ETC reset sending follows the number of positionings, reporting is single-shot, and
            // sigma evaluation is off.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NumberOfPositioning;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is kept between 0 and 500 m, and random positions are kept within 3000 m of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase1;


            // The pass limits allow 20.3 s response time and 101.3 m horizontal accuracy, with no
            // residual count or bounds. Each sigma entry pairs a percentile with a distance: 50
            // with 67 and 100 with 95.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    //50 % ile latitude and longitude residuals values are less than 67 m
                    new SigmaXitem(XSigma.Horizontal, 50, 67),
                    new SigmaXitem(XSigma.Horizontal, 100, 95)
                },
                NumberOfIterations = 0
            };
            // This call is passed the LbsSettings object after every field above is set, so it
            // must stay the last step.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
       


    }
}
