/*
 * Defines one LBS GNSS signaling testcase on an LTE plus NR cell pair. The constructor fills the
 * metadata, ConfigureTestplanEditor narrows the cells, bands, RF conditions, positioning methods
 * and protocol the plan editor offers, and InitializeSettings fills Settings. InitializeSettings
 * runs in a fixed order: cells first, because the single time step reuses them, then network and
 * subtests, then the LBS container with its edited GNSS scenario. The scenario's start time then
 * feeds the measurement clock, limits follow, and a default-container helper runs last.
 */
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501;

public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61417 : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61417()
    {
        // Kept in a local so that TestcaseId and the release visibility lookup use the same Guid.
        var testcaseId = new Guid("73132074-526D-4FA5-8023-FFE2BDB48873");
        Metadata = new TestMetadata
        {
            TestcaseNumber = "61417",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "Sec 13.7-1 Moving scenario_1",
            TestcaseId = testcaseId,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KN501,
            SpecificationData = Specifications.DRANONO_LBS_Spec_1,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = false
        };
    }

    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Rejects a null configurator before any cell or loop setup happens.
        if (configurator == null)
        {
            throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
        }

        // Builds a two-cell scenario with EN-DC set up using the arguments 1u and 1u. Index 0 is
        // the LTE cell and index 1 is the NR cell, matching the order of CellSettings in
        // InitializeSettings.
        var cellscenario = configurator.SetupCellScenario(2)
            .SetupEnDc(1u, 1u);
        cellscenario.SetupLteCell(0) // PCell
            .SetBandwidth(ChannelBandwidth.MHz20)
            .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
            .FilterBands(x => x == LteBand.Fdd2);

        cellscenario.SetupNrCell(1) // Content
            .SetBandwidth(NrChannelBandwidth.MHz100)
            .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz100)
            .FilterBands(x => x == NrBand.N41);

        // When R&D availability is reported, both cells get every bandwidth and low, mid and high
        // channel types. The band filters are repeated, so the offered bands stay LTE Fdd2 and NR
        // N41.
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cellscenario.SetupLteCell(0) // PCell
                .Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd2);

            cellscenario.SetupNrCell(1) // Content
                .Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N41);
        }

        // RFConditions
        configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn)
            .Rnd.All();

        // Subtests
        configurator.EnumLoop<GnssPositioningMethod>()
            .Filter(x => x is GnssPositioningMethod.MsBased or GnssPositioningMethod.MsAssisted)
            .Rnd.All();

        // SignalingType
        configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x is SignalingProtocolType.Lpp)
            .Rnd
            .Filter(x => x is SignalingProtocolType.Lpp);
    }

    protected override void InitializeSettings()
    {
        // Short alias; every assignment below writes into the shared Settings object.
        var user = Settings;
        // Order matters: the LTE entry lines up with cell index 0 and the NR entry with index 1.
        // Both use PCI 0, SISO in each direction, no noise and -85 dBm downlink.
        user.CellSettings = [
                // main cell 
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                // content cell
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }];

        // Deployment option 3 with EPS fallback disabled, in line with the EN-DC cell scenario
        // above.
        user.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };
        // One subtest holding one time step, so the whole run uses a single cell configuration.
        user.SubTests = [new SubTestContainer
        {
            TimeSteps = [
                new TimeStepSettings
                {
                    // Cast requires every cell settings object to be a TimeStepCellSettings;
                    // otherwise ToArray throws an InvalidCastException here.
                    Timeout = TimeSpan.FromSeconds(60),
                    Cells = user.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                }
            ]
        }];

        // LBS Settings
        user.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
            SignalingTransport = SignalingTransportMethod.RrcTransparentTransfer,
            AngleFormat = PositionAngleFormat.Resolution25
        };

        #region Spec.Spectre.LBS - ID: 61417
        // Every satellite edit below is made on the copy returned by CreateWriteableCopy.
        var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1.CreateWriteableCopy();
        SatelliteCollection satellites = scenario.SatellitesCollection;
        // Clears every satellite first, so only the five GPS vehicles set below are active.
        satellites.DeactivateAllSatellites();

        // Vehicles 7, 8, 17, 27 and 28 each get -130 power and are marked simulated.
        var satelliteGps07 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 7, prn: -1);
        satellites.SetSatellitePower(satelliteGps07, new PowerLog(-130));
        satellites[satelliteGps07].IsSimulated = true;

        var satelliteGps08 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 8, prn: -1);
        satellites.SetSatellitePower(satelliteGps08, new PowerLog(-130));
        satellites[satelliteGps08].IsSimulated = true;

        var satelliteGps17 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 17, prn: -1);
        satellites.SetSatellitePower(satelliteGps17, new PowerLog(-130));
        satellites[satelliteGps17].IsSimulated = true;

        var satelliteGps27 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 27, prn: -1);
        satellites.SetSatellitePower(satelliteGps27, new PowerLog(-130));
        satellites[satelliteGps27].IsSimulated = true;

        var satelliteGps28 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 28, prn: -1);
        satellites.SetSatellitePower(satelliteGps28, new PowerLog(-130));
        satellites[satelliteGps28].IsSimulated = true;

        // The edited copy is inserted at index 0, while ActiveScenario is set to 1.
        user.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
        user.LbsSettings.GnssSettings.ActiveScenario = 1;
        // Whatever scenario index 1 selects supplies the start time used just below.
        IGnssTestScenario testScenario = user.LbsSettings.GnssSettings.GetActiveScenario();
        user.LbsSettings.GnssSettings.TestEnable = true;
        user.LbsSettings.GnssSettings.TestType = GnssTestType.Perf;
        
        user.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
        // Converts the time of week to a time of day. For example, 200000 s of week gives 200000 -
        // 2 × 86400 = 27200 s, which is 07:33:20.
        user.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        user.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
        // Replaces the zero reference location set in the initializer with the default position of
        // the scenario at index 0.
        user.LbsSettings.ReferenceLocation = user.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

        user.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

        // GNSS
        user.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
        user.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        user.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);

        user.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TaPosition;
        user.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.F30s;
        user.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
        // The moving scenario is measured for 900 s, and a fix response may take up to 240 s.
        user.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
        user.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
        // LPP reports are requested without an amount limit, every 2 seconds.
        user.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2 );

        // Random test locations stay between 0 and 500 m altitude and within 3000 m of the
        // reference position.
        user.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
        user.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
        user.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
        user.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MovingScnAccT;
        #endregion


        // Pass limits: a 2.5 s response time, 101.3 m horizontal accuracy and two sigma items. The
        // residual count is zero, both residual bounds are null and iterations are zero.
        user.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
            {
                new SigmaXitem(XSigma.Sigma1, 50, 67),
                new SigmaXitem(XSigma.Sigma1, 100, 95)
            },
            NumberOfIterations = 0
        };


        // Runs only after every LBS setting above is assigned, so it sees the final container
        // contents.
        LbsContainerGnssSupport.InitializeDefaultContianer(user.LbsSettings);
    }
}
