/*
 * Defines one LBS GNSS signalling test case for an EN-DC setup with one LTE cell and one FR1 NR
 * cell, which the test framework drives through three entry points. The constructor fills in fixed
 * metadata. ConfigureTestplanEditor limits which cells, bands, environmental conditions,
 * positioning methods and signalling protocols the test plan editor offers. InitializeSettings
 * builds the run settings in order: cells and network, one time-stepped subtest, two edited GNSS
 * scenarios with the second made active, and measurement settings taken from it. It then sets the
 * pass limits and passes the finished LbsSettings to a shared initializer.
 */
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
        /// <summary>
        /// Sealed test case that only overrides metadata, editor configuration and settings
        /// initialization; everything else comes from LbsGnssSignalingTestcaseBase.
        /// </summary>
        public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_8_UPL : LbsGnssSignalingTestcaseBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_2_1_8_UPL"/> class.
            /// </summary>
            public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_8_UPL()
            {
                // The same Guid is both the TestcaseId and the key for the ReleaseDefinition
                // lookup, so changing it changes the test's identity and its visibility together.
                Guid testcaseId = new Guid("1BC52B69-B47C-41C6-84C7-961096FAC075");
                // TestcaseVersion is parsed with SemVersionStyles.Strict, so a build version
                // string that is not strict semantic versioning makes Parse throw while the
                // constructor runs.
                this.Metadata = new TestMetadata
                {
                    TestcaseNumber = "13.2.1-8_UPL",
                    TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                    TestcaseDescription = "A-GPS & A-GAL Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                    TestcaseId = testcaseId,
                    RadioAccessTechnologies = "Lte,Nr",
                    RsProductInformation = Products.KC112,
                    SpecificationData = Specifications.Ts37_571_1,
                    IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                    RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                    IsVisibleWhenLicenseMissing = true,
                };
            }

            /// <inheritdoc />
            public override ITestMetadata Metadata { get; set; }

            /// <inheritdoc />
            public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
            {
                // Fails at once on a null configurator rather than later, at the first
                // configurator call.
                if (configurator == null)
                {
                    throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
                }

                // Cell indices follow the EN-DC split: index 0 is the LTE cell and index 1 is the
                // NR cell. This order must match the LTE-then-NR order of settings.CellSettings in
                // InitializeSettings.
                var cellScenario = configurator.SetupCellScenario(numberOfCells: 2)
                    .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

                cellScenario.SetupLteCell(0)
                    .SetBandwidthPerBand(new Lbs.Common.Config.LteBandwidthPerCellProvider());

                // The band filter keeps only bands in NrBandExtensions.EnumValuesFr1 and also
                // rejects NrBand.None explicitly, so None is never offered even if that list
                // contains it.
                cellScenario.SetupNrCell(1)
                    .SetBandwidthPerBand(new Lbs.Common.Config.NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

                // The R&D options are added only when RnDProductsInfoProvider reports
                // availability; otherwise the cells keep just the per-band bandwidth providers set
                // above.
                if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                {
                    cellScenario.SetupLteCell(0).Rnd    // R&D RF parameters
                        .EnableAllBandwidths()          // Enable all bandwidths
                        .SetChannelTypeLowMidHigh()     // Set low, middle, high Channel of channelcarrier
                        .Nop();

                    cellScenario.SetupNrCell(1).Rnd     // R&D RF parameters
                        .EnableAllBandwidths()          // Enable all bandwidths
                        .SetChannelTypeLowMidHigh()     // Set low, middle, high Channel of channelcarrier
                        .Nop();
                }

                // Allows only the four listed environmental conditions in the normal list, while
                // the trailing Rnd.All() call configures the R&D view separately.
                configurator.EnumLoop<VelreFen.Contest.CommonTypes.EnvironmentalCondition>().Filter(
                        x => x is VelreFen.Contest.CommonTypes.EnvironmentalCondition.Nn ||
                             x is VelreFen.Contest.CommonTypes.EnvironmentalCondition.Ll ||
                             x is VelreFen.Contest.CommonTypes.EnvironmentalCondition.Ln ||
                             x is VelreFen.Contest.CommonTypes.EnvironmentalCondition.Lh)
                    .Rnd.All();

                configurator.EnumLoop<VelreFen.Contest.Technologies.Lbs.GnssPositioningMethod>().Filter(
                        x => x == VelreFen.Contest.Technologies.Lbs.GnssPositioningMethod.GnssMsBased ||
                             x == VelreFen.Contest.Technologies.Lbs.GnssPositioningMethod.GnssMsAssisted).Rnd.All();

                // Unlike the two loops above, which end with Rnd.All(), this loop applies the same
                // two-value filter (LteRrcOta, ConnectionlessSip) to the Rnd view as well as the
                // normal view.
                configurator.EnumLoop<VelreFen.Contest.Technologies.Lbs.SignalingProtocolType>().Filter(
                        x => x == VelreFen.Contest.Technologies.Lbs.SignalingProtocolType.LteRrcOta ||
                             x == VelreFen.Contest.Technologies.Lbs.SignalingProtocolType.ConnectionlessSip)
                    .Rnd.Filter(
                        x => x == VelreFen.Contest.Technologies.Lbs.SignalingProtocolType.LteRrcOta ||
                             x == VelreFen.Contest.Technologies.Lbs.SignalingProtocolType.ConnectionlessSip);
            }

            /// <summary>
            /// Step order matters here: the time step copies CellSettings, so the cells must exist
            /// first. Both scenarios must be inserted before ActiveScenario is set, and the
            /// measurement times are read from the active scenario.
            /// </summary>
            protected override void InitializeSettings()
            {
                // Local alias only; every assignment below goes to this.Settings.
                var settings = this.Settings;

                /*********************************************************************
                 *        Cell settings
                 *********************************************************************/
                settings.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings
                    {
                        // Both cells use physical cell id 0, SISO in both directions, noise off
                        // and -85 dBm downlink power.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm(),
                    },
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm(),
                    },
                };

                // Option3 deployment with EPS fallback turned off.
                settings.NetworkSettings = new NetworkSettingsContainer
                {
                    DeploymentOption = NetworkArchitectureDeployment.Option3,
                    EpsFallBack = false,
                };

                // A single subtest with a single time step, with a 60 s timeout.
                settings.SubTests = new[]
                {
                    new SubTestContainer
                    {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                // Enumerable.Cast throws InvalidCastException if any element of
                                // CellSettings is not a TimeStepCellSettings, so the LTE and NR
                                // settings objects must be of that type.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            },
                        },
                    },
                };

                /*********************************************************************
                 *        LbsSettings
                 *********************************************************************/

                settings.LbsSettings = new LbsSettingsContainer
                {
                    ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                    SignalingTransport = SignalingTransportMethod.Udp,
                    AngleFormat = PositionAngleFormat.Dms,
                };

                /*********************************************************************
                 *        Gnss
                 *********************************************************************/
                ////EutraPerformanceTestScenario1ForSubclause7Subtest8
                IGnssTestScenario scenario0 = (GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8).CreateWriteableCopy();
                // Satellites are edited through this collection, which belongs to the scenario
                // object inserted below.
                SatelliteCollection satellites0 = scenario0.SatellitesCollection;

                // All satellites are switched off first, so only the six satellites enabled next
                // are simulated.
                satellites0.DeactivateAllSatellites();

                // Three GPS and three Galileo satellites are enabled. The first GPS satellite gets
                // power -141 and the other five get -146. Each satellite's power is set before it
                // is marked simulated.
                var satId0_0 = new SpaceVehicleId(GnssStandard.Gps, 20);
                satellites0.SetSatellitePower(satId0_0, new PowerLog(-141));

                satellites0[satId0_0].IsSimulated = true;

                var satId0_1 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satellites0.SetSatellitePower(satId0_1, new PowerLog(-146));

                satellites0[satId0_1].IsSimulated = true;

                var satId0_2 = new SpaceVehicleId(GnssStandard.Gps, 32);
                satellites0.SetSatellitePower(satId0_2, new PowerLog(-146));

                satellites0[satId0_2].IsSimulated = true;

                var satId0_3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
                satellites0.SetSatellitePower(satId0_3, new PowerLog(-146));

                satellites0[satId0_3].IsSimulated = true;

                var satId0_4 = new SpaceVehicleId(GnssStandard.Galileo, 11);
                satellites0.SetSatellitePower(satId0_4, new PowerLog(-146));

                satellites0[satId0_4].IsSimulated = true;

                var satId0_5 = new SpaceVehicleId(GnssStandard.Galileo, 18);
                satellites0.SetSatellitePower(satId0_5, new PowerLog(-146));

                satellites0[satId0_5].IsSimulated = true;

                // The first edited scenario is stored at index 0.
                settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario0);

                ///EutraPerformanceTestScenario2ForSubclause7Subtest8
                IGnssTestScenario scenario1 = (GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8).CreateWriteableCopy();
                // Second scenario, built in the same way as the first: all satellites off, then
                // three GPS and three Galileo satellites on, with one at -141 and five at -146.
                SatelliteCollection satellites1 = scenario1.SatellitesCollection;

                satellites1.DeactivateAllSatellites();

                var satId1_0 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satellites1.SetSatellitePower(satId1_0, new PowerLog(-141));

                satellites1[satId1_0].IsSimulated = true;

                var satId1_1 = new SpaceVehicleId(GnssStandard.Gps, 8);
                satellites1.SetSatellitePower(satId1_1, new PowerLog(-146));

                satellites1[satId1_1].IsSimulated = true;

                var satId1_2 = new SpaceVehicleId(GnssStandard.Gps, 26);
                satellites1.SetSatellitePower(satId1_2, new PowerLog(-146));

                satellites1[satId1_2].IsSimulated = true;

                var satId1_3 = new SpaceVehicleId(GnssStandard.Galileo, 15);
                satellites1.SetSatellitePower(satId1_3, new PowerLog(-146));

                satellites1[satId1_3].IsSimulated = true;

                var satId1_4 = new SpaceVehicleId(GnssStandard.Galileo, 26);
                satellites1.SetSatellitePower(satId1_4, new PowerLog(-146));

                satellites1[satId1_4].IsSimulated = true;

                var satId1_5 = new SpaceVehicleId(GnssStandard.Galileo, 30);
                satellites1.SetSatellitePower(satId1_5, new PowerLog(-146));

                satellites1[satId1_5].IsSimulated = true;

                // Index 1 must exist before ActiveScenario = 1 is assigned just below.
                settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, scenario1);

                // Make this scenario the active one
                settings.LbsSettings.GnssSettings.ActiveScenario = 1;
                // Read back after the active index is set, so the times below come from scenario 1
                // and not scenario 0.
                var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
                settings.LbsSettings.GnssSettings.TestEnable = true;
                settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
                settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
                // GPS time of week modulo 86400 gives seconds into the day. For example, a time of
                // week of 200000 s gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
                settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
                settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
                // Replaces the zero latitude, longitude and altitude set in the container above
                // with the default position of the scenario at index 0, even though index 1 is the
                // active one.
                settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

                // Measurement Settings
                // 13.2.1.7
                settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
                // Together with the line above, this sets a maximum time-of-day offset of 1800 ms
                // and a time jump of 120 s.
                settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

                // 13.2.1.6
                settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
                // The 20 s response time requested here sits 0.3 s below the 20.3 s
                // ResponseTimeLimit in the limits container further down.
                settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

                // 13.2.1.8
                settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
                // The ETC reset is sent once per session, and reporting is single shot, together
                // with the coarse time assistance set above.
                settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSession;
                settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

                // 13.2.1.9 and 13.2.1.10
                settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
                // Sigma evaluation is off, so pass or fail uses the plain HorizontalAccuracy limit
                // of 101.3 m below. Generated locations are kept between 0 and 500 m altitude and
                // within 3000 m of the reference position.
                settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
                settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
                settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
                settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_2_1;

                /*********************************************************************
                 *        LbsSettings.LbsLimitsSettings
                 *********************************************************************/
                settings.LbsbsLimitsSettings = new LbsLimitsContainer
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                    HorizontalAccuracy = Length.FromMeters(101.3),
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<VelreFen.Contest.Technologies.Lbs.SigmaXitem> { new VelreFen.Contest.Technologies.Lbs.SigmaXitem(VelreFen.Contest.Technologies.Lbs.XSigma.Sigma0, 50, 67), new VelreFen.Contest.Technologies.Lbs.SigmaXitem(VelreFen.Contest.Technologies.Lbs.XSigma.Sigma0, 100, 95) },
                    NumberOfIterations = 0,
                };

                // Called last, so it sees the fully built LbsSettings, including both scenarios,
                // the active index and the measurement values. The limits container set just above
                // is a separate property and is not passed in.
                PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
            }
        }
}
