/*
 * Defines a GNSS positioning signaling test case on one NR FR1 cell. The constructor fills the
 * test metadata. ConfigureTestplanEditor narrows the bands, environmental conditions, positioning
 * methods and protocol offered in the test plan editor. InitializeSettings builds the cell,
 * network, sub-test, LBS and limit settings in that order. Two writable GNSS scenarios, each with
 * two GPS, two GLONASS and two BeiDou satellites, go into slots 0 and 1; slot 1 becomes active and
 * supplies the measurement start time, while slot 0 supplies the reference location.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using System;
using System.Linq;
using Semver;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
  public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_11_B : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC152_Ts37_571_13_3_11_B()
    {
      // One Guid serves as both TestcaseId and the ReleaseDefinition.IsInRelease key, so changing
      // it changes the test's identity and its visibility together.
      var x = new Guid("3430C8C7-8308-4A58-9F9C-BAFCD8F07F07");
      Metadata = new TestMetadata
      {
        TestcaseNumber = "13.3-11_B",
        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-GLO & A-BDS Nominal Accuracy SA FR1 Cplane",

        TestcaseId = x,
        RadioAccessTechnologies = "Nr",
        RsProductInformation = Products.KC152,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(x),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true
      };
    }

    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Guard so a null configurator throws a named ArgumentNullException instead of failing at
      // the first fluent call.
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
      }

      // Cell scenario 1 holds a single NR cell at index 0; the band filter keeps only FR1 values
      // and drops the NrBand.None placeholder.
      var cs = configurator.SetupCellScenario(1);
      cs.SetupNrCell(0)
        .SetBandwidthPerBand(new Common.Config.NrBandwidthPerCellProvider())
        .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

      // This branch only widens the offer for the same cell 0 (all bandwidths, low/mid/high
      // channels) when the availability check passes; otherwise the filters above stand alone.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        cs.SetupNrCell(0).Rnd
          .EnableAllBandwidths()
          .SetChannelTypeLowMidHigh()
          .Nop();
      }

      // Four environmental conditions are kept (Nn, Ll, Ln, Lh); the Rnd branch then takes All().
      configurator
        .EnumLoop<EnvironmentalCondition>()
        .Filter(x => (x == EnvironmentalCondition.Nn || x== EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh))
        .Rnd.All();

      configurator
        .EnumLoop<GnssPositioningMethod>()
        .Filter(x => (x == GnssPositioningMethod.Msb || x == GnssPositioningMethod.Msa))
        .Rnd.All();
      // Lte is the only protocol allowed, applied to both the normal and the Rnd filter.
      configurator
        .EnumLoop<SignalingProtocolType>()
        .Filter(x => x == SignalingProtocolType.Lte)
        .Rnd
        .Filter(x => x == SignalingProtocolType.Lte);
    }

    protected override void InitializeSettings()
    {
      // Must precede SubTests: the time step below casts these same objects to
      // TimeStepCellSettings.
      Settings.CellSettings = new ICellSettingsCommon[]
        {
          new NrCellSettings()
          {
            PhysicalCellId = 0,
            DownlinkAntennaSystem = AntennaSystem.Siso,
            UplinkAntennaSystem = AntennaSystem.Siso,
            NoiseEnabled = false,
            DownlinkPower = -(85d).dBm()
          }
        };

      Settings.NetworkSettings = new NetworkSettingsContainer()
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false,
      };

      Settings.SubTests = new SubTestContainer[]
        {
          new SubTestContainer
          {
            TimeSteps = new TimeStepSettings[]
            {
              new TimeStepSettings
              {
                // ToArray runs the Cast at once, so a cell setting that is not a
                // TimeStepCellSettings throws InvalidCastException here rather than later.
                Timeout = TimeSpan.FromSeconds(60d),
                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
              },
            }
          },
        };

      // The zero reference location is only a placeholder; it is replaced by scenario 0's
      // DefaultReferencePosition further down.
      Settings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
        SignalingTransport = SignalingTransportMethod.Nas,
        AngleFormat = PositionAngleFormat.Default,
      };

      // Edits go to the object returned by CreateWriteableCopy, not to the predefined scenario
      // object.
      IGnssTestScenario gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
      var satellitesCollection = gnssTestScenario.SatellitesCollection;
      // Satellites start deactivated; the six below are each given a power level and marked
      // simulated.
      satellitesCollection.DeactivateAllSatellites();
      //Gps Satellite 20
      var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 20);
      satellitesCollection.SetSatellitePower(satellite1, new PowerLog(-128.5));
      satellitesCollection[satellite1].IsSimulated = true;
      //Gps Satellite 32
      var satellite2 = new SpaceVehicleId(GnssStandard.Gps, 32);
      satellitesCollection.SetSatellitePower(satellite2, new PowerLog(-128.5));
      satellitesCollection[satellite2].IsSimulated = true;
      // Glonass Satellite 5
      var satellite3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
      satellitesCollection.SetSatellitePower(satellite3, new PowerLog(-131));
      satellitesCollection[satellite3].IsSimulated = true;
      // Glonass Satellite 20
      var satellite4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satellitesCollection.SetSatellitePower(satellite4, new PowerLog(-131));
      satellitesCollection[satellite4].IsSimulated = true;
      //BeiDou Satellite 1
      var satellite5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
      satellitesCollection.SetSatellitePower(satellite5, new PowerLog(-128));
      satellitesCollection[satellite5].IsSimulated = true;
      //BeiDou Satellite 7
      var satellite6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
      satellitesCollection.SetSatellitePower(satellite6, new PowerLog(-133));
      satellitesCollection[satellite6].IsSimulated = true;

      // Scenario 0 must be present before GetTestScenario(0) reads its reference position further
      // down.
      Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

      // Built the same way as scenario 0, with GLONASS 5 and 20 kept, GPS 25 and 27 instead of 20
      // and 32, and BeiDou 11 and 13 both at -133 instead of 1 and 7.
      IGnssTestScenario gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
      var satellitesCollection2 = gnssTestScenario1.SatellitesCollection;
      satellitesCollection2.DeactivateAllSatellites();
      //Gps Satellite 25
      var satellite1sc1 = new SpaceVehicleId(GnssStandard.Gps, 25);
      satellitesCollection2.SetSatellitePower(satellite1sc1, new PowerLog(-128.5));
      satellitesCollection2[satellite1sc1].IsSimulated = true;
      //Gps Satellite 27
      var satellite2sc2 = new SpaceVehicleId(GnssStandard.Gps, 27);
      satellitesCollection2.SetSatellitePower(satellite2sc2, new PowerLog(-128.5));
      satellitesCollection2[satellite2sc2].IsSimulated = true;
      // Glonass Satellite 5
      var satellite3sc3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
      satellitesCollection2.SetSatellitePower(satellite3sc3, new PowerLog(-131));
      satellitesCollection2[satellite3sc3].IsSimulated = true;
      // Glonass Satellite 20
      var satellite4sc4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satellitesCollection2.SetSatellitePower(satellite4sc4, new PowerLog(-131));
      satellitesCollection2[satellite4sc4].IsSimulated = true;
      //BeiDou Satellite 11
      var satellite5sc5 = new SpaceVehicleId(GnssStandard.Beidou, 11);
      satellitesCollection2.SetSatellitePower(satellite5sc5, new PowerLog(-133));
      satellitesCollection2[satellite5sc5].IsSimulated = true;
      //BeiDou Satellite 13
      var satellite6sc6 = new SpaceVehicleId(GnssStandard.Beidou, 13);
      satellitesCollection2.SetSatellitePower(satellite6sc6, new PowerLog(-133));
      satellitesCollection2[satellite6sc6].IsSimulated = true;

      Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario1);
      // Set before GetActiveScenario is called, so the start time below is read back after the
      // active slot is switched to 1, the scenario inserted just above.
      Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

      var gnssTestScenario2 = Settings.LbsSettings.GnssSettings.GetActiveScenario();
      Settings.LbsSettings.GnssSettings.TestEnable = true;
      Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SimGenEphemeris;
      Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario2.NominalStartTime;
      // The remainder keeps only the seconds within the day. For example, a time of week of 200000
      // s gives 200000 - 2*86400 = 27200 s, i.e. 07:33:20.
      Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario2.NominalStartTime.GpsTimeOfWeek % 86400);
      Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;


      // The reference location is taken from scenario 0 even though scenario 1 is the active one.
      Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

      Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      // The QoS asks for a 20 s response time, while the limit container below allows 20.3 s.
      Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
      Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTime;
      Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Session;
      Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

      // Random test positions are drawn between 0 and 500 m altitude and within 3000 m of the
      // reference position.
      Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.E2b;

      // Pass limits are a 20.3 s response time and 16.3 m horizontal accuracy.
      // MinimumNumberOfResiduals of 0 and null residual bounds set no residual limits. The sigma
      // items are listed, but UseSigmaEvaluation was set to false above.
      Settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(16.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
        {
          new SigmaXitem(XSigma.XSigma50, 50.0, 67.0),
          new SigmaXitem(XSigma.XSigma100, 100, 95.0)
        },
        NumberOfIterations = 0
      };
      // Runs last, after every LbsSettings field above has been assigned.
      LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }

  }
}
