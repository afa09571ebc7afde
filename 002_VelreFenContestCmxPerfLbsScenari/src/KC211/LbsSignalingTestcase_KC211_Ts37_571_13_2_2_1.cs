/*
 * Defines one GNSS positioning signaling testcase that runs over an EN-DC setup of one LTE cell
 * and one FR2 NR cell, with control-plane transport and fine time assistance. The constructor
 * fills the metadata the testcase is listed by. ConfigureTestplanEditor limits which cells, bands,
 * conditions and methods the test plan may offer. InitializeSettings fills the shared Settings
 * object in a fixed order: cells, network, subtests, then LBS settings with two edited GNSS
 * scenarios, of which the second becomes active. Finally it hands the LBS container to
 * InitializeDefaultContianer, which must come after every LBS field is set.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Config;
    using Common;
    using Interfaces.ContestServices;
    using Interfaces.TestcaseInformation;
    using PropertyContainer;
    using Technologies.Lbs;
    using Technologies.Nr;
    using TestcaseDetails;
    using CommonTypes;
    using CommonTypes.Enumerations;
    using Specification;

    /// <summary>
    /// Testcase KC211 ID: 13.2.2-1     A-GPS L1 C/A Sensitivity Fine time assistance  (EN-DC)_Fr2 as C-Plane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_2_2_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC211_Ts37_571_13_2_2_1" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_2_2_1()
        {
            // The same GUID feeds both TestcaseId and the release visibility lookup, so changing
            // it changes both the identity and whether the testcase is shown.
            var testcaseId = new Guid("CB95E846-4CDF-475C-8E4B-4A3A8461F922");
            // RuntimeInfo is built from two spans, 40 and 5 minutes; the metadata is assigned once
            // here and exposed through the overridden Metadata property.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-1",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Sensitivity Fine time assistance EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once on a null configurator, because every later step dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells in total, split as one LTE and one NR cell; indices 0 and 1 below must
            // match this split and the order of Settings.CellSettings.
            var cellScenario = configurator.SetupCellScenario(numberOfCells: 2)
                                            .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            cellScenario.SetupLteCell(cellIndex: 0)
                            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 band values are offered for the NR cell, and NrBand.None is excluded even
            // if the FR2 list holds it.
            cellScenario.SetupNrCell(cellIndex: 1)
                            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                            .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra Rnd options are added only when this availability check returns true;
            // otherwise the cells keep the default bandwidth and channel choices.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Enables every bandwidth and the low, mid and high channel types for the LTE cell
                // at index 0.
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // Same extension for the NR cell at index 1.
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh pass the filter, and all of
            // them are selected.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
                                                                                               || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Only the two standalone GNSS voice variants pass the positioning method filter, and
            // both are selected.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.StandaloneGnssVoice
                                                              || x == GnssPositioningMethod.StandaloneGnssVoiceAndData).Rnd.All();
            // The signaling protocol loop is narrowed to LTE, both in the main filter and in the
            // Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LTE).Rnd.Filter(v => v == SignalingProtocolType.LTE);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Array order is LTE first, NR second, matching cell indices 0 and 1 of the EN-DC
            // setup configured in ConfigureTestplanEditor.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell id 0 and SISO in both directions; they differ
                    // only in their settings type.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,    // AWGN disabled
                    DownlinkPower = -85.0.dBm(),  // Downlink power always needs a value
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,    // AWGN disabled
                    DownlinkPower = -85.0.dBm(),  // Downlink power always needs a value
                },
            };
            // Deployment option 3 is the EN-DC architecture that matches the LTE plus NR cell
            // pair; EPS fallback stays off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            // A single subtest with a single time step, which waits up to 60 seconds.
            Settings.SubTests = new[]
            {
                 new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException during ToArray if either cell
                            // settings object cannot be cast to TimeStepCellSettings, so both cell
                            // types must stay castable.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero reference location is only a placeholder; it is replaced later by the
            // default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                // The following values must be set by the testcase in this method.

                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.WithControlPlane,
                AngleFormat = PositionAngleFormat.DmsOrDmmOrDd
            };
            {
                // Edits go to the object returned by CreateWriteableCopy, not to the static
                // scenario member itself; this first scenario is later inserted at index 0.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

                // simulation of the counterexample required for verification by the customer ticket MRT-1237111
                var satelliteCollection = scenario.SatellitesCollection;
                // All satellites are switched off first, so only the eight GPS satellites set up
                // below are simulated in this scenario.
                satelliteCollection.DeactivateAllSatellites();

                // The id variable is reused for each satellite; each one gets the same
                // PowerLog(-146) and is marked as simulated.
                var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 4);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 11);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 19);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 23);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                // add scenario first time
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

                //1 Base scenario
                scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

                // simulation of the counterexample required for verification by the customer ticket MRT-1237111
                satelliteCollection = scenario.SatellitesCollection;
                // The second scenario also starts with no satellites and gets its own eight GPS
                // satellites; only satellites 1, 17 and 28 appear in both scenarios.
                satelliteCollection.DeactivateAllSatellites();

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 7);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 8);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 15);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 26);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 27);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satelliteCollection[spaceVehicleId].IsSimulated = true;

                // add scenario second time to represent the base scenario
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);

                // Change index from 0(intial scenario) to new Base scenario at index 1
                Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
                // Copy some relevant active scenario params to general lbs settings
                var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

                // Configure relevant LBS Settings in struct Settings.LbsSettings
                Settings.LbsSettings.GnssSettings.TestEnable = true;
                // TestEnable and the performance test type apply to the GNSS settings as a whole,
                // not to one scenario.
                Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

                // set reference time and date
                Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
                // testScenario is the active scenario at index 1, so times come from the second
                // scenario; the modulo keeps only the time within the day, e.g. GpsTimeOfWeek
                // 90000 gives 90000 % 86400 = 3600 s, that is 01:00.
                Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
                // Sets the scenario start value of CmwSystemTimeOfScenarioStart to 0.
                Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

                // Additionally copy reference position from first test scenario.
                Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

                // TS 37.355 - 6.4.4.2 Method 3 Maximum of 4 hours
                Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

                // TS 37.355 - 6.4.4.5 Method 4 - ToDReporting
                Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

                // Default Hor Accuracy Requirement for  8.1.3 Non-conformance mitigation testing 97.8% (99.8% 2Sigma)
                Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // timeout of (19-4) * 1 sec = 15 sec  as in KC210 81.2.2-2 E-UTRAN A-GPS L1 C/A Sensitivity- Coarse/Fine/Fast time assistance_HA

                // The response time requested in the LPP QoS element is 20 s; the response time
                // limit set further down is 20.3 s.
                Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

                // Fine time assistance is the variant this testcase is described by in its
                // metadata.
                Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTime;
                // With Never, no ETC reset is sent during the run.
                Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Never;

                // Single-shot reporting: one position report is requested per measurement.
                Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

                // Sigma evaluation is switched off for this run.
                Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

                // Minimum and maximum altitude above sea level bound the range from 0 to 500 m.
                Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
                Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
                // A random location may lie up to 3000 m from the reference position.
                Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
                // The 3GPP testcase selector is set to Unsupported2.
                Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Unsupported2;

                // Pass limits: a 101.3 m horizontal accuracy limit, no residual checks (minimum
                // count 0, no residual bounds) and two Sigma2 entries for horizontal accuracy,
                // with NumberOfIterations set to 0.
                Settings.LbsbsLimitsSettings = new LbsLimitsContainer
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // positioning time becomes 1.3 sec.
                    HorizontalAccuracy = Length.FromMeters(101.3),
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.Sigma2, 50.0, 67.0),
                        new SigmaXitem(XSigma.Sigma2, 100.0, 95.0)
                    },
                    NumberOfIterations = 0
                };
            }

            // Load scenario active scenario and save initial state in lbs settings
            // This is required by testsuite
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
