/*
 * Builds one NR standalone FR1 GNSS positioning test case. The constructor fills the metadata, and
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * signaling protocols the test plan loops over. InitializeSettings fills the inherited Settings
 * object step by step: cell, network, one timed sub-test, LBS transport, two satellite scenarios,
 * measurement parameters and pass limits. Both GNSS scenarios must be inserted before the active
 * one is read, because the measurement start time comes from the active scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.Helper;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	/// <summary>
	/// <br/>Version for CLM: ##CI_BUILD_NUMBER##.
	/// This class will create an instance of testcase "KC152-Ts37-571-13.3-12_B_UPL".
	/// Use this instance to configure testcase- or runner-specific properties, i.e. set adapter setup.
	/// </summary>
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_12_B_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor of the test.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_12_B_UPL()
        {
            // The same Guid serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it changes both.
            var testId = new Guid("DFAB5C32-57BE-4C8F-94D5-E383B7E130B4");
            // The version is parsed with SemVersionStyles.Strict, so a build version string that
            // is not strict semantic versioning throws here, in the constructor.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-12_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Nominal Accuracy SA FR1 Uplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Metadata
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configure the testplan editor and create an optimized testplan.
        /// This method is invoked by the framework.
        /// </summary>
        /// <param name="configurator">Configurator instance.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any cell scenario setup is attempted.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }
            var cellScen = configurator.SetupCellScenario();
            var nrCell = cellScen.SetupNrCell(0);
            // Keeps only bands that are members of NrBandExtensions.EnumValuesFr1 and excludes
            // NrBand.None.
            nrCell.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x.IsNot(NrBand.None));
            // Only when the availability check returns true is NR cell 0 widened on its Rnd branch
            // to every bandwidth and to low, mid and high channels.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScen.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The default loop keeps four conditions: Nn, Ll, Ln and Lh. The Rnd branch takes
            // every EnvironmentalCondition value.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x.Is(EnvironmentalCondition.Nn) || x.Is(EnvironmentalCondition.Ll) || x.Is(EnvironmentalCondition.Ln) || x.Is(EnvironmentalCondition.Lh)).Rnd.All();
            // The default loop keeps AssistedGps and EcidAndAssistedGps, while the Rnd branch
            // takes all positioning methods.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.EcidAndAssistedGps || x == GnssPositioningMethod.AssistedGps).Rnd.All();
            // Unlike the two loops above, the Rnd branch here applies the same two-value filter,
            // so Lpp and LppAcialloFramed are the only protocols on either branch.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppAcialloFramed)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppAcialloFramed);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Cell Settings
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // A single NR cell with ID 0, SISO in both directions, no noise and a downlink
                    // power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Deployment Option2 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };


            // Channel Model Settings
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One sub-test containing a single 60-second time step.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The Cast on the next line requires every CellSettings entry to be a
                            // TimeStepCellSettings; otherwise it throws InvalidCastException.
                            // CellSettings must therefore already be assigned at this point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                },
            };

            // The zero reference location set here is only a placeholder value; it is replaced
            // further down by scenario 0's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lcs,
                AngleFormat = PositionAngleFormat.DegreeCoordinate
            };

            // Scenario 0 starts from a writeable copy of the predefined scenario, with every
            // satellite deactivated. Exactly six satellites are then given power and marked
            // simulated: two each for GPS, Galileo and GLONASS.
            IGnssTestScenario testScenario_SSA_GPS = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satellitesSSA_GPS = testScenario_SSA_GPS.SatellitesCollection;
            satellitesSSA_GPS.DeactivateAllSatellites();

            // GPS vehicles 20 and 32 are both set to -128.5 power.
            SpaceVehicleId satSignalA_GPS = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Power is set through SetSatellitePower before the same vehicle is looked up by index
            // to set IsSimulated.
            satellitesSSA_GPS.SetSatellitePower(satSignalA_GPS, new PowerLog(-128.5));
            // Set simulated satellite
            satellitesSSA_GPS[satSignalA_GPS].IsSimulated = true;

            // Add ssA-GPS signal, space vehicle 2:
            SpaceVehicleId satSignalB_GPS = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesSSA_GPS.SetSatellitePower(satSignalB_GPS, new PowerLog(-128.5));
            satellitesSSA_GPS[satSignalB_GPS].IsSimulated = true;

            // Galileo vehicles 5 and 18 are both set to -127.
            SpaceVehicleId satSignalA_GAL = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesSSA_GPS.SetSatellitePower(satSignalA_GAL, new PowerLog(-127));
            satellitesSSA_GPS[satSignalA_GAL].IsSimulated = true;

            SpaceVehicleId satSignalB_GAL = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesSSA_GPS.SetSatellitePower(satSignalB_GAL, new PowerLog(-127));
            satellitesSSA_GPS[satSignalB_GAL].IsSimulated = true;  

            // GLONASS vehicles 5 and 20 are both set to -131.
            SpaceVehicleId satSignalA_GLO = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellitesSSA_GPS.SetSatellitePower(satSignalA_GLO, new PowerLog(-131));
            satellitesSSA_GPS[satSignalA_GLO].IsSimulated = true;

            SpaceVehicleId satSignalB_GLO = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesSSA_GPS.SetSatellitePower(satSignalB_GLO, new PowerLog(-131));
            satellitesSSA_GPS[satSignalB_GLO].IsSimulated = true;


            // The first satellite set is stored at index 0 of the GNSS settings.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario_SSA_GPS);

            // Scenario 1 follows the same pattern with a different predefined base and different
            // vehicle IDs: GPS 1 and 8, Galileo 26 and 30, GLONASS 10 and 20. The powers per
            // constellation match scenario 0.
            IGnssTestScenario testScenario_SSSA_GPS = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satellitesSSSA_GPS = testScenario_SSSA_GPS.SatellitesCollection;
            satellitesSSSA_GPS.DeactivateAllSatellites();

            SpaceVehicleId _ssSignalA_GPS = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalA_GPS, new PowerLog(-128.5));
            // Set simulated satellite
            satellitesSSSA_GPS[_ssSignalA_GPS].IsSimulated = true;

            // Add ssA-GPS signal, space vehicle 2:
            SpaceVehicleId _ssSignalB_GPS = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalB_GPS, new PowerLog(-128.5));
            satellitesSSSA_GPS[_ssSignalB_GPS].IsSimulated = true;

            SpaceVehicleId _ssSignalA_GAL = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalA_GAL, new PowerLog(-127));
            satellitesSSSA_GPS[_ssSignalA_GAL].IsSimulated = true;

            SpaceVehicleId _ssSignalB_GAL = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalB_GAL, new PowerLog(-127));
            satellitesSSSA_GPS[_ssSignalB_GAL].IsSimulated = true;

            SpaceVehicleId _ssSignalA_GLO = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalA_GLO, new PowerLog(-131));
            satellitesSSSA_GPS[_ssSignalA_GLO].IsSimulated = true;

            SpaceVehicleId _ssSignalB_GLO = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesSSSA_GPS.SetSatellitePower(_ssSignalB_GLO, new PowerLog(-131));
            satellitesSSSA_GPS[_ssSignalB_GLO].IsSimulated = true;

            // The second satellite set is stored at index 1, which the next statement selects as
            // active.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario_SSSA_GPS);

            // With index 1 active, the start date and time of day below come from the second
            // scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Other;

            // Measurement Settings
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo turns GPS time of week into seconds into the current day. For example,
            // 200000 s gives 200000 - 2×86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location comes from scenario 0, not from the active scenario 1, so the
            // two settings draw on different scenarios.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day offset is capped at 1.8 s, and the time jump is set to 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The response time requested in the LPP QoS is 20 s, slightly below the 20.3 s pass
            // limit set further down.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Disabled;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FrequencyThreeHours;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off here, the SigmaLimitsHorizontalAccuracy list in the limits
            // container is still filled in.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Randomized positions are kept between 0 and 500 m altitude and within 3000 m
            // horizontally of the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCaseTwoSatelliteB1;

            // A run passes on a response time within 20.3 s and a horizontal error within 16.3 m.
            // The residual limits are null, and both minimum residual count and iteration count
            // are zero.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma67, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma67, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // this method shall be called at the end of this method
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
