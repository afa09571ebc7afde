/*
 * Builds one fixed GNSS positioning signaling test case on a single NR cell. It declares its
 * metadata, the test-plan choices the editor may offer, and every setting the run needs. The
 * constructor fills Metadata. ConfigureTestplanEditor limits the bands, environmental conditions,
 * positioning methods and protocol type. InitializeSettings builds the cell, network, subtest,
 * LBS, GNSS and limit containers. It then inserts two multipath satellite scenarios at indexes 0
 * and 1 and makes index 1 the active one.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
  using System;
  using System.Linq;

  using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
  using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
  using VelreFen.Contest.CmxPerf.Lbs.Common;
  using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
  using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
  using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
  using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
  using VelreFen.Contest.CommonTypes;
  using VelreFen.Contest.Technologies.Lbs;
  using VelreFen.Contest.Technologies.Nr;

  using Product = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;

  /// <summary>
  /// Sealed test case that gets its GNSS signaling behaviour from LbsGnssSignalingTestcaseBase and
  /// supplies only metadata, editor filters and settings.
  /// </summary>
  public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_12_B : LbsGnssSignalingTestcaseBase
  {
    /// <summary>
    /// Sets Metadata once per instance, so each created test case carries its own TestMetadata
    /// object.
    /// </summary>
    public LbsSignalingTestcase_KC152_Ts37_571_13_5_12_B()
    {
      // The same parsed Guid is used as TestcaseId and as the key for
      // ReleaseDefinition.IsInRelease, so both always refer to one identifier.
      var testcaseGuid = Guid.Parse("E0D7C297-A16F-4F76-9A0F-6C572288D222");
      // The version comes from GitVersionInformation.SemVer parsed in strict mode, so a version
      // string that is not strict SemVer makes this constructor throw.
      this.Metadata = new TestMetadata()
      {
        TestcaseNumber = "13.5-12_B",
        TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-GAL & A-GLO Multi-Path SA FR1 Cplane",
        TestcaseId = testcaseGuid,
        RadioAccessTechnologies = "Nr",
        RsProductInformation = Product.KC152,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
        IsVisibleWhenLicenseMissing = true
      };
    }

    /// <inheritdoc />
    #region IMPLEMENT
    public override ITestMetadata Metadata { get; set; }

    /// <inheritdoc />
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // Fails fast with the method name in the message instead of a NullReferenceException at the
      // first configurator call.
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"configurator is null in {nameof(ConfigureTestplanEditor)}");
      }
      
      // Sets up a cell scenario with one cell; that cell is then reached as index 0.
      var cell0Scenario = configurator.SetupCellScenario(1);
      // Band choices are kept to FR1 values, and NrBand.None is removed even if the FR1 list
      // contains it.
      cell0Scenario.SetupNrCell(0)
      .SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && (x != NrBand.None));

      // R&D options are added only when the provider reports R&D availability for this test case;
      // otherwise only the filtered bands above apply.
      if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        // Calls SetupNrCell(0) again on the same scenario so the R&D bandwidth and low/mid/high
        // channel options go onto the cell configured above.
        cell0Scenario.SetupNrCell(0).Rnd
        .EnableAllBandwidths()
        .SetChannelTypeLowMidHigh()
        .Nop();
      }

      // Four environmental conditions are offered: Nn, Ll, Ln and Lh; with R&D the same filtered
      // set is enabled in full.
      configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
        .Rnd.All();

      // Offers only the UE-based GNSS method and its enhanced vertical speed variant.
      configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.GnssUeBasedEnhancedVerticalSpeed || x == GnssPositioningMethod.GnssUeBased)
        .Rnd.All();

      //Signally protocol type for this testcase is Cplane
      configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Cplane).Rnd.Filter(x => x == SignalingProtocolType.Cplane);
    }

    /// <summary>
    /// Builds the settings in order: cells, network, subtests, LBS base, two GNSS scenarios, active
    /// scenario and timing, measurement options, limits, and last the default LBS container step.
    /// </summary>
    protected override void InitializeSettings()
    {
      //  ---- Configure cells ----------------------------------------------------------------------
      this.Settings.CellSettings = new ICellSettingsCommon[]{
        new NrCellSettings {
          // A single NR cell with SISO antennas in both directions, no noise and a downlink power
          // of -85 dBm.
          PhysicalCellId = 0, // Physical cell id
          DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso, 
          UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85.dBm()
        }
      };

      //  ---------- NetworkArchitectureSettings -----------------------
      this.Settings.NetworkSettings = new PropertyContainer.NetworkSettingsContainer()
      {
        DeploymentOption = NetworkArchitectureDeployment.Option2,
        EpsFallBack = false,
      };

      // ---------- SubTestSettings -----------------------------------

      this.Settings.SubTests = new SubTestContainer[]
      {
        new SubTestContainer
        {
          // The one time step reuses the cell settings array; Cast throws InvalidCastException
          // during ToArray if any element is not a TimeStepCellSettings. The step times out after
          // 60 s.
          TimeSteps = new TimeStepSettings[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() }, }
        }
      };

      // ---------------------- LbsSettings ---------------------------      
      this.Settings.LbsSettings = new LbsSettingsContainer()
      {
        ReferenceLocation = new LocationSpherical(0.0.AsDegree(), 0.0.AsDegree(), 0.0.AsMeters()),
        SignalingTransport = SignalingTransportMethod.LPP,
        AngleFormat = PositionAngleFormat.Calculated,
      };

      // ------------------ GnssSettings ---------------------- 
      //------------------------GnssTestScenario---------------------
     
      //---------------------GnssTestScenario 1 TS#30---------------
      var lbsTestScenario1 = (Contest.Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
      // Works on a writeable copy, so the changes below go to this copy and not to the predefined
      // scenario object.
      var satelliteCollection1 = lbsTestScenario1.SatellitesCollection;
      // All satellites are deactivated first; each satellite used is then given a power and
      // IsSimulated one by one.
      satelliteCollection1.DeactivateAllSatellites();

      var svIdHb1Tss30 = new SpaceVehicleId(GnssStandard.Gps, 20);
      // GPS PRN 20 is a plain satellite at -128.5 dBW; its partner below, PRN 32, has the same
      // direct power plus multipath.
      satelliteCollection1.SetSatellitePower(svIdHb1Tss30, -128.5.dBW());
      satelliteCollection1[svIdHb1Tss30].IsSimulated = true;

      var svIdMp1Tss30 = new SpaceVehicleId(GnssStandard.Gps, 32);
      satelliteCollection1.SetSatellitePower(svIdMp1Tss30, -128.5.dBW());
      satelliteCollection1[svIdMp1Tss30].IsSimulated = true;
      satelliteCollection1[svIdMp1Tss30].MultipathEnabled = true;
      // The multipath component sits 6.2 dB under the direct signal: -134.7 dBW against -128.5
      // dBW. It has a 0.5 time shift and a -0.1 Hz Doppler offset.
      satelliteCollection1[svIdMp1Tss30].MultipathPower = -134.7.dBW();
      satelliteCollection1[svIdMp1Tss30].MultipathTimeShift = 0.5;
      satelliteCollection1[svIdMp1Tss30].MultipathDopplerShift = (-0.1).AsHertz();

      var svIdHb2Tss30 = new SpaceVehicleId(GnssStandard.Galileo, 5);
      satelliteCollection1.SetSatellitePower(svIdHb2Tss30, -127.dBW());
      satelliteCollection1[svIdHb2Tss30].IsSimulated = true;

      var svIdMp2Tss30 = new SpaceVehicleId(GnssStandard.Galileo, 18);
      satelliteCollection1.SetSatellitePower(svIdMp2Tss30, -127.dBW());
      satelliteCollection1[svIdMp2Tss30].IsSimulated = true;
      satelliteCollection1[svIdMp2Tss30].MultipathEnabled = true;
      // For Galileo the multipath level is 4.7 dB below direct: -131.7 dBW against -127 dBW.
      satelliteCollection1[svIdMp2Tss30].MultipathPower = -131.7.dBW();
      satelliteCollection1[svIdMp2Tss30].MultipathTimeShift = 0.5;
      satelliteCollection1[svIdMp2Tss30].MultipathDopplerShift = (-0.1).AsHertz();


      var svIdHb3Tss30 = new SpaceVehicleId(GnssStandard.Glonass, 5);
      satelliteCollection1.SetSatellitePower(svIdHb3Tss30, -131.dBW());
      satelliteCollection1[svIdHb3Tss30].IsSimulated = true;

      var svIdMp3Tss30 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satelliteCollection1.SetSatellitePower(svIdMp3Tss30, -131.dBW());
      satelliteCollection1[svIdMp3Tss30].IsSimulated = true;
      satelliteCollection1[svIdMp3Tss30].MultipathEnabled = true;
      // For GLONASS the gap is larger, 12.7 dB: -143.7 dBW against -131 dBW.
      satelliteCollection1[svIdMp3Tss30].MultipathPower = -143.7.dBW();
      satelliteCollection1[svIdMp3Tss30].MultipathTimeShift = 0.5;
      satelliteCollection1[svIdMp3Tss30].MultipathDopplerShift = (-0.1).AsHertz();
      // Scenario 1 goes in at index 0. ReferenceLocation is later taken from this index even
      // though index 1 becomes active.
      this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, lbsTestScenario1);

      //---------------------GnssTestScenario 2 TS#1---------------
      var lbsTestScenario2 = (Contest.Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
      // Second scenario, built the same way, with a different satellite set: one plain and one
      // multipath GPS, two multipath Galileo, and one plain and one multipath GLONASS.
      var satelliteCollection2 = lbsTestScenario2.SatellitesCollection;
      satelliteCollection2.DeactivateAllSatellites();

      var svIdHb1Ts1 = new SpaceVehicleId(GnssStandard.Gps, 1);
      satelliteCollection2.SetSatellitePower(svIdHb1Ts1, -128.5.dBW());
      satelliteCollection2[svIdHb1Ts1].IsSimulated = true;

      var svIdMp1Ts1 = new SpaceVehicleId(GnssStandard.Gps, 8);
      satelliteCollection2.SetSatellitePower(svIdMp1Ts1, -128.5.dBW());
      satelliteCollection2[svIdMp1Ts1].IsSimulated = true;
      satelliteCollection2[svIdMp1Ts1].MultipathEnabled = true;
      satelliteCollection2[svIdMp1Ts1].MultipathPower = -134.7.dBW();
      satelliteCollection2[svIdMp1Ts1].MultipathTimeShift = 0.5;
      satelliteCollection2[svIdMp1Ts1].MultipathDopplerShift = (-0.1).AsHertz();


      // No plain Galileo satellite is set here; both Galileo entries carry multipath at the same
      // powers as in scenario 1.
      var svIdMp2Ts1 = new SpaceVehicleId(GnssStandard.Galileo, 26);
      satelliteCollection2.SetSatellitePower(svIdMp2Ts1, -127.dBW());
      satelliteCollection2[svIdMp2Ts1].IsSimulated = true;
      satelliteCollection2[svIdMp2Ts1].MultipathEnabled = true;
      satelliteCollection2[svIdMp2Ts1].MultipathPower = -131.7.dBW();
      satelliteCollection2[svIdMp2Ts1].MultipathTimeShift = 0.5;
      satelliteCollection2[svIdMp2Ts1].MultipathDopplerShift = (-0.1).AsHertz();

      var svIdMp3Ts1 = new SpaceVehicleId(GnssStandard.Galileo, 30);
      satelliteCollection2.SetSatellitePower(svIdMp3Ts1, -127.dBW());
      satelliteCollection2[svIdMp3Ts1].IsSimulated = true;
      satelliteCollection2[svIdMp3Ts1].MultipathEnabled = true;
      satelliteCollection2[svIdMp3Ts1].MultipathPower = -131.7.dBW();
      satelliteCollection2[svIdMp3Ts1].MultipathTimeShift = 0.5;
      satelliteCollection2[svIdMp3Ts1].MultipathDopplerShift = (-0.1).AsHertz();

      var svIdHb4Ts1 = new SpaceVehicleId(GnssStandard.Glonass, 10);
      satelliteCollection2.SetSatellitePower(svIdHb4Ts1, -131.dBW());
      satelliteCollection2[svIdHb4Ts1].IsSimulated = true;

      var svIdMp4Ts1 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      satelliteCollection2.SetSatellitePower(svIdMp4Ts1, -131.dBW());
      satelliteCollection2[svIdMp4Ts1].IsSimulated = true;
      satelliteCollection2[svIdMp4Ts1].MultipathEnabled = true;
      satelliteCollection2[svIdMp4Ts1].MultipathPower = -143.7.dBW();
      satelliteCollection2[svIdMp4Ts1].MultipathTimeShift = 0.5;
      satelliteCollection2[svIdMp4Ts1].MultipathDopplerShift = (-0.1).AsHertz();

      // Inserted at index 1, after index 0 exists, so the two indexes line up with the
      // ActiveScenario value below.
      this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, lbsTestScenario2);


      // Index 1 selects the second scenario. It must be set before GetActiveScenario is read on
      // the next line.
      this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
      var scenarioActive = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
      this.Settings.LbsSettings.GnssSettings.TestEnable = true;
      this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.LtePerformance;

      this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenarioActive.NominalStartTime;
      // Time of day is the GPS time of week modulo one day; for example 90000 s of week gives
      // 90000 % 86400 = 3600 s, that is 01:00:00.
      this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenarioActive.NominalStartTime.GpsTimeOfWeek % 86400);
      this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
      // Replaces the zero location set in the LbsLimitsContainer-less initializer above with
      // scenario 0's default reference position.
      this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

      this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      // The LPP QoS horizontal accuracy and the 20 s response time are the values requested from
      // the UE. The limits below allow 20.3 s and 101.3 m.
      this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

      this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Ecid_Based_Ta;
      this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EtcResetOnFirstDelivery;
      this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false; //2DError

      this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
      this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
      this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
      // Height is kept between 0 and 500 m, and random locations stay within 3000 m of the
      // reference position.
      this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._7_2_7_Enhanced;

      // ------------------ limits settings ---------------------- 
      this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(101.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
        {
          new SigmaXitem(XSigma._1,50,67),
          new SigmaXitem(XSigma._1,100,95),
        },
        NumberOfIterations = 0
      };

      // Called last, after every LbsSettings value above has been assigned.
      LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
    }
    #endregion
  }
}
