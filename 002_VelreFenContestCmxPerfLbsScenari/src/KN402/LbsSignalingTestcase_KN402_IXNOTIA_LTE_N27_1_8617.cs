/*
 * Defines one signaling testcase that runs GNSS positioning over an LTE FDD band 12 cell paired
 * with an NR band n2 cell in EN-DC, with multipath added to some GPS satellites. The constructor
 * fixes the metadata. ConfigureTestplanEditor narrows every testplan choice to the single values
 * this test allows, and widens bandwidths and channels only when R&D availability is reported.
 * InitializeSettings writes cell, network, subtest, LBS and limit settings into the inherited
 * Settings object. It copies two predefined GNSS scenarios, keeps a few GPS satellites active in
 * each, and adds multipath to three of them per scenario. The second copy becomes the active
 * scenario.
 */
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// Consists of testcases for package KN402 of IXNOTIA Network operator
    /// </summary>
    /// <seealso cref="VelreFen.Contest.CmxPerf.Lbs.Common.LbsGnssSignalingTestcaseBase" />
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8617 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Metadata is filled once here. The version string comes from the build's semantic version
        /// and is parsed in strict mode, so a malformed version makes construction throw.
        /// </summary>
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8617()
        {
            // This one Guid is used both as the testcase id and as the key for the release lookup,
            // so changing it changes visibility too.
            var testcaseId = new Guid("48205629-E76F-417F-85DE-E200EE2D5D55");
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "LTE-N27-1-8617",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Multi-Path scenario - LTE Band 12 Control Plane & 5G Band n2",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)
                ),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
            }

            // Two cells are requested here. Cell 0 is configured below as LTE and cell 1 as NR, so
            // the indexes used there must stay within these two cells.
            var scenario = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);
            // The LTE cell takes its bandwidths from the per-band provider but is limited to FDD
            // band 12 only.
            scenario
                .SetupLteCell(0)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                    .FilterBands(x => x == LteBand.Fdd12);
            // The NR cell is pinned to 10 MHz both as its bandwidth and as its preferred or
            // maximum bandwidth, and it may use band n2 only.
            scenario
                .SetupNrCell(1)
                    .SetBandwidth(NrChannelBandwidth.MHz10)
                    .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                    .FilterBands(x => x == NrBand.N2);
            // The R&D variants repeat the same band filters, so they still cannot leave band 12
            // and n2. They only open all bandwidths and low, mid and high channel positions.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd12);
                scenario.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N2);
            }

            // Each enum loop is cut to one value, so the normal testplan has one environmental
            // condition, one positioning method and one protocol. Rnd.All() lets R&D variants use
            // every value for the first two loops.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.DlTA_Assisted)
                .Rnd.All();

            // Unlike the two loops above, the protocol loop applies the same filter on its R&D
            // side too, so even R&D runs use inter-RAT to E-UTRA only.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.InterRatToEutra)
            .Rnd
            .Filter(x => x == SignalingProtocolType.InterRatToEutra);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Settings is changed in place through this alias; nothing is assigned back.
            var conformanceSettings = Settings;
            // The array order must match the editor setup: LTE at index 0, NR at index 1. Both
            // cells are SISO with noise off at -85 dBm downlink.
            conformanceSettings.CellSettings = new ICellSettingsCommon[]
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
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Option 3 is the EN-DC deployment with an LTE anchor, which matches the EN-DC pairing
            // set up in the editor.
            conformanceSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one subtest with one 60-second time step. Its cells come from the cell
            // settings above through Cast, which throws InvalidCastException if any entry is not a
            // TimeStepCellSettings.
            conformanceSettings.SubTests = new[]
        {
            new SubTestContainer()
            {
                TimeSteps = new[]
                {
                    new TimeStepSettings()
                    {
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = conformanceSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            }
        };
            // The zero reference location is replaced near the end of this method by scenario 0's
            // default reference position.
            conformanceSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.LTE,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Eutra Performance Test Scenario 1 + Multipath for satellite(s): 19, 23, 28
            IGnssTestScenario testScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            // Deactivating all satellites first means only the ones switched on below are
            // simulated. For this scenario those are GPS 1, 17, 19, 23 and 28, each at -130.
            SatelliteCollection satColl1 = testScenario1.SatellitesCollection;
            satColl1.DeactivateAllSatellites();

            var gpsSv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl1.SetSatellitePower(gpsSv1, new PowerLog(-130));
            satColl1[gpsSv1].IsSimulated = true;

            var gpsSv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl1.SetSatellitePower(gpsSv17, new PowerLog(-130));
            satColl1[gpsSv17].IsSimulated = true;

            var gpsSv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satColl1.SetSatellitePower(gpsSv19, new PowerLog(-130));
            satColl1[gpsSv19].IsSimulated = true;
            // Satellites 19, 23 and 28 get a multipath component at -136.2, which is 6.2 below the
            // -130 direct signal. Each also gets a 0.5 time shift and a -0.1 Hz Doppler shift.
            satColl1[gpsSv19].MultipathEnabled = true;
            satColl1[gpsSv19].MultipathPower = new PowerLog(-136.2);
            satColl1[gpsSv19].MultipathTimeShift = 0.5;
            satColl1[gpsSv19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satColl1.SetSatellitePower(gpsSv23, new PowerLog(-130));
            satColl1[gpsSv23].IsSimulated = true;
            satColl1[gpsSv23].MultipathEnabled = true;
            satColl1[gpsSv23].MultipathPower = new PowerLog(-136.2);
            satColl1[gpsSv23].MultipathTimeShift = 0.5;
            satColl1[gpsSv23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl1.SetSatellitePower(gpsSv28, new PowerLog(-130));
            satColl1[gpsSv28].IsSimulated = true;
            satColl1[gpsSv28].MultipathEnabled = true;
            satColl1[gpsSv28].MultipathPower = new PowerLog(-136.2);
            satColl1[gpsSv28].MultipathTimeShift = 0.5;
            satColl1[gpsSv28].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            // Scenario 1 goes into slot 0. Slot 0 is later the source of the reference location.
            conformanceSettings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);



            // Eutra Performance Test Scenario 2 + Multipath for satellite(s): 8, 17, 27
            IGnssTestScenario testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
            // This follows the same pattern as scenario 1. GPS 1, 7, 8, 17 and 27 are active at
            // -130, and multipath is on 8, 17 and 27.
            SatelliteCollection satColl2 = testScenario2.SatellitesCollection;
            satColl2.DeactivateAllSatellites();

            // The _1 suffixes avoid clashing with the ids already declared for satellites 1 and 17
            // in this same method scope.
            var gpsSv1_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl2.SetSatellitePower(gpsSv1_1, new PowerLog(-130));
            satColl2[gpsSv1_1].IsSimulated = true;

            var gpsSv7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satColl2.SetSatellitePower(gpsSv7, new PowerLog(-130));
            satColl2[gpsSv7].IsSimulated = true;

            var gpsSv8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl2.SetSatellitePower(gpsSv8, new PowerLog(-130));
            satColl2[gpsSv8].IsSimulated = true;
            satColl2[gpsSv8].MultipathEnabled = true;
            satColl2[gpsSv8].MultipathPower = new PowerLog(-136.2);
            satColl2[gpsSv8].MultipathTimeShift = 0.5;
            satColl2[gpsSv8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSv17_1 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl2.SetSatellitePower(gpsSv17_1, new PowerLog(-130));
            satColl2[gpsSv17_1].IsSimulated = true;
            satColl2[gpsSv17_1].MultipathEnabled = true;
            satColl2[gpsSv17_1].MultipathPower = new PowerLog(-136.2);
            satColl2[gpsSv17_1].MultipathTimeShift = 0.5;
            satColl2[gpsSv17_1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satColl2.SetSatellitePower(gpsSv27, new PowerLog(-130));
            satColl2[gpsSv27].IsSimulated = true;
            satColl2[gpsSv27].MultipathEnabled = true;
            satColl2[gpsSv27].MultipathPower = new PowerLog(-136.2);
            satColl2[gpsSv27].MultipathTimeShift = 0.5;
            satColl2[gpsSv27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 2 goes into slot 1, which is the index made active next.
            conformanceSettings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // GetActiveScenario then returns the second scenario, and its nominal start time
            // drives the measurement date and time of day.
            conformanceSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = conformanceSettings.LbsSettings.GnssSettings.GetActiveScenario();

            conformanceSettings.LbsSettings.GnssSettings.TestEnable = true;
            conformanceSettings.LbsSettings.GnssSettings.TestType = GnssTestType.EutraPerfTest1;

            conformanceSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day in seconds. For example, a time
            // of week of 190000 s gives 190000 - 172800 = 17200 s, which is 04:46:40.
            conformanceSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (86400));
            conformanceSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is read from scenario 0 even though scenario 1 is the active
            // one.
            conformanceSettings.LbsSettings.ReferenceLocation = conformanceSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance may be off by up to 1.8 s and jumps by 120 s. The LPP QoS
            // request asks for horizontal accuracy 19 and a 20 s response time.
            conformanceSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            conformanceSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            conformanceSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            conformanceSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            conformanceSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FirstConstellationSupported;
            conformanceSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SupportConditioned;
            conformanceSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so results are judged against the plain limits set below.
            conformanceSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations lie between 0 and 500 m above sea level and within 3000 m of
            // the reference position.
            conformanceSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            conformanceSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            conformanceSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            conformanceSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NonDipPerformanceAidedAgpsFirstFix;

            // The response time limit is 20.3 s against the 20 s requested in the QoS element.
            // Horizontal accuracy must be within 101.3 m, and no residual checks apply.
            conformanceSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaLe50M, 50, 67),
                    new SigmaXitem(XSigma.SigmaLe50M, 100, 95),
                },
                NumberOfIterations = 0
            };

            // This runs after every LBS setting above is assigned, so it works on the finished
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceSettings.LbsSettings);
        }
    }
}
