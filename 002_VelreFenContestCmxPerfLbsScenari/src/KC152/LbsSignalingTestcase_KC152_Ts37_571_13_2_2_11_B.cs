/*
 * Defines an NR FR1 control-plane GNSS sensitivity signaling testcase covering GPS, GLONASS and
 * BeiDou with fine time assistance. The constructor fills the testcase metadata.
 * ConfigureTestplanEditor limits which cells, bands, environmental conditions, positioning methods
 * and protocols the editor offers, and adds wider R&D coverage only when the R&D provider allows
 * it. InitializeSettings builds the defaults: one NR cell, one subtest with one time step that
 * reuses that cell, and two GNSS scenarios of six satellites each. It then makes the second
 * scenario active, takes the timing values from it, sets the pass limits and finally passes the
 * container to LbsContainerGnssSupport.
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
  /// KC152_LBS_SIGNALING_A-GPS_A-GLO_A-BDS_SENS_FINE_TIME_SA_NR FR 1_Cplane
  /// </summary>
  public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_11_B
      : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_11_B()
    {
      // The GUID is held in a local because it is used twice, as TestcaseId and as the key for
      // ReleaseDefinition.IsInRelease, so the identity and the visibility check always refer to
      // the same testcase.
      var testcaseId = new Guid("858429A0-AFA8-491C-A9C2-BBB806FD2156");
      // The version is parsed from GitVersionInformation.SemVer in strict style, so a version
      // string that does not fully conform makes construction fail rather than yield a partial
      // version.
      Metadata = new TestMetadata
                 {
                   TestcaseNumber = "13.2.2-11_B",
                   TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                   TestcaseDescription = "A-GPS & A-GLO & A-BDS Sensitivity Fine time assistance SA FR1 Cplane",
                   TestcaseId = testcaseId,
                   RadioAccessTechnologies = "Nr",
                   RsProductInformation = Products.KC152,
                   SpecificationData = Specifications.Ts37_571_1,
                   IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                   RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0),
                                                 TimeSpan.FromMinutes(5.0)),
                   IsVisibleWhenLicenseMissing = true
                 };
    }

    /// <summary>
    /// Gets or sets a value used to extend the testcase metadata.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Rejects a null configurator up front, before any editor setup has been done.
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
      }

      // Cell config is needed for calibration on NR
      var bandwidthFr1Multiple = new NrBandwidthPerCellProvider();

      // Passed to SetupCellScenario as a count of one; the cell calls below set up cell 0 only.
      const ushort lastCellOverrideCount = 1;
      var cellConfiguratorScenario = configurator.SetupCellScenario(lastCellOverrideCount);

      // Cell 0 takes its bandwidths from an NrBandwidthPerCellProvider, and a band is kept only if
      // it is in EnumValuesFr1 and is not NrBand.None.
      cellConfiguratorScenario
          .SetupNrCell(0)
          .SetBandwidthPerBand(bandwidthFr1Multiple)
          .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

      // The R&D additions are made only when GetRnDAvailabilityForTestCase returns true: all
      // bandwidths and low, mid and high channel types on cell 0, with Nop closing the chain.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        // R&D Coverage: Actually only c1 required, adding before NoP to allow later refactor
        cellConfiguratorScenario
          .SetupNrCell(0)
          .Rnd
          .EnableAllBandwidths()
          .SetChannelTypeLowMidHigh()
          .Nop();
      }

      // Four environmental conditions are offered: Nn, Ll, Ln and Lh. Rnd.All then enables all of
      // them for R&D runs.
      configurator
        .EnumLoop<EnvironmentalCondition>()
        .Filter(x => x == EnvironmentalCondition.Nn
          || x == EnvironmentalCondition.Ll
          || x == EnvironmentalCondition.Ln
          || x == EnvironmentalCondition.Lh)
        .Rnd.All();

      // Only the UE-based and UE-assisted positioning methods are offered, and R&D runs get both.
      configurator
        .EnumLoop<GnssPositioningMethod>()
        .Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
        .Rnd.All();

      // The normal and R&D filters both keep only LppOverC, so every run uses LPP over the control
      // plane.
      configurator
        .EnumLoop<SignalingProtocolType>()
        .Filter(x => x == SignalingProtocolType.LppOverC)
        .Rnd
        .Filter(x => x == SignalingProtocolType.LppOverC);
    }

    /// <summary>
    /// Define the default testcase settings.
    /// These settings are often overwritten by the testcaseconfiguration
    /// </summary>
    protected override void InitializeSettings()
    {
      var lbsSettings = Settings;
      // A single SISO NR cell with physical cell id 0, noise off and a downlink power of -85 dBm.
      lbsSettings.CellSettings = new ICellSettingsCommon[]
                                 {
                                       new NrCellSettings
                                       {
                                         PhysicalCellId = 0,
                                         DownlinkAntennaSystem = AntennaSystem.Siso,
                                         UplinkAntennaSystem = AntennaSystem.Siso,
                                         NoiseEnabled = false,
                                         DownlinkPower = -85d.dBm(),
                                       },
                                 };

      lbsSettings.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false
      };

      // One subtest containing one time step with a 60 second timeout.
      lbsSettings.SubTests = new SubTestContainer[]
                              {
                                 new SubTestContainer
                                  {
                                    TimeSteps = new [] {
                                                         new TimeStepSettings
                                                         {
                                                           // The time step reuses the cell settings through
                                                           // Cast<TimeStepCellSettings>, which throws at
                                                           // enumeration if an element cannot be converted to
                                                           // that type. Any new cell settings class added to
                                                           // the array must therefore derive from it.
                                                           Timeout = TimeSpan.FromSeconds(60),
                                                           Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                         },
                                   },
                                 },
                              };

      // The zero reference location set here is overwritten later in this method with the default
      // reference position of scenario 0.
      lbsSettings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
        SignalingTransport = SignalingTransportMethod.ApplicationData,
        AngleFormat = PositionAngleFormat.Degree,
      };

      // Position scenarios setting for GNSS
      var gnssPosition = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

      // All satellites are deactivated first, so only the six listed below are active. Each one
      // gets a power and is then marked as simulated: two GPS, two GLONASS and two BeiDou.
      var sats = gnssPosition.SatellitesCollection;
      sats.DeactivateAllSatellites();

      var g1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
      sats.SetSatellitePower(g1, new PowerLog(-146d));
      sats[g1].IsSimulated = true;

      var g2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
      sats.SetSatellitePower(g2, new PowerLog(-146d));
      sats[g2].IsSimulated = true;

      var l19 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
      sats.SetSatellitePower(l19, new PowerLog(-146d));
      sats[l19].IsSimulated = true;

      var l23 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
      sats.SetSatellitePower(l23, new PowerLog(-146d));
      sats[l23].IsSimulated = true;

      // This BeiDou satellite is set to -141 dBm, 5 dB above the other five at -146 dBm.
      var b1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
      sats.SetSatellitePower(b1, new PowerLog(-141d));
      sats[b1].IsSimulated = true;

      var b7 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
      sats.SetSatellitePower(b7, new PowerLog(-146d));
      sats[b7].IsSimulated = true;

      // The first scenario goes in at index 0, which later supplies the reference location.
      lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssPosition);

      var gnssPosition2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

      // The second scenario follows the same pattern: all satellites deactivated, then six
      // re-enabled, but all six at -146 dBm.
      var sats2 = gnssPosition2.SatellitesCollection;
      sats2.DeactivateAllSatellites();

      var g3 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
      sats2.SetSatellitePower(g3, new PowerLog(-146.0d));
      sats2[g3].IsSimulated = true;

      var g4 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
      sats2.SetSatellitePower(g4, new PowerLog(-146.0d));
      sats2[g4].IsSimulated = true;

      var l8 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
      sats2.SetSatellitePower(l8, new PowerLog(-146.0d));
      sats2[l8].IsSimulated = true;

      var l11 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
      sats2.SetSatellitePower(l11, new PowerLog(-146.0d));
      sats2[l11].IsSimulated = true;

      var b4 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
      sats2.SetSatellitePower(b4, new PowerLog(-146.0d));
      sats2[b4].IsSimulated = true;

      var b5 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
      sats2.SetSatellitePower(b5, new PowerLog(-146d));
      sats2[b5].IsSimulated = true;

      lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssPosition2);
      // Scenario 1 becomes active, so the timing values below come from the second scenario.
      lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

      // This is read after ActiveScenario is set. Reading it earlier would return whichever
      // scenario was active before.
      var scenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();

      lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
      lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.UeSensitivity;
      lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
      // Time of day is the GPS time of week modulo one day in seconds. For example, 100000 s into
      // the week gives 100000 % 86400 = 13600 s, which is 03:46:40.
      lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % TimeSpan.FromDays(1).TotalSeconds);
      lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
      // Takes the reference location from scenario 0 even though scenario 1 is active.
      lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
      // The time-of-day settings allow up to 1800 ms of offset and a 120 s time jump.
      lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
      lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
      // The LPP QoS asks for horizontal accuracy code 19 and a 20 second response time.
      lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Sib16Legacy;
      lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterFirstCycle;
      lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestingUeBasedAgpsAndAutonomousPositioning;
      // The response time limit of 20.3 s is slightly above the 20 s QoS response time requested
      // above. The horizontal accuracy limit is 101.3 m. Two 2-sigma items pair 50 with 67 and 100
      // with 95, and sigma evaluation is disabled above.
      lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(101.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
        { new SigmaXitem(XSigma.X2, 50, 67),
          new SigmaXitem(XSigma.X2, 100, 95)
        },
        NumberOfIterations = 0
      };

      // Called last, once all LbsSettings values of this method are in place.
      LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
    }
  }
}
