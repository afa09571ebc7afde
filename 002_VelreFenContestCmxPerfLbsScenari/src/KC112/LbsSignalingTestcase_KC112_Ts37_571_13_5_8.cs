/*
 * Sets up a GPS plus Galileo positioning test with multipath on a two-cell LTE and NR setup, with
 * signaling carried on the control plane. The constructor fixes the test identity and runtime
 * metadata. ConfigureTestplanEditor limits which cells, bands, bandwidths and parameter loops the
 * test plan editor offers. InitializeSettings then builds the cell, network, subtest, positioning
 * and limit settings in a fixed order. It fills two satellite scenarios, makes the second one
 * active, and ends by handing the settings to the default GNSS container initialization.
 */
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
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.Technologies.Nr;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// A sealed test case whose settings come from InitializeSettings and whose editor options come
    /// from ConfigureTestplanEditor; the base class decides when each is called.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_8 : LbsGnssSignalingTestcaseBase

    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_8()
        {
            // The same GUID is both the test case identity and the key for the release lookup, so
            // changing it changes both.
            var tcGuid = new Guid("B46D11FB-8C35-4201-9B6F-BD558B8B951D");
            // Runtime info is built from 40 and 5 minutes, and the test stays visible even when a
            // license is missing. Parse uses the strict SemVer style, so a version string that is
            // not strict SemVer makes the constructor throw.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.5-8",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, style: Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Multi Path EN-DC Fr1 CPlane",
                TestcaseId = tcGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(tcGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Set once by the constructor; the public setter lets callers replace the metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The parameter is checked at once, so a null configurator fails with its own name
            // rather than deep inside the fluent calls.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are set up; later calls address index 0 as the LTE cell and index 1 as the
            // NR cell, so the indexes here and below must match.
            var scenarioConfigurator = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            scenarioConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR1 NR bands are offered, and NrBand.None is excluded even if it appears in the
            // FR1 list.
            scenarioConfigurator.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra Rnd options (all bandwidths, low/mid/high channels) are added only when
            // the R&D availability check returns true; otherwise the default bandwidth providers
            // above are the only choice.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioConfigurator.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                scenarioConfigurator.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four of the environmental conditions are looped over.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                    .Filter(x => (x == EnvironmentalCondition.Nn) || (x == EnvironmentalCondition.Ll)|| (x == EnvironmentalCondition.Ln) || (x == EnvironmentalCondition.Lh))
                    .Rnd
                    .All();

            // Two positioning methods are looped: multiple and initial location service.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                    .Filter(x => (x == GnssPositioningMethod.MultipleLocationService) || (x == GnssPositioningMethod.InitialLocationService))
                    .Rnd
                    .All();

            // Both the normal and the Rnd branch are filtered to LppRrc, so only one protocol
            // value can ever be chosen.
            configurator
                .EnumLoop<SignalingProtocolType>()
                    .Filter(x => (x == SignalingProtocolType.LppRrc))
                    .Rnd
                    .Filter(x => x == SignalingProtocolType.LppRrc);
        }

        /// <summary>
        /// Order matters here: the cells must exist before the time step copies them, and both
        /// scenarios must be inserted before ActiveScenario is set and read. The closing container
        /// initialization runs only after every positioning setting has been filled in.
        /// </summary>
        protected override void InitializeSettings()
        {
            var s = Settings;

            s.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    // Both cells use physical cell id 0, SISO in both directions, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };
            // Uses deployment option 3, with EPS fallback turned off.
            s.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // A single subtest with a single 60 s time step.
            s.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws during ToArray if any cell settings object is not a
                            // TimeStepCellSettings, so each cell type added above must be one.
                            Timeout = TimeSpan.FromSeconds(60),
                            // A - GPS - SCENARIO & A - GAL - SCENARIO
                            Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero reference location is only a first value; it is later replaced by the
            // default reference position of scenario 0.
            s.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),

                // 3GPPn 37.571-1 Annex B
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Formatted
            };

            // Scenario index 0 uses GPS SVs 20, 28 and 32 at -128.5 and Galileo SVs 5, 11 and 18
            // at -127.0, with multipath on GPS 28 and 32 and on Galileo 11 and 18.
            var gnssScenario0 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satCol_A = gnssScenario0.SatellitesCollection;

            // GPS Satelllites
            // Deactivate all 
            satCol_A.DeactivateAllSatellites();

            // Activate just SVs 20, 28 and 32
            var satA_20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);

            // Each satellite that is switched on gets its power first and then IsSimulated set to
            // true, after all satellites were switched off.
            satCol_A.SetSatellitePower(satA_20, new PowerLog(-128.5));
            satCol_A[satA_20].IsSimulated = true;

            var satA_28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);

            satCol_A.SetSatellitePower(satA_28, new PowerLog(-128.5));
            satCol_A[satA_28].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_A[satA_28].MultipathEnabled = true;
            // GPS multipath sits at -134.7, which is 6.2 below the -128.5 direct path (-128.5 -
            // 6.2 = -134.7).
            satCol_A[satA_28].MultipathPower = new PowerLog(-134.7);
            // Every multipath satellite in both scenarios uses the same time shift of 0.5 and a
            // Doppler shift of -0.1 Hz.
            satCol_A[satA_28].MultipathTimeShift = 0.5;
            satCol_A[satA_28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var satA_32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCol_A.SetSatellitePower(satA_32, new PowerLog(-128.5));
            satCol_A[satA_32].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_A[satA_32].MultipathEnabled = true;
            satCol_A[satA_32].MultipathPower = new PowerLog(-134.7);
            satCol_A[satA_32].MultipathTimeShift = 0.5;
            satCol_A[satA_32].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            // Galileo Satellites
            var satB_5 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            // Galileo SV 5 has a direct path only; no multipath is set for it.
            satCol_A.SetSatellitePower(satB_5, new PowerLog(-127.0));
            satCol_A[satB_5].IsSimulated = true;

            var satB_11 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            satCol_A.SetSatellitePower(satB_11, new PowerLog(-127.0));
            satCol_A[satB_11].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_A[satB_11].MultipathEnabled = true;
            // Galileo multipath at -131.7 is 4.7 below the -127.0 direct path, a smaller gap than
            // the 6.2 used for GPS.
            satCol_A[satB_11].MultipathPower = new PowerLog(-131.7);
            satCol_A[satB_11].MultipathTimeShift = 0.5;
            satCol_A[satB_11].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var satB_18 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satCol_A.SetSatellitePower(satB_18, new PowerLog(-127.0));
            satCol_A[satB_18].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_A[satB_18].MultipathEnabled = true;
            satCol_A[satB_18].MultipathPower = new PowerLog(-131.7);
            satCol_A[satB_18].MultipathTimeShift = 0.5;
            satCol_A[satB_18].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            // The index given to InsertTestScenario is the index used later by ActiveScenario and
            // GetTestScenario.
            s.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario0);

            // Scenario index 1 uses GPS SVs 1, 8 and 26 and Galileo SVs 15, 26 and 30, with
            // multipath on GPS 8 and 26 and on Galileo 26 and 30; GPS 26 and Galileo 26 are
            // different IDs because the standard differs.
            var gnssScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var satCol_B = gnssScenario1.SatellitesCollection;

            // GPS Satelllites
            // Deactivate all 
            satCol_B.DeactivateAllSatellites();

            // Activate just SVs 1, 8 and 26
            var satA_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);

            satCol_B.SetSatellitePower(satA_1, new PowerLog(-128.5));
            satCol_B[satA_1].IsSimulated = true;

            var satA_8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);

            satCol_B.SetSatellitePower(satA_8, new PowerLog(-128.5));
            satCol_B[satA_8].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_B[satA_8].MultipathEnabled = true;
            satCol_B[satA_8].MultipathPower = new PowerLog(-134.7);
            satCol_B[satA_8].MultipathTimeShift = 0.5;
            satCol_B[satA_8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var satA_26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCol_B.SetSatellitePower(satA_26, new PowerLog(-128.5));
            satCol_B[satA_26].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_B[satA_26].MultipathEnabled = true;
            satCol_B[satA_26].MultipathPower = new PowerLog(-134.7);
            satCol_B[satA_26].MultipathTimeShift = 0.5;
            satCol_B[satA_26].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            // Galileo Satellites
            var satB_15 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            satCol_B.SetSatellitePower(satB_15, new PowerLog(-127.0));
            satCol_B[satB_15].IsSimulated = true;

            var satB_26 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satCol_B.SetSatellitePower(satB_26, new PowerLog(-127.0));
            satCol_B[satB_26].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_B[satB_26].MultipathEnabled = true;
            satCol_B[satB_26].MultipathPower = new PowerLog(-131.7);
            satCol_B[satB_26].MultipathTimeShift = 0.5;
            satCol_B[satB_26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var satB_30 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satCol_B.SetSatellitePower(satB_30, new PowerLog(-127.0));
            satCol_B[satB_30].IsSimulated = true;

            // Multiple Satellites - Multipath 
            satCol_B[satB_30].MultipathEnabled = true;
            satCol_B[satB_30].MultipathPower = new PowerLog(-131.7);
            satCol_B[satB_30].MultipathTimeShift = 0.5;
            satCol_B[satB_30].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Inserted at index 1, so the ActiveScenario value that follows refers to this
            // scenario.
            s.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario1);

            // Activate TestScenario   A - GPS - SCENARIO & A - GAL - SCENARIO
            s.LbsSettings.GnssSettings.ActiveScenario = 1;

            // The active scenario is index 1, so the date and time of day below come from scenario
            // 1. The reference location, however, is taken from scenario 0.
            var activeTestScenario = s.LbsSettings.GnssSettings.GetActiveScenario();

            s.LbsSettings.GnssSettings.TestEnable = true;
            s.LbsSettings.GnssSettings.TestType = GnssTestType.ThreeGpp;

            // Set Scenario time and time of day to the testscenario
            s.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // The modulo keeps only the seconds into the current day; for example a GPS time of
            // week of 100000 s gives 13600 s, which is 03:46:40.
            s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);// this may depend on the specification 

            s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Set the reference Location to the testscenario position.
            s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Allows a time-of-day offset of up to 1.8 s, and sets a 120 s time jump.
            s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The LPP QoS response time is 20 s, while the response-time limit set below is 20.3
            // s, 0.3 s above it. The requested accuracy value 19 is also set next to a 101.3 m
            // accuracy limit.
            s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UTCModel;
            s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every5Minutes;
            s.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma limits for horizontal accuracy are defined below (50 at 67 and 100 at 95), but
            // sigma evaluation is switched off here.
            s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Positions must lie between 0 and 500 m above sea level.
            s.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            s.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // A random location may lie up to 3000 m from the reference position taken from
            // scenario 0.
            s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1_Annex_B_3_4_3;

            // General Results list, and not per test Scenario /per instance.
            s.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new() { new SigmaXitem(XSigma.UpperLimitIsBest,50,67), new SigmaXitem(XSigma.UpperLimitIsBest,100,95) },
                NumberOfIterations = 0,         // Number of iterations that are required for testcase
            };

            // Initialize GNSS test scenarios.
            LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
        }
    }
}
