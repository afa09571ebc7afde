using System;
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

// ReSharper disable once CheckNamespace
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503;

/// <summary>
/// Container class for metadata of this specific dummy Gps assistance data transfer testcase
/// </summary>
public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62795 : LbsGnssSignalingTestcaseBase
{
    /// <summary>
    /// Constructor for LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62795
    /// </summary>
    public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62795()
    {
        // The same ID is passed to the release check below, so the test is visible only if this ID
        // is listed in the release definition.
        var testcaseId = new Guid($"EE49D25C-B6F2-4EDF-BC4D-68AA2F8A073C");
        Metadata = new TestMetadata
        {
            TestcaseNumber = "62795",
            TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
            TestcaseDescription = $"AGPS_EPSFB_MSB_Moving Scenario (N71 - B2)",
            TestcaseId = testcaseId,
            RadioAccessTechnologies = "Nr,Lte",
            RsProductInformation = Products.KN503,
            SpecificationData = Specification.Specifications.DRANONO_LBS_Spec_1,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
            IsVisibleWhenLicenseMissing = false
        };
    }

    /// <inheritdoc />
    public override ITestMetadata Metadata { get; set; }

    /// <inheritdoc />
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // A null configurator is rejected before any cell or loop is set up.
        if (configurator == null)
        {
            throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
        }

        // The scenario holds two cells: index 0 is NR on band N71 and index 1 is LTE on FDD band
        // 2.
        var cellScenarioConfigurator = configurator.SetupCellScenario(2);

        cellScenarioConfigurator.SetupNrCell(0)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => x == NrBand.N71);

        cellScenarioConfigurator.SetupLteCell(1)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
            .FilterBands(x => x == LteBand.Fdd2);

        // The R&D variants are set up only when that availability check passes, and they keep the
        // same N71 and Fdd2 band filters.
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cellScenarioConfigurator.SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N71);

            cellScenarioConfigurator.SetupLteCell(1).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd2);
        }

        // Only the Nn environmental condition is offered.
        configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn)
            .Rnd.All();

        // Only the Standalone positioning method is offered.
        configurator.EnumLoop<GnssPositioningMethod>()
         .Filter(x => x == GnssPositioningMethod.Standalone)
         .Rnd.All();

        // User plane is the only protocol, both in the normal filter and in the R&D filter.
        configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.UserPlane)
            .Rnd
            .Filter(x => x == SignalingProtocolType.UserPlane);
    }

    /// <inheritdoc />
    protected override void InitializeSettings()
    {
        // The NR cell is listed first and the LTE cell second, matching cell indexes 0 and 1 in
        // the cell scenario set up in ConfigureTestplanEditor.
        Settings.CellSettings = new ICellSettingsCommon[]
        {
            new NrCellSettings
            {
                // Both cells use physical cell ID 0 and a downlink power of -85 dBm, with SISO
                // antennas and no noise.
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85d.dBm(),
            },
            new LteCellSettings
            {
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85d.dBm(),
            },
        };

        // Deployment option 2 with EPS fallback set gives a standalone NR cell that falls back to
        // the LTE cell.
        Settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option2,
            EpsFallBack = true,
        };

        Settings.SubTests = new[]
        {
            new SubTestContainer
            {
                TimeSteps = new TimeStepSettings[]
                {
                    new TimeStepSettings
                    {
                        // The time step reuses the cell settings array directly, so each entry
                        // must also be a TimeStepCellSettings or the Cast call throws
                        // InvalidCastException.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                    },
                },
            },
        };

        Settings.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(latitude: 0, longitude: 0, altitude: new Length(0)),
            SignalingTransport = SignalingTransportMethod.Unspecified,
            AngleFormat = PositionAngleFormat.DecimalDegree
        };

        // The predefined scenario is turned into a writeable copy before editing, so the satellite
        // changes below stay in this test and do not alter the shared template.
        var settings = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1.CreateWriteableCopy();
        var coll = settings.SatellitesCollection;

        // Every satellite is switched off first, so only the five GPS vehicles added below are
        // simulated, whatever the template had active.
        coll.DeactivateAllSatellites();

        var sat1 = new SpaceVehicleId(GnssStandard.Gps, 7);
        // Each selected GPS satellite gets the same power of -130, and the template is the same
        // for all five.
        coll.SetSatellitePower(sat1, new PowerLog(-130));
        coll[sat1].IsSimulated = true;

        var sat2 = new SpaceVehicleId(GnssStandard.Gps, 8);
        coll.SetSatellitePower(sat2, new PowerLog(-130));
        coll[sat2].IsSimulated = true;

        var sat3 = new SpaceVehicleId(GnssStandard.Gps, 17);
        coll.SetSatellitePower(sat3, new PowerLog(-130));
        coll[sat3].IsSimulated = true;

        var sat4 = new SpaceVehicleId(GnssStandard.Gps, 27);
        coll.SetSatellitePower(sat4, new PowerLog(-130));
        coll[sat4].IsSimulated = true;

        var sat5 = new SpaceVehicleId(GnssStandard.Gps, 28);
        coll.SetSatellitePower(sat5, new PowerLog(-130));
        coll[sat5].IsSimulated = true;

        // insert test setting object at first position:
        Settings.LbsSettings.GnssSettings.InsertTestScenario(0, settings);

        // (Enable use of used Emergency Call)
        Settings.Common.UseEmergencyCall = true;

        // Currently it is not possible to deactivate the Emergency Call MT-LR Configuration Settings for LCS Reports to Application Layer.
        Settings.Common.IsEmergencyCallMandatory = true;

        // For LbsOnGnss scenario simulation it must selected the active scenario
        Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        // This has to come after ActiveScenario is set, because it reads whichever scenario is
        // active at the time of the call.
        var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

        // Enable LBS / GNSS tests:
        // Position Method: GNSS
        // Test Type: LBS_ON_GNSS
        // Test Case: GNSS_TC_EUTRA_PERFORMANCE_TS_550_VOICE_SCENARIO_5_SUBCLAUSE_7_SUBTEST_1
        // Position Methods: GNSS_ONLY
        Settings.LbsSettings.GnssSettings.TestEnable = true;
        // The LbsOnGnss type runs the test through the LBS-on-GNSS back end.
        Settings.LbsSettings.GnssSettings.TestType = GnssTestType.LbsOnGnss;

        // for Test GNSS_TC_EUTRA_PERFORMANCE_TS_550_VOICE_SCENARIO_5_SUBCLAUSE_7_SUBTEST_1 the measurement date/time must be set manually.
        Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
        // GPS time of week counts seconds from the start of the week, so the remainder after
        // dividing by 86400 is the seconds into the current day; for example 90000 s of week gives
        // 3600 s, one hour past midnight.
        Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        // The scenario start is taken as system time zero.
        Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
        // The reference location set in LbsSettings above is replaced here with the default
        // reference position of the scenario inserted at index 0.
        Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

        // Allowed maximum offset The maximum offset in number of seconds. Default value is 1.8 seconds.
        Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

        /* must be set*/
        Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // replaces csv line:"LCS-SS → ToD Time Jump [s], 120"
        // The limits below check fixes against 101.3 m and 2.5 s, which are looser than the 19 m
        // and 2 s requested here in the QoS.
        Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // replaces csv line:"QoS Horizontal accuracy [m], 19"
        // The QoS response time of 2 s is different from the 240 s timeout for a fix response set
        // further down.
        Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2); // replaces csv line:"QoS Response time, 2s"

        // Time assistance requests are never answered.
        Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Denied; // replaces csv line:"Time Assist Req, Don't send"
        // Satellite assistance data is sent on every second request.
        Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every2ndRd; // replaces csv line:"AD for SVs, Every 2nd request"
        Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true; // replaces csv line:"Accuracy calculation with, Sigma-x Accuracy Evaluation"
        // A moving scenario measures for 900 s; at one report every 2 s, that gives up to 450
        // reports.
        Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900); // replaces csv line:"[CMW] Measurement Duration, 900 [s] (Only needed for Moving Scenario)"
        // A fix response that takes longer than 240 s times out.
        Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240); // replaces csv line:"Max. Response Time LbsOnGnss, 240 sec"

        // Reporting Amount: Infinite
        // Reporting Interval: 2s
        Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(
            LbsReportingAmountLpp.Infinite,
            LbsReportingIntervalLpp.Seconds2);

        // Sea Level offset: 0
        // Offset Distance:
        //     Minimum: 0
        //     Maximum: 500
        // Location Uncertainty Distance: 3000
        // All are default
        Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
        // The existing comment above gives 500 as the maximum offset distance, but this value is
        // the maximum height above sea level.
        Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
        // The random offset from the reference position can be at most 3000 m.
        Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

        // 3GPP Test Case ID: 3GPP_TS_36_509_Case_6
        Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AgpsTs_36_509_Case_6;

        // Used for limit calculations
        Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new()
            {
                // 67% of all fixes < 50m
                new SigmaXitem(XSigma.Zero, 50, 67),

                // 95% of all fixes < 100m
                new SigmaXitem(XSigma.Zero, 100, 95),
            },
            NumberOfIterations = 30
        };

        // Initialize GNSS and CDMA/1xRTT parameters with default settings
        // Test 'GPS: A-GPS (EPS Control Plane Service)' uses LBS-GNSS back-end, so the following line is needed in all cases.
        LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
}
