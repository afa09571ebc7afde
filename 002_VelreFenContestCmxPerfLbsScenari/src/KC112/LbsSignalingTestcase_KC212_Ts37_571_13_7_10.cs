/*
 * Builds one location-performance test case: a constructor fills the test metadata,
 * ConfigureTestplanEditor limits which options a test plan may choose, and InitializeSettings
 * fills the shared Settings object. InitializeSettings runs top to bottom, and later steps read
 * values that earlier steps set. The cell array is reused as time-step cells. The GNSS scenario is
 * edited, inserted and then read back for its start time and reference position. The last step
 * passes the LBS settings to a container helper, so every LBS field should be set before that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Test scenario for performance LBS A-GPS,... and periodic location update according to sub-clause 7.2.10 of TS37.571-1 V15.5.0 with EN-DC FR2. Test 13.7-10.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_10 : LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc />
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_10()
        {
            // The same GUID is the test case ID and the key checked by
            // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
            Guid confGuid = new Guid("222F23A1-9081-486F-9A48-C6F719933687");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-10",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = confGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible =
                    ReleaseDefinition.IsInRelease(confGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null guard has to run before any configurator call, because the first call would
            // otherwise fail with a less specific exception.
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }
            // Cell scenario
            var configurationNr = configurator.SetupCellScenario(2);
            // Both cell setups go through the object returned here, so the LTE cell at index 0 and
            // the NR cell at index 1 are both set up inside this EN-DC setup.
            var filtered = configurationNr.SetupEnDc(1, 1);
            filtered.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Band choice for the NR cell is limited to values that are in EnumValuesFr2 and are
            // not NrBand.None.
            filtered.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // setup rnd
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // This block runs only when GetRnDAvailabilityForTestCase returns true. It gives
                // the LTE cell and the NR cell the same bandwidth and channel-type choices.
                filtered.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                filtered.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The environmental-condition loop is limited to the four listed values, and Rnd.All
            // is applied after that filter.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Of the GnssPositioningMethod values, only the two GNSS-based modes can be looped
            // over.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.GnssBasedPositioningMode ||
                             x == GnssPositioningMethod.GnssBasedPositioningWithAssistanceData)
                .Rnd.All();

            // The same control-plane-only filter is applied on the normal path and on the Rnd
            // path, so neither offers another protocol. This matches SignalingTransport in the LBS
            // settings below.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.CPlaneProtocol).Rnd
                .Filter(x => x == SignalingProtocolType.CPlaneProtocol);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Array order matters. The LTE entry comes first and the NR entry second, matching
            // indices 0 and 1 used by SetupLteCell and SetupNrCell. The time steps below cast this
            // same array.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    PrimarySynchronizationSignalPower = null,
                    SecondarySynchronizationSignalPower = null,
                    PhysicalDownlinkSharedChannelPower = null,
                    PhysicalBroadcastChannelPower = null,
                    ReferenceSignalPower = null,
                },
                // The test case will use NR signals to position the UE
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    PrimarySynchronizationSignalPower = null,
                    SecondarySynchronizationSignalPower = null,
                    PhysicalDownlinkSharedChannelPower = null,
                    PhysicalBroadcastChannelPower = null,
                    ReferenceSignalPower = null,
                },
            };
            // Deployment Option3 with EPS fallback off matches the EN-DC cell setup in
            // ConfigureTestplanEditor.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            // There is a single subtest with a single time step, and that step has a 60 s timeout.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Settings.CellSettings must already be set when this runs. Cast
                            // throws InvalidCastException if any cell entry is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                }
            };

            // The zero reference location is a placeholder. It is overwritten later from the
            // inserted GNSS scenario's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.SigTransportControlPlane,
                AngleFormat = PositionAngleFormat.InDecimalDegree,
            };

            // Define VeSS simulation measurement scenario
            IGnssTestScenario scn = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest10.CreateWriteableCopy();

            // The satellite edits below go into the collection of scn, and scn is the object that
            // is inserted into the GNSS settings afterwards.
            SatelliteCollection satCol = scn.SatellitesCollection;

            // Deactivate all satellites
            satCol.DeactivateAllSatellites();

            // Select Gps Constellation with some sattelites and add the necessary satellites to the collection
            SpaceVehicleId satID1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // Each satellite gets the same two steps: its power is set, then it is marked as
            // simulated. The three GPS satellites use -128.5.
            satCol.SetSatellitePower(satID1, new PowerLog(-128.5));
            satCol[satID1].IsSimulated = true;

            SpaceVehicleId satID2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCol.SetSatellitePower(satID2, new PowerLog(-128.5));
            satCol[satID2].IsSimulated = true;

            SpaceVehicleId satID3 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCol.SetSatellitePower(satID3, new PowerLog(-128.5));
            satCol[satID3].IsSimulated = true;

            // Select Beidou Constellation with some sattelites and add the necessary satellites to the collection
            SpaceVehicleId satID4 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            // The three Beidou satellites use -133.0, which is 4.5 lower than the GPS power.
            satCol.SetSatellitePower(satID4, new PowerLog(-133.0));
            satCol[satID4].IsSimulated = true;

            SpaceVehicleId satID5 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satCol.SetSatellitePower(satID5, new PowerLog(-133.0));
            satCol[satID5].IsSimulated = true;

            SpaceVehicleId satID6 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satCol.SetSatellitePower(satID6, new PowerLog(-133.0));
            satCol[satID6].IsSimulated = true;

            // Add test scenario to GNSS settings container
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scn);
            // ActiveScenario has to be set before GetActiveScenario is called on the next line,
            // because that call decides which scenario supplies the start time.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable      = true;
            Settings.LbsSettings.GnssSettings.TestType        = GnssTestType.SignalTest;
            // The scenario date-time comes from the active scenario's nominal start time.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;  // Scenario nominal start time
            // The modulo by 86400 seconds turns the GPS time of week into seconds within the day.
            // For example, 200000 s into the week gives 200000 - 2*86400 = 27200 s, which is
            // 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400); // Time of day
            // With a value of 0.0, the CMW system time and the scenario time start at the same
            // moment.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0; // Synchronize cmw time with scenario time

            // Index 0 is the scenario inserted above, so the reference location becomes that
            // scenario's default reference position.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);//Milliseconds
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); //Seconds
            // The horizontal accuracy of 13 and the 2 s response time both go into the LPP QoS
            // element.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13; // LPP Qos Element configuration
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TypeC;// The Response time of the LPP Qos Element will be set to 2s
            // The ETC reset is sent once at simulation start, so the time offset is adapted only
            // once during a moving measurement.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtSimulationStartup; // In order to adapt time offset only once during a measurement time, e.g. moving measurements
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true; // Enable/Disable sigma evaluation
            // The 900 s moving measurement uses an infinite report amount at a 2 s interval, which
            // gives up to about 900 / 2 = 450 periodic reports. TimeOutFixResponse, set next to
            // 240 s, is a separate limit for waiting on a fix response.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900); // Moving scenario measurement duration in seconds
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);// We need enough time to listen for the fix response on slow moving scenarios!
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite,
                LbsReportingIntervalLpp.Seconds2);

            // The altitude bounds for the scenario are 0 m to 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // The start point of the moving scenario is moved randomly by up to 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters(); // Randomize the moving scenario start point
            // The limits container set after this line holds a response-time limit of 2.5 s and a
            // horizontal accuracy of 51.3 m, with residual checks switched off (a minimum of 0 and
            // null bounds). The default-container initialization must stay the last call, after
            // all LBS settings have been filled.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4;
            //
            // Define the test limit for the moving scenario
            //
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.PositionAccuracyCircHorizontal, 50, 67),
                    new SigmaXitem(XSigma.PositionAccuracyCircHorizontal, 100, 95)
                },
                NumberOfIterations = 0
            };
            // Call to initialize the internal variables and settings when needed.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
