/*
 * Defines one LBS GNSS signaling test case: it publishes fixed metadata, limits what the test-plan
 * editor offers to an EN-DC setup with an LTE cell and an FR2 NR cell, and fills the inherited
 * Settings container with cells, network options, one timed subtest, two GPS test scenarios and
 * pass limits. The constructor builds the metadata once. ConfigureTestplanEditor only shapes the
 * configurator it is given. InitializeSettings writes everything into this.Settings, and within it
 * the order matters: scenarios are inserted before the active one is chosen and read, and the
 * default container initialization runs last.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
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
    using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;
    using ITestMetadata = VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ITestMetadata;

    /// <summary>
    /// Sealed test case built on LbsGnssSignalingTestcaseBase; it adds only metadata, editor
    /// configuration and settings initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_4_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_4_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both identity and visibility.
            var id = new Guid("6E0628B7-1137-4EEB-97EA-5CDA6FE1625A");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a version string that is not strict SemVer makes this
            // constructor throw.
            this.Metadata = new TestMetadata
                {
                    TestcaseNumber = "13.3-4_UPL",
                    TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                    TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy EN-DC Fr2 UPlane",
                    TestcaseId = id,
                    RadioAccessTechnologies = "Lte,Nr",
                    RsProductInformation = Products.KC212,
                    SpecificationData = Specifications.Ts37_571_1,
                    IsVisible = ReleaseDefinition.IsInRelease(id),
                    RuntimeInfo = new RuntimeInfo(
                        TimeSpan.FromMinutes(40),
                        TimeSpan.FromMinutes(5)),
                    IsVisibleWhenLicenseMissing = true
                };
        }
        /// <summary>
        /// Settable override of the base metadata, assigned by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with ArgumentNullException before any configurator call is made.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a two-cell scenario with EN-DC. The cell config it returns is used below
            // with index 0 for the LTE cell and index 1 for the NR cell.
            var cellConfig = configurator.SetupCellScenario(2)
                                         .SetupEnDc(1, 1);

            cellConfig.SetupLteCell(0)
                      .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell offers only bands listed in NrBandExtensions.EnumValuesFr2, and
            // NrBand.None is excluded even if it appears in that list.
            cellConfig.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D options for all bandwidths and low/mid/high channels are added only when the
            // provider reports R&D availability for this test case.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfig.SetupLteCell(0)
                          .Rnd
                          .EnableAllBandwidths()
                          .SetChannelTypeLowMidHigh()
                          .Nop();

                cellConfig.SetupNrCell(1)
                          .Rnd
                          .EnableAllBandwidths()
                          .SetChannelTypeLowMidHigh()
                          .Nop();
            }

            // Four environmental conditions are offered, and R&D selects all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Only the Standard and AutonomousGpsNominal positioning methods are offered, and R&D
            // runs both.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Standard || x == GnssPositioningMethod.AutonomousGpsNominal)
                .Rnd.All();
            // The R&D filter repeats the same Lpp/LppA predicate, so the R&D choice covers the
            // same two protocols as the normal loop.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppA)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppA); // Random one of those two option
        }

        protected override void InitializeSettings()
        {
            var conformanceContainer = this.Settings;

            // The array order matters: LTE comes first and NR second, matching cell indices 0 and
            // 1 in the editor, and the time step below copies this same order. Both cells use PCI
            // 0, SISO, no noise, and the negated value of dBm(85.0).
            conformanceContainer.CellSettings = new ICellSettingsCommon[]
            {new LteCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                 UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                 NoiseEnabled = false,
                 DownlinkPower = -DoubleExtensions.dBm(85.0)
             },
             new NrCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                 UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                 NoiseEnabled = false,
                 DownlinkPower = -DoubleExtensions.dBm(85.0)
             }
            };
            // Deployment Option3 with EPS fallback turned off.
            conformanceContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with a single 60-second time step. Its cells come from CellSettings
            // through LINQ Cast, which throws InvalidCastException if an entry is not a
            // TimeStepCellSettings.
            conformanceContainer.SubTests = new[]
                                            {
                                                new SubTestContainer
                                                {
                                                    TimeSteps = new[]
                                                                {
                                                                    new TimeStepSettings
                                                                    {
                                                                        Timeout = TimeSpan.FromSeconds(60),
                                                                        Cells = conformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                                    }
                                                                }
                                                }
                                            };

            // The reference location starts at (0, 0, 0) and is replaced later from scenario 0's
            // default reference position.
            conformanceContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.CombinedLppLppAOverUserPlane,
                AngleFormat = PositionAngleFormat.Decimal
            };
            // Add Test Scenario 1
            var ts = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            // Scenario 1 is edited on a writeable copy. All satellites are first switched off, so
            // only GPS satellites 1, 11, 17, 19, 23 and 28 are simulated, each at -128.5.
            var satellites = ts.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            var satelliteId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            // Inserted at index 0, which the reference-location line below reads back.
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, ts);

            // Add Test Scenario 2
            ts = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            // Scenario 2 follows the same steps: everything is switched off, then GPS satellites
            // 1, 7, 8, 17, 27 and 28 are simulated at -128.5.
            satellites = ts.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            satelliteId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-128.5));
            satellites[satelliteId].IsSimulated = true;
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, ts);
            // Selects the scenario inserted at index 1, scenario 2. This must come after both
            // insertions.
            conformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            // gnssScenarion1 holds the active scenario, meaning the index-1 scenario, not the one
            // inserted first.
            var gnssScenarion1 = conformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();

            conformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            conformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.ListMode;

            conformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenarion1.NominalStartTime;
            // Time of day is the GPS time of week modulo one day in seconds. For example, 100000 s
            // gives 100000 % 86400 = 13600 s, or 03:46:40.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenarion1.NominalStartTime.GpsTimeOfWeek % 86400d);
            conformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // The reference position is taken from scenario index 0, while timing above comes from
            // the active scenario at index 1.
            conformanceContainer.LbsSettings.ReferenceLocation = conformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance allows up to 1800 ms offset and uses a 120 s time jump.
            conformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            conformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Requests horizontal accuracy 6 and a 20 s response time in the LPP QoS IE. The
            // response-time limit below is 20.3 s.
            conformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            conformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            conformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssTimeAssistance;
            conformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.CmwPlatformNodeA;

            // Single-shot reporting with sigma evaluation turned off, although sigma limits are
            // still filled in below.
            conformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            conformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is kept between 0 m and 500 m, and a random location may lie up to 3000 m
            // from the reference position.
            conformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            conformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);

            conformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            conformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CombinedSignalingInterfacePerformanceMeasurementForLbs;

            // L1 and L5 are added to the link list, and that list is then registered for GPS in
            // the multi-frequency dictionary.
            conformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            conformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            conformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps,
                conformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            conformanceContainer.LbsSettings.GnssSettings.IsMultiFrequency = true;
            conformanceContainer.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // A pass needs a response within 20.3 s and horizontal error within 16.3 m. Residual
            // checks are disabled by requiring zero residuals and leaving both bounds null. Sigma
            // items pair (50, 67) and (100, 95), and NumberOfIterations is 0.
            conformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy =
                    new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.X1SigmaOnly1D, 50, 67),
                        new SigmaXitem(XSigma.X1SigmaOnly1D, 100, 95)
                    },
                NumberOfIterations = 0
            };
            // Runs after every explicit assignment above, so it receives the fully populated
            // LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceContainer.LbsSettings);
        }
    }
}
