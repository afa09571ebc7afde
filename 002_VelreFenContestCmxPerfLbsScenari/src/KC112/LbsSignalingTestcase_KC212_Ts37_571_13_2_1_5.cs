using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Nr;

using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
  /// <summary>
  /// A-GPS and A-GLONASS sensitivity test with coarse time assistance over EN-DC with an LTE cell
  /// and an FR2 NR cell, using LPP on the control plane.
  /// </summary>
  public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_5 : LbsGnssSignalingTestcaseBase
  {
    public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_5()
    {
      // The same Guid is the test case id and the key for release visibility, so changing it
      // affects both.
      var testcaseId = new Guid("1160515B-0820-42A2-B95A-A6F26E92C1C1");
      this.Metadata = new TestMetadata
      {
        TestcaseNumber = "13.2.1-5",
        TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
        TestcaseId = testcaseId,
        RadioAccessTechnologies = "Lte,Nr",
        RsProductInformation = Products.KC212,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true,  // should be set to true only if dedicated KCs are switched off
      };
    }
    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// This function configures the testplan editor (part for test duration calculation, defining testloops, etc.)
    /// Please add specific testplan editor configuration from specific testcase testpackage project here.
    /// </summary>
    /// <param name="configurator">object allows to configure testplan editor</param>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      // A null configurator cannot be configured, so the method throws instead of failing later in
      // the chained calls.
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
      }

      // configure cell (Lte/Nr) setups of DL/UL sub testcases
      var setupCarrierAggregationNrDc = configurator                    // scenario configurator
                                                                        // Same configuration will be used for all cellConfigurations = list of 1 to n cells
                                         .SetupCellScenario(numberOfCells: 2)  // setup have 2 cells
                                         .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

      // API to setup separately for each cell and each band for each cell
      setupCarrierAggregationNrDc.SetupLteCell(0)
                              .SetBandwidthPerBand(new LteBandwidthPerCellProvider());//setup cells of that technology (Lte or Nr), filter some bands
      // Only FR2 bands are kept. NrBand.None is excluded explicitly so it is never offered as a
      // band.
      setupCarrierAggregationNrDc.SetupNrCell(1)
                              .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                              .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None); // use only FR2 bands

      // The extra R&D channel and bandwidth sweep is added only when R&D products are available
      // for this test case.
      if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
        // API to setup only one channelType for a perticular band/bandwidth pair
        // To configure the below setup atleat any two rnd api should be configured or none because, API has In built atleast two channels logic
        setupCarrierAggregationNrDc.SetupLteCell(0)// setup lte cell
                                   .Rnd
                                   .EnableAllBandwidths()
                                   .SetChannelTypeLowMidHigh()
                                   .Nop();

        // API to setup only one channelType for a perticular band/bandwidth pair
        // To configure the below setup atleat any two rnd api should be configured or none because, API has In built atleast two channels logic
        setupCarrierAggregationNrDc.SetupNrCell(1)
                                   .Rnd
                                   .EnableAllBandwidths()
                                   .SetChannelTypeLowMidHigh()
                                   .Nop();
      }

      // Configure EnvConditions testloop like:
      configurator.EnumLoop<EnvironmentalCondition>()
                  .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                  .Rnd.All();

      // activate only the A-GLONASS and A-GPS positioning methods for this test case
     configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AGlonass ||
                             x == GnssPositioningMethod.AGps)
                .Rnd.All();


     // activate only common signaling protocol for this test case
     configurator.EnumLoop<Technologies.Lbs.SignalingProtocolType>()
                .Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp);

    }

    protected override void InitializeSettings()
    {

      // Cell order matters: index 0 is the LTE cell and index 1 is the NR cell, matching
      // SetupLteCell(0) and SetupNrCell(1) in the testplan editor.
      Settings.CellSettings = new ICellSettingsCommon[]
      {
        new LteCellSettings()
        {
          // Both cells use SISO without noise at -85 dBm, so the radio link is not the limiting
          // factor for the positioning result.
          PhysicalCellId = 0,
          DownlinkAntennaSystem = AntennaSystem.Siso,
          UplinkAntennaSystem = AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85d.dBm(),
        },
        new NrCellSettings()
        {
          PhysicalCellId = 0,
          DownlinkAntennaSystem = AntennaSystem.Siso,
          UplinkAntennaSystem = AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85d.dBm(),
        }
      };

      // Option 3 is EN-DC with the LTE cell as anchor. EPS fallback is off.
      Settings.NetworkSettings = new NetworkSettingsContainer()
      {
        DeploymentOption = NetworkArchitectureDeployment.Option3,
        EpsFallBack = false,
      };

      // initialize test case relevant information
      Settings.SubTests = new[]
         {
         new SubTestContainer()
         {
           // There is a single time step, and every cell setting is reused as its time step cell
           // setting.
           TimeSteps = new[]                            // required because different azimuth changes heaving to be introduced in equals timesteps for all cells
           {
             new TimeStepSettings()                     // TimeStep = 1st timestep
             {
               // The step ends after 60 s.
               Timeout = TimeSpan.FromSeconds(60),
               Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
             },
           },
         },
       };

      // LBS - specific settings

      Settings.LbsSettings = new LbsSettingsContainer()
      {
        ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
        SignalingTransport = SignalingTransportMethod.C_PlaneIpTcp,
        AngleFormat = PositionAngleFormat.Decimal,
      };

      // setup GNSS scenario

      // Settings.LbsSettings.GnssSettings provides a collection with prepared scenarios
      IGnssTestScenario scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
      var sats1 = scenario1.SatellitesCollection;
      // All satellites are switched off first, so only the six set below are simulated in this
      // scenario.
      sats1.DeactivateAllSatellites(); // activate only required sats

      SpaceVehicleId Svid120Gps = new SpaceVehicleId(GnssStandard.Gps, 20);
      // One GPS satellite is 5 dB stronger (-141) than all the others (-146). Each satellite gets
      // its power before it is marked as simulated.
      sats1.SetSatellitePower(Svid120Gps, new PowerLog(-141));
      sats1[Svid120Gps].IsSimulated = true;

      SpaceVehicleId Svid128Gps = new SpaceVehicleId(GnssStandard.Gps, 28);
      sats1.SetSatellitePower(Svid128Gps, new PowerLog(-146));
      sats1[Svid128Gps].IsSimulated = true;

      SpaceVehicleId Svid132Gps = new SpaceVehicleId(GnssStandard.Gps, 32);
      sats1.SetSatellitePower(Svid132Gps, new PowerLog(-146));
      sats1[Svid132Gps].IsSimulated = true;

      SpaceVehicleId Svid5Glonass = new SpaceVehicleId(GnssStandard.Glonass, 5);
      sats1.SetSatellitePower(Svid5Glonass, new PowerLog(-146));
      sats1[Svid5Glonass].IsSimulated = true;

      SpaceVehicleId Svid10Glonass = new SpaceVehicleId(GnssStandard.Glonass, 10);
      sats1.SetSatellitePower(Svid10Glonass, new PowerLog(-146));
      sats1[Svid10Glonass].IsSimulated = true;

      SpaceVehicleId Svid20Glonass = new SpaceVehicleId(GnssStandard.Glonass, 20);
      sats1.SetSatellitePower(Svid20Glonass, new PowerLog(-146));
      sats1[Svid20Glonass].IsSimulated = true;

      // Index 0 and index 1 are the positions that ActiveScenario and GetTestScenario(0) refer to
      // further down.
      Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

      IGnssTestScenario scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
      var sats2 = scenario2.SatellitesCollection;
      sats2.DeactivateAllSatellites(); // activate only required sats

      SpaceVehicleId Svid1Gps = new SpaceVehicleId(GnssStandard.Gps, 1);
      sats2.SetSatellitePower(Svid1Gps, new PowerLog(-141));
      sats2[Svid1Gps].IsSimulated = true;

      SpaceVehicleId Svid8Gps = new SpaceVehicleId(GnssStandard.Gps, 8);
      sats2.SetSatellitePower(Svid8Gps, new PowerLog(-146));
      sats2[Svid8Gps].IsSimulated = true;

      SpaceVehicleId Svid26Gps = new SpaceVehicleId(GnssStandard.Gps, 26);
      sats2.SetSatellitePower(Svid26Gps, new PowerLog(-146));
      sats2[Svid26Gps].IsSimulated = true;

      SpaceVehicleId Svid8Glonass = new SpaceVehicleId(GnssStandard.Glonass, 8);
      sats2.SetSatellitePower(Svid8Glonass, new PowerLog(-146));
      sats2[Svid8Glonass].IsSimulated = true;

      // The "1" suffix only keeps the local names apart from the scenario 1 variables. It is the
      // same GLONASS slot number 10.
      SpaceVehicleId Svid10Glonass1 = new SpaceVehicleId(GnssStandard.Glonass, 10);
      sats2.SetSatellitePower(Svid10Glonass1, new PowerLog(-146));
      sats2[Svid10Glonass1].IsSimulated = true;

      SpaceVehicleId Svid20Glonass1 = new SpaceVehicleId(GnssStandard.Glonass, 20);
      sats2.SetSatellitePower(Svid20Glonass1, new PowerLog(-146));
      sats2[Svid20Glonass1].IsSimulated = true;

      Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

      // Index 1 refers to the scenario inserted at position 1 above. Changing the insert order
      // changes which satellite set is used.
      Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
      // This must run after ActiveScenario is set. It then returns scenario2, which was inserted
      // at index 1, so the start date and time of day below come from that scenario.
      IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

      Settings.LbsSettings.GnssSettings.TestEnable = true;
      Settings.LbsSettings.GnssSettings.TestType = GnssTestType.A_Glonass;

      Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
      // Worked example: a GPS time of week of 90000 s gives 90000 % 86400 = 3600 s, so the time of
      // day is 01:00:00. The week may span up to 604800 s, and the modulo keeps the result within
      // a single day.
      Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);  // seconds of day = GPS time of week modulo 86400 seconds
      Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

      // This reads the default reference position of the scenario at index 0, not the active one,
      // and replaces the ReferenceLocation set in the container above.
      Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

      // TS37571-1 13.2.1-5
      Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

      // The requested QoS is horizontal accuracy 19 and a 20 s response time. The pass limit below
      // allows 20.3 s, which is 0.3 s more than requested.
      Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
      // No time assistance is sent on reset, so the phone must work with the coarse time only.
      Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoTimeAssistanceSend;
      Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

      Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
      Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

      // The test position is drawn at random up to 3000 m from the reference position, at a height
      // between 0 and 500 m.
      Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
      Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A;

      // Pass limits: response within 20.3 s and horizontal error within 101.30 m. No residual
      // limits are used, since the minimum count is 0 and both bounds are null.
      Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

        HorizontalAccuracy = Length.FromMeters(101.30),

        MinimumNumberOfResiduals = 0,

        MaximumResidual = null,
        MinimumResidual = null,

        SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
        {
      new SigmaXitem(XSigma.X1, 50, 67),
      new SigmaXitem(XSigma.X2, 100, 95),
        },

        NumberOfIterations = 0, // ==> Only required if used for the evaluation during runtime
      };
      // This is called last, so it works on the scenarios, the active index and the measurement
      // settings as set above.
      LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);  // initialize the settings for the selected scenario
    }
  }
}
