/*
 * Describes one LBS GNSS signaling test case for an LTE plus NR cell pair. The constructor fills
 * Metadata, and ConfigureTestplanEditor narrows what the test-plan editor offers: one band per
 * cell, plus one value each for environmental condition, positioning method and signaling
 * protocol. InitializeSettings fills the inherited Settings object step by step, in an order some
 * steps depend on. Cell settings come before the sub-test that reuses them. Both GNSS scenarios
 * are inserted before one is made active and read. All settings are in place before
 * LbsContainerGnssSupport is called at the end.
 */
using System;
using System.Linq;
using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8601 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8601()
        {
            // The same id is stored as TestcaseId and passed to ReleaseDefinition.IsInRelease, so
            // it decides whether the test case is visible; changing it changes both.
            var id = new Guid("37EE2485-B1F4-42FE-9DDC-B36C1565CAAE");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8601",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Nominal Accuracy - LTE Band 66 Control Plane & 5G Band n5",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }
        
        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Builds the editor choices in three steps: a two-cell scenario with a band filter per
        /// cell, an extra block used only when GetRnDAvailabilityForTestCase returns true, and enum
        /// loops limited to single values.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once with the parameter name, rather than at the first configurator call
            // below.
            if (configurator == null) { throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor"); }

            // The scenario is set up with 2 cells; index 0 is used as the LTE cell and index 1 as
            // the NR cell in the calls below.
            var cell0 = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);// ENDC1

            cell0.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd66);

            // The NR cell is fixed to 5 MHz, both as its bandwidth and as its preferred or maximum
            // bandwidth, and only band N5 is kept.
            cell0.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz5)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);

            // SetupLteCell(0) and SetupNrCell(1) are called again here on the same indices, and
            // they repeat the band filters inside Rnd. This way the wider bandwidth and
            // low/mid/high channel options still stay limited to Fdd66 and N5.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell0.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd66);
                cell0.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N5);
            }

            // The first two loops apply Rnd.All() after the filter, while the protocol loop
            // applies the same Lpp filter a second time through Rnd.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Standalone).Rnd.All();
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// The settings are written in dependency order: cells, network, sub-tests, LBS container,
        /// GNSS scenarios, then the active scenario, measurement values and limits.
        /// </summary>
        protected override void InitializeSettings()
        {
            {
                var s = Settings;
                // Both cells use physical cell id 0, SISO in both directions, no noise and -85 dBm
                // downlink power.
                s.CellSettings = new ICellSettingsCommon[]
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
                    }
                };

                s.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };
                s.SubTests = new[] {
                    new SubTestContainer()
                    {
                        TimeSteps = new[] {
                            new TimeStepSettings(){
                                // Cast<TimeStepCellSettings>() needs each cell settings object
                                // above to be a TimeStepCellSettings. Otherwise it throws
                                // InvalidCastException when ToArray runs. It also has to run after
                                // s.CellSettings is assigned, because it reads that array.
                                Timeout = TimeSpan.FromSeconds(60), Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray() },
                            }
                    }
                };

                // ReferenceLocation starts at 0/0/0 here and is overwritten further down from
                // scenario 0's default reference position.
                s.LbsSettings = new LbsSettingsContainer()
                {
                    ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                    SignalingTransport = SignalingTransportMethod.FastLpp,
                    AngleFormat = PositionAngleFormat.Rectangle
                };

                {
                    // The satellites are changed through the object that CreateWriteableCopy
                    // returns, not through the static
                    // EutraPerformanceTestScenario1ForSubclause7Subtest1 member.
                    var testEutraPerformanceNominalAccuracyScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

                    // All satellites are deactivated first, so only the eight GPS satellites set
                    // below end up with a power and IsSimulated = true.
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.DeactivateAllSatellites();

                    SpaceVehicleId sv;
                    // Every satellite in this scenario gets the same PowerLog value, so one change
                    // here changes all eight.
                    const double cn0 = -130;


                    sv = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    sv = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
                    testEutraPerformanceNominalAccuracyScenario1.SatellitesCollection[sv].IsSimulated = true;

                    // Inserted at index 0; the second scenario goes to index 1 afterwards, so
                    // these two insert calls depend on running in this order.
                    s.LbsSettings.GnssSettings.InsertTestScenario(0, testEutraPerformanceNominalAccuracyScenario1);
                }

				{
					// Same steps as scenario 1, but on the second predefined scenario and with
					// another set of eight GPS satellites; 1, 17 and 28 appear in both sets.
					var testScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
					testScenario2.SatellitesCollection.DeactivateAllSatellites();

					SpaceVehicleId sv;
					const double cn0 = -130;

					sv = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					sv = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
					testScenario2.SatellitesCollection.SetSatellitePower(sv, new PowerLog(cn0));
					testScenario2.SatellitesCollection[sv].IsSimulated = true;

					s.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
				}

                // Index 1 is set as active before GetActiveScenario is called, so the start time
                // and time of day below are taken from the scenario that index selects.
                s.LbsSettings.GnssSettings.ActiveScenario = 1;
                var scenario = s.LbsSettings.GnssSettings.GetActiveScenario();

                s.LbsSettings.GnssSettings.TestEnable = true;
                s.LbsSettings.GnssSettings.TestType = GnssTestType.StationStaticInt;
                s.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
                // Reduces the GPS time of week, used here as seconds, to seconds within one day.
                // For example, 100000 % 86400 = 13600 s, which is 03:46:40.
                s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
                s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
                // The reference location is read from scenario index 0, while the time values
                // above come from the active scenario at index 1.
                s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
                s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
                s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
                // The LPP QoS requests 10 m horizontal accuracy and a 20 s response time; the pass
                // limits below allow 31.3 m and 20.3 s.
                s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
                s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
                s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.StationarySignalStrengthMethod;
                s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WhenRequested;
                s.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
                s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
                // Together with the 0 to 500 m altitude range, positions may lie up to 3000 m from
                // the reference position.
                s.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
                s.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
                s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
                s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformance;

                // ResponseTimeLimit is 0.3 s above the 20 s requested in ResponseTimeLppQoSIe. No
                // residual count or bounds are set.
                s.LbsbsLimitsSettings = new LbsLimitsContainer
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3),    // p [s]
                    HorizontalAccuracy = Length.FromMeters(31.3),      // m [meters]
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,

                    SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.Accuracy, 50.0, 67.0),
                        new SigmaXitem(XSigma.Accuracy, 100.0, 95.0)
                    },
                    NumberOfIterations = 0
                };
                // Called last, after every LbsSettings value above has been assigned, and it is
                // given the same Settings.LbsSettings object that those lines filled.
                LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
            }
        }
    }
}
