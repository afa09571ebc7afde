/*
 * Defines one positioning test case that runs assisted GPS, Galileo and GLONASS measurements with
 * multipath echoes over a two-cell LTE plus NR dual-connectivity setup. The constructor fills the
 * metadata shown as the test's entry. ConfigureTestplanEditor limits what a test plan may choose:
 * the two cells, their bands, four environmental conditions, two positioning methods and one
 * protocol. InitializeSettings writes all defaults into the inherited Settings object. It builds
 * two satellite scenarios, inserting them at indices 0 and 1, before it selects and reads the
 * active scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes.Enumerations;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Implementation of the LBS signaling test case: KC112_Ts37.571-1;
    /// Subclause 13.5.12 A-GPS & AGAL & AGLO Multi Path EN-DC Fr1 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_12 : LbsGnssSignalingTestcaseBase
    {

        #region Constructors

        /// <summary>
        /// The metadata is built once here, with a 40-minute and a 5-minute runtime figure.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_12()
        {
            // The same Guid serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it affects both.
            var ID = new Guid("E20E2F21-E943-4368-836E-41FDEBE524FC");
            // The Semver library's strict Parse throws on a version string that is not strict
            // semantic-version form.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.5-12",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Multi Path EN-DC Fr1 CPlane",
                TestcaseId = ID,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(ID),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Testcase metadata, the table of contents in the GUI.
        /// </summary>
        /// <value>
        /// The metadata.
        /// </value>
        public override ITestMetadata Metadata { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The cell indices used here must match the order of the CellSettings array in
        /// InitializeSettings: index 0 is LTE and index 1 is NR.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The check fails early, before any of the chained setup calls run.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Setup cell scenario keeps the first two indizes for LTE and NR
            var ENDc = configurator.SetupCellScenario(2)
                                     .SetupEnDc(1, 1);

            // The LTE anchor cell at index 0 takes its selectable bandwidths from an LTE provider.
            ENDc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR1 bands may be chosen for the NR cell. NrBand.None is excluded by its own
            // test, so the placeholder is rejected even if the FR1 list holds it.
            ENDc.SetupNrCell(1)     
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
        
            // This R&D block runs only when the availability query returns true. It adds to the
            // same two cells instead of replacing the setup above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                ENDc.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                ENDc.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four of the environmental conditions are offered, and the Rnd branch then
            // enables all of the remaining ones.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x is EnvironmentalCondition.Nn || x is EnvironmentalCondition.Ll || x is EnvironmentalCondition.Ln || x is EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Only the UE-assisted and UE-based non-hybrid A-GNSS methods can be selected.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x is GnssPositioningMethod.UeAssistedNonHybridAGnss || x is GnssPositioningMethod.UeBasedNonHybridAGnss)
                        .Rnd.All();

            // LPP is the only signaling protocol offered.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Creating of the field which are available for the users.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The alias refers to the inherited Settings object, so every assignment through it
            // changes Settings itself.
            var bands = Settings;

            // The array has exactly two cells, in the order LTE then NR, matching the indices set
            // up in the editor.
            bands.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells share physical cell ID 0, SISO antennas, no noise and a downlink
                    // power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option 3 is the dual-connectivity deployment in which LTE is the anchor and NR is
            // added. EPS fallback is turned off.
            bands.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one sub-test holding a single time step.
            bands.SubTests = new SubTestContainer[] {
                                            new SubTestContainer
                                            {
                                                // The time step ends after a 60-second timeout.
                                                TimeSteps = new TimeStepSettings[]
                                                {
                                                    new TimeStepSettings
                                                    {
                                                        // Cast performs only reference conversions, so each
                                                        // cell object must derive from TimeStepCellSettings,
                                                        // or ToArray throws InvalidCastException. The time
                                                        // step then refers to the same cell objects as
                                                        // CellSettings.
                                                        Timeout = TimeSpan.FromSeconds(60),
                                                        Cells = bands.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                    }
                                                }
                                            },
            };

                      // The zero reference location is a starting value only; later in this method
                      // it is replaced by scenario 0's default reference position.
                      bands.LbsSettings = new LbsSettingsContainer() 
                        { 
                            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)), 
                            SignalingTransport = SignalingTransportMethod.Rrc, 
                            AngleFormat = PositionAngleFormat.Decimal 
                        };

            {
                // This block builds subtest A from the scenario-1 template. Every satellite is
                // deactivated first, so only the six satellites configured below take part.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
                var sats = scenario.SatellitesCollection;
                sats.DeactivateAllSatellites();

                // Each constellation adds two satellites, and the second one carries a multipath
                // echo. The echo sits below the direct signal by -128.5 to -134.7 dB (6.2 dB) for
                // GPS, -127.0 to -131.7 dB (4.7 dB) for Galileo, and -131.0 to -143.7 dB (12.7 dB)
                // for GLONASS.
                var sv = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                sats.SetSatellitePower(sv, new PowerLog(-128.5));
                sats[sv].IsSimulated = true;

                sv = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
                sats.SetSatellitePower(sv, new PowerLog(-128.5));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                // Every echo in both subtests uses the same time shift of 0.5 and a Doppler shift
                // of -0.1 Hz.
                sats[sv].MultipathPower = new PowerLog(-134.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                sv = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
                sats.SetSatellitePower(sv, new PowerLog(-127.0));
                sats[sv].IsSimulated = true;

                sv = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
                sats.SetSatellitePower(sv, new PowerLog(-127.0));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-131.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                sv = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
                sats.SetSatellitePower(sv, new PowerLog(-131.0));
                sats[sv].IsSimulated = true;

                sv = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
                sats.SetSatellitePower(sv, new PowerLog(-131.0));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-143.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                // Scenario A goes in at index 0, the index that is later read for the reference
                // location.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }

            { // Subtest 13.5.12 B 
                // Subtest B follows the same pattern with other satellites. Here both Galileo
                // satellites carry multipath, so four of the six satellites have echoes.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
                var sats = scenario.SatellitesCollection;
                sats.DeactivateAllSatellites();

                var sv = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                sats.SetSatellitePower(sv, new PowerLog(-128.5));
                sats[sv].IsSimulated = true;

                sv = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                sats.SetSatellitePower(sv, new PowerLog(-128.5));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-134.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                sv = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
                sats.SetSatellitePower(sv, new PowerLog(-127.0));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-131.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                sv = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
                sats.SetSatellitePower(sv, new PowerLog(-127.0));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-131.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                sv = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
                sats.SetSatellitePower(sv, new PowerLog(-131.0));
                sats[sv].IsSimulated = true;

                sv = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
                sats.SetSatellitePower(sv, new PowerLog(-131.0));
                sats[sv].IsSimulated = true;
                sats[sv].MultipathEnabled = true;
                sats[sv].MultipathPower = new PowerLog(-143.7); sats[sv].MultipathTimeShift = 0.5; sats[sv].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                // Scenario B is inserted at index 1, after scenario A already occupies index 0.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);

                // With index 1 active, the start time and time of day below come from scenario B,
                // while the reference location is still read from scenario A at index 0.
                Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            }

            // This read must follow the ActiveScenario assignment above, otherwise it would return
            // a different scenario.
            var gs = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // The test type is set to automatic random, and the altitude and offset limits further
            // down go with it.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.AutomaticRandom;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gs.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400, the number of seconds in one
            // day. For example, a time of week of 349200 s gives 3600 s, which is 01:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gs.NominalStartTime.GpsTimeOfWeek % 86400);
            // The scenario start is aligned with a system time of zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0e0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day settings allow an offset of up to 1.8 s and a jump of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The QoS horizontal accuracy is given as the raw integer 19, not as a Length, unlike
            // the 101.3 m limit below.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, while the pass limit below allows 20.3 s, which
            // is 0.3 s more.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Provide;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterFirstStart;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random positions lie between 0 and 500 m altitude and within 3000 m horizontally of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase13_5F1_2;
            // The limits container is replaced as a whole. The sigma entries are stored even
            // though UseSigmaEvaluation was set to false above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                    {
                    new SigmaXitem(0, 50.0, 67.0),
                    new SigmaXitem(0, 100.0, 95.0),
                    },
                NumberOfIterations = 0,
            };

            // The helper is called last, after every LBS field above has been assigned, and it
            // receives the filled container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion Methods

    }
}
