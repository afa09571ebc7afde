/*
 * Sets up an LTE plus NR EN-DC GNSS signaling testcase: ConfigureTestplanEditor limits the bands,
 * bandwidths and loop values the test plan editor offers, and InitializeSettings builds the
 * settings the run uses. InitializeSettings fills in the network and cell settings and one subtest
 * with one time step. It then adds two GNSS test scenarios, each built from a predefined scenario
 * with eight GPS satellites switched on, and makes the second one active. From that active
 * scenario it takes the start time and time of day, then sets the measurement parameters and the
 * pass limits. The order of steps matters: the time step cells are cast from CellSettings, the
 * active scenario is read only after index 1 is chosen, and the default container initialization
 * runs last on the finished LBS settings.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// Testcase class
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61414 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61414()
        {
            // The fixed GUID becomes TestcaseId, and it is also passed to
            // ReleaseDefinition.IsInRelease, which decides whether the testcase is visible.
            Guid testcaseId = new Guid("8AF8072D-395A-4A72-9A7E-BD984E570432");
            // TestcaseVersion is parsed in strict style from GitVersionInformation.SemVer, so a
            // version string that is not strictly valid makes the constructor fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "61414",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.2.1-1 Sensitivity Coarse Time Assistance_1",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specification.Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs before any call on the configurator, so a null argument fails
            // with a named ArgumentNullException instead of a NullReferenceException partway
            // through setup.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"configurator is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells are set up. The indices used below tie index 0 to the LTE cell and index 1
            // to the NR cell, which matches the order of Settings.CellSettings in
            // InitializeSettings.
            var cellScenarioSetup = configurator.SetupCellScenario(2)
                                    .SetupEnDc(1, 1);

            // The LTE cell is fixed to 20 MHz, and its band filter keeps only Fdd2.
            cellScenarioSetup.SetupLteCell(0)
                .SetBandwidth(Technologies.LTE.ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(Technologies.LTE.ChannelBandwidth.MHz20)
                .FilterBands(x => x == Technologies.LTE.LteBand.Fdd2);

            // The NR cell is fixed to 100 MHz, and its band filter keeps only N41.
            cellScenarioSetup.SetupNrCell(1)
                .SetBandwidth(Technologies.Nr.NrChannelBandwidth.MHz100)
                .SetPreferredOrMaximumBandwidth(Technologies.Nr.NrChannelBandwidth.MHz100)
                .FilterBands(x => x == Technologies.Nr.NrBand.N41);

            // When R&D availability is reported, the Rnd views enable all bandwidths and low, mid
            // and high channel types. The band filters are repeated there so that the R&D path
            // still offers only Fdd2 and N41.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioSetup.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == Technologies.LTE.LteBand.Fdd2);

                cellScenarioSetup.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == Technologies.Nr.NrBand.N41);
            }

            // The environmental condition loop is narrowed to the single value Nn.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            // Two positioning methods stay in the loop, AssistedGps and Autonomous, so the plan
            // can iterate over both.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedGps || x == GnssPositioningMethod.Autonomous).Rnd.All();
            // Lpp is applied as a filter both on the loop and on its Rnd view, so both views offer
            // only that protocol.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd
               .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Deployment option 3 is used, with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // The array order (LTE first, NR second) lines up with cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in both directions,
            // no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // The test has one subtest, and that subtest holds exactly one time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The time step times out after 60 seconds. Its Cells are built by
                            // casting every CellSettings entry to TimeStepCellSettings, and
                            // ToArray runs the cast immediately. CellSettings must therefore
                            // already be set, and any entry that is not a TimeStepCellSettings
                            // throws InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The reference location starts at zero latitude, longitude and height. It is replaced
            // further down by the default reference position of test scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new Contest.CommonTypes.DoubleContest(0),
                    new Contest.CommonTypes.DoubleContest(0), new Contest.CommonTypes.Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Float
            };

            // All satellites of the first predefined scenario are deactivated. Then eight GPS
            // vehicles are given power and marked as simulated one by one.
            var gnssTestScenario = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var collectionTestScenario1 = gnssTestScenario.SatellitesCollection;
            collectionTestScenario1.DeactivateAllSatellites();

            // GPS vehicle 1 gets -141 dBm, while the other seven get -146 dBm. That makes one
            // satellite 5 dB stronger than the rest.
            var svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            collectionTestScenario1.SetSatellitePower(svId, -141.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 4);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 11);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 17);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 19);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 20);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 23);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            collectionTestScenario1.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario1[svId].IsSimulated = true;
            // The first scenario is inserted at index 0, and its DefaultReferencePosition later
            // supplies ReferenceLocation.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            // The second scenario follows the same pattern on another predefined scenario. It uses
            // GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28, again with vehicle 1 at -141 dBm and
            // the others at -146 dBm.
            var gnssTestScenario2 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var collectionTestScenario2 = gnssTestScenario2.SatellitesCollection;
            collectionTestScenario2.DeactivateAllSatellites();
            svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            collectionTestScenario2.SetSatellitePower(svId, -141.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 7);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 8);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 15);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 17);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 26);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            svId = new SpaceVehicleId(GnssStandard.Gps, 27);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;
            
            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            collectionTestScenario2.SetSatellitePower(svId, -146.0.dBm());
            collectionTestScenario2[svId].IsSimulated = true;

            // The second scenario is inserted at index 1, which is the index made active on the
            // next line.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
            // Only the second position
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Because ActiveScenario was just set to 1, tsEut is the second scenario, and its
            // start time drives the timing settings below.
            var tsEut = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestMode;
            // Start time to beginning of Applied GPS Time
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = tsEut.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400 seconds, one day. For example,
            // a time of week of 190000 s leaves 190000 - 2*86400 = 17200 s, which is 04:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(tsEut.NominalStartTime.GpsTimeOfWeek % 86400.0);
            // The system time at scenario start is set to 0.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Setting Position
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Maximum offset 1800 ms and time jump 120 s, used for the time-of-day handling.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS requests horizontal accuracy 19 and a 20 s response time. The response
            // time limit below, 20.3 s, is slightly looser than this request.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is used, the ETC reset is sent at the start of every
            // measurement, reporting is single-shot, and sigma evaluation is turned off.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeginningOfEachMeasurement;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is kept between 0 and 500 m above sea level, with a random location offset
            // of at most 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Gps;
            // The limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks get a zero minimum count and null bounds. Two sigma items are listed, (50,
            // 67) and (100, 95), and the iteration count is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaUtil,50,67),
                    new SigmaXitem(XSigma.SigmaUtil,100,95),
                },
                NumberOfIterations = 0
            };
            // This default initialization runs after every LbsSettings assignment above, so it
            // receives the fully populated container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
