/*
 * Defines one signaling test case, 13.3-8, that checks GPS and Galileo position accuracy over a
 * two-cell EN-DC setup with one LTE cell and one FR1 NR cell. The constructor fills in the
 * metadata, ConfigureTestplanEditor limits which cells, bands, conditions, positioning methods and
 * protocols the test plan can pick, and InitializeSettings builds the full settings container.
 * That container holds cell power, network deployment, one subtest step, two GNSS scenarios with
 * six simulated satellites each, measurement options and pass limits.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
  #region using

  using System;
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
  using VelreFen.Contest.CommonTypes.Enumerations;
  using VelreFen.Contest.Technologies;
  using VelreFen.Contest.Technologies.Lbs;
  using VelreFen.Contest.Technologies.Nr;
  using Semver;
  #endregion

  public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_8 : LbsGnssSignalingTestcaseBase
  {
    /// <summary>
    /// Builds the metadata once, and nothing else in the class assigns it afterwards.
    /// </summary>
    public LbsSignalingTestcase_KC112_Ts37_571_13_3_8()
    {
      // The same GUID is used as TestcaseId and as the key for ReleaseDefinition.IsInRelease, so
      // changing it changes both the identity and the visibility together.
      var testcaseGuid = new Guid("16FAB007-62AC-420B-84E9-F10488A493C5");
      Metadata = new TestMetadata
      {
        TestcaseNumber = "13.3-8",
        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy EN-DC Fr1 CPlane",
        TestcaseId = testcaseGuid,
        RadioAccessTechnologies = "Lte,Nr",
        RsProductInformation = Products.KC112,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
        RuntimeInfo = new RuntimeInfo(
                  TimeSpan.FromMinutes(40.0),
                  TimeSpan.FromMinutes(5.0)),
        IsVisibleWhenLicenseMissing = true
      };
    }

    #region ITestcase implementation

    /// <summary>
    /// A plain auto-property that the constructor fills and that the base type reads through the
    /// override.
    /// </summary>
    public override ITestMetadata Metadata
    {
      get;
      set;
    }

    public override void ConfigureTestplanEditor(
      ITestplanEditorConfigurator configurator)
    {
      // Rejects a null configurator before any cell or loop setup is attempted.
      if (configurator == null)
      {
        throw new ArgumentNullException(
          "configurator",
          "configurator is null in ConfigureTestplanEditor");
      }

      // Two cells split into one LTE cell and one NR cell; the indices 0 and 1 used below must
      // stay within this count and this split.
      ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenario =
        configurator.SetupCellScenario(numberOfCells: 2)
          .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

      cellScenario.SetupLteCell(cellIndex: 0)
          .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

      // Keeps only FR1 NR bands and drops NrBand.None, so the NR cell can never be offered an FR2
      // or empty band.
      cellScenario.SetupNrCell(cellIndex: 1)
          .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
          .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x)
                            && x != NrBand.None);

      // Only when the R&D products are available does each cell's Rnd configurator get all
      // bandwidths and low, mid and high channel types. The casts back to ICellScenarioRnd allow
      // the calls to be chained, and Nop ends each chain.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        ((ICellScenarioRnd<IRndCellConfiguratorLte>)((ICellScenarioRnd<IRndCellConfiguratorLte>)((ICellScenarioRnd<IRndCellConfiguratorLte>)cellScenario.SetupLteCell(
                0).Rnd).EnableAllBandwidths()).SetChannelTypeLowMidHigh()).Nop();
        ((ICellScenarioRnd<IRndCellConfiguratorNr>)((ICellScenarioRnd<IRndCellConfiguratorNr>)((ICellScenarioRnd<IRndCellConfiguratorNr>)cellScenario.SetupNrCell(
                1).Rnd).EnableAllBandwidths()).SetChannelTypeLowMidHigh()).Nop();
      }

      // Offers only four environmental conditions to the test plan, and the Rnd branch includes
      // all of the filtered values.
      configurator.EnumLoop<EnvironmentalCondition>()
        .Filter(x => x == EnvironmentalCondition.Nn
                        || x == EnvironmentalCondition.Ll
                        || x == EnvironmentalCondition.Ln
                        || x == EnvironmentalCondition.Lh)
        .Rnd.All();
      // Allows both UE-assisted and UE-based positioning, so each can be run as a separate loop
      // entry.
      configurator.EnumLoop<GnssPositioningMethod>()
        .Filter(x => x == GnssPositioningMethod.UeAssisted ||
                     x == GnssPositioningMethod.UeBased)
        .Rnd.All();
      // Both the normal filter and the Rnd filter are pinned to LPP, so no other signaling
      // protocol can be chosen.
      configurator.EnumLoop<SignalingProtocolType>()
        .Filter(x => x == SignalingProtocolType.lpp)
        .Rnd.Filter(x => x == SignalingProtocolType.lpp);
    }

    #endregion

    /// <summary>
    /// Fills every part of Settings in a fixed order. The GNSS scenarios must be inserted before
    /// ActiveScenario is set and before GetActiveScenario or GetTestScenario is called, because
    /// later values are read from those scenarios.
    /// </summary>
    protected override void InitializeSettings()
    {
      var testSettingsContainer = this.Settings;

      // The array order, LTE first and then NR, matches the cell indices 0 and 1 used in
      // ConfigureTestplanEditor.
      testSettingsContainer.CellSettings = new ICellSettingsCommon[]
      {
        new LteCellSettings
      {
        // Both cells use physical cell ID 0, single antennas, no noise and -85 dBm downlink power.
        PhysicalCellId = 0,
        DownlinkAntennaSystem = AntennaSystem.Siso,
        UplinkAntennaSystem = AntennaSystem.Siso,
        NoiseEnabled = false,
        DownlinkPower = -85.0.dBm()
      },
      new NrCellSettings
      {
        PhysicalCellId = 0,
        DownlinkAntennaSystem = AntennaSystem.Siso,
        UplinkAntennaSystem = AntennaSystem.Siso,
        NoiseEnabled = false,
        DownlinkPower = -85.0.dBm()
      }
      };

      // Option3 is the EN-DC deployment, and EPS fallback is turned off.
      testSettingsContainer.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option3,
        EpsFallBack = false
      };

      // One subtest with a single time step that has a 60-second timeout.
      testSettingsContainer.SubTests = new SubTestContainer[]
      {
        new SubTestContainer
        {
          TimeSteps = new TimeStepSettings[]
              {
                new TimeStepSettings
                {
                  // Cast only succeeds if each cell settings object above is a
                  // TimeStepCellSettings; otherwise the Cast call throws InvalidCastException.
                  Timeout = TimeSpan.FromSeconds(60.0),
                  Cells = testSettingsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                }
              }
        }
      };

      // Sets a zero reference location at first; the value is overwritten further down by scenario
      // 0's default reference position.
      testSettingsContainer.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(
          latitude: new DoubleContest(0.0),
          longitude: new DoubleContest(0.0),
          altitude: new Length(0.0)),
        SignalingTransport = SignalingTransportMethod.Lppa,
        AngleFormat = PositionAngleFormat.PositiveDegree
      };

      // Makes an editable copy of the predefined read-only scenario, so the satellite changes
      // below do not modify the shared instance.
      var gpsTestSce1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8)
        .CreateWriteableCopy();
      var satCollection1 = gpsTestSce1.SatellitesCollection;
      // Switches off every satellite first, so only the six set below are simulated.
      satCollection1.DeactivateAllSatellites();

      // Each satellite gets a power level and IsSimulated set to true. GPS satellites use -128.5
      // and Galileo satellites use -127.0.
      var registeredSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
      satCollection1.SetSatellitePower(registeredSatellite1, new PowerLog(-128.5));
      satCollection1[registeredSatellite1].IsSimulated = true;

      var secondRegisteredSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);

      satCollection1.SetSatellitePower(
                secondRegisteredSatellite1,
                new PowerLog(-128.5));
      satCollection1[secondRegisteredSatellite1].IsSimulated = true;

      var thirdRegisteredSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);

      satCollection1.SetSatellitePower(
                thirdRegisteredSatellite1,
                new PowerLog(-128.5));
      satCollection1[thirdRegisteredSatellite1].IsSimulated = true;

      var registeredSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
      satCollection1.SetSatellitePower(registeredSatellite2, new PowerLog(-127.0));
      satCollection1[registeredSatellite2].IsSimulated = true;

      var secondRegisteredSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);

      satCollection1.SetSatellitePower(
                secondRegisteredSatellite2,
                new PowerLog(-127.0));
      satCollection1[secondRegisteredSatellite2].IsSimulated = true;

      var thirdRegisteredSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);

      satCollection1.SetSatellitePower(
                thirdRegisteredSatellite2,
                new PowerLog(-127.0));
      satCollection1[thirdRegisteredSatellite2].IsSimulated = true;

      // Stored at index 0 of the GNSS scenario list.
      testSettingsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gpsTestSce1);

      // Built the same way as the first scenario, but from the second predefined scenario and with
      // a different set of six satellites.
      var gpsTestSce2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8)
        .CreateWriteableCopy();
      var satCollection2 = gpsTestSce2.SatellitesCollection;
      satCollection2.DeactivateAllSatellites();

      var registeredSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
      satCollection2.SetSatellitePower(registeredSatellite3, new PowerLog(-128.5));
      satCollection2[registeredSatellite3].IsSimulated = true;

      var secondRegisteredSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);

      satCollection2.SetSatellitePower(
                secondRegisteredSatellite3,
                new PowerLog(-128.5));
      satCollection2[secondRegisteredSatellite3].IsSimulated = true;

      var thirdRegisteredSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);

      satCollection2.SetSatellitePower(
                thirdRegisteredSatellite3,
                new PowerLog(-128.5));
      satCollection2[thirdRegisteredSatellite3].IsSimulated = true;

      var registeredSatellite4 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
      satCollection2.SetSatellitePower(registeredSatellite4, new PowerLog(-127.0));
      satCollection2[registeredSatellite4].IsSimulated = true;

      var secondRegisteredSatellite4 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);

      satCollection2.SetSatellitePower(
                secondRegisteredSatellite4,
                new PowerLog(-127.0));
      satCollection2[secondRegisteredSatellite4].IsSimulated = true;

      var thirdRegisteredSatellite4 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);

      satCollection2.SetSatellitePower(
                thirdRegisteredSatellite4,
                new PowerLog(-127.0));
      satCollection2[thirdRegisteredSatellite4].IsSimulated = true;

      testSettingsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gpsTestSce2);

      // Makes the second scenario, at index 1, the active one.
      testSettingsContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
      var testScenario = testSettingsContainer.LbsSettings.GnssSettings.GetActiveScenario();
      testSettingsContainer.LbsSettings.GnssSettings.TestEnable = true;
      testSettingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.RandomLocation;
      testSettingsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
      // Wraps the GPS time of week into a time of day by taking it modulo 86400 seconds. For
      // example, 200000 s minus 2 × 86400 gives 27200 s, which is 07:33:20.
      testSettingsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % (24.0 * 60.0 * 60.0));
      testSettingsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
      // Reads the reference position from scenario 0 even though scenario 1 is active.
      testSettingsContainer.LbsSettings.ReferenceLocation = testSettingsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
      // 1.8 × 1000 gives a maximum time-of-day offset of 1800 ms.
      testSettingsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1.8 * 1000.0);
      testSettingsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
      // These two fields set the LPP QoS horizontal accuracy value to 6 and the response time to
      // 20 s.
      testSettingsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
      testSettingsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
      testSettingsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Wls;
      testSettingsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithAssistanceData;
      testSettingsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      testSettingsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      // Random test locations are placed between 0 m and 500 m above sea level and at most 3000 m
      // from the reference position.
      testSettingsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      testSettingsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      testSettingsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      testSettingsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._3_3;
      // The response time limit of 20.3 s sits just above the 20 s response time requested in the
      // QoS. The limits allow zero residuals, set no residual bounds, and list two sigma items for
      // horizontal accuracy, each with the value pairs given here.
      testSettingsContainer.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(16.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
        {
          new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
          new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
        },
        NumberOfIterations = 0
      };
      // Called last, after every LbsSettings value above has been set, and receives the fully
      // populated container.
      LbsContainerGnssSupport.InitializeDefaultContianer(testSettingsContainer.LbsSettings);
    }
  }
}
