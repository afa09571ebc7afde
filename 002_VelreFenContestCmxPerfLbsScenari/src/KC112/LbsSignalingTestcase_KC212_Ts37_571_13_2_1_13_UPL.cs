/*
 * Defines the Lbs KC212 signaling test case 13.2.1-13_UPL, an A-GPS, Galileo and BeiDou
 * coarse-time sensitivity test over an EN-DC (Option3) link with an LTE cell and an FR2 NR cell,
 * using user-plane transport. The constructor fills the metadata, ConfigureTestplanEditor limits
 * the cell, band, environment, positioning-method and protocol loops, and InitializeSettings
 * builds the cell, network, sub-test, GNSS scenario, measurement and limit settings on the
 * inherited Settings object. Both GNSS scenarios are built through the shared SimulateSatellite
 * helper, and the second one is made active.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using CommonTypes;
   using CommonTypes.Enumerations;
   using Common;
   using Common.Config;
   using Interfaces.ContestServices;
   using Interfaces.TestcaseInformation;
   using Interfaces.TestcaseInformation.TestplanEditor;
   using PropertyContainer;
   using Semver;
   using Specification;
   using TestcaseDetails;
   using Technologies.Lbs;
   using Technologies.Nr;

   /// <summary>
   /// LBS KC112 test package
   /// </summary>
   public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_13_UPL : LbsGnssSignalingTestcaseBase
   {
       public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_13_UPL()
       {
       // The GUID is kept in one local so TestcaseId and the release-visibility lookup always use
       // the same value.
       var testcaseId=new Guid("A74982D1-188D-44E9-87EF-40D95BD672B7");
           Metadata = new TestMetadata
           {
               TestcaseNumber = "13.2.1-13_UPL",
               TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
               TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
               TestcaseId = testcaseId,
               RadioAccessTechnologies = "Lte,Nr",
               RsProductInformation = Products.KC212,
               SpecificationData = Specifications.Ts37_571_1,
               IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
               RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
               IsVisibleWhenLicenseMissing = true
           };
       }

       /// <summary>
       /// Assigned once in the constructor and overridden from the base class.
       /// </summary>
       public override ITestMetadata Metadata { get; set; }

       public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
       {
           // Fails early with the parameter name rather than letting the first configurator call
           // throw a NullReferenceException.
           if (configurator == null)
           {
               throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
           }

           // The cell indexes match the order of CellSettings built in InitializeSettings: index 0
           // is the LTE cell and index 1 is the NR cell.
           var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
           cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
           // The band filter keeps only FR2 bands and also drops NrBand.None, so the placeholder
           // value can never be chosen for the NR cell.
           cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
               .FilterBands(band => NrBandExtensions.EnumValuesFr2.Contains(band) && band != NrBand.None);

           // R&D availability adds extra settings to both cells: all bandwidths and low, mid and
           // high channel types. Standard runs keep the per-band bandwidth providers set above.
           if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
           {
               cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
               cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
           }

           // Only four environmental conditions are looped (Nn, Ll, Ln and Lh), and R&D runs use
           // all four of them.
           configurator.EnumLoop<EnvironmentalCondition>()
               .Filter(condition => condition == EnvironmentalCondition.Nn
                                    || condition == EnvironmentalCondition.Ll
                                    || condition == EnvironmentalCondition.Ln
                                    || condition == EnvironmentalCondition.Lh)
               .Rnd.All();

           configurator.EnumLoop<GnssPositioningMethod>()
               .Filter(method => method == GnssPositioningMethod.UeBased || method == GnssPositioningMethod.UeAssisted)
               .Rnd.All();

           // Both the standard loop and the R&D loop are limited to LPP and SUPL through the same
           // predicate, instead of Rnd.All.
           configurator.EnumLoop<SignalingProtocolType>()
               .Filter(protocol => protocol == SignalingProtocolType.Lpp || protocol == SignalingProtocolType.Supl)
               .Rnd.Filter(protocol => protocol == SignalingProtocolType.Lpp || protocol == SignalingProtocolType.Supl);
       }

       protected override void InitializeSettings()
       {
           // A local alias for the inherited Settings object, which every section below writes
           // into.
           var settings = Settings;

           settings.CellSettings = new ICellSettingsCommon[]
           {
               new LteCellSettings
               {
                   // Both cells use physical cell id 0 and the same -85 dBm downlink power, with
                   // noise off.
                   PhysicalCellId = 0,
                   DownlinkAntennaSystem = AntennaSystem.Siso,
                   UplinkAntennaSystem = AntennaSystem.Siso,
                   NoiseEnabled = false,
                   DownlinkPower = -85d.dBm()
               },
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
               DeploymentOption = NetworkArchitectureDeployment.Option3,
               EpsFallBack = false
           };

           settings.SubTests = new[]
           {
               new SubTestContainer
               {
                   TimeSteps = new[]
                   {
                       new TimeStepSettings
                       {
                           Timeout = TimeSpan.FromSeconds(60),
                           Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                       }
                   }
               }
           };

           settings.LbsSettings = new LbsSettingsContainer
           {
               ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
               SignalingTransport = SignalingTransportMethod.UserPlane,
               AngleFormat = PositionAngleFormat.Decimal
           };

           // The template scenario is cast to IGnssTestScenario so that its SatellitesCollection
           // can be edited.
           var firstScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
           var firstSatellites = firstScenario.SatellitesCollection;
           // Every satellite is deactivated first, and the six SimulateSatellite calls below then
           // set up the two GPS, two Galileo and two BeiDou vehicles with their given power
           // values.
           firstSatellites.DeactivateAllSatellites();
           SimulateSatellite(firstSatellites, GnssStandard.Gps, 20, -141);
           SimulateSatellite(firstSatellites, GnssStandard.Gps, 32, -146);
           SimulateSatellite(firstSatellites, GnssStandard.Galileo, 5, -146);
           SimulateSatellite(firstSatellites, GnssStandard.Galileo, 18, -146);
           SimulateSatellite(firstSatellites, GnssStandard.Beidou, 1, -139);
           SimulateSatellite(firstSatellites, GnssStandard.Beidou, 7, -144);
           settings.LbsSettings.GnssSettings.InsertTestScenario(0, firstScenario);

           var secondScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
           var secondSatellites = secondScenario.SatellitesCollection;
           secondSatellites.DeactivateAllSatellites();
           SimulateSatellite(secondSatellites, GnssStandard.Gps, 1, -141);
           SimulateSatellite(secondSatellites, GnssStandard.Gps, 8, -146);
           SimulateSatellite(secondSatellites, GnssStandard.Galileo, 26, -146);
           SimulateSatellite(secondSatellites, GnssStandard.Galileo, 30, -146);
           SimulateSatellite(secondSatellites, GnssStandard.Beidou, 25, -144);
           SimulateSatellite(secondSatellites, GnssStandard.Beidou, 27, -144);
           settings.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

           // Index 1 selects the second scenario, so the time settings below are taken from it,
           // while the reference position comes from scenario 0.
           settings.LbsSettings.GnssSettings.ActiveScenario = 1;
           var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
           settings.LbsSettings.GnssSettings.TestEnable = true;
           settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity;

           var measurement = settings.LbsSettings.MeasurementSettings;
           measurement.ScenarioDateTime = activeScenario.NominalStartTime;
           // The GPS time of week is reduced modulo 86400 to a second-of-day value. For example, a
           // time of week of 100000 s gives 13600 s, which is 03:46:40.
           measurement.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
           measurement.CmwSystemTimeOfScenarioStart = 0;
           settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
           measurement.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
           measurement.TimeJump4ToD = TimeSpan.FromSeconds(120);
           // The QoS values sent in LPP are 19 for horizontal accuracy and 20 s for response time.
           // The limits below allow a 20.3 s response time and 101.3 m of horizontal accuracy.
           measurement.HorizontalAccuracyLppQoSie = 19;
           measurement.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
           measurement.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
           measurement.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryIteration;
           measurement.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
           measurement.UseSigmaEvaluation = false;

           settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
           settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
           settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
           // This marks the GNSS settings as the 3GPP coarse-time sensitivity case, which matches
           // TimeAssistanceType.Coarse above.
           settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SensitivityCoarseTime;

           // Sigma evaluation is turned off above, so the percentile items are configured here but
           // are not turned on by this test case.
           settings.LbsbsLimitsSettings = new LbsLimitsContainer
           {
               ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
               HorizontalAccuracy = Length.FromMeters(101.3),
               MinimumNumberOfResiduals = 0,
               MaximumResidual = null,
               MinimumResidual = null,
               SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
               {
                   new SigmaXitem(XSigma.Percentile, 50, 67),
                   new SigmaXitem(XSigma.Percentile, 100, 95)
               },
               NumberOfIterations = 0
           };

           // Runs last, after every LbsSettings field above has been assigned.
           LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
       }

       /// <summary>
       /// Looks up a satellite by standard and number, with -1 passed as the third SpaceVehicleId
       /// argument, and sets its power before flagging it as simulated. The indexer on the next
       /// lines must resolve the same id, which SetSatellitePower has just addressed.
       /// </summary>
       private static void SimulateSatellite(SatelliteCollection satellites, GnssStandard standard, int satelliteNumber, double power)
       {
           var spaceVehicleId = new SpaceVehicleId(standard, satelliteNumber, -1);
           satellites.SetSatellitePower(spaceVehicleId, new PowerLog(power));
           satellites[spaceVehicleId].IsSimulated = true;
       }
   }
}
