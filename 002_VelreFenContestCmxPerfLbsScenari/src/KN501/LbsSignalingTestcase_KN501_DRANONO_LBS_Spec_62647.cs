/*
 * Defines one GNSS location test case for KN501 that runs over an LTE cell and an NR cell set up
 * together as EN-DC, using the Msb positioning method over LPP user plane. The constructor fills
 * in the metadata. ConfigureTestplanEditor narrows the test plan editor's loops to one LTE band,
 * one NR band, one environmental condition, one positioning method and one protocol, and adds
 * channel and bandwidth choices when R&D availability is reported. InitializeSettings builds the
 * cell, network, subtest, GNSS scenario and limit settings. It inserts two GNSS scenarios, each
 * with eight GPS satellites at -130, at indexes 0 and 1, makes index 1 active to drive the timing
 * values, and takes the reference location from index 0.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// Sealed test case built on LbsGnssSignalingTestcaseBase that supplies its own metadata, test
    /// plan editor limits and settings through the three overrides below.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62647 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62647() : base()
        {
            // One Guid serves as both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes the test's identity and its
            // visibility together.
            Guid testcaseId = new Guid("5F156762-E9E4-45D2-9D31-79AA15EB53AE");
            // TestcaseVersion is parsed from GitVersionInformation.SemVer with
            // SemVersionStyles.Strict, so a version string that is not strict SemVer makes this
            // constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "62647",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_O3x_2 LTE NR MSB LPP UP",
                TestcaseId = testcaseId,
                // satellites can be simulated and will be observed by the DUT internal GNSS receiver !!
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specification.Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),

                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Metadata
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// method configures scanning parameters
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the method name in the message, before any scenario or loop is
            // registered on the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // <parameter name="NR frequency(s)" value="NR band41, LTE-A CA, 1CC LTE (10 MHz), 1CC NR(100 MHz) TDD DC 7-3HL-3" />
            var cellScenario = configurator.SetupCellScenario(2);
            // The LTE cell is configured at index 0 and the NR cell at index 1, the same order in
            // which InitializeSettings lists LteCellSettings and NrCellSettings.
            var endcScenario = cellScenario.SetupEnDc(1, 1);
            // Setting both the bandwidth and the preferred or maximum bandwidth to 10 MHz, with
            // only band Fdd2 allowed, leaves the LTE cell a single band and bandwidth by default.
            endcScenario
                  .SetupLteCell(0)
                     .SetBandwidth(ChannelBandwidth.MHz10)
                     .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz10)
                     .FilterBands(x => x == LteBand.Fdd2);
            // The NR cell is fixed the same way, at 100 MHz in band N41.
            endcScenario
                  .SetupNrCell(1)
                     .SetBandwidth(NrChannelBandwidth.MHz100)
                     .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz100)
                     .FilterBands(x => x == NrBand.N41);

            // <parameter name="Bandwidth selection" value="Maximum" testlevel ="Init" />
            // SR statement: at least one Bandwidth. There are only two available combinations for this scenario. 
            // A bandwidth of 10MHz was selected to reduce the number of simulated satellites for spoofing.

            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // <parameter name="Channel selection" type="enum" value="Low" />
                // <parameter name="Channel selection" type="enum" value="Mid" />
                // <parameter name="Channel selection" type="enum" value="High" />
                endcScenario
                   .SetupLteCell(0)
                      .Rnd.EnableAllBandwidths()
                     .SetChannelTypeLowMidHigh()
                     .FilterBands(x => x == LteBand.Fdd2);
                // In the R&D branch both cells are set up again with all bandwidths and low, mid
                // and high channels enabled, and the band filters are applied again, so the wider
                // R&D choice stays within Fdd2 and N41.
                endcScenario
                   .SetupNrCell(1)
                      .Rnd.EnableAllBandwidths()
                     .SetChannelTypeLowMidHigh()
                     .FilterBands(x => x == NrBand.N41);
            }

            // <parameter name="Environmental Condition" type="enum" value="Nn" />
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // <parameter name="Measurements" value="UE based position calculation, MS Based GNSS AGPS" />
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // The protocol is filtered to LppUserPlane in both the normal chain and the Rnd chain,
            // so R&D selection offers no other protocol either.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppUserPlane)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LppUserPlane); //default LPP
        }

        /// <summary>
        /// <see cref="AutomationContestTestcaseBase.InitializeSettings"/>
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both cells share physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power; only the array order separates the LTE and NR entries.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                   // Physical cell ID 0 is also used by the NR cell.
                   PhysicalCellId = 0,
                   DownlinkAntennaSystem = AntennaSystem.Siso,
                   UplinkAntennaSystem = AntennaSystem.Siso,
                   NoiseEnabled = false,
                   DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                   PhysicalCellId = 0,
                   DownlinkAntennaSystem = AntennaSystem.Siso,
                   UplinkAntennaSystem = AntennaSystem.Siso,
                   NoiseEnabled = false,
                   DownlinkPower = -85.0.dBm(),
                },
            };

            // <parameter name="Network Topology E-UTRA" value="NC_O3_2" />
            // Uplink power control target power -97dBm
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // <parameter name="Lbs signaling" value="CPlane" />
            // <parameter name="Lbs signaling" value="UPlane" />

            // <parameter name="GNSS Scenario" value="MSB_O1a_1" />
            // <parameter name="GNSS Scenario" value="MSB_O1b_1" />
            // <parameter name="GNSS Scenario" value="MSB_O1c_1" />
            // <parameter name="GNSS Scenario" value="MSB_O1d_1" />

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One subtest with one time step; that step carries the whole measurement
                    // under a single timeout.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> is the LINQ cast and throws
                            // InvalidCastException if a cell settings object is not a
                            // TimeStepCellSettings, so any new cell type added above must be one.
                            Timeout = TimeSpan.FromSeconds(60), //for establishing connection with DUT and successfully finishing one measurements
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // <parameter name="GNSS Assistance Data" value="On" />
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // <parameter name="Channel modulation" value="1" />
            {
                // The scenario edited and inserted below is the object returned by
                // CreateWriteableCopy, cast to IGnssTestScenario, and not the static built-in
                // scenario itself.
                IGnssTestScenario gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                SatelliteCollection gnssSatelliteCollection = gnssTestScenario.SatellitesCollection;
                // All satellites are deactivated first. Only those passed to SetSatellitePower and
                // marked simulated below are then configured.
                gnssSatelliteCollection.DeactivateAllSatellites();
                // The GPS satellite is chosen by the second constructor argument (here 1; then 4,
                // 11, 17, 19, 20, 23 and 28), not by the number in the variable name.
                SpaceVehicleId id7 = new SpaceVehicleId(GnssStandard.Gps, 1);
                gnssSatelliteCollection.SetSatellitePower(id7, new PowerLog(-130));
                gnssSatelliteCollection[id7].IsSimulated = true;
                SpaceVehicleId id11 = new SpaceVehicleId(GnssStandard.Gps, 4);
                gnssSatelliteCollection.SetSatellitePower(id11, new PowerLog(-130));
                gnssSatelliteCollection[id11].IsSimulated = true;
                SpaceVehicleId id12 = new SpaceVehicleId(GnssStandard.Gps, 11);
                gnssSatelliteCollection.SetSatellitePower(id12, new PowerLog(-130));
                gnssSatelliteCollection[id12].IsSimulated = true;
                SpaceVehicleId id13 = new SpaceVehicleId(GnssStandard.Gps, 17);
                gnssSatelliteCollection.SetSatellitePower(id13, new PowerLog(-130));
                gnssSatelliteCollection[id13].IsSimulated = true;
                SpaceVehicleId id19 = new SpaceVehicleId(GnssStandard.Gps, 19);
                gnssSatelliteCollection.SetSatellitePower(id19, new PowerLog(-130));
                gnssSatelliteCollection[id19].IsSimulated = true;
                SpaceVehicleId id20 = new SpaceVehicleId(GnssStandard.Gps, 20);
                gnssSatelliteCollection.SetSatellitePower(id20, new PowerLog(-130));
                gnssSatelliteCollection[id20].IsSimulated = true;
                SpaceVehicleId id21 = new SpaceVehicleId(GnssStandard.Gps, 23);
                gnssSatelliteCollection.SetSatellitePower(id21, new PowerLog(-130));
                gnssSatelliteCollection[id21].IsSimulated = true;
                SpaceVehicleId id22 = new SpaceVehicleId(GnssStandard.Gps, 28);
                gnssSatelliteCollection.SetSatellitePower(id22, new PowerLog(-130));
                gnssSatelliteCollection[id22].IsSimulated = true;
                // This first scenario goes in at index 0. Its default reference position is read
                // back later for ReferenceLocation.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
            }

            // LTE+NR+GNSS scenario
            IGnssTestScenario gnssTestScenarioEutra2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // The second scenario gets the same treatment from a different built-in scenario,
            // using GPS satellites 1, 7, 8, 15, 17, 26, 27 and 28, each at -130.
            SatelliteCollection gnssSatelliteCollectionEutra2 = gnssTestScenarioEutra2.SatellitesCollection;
            gnssSatelliteCollectionEutra2.DeactivateAllSatellites();
            SpaceVehicleId eutra2Id7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id7, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id7].IsSimulated = true;
            SpaceVehicleId eutra2Id11 = new SpaceVehicleId(GnssStandard.Gps, 7);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id11, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id11].IsSimulated = true;
            SpaceVehicleId eutra2Id12 = new SpaceVehicleId(GnssStandard.Gps, 8);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id12, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id12].IsSimulated = true;
            SpaceVehicleId eutra2Id13 = new SpaceVehicleId(GnssStandard.Gps, 15);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id13, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id13].IsSimulated = true;
            SpaceVehicleId eutra2Id19 = new SpaceVehicleId(GnssStandard.Gps, 17);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id19, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id19].IsSimulated = true;
            SpaceVehicleId eutra2Id20 = new SpaceVehicleId(GnssStandard.Gps, 26);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id20, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id20].IsSimulated = true;
            SpaceVehicleId eutra2Id21 = new SpaceVehicleId(GnssStandard.Gps, 27);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id21, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id21].IsSimulated = true;
            SpaceVehicleId eutra2Id22 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssSatelliteCollectionEutra2.SetSatellitePower(eutra2Id22, new PowerLog(-130));
            gnssSatelliteCollectionEutra2[eutra2Id22].IsSimulated = true;
            // Inserted at index 1, the index that is made active next.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenarioEutra2);

            // Must come after both inserts; GetActiveScenario then returns the second scenario,
            // whose start time drives the timing values below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Simulation;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo one day. For example, a time of week of
            // 200000 s gives 200000 - 2 × 86400 = 27200 s, so TimeOfDay is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // This replaces the 0/0/0 location set in the container initializer above, and it is
            // taken from scenario 0 even though scenario 1 is the active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The maximum time-of-day offset of 1.8 s and the time jump of 120 s are passed
            // through unchanged.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10; // SR statement: does not need to be adjusted during limit check.
            // The response time requested in the LPP QoS is 20 s, while ResponseTimeLimit below
            // allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // <parameter name="GNSS Assistance Data" value="On" />
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Nas;
            // A reset is sent on each repetition, and each position request is configured as a
            // single report.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachRepetition;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range is 0 to 500 m, and the random location may lie up to 3000 m from
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.C3;

            // Limits: 20.3 s response time and 31.3 m horizontal accuracy; a minimum of 0
            // residuals with no minimum or maximum residual value; two sigma items, both
            // XSigma.Two, with (50, 67) and (100, 95); and NumberOfIterations 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Two, 50, 67),
                    new SigmaXitem(XSigma.Two, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings field, both GNSS scenarios and the limits have
            // been set, so it receives the finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
