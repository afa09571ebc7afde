/*
 * Builds one positioning test case on a single NR FR1 cell. The constructor fills Metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, GNSS positioning methods
 * and signaling protocols the test plan editor offers. InitializeSettings then fills the cell,
 * network, subtest and LBS settings, including two GNSS scenarios in which chosen GPS and Galileo
 * satellites carry a delayed multipath copy. Settings.CellSettings must be assigned before
 * Settings.SubTests, because the time step copies that array, and
 * LbsContainerGnssSupport.InitializeDefaultContianer is called only after every LbsSettings value
 * is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case class; the base LbsGnssSignalingTestcaseBase calls the overridden Metadata,
    /// ConfigureTestplanEditor and InitializeSettings members.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_8_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_8_B_UPL()
        {
            // One Guid serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease, so
            // changing it changes both the identity and the visibility of the test case.
            Guid testCaseGuid = new Guid("BCF572ED-C54D-4B64-B84D-B90C7B66F712");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a bad build version stops construction here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-8_B_UPL",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Multi-Path SA FR1 Uplane",
                TestcaseId = testCaseGuid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Auto-property with a setter; the constructor assigns it, so it is not null once the
        /// object exists.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard so a null configurator fails with a named argument instead of a
            // NullReferenceException on the first setup call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }
            // The cell scenario comes from SetupCellScenario(1), and the NR cell at index 0 on it
            // is configured below.
            ICellScenarioConfigurator cellScenario = configurator.SetupCellScenario(1);

            // Keeps only bands that are in NrBandExtensions.EnumValuesFr1 and are not NrBand.None,
            // so NrBand.None is dropped even if the FR1 list holds it.
            cellScenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                 .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The RnD defaults are applied only when RnDProductsInfoProvider reports RnD
            // availability; without it the cell keeps only the band filter above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {// Initialize RnD Default, must run all three tests to Follow PRD Change 108903
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Offers exactly four environmental conditions, Nn, Ll, Ln and Lh, and Rnd.All selects
            // all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn
            || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)).Rnd.All();

            // Two positioning methods remain, PAos and GaOs, both selected by Rnd.All.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.PAos
                || x == GnssPositioningMethod.GaOs).Rnd.All();

            // The Rnd part repeats the same LppRrc or LppNr predicate through Filter instead of
            // calling All as the two loops above do.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppRrc
                || x == SignalingProtocolType.LppNr).Rnd.Filter(x => x == SignalingProtocolType.LppRrc || x == SignalingProtocolType.LppNr);
        }

        protected override void InitializeSettings()
        {
            // A single NR cell: physical cell id 0, SISO in both directions, noise off, downlink
            // at -85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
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

            // Network deployment Option2 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false, };

            // One subtest with one time step and a 60 second timeout.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast runs during ToArray and throws InvalidCastException if an
                            // element of CellSettings cannot be cast to TimeStepCellSettings, so
                            // cells added above must support that cast.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // This reference location of 0, 0, 0 is overwritten further down by the default
            // reference position of the scenario at index 0.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // The first scenario is taken through CreateWriteableCopy, edited below and inserted
            // at index 0.
            var performanceScenarioGps = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesGps = performanceScenarioGps.SatellitesCollection;
            // All satellites are switched off first, so only the six named here are simulated: GPS
            // 20, 28 and 32 at -128.5 and Galileo 5, 11 and 18 at -127.0.
            satellitesGps.DeactivateAllSatellites();
            SpaceVehicleId GPS_SV20_L1CA = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesGps.SetSatellitePower(GPS_SV20_L1CA, new PowerLog(-128.5));
            satellitesGps[GPS_SV20_L1CA].IsSimulated = true;
            SpaceVehicleId GPS_SV28_L1CA = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesGps.SetSatellitePower(GPS_SV28_L1CA, new PowerLog(-128.5));
            satellitesGps[GPS_SV28_L1CA].IsSimulated = true;
            // Multipath on GPS 28 and 32 sits at -134.7, which is 6.2 dB below the -128.5 direct
            // power, with a 0.5 time shift and -0.1 Hz Doppler shift.
            satellitesGps[GPS_SV28_L1CA].MultipathEnabled = true;
            satellitesGps[GPS_SV28_L1CA].MultipathPower = new PowerLog(-134.7);
            satellitesGps[GPS_SV28_L1CA].MultipathTimeShift = 0.5d;
            satellitesGps[GPS_SV28_L1CA].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GPS_SV32_L1CA = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesGps.SetSatellitePower(GPS_SV32_L1CA, new PowerLog(-128.5));
            satellitesGps[GPS_SV32_L1CA].IsSimulated = true;
            satellitesGps[GPS_SV32_L1CA].MultipathEnabled = true;
            satellitesGps[GPS_SV32_L1CA].MultipathPower = new PowerLog(-134.7);
            satellitesGps[GPS_SV32_L1CA].MultipathTimeShift = 0.5d;
            satellitesGps[GPS_SV32_L1CA].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GAL_SV5_E1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesGps.SetSatellitePower(GAL_SV5_E1, new PowerLog(-127.0));
            satellitesGps[GAL_SV5_E1].IsSimulated = true;
            SpaceVehicleId GAL_SV11_E1 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satellitesGps.SetSatellitePower(GAL_SV11_E1, new PowerLog(-127.0));
            satellitesGps[GAL_SV11_E1].IsSimulated = true;
            // Galileo multipath at -131.7 lies 4.7 dB below the -127.0 direct power; the time and
            // Doppler shifts match the GPS ones.
            satellitesGps[GAL_SV11_E1].MultipathEnabled = true;
            satellitesGps[GAL_SV11_E1].MultipathPower = new PowerLog(-131.7);
            satellitesGps[GAL_SV11_E1].MultipathTimeShift = 0.5d;
            satellitesGps[GAL_SV11_E1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GAL_SV18_E1 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesGps.SetSatellitePower(GAL_SV18_E1, new PowerLog(-127.0));
            satellitesGps[GAL_SV18_E1].IsSimulated = true;
            satellitesGps[GAL_SV18_E1].MultipathEnabled = true;
            satellitesGps[GAL_SV18_E1].MultipathPower = new PowerLog(-131.7);
            satellitesGps[GAL_SV18_E1].MultipathTimeShift = 0.5d;
            satellitesGps[GAL_SV18_E1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, performanceScenarioGps);

            // The second scenario follows the same pattern with GPS 1, 8 and 26 and Galileo 15, 26
            // and 30; multipath is on GPS 8 and 26 and Galileo 26 and 30.
            var performanceScenarioGalileo = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesGalileo = performanceScenarioGalileo.SatellitesCollection;
            satellitesGalileo.DeactivateAllSatellites();
            SpaceVehicleId GPS_SV1_L1CA = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesGalileo.SetSatellitePower(GPS_SV1_L1CA, new PowerLog(-128.5));
            satellitesGalileo[GPS_SV1_L1CA].IsSimulated = true;
            SpaceVehicleId GPS_SV8_L1CA = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesGalileo.SetSatellitePower(GPS_SV8_L1CA, new PowerLog(-128.5));
            satellitesGalileo[GPS_SV8_L1CA].IsSimulated = true;
            satellitesGalileo[GPS_SV8_L1CA].MultipathEnabled = true;
            satellitesGalileo[GPS_SV8_L1CA].MultipathPower = new PowerLog(-134.7);
            satellitesGalileo[GPS_SV8_L1CA].MultipathTimeShift = 0.5d;
            satellitesGalileo[GPS_SV8_L1CA].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GPS_SV26_L1CA = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesGalileo.SetSatellitePower(GPS_SV26_L1CA, new PowerLog(-128.5));
            satellitesGalileo[GPS_SV26_L1CA].IsSimulated = true;
            satellitesGalileo[GPS_SV26_L1CA].MultipathEnabled = true;
            satellitesGalileo[GPS_SV26_L1CA].MultipathPower = new PowerLog(-134.7);
            satellitesGalileo[GPS_SV26_L1CA].MultipathTimeShift = 0.5d;
            satellitesGalileo[GPS_SV26_L1CA].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GAL_SV15_E1 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satellitesGalileo.SetSatellitePower(GAL_SV15_E1, new PowerLog(-127.0));
            satellitesGalileo[GAL_SV15_E1].IsSimulated = true;
            SpaceVehicleId GAL_SV26_E1 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesGalileo.SetSatellitePower(GAL_SV26_E1, new PowerLog(-127.0));
            satellitesGalileo[GAL_SV26_E1].IsSimulated = true;
            satellitesGalileo[GAL_SV26_E1].MultipathEnabled = true;
            satellitesGalileo[GAL_SV26_E1].MultipathPower = new PowerLog(-131.7);
            satellitesGalileo[GAL_SV26_E1].MultipathTimeShift = 0.5d;
            satellitesGalileo[GAL_SV26_E1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId GAL_SV30_E1 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesGalileo.SetSatellitePower(GAL_SV30_E1, new PowerLog(-127.0));
            satellitesGalileo[GAL_SV30_E1].IsSimulated = true;
            satellitesGalileo[GAL_SV30_E1].MultipathEnabled = true;
            satellitesGalileo[GAL_SV30_E1].MultipathPower = new PowerLog(-131.7);
            satellitesGalileo[GAL_SV30_E1].MultipathTimeShift = 0.5d;
            satellitesGalileo[GAL_SV30_E1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, performanceScenarioGalileo);
            // Index 1 makes the second scenario the active one, the one GetActiveScenario returns
            // just below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Predefined;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // The modulo by 86400 seconds per day turns the time of week into a time of day; for
            // example 200000 s becomes 200000 - 2·86400 = 27200 s, that is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;

            // The reference location comes from the scenario at index 0, not from the active
            // scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utc;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceIfMultipleFixes;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is bounded from 0 m to 500 m, and the random location may lie up to 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TeseCase2_5_11_B_0;
            // Limits keep their property name LbsbsLimitsSettings as it stands; the 20.3 s
            // response time limit is 0.3 s above the 20 s LPP QoS response time set above, and the
            // horizontal accuracy limit is 101.3 m.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                    new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.One, 50.0, 67.0),
                        new SigmaXitem(XSigma.One, 100.0, 95.0),
                    },
                NumberOfIterations = 0,
            };

            // Called last and given the whole LbsSettings container, so it sees every value set
            // above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
