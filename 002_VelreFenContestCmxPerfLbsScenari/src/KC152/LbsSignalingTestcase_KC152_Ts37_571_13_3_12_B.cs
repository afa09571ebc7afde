/*
 * Defines one GNSS positioning signaling test case for a standalone NR FR1 cell. The constructor
 * fixes the metadata. ConfigureTestplanEditor narrows the choices the test plan editor offers:
 * bands, environmental conditions, positioning methods and protocol type. InitializeSettings then
 * fills the shared Settings object with one NR cell, one subtest holding one time step, two GNSS
 * scenarios, measurement values and pass limits. It hands the LBS part to LbsContainerGnssSupport
 * last. Its steps must run in order: the time step reads CellSettings, and the timing values read
 * the active scenario only after both scenarios are inserted.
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
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed leaf test case that relies on LbsGnssSignalingTestcaseBase to call
    /// ConfigureTestplanEditor and InitializeSettings and to expose Settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_12_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_12_B()
        {
            // The same GUID feeds TestcaseId and the release visibility lookup, so the identity
            // and the visibility check cannot drift apart.
            Guid testcaseId = new Guid("C90BDA88-1EE4-4F5B-A92A-959B35CF98B7");
            // The version comes from GitVersionInformation.SemVer with the Strict style, so a
            // version string that is not strict semantic versioning makes Parse throw and the test
            // case cannot be built. RuntimeInfo receives 40 and 5 minutes as its two spans.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-12_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription =
                    "A-GPS & A-GAL & A-GLO Nominal Accuracy SA FR1 Cplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)
                ),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Overridden with a public setter; the constructor assigns it once, and any later
        /// assignment replaces the whole metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected up front, because every later step dereferences it.
            if (configurator == null)
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");

            //cell configuration
            ICellScenarioConfigurator cellConfig = configurator.SetupCellScenario(1);

            //- configures SA NR Cell setting

            cellConfig.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, the same cell 0 configurator is widened to all
            // bandwidths and low/mid/high channel placement; otherwise only the FR1 band filter
            // with per-band bandwidths applies.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfig.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            //environment condition
            //-Nom, Low (104%,104%,100%)
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => EnvironmentalCondition.Nn == x || EnvironmentalCondition.Ll == x ||
                             EnvironmentalCondition.Ln == x || EnvironmentalCondition.Lh == x)
                .Rnd.All();

            //GNSS Support Mode:(MS-assisted and MB-assisted)

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssistedWithoutPrs
                             || x == GnssPositioningMethod.MsBasedWithoutPrs)
                .Rnd.All();

            // The protocol loop is pinned to Na in both the normal and the R&D filter, so the
            // editor offers no other signaling protocol choice.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Na)
                .Rnd.Filter(x => x == SignalingProtocolType.Na);
        }
        //Generate Default-Container

        protected override void InitializeSettings()
        {
            // Local alias for Settings; all assignments below write into the same container that
            // the base class owns.
            var settings = Settings;

            //Init cell settings
            settings.CellSettings = new ICellSettingsCommon[]
            {new NrCellSettings
                {
                    // A single SISO NR cell at -85 dBm with noise off; this array is read back by
                    // the time step below.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }};


            //Init network settings

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            //init Subtests

            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // Exactly one subtest with exactly one 60-second time step.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException if any cell object is not a
                            // TimeStepCellSettings, and it needs CellSettings to be assigned
                            // already, which is why the cell array is set first.
                            Timeout = TimeSpan.FromSeconds(60), Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                }
            };


            // The zero latitude, longitude and altitude here are a placeholder; ReferenceLocation
            // is overwritten further down with scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, Length.FromMeters(0.0)),

                SignalingTransport = SignalingTransportMethod.OverLte,

                //json is used for MRT interface 

                AngleFormat = PositionAngleFormat.Json,
            };

            //GPS

            IGnssTestScenario gpsMedium =
                GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy
                    ();

            // DeactivateAllSatellites clears the copied scenario, so only the six satellites
            // re-enabled below (GPS 20 and 32, Galileo 5 and 18, GLONASS 5 and 20) are simulated.
            SatelliteCollection gpsSpaceVehiclesCollMedium = gpsMedium.SatellitesCollection;
            gpsSpaceVehiclesCollMedium.DeactivateAllSatellites();

            var gpsVehicleMediumId20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Power per constellation is the same in both scenarios: GPS -128.5, Galileo -127.0,
            // GLONASS -131.0.
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumId20, new PowerLog(-128.5));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumId20].IsSimulated = true;

            var gpsVehicleMediumId32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumId32, new PowerLog(-128.5));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumId32].IsSimulated = true;

           
            var gpsVehicleMediumIdG5 = new SpaceVehicleId(GnssStandard.Galileo, 05);
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumIdG5, new PowerLog(-127.0));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumIdG5].IsSimulated = true;

            var gpsVehicleMediumIdG18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumIdG18, new PowerLog(-127.0));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumIdG18].IsSimulated = true;


            var gpsVehicleMediumIdR5 = new SpaceVehicleId(GnssStandard.Glonass, 05);
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumIdR5, new PowerLog(-131.0));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumIdR5].IsSimulated = true;

            var gpsVehicleMediumIdR20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            gpsSpaceVehiclesCollMedium.SetSatellitePower(gpsVehicleMediumIdR20, new PowerLog(-131.0));
            gpsSpaceVehiclesCollMedium[gpsVehicleMediumIdR20].IsSimulated = true;



            // The medium scenario occupies index 0; later code reads the reference position from
            // this index.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsMedium);



            IGnssTestScenario gpsGood =
                GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection gpsSpaceVehiclesCollGood = gpsGood.SatellitesCollection;
            gpsSpaceVehiclesCollGood.DeactivateAllSatellites();

            var gpsVehicleGoodId1 = new SpaceVehicleId(GnssStandard.Gps, 01);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodId1, new PowerLog(-128.5));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodId1].IsSimulated = true;

            var gpsVehicleGoodId8 = new SpaceVehicleId(GnssStandard.Gps, 08);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodId8, new PowerLog(-128.5));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodId8].IsSimulated = true;

            var gpsVehicleGoodIdG26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodIdG26, new PowerLog(-127.0));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodIdG26].IsSimulated = true;

            var gpsVehicleGoodIdG30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodIdG30, new PowerLog(-127.0));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodIdG30].IsSimulated = true;

            var gpsVehicleGoodIdR10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodIdR10, new PowerLog(-131.0));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodIdR10].IsSimulated = true;

            var gpsVehicleGoodIdR20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            gpsSpaceVehiclesCollGood.SetSatellitePower(gpsVehicleGoodIdR20, new PowerLog(-131.0));
            gpsSpaceVehiclesCollGood[gpsVehicleGoodIdR20].IsSimulated = true;



       
            // The good scenario goes to index 1 with six satellites of its own (GPS 1 and 8,
            // Galileo 26 and 30, GLONASS 10 and 20).
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gpsGood);
            // Index 1 is made active, so GetActiveScenario returns the good scenario and its
            // nominal start time drives the date and time-of-day settings.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeGpsScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;

            settings.LbsSettings.GnssSettings.TestType = GnssTestType.ITsVectorsCalculated;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGpsScenario.NominalStartTime;
            // Time of week modulo 86400 seconds gives the second of the day. For example, a GPS
            // time of week of 90000 s gives 90000 % 86400 = 3600 s, which is 01:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeGpsScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // The value -1 is passed for the scenario start system time.
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference position comes from scenario 0, the medium one, even though scenario 1
            // is active.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day handling allows at most a 1800 ms offset and uses a 120 s time jump.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS request asks for 6 for horizontal accuracy and a 20 s response time. The
            // response-time limit below is 20.3 s, which leaves 0.3 s above the requested time.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ExtendedDat;
            //Table 7.0-3:PCA Modes
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Subtest;
            // Each measurement is a single-shot report, and the reset is sent once per subtest.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            //evaluation

            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //Reception condition

            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            // Random test locations stay between 0 and 500 m above sea level.
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            // Each random test location lies at most 3000 m from the reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // The 3GPP test case selection is TestCase3.
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3;

            // Pass limits are a 20.3 s response time and a 16.3 m horizontal accuracy, with zero
            // required residuals and no residual bounds. The sigma items pair percentages 50 and
            // 100 with 67.0 and 95.0, and the iteration count is 0. The GNSS package defaults are
            // applied after this, so they see the full LBS settings.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                // LTE-LPP QoS: RRLP QoS
                //--------------------------

                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), //For indoor
                                                                //--------------------------

                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null, // No bounds there APC 13.3-12_B
                MinimumResidual = null, // No bounds there APC 13.3-12_B
                                        //--------------------------
                                        //	SIGMA LIMITS
                                        //--------------------------
                SigmaLimitsHorizontalAccuracy =
                    new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.X0, 50.0, 67.0),
                        new SigmaXitem(XSigma.X0, 100.0, 95.0),
                    },
                NumberOfIterations = 0,
            };

            //Apply gnss packages 
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
