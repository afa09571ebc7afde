/*
 * Defines one GNSS sensitivity conformance test case that runs over an EN-DC cell pair, one LTE
 * cell and one NR cell restricted to FR2 bands, with fine time assistance over the control plane.
 * The constructor fixes the test metadata. ConfigureTestplanEditor declares which cell,
 * environment, positioning-method and signaling choices the test plan offers. InitializeSettings
 * fills the inherited Settings container in a fixed order: cells, network deployment, one subtest,
 * LBS settings, two GNSS scenarios with hand-picked GPS satellites, measurement parameters and
 * limits. It ends with a call to LbsContainerGnssSupport that receives the finished LBS settings.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.EnvironmentVerificationLib;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Sl = Scenario.Specification.Specifications;

    ///<summary>Testcase TS37.571-1.A-GPS Sensitivity</summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_4 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance; the same GUID serves as the test case ID and as
        /// the key for the release visibility lookup.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_4()
        {
            // Kept in a local so TestcaseId and the IsInRelease lookup are guaranteed to use the
            // identical value.
            Guid testcaseGuid = new Guid("ACA5334E-DA20-444B-B39F-42249D72A2E7");

            // The version comes from GitVersionInformation.SemVer parsed with the Strict style, so
            // a version string that isn't strict semantic versioning makes the Semver parser throw
            // here and the constructor fails.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-4",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Fine time assistance EN-DC Fr2 CPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Sl.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Overrides the base property; its value is assigned in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Declares the selectable parameter space: a two-cell EN-DC layout, bandwidth providers
        /// per cell, R&amp;D extras when available, and filtered enum loops for environment,
        /// positioning method and signaling protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, before the first chained call would
            // dereference it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells split as one LTE and one NR; the indices used below, 0 for LTE and 1 for
            // NR, must stay in step with this split.
            ICellScenarioConfiguratorPerCellSetup cellScenarioConfigurator = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Cell 0 is configured as the LTE anchor with the LTE bandwidth provider.
            cellScenarioConfigurator
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Cell 1 only offers bands listed in EnumValuesFr2, and NrBand.None is excluded
            // explicitly, so a band set containing None cannot be selected.
            cellScenarioConfigurator
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Enable R&D values for testcases only
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // With R&D availability, the LTE cell also offers every bandwidth and low, mid and
                // high channel selection.
                cellScenarioConfigurator
                    .SetupLteCell(cellIndex: 0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                // The same R&D extension for the NR cell at index 1.
                cellScenarioConfigurator
                    .SetupNrCell(cellIndex: 1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Select the environmental conditions
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Select the GNSS Positioning Methods
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // Signaling selection
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.CPlane)
                .Rnd
                .Filter(x => x == SignalingProtocolType.CPlane);
        }

        /// <summary>
        /// Populates the Settings container. The steps must run in this order because later ones
        /// read earlier results: the time step copies the cell array, and the timing fields read
        /// the active GNSS scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias for this.Settings; every assignment below writes into that container.
            LbsConformanceContainer lbsConformance = this.Settings;

            // The array holds the LTE cell first and the NR cell second. Both run SISO on uplink
            // and downlink, with noise off and a downlink power of -85 dBm.
            lbsConformance.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both entries use physical cell ID 0; they belong to different radio
                    // technologies.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    // Turn the noise of the signal generators off (Cell level)
                    NoiseEnabled = false,
                    // The downlink power of the physical cell
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    // Turn the noise of the signal generators off (Cell level)
                    NoiseEnabled = false,
                    // The downlink power of the physical cell
                    DownlinkPower = -85d.dBm(),
                }
            };

            // Network deployment configuration
            lbsConformance.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // All subtests are done without an additional timestep
            lbsConformance.SubTests = new SubTestContainer[]
            {
                // Testcase 13.2.2-4
                new SubTestContainer
                {
                    // A single subtest with a single time step. Cast<TimeStepCellSettings> throws
                    // InvalidCastException if any cell entry is not that type, so every entry in
                    // CellSettings must derive from it.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Time step limit of 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsConformance.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                }
            };

            // LBS Settings
            lbsConformance.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)), // latitude, longitude, eleveation
                SignalingTransport = SignalingTransportMethod.Auto,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            #region GNSS Test-Configuration

            // Create the first GNSS scenario
            IGnssTestScenario scenario1 = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            {
                // sats refers to scenario1's satellite collection, so the power and simulation
                // changes below land in scenario1 before it is inserted.
                SatelliteCollection sats = scenario1.SatellitesCollection;

                // Turn all GNSS Satellites off
                sats.DeactivateAllSatellites();

                // Only turn the needed satellites on
                {
                    // After DeactivateAllSatellites, six GPS satellites are switched back on: IDs
                    // 1, 11, 17, 19, 23 and 28. Each gets power -146 and IsSimulated set, so
                    // exactly these six are simulated in scenario 1.
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 1);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 11);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 17);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 19);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 23);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 28);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }
            }

            // Scenario 1 goes into slot 0; the reference location read later comes from this slot.
            lbsConformance.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // Create the second GNSS scenario
            IGnssTestScenario scenario2 = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            {
                // Same pattern for scenario2: deactivate everything, then re-enable a chosen set.
                SatelliteCollection sats = scenario2.SatellitesCollection;

                // Turn all GNSS Satellites off
                sats.DeactivateAllSatellites();

                // Only turn the needed satellites on
                {
                    // Scenario 2 simulates GPS IDs 1, 7, 8, 17, 27 and 28, each at -146. Only 1,
                    // 17 and 28 are shared with scenario 1.
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 1);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 7);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 8);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 17);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 27);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }

                {
                    SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 28);
                    sats.SetSatellitePower(svId, new PowerLog(-146));
                    sats[svId].IsSimulated = true;
                }
            }

            // Scenario 2 goes into slot 1, which the ActiveScenario index below points to.
            lbsConformance.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Set the second scenario as the active one
            lbsConformance.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Because ActiveScenario was set to 1 on the line above, this returns scenario2. The
            // start time and time of day therefore come from scenario 2, while the reference
            // location comes from slot 0.
            IGnssTestScenario defaultGnssTestScenario = lbsConformance.LbsSettings.GnssSettings.GetActiveScenario();

            // Test Type = Performance Test
            lbsConformance.LbsSettings.GnssSettings.TestEnable = true;
            // With TestEnable on, the GNSS side runs as a performance test.
            lbsConformance.LbsSettings.GnssSettings.TestType = GnssTestType.EnPerformanceTest;

            // Set Test Scenario start
            lbsConformance.LbsSettings.MeasurementSettings.ScenarioDateTime = defaultGnssTestScenario.NominalStartTime;
            // Reduces GPS time of week to seconds since midnight. For example, a time of week of
            // 100000 s gives 100000 % 86400 = 13600 s, which is 03:46:40.
            lbsConformance.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(defaultGnssTestScenario.NominalStartTime.GpsTimeOfWeek % TimeSpan.FromDays(1).TotalSeconds);
            // The scenario start is tied to system time 0.
            lbsConformance.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Reference position (=default), to allow path calculation at scenario start
            lbsConformance.LbsSettings.ReferenceLocation = lbsConformance.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day offset limit is 1.8 s and the time jump is 120 s.
            lbsConformance.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsConformance.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS horizontal accuracy is passed as a raw value, unlike the Length-typed
            // limit below. The response time QoS is 20 s, while the limit below allows 20.3 s.
            lbsConformance.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsConformance.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance, a single-shot report, and the ETC reset sent once before the
            // first fix and again after TTFF.
            lbsConformance.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTimeAssistance;
            lbsConformance.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnceBefore1stThenAfterTtff;
            lbsConformance.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so the SigmaLimitsHorizontalAccuracy entries in the limits
            // below are set without being enabled here.
            lbsConformance.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude range 0 to 500 m, and at most 3000 m of random location offset from the
            // reference position.
            lbsConformance.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            lbsConformance.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            lbsConformance.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            lbsConformance.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SensitivityHorizontal;
            // L1 and L5 go into the links list, and that list is then registered for GPS, so GPS
            // runs on two frequencies.
            lbsConformance.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            lbsConformance.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            lbsConformance.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, lbsConformance.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            lbsConformance.LbsSettings.GnssSettings.IsMultiFrequency = true;
            lbsConformance.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            #endregion GNSS Test-Configuration

            #region Testcase Specific Limit Configuration
            // Pass limits: response time at most 20.3 s and horizontal accuracy at most 101.3 m.
            // Iteration and residual counts are 0 and the residual bounds are null.
            lbsConformance.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<VelreFen.Contest.Technologies.Lbs.SigmaXitem> {
                                                new SigmaXitem(XSigma.Percentile, 50.0, 67.0),
                                                new SigmaXitem(XSigma.Percentile, 100.0, 95.0) },
                NumberOfIterations = 0,
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
            };
            #endregion

            // Called last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformance.LbsSettings);
        }
    }
}
