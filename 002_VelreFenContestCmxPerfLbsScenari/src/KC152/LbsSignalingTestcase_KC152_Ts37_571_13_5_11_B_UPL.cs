/*
 * Defines a single test case that runs an A-GNSS multipath positioning test over one NR FR1 cell,
 * with positioning messages carried on the user plane. The constructor sets fixed metadata.
 * ConfigureTestplanEditor limits what the plan editor offers: bands, environmental conditions,
 * positioning methods and signaling protocols. InitializeSettings fills the inherited Settings
 * object with one cell and one sub-test holding a single time step. It also adds two GNSS
 * satellite scenarios, makes the second one active, and sets the measurement settings and pass
 * limits. A default-container helper then runs on the result.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Linq;

    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;

    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    using Semver;

    /// <summary>
    /// The test case for NRT A-GNSS & NRT A-GLO & NRT A-BDS / Signaling protocol / NR Uplane. ~13.5-11/B3 - A-GPS & A-GLO & A-BDS Multi-Path SA FR1 Uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_11_B_UPL
        : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the LbsSignalingTestcase_KC152_Ts37_571_13_5_11_B_UPL class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_11_B_UPL()
        {
            // The same Guid serves as the TestcaseId and as the key for the release-visibility
            // lookup, so changing it changes both.
            var testcaseId = new Guid("ECFC357C-26A6-42ED-B619-3D6C07C2549D");

            // Metadata is built once here. The version comes from the build's version string,
            // parsed with the strict SemVer style, which rejects strings that are not strict
            // SemVer.
            this.Metadata = new TestMetadata
            {
                // versioned according to 2.9.1 controlling documents
                TestcaseNumber = "13.5-11_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO & A-BDS Multi-Path SA FR1 Uplane",
                TestcaseId = testcaseId,

                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),

                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs before the configurator is touched, so a null argument fails
            // with the method name in the message rather than deeper in the setup calls.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Only one cell is created, so index 0 is the only valid argument to SetupNrCell
            // below.
            var scenario = configurator.SetupCellScenario(numberOfCells: 1);
            // The band list keeps FR1 bands only and drops the NrBand.None entry that
            // EnumValuesFr1 may include.
            scenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // This branch is taken only when R&D availability is reported for this test case. It
            // enables every bandwidth but restricts the channel types to low, mid and high.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // default setting in production mode. Activate only channelTypes Low, Mid, High.
                scenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are offered: Nn, Ll, Ln and Lh. Rnd.All enables all
            // four.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd.All(); // 13.5-11 B.4.4.1 Test conditions

            // Both MS-based and MS-assisted positioning are offered and enabled.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted).Rnd.All();

            // Both the LTE and NR signaling protocols are offered, and the Rnd filter repeats the
            // same two values.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr)
                .Rnd.Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // lbsContainer and this.Settings are the same object, so assignments through either
            // name (as at the end of this method) land in one container.
            var lbsContainer = this.Settings;

            // A single NR cell is configured: physical cell ID 0, SISO in both directions, noise
            // off, downlink at -85 dBm.
            lbsContainer.CellSettings = new ICellSettingsCommon[] //P1
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            lbsContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test with one 60 s time step. Its cells are cast from CellSettings, so
            // CellSettings must be assigned first. Each element must be a TimeStepCellSettings, or
            // Cast throws InvalidCastException when ToArray enumerates it.
            lbsContainer.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // Initialize the GNSS settings.
            lbsContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.DecimalDegrees,
            };

            // Insert first GNSS scenario (IMMEDIATE_MultiSat_GPS_GLO_BEIDOU)
            var gnssScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

            // The scenario is a writeable copy, so the edits below change only this test's copy.
            var satCol = gnssScenario1.SatellitesCollection;
            // Every satellite is switched off first, so exactly the six satellites set below are
            // simulated in this scenario.
            satCol.DeactivateAllSatellites();

            // GPS SV ID: 20, PRN = SVID = 21
            var gpsId20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite gets its power set and is then marked as simulated. A satellite that
            // is given power but not marked simulated stays off after the deactivation above.
            satCol.SetSatellitePower(gpsId20, new PowerLog(-128.5));
            satCol[gpsId20].IsSimulated = true;

            // GPS SV ID: 32 (sat set 31_32), PRN = SVID = 33
            var gpsId32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCol.SetSatellitePower(gpsId32, new PowerLog(-128.5));
            // One satellite per constellation is the line-of-sight one and also gets a multipath
            // echo, delayed by 0.5 and shifted by -0.1 Hz. The echo sits below the direct signal:
            // GPS -128.5 vs -134.7 is 6.2 lower, GLONASS -131.0 vs -143.7 is 12.7 lower, BeiDou
            // -133 vs -137.7 is 4.7 lower.
            satCol[gpsId32].IsSimulated = true; // LOS
            satCol[gpsId32].MultipathEnabled = true;
            satCol[gpsId32].MultipathPower = new PowerLog(-134.7);
            satCol[gpsId32].MultipathTimeShift = 0.5;
            satCol[gpsId32].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS SV ID: 5
            var gloId5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCol.SetSatellitePower(gloId5, new PowerLog(-131.0));
            satCol[gloId5].IsSimulated = true;

            // GLONASS SV ID: 20
            var gloId20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol.SetSatellitePower(gloId20, new PowerLog(-131.0));
            satCol[gloId20].IsSimulated = true; // LOS
            satCol[gloId20].MultipathEnabled = true;
            satCol[gloId20].MultipathPower = new PowerLog(-143.7);
            satCol[gloId20].MultipathTimeShift = 0.5;
            satCol[gloId20].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // BeiDuo SV ID: 1
            var beiId1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCol.SetSatellitePower(beiId1, new PowerLog(-128));
            satCol[beiId1].IsSimulated = true;

            // BeiDuo SV ID: 7
            var beiId7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCol.SetSatellitePower(beiId7, new PowerLog(-133));
            satCol[beiId7].IsSimulated = true; // LOS
            satCol[beiId7].MultipathEnabled = true;
            satCol[beiId7].MultipathPower = new PowerLog(-137.7);
            satCol[beiId7].MultipathTimeShift = 0.5;
            satCol[beiId7].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first scenario goes in at index 0, which is later read for the reference
            // location.
            lbsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

            // Insert second GNSS scenario (IMMEDIATE_MultiSat_GPS_GLO_BEIDOU_Extention1)
            var gnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            // The second scenario follows the same pattern with different satellite IDs but the
            // same powers, echo levels, delay and Doppler values as the first.
            var satCol2 = gnssScenario2.SatellitesCollection;
            satCol2.DeactivateAllSatellites();
            
            // GPS SV ID: 1 (sat set 01_08), PRN = SVID = 02
            var gpsId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol2.SetSatellitePower(gpsId1, new PowerLog(-128.5));
            satCol2[gpsId1].IsSimulated = true;

            // GPS SV ID: 8 (sat set 01_08), PRN = SVID = 09
            var gpsId8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCol2.SetSatellitePower(gpsId8, new PowerLog(-128.5));
            satCol2[gpsId8].IsSimulated = true; // LOS
            satCol2[gpsId8].MultipathEnabled = true;
            satCol2[gpsId8].MultipathPower = new PowerLog(-134.7);
            satCol2[gpsId8].MultipathTimeShift = 0.5;
            satCol2[gpsId8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS SV ID: 10 (sat set 09_10), GlO SVID = PRN = 10
            var gloId10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol2.SetSatellitePower(gloId10, new PowerLog(-131.0));
            satCol2[gloId10].IsSimulated = true;

            // GLONASS SV ID: 20 (sat set 19_20), GlO SVID= PRN = 20
            var gloId20_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol2.SetSatellitePower(gloId20_2, new PowerLog(-131.0));
            satCol2[gloId20_2].IsSimulated = true; // LOS
            satCol2[gloId20_2].MultipathEnabled = true;
            satCol2[gloId20_2].MultipathPower = new PowerLog(-143.7);
            satCol2[gloId20_2].MultipathTimeShift = 0.5;
            satCol2[gloId20_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // BeiDuo SV ID: 25 (sat set 25_27)
            var beiId25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCol2.SetSatellitePower(beiId25, new PowerLog(-133));
            satCol2[beiId25].IsSimulated = true;

            // BeiDuo SV ID: 27 (sat set 25_27)
            var beiId27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCol2.SetSatellitePower(beiId27, new PowerLog(-133));
            satCol2[beiId27].IsSimulated = true; // LOS
            satCol2[beiId27].MultipathEnabled = true;
            satCol2[beiId27].MultipathPower = new PowerLog(-137.7);
            satCol2[beiId27].MultipathTimeShift = 0.5;
            satCol2[beiId27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Inserted at index 1, the index made active just below.
            lbsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // set all active values for scenario (after inserting scenarios)
            lbsContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario must be set before this call, and both inserts must already be done.
            // The start time and time of day below are taken from the scenario returned here.
            var activeScenario = lbsContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Assistance;

            // Measurement settings
            lbsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day (86400 s). For example, a time of
            // week of 200000 s gives 200000 - 2·86400 = 27200 s, which is 07:33:20.
            lbsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            lbsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // This overwrites the zero reference location set in the LbsSettingsContainer
            // initializer. It is taken from scenario 0, not from the active scenario 1.
            lbsContainer.LbsSettings.ReferenceLocation = lbsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // A maximum time-of-day offset of 1.8 s and a time jump of 120 s are set here.
            lbsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for a 20 s response time, while the response-time limit
            // below is 20.3 s, a 0.3 s margin.
            lbsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTimeTow;
            lbsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Never;
            lbsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, although sigma limits are still filled in
            // below.
            lbsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The test position may lie 0 to 500 m above sea level and up to 3000 m from the
            // reference position.
            lbsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = Length.FromMeters(0);
            lbsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = Length.FromMeters(500);
            lbsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = Length.FromMeters(3000);

            // initialize all others
            lbsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.IMM_MultiSat_GPS_GLO_BeiDou_EXT1;

            // Pass limits: a response time of at most 20.3 s and a horizontal accuracy of 101.3 m.
            // Residual checks are left open, with no minimum count and no upper or lower bound.
            // The two sigma entries pair 50.0 with 67.0 and 100.0 with 95.0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.x1, 50.0, 67.0),
                    new SigmaXitem(XSigma.x1, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // This call runs last, after every LBS field above has been assigned, and receives the
            // same LbsSettings object.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
