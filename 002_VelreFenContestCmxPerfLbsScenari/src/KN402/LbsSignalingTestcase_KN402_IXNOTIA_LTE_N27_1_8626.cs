/*
 * Defines one LBS signaling test case that pairs an LTE band 12 cell with an NR band n66 cell in
 * an EN-DC setup and runs an emergency-call GNSS positioning check. The constructor fills the
 * metadata. ConfigureTestplanEditor narrows the editor's cell, band and enum loops to those
 * choices. InitializeSettings writes cells, network, one sub-test, two GNSS scenarios, measurement
 * values and limits into the shared Settings object, in that order. It ends with the
 * default-container call, after the LBS settings are filled.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Runtime.InteropServices;
   using System.Threading;

   using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
   using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
   using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
   using VelreFen.Contest.CmxPerf.Lbs.Common;
   using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
   using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
   using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
   using VelreFen.Contest.CommonTypes;
   using VelreFen.Contest.CommonTypes.Enumerations;
   using VelreFen.Contest.Technologies.Lbs;
   using VelreFen.Contest.Technologies.LTE;
   using VelreFen.Contest.Technologies.Nr;

   using Semver;

   using static VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

   /// <summary>VoLTE E911 MS-Assisted Nominal Accuracy with valid UICC - Band 12 &amp; 5G Band n66.</summary>
   public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8626 : LbsGnssSignalingTestcaseBase
   {
      /// <summary>Initializes a new instance of the <see cref="LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8626"/> class.</summary>
      public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8626()
      {
         // The same GUID is both the TestcaseId and the key passed to
         // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
         var tcGuid = new Guid("7ACA2E82-F1E4-4041-BE00-3EABC3E7621B");
         // SemVersionStyles.Strict makes Parse throw if GitVersionInformation.SemVer is not a
         // strict semantic version, so construction fails on a malformed build version.
         Metadata = new TestMetadata
         {
            TestcaseNumber = "LTE-N27-1-8626",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "VoLTE E911 MS-Assisted Nominal Accuracy with valid UICC - Band 12 & 5G Band n66",
            TestcaseId = tcGuid,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KN402,
            SpecificationData = IXNOTIA_10776,
            IsVisible = ReleaseDefinition.IsInRelease(tcGuid),
            RuntimeInfo =
                  new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = false
         };
      }

      /// <inheritdoc/>
      public override ITestMetadata Metadata { get; set; }

      /// <inheritdoc/>
      public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
      {
         // Checked before any call on configurator, so a null argument fails here with a named
         // ArgumentNullException rather than a NullReferenceException later.
         if (configurator is null)
         {
            throw new ArgumentNullException(nameof(configurator), nameof(configurator) + " is null in ConfigureTestplanEditor");
         }

         // The cast throws InvalidCastException if SetupEnDc returns an object without this
         // interface. Cell index 0 is set up as LTE and index 1 as NR, matching the order of the
         // CellSettings array in InitializeSettings.
         ICellScenarioConfiguratorCarrierAggregationFilterEndc conf = (ICellScenarioConfiguratorCarrierAggregationFilterEndc)configurator.SetupCellScenario(2).SetupEnDc(1, 1);

         // LTE Cell
         conf.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider()).FilterBands(x => x == LteBand.Fdd12);

         // NR Cell
         conf.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz10).SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10).FilterBands(x => x == NrBand.N66);

         // R&D Extensions
         if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
         {
            // The R&D branch widens bandwidths and channel types but repeats the band filters, so
            // even R&D runs stay on band 12 and n66.
            conf.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd12);
            conf.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N66);
         }

         // Initial Loop: Enum Loops for conditions and type
         configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
         // Each loop is filtered to a single value. Here, as for EnvironmentalCondition, Rnd.All()
         // reopens every value in R&D mode.
         configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssisted).Rnd.All();
         // Unlike the two loops above, the R&D path also keeps only Control_Plane.
         configurator.EnumLoop<SignalingProtocolType>()
             .Filter(x => x == SignalingProtocolType.Control_Plane).Rnd.Filter(x => x == SignalingProtocolType.Control_Plane);
      }

      /// <inheritdoc/>
      protected override void InitializeSettings()
      {
         // Local alias for Settings; every assignment below mutates that same object.
         var settings = Settings;
         // LTE comes first and NR second, so position 0 and 1 line up with the editor's cell
         // indices. Both cells use physical cell ID 0, SISO, no noise and -85 dBm downlink.
         settings.CellSettings = new ICellSettingsCommon[]
            {
             new LteCellSettings
             {
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85d.dBm(),
             },
             new NrCellSettings
             {
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85d.dBm(),
             },
            };

         // Option3 is the EN-DC non-standalone architecture, consistent with the LTE anchor plus
         // NR cell configured above.
         settings.NetworkSettings = new NetworkSettingsContainer
         {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false
         };

         // One sub-test holding one time step with a 60 s timeout.
         settings.SubTests = new SubTestContainer[]
            {
               new ()
               {
                  TimeSteps = new TimeStepSettings[]
                     {
                        new ()
                        {
                           // Cast fails with InvalidCastException if either cell settings object
                           // is not a TimeStepCellSettings. ToArray copies the current array, so
                           // CellSettings must be assigned before this point.
                           Timeout = TimeSpan.FromSeconds(60),
                           Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                     },
               },
            };

         // The zero latitude, longitude and height are overwritten further down with the default
         // reference position of scenario 0.
         settings.LbsSettings = new LbsSettingsContainer()
         {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0)),
            SignalingTransport = SignalingTransportMethod.RrcOverTcp,
            AngleFormat = PositionAngleFormat.Deg,
         };

         // Initial Loop Test Scenario Stationary
         var testscenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
         // After DeactivateAllSatellites, only the eight GPS vehicles set below (1, 4, 11, 17, 19,
         // 20, 23, 28) are simulated, each at -130 PowerLog. Each pair of lines sets power first
         // and then marks the vehicle simulated.
         var scSat = testscenario1.SatellitesCollection;
         // Deactivate all satellites first
         scSat.DeactivateAllSatellites();
         var SV = new SpaceVehicleId(GnssStandard.Gps, 1);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 4);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 11);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 17);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 19);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 20);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 23);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         SV = new SpaceVehicleId(GnssStandard.Gps, 28);
         scSat.SetSatellitePower(SV, new PowerLog(-130));
         scSat[SV].IsSimulated = true;
         // Stored at index 0; ActiveScenario and GetTestScenario(0) refer to scenarios by this
         // index.
         settings.LbsSettings.GnssSettings.InsertTestScenario(0, testscenario1);

         // Initial Loop Test Scenario High Mobility
         var testscenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
         // Same pattern for the second scenario, with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28
         // at -130 each.
         var scSat2 = testscenario2.SatellitesCollection;
         // Deactivate all satellites first
         scSat2.DeactivateAllSatellites();
         var SV2 = new SpaceVehicleId(GnssStandard.Gps, 1);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 7);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 8);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 15);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 17);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 26);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 27);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         SV2 = new SpaceVehicleId(GnssStandard.Gps, 28);
         scSat2.SetSatellitePower(SV2, new PowerLog(-130));
         scSat2[SV2].IsSimulated = true;
         // Stored at index 1, which is the index selected as active below.
         settings.LbsSettings.GnssSettings.InsertTestScenario(1, testscenario2);

         // LBS Emergency Should be activated
         settings.Common.UseEmergencyCall = true;
         // The emergency call is both enabled and required.
         settings.Common.IsEmergencyCallMandatory = true;

         // Set the active LBS Scenario (index of test scenarios Stationary = 0 and High Mobility = 1) - mandatory for all LBS cases
         settings.LbsSettings.GnssSettings.ActiveScenario = 1;
         // ActiveScenario is assigned first, so this returns the index 1 scenario. Its
         // NominalStartTime then drives the scenario date and time of day.
         var activeTestScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

         settings.LbsSettings.GnssSettings.TestEnable = true;
         settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

         // Common Settings which should be same for all lbs cases and for all scenarios
         settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
         // GPS time of week modulo one day gives seconds since midnight. For example, 200000 s
         // into the week gives 200000 - 172800 = 27200 s, i.e. 07:33:20.
         settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
         settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

         // The reference position comes from scenario 0, while the timing values above come from
         // the active scenario 1.
         settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
         settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
         settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
         // The QoS values requested in LPP (10 and 20 s) differ from the pass limits further down
         // (31.3 m and 20.3 s).
         settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
         settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
         settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TTS;
         settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Default;
         settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
         settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
         // The generated position may lie between 0 and 500 m above sea level and up to 3000 m
         // from the reference position.
         settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
         settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
         settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
         settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SubClause6_7_3;

         // testcase limits 
         settings.LbsbsLimitsSettings = new LbsLimitsContainer
         {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(31.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                  {
                     new SigmaXitem(XSigma.Sigma1, 50, 67),
                     new SigmaXitem(XSigma.Sigma1, 100, 95),
                  },
            NumberOfIterations = 0
         };
         // Runs after every LbsSettings assignment, so it receives the container with all values
         // above already set.
         LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
      }
   }
}
