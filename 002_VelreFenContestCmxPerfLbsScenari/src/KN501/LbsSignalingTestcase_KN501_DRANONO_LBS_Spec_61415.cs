/*
 * Defines one LBS GNSS signaling test case that runs over one LTE cell and one NR cell set up
 * together through SetupEnDc. The constructor fills the metadata once. ConfigureTestplanEditor
 * narrows what the test plan may offer: bands, bandwidths, environmental conditions, positioning
 * methods and signaling protocol, with a wider set when R&D availability is reported.
 * InitializeSettings fills this.Settings in a fixed order: cells, then network and sub-tests that
 * reuse those cells, then LBS settings with two edited GNSS scenarios, measurement values taken
 * from the active scenario, result limits, and a final call to LbsContainerGnssSupport.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// 61415 Sec 13.3-1 Nominal Accuracy_1
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61415 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61415()
        {
            // One Guid feeds both TestcaseId and the ReleaseDefinition visibility lookup, so the
            // identity and the release check cannot drift apart.
            Guid testcaseId = new Guid("9B65D662-7CB5-4087-B3CE-B5C2B395C2FA");

            // The version is parsed from GitVersionInformation.SemVer with
            // SemVersionStyles.Strict, so a version string that is not strict semantic versioning
            // makes this constructor throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "61415",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.3-1 Nominal Accuracy_1",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message instead of a NullReferenceException
            // on the first chained call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are requested; the indices 0 and 1 used below address them and must stay
            // within that count.
            ICellScenarioConfiguratorPerCellSetup cellScenarioConfigurator = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // Cell 0 is the LTE cell, pinned to 20 MHz both as the set and the preferred or
            // maximum bandwidth, and limited to band Fdd2.
            cellScenarioConfigurator.SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd2);

            // Cell 1 is the NR cell, pinned to 100 MHz and limited to band N41.
            cellScenarioConfigurator.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz100)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz100)
                .FilterBands(x => x == NrBand.N41);

            // With R&D availability, every bandwidth and low, mid and high channels are opened up,
            // while the band filters stay the same as in the normal setup above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);

                cellScenarioConfigurator.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41);
            }

            // Only the Nn environmental condition is offered, and the R&D view takes all of what
            // the filter leaves.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Two positioning methods remain, Standalone and Msa, so the plan can loop over both.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => (x == GnssPositioningMethod.Standalone) || (x == GnssPositioningMethod.Msa))
                .Rnd.All();

            // The R&D view repeats the same RrcEutra filter instead of calling All, so it offers
            // exactly the single protocol of the normal view.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.RrcEutra)
                .Rnd.Filter(x => x == SignalingProtocolType.RrcEutra);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Local alias; every following assignment writes into the same Settings object.
            var container = this.Settings;

            // The array holds the LTE settings first and the NR settings second, the same order as
            // cells 0 and 1 in the editor setup. Both use physical cell id 0, SISO in each
            // direction, no noise and -85 dBm downlink.
            container.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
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

            // Option3 deployment with EPS fallback switched off.
            container.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            container.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // CellSettings has to be assigned before this line. Cast throws
                            // InvalidCastException when the array is enumerated if any element is
                            // not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location here is only a starting value; it is replaced later from
            // GNSS scenario 0.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.LppOverCSFB,
                AngleFormat = PositionAngleFormat.WGS84WebMercator,
            };

            // Satellite edits are made on the copy from CreateWriteableCopy, not on the static
            // scenario object itself.
            var gpsTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection = gpsTestScenario.SatellitesCollection;

            // Deactivate all satellites
            satellitesCollection.DeactivateAllSatellites();

            // After every satellite is deactivated, only the ids set here are active: GPS 1, 4,
            // 11, 17, 19, 20, 23 and 28. Each gets -130 power and is marked simulated through the
            // same SpaceVehicleId used as the indexer key.
            var satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            satelliteConfig = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection.SetSatellitePower(satelliteConfig, new PowerLog(-130.0));
            satellitesCollection[satelliteConfig].IsSimulated = true;

            // Scenario slot 0 holds the first edited scenario.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, gpsTestScenario);

            // The second scenario is edited the same way: copy, deactivate all, then enable a set
            // of its own.
            var gpsTestScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection2 = gpsTestScenario2.SatellitesCollection;

            // Deactivate all satellites
            satellitesCollection2.DeactivateAllSatellites();

            // Active GPS ids here are 1, 7, 8, 15, 17, 26, 27 and 28, each at -130 power and
            // simulated.
            var satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            satelliteConfig2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection2.SetSatellitePower(satelliteConfig2, new PowerLog(-130.0));
            satellitesCollection2[satelliteConfig2].IsSimulated = true;

            // Slot 1 holds the second scenario, and ActiveScenario = 1 selects it. The scenario
            // variable below is therefore the second scenario, not the first.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, gpsTestScenario2);
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = container.LbsSettings.GnssSettings.GetActiveScenario();

            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.Demodulation;

            // The scenario date and time come from the active scenario's nominal start, so
            // changing ActiveScenario changes these derived values.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day of 86400 seconds. For example, a
            // time of week of 100000 s gives 100000 % 86400 = 13600 s, which is 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is read from scenario slot 0 even though slot 1 is active.
            // This replaces the zero location set above.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.000000);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.000000);
            // The LPP QoS request asks for a horizontal accuracy of 10 and a 20 s response time.
            // The limits below use 31.3 m and 20.3 s.
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.000000);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gsm;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.InitialMeasurementsOnly;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude bounds of 0 to 500 m and a random offset of at most 3000 m from the
            // reference position, all given as Length values.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Metric5;

            // The limits object replaces any earlier one as a whole. The residual counts are 0 and
            // the residual bounds are null, and the two sigma items share XSigma.X1 with different
            // value pairs.
            container.LbsbsLimitsSettings = new Interfaces.ContestServices.LbsLimitsContainer
            {
                MinimumNumberOfResiduals = 0,
                NumberOfIterations = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
            {
                new SigmaXitem(XSigma.X1, 50.0, 67.0),
                new SigmaXitem(XSigma.X1, 100.0, 95.0),
            },
            };

            // Called last, after every value above has been assigned. Whatever this call fills in
            // or changes in LbsSettings therefore applies on top of those values.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
