/*
 * Defines one LBS GNSS signaling test case that runs over an EN-DC setup with one LTE cell and one
 * FR2 NR cell. The constructor fixes the metadata, and the visibility of the test in a release is
 * looked up by the test case's GUID. ConfigureTestplanEditor limits which cells, bands,
 * environmental conditions, positioning methods and protocols the test plan editor offers.
 * InitializeSettings builds the cells, network, one sub-test, the LBS settings and a six-satellite
 * GNSS scenario. It then sets the measurement rules and pass limits, and ends by passing the LBS
 * settings to LbsContainerGnssSupport.
 */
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
using System;
using System.Linq;
using static VelreFen.Contest.CmxPerf.Lbs.Scenario.ReleaseDefinition;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    ///     Testcase KC212_Ts37_571_13_7-12
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_12 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_12()
        {
            // The same GUID is stored as TestcaseId and passed to IsInRelease, so the ID and the
            // release visibility stay tied to each other.
            var testcaseId = new Guid("29D528F0-E5C7-4BBF-A689-488D720F1076");
            var runtime = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5));

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version. Because of that, building the metadata can fail at
            // construction time.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = IsInRelease(testcaseId),
                RuntimeInfo = runtime,
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once with ArgumentNullException, before any
            // editor setup starts.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a two-cell scenario. The code below then treats cell 0 as the LTE cell and
            // cell 1 as the NR cell.
            var cellConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            cellConfigurator.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Bands are limited to FR2 values, and NrBand.None is removed explicitly, so NR cell 1
            // can only use a real FR2 band.
            cellConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D options are added only when the R&D availability check returns true. In that
            // case both cells get all bandwidths and low/mid/high channel types on their Rnd
            // branch.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellConfigurator.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions pass the filter. On the Rnd branch every value
            // that is left is enabled.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Two positioning methods are offered, Agnss and Aglo, and both are enabled on the Rnd
            // branch.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Agnss || x == GnssPositioningMethod.Aglo)
                .Rnd.All();

            // The protocol is limited to LteRrc both on the main loop and again on its Rnd branch,
            // so neither branch can offer any other protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LteRrc)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LteRrc);
        }

        protected override void InitializeSettings()
        {
            var s = this.Settings;
            // The first cell is LTE and the second is NR. Both use physical cell ID 0, SISO in
            // both directions, no noise and a downlink power of -85 dBm.
            s.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm() },
                new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm() },
            };

            // Deployment Option3 is chosen and EPS fallback is turned off.
            s.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            s.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Cast<TimeStepCellSettings> needs every cell-settings object to be a
                    // TimeStepCellSettings. If one is not, ToArray throws InvalidCastException.
                    // The single time step reuses the cell settings and allows 60 s.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location set here is only a placeholder. It is overwritten
            // further down with the default reference position of test scenario 0.
            s.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // The predefined scenario is changed only through a writeable copy, and that copy is
            // what gets inserted into the GNSS settings.
            var scenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest12.CreateWriteableCopy();
            var satelliteCollection = scenario.SatellitesCollection;

            // All satellites are turned off first. Then six vehicles are given a power and marked
            // simulated: GPS 1 and 8 at -128.5, Galileo 15 and 30 at -127, and GLONASS 10 and 20
            // at -131.
            satelliteCollection.DeactivateAllSatellites();
            var spaceVehicleIdOne = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection.SetSatellitePower(spaceVehicleIdOne, new PowerLog(-128.5));
            satelliteCollection[spaceVehicleIdOne].IsSimulated = true;
            var spaceVehicleIdTwo = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection.SetSatellitePower(spaceVehicleIdTwo, new PowerLog(-128.5));
            satelliteCollection[spaceVehicleIdTwo].IsSimulated = true;
            var spaceVehicleIdThree = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            satelliteCollection.SetSatellitePower(spaceVehicleIdThree, new PowerLog(-127));
            satelliteCollection[spaceVehicleIdThree].IsSimulated = true;
            var spaceVehicleIdFour = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satelliteCollection.SetSatellitePower(spaceVehicleIdFour, new PowerLog(-127));
            satelliteCollection[spaceVehicleIdFour].IsSimulated = true;
            var spaceVehicleIdFive = new SpaceVehicleId(GnssStandard.Glonass, 10, -1); // FDMA(-7)
            satelliteCollection.SetSatellitePower(spaceVehicleIdFive, new PowerLog(-131));
            satelliteCollection[spaceVehicleIdFive].IsSimulated = true;
            var spaceVehicleIdSix = new SpaceVehicleId(GnssStandard.Glonass, 20, -1); // FDMA(-7)
            satelliteCollection.SetSatellitePower(spaceVehicleIdSix, new PowerLog(-131));
            satelliteCollection[spaceVehicleIdSix].IsSimulated = true;

            // The edited copy is inserted at index 0. After that the active scenario index is set,
            // and the following lines read from the active scenario.
            s.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            s.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = s.LbsSettings.GnssSettings.GetActiveScenario();
            s.LbsSettings.GnssSettings.TestEnable = true;
            s.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance3Gpp;
            // The scenario date comes from the NominalStartTime of the active scenario, so these
            // lines depend on ActiveScenario having been set first.
            s.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;

            // The time of day is the GPS time of week modulo DaySeconds. For example, if
            // DaySeconds is 86400, a time of week of 200000 s gives 27200 s.
            s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;
            // This replaces the zero reference location set earlier with the default position of
            // scenario 0.
            s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS asks for a horizontal accuracy of 13 and a response time of 2 s. The
            // limits further down allow 2.5 s.
            s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Precise;
            s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtFirstMeasurement;
            s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving measurement runs for 900 s, with an infinite number of LPP reports sent
            // at the Seconds2 interval.
            s.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            s.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            s.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            // The altitude is kept between 0 m and 500 m, and a random location may lie up to 3000
            // m from the reference position.
            s.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            s.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TCScenario1DynamicPartTCScenario3StaticPart;

            // Two one-sigma entries define the horizontal-accuracy sigma limits. They sit next to
            // a fixed horizontal accuracy of 51.3 m, while residual limits and iterations are left
            // at zero or null.
            s.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.SigmaOne, 50.0, 67.0),
                    new SigmaXitem(XSigma.SigmaOne, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // This call comes last, after every LBS field above has been set, and it receives the
            // whole LBS settings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
        }
    }
}
