/*
 * Defines one LBS signaling test case that runs a GNSS positioning test over an LTE cell and an NR
 * cell deployed as option 3, with the MSB method and the LPP protocol. The constructor fills the
 * metadata that identifies the test case and decides its visibility. ConfigureTestplanEditor
 * limits what the testplan editor can offer: cell count, bands, bandwidths and the environmental,
 * positioning and protocol enum loops. InitializeSettings builds the settings in a fixed order
 * (cells, network, subtests, LBS container, two GNSS scenarios, active-scenario timing, limits)
 * and finally passes the LBS container to LbsContainerGnssSupport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// Sealed test case. The class supplies metadata, testplan restrictions and settings values,
    /// and the rest of its behaviour comes from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62152 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62152()
        {
            // The same GUID is stored as TestcaseId and used for the release lookup behind
            // IsVisible, so changing it changes both the identity and the visibility of the test
            // case.
            var testcaseId = new Guid("9DE51BA3-BFF5-4191-AB60-6D8824404A1A");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a malformed build version makes the constructor
            // fail. RadioAccessTechnologies lists Lte and Nr, matching the two cells configured
            // below.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "62152",
                            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                            TestcaseDescription = "AGPS_O3x_1 LTE NR MSB LPP CP",
                            TestcaseId = testcaseId,
                            RadioAccessTechnologies = "Lte,Nr",
                            RsProductInformation = Products.KN501,
                            SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Overrides the base metadata with a settable property that the constructor assigns.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every later statement calls into the configurator.
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // Two cells are set up. Index 0 is treated as the LTE cell and index 1 as the NR cell,
            // the same order as the CellSettings array in InitializeSettings.
            var scenario = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            // The LTE cell is fixed at 20 MHz, both as its bandwidth and as its preferred or
            // maximum bandwidth, and only LTE band Fdd2 passes the filter.
            scenario.SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd2);
            // The NR cell is fixed at 60 MHz, and only band N41 passes the filter.
            scenario.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz60)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz60)
                .FilterBands(x => x == NrBand.N41);

            // When R&D availability is reported, the Rnd view of each cell opens all bandwidths
            // and low/mid/high channel types. It repeats the same band filter, so even in that
            // view the bands stay Fdd2 and N41.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0)
                    .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd2);
                scenario.SetupNrCell(1)
                    .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N41);
            }

            // Each enum loop is filtered to a single value (Nn, Msb, Lpp). The first two call
            // Rnd.All(), while the protocol loop's Rnd branch keeps the Lpp-only filter.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msb).Rnd.All();
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
            }

        /// <summary>
        /// Order matters here. CellSettings must be assigned before SubTests, which reads it. Both
        /// GNSS scenarios must be inserted before ActiveScenario and GetActiveScenario are used.
        /// The default container initialization runs last, on the completed LbsSettings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Lbs Conformance Settings
                //Details description see LbsConformanceContainer and testcase description
                base.Settings.CellSettings = new ICellSettingsCommon[]
                {
                    // LTE
                    new LteCellSettings
                    {
                        // Both cells use PhysicalCellId 0, SISO antennas both ways and -85 dBm
                        // downlink power.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,                                    // Optional is used inside testsequence
                        DownlinkPower = -85.0.dBm()                         // Optional can be overwritten within the testsequence 
                    },
                    // NR
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,                                   // Optional is used inside testsequence
                        DownlinkPower = -85.0.dBm()                         // Optional can be overwritten within the testsequence 
                    }
                };

                // Network Settings
                base.Settings.NetworkSettings = new NetworkSettingsContainer
                {
                    // details see class
                    DeploymentOption = NetworkArchitectureDeployment.Option3,
                    EpsFallBack = false                                         // not needed in option 3
                };

                // Test  parameter
                base.Settings.SubTests = new[] // keep only one, if you need only one test subclause
                {
                    new SubTestContainer
                    {
                        // just add chatacteristics and bands for every tiemstep on which the DUT needs to camp on.
                        TimeSteps = new []
                        {
                            new TimeStepSettings
                            {
                                // The single time step reuses the cell settings. Cast throws
                                // InvalidCastException if either element is not a
                                // TimeStepCellSettings. ToArray builds a new array whose elements
                                // are the same cell objects.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() // convert base container
                            }
                        }
                    }
                };

                // Testplan Parameter for the LBS
                base.Settings.LbsSettings = new LbsSettingsContainer
                {
                    //ReferenceLocation is used for TestCase 3Gpp MSA and uses this as the central location
                    ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),

                    //Testing Mode LBS E911
                    SignalingTransport= SignalingTransportMethod.ControlPlane,

                    //Optional Testing
                    AngleFormat                 = PositionAngleFormat.SignedDecimal,  // [PositionAngleFormat] UnsignedDecimal, SignedDecimal, OnlyUnsigned, OnlySigned, Degree, CheckUncertaintyDependency
                };
                //subtest 7.2.1.1.1 no scenario
                {
                    // Scenario 1 for subclause 7 subtest 1 is taken as a writeable copy. If the
                    // copy is not an IGnssTestScenario, the as-cast yields null and the
                    // SatellitesCollection access fails.
                    var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.
                         CreateWriteableCopy() as IGnssTestScenario;
                    var svc = scenario.SatellitesCollection;
                    // All satellites are deactivated first. The eight listed GPS satellites (1, 4,
                    // 11, 17, 19, 20, 23, 28) then each get -130 power and IsSimulated set to
                    // true.
                    svc.DeactivateAllSatellites();
                    var svid1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                    svc.SetSatellitePower(svid1, new PowerLog(-130));
                    svc[svid1].IsSimulated = true;
                    var svid4 = new SpaceVehicleId(GnssStandard.Gps, 4);
                    svc.SetSatellitePower(svid4, new PowerLog(-130));
                    svc[svid4].IsSimulated = true;
                    var svid11 = new SpaceVehicleId(GnssStandard.Gps, 11);
                    svc.SetSatellitePower(svid11, new PowerLog(-130));
                    svc[svid11].IsSimulated = true;
                    var svid17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                    svc.SetSatellitePower(svid17, new PowerLog(-130));
                    svc[svid17].IsSimulated = true;
                    var svid19 = new SpaceVehicleId(GnssStandard.Gps, 19);
                    svc.SetSatellitePower(svid19, new PowerLog(-130));
                    svc[svid19].IsSimulated = true;
                    var svid20 = new SpaceVehicleId(GnssStandard.Gps, 20);
                    svc.SetSatellitePower(svid20, new PowerLog(-130));
                    svc[svid20].IsSimulated = true;
                    var svid23 = new SpaceVehicleId(GnssStandard.Gps, 23);
                    svc.SetSatellitePower(svid23, new PowerLog(-130));
                    svc[svid23].IsSimulated = true;
                    var svid28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                    svc.SetSatellitePower(svid28, new PowerLog(-130));
                    svc[svid28].IsSimulated = true;
                    // Stored at index 0. GetTestScenario(0) later supplies the reference location.
                    Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
                }
                //subtest 7.2.1.1.1 for SBAS
                {
                    // Scenario 2 follows the same pattern with GPS satellites 1, 7, 8, 15, 17, 26,
                    // 27 and 28, all at -130. Satellites 1, 17 and 28 also appear in the first
                    // scenario.
                    var scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.
                         CreateWriteableCopy() as IGnssTestScenario;
                    var svc = scenario.SatellitesCollection;
                    svc.DeactivateAllSatellites();
                    var svid1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                    svc.SetSatellitePower(svid1, new PowerLog(-130));
                    svc[svid1].IsSimulated = true;
                    var svid7 = new SpaceVehicleId(GnssStandard.Gps, 7);
                    svc.SetSatellitePower(svid7, new PowerLog(-130));
                    svc[svid7].IsSimulated = true;
                    var svid8 = new SpaceVehicleId(GnssStandard.Gps, 8);
                    svc.SetSatellitePower(svid8, new PowerLog(-130));
                    svc[svid8].IsSimulated = true;
                    var svid15 = new SpaceVehicleId(GnssStandard.Gps, 15);
                    svc.SetSatellitePower(svid15, new PowerLog(-130));
                    svc[svid15].IsSimulated = true;
                    var svid17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                    svc.SetSatellitePower(svid17, new PowerLog(-130));
                    svc[svid17].IsSimulated = true;
                    var svid26 = new SpaceVehicleId(GnssStandard.Gps, 26);
                    svc.SetSatellitePower(svid26, new PowerLog(-130));
                    svc[svid26].IsSimulated = true;
                    var svid27 = new SpaceVehicleId(GnssStandard.Gps, 27);
                    svc.SetSatellitePower(svid27, new PowerLog(-130));
                    svc[svid27].IsSimulated = true;
                    var svid28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                    svc.SetSatellitePower(svid28, new PowerLog(-130));
                    svc[svid28].IsSimulated = true;
                    // Stored at index 1, which is the index made active just below.
                    Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
                }

                // Selecting index 1 makes the second scenario the source of the start date and
                // time of day.
                Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
                var scenarioLbs = Settings.LbsSettings.GnssSettings.GetActiveScenario();
                Settings.LbsSettings.GnssSettings.TestEnable = true;
                Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
                Settings.LbsSettings.MeasurementSettings.ScenarioDateTime    = scenarioLbs.NominalStartTime;
                // Reduces GPS time of week to seconds within the day. For example, 200000 s minus
                // 2 × 86400 leaves 27200 s, which is 07:33:20.
                Settings.LbsSettings.MeasurementSettings.TimeOfDay           = TimeSpan.FromSeconds(scenarioLbs.NominalStartTime.GpsTimeOfWeek % 86400);
                Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
                // Replaces the 0/0/0 placeholder from the container initializer with the default
                // reference position of scenario 0, not the active scenario 1.
                Settings.LbsSettings.ReferenceLocation                       = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
                Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD           = TimeSpan.FromMilliseconds(1800);
                Settings.LbsSettings.MeasurementSettings.TimeJump4ToD                = TimeSpan.FromSeconds(120);
                // Horizontal accuracy 10 and response time 20 s are the LPP QoS values sent in the
                // request. The pass/fail limits are set separately in LbsLimitsContainer.
                Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie                 = 10;
                Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe                       = TimeSpan.FromSeconds(20);
                Settings.LbsSettings.MeasurementSettings.TimeAssistanceType                         = GnssTimeAssistanceType.ReceiveAsNeeded;
                Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency                      = EtcResetSendingFrequencyType.EveryReceivedAssistanceWithReset;
                Settings.LbsSettings.MeasurementSettings.ReportingConfiguration                     = LbsReportingConfiguration.SingleShot;
                // Sigma evaluation is switched off. The sigma limits list in the limits container
                // is still filled.
                Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation                         = false;
                // Altitude is bounded to 0–500 m, and any random location may be offset up to 3000
                // m from the reference position.
                Settings.LbsSettings.GnssSettings.MinOverSeaLevel                            = 0.0.Meters();
                Settings.LbsSettings.GnssSettings.MaxOverSeaLevel                            = 500.0.Meters();
                Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition       = 3000.0.Meters();
                Settings.LbsSettings.GnssSettings.TestCase3Gpp                               = Gnss3GppTestCase.Case1DefaultMethod;

                // The pass limits are a 20.3 s response time, 20 s requested plus 0.3 s, and 31.3
                // m horizontal accuracy. Zero minimum residuals and null residual bounds leave the
                // residual checks unset.
                Settings.LbsbsLimitsSettings = new LbsLimitsContainer
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                    HorizontalAccuracy = Length.FromMeters(31.3),
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.OneSigma, 50, 67),
                        new SigmaXitem(XSigma.OneSigma, 100, 95)
                    },
                    NumberOfIterations = 0,
                };
                // Called last, so that it receives the LbsSettings container with every value
                // above already assigned.
                LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
