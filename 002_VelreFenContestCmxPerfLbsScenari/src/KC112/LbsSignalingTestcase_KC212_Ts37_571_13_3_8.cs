/*
 * Defines one GNSS signaling test case for an EN-DC cell pair, an LTE cell plus an NR cell limited
 * to FR2 bands, under case number 13.3-8. The constructor fills the metadata once.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocol the test plan may combine. InitializeSettings builds the cell, network, subtest and LBS
 * settings for the run. Order matters inside InitializeSettings: LbsSettings is created before its
 * members are written, both GNSS scenarios are inserted before one is made active, and the active
 * scenario's start time is read only after the active index is set.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Linq;

    using Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;

    using CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using TestcaseDetails;
    using Specification;
    using PropertyContainer;
    using System.Collections.Generic;
    using Technologies.Nr;

    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.Technologies.Lbs;
    
    /// <summary>
    /// Sealed test case on LbsGnssSignalingTestcaseBase that supplies only metadata, test plan
    /// constraints and settings through the overrides below.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_8 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Sets all metadata in one object initializer and does nothing else at construction.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_8()
        {
            // The id is held in a local because it is used twice: as the metadata's TestcaseId and
            // as the key for the release visibility check.
            var testcaseId = new Guid("552D13FD-E4AC-4150-ADD2-408C631E2850");
            // The version is GitVersionInformation.SemVer parsed in strict style, so a version
            // string that does not conform makes the parse throw and construction fails.
            this.Metadata = new TestMetadata
                                {
                                    TestcaseNumber = "13.3-8",
                                    TestcaseVersion =
                                        Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                                    TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy EN-DC Fr2 CPlane",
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
        /// Settable auto-property that the constructor assigns, so it is non-null right after
        /// construction unless replaced later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Restricts what the test plan editor can combine for this case; it only registers
        /// constraints on the configurator and returns nothing.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any configurator call, so a null configurator throws
            // ArgumentNullException naming the parameter.
            if (configurator == null)
            { throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor"); }

            // Two-cell scenario set up as an EN-DC pair; index 0 is configured as the LTE cell and
            // index 1 as the NR cell, matching the order of CellSettings in InitializeSettings.
            var scenarioLbsGnssFr2Endc = configurator.SetupCellScenario(2)
                 .SetupEnDc(1, 1);

            scenarioLbsGnssFr2Endc.SetupLteCell(0)
                 .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell keeps a band only if it is in the FR2 set and is not NrBand.None; a band
            // must pass both tests.
            scenarioLbsGnssFr2Endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && (x != NrBand.None));

            
                // The Rnd settings are added only when GetRnDAvailabilityForTestCase returns true;
                // otherwise both cells keep only the band and bandwidth setup above.
                if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                {
                    scenarioLbsGnssFr2Endc
                        .SetupLteCell(0)
                        .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();

                    scenarioLbsGnssFr2Endc
                        .SetupNrCell(1)
                        .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
                }

            // Each loop keeps a fixed subset of its enum: four environmental conditions here, then
            // two positioning methods, and for Rnd all of the kept values.
            configurator
                .EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.A_GPS || x == GnssPositioningMethod.A_GAL)
                .Rnd.All();

            // Only LppC is kept, both for the loop and again for its Rnd part, so the plan offers
            // a single protocol value.
            configurator
                .EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppC)
                .Rnd.Filter(x => x == SignalingProtocolType.LppC);
        }

        /// <summary>
        /// Fills this.Settings in dependency order. Cells come first because the subtest time step
        /// reuses them, then network and subtests, then the LBS container with its two GNSS
        /// scenarios and the values derived from them, and the limits last.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Short alias; every setting below is written into this.Settings.
            var s = this.Settings;

            // LTE cell first and NR cell second; both use id 0, SISO in both directions, no noise
            // and a -85 dBm downlink.
            s.CellSettings = new ICellSettingsCommon[]
                                 {
                                     new LteCellSettings
                                         {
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

            // Option3 deployment with EPS fallback switched off.
            s.NetworkSettings = new NetworkSettingsContainer
                                    {
                                        DeploymentOption = NetworkArchitectureDeployment.Option3,
                                        EpsFallBack = false,
                                    };

            // A single subtest holding a single time step with a 60 s timeout.
            s.SubTests = new SubTestContainer[]
                                  {
                                      new SubTestContainer
                                          {
                                              TimeSteps =
                                                  new[]
                                                      {
                                                          new TimeStepSettings
                                                          {
                                                              // Cells reuses the cell settings objects themselves.
                                                              // Cast throws InvalidCastException once ToArray
                                                              // enumerates an element that is not a
                                                              // TimeStepCellSettings, so each cell settings type
                                                              // above must be one.
                                                              Timeout =
                                                                  TimeSpan.FromSeconds(60),
                                                              Cells =
                                                                  s.CellSettings
                                                                   .Cast
                                                                   <TimeStepCellSettings>()
                                                                   .ToArray()
                                                          }
                                                      }
                                          }
                                  };

            // Later lines dereference GnssSettings and MeasurementSettings of this new container
            // directly, so both must be non-null right after construction.
            s.LbsSettings = new LbsSettingsContainer();

            // Zero latitude, longitude and length; this value is overwritten further down by
            // scenario 0's default reference position.
            s.LbsSettings.ReferenceLocation = new LocationSpherical(
                                                                    new DoubleContest(0),
                                                                    new DoubleContest(0),
                                                                    new Length(0.0));
            s.LbsSettings.SignalingTransport = SignalingTransportMethod.NasContainer;
            s.LbsSettings.AngleFormat = PositionAngleFormat.DegreesDecimals;
            // Scenario 1 is edited on its writeable copy. All satellites are deactivated first, so
            // only the six below get a power and the IsSimulated flag after the reset: three GPS
            // at -128.5 and three Galileo at -127.
            var gnssScenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var collection = gnssScenario1.SatellitesCollection;
            collection.DeactivateAllSatellites();
            // Each satellite follows the same two steps: set its power by id, then mark the entry
            // returned by the indexer for that id as simulated.
            var id1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            collection.SetSatellitePower(id1, new PowerLog(-128.5));
            collection[id1].IsSimulated = true;
            
            var id2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            collection.SetSatellitePower(id2, new PowerLog(-128.5));
            collection[id2].IsSimulated = true;
            
            var id3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            collection.SetSatellitePower(id3, new PowerLog(-128.5));
            collection[id3].IsSimulated = true;
            
            var id4 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            collection.SetSatellitePower(id4, new PowerLog(-127));
            collection[id4].IsSimulated = true;
            
            var id5 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            collection.SetSatellitePower(id5, new PowerLog(-127));
            collection[id5].IsSimulated = true;
            
            var id6 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            collection.SetSatellitePower(id6, new PowerLog(-127));
            collection[id6].IsSimulated = true;

            // Inserted at index 0, with scenario 2 going in at index 1, so the insert order fixes
            // the indices used by ActiveScenario and GetTestScenario(0) below.
            s.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);
            
            // Built the same way as scenario 1 but from a different predefined scenario and a
            // different set of six satellites, again three GPS at -128.5 and three Galileo at
            // -127.
            var gnssScenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var collection2 = gnssScenario2.SatellitesCollection;
            collection2.DeactivateAllSatellites();
            
            var id21= new SpaceVehicleId(GnssStandard.Gps, 1);
            collection2.SetSatellitePower(id21, new PowerLog(-128.5));
            collection2[id21].IsSimulated = true;

            var id22 = new SpaceVehicleId(GnssStandard.Gps, 8);
            collection2.SetSatellitePower(id22, new PowerLog(-128.5));
            collection2[id22].IsSimulated = true;
            
            var id23 = new SpaceVehicleId(GnssStandard.Gps, 26);
            collection2.SetSatellitePower(id23, new PowerLog(-128.5));
            collection2[id23].IsSimulated = true;
            
            var id24 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            collection2.SetSatellitePower(id24, new PowerLog(-127));
            collection2[id24].IsSimulated = true;
            
            var id25 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            collection2.SetSatellitePower(id25, new PowerLog(-127));
            collection2[id25].IsSimulated = true;
            
            var id26 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            collection2.SetSatellitePower(id26, new PowerLog(-127));
            collection2[id26].IsSimulated = true;

            s.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 selects the second inserted scenario. It must be set before
            // GetActiveScenario so that the start time read next belongs to that scenario.
            s.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario = s.LbsSettings.GnssSettings.GetActiveScenario();
            s.LbsSettings.GnssSettings.TestEnable = true;
            s.LbsSettings.GnssSettings.TestType = GnssTestType.FireSimulator;
            s.LbsSettings.MeasurementSettings.ScenarioDateTime =
                testScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds, the length of one day; a
            // time of week of 200000 s gives 200000 % 86400 = 27200 s, that is 07:33:20.
            s.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart =
                0;

            // The reference location comes from scenario 0, not from the active scenario 1, and
            // replaces the zero location set earlier.
            s.LbsSettings.ReferenceLocation =
                s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            s.LbsSettings.MeasurementSettings.MaximumOffset4ToD =
                TimeSpan.FromMilliseconds(1800);
            s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie =
                6;
            s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            s.LbsSettings.MeasurementSettings.TimeAssistanceType =
                GnssTimeAssistanceType.Nominal;
            s.LbsSettings.MeasurementSettings.SendEtcResetFrequency =
                EtcResetSendingFrequencyType.OnceInSubtest;
            s.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            s.LbsSettings.GnssSettings.MinOverSeaLevel =
                Length.FromMeters(0);
            s.LbsSettings.GnssSettings.MaxOverSeaLevel =
                Length.FromMeters(500);
            s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition =
                Length.FromMeters(3000);
            s.LbsSettings.GnssSettings.TestCase3Gpp =
                Gnss3GppTestCase.TS_37_571_1_13_3_7;
            
            // Limit values for the run: a 20.3 s response time and 16.3 m horizontal accuracy, no
            // residual bounds or minimum residual count, two Sigma1 entries and zero iterations.
            s.LbsbsLimitsSettings = new LbsLimitsContainer
                                        {
                                            ResponseTimeLimit =
                                                TimeSpan
                                                .FromSeconds(
                                                             20.3),
                                            HorizontalAccuracy =
                                                Length.FromMeters(
                                                                  16.3),
                                            MinimumNumberOfResiduals =
                                                0,
                                            MaximumResidual =
                                                null,
                                            MinimumResidual =
                                                null,
                                            SigmaLimitsHorizontalAccuracy
                                                =
                                                new List
                                                <SigmaXitem>
                                                    {
                                                        new SigmaXitem(
                                                                       XSigma
                                                                       .Sigma1,
                                                                       50,
                                                                       67),
                                                        new SigmaXitem(
                                                                       XSigma
                                                                       .Sigma1,
                                                                       100,
                                                                       95)
                                                    },
                                            NumberOfIterations =
                                                0
                                        };

            // Called last, once every LbsSettings member above has been set, so it receives the
            // complete container.
            LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
        }
    }
}
