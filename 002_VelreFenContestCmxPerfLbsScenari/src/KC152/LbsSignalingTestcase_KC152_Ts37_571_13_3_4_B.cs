/*
 * Defines one NR standalone GNSS signaling test case. The constructor fills in its metadata,
 * ConfigureTestplanEditor limits which parameters a test plan may sweep, and InitializeSettings
 * fills the shared Settings containers. InitializeSettings must create the cell array before the
 * sub-test, because the time step casts those same cell objects. It must also create the LBS
 * container before the two GNSS scenarios, because they are inserted into it. The finished LBS
 * container is passed to LbsContainerGnssSupport as the last step.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
 public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_4_B : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC152_Ts37_571_13_3_4_B()
    {
      // One Guid serves as the TestcaseId and as the key for ReleaseDefinition.IsInRelease, so
      // changing it changes both the identity and the visibility.
      Guid testId = new Guid("E0FE7BD1-6946-4D40-8E50-BAE1D2E9757B");
      // SemVersion.Parse with the Strict style throws if GitVersionInformation.SemVer is not a
      // strict semantic version, so constructing the test case would fail.
      Metadata =
        new TestMetadata
        {
          TestcaseNumber = "13.3-4_B",
          TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
          TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy SA FR1 Cplane",
          TestcaseId = testId,
          RadioAccessTechnologies = "Nr",
          RsProductInformation = Products.KC152,
          SpecificationData = Specification.Specifications.Ts37_571_1,
          IsVisible = ReleaseDefinition.IsInRelease(testId),
          RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
          IsVisibleWhenLicenseMissing = true
        };
    }
    public override ITestMetadata Metadata { get; set; }
    #region ConfigureTestPlanEditor Function

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
      }
    
      var cellScenarioCfg = configurator.SetupCellScenario(1);
      
      // Cell 0 offers only members of EnumValuesFr1, and NrBand.None is excluded explicitly, even
      // if that list contains it.
      cellScenarioCfg.SetupNrCell(0)
        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
        .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
      // The extra bandwidths and the low, mid and high channel setup for cell 0 are added only
      // when the R&D availability check returns true.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        cellScenarioCfg.SetupNrCell(0)
          .Rnd
          .EnableAllBandwidths()
          .SetChannelTypeLowMidHigh()
          .Nop();
      }
      // The sweep is restricted to four environmental conditions, and the R&D selection then takes
      // all four.
      configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn  || x == EnvironmentalCondition.Ll  || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
      // Only the MS-assisted and MS-based positioning methods (Msa and Msb) remain selectable.
      configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msa  || x == GnssPositioningMethod.Msb).Rnd.All();
      // Both the normal filter and the R&D filter allow only Lpp, so LPP is the only protocol
      // offered, consistent with the LPP QoS values set below.
      configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
    }
    #endregion

    #region InitializeSettings Function
    
    protected override void InitializeSettings()
    {
      #region Lbs Conformance Container
      #region Cell Settings
      // A single SISO NR cell with physical cell ID 0, noise off and a downlink power of -85 dBm.
      Settings.CellSettings = new ICellSettingsCommon[]
      {
        new NrCellSettings
        {
          PhysicalCellId = 0,
          DownlinkAntennaSystem = AntennaSystem.Siso,
          UplinkAntennaSystem = AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85.0.dBm(),
        }
      };
      #endregion
      #region Network Settings
      Settings.NetworkSettings = new NetworkSettingsContainer
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false,
      };
      #endregion
      #region SubTest Setings
      Settings.SubTests = new[]
      {
        new SubTestContainer
        {
          TimeSteps = new[]
          {
            new TimeStepSettings
            {
              Timeout = TimeSpan.FromSeconds(60),
              Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
            },
          }
        }
      };
      #endregion
      #region Lbs Settings
      // The zero reference location is replaced later by the default reference position of GNSS
      // scenario 0.
      Settings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
        SignalingTransport = SignalingTransportMethod.ControlPlaneOnly,
        AngleFormat = PositionAngleFormat.DeciDegrees,
      };
      #endregion
      #endregion
      #region Default GNSS Settings
      // A writable copy is requested from the read-only predefined scenario, and all satellite
      // edits below go to the returned object.
      var  gnssSettingsTestScenario1 = (IGnssTestScenario)((IReadOnly)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4).CreateWriteableCopy();
      SatelliteCollection satCollection1 = gnssSettingsTestScenario1.SatellitesCollection;
      // Every satellite is deactivated first, so only the six GPS satellites below are simulated.
      // Each one needs both a power of -128.5 and IsSimulated set.
      satCollection1.DeactivateAllSatellites();
      var satID1_G01 = new SpaceVehicleId(GnssStandard.Gps, 1);
      satCollection1.SetSatellitePower(satID1_G01, new PowerLog(-128.5));
      satCollection1[satID1_G01].IsSimulated = true;

      var satID1_G11 = new SpaceVehicleId(GnssStandard.Gps, 11);
      satCollection1.SetSatellitePower(satID1_G11, new PowerLog(-128.5));
      satCollection1[satID1_G11].IsSimulated = true;

      var satID1_G17 = new SpaceVehicleId(GnssStandard.Gps, 17);
      satCollection1.SetSatellitePower(satID1_G17, new PowerLog(-128.5));
      satCollection1[satID1_G17].IsSimulated = true;

      var satID1_G19 = new SpaceVehicleId(GnssStandard.Gps, 19);
      satCollection1.SetSatellitePower(satID1_G19, new PowerLog(-128.5));
      satCollection1[satID1_G19].IsSimulated = true;

      var satID1_G23 = new SpaceVehicleId(GnssStandard.Gps, 23);
      satCollection1.SetSatellitePower(satID1_G23, new PowerLog(-128.5));
      satCollection1[satID1_G23].IsSimulated = true;

      var satID1_G28 = new SpaceVehicleId(GnssStandard.Gps, 28);
      satCollection1.SetSatellitePower(satID1_G28, new PowerLog(-128.5));
      satCollection1[satID1_G28].IsSimulated = true;

      // Scenario 1 is inserted at index 0.
      Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssSettingsTestScenario1);

      // The second scenario follows the same pattern with a different set of GPS satellites: 1, 7,
      // 8, 17, 27 and 28.
      var  gnssSettingsTestScenario2 = (IGnssTestScenario)((IReadOnly)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4).CreateWriteableCopy();
      SatelliteCollection satCollection2 = gnssSettingsTestScenario2.SatellitesCollection;
      satCollection2.DeactivateAllSatellites();

      var satID2_G01 = new SpaceVehicleId(GnssStandard.Gps, 1);
      satCollection2.SetSatellitePower(satID2_G01, new PowerLog(-128.5));
      satCollection2[satID2_G01].IsSimulated = true;

      var satID2_G07 = new SpaceVehicleId(GnssStandard.Gps, 7);
      satCollection2.SetSatellitePower(satID2_G07, new PowerLog(-128.5));
      satCollection2[satID2_G07].IsSimulated = true;

      var satID2_G08 = new SpaceVehicleId(GnssStandard.Gps, 8);
      satCollection2.SetSatellitePower(satID2_G08, new PowerLog(-128.5));
      satCollection2[satID2_G08].IsSimulated = true;

      var satID2_G17 = new SpaceVehicleId(GnssStandard.Gps, 17);
      satCollection2.SetSatellitePower(satID2_G17, new PowerLog(-128.5));
      satCollection2[satID2_G17].IsSimulated = true;

      var satID2_G27 = new SpaceVehicleId(GnssStandard.Gps, 27);
      satCollection2.SetSatellitePower(satID2_G27, new PowerLog(-128.5));
      satCollection2[satID2_G27].IsSimulated = true;

      var satID2_G28 = new SpaceVehicleId(GnssStandard.Gps, 28);
      satCollection2.SetSatellitePower(satID2_G28, new PowerLog(-128.5));
      satCollection2[satID2_G28].IsSimulated = true;

      Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssSettingsTestScenario2);

      // The scenario at index 1 becomes active, yet the reference location below is taken from
      // index 0.
      Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
      
      var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
      Settings.LbsSettings.GnssSettings.TestEnable = true;
      Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
      Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
      // Time of day is the GPS time of week modulo one day. For example, 183600 s minus 2 × 86400
      // leaves 10800 s, which is 03:00:00.
      Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
      Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
      
      Settings.LbsSettings.ReferenceLocation = (Settings.LbsSettings.GnssSettings.GetTestScenario(0)).DefaultReferencePosition;
      
      Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

      Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
      // The LPP QoS asks for a horizontal accuracy of 6 and a response time of 20 s. The
      // response-time limit further down is 20.3 s.
      Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
      Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
      Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.HighAccuracyTime;
      Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtBeginning;
      Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      // Sigma evaluation is off, so the sigma limit items defined below are configured but this
      // flag disables them.
      Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7Point4;

      // L1 and L5 are added to the list, and that same list object is then stored as the GPS entry
      // of the dictionary.
      Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
      Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
      Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps,
        Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
      Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
      Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
      #endregion
      #region Lbs limits settings
      // The pass limits are a 20.3 s response time and a 16.3 m horizontal accuracy. Residual
      // checks are disabled: the minimum count is zero and both bounds are null.
      Settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(16.3),
        MinimumNumberOfResiduals = 0u,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
        {
          new SigmaXitem(XSigma.Sigma_1, 50, 67),
          new SigmaXitem(XSigma.Sigma_1, 100, 95)
        },
        NumberOfIterations = 0
      };
      #endregion
      // This runs last, so it sees every LBS and GNSS value set above.
      LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
    #endregion
  }
}
