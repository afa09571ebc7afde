/*
 * Defines the signaling test case 13.2.1-13, an EN-DC FR1 control-plane A-GNSS sensitivity test
 * with coarse time assistance, for the KC112 product. The constructor fills the metadata, and
 * `ConfigureTestplanEditor` limits what the test plan editor offers for cells, environmental
 * conditions, positioning methods and protocol. `InitializeSettings` builds the cell, network,
 * subtest, LBS and limit settings. Within it, the cell settings must exist before the subtest
 * reads them. Both GNSS scenarios must be inserted before the active one is chosen and its start
 * time copied into the measurement settings. `LbsContainerGnssSupport.InitializeDefaultContianer`
 * runs last on the finished LBS container.
 */
using System;
using System.Linq;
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

// ReSharper disable once CheckNamespace
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// EN-DC Fr1 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_13 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor of class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_13
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_13()
        {
            // The same GUID is used twice, as `TestcaseId` and as the key passed to
            // `ReleaseDefinition.IsInRelease`, so changing it affects both identity and
            // visibility.
            var testcaseId = new Guid("8FA7747A-F46A-4CDD-B618-4FCAAADF52F1");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",

                // Signaling test
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing =true
                };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call is made on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Sets up two cells as one EN-DC pair. The LTE cell is then addressed as index 0 and
            // the NR cell as index 1.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc endc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            endc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR cell only offers bands that appear in `NrBandExtensions.EnumValuesFr1` and
            // are not `NrBand.None`.
            endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when `GetRnDAvailabilityForTestCase` returns true. In
            // that case both cells enable every bandwidth and the low/mid/high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                endc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions are offered (Nn, Ll, Ln, Lh), and the R&D view
            // includes all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only UE-assisted and UE-based positioning are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // Both the normal list and the R&D list are narrowed to the single protocol type
            // `RrcNrNtn`.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.RrcNrNtn)
                .Rnd
                .Filter(x => x == SignalingProtocolType.RrcNrNtn);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Holds two cell entries, LTE first and NR second. Both use physical cell id 0, SISO
            // in each direction, no noise, and a downlink power of -85 dBm, with the sign applied
            // by the unary minus.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                }
            };

            // Uses deployment option 3 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // Holds one subtest with one time step, which has a 60 s timeout.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Reuses the cell settings assigned above, so it must stay after that
                    // assignment. `Cast` throws `InvalidCastException` if any entry is not a
                    // `TimeStepCellSettings`, so any cell type added to that array must satisfy
                    // this cast.
                    TimeSteps = new[] {new TimeStepSettings() { Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } }
                },
            };

            //LBS
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Adding two scenarios with Neg33 title to identify the cases when were moved from GSS 
            const string neg33 = "Neg33";
            // Starts scenario 1 from the writeable object returned by `CreateWriteableCopy`. All
            // satellite changes below are made on that object.
            var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var satc = scenario.SatellitesCollection;
            // Clears the predefined satellite selection. Only the six satellites set below, two
            // each of GPS, Galileo and BeiDou, get an explicit power and are marked as simulated.
            satc.DeactivateAllSatellites();
            var gpsSvBad1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satc.SetSatellitePower(gpsSvBad1, -141.dB().PowerLog());
            satc[gpsSvBad1].IsSimulated = true;

            var gpsSvBad2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satc.SetSatellitePower(gpsSvBad2, -146.dB().PowerLog());
            satc[gpsSvBad2].IsSimulated = true;

            var galileoSv1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satc.SetSatellitePower(galileoSv1, -146.dB().PowerLog());
            satc[galileoSv1].IsSimulated = true;

            var galileoSv2 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satc.SetSatellitePower(galileoSv2, -146.dB().PowerLog());
            satc[galileoSv2].IsSimulated = true;

            var beidouSv1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satc.SetSatellitePower(beidouSv1, -139.dB().PowerLog());
            satc[beidouSv1].IsSimulated = true;

            var beidouSv2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satc.SetSatellitePower(beidouSv2, -144.dB().PowerLog());
            satc[beidouSv2].IsSimulated = true;

            // The name is set after the satellite edits, and the scenario is then inserted at
            // index 0.
            scenario.Name = $"EUTRA Performance {neg33} Test Scenario 1 for sub clause 7.2.3.2 Subtest 13";
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // Builds scenario 2 the same way with a different set of six satellites. The variables
            // `scenario` and `satc` are reused, so the first scenario must already be inserted
            // before this point.
            scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            satc = scenario.SatellitesCollection;
            satc.DeactivateAllSatellites();

            var gpsSv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satc.SetSatellitePower(gpsSv1, -141.dB().PowerLog());
            satc[gpsSv1].IsSimulated = true;

            var gpsSv2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satc.SetSatellitePower(gpsSv2, -146.dB().PowerLog());
            satc[gpsSv2].IsSimulated = true;

            var galileoSv21 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satc.SetSatellitePower(galileoSv21, -146.dB().PowerLog());
            satc[galileoSv21].IsSimulated = true;

            var galileoSv22 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satc.SetSatellitePower(galileoSv22, -146.dB().PowerLog());
            satc[galileoSv22].IsSimulated = true;

            var beidouSv21 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satc.SetSatellitePower(beidouSv21, -144.dB().PowerLog());
            satc[beidouSv21].IsSimulated = true;

            var beidouSv22 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satc.SetSatellitePower(beidouSv22, -144.dB().PowerLog());
            satc[beidouSv22].IsSimulated = true;

            scenario.Name = $"EUTRA Performance {neg33} Test Scenario 2 for sub clause 7.2.3.2 Subtest 13";
            // Scenario 2 goes to index 1, and setting `ActiveScenario` to 1 selects it.
            // `GetActiveScenario` therefore returns this scenario, and its start time feeds the
            // measurement settings below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PointProtocol;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Keeps only the seconds within the current day, since a day has 86400 seconds. For
            // example, a GPS time of week of 100000 s gives 100000 % 86400 = 13600 s, which is a
            // time of day of 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); // (3 * 600ms) step durations
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Sets the LPP QoS values sent to the UE: horizontal accuracy code 19 and a 20 s
            // response time. The limits below allow 20.3 s for the response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Sets coarse time assistance, single-shot reporting and the `EtcResetEveryTest10`
            // reset frequency, and turns sigma evaluation off. Because sigma evaluation is off,
            // the sigma limit items below are configured but not used for the verdict.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EtcResetEveryTest10;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions lie between 0 m and 500 m above sea level, and no more than
            // 3000 m away from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Position;

            // Initialize limit settings
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new ()
                {
                    new SigmaXitem(XSigma.asIntervals, 50, 67),
                    new SigmaXitem(XSigma.asIntervals, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Runs after every LBS field above has been set, so it operates on the complete
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
