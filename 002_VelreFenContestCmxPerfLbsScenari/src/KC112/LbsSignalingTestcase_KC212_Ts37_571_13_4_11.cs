/*
 * Defines one GNSS positioning signaling test case for an EN-DC setup with an LTE anchor cell and
 * an FR2 NR cell. The constructor fills in fixed metadata. ConfigureTestplanEditor limits which
 * cells, bands, environmental conditions, positioning methods and protocols a test plan may pick.
 * InitializeSettings builds the cell, network, subtest and LBS containers, then writes two
 * GPS/GLONASS/BeiDou satellite scenarios with chosen power levels and makes the second one active.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

/// <summary>
/// Sealed test case whose behaviour comes from the LbsGnssSignalingTestcaseBase overrides below.
/// </summary>
public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_11 : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KC212_Ts37_571_13_4_11()
    {
        // The same GUID is used both as TestcaseId and for the release check, so visibility is
        // looked up under the test case's own identity.
        var testcaseIdentification = new Guid(0xFB8328BF, 0xBCE1, 0x411B, 0x9E, 0xD8, 0x2F, 0x04, 0x65, 0xED, 0xD8, 0x11);
        Metadata = new TestMetadata
        {
            TestcaseNumber = "13.4-11",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS & AGLO & A-BDS Dynamic Range EN-DC Fr2 CPlane",
            TestcaseId = testcaseIdentification,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KC212,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseIdentification),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true
        };
    }

    /// <summary>
    /// Settable metadata, assigned once in the constructor.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// Restricts the choices the test plan editor offers. A null configurator throws
    /// ArgumentNullException before any setup runs.
    /// </summary>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        if (configurator == null)
        {
            throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
        }

        // Two cells joined as EN-DC, with index 0 set up as LTE and index 1 as NR below.
        var cell = configurator.SetupCellScenario(2)
            .SetupEnDc(1, 1);
        cell.SetupLteCell(0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
        cell.SetupNrCell(1)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);
        // Extra bandwidth and low/mid/high channel choices are enabled only when R&D availability
        // is reported for this test case.
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            cell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
        }

        // The normal path offers four environmental conditions, while the Rnd path allows every
        // value.
        configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
            .Rnd.All();

        configurator.EnumLoop<GnssPositioningMethod>()
            .Filter(x => x == GnssPositioningMethod.Gnss || x == GnssPositioningMethod.GnssAgnssTied)
            .Rnd.All();

        // RrcOta is the only protocol on both the normal path and the Rnd path.
        configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.RrcOta)
            .Rnd.Filter(x => x == SignalingProtocolType.RrcOta);
    }

    /// <summary>
    /// Fills Settings in a fixed order. Cell settings must exist before the subtest copies them,
    /// and the GNSS scenarios must be inserted before the active one is read.
    /// </summary>
    protected override void InitializeSettings()
    {
        // Local alias, so every write below goes to the shared Settings container.
        var container = Settings;

        // cell settings
        container.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, no noise and -85 dBm downlink, in SISO in
                    // both directions.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

        // network settings
        container.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false,
        };

        // subtest settings
        container.SubTests = new SubTestContainer[]
            {
                new()
                {
                    // One subtest with a single 60 s time step.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

        // lbs settings
        container.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new(0.0)),
            SignalingTransport = SignalingTransportMethod.Ti,
            AngleFormat = PositionAngleFormat.Degree,
        };

        ////Scenario##1

        var gnss = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy<IGnssTestScenario>();

        // The scenario is a writeable copy, so the edits below change only this test's copy.
        var gpsConsts = gnss.SatellitesCollection;
        // All satellites in the copy are deactivated first, so the six satellites set below are
        // the ones configured.
        gpsConsts.DeactivateAllSatellites();
        // Each constellation gets one stronger and one weaker satellite. Here GPS 20 is at -128.2
        // and GPS 32 is at -146.
        var gpsPower1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
        gpsConsts.SetSatellitePower(gpsPower1, new PowerLog(-128.2));
        gpsConsts[gpsPower1].IsSimulated = true;
        var gpsPower2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
        gpsConsts.SetSatellitePower(gpsPower2, new PowerLog(-146));
        gpsConsts[gpsPower2].IsSimulated = true;
        var gloPower1 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
        gpsConsts.SetSatellitePower(gloPower1, new PowerLog(-130.7));
        gpsConsts[gloPower1].IsSimulated = true;
        var gloPower2 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
        gpsConsts.SetSatellitePower(gloPower2, new PowerLog(-146));
        gpsConsts[gloPower2].IsSimulated = true;
        var bdsPower1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
        gpsConsts.SetSatellitePower(bdsPower1, new PowerLog(-127.7));
        gpsConsts[bdsPower1].IsSimulated = true;
        var bdsPower2 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
        gpsConsts.SetSatellitePower(bdsPower2, new PowerLog(-144));
        gpsConsts[bdsPower2].IsSimulated = true;

        // Scenario 1 goes to index 0.
        container.LbsSettings.GnssSettings.InsertTestScenario(0, gnss);

        ////Scenario##2

        var gnss1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy<IGnssTestScenario>();

        // Same pattern on the second scenario template, with different satellite numbers. The
        // BeiDou strong level is -133.5 here.
        var gpsConsts1 = gnss1.SatellitesCollection;
        gpsConsts1.DeactivateAllSatellites();
        var gpsPower11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
        gpsConsts1.SetSatellitePower(gpsPower11, new PowerLog(-128.2));
        gpsConsts1[gpsPower11].IsSimulated = true;
        var gpsPower12 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
        gpsConsts1.SetSatellitePower(gpsPower12, new PowerLog(-146));
        gpsConsts1[gpsPower12].IsSimulated = true;
        var gloPower11 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
        gpsConsts1.SetSatellitePower(gloPower11, new PowerLog(-130.7));
        gpsConsts1[gloPower11].IsSimulated = true;
        var gloPower12 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
        gpsConsts1.SetSatellitePower(gloPower12, new PowerLog(-146));
        gpsConsts1[gloPower12].IsSimulated = true;
        var bdsPower11 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
        gpsConsts1.SetSatellitePower(bdsPower11, new PowerLog(-133.5));
        gpsConsts1[bdsPower11].IsSimulated = true;
        var bdsPower12 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
        gpsConsts1.SetSatellitePower(bdsPower12, new PowerLog(-144));
        gpsConsts1[bdsPower12].IsSimulated = true;

        // Scenario 2 goes to index 1, and setting ActiveScenario to 1 selects it.
        container.LbsSettings.GnssSettings.InsertTestScenario(1, gnss1);
        container.LbsSettings.GnssSettings.ActiveScenario = 1;

        // The active scenario's nominal start time sets the measurement date and time of day.
        var activeGnssScenario = container.LbsSettings.GnssSettings.GetActiveScenario();

        container.LbsSettings.GnssSettings.TestEnable = true;
        container.LbsSettings.GnssSettings.TestType = GnssTestType.Sim;
        // The null-forgiving operator means a null active scenario would surface as a
        // NullReferenceException on this line.
        container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario!.NominalStartTime;
        // Time of day is the GPS time of week modulo one day. For example, 100000 s % 86400 gives
        // 13600 s, which is 03:46:40.
        container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
        // This replaces the (0, 0, 0) reference location set earlier, using the default position
        // of the scenario at index 0 rather than the active one.
        container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0)!.DefaultReferencePosition;
        container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
        // The LPP QoS values request a horizontal accuracy of 19 and a 20 s response time.
        container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
        container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.MilliSecond;
        container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.MoBasedTransaction;
        container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

        // A location is drawn between 0 and 500 m above sea level, within 3000 m of the reference
        // position.
        container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
        container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
        container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
        container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.GpssimA4;
        // The pass limits allow a 20.3 s response and a horizontal accuracy of 101.3 m. No
        // residual limits are set and the iteration count is 0.
        container.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
            {
                new(XSigma.Sigma0, 50, 67),
                new(XSigma.Sigma0, 100, 95),
            },
            NumberOfIterations = 0,
        };
        // Called last, so it receives the fully populated LbsSettings.
        LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
    }
}
