/*
 * Sets up one LBS GNSS signaling testcase. The constructor fills its metadata.
 * ConfigureTestplanEditor declares a two-cell EN-DC layout with one LTE and one FR2 NR cell, and
 * which enum values the testplan loops over. InitializeSettings fills Settings with cell, network,
 * subtest, GNSS scenario, measurement and limit values in dependency order: cells come before the
 * time step that reuses them, and the scenario is inserted before the active scenario and
 * reference position are read from it. The container default step runs last.
 */
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
  /// <summary>
  /// Sealed testcase that keeps all of its behaviour in the overrides of the
  /// LbsGnssSignalingTestcaseBase hooks below.
  /// </summary>
  public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_13 : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC212_Ts37_571_13_7_13()
    {
      var productInformation = Products.KC212;
      var specification = Specifications.Ts37_571_1;
      var testcaseNumber = "13.7-13";
      // The same Guid identifies the testcase in the metadata and decides its visibility through
      // ReleaseDefinition.IsInRelease, so changing it changes both.
      var testcaseId = new Guid("FF8F9A29-B9EA-4FAB-A8B8-68BDC7E6373C");

      // Metadata is assigned once here; the version comes from GitVersionInformation.SemVer parsed
      // in strict mode, so a non-strict version string would make construction throw.
      Metadata = new TestMetadata
      {
        TestcaseNumber = testcaseNumber,
        TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & AGAL & A-BDS Moving scenario and periodic update EN-DC Fr2 CPlane",
        TestcaseId = testcaseId,
        RadioAccessTechnologies = "Lte,Nr",
        RsProductInformation = productInformation,
        SpecificationData = specification,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true
      };
    }

    /// <inheritdoc />
    public override ITestMetadata Metadata { get; set; }

    /// <inheritdoc />
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Fails early with ArgumentNullException instead of a NullReferenceException on the first
      // configurator call.
      if (configurator is null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
      }

      // Two cells are declared and EN-DC is set up over them; the LTE cell at index 0 and the NR
      // cell at index 1 below must stay within this count.
      var cellScenarioConfigurator = configurator.SetupCellScenario(2)
                                                 .SetupEnDc(1, 1);

      cellScenarioConfigurator.SetupLteCell(0)
                              .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
      cellScenarioConfigurator.SetupNrCell(1)
                              .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                              .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

      // The R&D extensions, all bandwidths and low, mid and high channels, are added only when R&D
      // availability is reported for the testcase.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        cellScenarioConfigurator.SetupLteCell(0).Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();

        cellScenarioConfigurator.SetupNrCell(1).Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();
      }

      // Normal runs loop over Nn, Ll, Ln and Lh only, while the Rnd branch opens the loop to every
      // EnvironmentalCondition value.
      configurator.EnumLoop<EnvironmentalCondition>()
                  .Filter(x =>
                   (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln) ||
                   x == EnvironmentalCondition.Lh)
                  .Rnd
                  .All();

      // Both assisted and standalone positioning are looped; Rnd again allows all values.
      configurator.EnumLoop<GnssPositioningMethod>()
                  .Filter(x =>
                  x == GnssPositioningMethod.Assisted ||
                  x == GnssPositioningMethod.Standalone)
                  .Rnd
                  .All();

      // LPP is the only signaling protocol, in both the normal and the Rnd filter.
      configurator.EnumLoop<SignalingProtocolType>()
                  .Filter(x =>
                  x == SignalingProtocolType.Lpp)
                  .Rnd
                  .Filter(x =>
                  x == SignalingProtocolType.Lpp);
    }

    #region Loop configuration

    protected override void InitializeSettings()
    {
      // Both cells share the same settings, physical cell id 0, SISO in both directions, noise off
      // and -85 dBm downlink, so any change usually has to be made twice.
      Settings.CellSettings = new ICellSettingsCommon[]
      {
          new LteCellSettings
          {
            PhysicalCellId = 0,
            DownlinkAntennaSystem = AntennaSystem.Siso,
            UplinkAntennaSystem = AntennaSystem.Siso,
            NoiseEnabled = false,
            DownlinkPower = -85d.dBm()
          },
          new NrCellSettings
          {
            PhysicalCellId = 0,
            DownlinkAntennaSystem = AntennaSystem.Siso,
            UplinkAntennaSystem = AntennaSystem.Siso,
            NoiseEnabled = false,
            DownlinkPower = -85d.dBm()
          }
      };

      // Option3 deployment with EPS fallback disabled matches the EN-DC cell setup declared in
      // ConfigureTestplanEditor.
      Settings.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option3,
        EpsFallBack = false
      };
      Settings.SubTests = new[]
      {
          new SubTestContainer
          {
            // One subtest with a single 60 s time step.
            TimeSteps = new[]
            {
              new TimeStepSettings
              {
                Timeout = TimeSpan.FromSeconds(60),
                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
              }
            }
          }
      };

      // The zero reference location is a placeholder that is replaced later in this method by the
      // scenario's default reference position.
      Settings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(0, 0, 0),
        SignalingTransport = SignalingTransportMethod.Automatic,
        AngleFormat = PositionAngleFormat.Hex
      };

      // All satellite edits below are made on the copy returned here, and that copy is what gets
      // inserted into GnssSettings.
      var gpsTestScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest13.CreateWriteableCopy();
      var satellitesCollection = gpsTestScenario.SatellitesCollection;
      // After every satellite is deactivated, exactly six are enabled: two GPS, two Galileo and
      // two BeiDou, each given its constellation's power and marked as simulated.
      satellitesCollection.DeactivateAllSatellites();

      var gpsSatellite = new SpaceVehicleId(GnssStandard.Gps, 1);
      satellitesCollection.SetSatellitePower(gpsSatellite, new PowerLog(-128.5));
      satellitesCollection[gpsSatellite].IsSimulated = true;
      var gpsSatellite2 = new SpaceVehicleId(GnssStandard.Gps, 8);
      satellitesCollection.SetSatellitePower(gpsSatellite2, new PowerLog(-128.5));
      satellitesCollection[gpsSatellite2].IsSimulated = true;

      var galileoSatellite = new SpaceVehicleId(GnssStandard.Galileo, 15);
      satellitesCollection.SetSatellitePower(galileoSatellite, new PowerLog(-127));
      satellitesCollection[galileoSatellite].IsSimulated = true;
      var galileoSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 30);
      satellitesCollection.SetSatellitePower(galileoSatellite2, new PowerLog(-127));
      satellitesCollection[galileoSatellite2].IsSimulated = true;

      var bdsSatellite = new SpaceVehicleId(GnssStandard.Beidou, 25);
      satellitesCollection.SetSatellitePower(bdsSatellite, new PowerLog(-133));
      satellitesCollection[bdsSatellite].IsSimulated = true;
      var bdsSatellite2 = new SpaceVehicleId(GnssStandard.Beidou, 27);
      satellitesCollection.SetSatellitePower(bdsSatellite2, new PowerLog(-133));
      satellitesCollection[bdsSatellite2].IsSimulated = true;

      Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsTestScenario);

      // The active index is set before GetActiveScenario is called, because its nominal start time
      // drives the measurement clock settings that follow.
      Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

      var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
      Settings.LbsSettings.GnssSettings.TestEnable = true;
      Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Periodic;
      Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
      // GPS time of week modulo 86400 gives the seconds into the current day; for example, 200000
      // s yields 27200 s, a time of day of 07:33:20.
      Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
      Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

      // Reads back index 0, the scenario inserted above, so this line must stay after
      // InsertTestScenario.
      Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
      Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
      Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
      Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Randomised;
      Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every30Seconds;
      Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
      Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
      Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
      // LPP reporting is set to an infinite amount at a 2 s interval.
      Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
      Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
      Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
      Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
      Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ScenarioTestCase301Subcase6;

      // Pass/fail limits: a 2.5 s response time and 51.3 m horizontal accuracy, with residual
      // checks left unset and two sigma entries.
      Settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
        HorizontalAccuracy = Length.FromMeters(51.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
          {
            new SigmaXitem(XSigma.XSigma50, 50.0, 67.0),
            new SigmaXitem(XSigma.XSigma50, 100, 95)
          },
        NumberOfIterations = 0
      };

      // Called last, so it receives LbsSettings only after every field above has been filled.
      LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
    #endregion
  }
}
