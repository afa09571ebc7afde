/*
 * Defines one GNSS sensitivity signaling test case as three parts: the constructor builds fixed
 * metadata, ConfigureTestplanEditor limits the test-plan choices for a single NR FR1 cell, and
 * InitializeSettings fills the shared Settings object. InitializeSettings fills cells, network and
 * sub-test settings first, then builds two satellite scenarios at indexes 0 and 1, selects the
 * active one, and derives time settings from it. Its order matters because later steps read the
 * active scenario and scenario 0, so both must be inserted before those reads.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
  using System;
  using System.Linq;
  using Semver;
  using VelreFen.Contest.CmxPerf.Lbs.Common;
  using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
  using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
  using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
  using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
  using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
  using VelreFen.Contest.Technologies.Nr;
  using VelreFen.Contest.Technologies.Lbs;
  using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
  using VelreFen.Contest.CommonTypes.Enumerations;
  using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
  using VelreFen.Contest.CommonTypes;

    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_10_B_UPL : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_10_B_UPL()
    {
      // The same Guid becomes TestcaseId and is also passed to ReleaseDefinition.IsInRelease, so
      // changing it changes both the identity and the visibility of the test case.
      Guid testcaseId = new Guid("A51E7046-59DB-456D-82EB-8F2EA5CA80ED");

      Metadata =
      new TestMetadata
      {
        TestcaseNumber = "13.2.1-10_B_UPL",
        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance SA FR1 Uplane",
        TestcaseId = testcaseId,
        RadioAccessTechnologies = "Nr",
        RsProductInformation = Products.KC152,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
        RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true,
      };
    }

    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Rejects a null configurator before any setup call dereferences it.
      if (configurator == null)
      {
        throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
      }

      // Only one cell is created, so index 0 in the calls below is the only valid cell index.
      var cellScenario = configurator.SetupCellScenario(numberOfCells: 1);

      cellScenario.SetupNrCell(0)
        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
        .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

      // When R&D availability is reported, the same cell additionally gets all bandwidths and low,
      // mid and high channels through its Rnd view.
      if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        cellScenario
          .SetupNrCell(0)
          .Rnd
          .EnableAllBandwidths()
          .SetChannelTypeLowMidHigh()
          .Nop();
      }

      // The loop is limited to the four conditions Nn, Ll, Ln and Lh before the chain moves to its
      // Rnd view and calls All.
      configurator
        .EnumLoop<EnvironmentalCondition>()
        .Filter(
          x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln) ||
               x == EnvironmentalCondition.Lh)
        .Rnd
        .All();

      configurator
        .EnumLoop<GnssPositioningMethod>()
        .Filter(x => x == GnssPositioningMethod.Ms_Based || x == GnssPositioningMethod.Ue_Bassed)
        .Rnd
        .All();

      // The same filter is applied before and after Rnd, so the Rnd view offers the same two
      // protocols, Lpp and LppSatelliteDelivery.
      configurator
        .EnumLoop<SignalingProtocolType>()
        .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppSatelliteDelivery)
        .Rnd
        .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppSatelliteDelivery);
    }

    protected override void InitializeSettings()
    {
      var settings = this.Settings;

      settings.CellSettings = new[]
      {
        new NrCellSettings()
        {
          // One SISO cell with noise disabled at -85 dBm downlink power.
          PhysicalCellId = 0,
          DownlinkAntennaSystem = AntennaSystem.Siso,
          UplinkAntennaSystem = AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85.0.dBm(),
        },
      };

      settings.NetworkSettings = new NetworkSettingsContainer()
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false,
      };

      settings.SubTests = new[]
      {
        new SubTestContainer()
        {
          TimeSteps = new[]
          {
            new TimeStepSettings()
            {
              Timeout = TimeSpan.FromSeconds(60),
              Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
            },
          },
        },
      };

      settings.LbsSettings = new LbsSettingsContainer()
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
        SignalingTransport = SignalingTransportMethod.UserPlane,
        AngleFormat = PositionAngleFormat.SignedSubValues,
      };

      {
        // Satellites are edited on the object returned by CreateWriteableCopy, not on the static
        // scenario property itself.
        var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();

        SatelliteCollection li_satCollection = gnssTestScenario.SatellitesCollection;

        // Deactivating first means the simulated set is exactly the six satellites given power and
        // IsSimulated below.
        li_satCollection.DeactivateAllSatellites();

        // Activate necessary satellites
        var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20);
        // GPS 20 is the strongest GPS satellite at -141; GPS 28 and 32 are 5 dB lower at -146.
        li_satCollection.SetSatellitePower(sv1, new PowerLog(-141));
        li_satCollection[sv1].IsSimulated = true;

        var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28);
        li_satCollection.SetSatellitePower(sv2, new PowerLog(-146));
        li_satCollection[sv2].IsSimulated = true;

        var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32);
        li_satCollection.SetSatellitePower(sv3, new PowerLog(-146));
        li_satCollection[sv3].IsSimulated = true;

        // BeiDou 1 is set to -139, and BeiDou 7 and 21 are 5 dB lower at -144.
        var sv4 = new SpaceVehicleId(GnssStandard.Beidou, 1);
        li_satCollection.SetSatellitePower(sv4, new PowerLog(-139));
        li_satCollection[sv4].IsSimulated = true;

        var sv5 = new SpaceVehicleId(GnssStandard.Beidou, 7);
        li_satCollection.SetSatellitePower(sv5, new PowerLog(-144));
        li_satCollection[sv5].IsSimulated = true;

        var sv6 = new SpaceVehicleId(GnssStandard.Beidou, 21);
        li_satCollection.SetSatellitePower(sv6, new PowerLog(-144));
        li_satCollection[sv6].IsSimulated = true;

        settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
      }

      {
        // Second scenario, same pattern with other satellites: GPS 1 at -141, GPS 8 and 26 at
        // -146, and BeiDou 15, 25 and 27 all at -144.
        var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();

        SatelliteCollection li_satCollection = gnssTestScenario.SatellitesCollection;

        li_satCollection.DeactivateAllSatellites();

        // Activate necessary satellites
        var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
        li_satCollection.SetSatellitePower(sv1, new PowerLog(-141));
        li_satCollection[sv1].IsSimulated = true;

        var sv2 = new SpaceVehicleId(GnssStandard.Gps, 8);
        li_satCollection.SetSatellitePower(sv2, new PowerLog(-146));
        li_satCollection[sv2].IsSimulated = true;

        var sv3 = new SpaceVehicleId(GnssStandard.Gps, 26);
        li_satCollection.SetSatellitePower(sv3, new PowerLog(-146));
        li_satCollection[sv3].IsSimulated = true;

        var sv4 = new SpaceVehicleId(GnssStandard.Beidou, 15);
        li_satCollection.SetSatellitePower(sv4, new PowerLog(-144));
        li_satCollection[sv4].IsSimulated = true;

        var sv5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
        li_satCollection.SetSatellitePower(sv5, new PowerLog(-144));
        li_satCollection[sv5].IsSimulated = true;

        var sv6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
        li_satCollection.SetSatellitePower(sv6, new PowerLog(-144));
        li_satCollection[sv6].IsSimulated = true;

        settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);
      }

      // Configure LBS GNSS settings
      settings.LbsSettings.GnssSettings.ActiveScenario = 1;                             //Scenario 1 is EutraPerformanceTestScenario2ForSubclause7Subtest10
      // Read only after ActiveScenario is set to 1, so it returns the scenario inserted at index
      // 1.
      var li_activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

      settings.LbsSettings.GnssSettings.TestEnable = true;
      settings.LbsSettings.GnssSettings.TestType = GnssTestType.Subclause7_X_Test;   // This test is a 3GPP test case

      settings.LbsSettings.MeasurementSettings.ScenarioDateTime = li_activeScenario.NominalStartTime;     //Use always the startupdatetime of the scenario
      // The modulo by 86400 keeps seconds into the current day, e.g. GpsTimeOfWeek 200000 gives
      // 200000 - 172800 = 27200 s, which is 07:33:20.
      settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(li_activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
      settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

      // Taken from the scenario at index 0, not from the active scenario at index 1.
      settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

      // Time-of-day settings: 1800 ms maximum offset and a 120 s jump.
      settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

      settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      // The 20 s requested response time sits just under the 20.3 s ResponseTimeLimit below.
      settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

      // Coarse time assistance, with an ETC reset after each fix and single-shot reporting.
      settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
      settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEachFix;   //Per TC definition
      settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

      // Altitude range is 0 to 500 m, and random locations may lie up to 3000 m from the reference
      // position.
      settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
      settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
      settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
      settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AssistanceBroadcast_Uplane;

      //Limits with Integrity:
      settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(101.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,

        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<VelreFen.Contest.Technologies.Lbs.SigmaXitem>()
        {
          new VelreFen.Contest.Technologies.Lbs.SigmaXitem(XSigma.SigmaOne, 50, 67),        // X-percentile,Value From, Value To - Integrity
          new VelreFen.Contest.Technologies.Lbs.SigmaXitem(XSigma.SigmaOne, 100, 95),       // X-percentile,Value From, Value To - Reliability
        },
        NumberOfIterations = 0,
      };

      // Runs last, after every explicit LbsSettings value above has been assigned.
      LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
    }
  }
}
