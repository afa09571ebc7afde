/*
 * Defines one A-GNSS signaling test case. The constructor records its metadata.
 * ConfigureTestplanEditor limits what the test-plan editor offers: a two-cell EN-DC layout with an
 * LTE cell and an FR1 NR cell, plus loops over environmental condition, positioning method and
 * protocol. InitializeSettings fills the shared Settings object. It builds two satellite scenarios
 * from predefined ones, makes the second active, derives measurement timing from that scenario's
 * start time, and sets location and limit values. It ends by passing the LBS settings to a
 * container helper.
 */
#region Using Directives

using System;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using TestMetadata = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.TestMetadata;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using System.Linq;
using VelreFen.Contest.Technologies.Nr;

#endregion Using Directives

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
   
   public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_8 : LbsGnssSignalingTestcaseBase
   {
      public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_8() : base()
      {
         // set Metadata in CT
         var changeTrackGuid = new Guid("4041CBD2-5235-4E84-946B-7B44AF6A19BE");
         // The same GUID is both TestcaseId and the key for the release lookup that sets
         // IsVisible, so changing it changes both. The version string is parsed with the strict
         // SemVer style, which throws if the string is not strict SemVer.
         Metadata = new TestMetadata
         {
            TestcaseNumber =  "13.2.1-8",
            TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
            TestcaseDescription =  "A-GPS & A-GAL Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
            TestcaseId = changeTrackGuid,
            RadioAccessTechnologies = "Lte,Nr", 
            RsProductInformation = Products.KC112,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = (ReleaseDefinition.IsInRelease(changeTrackGuid)),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing =  true 
         };
      }

      /// <summary>
      /// Assigned once by the constructor; callers read the metadata through this override.
      /// </summary>
      public override ITestMetadata Metadata { get; set; }

      public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
      {
         // Guards against a null configurator before any setup call dereferences it.
         if (configurator == null) throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");

         // Requests two cells. The EN-DC setup then addresses them as index 0 (LTE) and index 1
         // (NR), and InitializeSettings lists its cell settings in that same order.
         var cellScenario = configurator.SetupCellScenario(2);
         var cellScenarioCaEndc=cellScenario.SetupEnDc(1,1);
         
         cellScenarioCaEndc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
         // Keeps only bands listed in EnumValuesFr1 and also drops NrBand.None. For example, a
         // band missing from that list is never offered.
         cellScenarioCaEndc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
         

         // The R&D-only options are added only when the availability check returns true. They
         // reuse the same cell indices 0 and 1 as the regular setup above.
         if( base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
         {
            cellScenarioCaEndc.SetupLteCell(0).Rnd
               .EnableAllBandwidths()
               .SetChannelTypeLowMidHigh()
               .Nop();
            cellScenarioCaEndc.SetupNrCell(1).Rnd
               .EnableAllBandwidths()
               .SetChannelTypeLowMidHigh()
               .Nop();
         }
         // Environmental conditions are limited to four values: Nn, Ll, Ln and Lh. Their Rnd
         // branch calls All().
         configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn ||x == EnvironmentalCondition.Ll ||x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh  )).Rnd.All();
         // Positioning methods are limited to UeBased and UeAssisted, again with All() on the Rnd
         // branch.
         configurator.EnumLoop<GnssPositioningMethod>().Filter(x => (x == GnssPositioningMethod.UeBased ||x == GnssPositioningMethod.UeAssisted  )).Rnd.All();
         // Protocol is filtered to Lpp both in the regular loop and on its Rnd branch, so neither
         // path offers another protocol.
         configurator.EnumLoop<SignalingProtocolType>().Filter(x => (x == SignalingProtocolType.Lpp  )).Rnd.Filter(x => (x == SignalingProtocolType.Lpp  ));
      }

      protected override void InitializeSettings()
      {
         #region Initialization of individual settings
         // Array order must match the editor's cell indices: LTE first, NR second. DownlinkPower
         // negates the result of dBm(85), giving minus 85 in that unit for both cells.
         Settings.CellSettings = new ICellSettingsCommon[]
         {
            new LteCellSettings {
               PhysicalCellId = 0,
               DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
               UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
               NoiseEnabled = false,
               DownlinkPower = -DoubleExtensions.dBm(85) 
            },
            new NrCellSettings {
               PhysicalCellId = 0,
               DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
               UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
               NoiseEnabled = false,
               DownlinkPower = -DoubleExtensions.dBm(85) 
            },
         };
         // Option3 is the EN-DC deployment, which matches the LTE-plus-NR cell pair above.
         Settings.NetworkSettings = new NetworkSettingsContainer{ DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false, };
         // One sub-test with a single time step.
         Settings.SubTests = new []
         {
            new SubTestContainer
            {
               TimeSteps = new[]
               {
                  new TimeStepSettings
                  {
                     // Cast<TimeStepCellSettings> throws an InvalidCastException during ToArray if
                     // either cell object is not of that type. It also reads
                     // Settings.CellSettings, so that array must be assigned first.
                     Timeout = TimeSpan.FromSeconds(60),
                     Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                  },
               },
            },
         };
         
         // This zero reference location is replaced further down by the default reference position
         // of scenario 0.
         Settings.LbsSettings = new LbsSettingsContainer
         {
			ReferenceLocation = new LocationSpherical(new DoubleContest(0d),
                                                     new DoubleContest(0d),
                                                     new Length(0d)),
            SignalingTransport = SignalingTransportMethod.Lte,
                     AngleFormat = PositionAngleFormat.DecimalDegrees,
         };
         
         {
            // The predefined scenario is cast to IReadOnly to call CreateWriteableCopy. The result
            // is cast back to IGnssTestScenario, and either cast throws if the interface is not
            // implemented. All edits below go to that returned instance.
            var gnssTestScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8).CreateWriteableCopy();
            var satCollection = gnssTestScenario.SatellitesCollection;
            // Deactivation runs before the per-satellite steps so it cannot undo them.
            satCollection.DeactivateAllSatellites();
         
            // This scenario uses GPS 20, 28 and 32 and Galileo 5, 11 and 18. The first GPS
            // satellite gets -141 and the rest -146, a 5 dB step. Each satellite gets its power
            // and then IsSimulated through the same id.
            var spaceVehicle1Id = new SpaceVehicleId(GnssStandard.Gps, sv: 20,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle1Id, power: new PowerLog(-141));
            satCollection[spaceVehicle1Id].IsSimulated = true;
            var spaceVehicle2Id = new SpaceVehicleId(GnssStandard.Gps, sv: 28,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle2Id, power: new PowerLog(-146));
            satCollection[spaceVehicle2Id].IsSimulated = true;
            var spaceVehicle3Id = new SpaceVehicleId(GnssStandard.Gps, sv: 32,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle3Id, power: new PowerLog(-146));
            satCollection[spaceVehicle3Id].IsSimulated = true;
            var spaceVehicle4Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 5,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle4Id, power: new PowerLog(-146));
            satCollection[spaceVehicle4Id].IsSimulated = true;
            var spaceVehicle5Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 11,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle5Id, power: new PowerLog(-146));
            satCollection[spaceVehicle5Id].IsSimulated = true;
            var spaceVehicle6Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 18,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle6Id, power: new PowerLog(-146));
            satCollection[spaceVehicle6Id].IsSimulated = true;

            // Stored at index 0, while the second scenario goes to index 1. Both indices are used
            // below: 1 as active, 0 for the reference position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
         }
         {
            // Built the same way as the first scenario, but from the second predefined scenario
            // and with GPS 1, 8 and 26 and Galileo 15, 26 and 30.
            var gnssTestScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8).CreateWriteableCopy();
            var satCollection = gnssTestScenario.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
         
            var spaceVehicle1Id = new SpaceVehicleId(GnssStandard.Gps, sv: 1,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle1Id, power: new PowerLog(-141));
            satCollection[spaceVehicle1Id].IsSimulated = true;
            var spaceVehicle2Id = new SpaceVehicleId(GnssStandard.Gps, sv: 8,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle2Id, power: new PowerLog(-146));
            satCollection[spaceVehicle2Id].IsSimulated = true;
            var spaceVehicle3Id = new SpaceVehicleId(GnssStandard.Gps, sv: 26,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle3Id, power: new PowerLog(-146));
            satCollection[spaceVehicle3Id].IsSimulated = true;
            var spaceVehicle4Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 15,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle4Id, power: new PowerLog(-146));
            satCollection[spaceVehicle4Id].IsSimulated = true;
            var spaceVehicle5Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 26,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle5Id, power: new PowerLog(-146));
            satCollection[spaceVehicle5Id].IsSimulated = true;
            var spaceVehicle6Id = new SpaceVehicleId(GnssStandard.Galileo, sv: 30,prn: -1);
            satCollection.SetSatellitePower(spaceVehicle6Id, power: new PowerLog(-146));
            satCollection[spaceVehicle6Id].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);
         }
         
         // Selects the second scenario (index 1). This must happen before GetActiveScenario, or
         // that call returns the previously active one.
         Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
         var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
         Settings.LbsSettings.GnssSettings.TestEnable = true;
         Settings.LbsSettings.GnssSettings.TestType=GnssTestType.PositionVelocity;
         Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
         // Reduces GPS time of week to seconds within the day. For example, 200000 s becomes
         // 200000 − 2·86400 = 27200 s, which is 07:33:20.
         Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
         Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
         // The reference position comes from scenario 0, even though the timing above comes from
         // the active scenario 1.
         Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
         Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
         Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
         Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie =  0x13;
         // The 20 s response time requested here is paired with the 20.3 s ResponseTimeLimit set
         // in the limits container below.
         Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.00);
         Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTimeAssistanceOnly;
         Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
         Settings.LbsSettings.MeasurementSettings.ReportingConfiguration=LbsReportingConfiguration.SingleShot;
         Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation=false;
         
         // Altitude range 0 to 500 m, with a maximum random offset of 3000 m from the reference
         // position.
         Settings.LbsSettings.GnssSettings.MinOverSeaLevel=0d.Meters();
         Settings.LbsSettings.GnssSettings.MaxOverSeaLevel=500d.Meters();
         Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();    
         Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test01A;


         // Pass limits are 20.3 s response time and 101.3 m horizontal accuracy. Both residual
         // bounds are null and the minimum residual count is 0.
         Settings.LbsbsLimitsSettings = new LbsLimitsContainer
         {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy= new System.Collections.Generic.List<SigmaXitem>
            {
               new SigmaXitem(XSigma.InSigmaOneTenth, 50, 67),
               new SigmaXitem(XSigma.InSigmaOneTenth, 100, 95),
            },
            NumberOfIterations = 0,
            
         };
         // Runs last, after every LbsSettings field above has been set; what it adds or fills is
         // defined by LbsContainerGnssSupport.
         LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
         #endregion Initialization of individual settings
      }

   }
}
