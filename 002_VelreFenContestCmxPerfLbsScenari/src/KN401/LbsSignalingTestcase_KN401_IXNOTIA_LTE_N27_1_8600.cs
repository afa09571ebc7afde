/*
 * Defines one location-service signaling test case that pairs an LTE cell on band 66 with an NR
 * cell on band n5 and runs a GNSS coarse-time sensitivity measurement over control-plane
 * signaling. The constructor fills the test metadata. ConfigureTestplanEditor narrows the
 * test-plan choices to those bands, one environmental condition, standalone GNSS and control-plane
 * signaling. InitializeSettings builds the runtime Settings: cells, network layout, one sub-test,
 * two GPS satellite scenarios, measurement values and pass limits. That method reads back values
 * it assigned earlier, so its order of assignments matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// Sealed leaf of the GNSS signaling base class; it only supplies metadata, editor restrictions
    /// and settings values, and the base class drives the run.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8600 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8600()
        {
            // The same identifier is used both as the test case id and as the key for the
            // release-visibility check below, so changing it changes both.
            var guid = new Guid("2AF082C4-2F52-4B72-B142-1791C61BC06F");

            Metadata = new TestMetadata
            {
                TestcaseNumber = @"LTE-N27-1-8600",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = @"37.571-1-Sec 7 Coarse Time Sensitivity - LTE Band 66 Control Plane & 5G Band n5",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(05)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Overridden auto-property; the constructor is the only code here that assigns it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with a named argument instead of a null dereference on the first fluent
            // call below.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $@"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Two cells in a dual-connectivity layout; index 0 is set up as LTE and index 1 as NR,
            // the same order as the cell array built in InitializeSettings.
            var perCell = configurator.SetupCellScenario(2)
                                      .SetupEnDc(1, 1);

            // The LTE cell takes its bandwidths from a per-band provider, and the band list is
            // narrowed to FDD band 66 only.
            perCell.SetupLteCell(0)
                   .SetBandwidthPerBand(new Common.Config.LteBandwidthPerCellProvider())
                   .FilterBands(x => x == LteBand.Fdd66);

            // The NR cell is pinned to 5 MHz, both as its bandwidth and as its preferred or
            // maximum bandwidth, and limited to band n5.
            perCell.SetupNrCell(1)
                   .SetBandwidth(NrChannelBandwidth.MHz5)
                   .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                   .FilterBands(x => x == NrBand.N5);

            // Only when the availability check is true, the Rnd branch is widened to all
            // bandwidths and low, mid and high channels. The same band filters are applied again,
            // so that branch still cannot leave bands 66 and n5.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                perCell
                    .SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd66);
                perCell
                    .SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);
            }

            // Nominal condition
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();

            // #1: Standalone GPS
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Standalone).Rnd.All();
            // #1: Control Plane
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => SignalingProtocolType.ControlPlane == x).Rnd
                        .Filter(x => x == SignalingProtocolType.ControlPlane); // only make sure that rnd only works for cp
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            //see in document 37.571-1-Sec 7 Coarse Time Sensitivity - LTE Band 66 Control Plane & 5G Band n5
            const uint gnbup = 0;
            // Both physical cell ids are 0, so the LTE and NR cells are given the same id.
            const uint gnbdn = 0;

            // Array order must match the editor setup: element 0 is LTE and element 1 is NR.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = gnbup,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = gnbdn,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Option 3 deployment matches the dual-connectivity setup chosen in the editor, with
            // EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Test cases list with GnssTestScenarios
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single time step with a 60 second timeout. The Cast requires every cell
                    // settings object to also be a TimeStepCellSettings, otherwise ToArray throws
                    // InvalidCastException. It also depends on CellSettings being assigned before
                    // this line.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // LBS Settings
            Settings.LbsSettings = new LbsSettingsContainer
            {
                // Will be overwritten by the test step LbsConfigurationForTestScenarioStep
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Create EutraPerformanceTestScenario1ForSubclause7Subtest1
            var gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            //deactivate all satellites
            var gnssTS1Sats = gnssTestScenario1.SatellitesCollection;
            // All satellites are switched off first, so only the eight listed below stay simulated
            // in this scenario.
            gnssTS1Sats.DeactivateAllSatellites();

            // GPS Satellites
            // GPS SV 1 - 60 min pass
            var gpsSv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each satellite gets its power before being marked simulated. SV 1 is set to -141, 5
            // higher than the -146 used for the other seven.
            gnssTS1Sats.SetSatellitePower(gpsSv1, -141);
            gnssTS1Sats[gpsSv1].IsSimulated = true;

            // GPS SV 4 - 18 min pass
            var gpsSv4 = new SpaceVehicleId(GnssStandard.Gps, 4);
            gnssTS1Sats.SetSatellitePower(gpsSv4, -146);
            gnssTS1Sats[gpsSv4].IsSimulated = true;

            // GPS SV 11 - 9 min pass
            var gpsSv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            gnssTS1Sats.SetSatellitePower(gpsSv11, -146);
            gnssTS1Sats[gpsSv11].IsSimulated = true;

            // GPS SV 17 - 17 min pass
            var gpsSv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            gnssTS1Sats.SetSatellitePower(gpsSv17, -146);
            gnssTS1Sats[gpsSv17].IsSimulated = true;

            // GPS SV 19 - 29 min pass
            var gpsSv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            gnssTS1Sats.SetSatellitePower(gpsSv19, -146);
            gnssTS1Sats[gpsSv19].IsSimulated = true;

            // GPS SV 20 - 30 min pass
            var gpsSv20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            gnssTS1Sats.SetSatellitePower(gpsSv20, -146);
            gnssTS1Sats[gpsSv20].IsSimulated = true;

            // GPS SV 23 - 35 min pass
            var gpsSv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            gnssTS1Sats.SetSatellitePower(gpsSv23, -146);
            gnssTS1Sats[gpsSv23].IsSimulated = true;

            // GPS SV 28 - 14 min pass
            var gpsSv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssTS1Sats.SetSatellitePower(gpsSv28, -146);
            gnssTS1Sats[gpsSv28].IsSimulated = true;

            // Stored at index 0, the index later read for the reference location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario1);

            // Create EutraPerformanceTestScenario2ForSubclause7Subtest1
            var gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            var gnssTS2Sats = gnssTestScenario2.SatellitesCollection;
            // The second scenario is cleared the same way, leaving only its eight listed
            // satellites simulated.
            gnssTS2Sats.DeactivateAllSatellites();

            // GPS Satellites
            // GPS SV 1 - 60 min pass
            var gpsSv1TS2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // SV 1 again gets -141 and the other seven get -146, the same power split as the first
            // scenario.
            gnssTS2Sats.SetSatellitePower(gpsSv1TS2, -141);
            gnssTS2Sats[gpsSv1TS2].IsSimulated = true;

            // GPS SV 7 - 30 min pass
            var gpsSv7TS2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            gnssTS2Sats.SetSatellitePower(gpsSv7TS2, -146);
            gnssTS2Sats[gpsSv7TS2].IsSimulated = true;

            // GPS SV 8 - 30 min pass
            var gpsSv8TS2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            gnssTS2Sats.SetSatellitePower(gpsSv8TS2, -146);
            gnssTS2Sats[gpsSv8TS2].IsSimulated = true;

            // GPS SV 15 - 11 min pass
            var gpsSv15TS2 = new SpaceVehicleId(GnssStandard.Gps, 15);
            gnssTS2Sats.SetSatellitePower(gpsSv15TS2, -146);
            gnssTS2Sats[gpsSv15TS2].IsSimulated = true;

            // GPS SV 17 - 4 min pass
            var gpsSv17TS2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            gnssTS2Sats.SetSatellitePower(gpsSv17TS2, -146);
            gnssTS2Sats[gpsSv17TS2].IsSimulated = true;

            // GPS SV 26 - 7 min pass
            var gpsSv26TS2 = new SpaceVehicleId(GnssStandard.Gps, 26);
            gnssTS2Sats.SetSatellitePower(gpsSv26TS2, -146);
            gnssTS2Sats[gpsSv26TS2].IsSimulated = true;

            // GPS SV 27 - 18 min pass
            var gpsSv27TS2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            gnssTS2Sats.SetSatellitePower(gpsSv27TS2, -146);
            gnssTS2Sats[gpsSv27TS2].IsSimulated = true;

            // GPS SV 28 - 28 min pass
            var gpsSv28TS2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssTS2Sats.SetSatellitePower(gpsSv28TS2, -146);
            gnssTS2Sats[gpsSv28TS2].IsSimulated = true;

            // Stored at index 1; ActiveScenario below refers to this scenario by that index.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);

            // GNSS Scenario
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1; //set the last scenario as active to ensure sync function run
            // Read only after ActiveScenario is set, so it returns the second scenario, whose
            // start time feeds the measurement settings.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity;

            // LBS Measurement Settings
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within the day. For example, 100000 % 86400 =
            // 13600 seconds, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            //defined in IXNOTIA_10776.pdf in Section 6.6.2
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Replaces the zero placeholder set in the container above. It takes the default
            // position of scenario 0, while the start time comes from the active scenario 1.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance, with the 1800 ms maximum offset and 120 s jump set above.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyFirstMeasurementHasRedundant;
            // Single-shot reporting without sigma evaluation, so each measurement is a single
            // report and the sigma path is not selected.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Sets the allowed altitude band (0 to 500 m) and the maximum distance (3000 m) of a
            // random location from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CoarseTimeSensitivity;

            // The response-time limit of 20.3 s sits 0.3 s above the 20 s requested in the QoS
            // element. The horizontal accuracy limit is 101.3 m, and no residual checks are set.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LBS setting in this method has been assigned, so it
            // receives the fully filled container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
