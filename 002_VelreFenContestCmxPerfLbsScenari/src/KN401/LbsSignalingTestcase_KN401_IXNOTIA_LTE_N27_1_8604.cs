/*
 * Defines a GNSS sensitivity signaling test case on one LTE FDD band 2 cell and one NR band n5
 * cell in an EN-DC setup. The constructor fills the test metadata, and ConfigureTestplanEditor
 * narrows the cells, bands, bandwidths and enum loops the test plan editor offers.
 * InitializeSettings builds cell, network, sub-test and LBS settings, then two GNSS scenarios with
 * hand-picked GPS satellites. It makes the second scenario active, takes time settings from it and
 * sets pass limits. Order matters there: both scenarios must be inserted before the active one is
 * read, and the default-container call runs last.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
  public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8604 : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8604()
    {
      // One GUID serves both as TestcaseId and as the release lookup key for IsVisible, so
      // changing it changes both.
      var testcaseId = new Guid("000ECE31-5378-4A3C-8C8E-4BBD11AFC4B7");
      Metadata = new TestMetadata
      {
        TestcaseNumber = "LTE-N27-1-8604",
        TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
        TestcaseDescription = "37.571-1-Sec 7 Coarse Time Sensitivity - LTE Band 2 User Plane (SUPL 2.0) & 5G Band n5",
        TestcaseId = testcaseId,
        RadioAccessTechnologies = "Lte,Nr",
        RsProductInformation = Products.KN401,
        SpecificationData = Specifications.IXNOTIA_10776,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = false,
      };
    }

    /// <summary>
    /// Settable override, so the metadata assigned in the constructor can be replaced later.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Fails fast before any editor setup runs.
      if (configurator is null)
      {
        throw (new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor"));
      }

      // Two cells in the scenario; index 0 is then set up as the LTE cell and index 1 as the NR
      // cell.
      var setup =
        configurator.SetupCellScenario(2)
                    .SetupEnDc(1, 1);
      // The LTE cell takes its bandwidths per band from the provider and offers only FDD band 2.
      _ = setup.SetupLteCell(0)
               .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
               .FilterBands(x => x == LteBand.Fdd2);
      // The NR cell is pinned to 5 MHz, as both the bandwidth and the preferred or maximum value,
      // on band n5.
      _ = setup.SetupNrCell(1)
               .SetBandwidth(NrChannelBandwidth.MHz5)
               .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
               .FilterBands(x => x == NrBand.N5);
      // R&D options open all bandwidths and low, mid and high channels, but repeat the same band
      // filters, so R&D use never widens the bands.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        _ = setup.SetupLteCell(0)
                 .Rnd
                 .EnableAllBandwidths()
                 .SetChannelTypeLowMidHigh()
                 .FilterBands(x => x == LteBand.Fdd2);
        _ = setup.SetupNrCell(1)
                 .Rnd
                 .EnableAllBandwidths()
                 .SetChannelTypeLowMidHigh()
                 .FilterBands(x => x == NrBand.N5);
      }

      // Each enum loop below is narrowed to one value, so the plan has no variation in condition,
      // method or protocol.
      _ = configurator.EnumLoop<EnvironmentalCondition>()
                      .Filter(x => x == EnvironmentalCondition.Nn)
                      .Rnd
                      .All();
      _ = configurator.EnumLoop<GnssPositioningMethod>()
                      .Filter(x => x == GnssPositioningMethod.UeBasedGnss)
                      .Rnd
                      .All();
      // The protocol loop is held to LeApi both before and after the Rnd step.
      _ = configurator.EnumLoop<SignalingProtocolType>()
                      .Filter(x => x == SignalingProtocolType.LeApi)
                      .Rnd
                      .Filter(x => x == SignalingProtocolType.LeApi);
    }

    protected override void InitializeSettings()
    {
      var settings = Settings;

      // LTE settings come first and NR second, the same order as cell indices 0 and 1 in the
      // editor.
      settings.CellSettings = new ICellSettingsCommon[]
      {
        new LteCellSettings
        {
          // Both cells use physical cell ID 0, SISO in both directions, noise off and -85 dBm
          // downlink.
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
      // Option 3 deployment with EPS fallback turned off.
      settings.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option3,
        EpsFallBack = false,
      };
      settings.SubTests = new[]
      {
        new SubTestContainer
        {
          // One sub-test with a single 60 s time step whose cells are the cell settings above.
          // Cast throws InvalidCastException if any entry is not a TimeStepCellSettings, and
          // CellSettings must be assigned before this line.
          TimeSteps = new[]
          {
            new TimeStepSettings
            {
              Timeout = TimeSpan.FromSeconds(60),
              Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
            },
          }
        },
      };

      // The all-zero ReferenceLocation set here is replaced later by scenario 0's default
      // reference position.
      settings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
        SignalingTransport = SignalingTransportMethod.UserPlane,
        AngleFormat = PositionAngleFormat.Wgs84,
      };

      // Test case specific location settings in LBS settings and GNSS scenario
      var newGnssScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
      // All satellites are deactivated first, so only the ones set below are in use.
      var gpsScenarioSatellitesCol = newGnssScenario.SatellitesCollection;
      gpsScenarioSatellitesCol.DeactivateAllSatellites();
      // One variable is reused for each satellite. Each gets its power and is then marked
      // simulated, giving eight GPS satellites: SV 1 at -141 and SVs 4, 11, 17, 19, 20, 23 and 28
      // at -146.
      var gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 1);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-141));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 4);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 11);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 17);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 19);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 20);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 23);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;
      gpsSattelite = new SpaceVehicleId(GnssStandard.Gps, 28);
      gpsScenarioSatellitesCol.SetSatellitePower(gpsSattelite, new PowerLog(-146));
      gpsScenarioSatellitesCol[gpsSattelite].IsSimulated = true;

      // Add first GNSS scenario
      settings.LbsSettings.GnssSettings.InsertTestScenario(index: 0, newGnssScenario);
      // A second scenario is built from a different template in the same way: SV 1 at -141 and SVs
      // 7, 8, 15, 17, 26, 27 and 28 at -146.
      var newGnssScenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
      var gpsScenarioSatellitesCol2 = newGnssScenario2.SatellitesCollection;
      gpsScenarioSatellitesCol2.DeactivateAllSatellites();
      var gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 1);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-141));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 7);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 8);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 15);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 17);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 26);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 27);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;
      gpsSattelite2 = new SpaceVehicleId(GnssStandard.Gps, 28);
      gpsScenarioSatellitesCol2.SetSatellitePower(gpsSattelite2, new PowerLog(-146));
      gpsScenarioSatellitesCol2[gpsSattelite2].IsSimulated = true;

      // The second scenario goes in at index 1 and is made active. GetActiveScenario therefore
      // returns it, and it has to be called after this.
      settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, newGnssScenario2);
      settings.LbsSettings.GnssSettings.ActiveScenario = 1;
      var scenality = settings.LbsSettings.GnssSettings.GetActiveScenario();
      settings.LbsSettings.GnssSettings.TestEnable = true;
      settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity3Gpp;
      settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenality.NominalStartTime;
      // Time of day is the active scenario's GPS time of week modulo one day, in seconds. For
      // example, 90000 % 86400 = 3600 gives 1 hour.
      settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds((scenality.NominalStartTime.GpsTimeOfWeek % 86400));
      settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
      // The reference location comes from scenario 0, even though scenario 1 is active.
      settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
      // Time-of-day assistance allows at most 1800 ms offset and uses a 120 s time jump.
      settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      // The LPP QoS request asks for horizontal accuracy 19 and a 20 s response time. The limits
      // below allow 20.3 s and 101.3 m.
      settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RealTime;
      settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.IntervalRandomized;
      settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      // Random positions stay between 0 and 500 m above sea level and at most 3000 m from the
      // reference position.
      settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase1;
      // Residual checks are off: zero minimum count and no bounds. The two sigma items pair 50.0
      // with 67.0 and 100.0 with 95.0, with sigma evaluation switched off above.
      settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(101.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
        {
          new SigmaXitem(XSigma._68, 50.0, 67.0),
          new SigmaXitem(XSigma._68, 100.0, 95.0),
        },
        NumberOfIterations = 0,
      };
      // Called last, after every LBS field above is set, and passed the finished LbsSettings
      // container.
      LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
    }
  }
}
