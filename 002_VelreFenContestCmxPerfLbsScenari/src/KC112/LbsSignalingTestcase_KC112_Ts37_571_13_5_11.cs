/*
 * Defines one GNSS signaling test case: a fixed set of metadata, the choices offered in the test
 * plan editor, and the full settings used for a run. The constructor fills Metadata once.
 * ConfigureTestplanEditor describes a two-cell EN-DC layout (LTE at index 0, NR at index 1) and
 * which enum values a plan may loop over. InitializeSettings builds the matching cell array, a
 * single 60-second time step, and two GNSS scenes of six satellites each. It then makes the second
 * scene active, derives the measurement start time from that scene, and sets the accuracy and
 * response-time limits.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_11 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Default constructor for signaling Testcase.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_11() :
            base()
        {
            // The same Guid becomes TestcaseId and is also the key for the release lookup that
            // sets IsVisible, so changing it changes both identity and visibility.
            Guid id = new Guid("7C3381BF-109B-433C-B1DE-333E8CC92A70");
            // Metadata is assigned in the constructor, so it is in place before any editor or
            // settings call reads it.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-11",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Multi Path EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Gets test meta data.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configuration method for Optimized testplan editor.
        /// This method shall be implemented by the Testcase to define how the Testplan Editor shall be presented.
        /// It is called when <see cref="ITestcase.RequestBatchScenarioOptimizedTestplanEditorAsync">RequestBatchScenarioOptimizedTestplanEditorAsync</see> is invoked from the batch framework.
        /// </summary>
        /// <param name="configurator">The testplan editor configurator.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="configurator"/> is null.</exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The method dereferences the configurator on its very next call, so a null argument
            // is rejected up front with a named ArgumentNullException.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Exactly two cells are requested here, and the EN-DC split below must add up to that
            // count (one LTE plus one NR).
            var cellScenario = configurator.SetupCellScenario(numberOfCells: 2);
            var cAScenario = cellScenario.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            // Cell index 0 is the LTE cell and index 1 the NR cell. This order matches the order
            // of the cell settings array built in InitializeSettings.
            cAScenario.SetupLteCell(cellIndex: 0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band list is narrowed to bands in the FR1 set, with NrBand.None excluded. So,
            // for example, a band outside EnumValuesFr1 never appears as a choice for cell 1.
            cAScenario.SetupNrCell(cellIndex: 1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && (x != NrBand.None));
            // The extra bandwidth and low/mid/high channel choices are added only when the
            // provider reports R&D availability for this test case. Otherwise the plan keeps the
            // plain per-band bandwidth providers set above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cAScenario.SetupLteCell(cellIndex: 0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cAScenario.SetupNrCell(cellIndex: 1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Each EnumLoop is filtered to a whitelist. Here four environmental conditions remain,
            // and all of them are enabled for the R&D view.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => new[] { EnvironmentalCondition.Nn, EnvironmentalCondition.Ll, EnvironmentalCondition.Ln, EnvironmentalCondition.Lh }.Contains(x)).Rnd.All();
            // Only the A-GLONASS and A-GPS positioning methods are offered, and both are enabled
            // by Rnd.All.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => new[] { GnssPositioningMethod.A_Glonass, GnssPositioningMethod.A_Gps }.Contains(x)).Rnd.All();
            // The protocol loop offers a single value, Ltem, and the R&D view is filtered to that
            // same single value.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => new[] { SignalingProtocolType.Ltem }.Contains(x)).Rnd.Filter(x => new[] { SignalingProtocolType.Ltem }.Contains(x));
        }

        /// <summary>
        /// Initializes settings for <see cref="Settings"/> in constructor.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The local alias points at the base settings, and every assignment below is made
            // through it.
            var settings = base.Settings;

            // Array position is significant: element 0 (LTE) and element 1 (NR) line up with the
            // cell indices configured in ConfigureTestplanEditor. Both cells start at -85 dBm with
            // SISO antennas and noise off.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Option3 is the EN-DC non-standalone deployment, which matches the one-LTE, one-NR
            // cell layout. EPS fallback is turned off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is one subtest holding one time step. Its 60-second timeout bounds that step.
            settings.SubTests = new SubTestContainer[1] { new SubTestContainer() };
            settings.SubTests[0].TimeSteps = new TimeStepSettings[]
                {
                    new TimeStepSettings()
                    {
                        // Cast runs when ToArray enumerates it, so each cell settings object must
                        // be a TimeStepCellSettings. If one is not, an InvalidCastException is
                        // thrown here, during initialization.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                    },
                };

            // create new lbs property container
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // 0. Create 1st scene

            /* Deactivate all except specified */
            IGnssTestScenario scene0 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            // Every edit below goes to the collection of the copy returned by CreateWriteableCopy.
            SatelliteCollection coll0 = scene0.SatellitesCollection;
            // All satellites are switched off first. The scene then simulates just the six
            // vehicles enabled below: for each of GPS, GLONASS and BeiDou, one plain signal and
            // one with multipath.
            coll0.DeactivateAllSatellites();

            // 4s.Ids.2.GPS.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_2_GPS = new SpaceVehicleId(GnssStandard.Gps, 20);
            // The power is set through SetSatellitePower before the vehicle is marked simulated.
            // The indexer lookups that follow use the same SpaceVehicleId.
            coll0.SetSatellitePower(svid0AgpsS4_Ids_2_GPS, power: new PowerLog(-128.5));
            coll0[svid0AgpsS4_Ids_2_GPS].IsSimulated = true;

            // 4s_Modified.ID.2.GPS.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_2_GPS_mp = new SpaceVehicleId(GnssStandard.Gps, 32);
            coll0.SetSatellitePower(svid0AgpsS4_Ids_2_GPS_mp, power: new PowerLog(-128.5));
            coll0[svid0AgpsS4_Ids_2_GPS_mp].IsSimulated = true;
            // In the GPS multipath vehicle, the echo sits 6.2 dB below the direct signal (-128.5
            // versus -134.7). It is shifted by 0.5 in time and by -0.1 Hz in Doppler.
            coll0[svid0AgpsS4_Ids_2_GPS_mp].MultipathEnabled = true;
            coll0[svid0AgpsS4_Ids_2_GPS_mp].MultipathPower = new PowerLog(-134.7);
            coll0[svid0AgpsS4_Ids_2_GPS_mp].MultipathTimeShift = 0.5;
            coll0[svid0AgpsS4_Ids_2_GPS_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // 4s.Ids.1.GLONASS.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_1_GLONASS = new SpaceVehicleId(GnssStandard.Glonass, 5);
            // Both GLONASS vehicles run at -131, which is 2.5 dB below the GPS vehicles at -128.5.
            coll0.SetSatellitePower(svid0AgpsS4_Ids_1_GLONASS, power: new PowerLog(-131d));
            coll0[svid0AgpsS4_Ids_1_GLONASS].IsSimulated = true;

            // 4s_Modified.ID.1.GLONASS.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_1_GLONASS_mp = new SpaceVehicleId(GnssStandard.Glonass, 20);
            coll0.SetSatellitePower(svid0AgpsS4_Ids_1_GLONASS_mp, power: new PowerLog(-131d));
            coll0[svid0AgpsS4_Ids_1_GLONASS_mp].IsSimulated = true;
            // The GLONASS echo is 12.7 dB under its direct signal (-131 versus -143.7). This is
            // the widest gap of the three systems.
            coll0[svid0AgpsS4_Ids_1_GLONASS_mp].MultipathEnabled = true;
            coll0[svid0AgpsS4_Ids_1_GLONASS_mp].MultipathPower = new PowerLog(-143.7);
            coll0[svid0AgpsS4_Ids_1_GLONASS_mp].MultipathTimeShift = 0.5;
            coll0[svid0AgpsS4_Ids_1_GLONASS_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // 4s_ModifiedIALE.ID.4.BeiDou.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_1_BeiDou = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // In this first scene the plain BeiDou vehicle is set 5 dB above the BeiDou multipath
            // vehicle (-128 versus -133).
            coll0.SetSatellitePower(svid0AgpsS4_Ids_1_BeiDou, power: new PowerLog(-128d));
            coll0[svid0AgpsS4_Ids_1_BeiDou].IsSimulated = true;

            // 4s_Modified.ID.4.BeiDou.ini.iq
            SpaceVehicleId svid0AgpsS4_Ids_1_BeiDou_mp = new SpaceVehicleId(GnssStandard.Beidou, 7);
            coll0.SetSatellitePower(svid0AgpsS4_Ids_1_BeiDou_mp, power: new PowerLog(-133d));
            coll0[svid0AgpsS4_Ids_1_BeiDou_mp].IsSimulated = true;
            // The BeiDou echo is 4.7 dB under its direct signal (-133 versus -137.7). The time and
            // Doppler shifts are the same as for GPS and GLONASS.
            coll0[svid0AgpsS4_Ids_1_BeiDou_mp].MultipathEnabled = true;
            coll0[svid0AgpsS4_Ids_1_BeiDou_mp].MultipathPower = new PowerLog(-137.7);
            coll0[svid0AgpsS4_Ids_1_BeiDou_mp].MultipathTimeShift = 0.5;
            coll0[svid0AgpsS4_Ids_1_BeiDou_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // The scene is stored at index 0. Index 0 is also where the reference position is read
            // later.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scene0);

            // 1. Create 2nd scene
            IGnssTestScenario scene1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
            SatelliteCollection coll1 = scene1.SatellitesCollection;
            // The second scene follows the same pattern as the first, but uses different satellite
            // numbers, except GLONASS 20, which is reused as the multipath vehicle.
            coll1.DeactivateAllSatellites();

            // 4s.Ids.2.GPS.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_2_GPS = new SpaceVehicleId(GnssStandard.Gps, 1);
            coll1.SetSatellitePower(svid1AgpsS4_Ids_2_GPS, power: new PowerLog(-128.5));
            coll1[svid1AgpsS4_Ids_2_GPS].IsSimulated = true;

            // 4s_Modified.ID.2.GPS.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_2_GPS_mp = new SpaceVehicleId(GnssStandard.Gps, 8);
            coll1.SetSatellitePower(svid1AgpsS4_Ids_2_GPS_mp, power: new PowerLog(-128.5));
            coll1[svid1AgpsS4_Ids_2_GPS_mp].IsSimulated = true;
            coll1[svid1AgpsS4_Ids_2_GPS_mp].MultipathEnabled = true;
            coll1[svid1AgpsS4_Ids_2_GPS_mp].MultipathPower = new PowerLog(-134.7);
            coll1[svid1AgpsS4_Ids_2_GPS_mp].MultipathTimeShift = 0.5;
            coll1[svid1AgpsS4_Ids_2_GPS_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // 4s.Ids.1.GLONASS.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_1_GLONASS = new SpaceVehicleId(GnssStandard.Glonass, 10);
            coll1.SetSatellitePower(svid1AgpsS4_Ids_1_GLONASS, power: new PowerLog(-131d));
            coll1[svid1AgpsS4_Ids_1_GLONASS].IsSimulated = true;

            // 4s_Modified.ID.1.GLONASS.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_1_GLONASS_mp = new SpaceVehicleId(GnssStandard.Glonass, 20);
            coll1.SetSatellitePower(svid1AgpsS4_Ids_1_GLONASS_mp, power: new PowerLog(-131d));
            coll1[svid1AgpsS4_Ids_1_GLONASS_mp].IsSimulated = true;
            coll1[svid1AgpsS4_Ids_1_GLONASS_mp].MultipathEnabled = true;
            coll1[svid1AgpsS4_Ids_1_GLONASS_mp].MultipathPower = new PowerLog(-143.7);
            coll1[svid1AgpsS4_Ids_1_GLONASS_mp].MultipathTimeShift = 0.5;
            coll1[svid1AgpsS4_Ids_1_GLONASS_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // 4s_ModifiedIALE.ID.4.BeiDou.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_1_BeiDou = new SpaceVehicleId(GnssStandard.Beidou, 25);
            // In this scene both BeiDou vehicles run at -133, unlike the -128 and -133 pair in
            // scene 0.
            coll1.SetSatellitePower(svid1AgpsS4_Ids_1_BeiDou, power: new PowerLog(-133d));
            coll1[svid1AgpsS4_Ids_1_BeiDou].IsSimulated = true;

            // 4s_Modified.ID.4.BeiDou.ini.iq
            SpaceVehicleId svid1AgpsS4_Ids_1_BeiDou_mp = new SpaceVehicleId(GnssStandard.Beidou, 27);
            coll1.SetSatellitePower(svid1AgpsS4_Ids_1_BeiDou_mp, power: new PowerLog(-133d));
            coll1[svid1AgpsS4_Ids_1_BeiDou_mp].IsSimulated = true;
            coll1[svid1AgpsS4_Ids_1_BeiDou_mp].MultipathEnabled = true;
            coll1[svid1AgpsS4_Ids_1_BeiDou_mp].MultipathPower = new PowerLog(-137.7);
            coll1[svid1AgpsS4_Ids_1_BeiDou_mp].MultipathTimeShift = 0.5;
            coll1[svid1AgpsS4_Ids_1_BeiDou_mp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Scene 1 is inserted after scene 0, which gives the two scenes indices 0 and 1.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scene1);

            // Making index 1 active means GetActiveScenario returns the second scene. All timing
            // below is therefore taken from scene1.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScene = settings.LbsSettings.GnssSettings.GetActiveScenario();

            // seq 1
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.SignalingTest;
            // The scenario date and the time of day both come from the active scene's nominal
            // start, so the two stay consistent.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScene.NominalStartTime;
            // The modulo by 86400 seconds turns the GPS time of week into seconds since midnight.
            // For example, 176400 s into the week gives 176400 % 86400 = 3600, which is a time of
            // day of 01:00:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScene.NominalStartTime.GpsTimeOfWeek % 86400d);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the zero-coordinate reference location set in the container above. The
            // new position is the default reference position of scene 0, even though scene 1 is
            // the active scene.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The LPP QoS requests a 20-second response time, while the limits container below
            // accepts up to 20.3 seconds.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AlmanacCalculated;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoResetSend;
            // SingleShot reporting with no ETC reset sent, and sigma evaluation turned off, so the
            // sigma limit items defined below are not applied to this configuration.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes are kept between 0 m and 500 m above sea level. The location may be offset
            // by up to 3000 m from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // This selects the 3GPP test case identifier used for the GNSS part. The limits
            // container and the default container initialization that follow complete the
            // settings.
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.LcsTestCase12313_2_5_4_WorstCaseUsingLbsTestApi;

            // create new Limits values based on the specification
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.ByHorizontalAccuracyLpp, distanceInMeters: 50, probabilityInPercent: 67),
                    new SigmaXitem(XSigma.ByHorizontalAccuracyLpp, distanceInMeters: 100, probabilityInPercent: 95),
                },
                NumberOfIterations = 0,
            };

            // Initialize the Location Services settings with values for generic applications
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
