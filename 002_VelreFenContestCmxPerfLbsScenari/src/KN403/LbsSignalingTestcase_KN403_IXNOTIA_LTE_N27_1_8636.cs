/*
 * Defines one emergency-call positioning test case with an NR cell and an LTE cell. The
 * constructor fixes the metadata. ConfigureTestplanEditor narrows the editor's choices to one NR
 * band, one LTE band and a few enum loops. InitializeSettings fills the shared Settings object:
 * two cells, option 2 networking with EPS fallback, one sub-test, and LBS settings holding two
 * GNSS scenarios with eight GPS satellites each, plus measurement parameters and pass limits.
 * Scenarios must be inserted before the active one is chosen and read, and the default container
 * initialization runs last.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;
using Lbsc = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403
{
    /// <summary>
    /// LTE TC: LTE-N27-1-8636
    /// 3GPP Mapping: Sub-clause 5.1.2.3.3
    /// </summary>
    public sealed class LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8636 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only fills Metadata; cell, network and LBS values are built later by InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8636()
        {
             // The same id feeds both TestcaseId and the release check below, so visibility is
             // decided by this test case's own id.
             var guid = new Guid("C6518F57-E68E-4A45-AA8A-BD9D226F6E14");

            // The runtime is a fixed 40 and 5 minute pair; as the inline note says, repeated
            // iterations can run longer.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8636",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call, Device attached to 5G SA Option 2 network and follows EPS fallback proceedure from N66 to B5",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN403,
                SpecificationData = Lbsc.Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),   //MinimumTest - Actual runtime might be longer for multiple iterations
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early on null, before any cell or loop setup is applied to the configurator.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Two cell slots, index 0 and 1, matching the two-element CellSettings array in
            // InitializeSettings where index 0 is NR and index 1 is LTE.
            var cellSetup = configurator.SetupCellScenario(2);

            // The NR cell offers only 10 MHz, which is also the preferred width, and only band
            // N66; any other band is filtered out.
            cellSetup.SetupNrCell(0)
                .SetBandwidth(new[]
                {
                    NrChannelBandwidth.MHz10,
                })
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N66);

            // The LTE cell takes its bandwidths from the per-band provider and keeps only FDD band
            // 5.
            cellSetup.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd5);

            // Setup RnD
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase() == true)
            {
                // In R&D mode every bandwidth and low, mid and high channels are opened, but the
                // bands stay N66 and band 5. Any result other than true skips this block.
                cellSetup.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N66);

                cellSetup.SetupLteCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd5);
            }

            // Only the Nn condition remains, and the R&D view enables all values that pass this
            // filter.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Two methods pass, assisted and standalone, so the editor can loop the test over
            // both.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.Standalone )
                .Rnd.All();

            // The protocol is limited to control plane in both the normal and the R&D view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.ControlPlane)
                .Rnd
                .Filter(x => x == SignalingProtocolType.ControlPlane);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // A local alias; every assignment below changes the same Settings object.
            var testcase = Settings;

            // Setup Cell-Scenario
            testcase.CellSettings = new ICellSettingsCommon[2]
            {
                new NrCellSettings()
                {
                    // Array order matters: NR first and LTE second, matching the cell indices used
                    // in ConfigureTestplanEditor. Both cells use SISO, no noise and -85 dBm
                    // downlink.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    // Power
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option 2 deployment is combined with EPS fallback, so the NR cell is paired with the
            // LTE fallback cell.
            testcase.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true,
            };

            // A single sub-test with a single time step.
            testcase.SubTests = new SubTestContainer[]
            {
                // T01
                new SubTestContainer
                {
                    // The step times out after 60 seconds.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Reuses the cell objects as time-step cells; LINQ Cast throws
                            // InvalidCastException if any element is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = testcase.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The all-zero reference location is only an initial value; it is replaced later from
            // the first GNSS scenario.
            testcase.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0d),
                    new DoubleContest(0d),
                    new Length(0d)),
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                SignalingTransport = SignalingTransportMethod.ControlPlane,
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                AngleFormat = PositionAngleFormat.Degrees,
            };

            //set  satellite power for PRTCL-11771
            var scenario01 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // All edits below act on the copy returned above.
            var satelliteCollection01 = scenario01.SatellitesCollection;
            // Every satellite is switched off first, so only the eight GPS satellites set below
            // are active in this scenario.
            satelliteCollection01.DeactivateAllSatellites();

            // Each satellite gets the same two steps: -130 power, then marked as simulated.
            var s01Sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection01.SetSatellitePower(s01Sv1, new PowerLog(-130));
            satelliteCollection01[s01Sv1].IsSimulated = true;

            var s01Sv4 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satelliteCollection01.SetSatellitePower(s01Sv4, new PowerLog(-130));
            satelliteCollection01[s01Sv4].IsSimulated = true;

            var s01Sv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satelliteCollection01.SetSatellitePower(s01Sv11, new PowerLog(-130));
            satelliteCollection01[s01Sv11].IsSimulated = true;

            var s01Sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection01.SetSatellitePower(s01Sv17, new PowerLog(-130));
            satelliteCollection01[s01Sv17].IsSimulated = true;

            var s01Sv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satelliteCollection01.SetSatellitePower(s01Sv19, new PowerLog(-130));
            satelliteCollection01[s01Sv19].IsSimulated = true;

            var s01Sv20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection01.SetSatellitePower(s01Sv20, new PowerLog(-130));
            satelliteCollection01[s01Sv20].IsSimulated = true;

            var s01Sv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satelliteCollection01.SetSatellitePower(s01Sv23, new PowerLog(-130));
            satelliteCollection01[s01Sv23].IsSimulated = true;

            var s01Sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection01.SetSatellitePower(s01Sv28, new PowerLog(-130));
            satelliteCollection01[s01Sv28].IsSimulated = true;

            // The first scenario goes in at index 0.
            testcase.LbsSettings.GnssSettings.InsertTestScenario(0, scenario01);

            //set  satellite power for PRTCL-11745
            var scenario02 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // Same pattern as the first scenario, with a different base scenario and a different
            // set of eight GPS satellites.
            var satelliteCollection02 = scenario02.SatellitesCollection;
            // Clears all satellites so only the ones listed next stay active.
            satelliteCollection02.DeactivateAllSatellites();

            var s02Sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection02.SetSatellitePower(s02Sv1, new PowerLog(-130));
            satelliteCollection02[s02Sv1].IsSimulated = true;

            var s02Sv7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satelliteCollection02.SetSatellitePower(s02Sv7, new PowerLog(-130));
            satelliteCollection02[s02Sv7].IsSimulated = true;

            var s02Sv8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection02.SetSatellitePower(s02Sv8, new PowerLog(-130));
            satelliteCollection02[s02Sv8].IsSimulated = true;

            var s02Sv15 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satelliteCollection02.SetSatellitePower(s02Sv15, new PowerLog(-130));
            satelliteCollection02[s02Sv15].IsSimulated = true;

            var s02Sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection02.SetSatellitePower(s02Sv17, new PowerLog(-130));
            satelliteCollection02[s02Sv17].IsSimulated = true;

            var s02Sv26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCollection02.SetSatellitePower(s02Sv26, new PowerLog(-130));
            satelliteCollection02[s02Sv26].IsSimulated = true;

            var s02Sv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satelliteCollection02.SetSatellitePower(s02Sv27, new PowerLog(-130));
            satelliteCollection02[s02Sv27].IsSimulated = true;

            var s02Sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection02.SetSatellitePower(s02Sv28, new PowerLog(-130));
            satelliteCollection02[s02Sv28].IsSimulated = true;

            // The second scenario takes index 1.
            testcase.LbsSettings.GnssSettings.InsertTestScenario(1, scenario02);
            // An emergency call is both enabled and required for this test.
            testcase.Common.UseEmergencyCall = true;
            testcase.Common.IsEmergencyCallMandatory = true;

            // Selects the scenario at index 1, so it must come after both inserts; the active
            // scenario then provides the start time used below.
            testcase.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = testcase.LbsSettings.GnssSettings.GetActiveScenario();
            testcase.LbsSettings.GnssSettings.TestEnable = true;
            // GNSS testing is turned on as an integrity test.
            testcase.LbsSettings.GnssSettings.TestType = GnssTestType.Integrity;

            // The start date comes from the active scenario's nominal start.
            testcase.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // The GPS time of week modulo 86400 seconds gives seconds into the day. For example,
            // 349200 % 86400 = 3600, which is a time of day of 01:00.
            testcase.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            testcase.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Uses the default reference position of the scenario at index 0, not the active one,
            // and replaces the zero location set earlier.
            testcase.LbsSettings.ReferenceLocation = testcase.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day offset is capped at 1.8 s and the time jump is set to 120 s.
            testcase.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testcase.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS sent to the device asks for 10 m accuracy and a 20 s response; the limits
            // below allow 31.3 m and 20.3 s.
            testcase.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            testcase.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            testcase.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AGnss;
            // The ETC reset is sent once after fallback to LTE, and reporting is single shot.
            testcase.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAfterCsfbToLte;
            testcase.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so the sigma limit list below is configured but not used by
            // this setting.
            testcase.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m, and random locations may lie up to 3000 m from the
            // reference position.
            testcase.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            testcase.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            testcase.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            testcase.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc511;

            // Pass limits: a 20.3 s response, 31.3 m horizontal accuracy and no residual bounds,
            // over 100 iterations.
            testcase.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1,50.0,67.0),
                    new SigmaXitem(XSigma.Sigma1,100.0,95.0),
                },
                NumberOfIterations = 100,

            };

            // Runs after every LBS field above is set, so it sees the finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(testcase.LbsSettings);
        }
    }
}
