/*
 * Defines one assisted GPS and BeiDou positioning test that runs over an LTE cell plus an NR cell
 * in the second frequency range. The constructor fills the test metadata. ConfigureTestplanEditor
 * describes which cells, bands, bandwidths, environmental conditions, positioning methods and
 * signaling protocols the test plan editor may offer. InitializeSettings fills the Settings
 * container taken from the base class with cell, network, time-step, GNSS scenario, measurement
 * and limit values. Inside it, the two satellite scenarios must be inserted at index 0 and then
 * index 1 before scenario 1 is made active, because the later timing fields are read from the
 * active scenario.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case that overrides only the metadata, the editor setup and the settings setup
    /// of LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_10_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Default initializing constructor for the test case.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_10_UPL() : base()
        {
            // The same GUID serves as the test id and as the key for the release visibility
            // lookup, so the two always refer to the same test.
            Guid testnumber_KC212 = new Guid("2B09A6F1-50AF-46FF-9140-56885F91CCA5");
            // SemVersion.Parse with SemVersionStyles.Strict throws if the build's version string
            // is not a strict semantic version, so a bad version fails here when the test is
            // constructed.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-10_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = testnumber_KC212,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testnumber_KC212),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any editor setup starts, so the editor is
            // never left half configured.
            if (configurator == null)
            {
                // The message names both the parameter and this method, which tells which override
                // received the null.
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Setup the cells, which are used for all evironmental conditions, but separately for each carrier aggregation setup
            ICellScenarioConfiguratorCarrierAggregationFilterEndc ca = configurator
                                             .SetupCellScenario(2)
                                             .SetupEnDc(1, 1);
            // The LTE cell is set up at index 0 and the NR cell at index 1, the order in which
            // InitializeSettings later lists its cell settings.
            ca.SetupLteCell(0)
              .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only NR bands in the FR2 set are kept, and NrBand.None is removed even if it appears
            // in that set.
            ca.SetupNrCell(1)
              .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
              .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The RnD options below are added only when the provider reports RnD availability for
            // this test; otherwise both cells keep the default bandwidth providers alone.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Opens every LTE bandwidth and the low, mid and high channel choices on cell 0.
                ca.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // Same RnD widening for the NR cell at index 1, which still keeps the FR2 band
                // filter set above.
                ca.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // EnvironmentalConditions
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // TestPoints
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssistedGps || x == GnssPositioningMethod.UeAssistedBds).Rnd.All();

            // TestPoints
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Nrppa).Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Nrppa);
        }

        /// <summary>
        ///     Initializes the PropertyContainer object.
        /// </summary>
        protected override void InitializeSettings()
        {
            //  -------------------------------------------------------------------------
            //  | public container (TestCaseSettings) -> visible for ai                 |
            //  -------------------------------------------------------------------------
            LbsConformanceContainer testCaseSettings = this.Settings;
            // One LTE and one NR entry, both SISO on uplink and downlink, noise off and -85 dBm
            // downlink power.
            testCaseSettings.CellSettings = new ICellSettingsCommon[]
            {
                // LTE cell
                new LteCellSettings()
                {
                    // Both cells use physical cell id 0; they are distinct cells on different
                    // radio technologies.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },

                // NR cell
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Network settings
            testCaseSettings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // CMW500 settings
            testCaseSettings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    // A single subtest with a single time step.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // The time step lasts at most 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = testCaseSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                }
            };

            // GNSS settings
            testCaseSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lte,
                AngleFormat = PositionAngleFormat.Unsigned,
            };
            // The explicit cast throws InvalidCastException if CreateWriteableCopy returns
            // something that is not an IGnssTestScenario.
            IGnssTestScenario gpsScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection scenario1Satellites = gpsScenario1.SatellitesCollection;
            // All satellites are deactivated first; the six set below are then given a power and
            // marked simulated.
            scenario1Satellites.DeactivateAllSatellites();
            var bdsG20Scenario1Id = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Within each constellation one satellite is strong and two are weak: GPS at -128.2
            // versus -146.0 spans 17.8 dB, BeiDou at -127.7 versus -144.0 spans 16.3 dB.
            scenario1Satellites.SetSatellitePower(bdsG20Scenario1Id, new PowerLog(-128.2d));
            scenario1Satellites[bdsG20Scenario1Id].IsSimulated = true;
            var bdsG28Scenario1Id = new SpaceVehicleId(GnssStandard.Gps, 28);
            scenario1Satellites.SetSatellitePower(bdsG28Scenario1Id, new PowerLog(-146.0d));
            scenario1Satellites[bdsG28Scenario1Id].IsSimulated = true;
            var bdsG32Scenario1Id = new SpaceVehicleId(GnssStandard.Gps, 32);
            scenario1Satellites.SetSatellitePower(bdsG32Scenario1Id, new PowerLog(-146.0d));
            scenario1Satellites[bdsG32Scenario1Id].IsSimulated = true;

            // The BeiDou part of scenario 1 uses satellites 1, 7 and 21.
            var bdsB01Scenario1Id = new SpaceVehicleId(GnssStandard.Beidou, 1);
            scenario1Satellites.SetSatellitePower(bdsB01Scenario1Id, new PowerLog(-127.7d));
            scenario1Satellites[bdsB01Scenario1Id].IsSimulated = true;
            var bdsB07Scenario1Id = new SpaceVehicleId(GnssStandard.Beidou, 7);
            scenario1Satellites.SetSatellitePower(bdsB07Scenario1Id, new PowerLog(-144.0d));
            scenario1Satellites[bdsB07Scenario1Id].IsSimulated = true;
            var bdsB21Scenario1Id = new SpaceVehicleId(GnssStandard.Beidou, 21);
            scenario1Satellites.SetSatellitePower(bdsB21Scenario1Id, new PowerLog(-144.0d));
            scenario1Satellites[bdsB21Scenario1Id].IsSimulated = true;

            // Scenario 1 goes to index 0, the index later read for the reference position.
            testCaseSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsScenario1);

            // Scenario 2 is built the same way from its own predefined scenario, again with three
            // GPS and three BeiDou satellites.
            IGnssTestScenario gpsScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection scenario2Satellites = gpsScenario2.SatellitesCollection;
            scenario2Satellites.DeactivateAllSatellites();
            var bdsG01Scenario2Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            scenario2Satellites.SetSatellitePower(bdsG01Scenario2Id, new PowerLog(-128.2d));
            scenario2Satellites[bdsG01Scenario2Id].IsSimulated = true;
            var bdsG08Scenario2Id = new SpaceVehicleId(GnssStandard.Gps, 8);
            scenario2Satellites.SetSatellitePower(bdsG08Scenario2Id, new PowerLog(-146.0d));
            scenario2Satellites[bdsG08Scenario2Id].IsSimulated = true;
            var bdsG26Scenario2Id = new SpaceVehicleId(GnssStandard.Gps, 26);
            scenario2Satellites.SetSatellitePower(bdsG26Scenario2Id, new PowerLog(-146.0d));
            scenario2Satellites[bdsG26Scenario2Id].IsSimulated = true;

            // Here the strong BeiDou satellite is at -132.7 dBm, so the BeiDou spread is 11.3 dB
            // against 17.8 dB for GPS.
            var bdsB15Scenario2Id = new SpaceVehicleId(GnssStandard.Beidou, 15);
            scenario2Satellites.SetSatellitePower(bdsB15Scenario2Id, new PowerLog(-132.7d));
            scenario2Satellites[bdsB15Scenario2Id].IsSimulated = true;
            var bdsB25Scenario2Id = new SpaceVehicleId(GnssStandard.Beidou, 25);
            scenario2Satellites.SetSatellitePower(bdsB25Scenario2Id, new PowerLog(-144.0d));
            scenario2Satellites[bdsB25Scenario2Id].IsSimulated = true;
            var bdsB27Scenario2Id = new SpaceVehicleId(GnssStandard.Beidou, 27);
            scenario2Satellites.SetSatellitePower(bdsB27Scenario2Id, new PowerLog(-144.0d));
            scenario2Satellites[bdsB27Scenario2Id].IsSimulated = true;

            // Inserting at index 1 relies on index 0 already being filled by the earlier insert.
            testCaseSettings.LbsSettings.GnssSettings.InsertTestScenario(1, gpsScenario2);
            // Index 1 makes scenario 2 the active one for the timing values below.
            testCaseSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Because ActiveScenario is 1, this returns the scenario inserted as gpsScenario2.
            IGnssTestScenario scenario = testCaseSettings.LbsSettings.GnssSettings.GetActiveScenario();
            testCaseSettings.LbsSettings.GnssSettings.TestEnable = true;
            testCaseSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            testCaseSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is GPS time of week modulo 86400 seconds; for example 200000 s gives
            // 27200 s, which is 07:33:20.
            testCaseSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            // The scenario start is placed at CMW system time zero.
            testCaseSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // This replaces the all-zero reference location set in the container initializer with
            // the default reference position of the scenario at index 0, not the active one.
            testCaseSettings.LbsSettings.ReferenceLocation = testCaseSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance may be offset by up to 1800 ms, and 120 seconds is the time
            // jump value.
            testCaseSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            testCaseSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            testCaseSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested from the UE is 20 s, while the limit set below allows
            // 20.3 s, 0.3 s more.
            testCaseSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            testCaseSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeOfDay;
            // An ETC reset is sent at each scenario start, and each position request is a single
            // shot.
            testCaseSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ScenarioStart;
            testCaseSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            testCaseSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude ranges from 0 to 500 m, and any random location offset stays within 3000 m
            // of the reference position.
            testCaseSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            testCaseSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            testCaseSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // The 3GPP test case is set last in this block, after all scenario and measurement
            // fields.
            testCaseSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.PerformanceTestCase3;

            // Limits settings
            testCaseSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95),
                },
                NumberOfIterations = 0,
            };
            // Runs after every LbsSettings field above has been assigned, on that same container.
            LbsContainerGnssSupport.InitializeDefaultContianer(testCaseSettings.LbsSettings);
        }
    }
}
