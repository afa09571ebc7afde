/*
 * Defines one LBS signaling test case for an LTE plus NR EN-DC setup with MS-based GNSS
 * positioning over the control plane. The constructor fills in the metadata the test framework
 * reads to list and describe the case. ConfigureTestplanEditor limits what a test plan may choose:
 * two cells, LTE band 66 and NR band n71 at 10 MHz, extra R&D options only when R&D availability
 * is reported, and a single value for each enum loop. InitializeSettings then builds the run
 * settings in order: network and cells, a sub-test whose cells reuse the cell settings, two GNSS
 * satellite scenarios with the second made active, LPPe and measurement options, and finally the
 * pass limits.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;

    /// <summary>
    /// Signaling tests of LBS
    /// </summary>
    public sealed partial class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62153 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62153"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62153()
        {
             // The same id is stored as TestcaseId and passed to ReleaseDefinition.IsInRelease, so
             // visibility follows this exact GUID and changing it changes both. The version is
             // parsed in strict semantic-version style, so a build version that is not strict
             // semver makes the constructor throw. RuntimeInfo carries two durations, 40 and 5
             // minutes.
             var id = new Guid("824D7688-913D-4A64-BC67-FBDED57C5C93"); Metadata = new TestcaseDetails.TestMetadata
                {
                    TestcaseNumber = "62153",
                    TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                    TestcaseDescription = "AGPS_O3x_3 LTE NR MSB LPPe CP",
                    TestcaseId = id,
                    RadioAccessTechnologies = "Lte,Nr",
                    RsProductInformation = Products.KN501,
                    SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                    IsVisible = ReleaseDefinition.IsInRelease(id),
                    RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                    IsVisibleWhenLicenseMissing = false,    //true means testcase is visible even if license is missing
             };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later step calls into the configurator, so a null argument is
            // rejected up front with a named ArgumentNullException.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up with EN-DC taking one LTE and one NR cell. The indexes used
            // below follow from this: cell 0 is the LTE cell and cell 1 is the NR cell.
            var multiCellConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // The LTE cell is fixed at 10 MHz for both bandwidth and preferred/maximum bandwidth,
            // and the band filter accepts only FDD band 66.
            multiCellConfigurator.SetupLteCell(0).SetBandwidth(ChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz10)
                .FilterBands(x => x == LteBand.Fdd66);
            // The NR cell is configured the same way: 10 MHz, restricted to band n71.
            multiCellConfigurator.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz10)
               .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N71);

            // The R&D settings are applied only when the provider reports R&D availability for
            // this test case. Without it, the plan keeps just the fixed 10 MHz choices above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Under R&D, all bandwidths and low/mid/high channel types are offered, but the
                // band filter is repeated so the LTE cell still stays on band 66.
                multiCellConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
.FilterBands(x => x == LteBand.Fdd66);
                // Same R&D widening for the NR cell, still restricted to band n71.
                multiCellConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
.FilterBands(x => x == NrBand.N71);
            }

            // Each enum loop is filtered down to a single value, so the plan runs exactly one
            // environmental condition (Nn) and one positioning method (MS-based).
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsBased).Rnd.All();
	          // The signaling protocol loop is limited to the control plane, which matches the
	          // control-plane transport set in the LBS settings below.
	          configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Control).Rnd.Filter(x => x == SignalingProtocolType.Control);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Option 3 deployment with EPS fallback off fits the EN-DC cell pair that
            // ConfigureTestplanEditor sets up.
            this.Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // The array order matters: the LTE settings come first and the NR settings second,
            // matching cell indexes 0 and 1 from the configurator.
            this.Settings.CellSettings = new ICellSettingsCommon[]{
                new LteCellSettings()
                {
                    // Both cells use physical cell id 0, SISO in both directions, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // One sub-test is defined, holding a single time step.
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // Cell settings must already be assigned above, because this step reads
                    // Settings.CellSettings. Cast only performs reference conversions, so each
                    // cell object must be a TimeStepCellSettings, or ToArray throws
                    // InvalidCastException.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // The time step is allowed 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };

            // The reference location given here (0, 0, 0 m) is replaced later in this method by
            // the default reference position of scenario 0.
            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, Length.FromMeters(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Deg,
            };

            // Create new test scenario
            var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection = gnssTestScenario.SatellitesCollection;  // remark: this line range mustn't be changed by the user while this generation is running, otherwise it will be over-written again!
            // All satellites are deactivated first so that only the GPS vehicles listed below end
            // up simulated. Each one gets -130 power and IsSimulated, looked up in the collection
            // by the same SpaceVehicleId.
            satellitesCollection.DeactivateAllSatellites();
            var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;

            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;

            // The first scenario simulates GPS satellites 1, 4, 11, 17, 19, 20, 23 and 28 and is
            // stored at index 0.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            satellitesCollection = gnssTestScenario.SatellitesCollection;  // remark: this line range mustn't be changed by the user while this generation is running, otherwise it will be over-written again!
            // The second scenario is prepared the same way with its own set of satellites: GPS 1,
            // 7, 8, 15, 17, 26, 27 and 28.
            satellitesCollection.DeactivateAllSatellites();
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;

            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;
            spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection.SetSatellitePower(spaceVehicleId, power: new PowerLog(-130.0));
            satellitesCollection[spaceVehicleId].IsSimulated = true;

            // Stored at index 1. This is the index selected as ActiveScenario right after, so the
            // measurement timing below comes from this scenario.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);

            // Select active GNSS settings
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Fill individual settings from selected GNSS scenario
            var selectedScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // LPPe is enabled unless the configuration parameter SkipLPPe reads exactly "True".
            // The comparison is case-sensitive, so "true" or any other value still turns LPPe on,
            // with barometric expected-value checking and LPPe transport.
            if(!TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
            {
                this.Settings.LbsSettings.LppeSettings.TestEnable = true;
                this.Settings.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
                this.Settings.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
            }

            // Autonomous GNSS testing is switched on whether or not LPPe was enabled above.
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Autonomous;
            // The scenario start time comes from the active scenario, index 1.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedScenario.NominalStartTime;
            // Time of day is the remainder of the GPS time of week after whole days. For example,
            // if DaySeconds is 86400, a time of week of 100000 s gives 13600 s.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location overrides the earlier placeholder. It is taken from the
            // scenario at index 0, while the active scenario is index 1.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance allows an offset of up to 1800 ms and uses a 120-second time
            // jump.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS asks for 10 horizontal accuracy and a 20-second response time. The
            // limits below allow 20.3 seconds and 31.3 m.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterBroadcastAndNoEphemeridesTimeout;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3;

            // Pass limits: a 20.3-second response time and 31.3 m horizontal accuracy. No residual
            // bounds apply (minimum count 0, both extremes null). The sigma list holds two points,
            // 67 m at 50 percent and 95 m at 100 percent.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),    // //Forced by EN 31115159, Bug 19463 to be corrected at limit evaluation time
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                   new SigmaXitem(XSigma.Sigma100, probabilityInPercent: 50.0, distanceInMeters: 67.0),
                   new SigmaXitem(XSigma.Sigma100, probabilityInPercent: 100.0, distanceInMeters: 95.0)
                },
                NumberOfIterations = 0,
            };

            // This runs last because it is handed the fully populated LbsSettings, including the
            // GNSS scenarios, LPPe and measurement values set above.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
