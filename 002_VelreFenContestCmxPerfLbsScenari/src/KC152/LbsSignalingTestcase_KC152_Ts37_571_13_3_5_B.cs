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

using Semver;

using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152;

/// <summary>
/// Class for signalling testcase KC152 3GPP TS 37.571-1 13.3-5_B A-GPS & A-GLO Nominal
/// </summary>
public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_5_B
    : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KC152_Ts37_571_13_3_5_B()
    {
        // The same id is used both as TestcaseId and for the release visibility check, so the two
        // stay in step.
        var testcaseId = new Guid("1BC854ED-ABA0-471E-95AB-CD69C9552D89");
        Metadata = new TestMetadata()
        {
            TestcaseNumber = "13.3-5_B",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS & A-GLO Nominal Accuracy SA FR1 Cplane",
            TestcaseId = testcaseId,
            RadioAccessTechnologies = "Nr",
            RsProductInformation = Products.KC152,
            SpecificationData = Specification.Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true // Show test case disabled in GUI instead of removing it
        };
    }

    /// <summary>
    /// The constructor replaces this value with this test case's metadata.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// Configuration of the testplan editor.
    /// </summary>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // A null configurator is rejected before any scenario or loop is set up.
        if (null== configurator)
        {
            throw new ArgumentNullException(nameof(configurator),@"configurator is null in ConfigureTestplanEditor");
        }

        ICellScenarioConfigurator cellScenarioConfigurator= configurator.SetupCellScenario(1);
        // Only FR1 bands are offered, and NrBand.None is filtered out because it is not a real
        // band.
        cellScenarioConfigurator
            .SetupNrCell(0)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x)
                                                     && x != NrBand.None);

        // Defining RND for cell setting, if RND product is available
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            // This block runs only when an RnD product is available. It turns on all bandwidths
            // and the low, mid and high channels for cell 0.
            cellScenarioConfigurator
                .SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
        }
        // RND value taken from  GFV HC Excel KC152_LbsUeTestcase_TS_37_571_1_13.3.5_B_ClFR1SA_V1.1.xlsx
        // 7th Screenshot: "RND Environment"
        configurator
            .EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
            .Rnd
            .All();

        //loop configuration for all GNSS positioning methods
        configurator
            .EnumLoop <GnssPositioningMethod>()
            .Filter(x => x == GnssPositioningMethod.UeBasedAGps || x == GnssPositioningMethod.UeBasedAGlonass)
            .Rnd
            .All();

        //Filtering SignalingProtocolType to only use ControlPlane
        configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.ControlPlane)
            .Rnd.Filter(x => x == SignalingProtocolType.ControlPlane);
    }

    /// <summary>
    /// Two scenarios are built here: the one at index 0 gives the reference location, and the one
    /// at index 1 is active and gives the start time.
    /// </summary>
    protected override void InitializeSettings()
    {
        // There is one NR cell with SISO in both directions, noise turned off and -85 dBm
        // downlink. Index 0 here matches SetupNrCell(0) in the editor configuration.
        Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };

        // Option2 is the standalone deployment this test is defined for, and EPS fallback is kept
        // off.
        Settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option2,
            EpsFallBack = false
        };

        //Copy all cell Settings at the beginning of the NetworkSettings.CellSettings to SubTest setting. SubTests should not be setup and is not used by IUTC/LBS
        Settings.SubTests = new SubTestContainer[]
        {
            new SubTestContainer
            {
                TimeSteps = new[]
                {
                    new TimeStepSettings
                    {
                        // There is one sub test with a single 60 s time step. Its cells are the
                        // cell settings above, cast to TimeStepCellSettings, so each entry in
                        // CellSettings must be of that type or the cast throws when this runs.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            }
        };

        // The zero reference location here is only a placeholder until it is overwritten from
        // scenario 0 further down.
        Settings.LbsSettings = new LbsSettingsContainer()
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
            SignalingTransport = SignalingTransportMethod.Lpp,
            AngleFormat = PositionAngleFormat.Degrees,
        };

        // Configure GNSS settings according to NPL 37.571-1, section 13.3.5_B Conformance Test A-GPS & A-GLO Nominal
        //---------------------Configuration of Scenario 1----------------------------

        //according to LUT DD GPS antenna power=-128.5dBW, GLONASS antenna power=-131dBW according to Table 13.3.5-1. The received antenna Gain of all antenna 4dB(255 deg):(NMEA: $GPRRE)
        //The power of the Gnss satellites is normaly transmitted in Formated NMEA $GPRRE sentorce which is not available so taken direct from LUT GNS directory

        Technologies.Lbs.IGnssTestScenario scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
        SatelliteCollection VesselID_Scenario1 = scenario1.SatellitesCollection;

        // Every satellite is deactivated first, so only the six added below are simulated. Without
        // this, satellites from the base scenario would stay on and change the constellation the
        // accuracy limits apply to.
        VesselID_Scenario1.DeactivateAllSatellites();

        //Following Sv added according to 37-571-1, S.13.3.5_B Conformance Test A-GPS & A-GLO Nominal, Table.13.3.5-1 2.as GPS Vessels and same satellite power are used from existing LUT DD
        SpaceVehicleId VesselIDGPS_SV20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
        // Power is set before IsSimulated is turned on, and the indexer lookup that follows uses
        // the same id the power was set for. GPS vehicles use -128.5 and GLONASS vehicles use
        // -131, per the table cited above.
        VesselID_Scenario1.SetSatellitePower(VesselIDGPS_SV20, new PowerLog(-128.5));
        VesselID_Scenario1[VesselIDGPS_SV20].IsSimulated = true;

        SpaceVehicleId VesselIDGPS_SV28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
        VesselID_Scenario1.SetSatellitePower(VesselIDGPS_SV28, new PowerLog(-128.5));
        VesselID_Scenario1[VesselIDGPS_SV28].IsSimulated = true;

        SpaceVehicleId VesselIDGPS_SV32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
        VesselID_Scenario1.SetSatellitePower(VesselIDGPS_SV32, new PowerLog(-128.5));
        VesselID_Scenario1[VesselIDGPS_SV32].IsSimulated = true;

        //Following Sv added according to 37-571-1, S.13.3.5_B Conformance Test A-GPS & A-GLO Nominal, Table.13.3.5-1 2.as GLONASS Vessels and same satellite power are used from existing LUT DD
        SpaceVehicleId VesselIDGLN_SV5 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
        VesselID_Scenario1.SetSatellitePower(VesselIDGLN_SV5, new PowerLog(-131));
        VesselID_Scenario1[VesselIDGLN_SV5].IsSimulated = true;

        SpaceVehicleId VesselIDGLN_SV10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
        VesselID_Scenario1.SetSatellitePower(VesselIDGLN_SV10, new PowerLog(-131));
        VesselID_Scenario1[VesselIDGLN_SV10].IsSimulated = true;

        SpaceVehicleId VesselIDGLN_SV20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
        VesselID_Scenario1.SetSatellitePower(VesselIDGLN_SV20, new PowerLog(-131));
        VesselID_Scenario1[VesselIDGLN_SV20].IsSimulated = true;

        // Scenario 1 goes in at index 0 and scenario 2 at index 1. ActiveScenario and
        // GetTestScenario(0) below depend on this order.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);
        //---------------------END OF SVID final-Scenario-1----------------------------

        //-------------------------Configuration of Scenario 2 ---------------------------

        //according to LUT DD GPS antenna power=-128.5dBW, GLONASS antenna power=-131dBW according to Table 13.3.5-2. The received antenna Gain of all antenna 4dB(255 deg):(NMEA: $GPRRE)
        //The power of the Gnss satellites is normaly transmitted in Formated NMEA $GPRRE sentorce which is not available so taken direct from LUT GNS directory

        Technologies.Lbs.IGnssTestScenario scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
        SatelliteCollection VesselID_Scenario2 = scenario2.SatellitesCollection;

        // As in scenario 1, the base satellites are cleared so only the three GPS and three
        // GLONASS vehicles below stay active.
        VesselID_Scenario2.DeactivateAllSatellites();

        //Following Sv added according to 37-571-1, S.13.3.5_B Conformance Test A-GPS & A-GLO Nominal, Table.13.3.5-2 2.as GPS Vessels and same satellite power are used from existing LUT DD
        SpaceVehicleId VesselIDGPS_SV01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGPS_SV01, new PowerLog(-128.5));
        VesselID_Scenario2[VesselIDGPS_SV01].IsSimulated = true;

        SpaceVehicleId VesselIDGPS_SV08 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGPS_SV08, new PowerLog(-128.5));
        VesselID_Scenario2[VesselIDGPS_SV08].IsSimulated = true;

        SpaceVehicleId VesselIDGPS_SV26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGPS_SV26, new PowerLog(-128.5));
        VesselID_Scenario2[VesselIDGPS_SV26].IsSimulated = true;

        //Following Sv added according to 37-571-1, S.13.3.5_B Conformance Test A-GPS & A-GLO Nominal, Table.13.3.5-2 2.as GLONASS Vessels and same satellite power are used from existing LUT DD
        SpaceVehicleId VesselIDGLN_SV8 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGLN_SV8, new PowerLog(-131));
        VesselID_Scenario2[VesselIDGLN_SV8].IsSimulated = true;

        VesselIDGLN_SV10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGLN_SV10, new PowerLog(-131));
        VesselID_Scenario2[VesselIDGLN_SV10].IsSimulated = true;

        VesselIDGLN_SV20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
        VesselID_Scenario2.SetSatellitePower(VesselIDGLN_SV20, new PowerLog(-131));
        VesselID_Scenario2[VesselIDGLN_SV20].IsSimulated = true;

        // Index 1 is the index that ActiveScenario is set to just below.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
        //---------------------END OF SVID Scenario-2----------------------------

        Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        // The active scenario has to be read after ActiveScenario is set to 1, so the start time
        // and time of day below come from scenario 2, not scenario 1.
        IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
        Settings.LbsSettings.GnssSettings.TestEnable = true;
        Settings.LbsSettings.GnssSettings.TestType = GnssTestType.GnssTestPerformance;

        Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
        // GpsTimeOfWeek counts seconds from the start of the GPS week, so taking it modulo 86400
        // leaves the seconds since midnight of that day. For example, 100000 s into the week gives
        // 13600 s, which is 03:46:40.
        Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
        Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
        // The reference location is taken from the scenario at index 0, not from the active one.
        // This replaces the zero location given when LbsSettings was created.
        Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

        // This is the largest allowed time of day offset (1800 ms), and the time jump is 120 s.
        Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

        /// 3GPP TS 37.571-1_clauseSection_4_2_3_QoS
        Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 0x6;
        // The 20 s response time requested from the UE sits just below the 20.3 s
        // ResponseTimeLimit in the limits container.
        Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); // Set according LTE and NR recommendation TS37_571_1 Table 14.1.4-3: Recommended setting for LppRequestLocationInformation.
        Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ExtendedTimeAssistance;
        Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FrequentEtcResetting;
        Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        // Sigma evaluation is turned off here, yet sigma limits are still filled in below. The
        // residual limits are left null.
        Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // The random location must stay within 0 to 500 m above sea level and no more than 3000 m
        // from the reference position.
        Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
        Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
        Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
        // 3GPP_TS_36_355_8byte_SV_ID_list
        Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case3;

        //Createria for checking KPIs for Test case 13.3-5_B Table 13.3.5-3: KPIs stored as Values at the end # Section - 13.3.5_B Conformance Test A-GPS Nominal, + A-GLO Nominal
        Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            //In Note of Table 13.3.5-3 that is: To be recorded. The responseTime limit specified for A-GPS and A-GLO does not apply to this Test. This limit should be recorded for later statistical evaluations and potential updates of the test requirements in a future release.
            //Recommended settings for LppRequestLocationInformation according LTE and NR 3GPP TS 37.571-1_v17.1.0 Table : 14.1.4-3:recommended setting for LppRequestLocationInformation

            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

            HorizontalAccuracy = Length.FromMeters(16.3),

            MinimumNumberOfResiduals = 0,
            // For the sigma based evaluation the maximum/minimum residuals are not used which will be overruled by sigma limits
            MaximumResidual = null,
            MinimumResidual = null,

            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
            {
                new SigmaXitem(XSigma.Sigma1, 50, 67),
                new SigmaXitem(XSigma.Sigma1, 100, 95),
            },

            NumberOfIterations = 0
        };

        // This runs last so the default container setup sees the finished LbsSettings, including
        // both scenarios and the measurement values.
        LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
}
