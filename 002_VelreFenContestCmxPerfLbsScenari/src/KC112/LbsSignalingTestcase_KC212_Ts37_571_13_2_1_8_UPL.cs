/*
 * Defines a location-test case for an EN-DC setup with one LTE cell and one FR2 NR cell. The
 * constructor publishes metadata. ConfigureTestplanEditor limits which bands, bandwidths and enum
 * values a test plan may vary. InitializeSettings builds the default settings in order: cells,
 * network, one sub-test, LBS options, two GNSS satellite scenarios with the second one active,
 * timing and QoS parameters, and pass/fail limits. Both scenarios must be inserted before
 * ActiveScenario is set and read back, because the start time is taken from the active scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest;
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
    ///     A-GPS & A-GAL Sensitivity Coarse time assistance EN-DC Fr2 UPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_8_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Fills Metadata once. The version comes from GitVersionInformation.SemVer parsed with
        /// SemVersionStyles.Strict, so a version string that is not strict semver throws here.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_8_UPL()
        {
            // One Guid feeds both TestcaseId and the ReleaseDefinition.IsInRelease lookup, so the
            // identity and the visibility check stay tied to the same value.
            var id = new Guid("1CE84F6C-3F0F-466B-8D13-3CC017B70560");
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.1-8_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true // LTE is licensed by default, no NR specific setting here
            };
        }

        /// <summary>
        /// Assigned in the constructor; the setter lets other code replace the metadata object
        /// afterwards.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected up front, with a message naming both the parameter
            // and this method.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Sets up a two-cell scenario as EN-DC. The calls below address the LTE cell as index
            // 0 and the NR cell as index 1.
            var endcConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            endcConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only bands in the FR2 set. The explicit NrBand.None test keeps None out of the
            // choices even if that set contains it.
            endcConfigurator.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported do both cells also allow every bandwidth and
            // low/mid/high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endcConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                endcConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Testcase settings: only (Nn, Ln, Ll, Lh) for the environmental conditions
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
                                                             x == EnvironmentalCondition.Ll ||
                                                             x == EnvironmentalCondition.Ln ||
                                                             x == EnvironmentalCondition.Lh).Rnd.All();

            // Testcase settings: only (AssistedGps, AutonomousGnss) for the positioning methods
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedGps ||
                                                                       x == GnssPositioningMethod.AutonomousGnss).Rnd.All();

            // Testcase settings: only (C-Plane, U-Plane) for the signaling transport methods
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppRrc ||
                                                                       x == SignalingProtocolType.LppUserPlane)
                        .Rnd.Filter(x => x == SignalingProtocolType.LppRrc ||
                                         x == SignalingProtocolType.LppUserPlane);
        }

        /// <summary>
        /// Builds the default settings object. The later steps read values set in earlier ones, so
        /// the order matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias, so every assignment below goes to the same Settings object.
            var settings = Settings;

            // LTE first, NR second. Both cells use physical cell id 0, SISO in both directions, no
            // noise and -85 dBm downlink.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings {PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower =  -85d.dBm()},
                new NrCellSettings {PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm()}
            };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with a single 60-second time step. Cast<TimeStepCellSettings> throws
            // InvalidCastException if either cell object is not a TimeStepCellSettings, so
            // CellSettings must be filled first with such types.
            settings.SubTests = new SubTestContainer[]
            {
                new() {
                    TimeSteps = new TimeStepSettings[] {
                        new() {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is a starting value only; it is replaced further down by
            // scenario 0's default position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(latitude: 0.0, longitude: 0.0, altitude: new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.LppUserPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Later edits go to the object returned by CreateWriteableCopy, not to the predefined
            // EutraPerformanceTestScenario1ForSubclause7Subtest8.
            IGnssTestScenario ts = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy() as IGnssTestScenario;
            SatelliteCollection sc = ts.SatellitesCollection;

            // Every satellite is switched off first, so only the six listed below end up
            // simulated.
            sc.DeactivateAllSatellites();

            // GPS 20 runs at -141; GPS 28 and 32 and Galileo 5, 11 and 18 run at -146. Each id
            // gets its power first and is then flagged IsSimulated.
            SpaceVehicleId gpssv20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            sc.SetSatellitePower(gpssv20, new PowerLog(-141d));
            sc[gpssv20].IsSimulated = true;
            SpaceVehicleId gpssv28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            sc.SetSatellitePower(gpssv28, new PowerLog(-146d));
            sc[gpssv28].IsSimulated = true;
            SpaceVehicleId gpssv32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            sc.SetSatellitePower(gpssv32, new PowerLog(-146d));
            sc[gpssv32].IsSimulated = true;

            SpaceVehicleId galsv5 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            sc.SetSatellitePower(galsv5, new PowerLog(-146d));
            sc[galsv5].IsSimulated = true;
            SpaceVehicleId galsv11 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            sc.SetSatellitePower(galsv11, new PowerLog(-146d));
            sc[galsv11].IsSimulated = true;
            SpaceVehicleId galsv18 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            sc.SetSatellitePower(galsv18, new PowerLog(-146d));
            sc[galsv18].IsSimulated = true;

            // The first scenario goes in at index 0, which the ReferenceLocation step reads later.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, ts);

            var ts2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy() as IGnssTestScenario;
            var sc2 = ts2.SatellitesCollection;

            // Same pattern for the second scenario: GPS 1 at -141, GPS 8 and 26 at -146, and
            // Galileo 15, 30 and 26 at -146. GPS 26 and Galileo 26 are separate ids because their
            // GnssStandard differs, whatever the variable names suggest.
            sc2.DeactivateAllSatellites();

            var gpssv1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sc2.SetSatellitePower(gpssv1, new PowerLog(-141d));
            sc2[gpssv1].IsSimulated = true;
            var gpssv8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            sc2.SetSatellitePower(gpssv8, new PowerLog(-146d));
            sc2[gpssv8].IsSimulated = true;
            var gpssv26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            sc2.SetSatellitePower(gpssv26, new PowerLog(-146d));
            sc2[gpssv26].IsSimulated = true;

            var gpssv15 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            sc2.SetSatellitePower(gpssv15, new PowerLog(-146d));
            sc2[gpssv15].IsSimulated = true;
            var gpssv30 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            sc2.SetSatellitePower(gpssv30, new PowerLog(-146d));
            sc2[gpssv30].IsSimulated = true;
            var gpssv26gal = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            sc2.SetSatellitePower(gpssv26gal, new PowerLog(-146d));
            sc2[gpssv26gal].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, ts2);

            // Selects index 1, the second scenario. This must run after both insertions;
            // GetActiveScenario then returns that scenario for the start time.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeGpsTestCase = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGpsTestCase.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 435600 s gives
            // 435600 % 86400 = 3600 s, which is 01:00:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGpsTestCase.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Reads the position of the scenario at index 0, not the active one, and overwrites
            // the zero location set above.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Coarse time assistance with a 1800 ms maximum offset and a 120 s jump. The LPP QoS
            // asks for horizontal accuracy 19 and a 20 s response time. ETC is reset after every
            // test, reporting is single-shot, and sigma evaluation is off.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEveryTest;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test positions stay between 0 and 500 m altitude and at most 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc513;

            //LBS limits for PASS/FAIL evaluation
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3d),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new(XSigma.Sigma1, distanceInMeters: 50, probabilityInPercent: 67), new(XSigma.Sigma1, distanceInMeters: 100, probabilityInPercent: 95) },
                NumberOfIterations = 0
            };
            // Runs last, so it receives LbsSettings with every field above already assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
