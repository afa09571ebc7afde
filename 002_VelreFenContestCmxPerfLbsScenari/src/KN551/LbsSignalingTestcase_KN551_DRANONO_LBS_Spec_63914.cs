/*
 * Defines one LBS signaling test case: the constructor publishes its metadata,
 * ConfigureTestplanEditor narrows what the test plan editor offers, and InitializeSettings fills
 * the inherited Settings object. The editor gets an EN-DC pair with an LTE cell at index 0 and an
 * NR cell at index 1, and the cell settings array lists the cells in that same order.
 * InitializeSettings sets up cells, network, one sub test and LBS options, then builds two GNSS
 * satellite scenarios. It makes the second scenario active, takes the scenario time from it, and
 * finally sets the pass limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;



namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN551
{
   
    /// <summary>
    /// Class representing the LBS testcase DRANONO_LBS_Spec_63914.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63914 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, so every property of it is fixed when the object
        /// is constructed.
        /// </summary>
        public LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63914()
        {
            // The guid is kept in a local because it serves both as the test case id and as the
            // key for the release visibility check below.
            var guid = new Guid("959F5AB7-C095-4474-AB54-45939AB95897");
            // With SemVersionStyles.Strict, SemVersion.Parse throws if the build's SemVer string
            // is not strictly formatted, so a malformed version fails construction.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "63914",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_FR2_MSB_LPP_UP (B2-N261)",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN551,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Overrides the base auto-property; the constructor is the only place that assigns it
        /// here.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any cell or loop setup touches the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells with EN-DC, one LTE and one NR cell.
            var cellScenario = configurator.
                SetupCellScenario(numberOfCells:2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Index 0 is the LTE cell from the EN-DC setup; its band list is filtered down to Fdd2
            // alone, with bandwidths supplied by the provider.
            cellScenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);

            // Index 1 is the NR cell; its band list is filtered down to N41 alone.
            cellScenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            // When R&D availability is reported, the same two cells are set up again through their
            // Rnd views, with every bandwidth and low, mid and high channels enabled but with the
            // same single-band filters.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2); ;

                cellScenario
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41); ;
            }

            // Each enum loop is filtered to one value, so the editor offers only the Nn condition,
            // the Msb method and the Lpp protocol.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // For the protocol loop the Rnd view gets the same Lpp filter instead of All(), so R&D
            // runs are limited to Lpp as well.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Local alias; every assignment below goes into the same Settings object.
            var settings = Settings;

            // The array order has to match the editor's cell indices: the LTE cell first, the NR
            // cell second. Both cells use SISO, have noise off, use physical cell id 0 and -85 dBm
            // downlink.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    EnableFr2 = true,
                    Fr2Band = NrBand.N261,
                },
            };

            // Option3 matches the EN-DC cell pair configured in ConfigureTestplanEditor.
            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Builds a single sub test with a single time step that times out after 60 seconds.
            settings.SubTests = new[]
            {
                new SubTestContainer ()
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings ()
                        {
                            // Enumerable.Cast throws InvalidCastException during ToArray if any
                            // cell settings object is not a TimeStepCellSettings, so every entry
                            // in CellSettings must be one.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                },
            };

            // The location given here is overwritten later from the default reference position of
            // scenario 0.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.AGpsUserplane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Scenario 0 is edited through the object returned by CreateWriteableCopy. All of its
            // satellites are deactivated first, then eight GPS satellites each get power -130 and
            // are marked simulated.
            IGnssTestScenario scenario0 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satCol0 = scenario0.SatellitesCollection;
            satCol0.DeactivateAllSatellites();
            SpaceVehicleId satId00 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCol0.SetSatellitePower(satId00, new PowerLog(-130)); satCol0[satId00].IsSimulated = true;
            SpaceVehicleId satId01 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satCol0.SetSatellitePower(satId01, new PowerLog(-130)); satCol0[satId01].IsSimulated = true;
            SpaceVehicleId satId02 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satCol0.SetSatellitePower(satId02, new PowerLog(-130)); satCol0[satId02].IsSimulated = true;
            SpaceVehicleId satId03 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCol0.SetSatellitePower(satId03, new PowerLog(-130)); satCol0[satId03].IsSimulated = true;
            SpaceVehicleId satId04 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satCol0.SetSatellitePower(satId04, new PowerLog(-130)); satCol0[satId04].IsSimulated = true;
            SpaceVehicleId satId05 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCol0.SetSatellitePower(satId05, new PowerLog(-130)); satCol0[satId05].IsSimulated = true;
            SpaceVehicleId satId06 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satCol0.SetSatellitePower(satId06, new PowerLog(-130)); satCol0[satId06].IsSimulated = true;
            SpaceVehicleId satId07 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCol0.SetSatellitePower(satId07, new PowerLog(-130)); satCol0[satId07].IsSimulated = true;
            // The scenario is inserted at index 0; ActiveScenario and GetTestScenario below refer
            // to scenarios by these indices.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario0);

            // Scenario 1 is set up the same way with its own eight GPS satellites. Satellites 17
            // and 28 appear in both scenarios.
            IGnssTestScenario scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satCol1 = scenario1.SatellitesCollection;
            satCol1.DeactivateAllSatellites();
            SpaceVehicleId satId10 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCol1.SetSatellitePower(satId10, new PowerLog(-130)); satCol1[satId10].IsSimulated = true;
            SpaceVehicleId satId11 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satCol1.SetSatellitePower(satId11, new PowerLog(-130)); satCol1[satId11].IsSimulated = true;
            SpaceVehicleId satId12 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCol1.SetSatellitePower(satId12, new PowerLog(-130)); satCol1[satId12].IsSimulated = true;
            SpaceVehicleId satId13 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satCol1.SetSatellitePower(satId13, new PowerLog(-130)); satCol1[satId13].IsSimulated = true;
            SpaceVehicleId satId14 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCol1.SetSatellitePower(satId14, new PowerLog(-130)); satCol1[satId14].IsSimulated = true;
            SpaceVehicleId satId15 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCol1.SetSatellitePower(satId15, new PowerLog(-130)); satCol1[satId15].IsSimulated = true;
            SpaceVehicleId satId16 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satCol1.SetSatellitePower(satId16, new PowerLog(-130)); satCol1[satId16].IsSimulated = true;
            SpaceVehicleId satId17 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCol1.SetSatellitePower(satId17, new PowerLog(-130)); satCol1[satId17].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);
            settings.Common.UseEmergencyCall = false;
            settings.Common.IsEmergencyCallMandatory = false;
            // ActiveScenario must be set before GetActiveScenario is read on the next line, so
            // activeScenario is scenario 1.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            // Both the scenario date/time and the time of day come from the active scenario's
            // nominal start time.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week modulo 86400 seconds gives the time into the current day. For
            // example, a time of week of 200000 s leaves 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is taken from scenario index 0, even though index 1 is the
            // active scenario.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These are the LPP QoS values sent to the device: horizontal accuracy 10 and a
            // response time of 20 seconds.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Decimal;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendOnlyOnce;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Limits the altitude to 0–500 m and the random offset from the reference position to
            // at most 3000 m.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MsbEpoOn;

            // The response time limit of 20.3 s is 0.3 s above the 20 s QoS response time. The
            // horizontal accuracy limit is 31.3 m, and 30 iterations are run.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                   ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                   HorizontalAccuracy = Length.FromMeters(31.3),
                   MinimumNumberOfResiduals = 0,
                   MaximumResidual = null,
                   MinimumResidual = null,
                   SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> {
					   new SigmaXitem(XSigma.P0950, 50, 67),
					   new SigmaXitem(XSigma.P0950, 100, 95),
                   },
                   NumberOfIterations = 30,
            };

            // This call comes last, so it receives LbsSettings with every value assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
