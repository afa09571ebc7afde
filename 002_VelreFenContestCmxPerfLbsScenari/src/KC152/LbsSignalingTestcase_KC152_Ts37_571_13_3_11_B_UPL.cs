/*
 * Defines one NR location-service GNSS test case: it fills in the test's metadata, tells the test
 * plan editor which parameters a user may vary, and builds the default settings the run starts
 * from. The constructor sets Metadata, ConfigureTestplanEditor limits the editor's choices, and
 * InitializeSettings fills the shared Settings object with one NR cell, a single timed subtest,
 * two prepared satellite scenarios, measurement parameters and pass limits. InitializeSettings
 * ends by handing the filled LBS settings to LbsContainerGnssSupport, so any setting added after
 * that call is not seen by that step.
 */
using System;
using System.Collections.Generic;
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
  /// <summary>
  /// Sealed concrete test case; the inherited base supplies Settings and calls the overrides below.
  /// </summary>
  public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_11_B_UPL : LbsGnssSignalingTestcaseBase
  {
    /// <summary>
    /// Only the metadata is set here; the settings themselves are built in InitializeSettings.
    /// </summary>
    public LbsSignalingTestcase_KC152_Ts37_571_13_3_11_B_UPL()
    {
      // The same GUID is both the test's identity and the key for the release lookup, so changing
      // it changes whether the test is visible.
      var id = new Guid("0D897AD3-7CEB-4AC6-B339-3EC7522554DA");
      Metadata = new TestMetadata
      {
        TestcaseNumber = "13.3-11_B_UPL",
        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-GLO & A-BDS Nominal Accuracy SA FR1 Uplane",
        TestcaseId = id,
        RadioAccessTechnologies = "Nr",
        RsProductInformation = Products.KC152,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(id),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true
      };
    }

    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// Declares the editable parameter space: which bands, environmental conditions, positioning
    /// methods and protocols the plan may loop over, with a wider set when R&amp;D products are
    /// available.
    /// </summary>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Throws at once on a null configurator rather than failing later inside the fluent calls.
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $@"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
      }

      // Sets up exactly one cell; index 0 below refers to that cell.
      var scenario = configurator.SetupCellScenario(1);

      // Band choices are limited to FR1 values, and NrBand.None is removed explicitly so a
      // placeholder value cannot be picked as a band.
      scenario.SetupNrCell(0)
              .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
              .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

      // When the R&D check passes, the same cell is opened to all bandwidths and to low, mid and
      // high channels.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        scenario.SetupNrCell(0)
                .Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
      }


      // Both the normal and the R&D views offer only the four listed environmental conditions;
      // Rnd.All() selects every value that passed the filter.
      configurator.EnumLoop<EnvironmentalCondition>()
                  .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                  .Rnd.All();

      configurator.EnumLoop<GnssPositioningMethod>()
                  .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                  .Rnd.All();

      // Unlike the two loops above, the R&D view is filtered again to the same two protocol types
      // instead of being opened with All().
      configurator.EnumLoop<SignalingProtocolType>()
                  .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppAndNrppa)
                  .Rnd
                  .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppAndNrppa);
    }

    /// <summary>
    /// Builds the default configuration; later steps read values set by earlier ones, so the order
    /// of the blocks matters.
    /// </summary>
    protected override void InitializeSettings()
    {
      var settings = Settings;

      // A single NR cell at physical cell ID 0, SISO in both directions, with no noise and -85 dBm
      // downlink power.
      settings.CellSettings = new ICellSettingsCommon[]
      {
        new NrCellSettings
        {
          PhysicalCellId = 0,
          DownlinkAntennaSystem = AntennaSystem.Siso,
          UplinkAntennaSystem = AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85d.dBm()
        }
      };

      settings.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false
      };

      // One subtest with one 60-second time step; that step's cell list is built from
      // CellSettings, so those must be assigned first.
      settings.SubTests = new[]
      {
        new SubTestContainer
        {
          TimeSteps = new[]
          {
            new TimeStepSettings
            {
              // Cast throws InvalidCastException while ToArray enumerates if a cell object is not
              // a TimeStepCellSettings.
              Timeout = TimeSpan.FromSeconds(60),
              Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
            }
          }
        }
      };

      // The zero reference location is only a starting value; it is replaced further down by the
      // default reference position of scenario 0.
      settings.LbsSettings = new LbsSettingsContainer()
      {
        ReferenceLocation = new LocationSpherical(0d, 0d, new Length(0d)),
        SignalingTransport = SignalingTransportMethod.TransparentContainer,
        AngleFormat = PositionAngleFormat.Degree
      };

      // Works on a writeable copy so the shared predefined scenario is left unchanged; every
      // satellite is switched off first, so only the six set below are simulated.
      var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
      var satsVisible = scenario.SatellitesCollection;
      satsVisible.DeactivateAllSatellites();
      var satelliteVisible1 = new SpaceVehicleId(GnssStandard.Gps, 20);
      satsVisible.SetSatellitePower(satelliteVisible1, -128.5);
      satsVisible[satelliteVisible1].IsSimulated = true;
      var satelliteVisible2 = new SpaceVehicleId(GnssStandard.Gps, 32);
      satsVisible.SetSatellitePower(satelliteVisible2, -128.5);
      satsVisible[satelliteVisible2].IsSimulated = true;

      var satelliteVisible3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
      satsVisible.SetSatellitePower(satelliteVisible3, -131);
      satsVisible[satelliteVisible3].IsSimulated = true;
      var satelliteVisible4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satsVisible.SetSatellitePower(satelliteVisible4, -131);
      satsVisible[satelliteVisible4].IsSimulated = true;

      var satelliteVisible5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
      satsVisible.SetSatellitePower(satelliteVisible5, -128);
      satsVisible[satelliteVisible5].IsSimulated = true;
      var satelliteVisible6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
      satsVisible.SetSatellitePower(satelliteVisible6, -133);
      satsVisible[satelliteVisible6].IsSimulated = true;
      // The first prepared scenario goes to index 0.
      settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

      // The second scenario is prepared the same way but with other satellites and power levels,
      // and goes to index 1.
      var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
      var satsVisib = scenario2.SatellitesCollection;
      satsVisib.DeactivateAllSatellites();
      var satVisib1 = new SpaceVehicleId(GnssStandard.Gps, 1);
      satsVisib.SetSatellitePower(satVisib1, -128.5);
      satsVisib[satVisib1].IsSimulated = true;
      var satVisib2 = new SpaceVehicleId(GnssStandard.Gps, 08);
      satsVisib.SetSatellitePower(satVisib2, -128.5);
      satsVisib[satVisib2].IsSimulated = true;

      var satVisib3 = new SpaceVehicleId(GnssStandard.Glonass, 10);
      satsVisib.SetSatellitePower(satVisib3, -131);
      satsVisib[satVisib3].IsSimulated = true;
      var satVisib4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satsVisib.SetSatellitePower(satVisib4, -131);
      satsVisib[satVisib4].IsSimulated = true;

      var satVisib5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
      satsVisib.SetSatellitePower(satVisib5, -133);
      satsVisib[satVisib5].IsSimulated = true;
      var satVisib6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
      satsVisib.SetSatellitePower(satVisib6, -133);
      satsVisib[satVisib6].IsSimulated = true;

      settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
      // Scenario 1 becomes active, and GetActiveScenario must be called after this so its start
      // time comes from that scenario.
      settings.LbsSettings.GnssSettings.ActiveScenario = 1;
      
      var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
      settings.LbsSettings.GnssSettings.TestEnable = true;
      settings.LbsSettings.GnssSettings.TestType = GnssTestType.SimpleScenario;
      settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
      // The day's time is the GPS time of week modulo 86400 seconds; for example, 200000 s of week
      // gives 200000 - 2 × 86400 = 27200 s, which is 07:33:20.
      settings.LbsSettings.MeasurementSettings.TimeOfDay =
        TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek %
                             86400);
      settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
      // The reference location comes from the scenario at index 0, not from the active scenario.
      settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
      settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
      settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Offset;
      settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtBeginningOfTest;
      settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
      settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
      settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
      settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1_Subclause_13_3_11;

      // Pass limits: a 20.30 s response time and a 16.30 m horizontal accuracy; the residual
      // checks are left unset and no iterations are configured.
      settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.30),
        HorizontalAccuracy = Length.FromMeters(16.30), //Table 13.3-3 of Uplane plan)
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
        {
          new SigmaXitem(XSigma.SigmaXis50,50,67), //Table 13.3-3 of Uplane plan
          new SigmaXitem(XSigma.SigmaXis50,100,95) //Table 13.3-3 of Uplane plan
        },
        NumberOfIterations = 0
      };

      // Runs last so the container default step sees every LBS setting made above.
      LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
    }
  }
}
