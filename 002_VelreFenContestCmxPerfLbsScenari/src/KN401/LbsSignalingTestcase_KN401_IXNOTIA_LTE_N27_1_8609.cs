/*
 * Defines one LBS signaling test case for VoLTE E911 MS-based GNSS accuracy, with LTE band 2
 * anchoring NR band n5 in EN-DC. The constructor fills the metadata, using one GUID for both the
 * test identity and the release-visibility check. ConfigureTestplanEditor limits the editor's cell
 * and enum loops to this setup, and widens some of them when R&D products are available.
 * InitializeSettings builds the cell and network settings first, then the single sub-test (which
 * reuses those cell settings), two GNSS scenarios, the emergency-call flags, the measurement
 * parameters and the pass limits.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    using System;
    using System.Linq;

    using CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <inheritdoc />
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8609 : LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8609()
        {
            // The same GUID is used as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility together.
            var guid = new Guid("FF368BD2-11B0-40B9-9F0F-31D8D4EAA6EA");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8609",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "VoLTE E911 MS-Based Nominal Accuracy with valid UICC - Band 2 & 5G Band n5",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the method name in the message instead of a NullReferenceException
            // on the first fluent call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // ===========================================================
            // Default Cell Setup
            var cellScenarioConfiguratorCarrierAggregationFilterEndc = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(1, 1);

            // Cell index 0 is the LTE anchor: its bandwidth choices come from the per-band
            // provider, and the only band allowed is FDD band 2.
            cellScenarioConfiguratorCarrierAggregationFilterEndc
                .SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);

            // Cell index 1 is the NR secondary, fixed at 5 MHz for both the set and the preferred
            // or maximum bandwidth, and limited to band n5.
            cellScenarioConfiguratorCarrierAggregationFilterEndc
                .SetupNrCell(cellIndex: 1)
                .SetBandwidth(NrChannelBandwidth.MHz5)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);

            // ------------------------------------
            // Default RnD setup

            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In R&D mode every bandwidth and the low, mid and high channels are opened up,
                // but the band filters stay the same, so only the bandwidth and channel space
                // grows.
                cellScenarioConfiguratorCarrierAggregationFilterEndc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);

                cellScenarioConfiguratorCarrierAggregationFilterEndc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);
            }

            // The normal loop keeps only the nominal condition, while the R&D branch calls All()
            // instead of filtering.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();

            // Same pattern: MS-based only normally, and All() in the R&D branch.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased).Rnd.All();

            // Unlike the two loops above, the R&D branch also filters to LPP, so the protocol
            // stays LPP in both modes.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            var settings = this.Settings;
            // Array order matches the cell indices set in the editor: element 0 is the LTE cell
            // and element 1 is the NR cell.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in each direction, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };
            // Option 3 matches the EN-DC pairing of an LTE anchor with an NR cell, and EPS
            // fallback is off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // ===========================================================
            // Default LBS
            settings.SubTests = new SubTestContainer[]
            {
                #region Subclause 7.3.6.1.4.1
                new()
                {
                    // One time step is used. Its Cells array is built by casting the cell settings
                    // assigned above, so it must come after CellSettings, and each element must be
                    // castable to TimeStepCellSettings or Cast throws when ToArray runs.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new()
                        {
                            // The time step ends after 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                }, // Subclause 7.3.6.1.4.1.
                #endregion

            };

            // ===========================================================
            // Default LBS
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new (0.0, 0.0, 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Library,
                AngleFormat = PositionAngleFormat.Decimal
            };
            // This variable is reused: first it holds scenario 1 while that scenario is edited,
            // and later the active scenario read back from GnssSettings.
            IGnssTestScenario testScenario = null;

            // Scenario 1
            testScenario = (IGnssTestScenario)GnssTestScenario
                .EutraPerformanceTestScenario1ForSubclause7Subtest1
                .CreateWriteableCopy();

            var satCol1 = testScenario.SatellitesCollection;
            // All satellites are cleared first, so only the eight GPS vehicles set below are
            // simulated in scenario 1.
            satCol1.DeactivateAllSatellites();

            // Each vehicle gets the same two steps: set its power to -130 via the collection, then
            // mark it simulated through the indexer.
            var sat1Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol1.SetSatellitePower(sat1Id, new PowerLog(-130.0));
            satCol1[sat1Id].IsSimulated = true;

            var sat4Id = new SpaceVehicleId(GnssStandard.Gps, 4);
            satCol1.SetSatellitePower(sat4Id, new PowerLog(-130.0));
            satCol1[sat4Id].IsSimulated = true;

            var sat11Id = new SpaceVehicleId(GnssStandard.Gps, 11);
            satCol1.SetSatellitePower(sat11Id, new PowerLog(-130.0));
            satCol1[sat11Id].IsSimulated = true;

            var sat17Id = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCol1.SetSatellitePower(sat17Id, new PowerLog(-130.0));
            satCol1[sat17Id].IsSimulated = true;

            var sat19Id = new SpaceVehicleId(GnssStandard.Gps, 19);
            satCol1.SetSatellitePower(sat19Id, new PowerLog(-130.0));
            satCol1[sat19Id].IsSimulated = true;

            var sat20Id = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCol1.SetSatellitePower(sat20Id, new PowerLog(-130.0));
            satCol1[sat20Id].IsSimulated = true;

            var sat23Id = new SpaceVehicleId(GnssStandard.Gps, 23);
            satCol1.SetSatellitePower(sat23Id, new PowerLog(-130.0));
            satCol1[sat23Id].IsSimulated = true;

            var sat28Id = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCol1.SetSatellitePower(sat28Id, new PowerLog(-130.0));
            satCol1[sat28Id].IsSimulated = true;

            // Scenario 1 goes into slot 0, and the reference position is later read from this
            // slot.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Scenario2 
            var testScenario2 = (IGnssTestScenario)GnssTestScenario
                .EutraPerformanceTestScenario2ForSubclause7Subtest1
                .CreateWriteableCopy();
            var satCol2 = testScenario2.SatellitesCollection;
            // Scenario 2 is also cleared, then given eight GPS vehicles: 1, 7, 8, 15, 17, 26, 27
            // and 28, which shares 1, 17 and 28 with scenario 1.
            satCol2.DeactivateAllSatellites();

            var sat1Id2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol2.SetSatellitePower(sat1Id2, new PowerLog(-130.0));
            satCol2[sat1Id2].IsSimulated = true;

            var sat7Id2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCol2.SetSatellitePower(sat7Id2, new PowerLog(-130.0));
            satCol2[sat7Id2].IsSimulated = true;

            var sat8Id2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCol2.SetSatellitePower(sat8Id2, new PowerLog(-130.0));
            satCol2[sat8Id2].IsSimulated = true;

            var sat15Id2 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satCol2.SetSatellitePower(sat15Id2, new PowerLog(-130.0));
            satCol2[sat15Id2].IsSimulated = true;

            var sat17Id2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCol2.SetSatellitePower(sat17Id2, new PowerLog(-130.0));
            satCol2[sat17Id2].IsSimulated = true;

            var sat26Id2 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCol2.SetSatellitePower(sat26Id2, new PowerLog(-130.0));
            satCol2[sat26Id2].IsSimulated = true;

            var sat27Id2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCol2.SetSatellitePower(sat27Id2, new PowerLog(-130.0));
            satCol2[sat27Id2].IsSimulated = true;

            var sat28Id2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCol2.SetSatellitePower(sat28Id2, new PowerLog(-130.0));
            satCol2[sat28Id2].IsSimulated = true;

            // Scenario 2 goes into slot 1.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            settings.Common.UseEmergencyCall = true;
            // The emergency call is both enabled and marked mandatory.
            settings.Common.IsEmergencyCallMandatory = true;

            // Index 1 selects scenario 2, so the lines below take their timing from scenario 2.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            testScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

            // The scenario date and time are taken from the active scenario's nominal start.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 gives the seconds into the current day. For
            // example, 190000 s gives 17200 s, which is 04:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Scenario start is set to instrument system time zero.
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the (0, 0, 0) reference location set above with scenario 0's default
            // position, even though scenario 1 is the active one.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // LBS details 
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // The maximum time-of-day offset is 1800 ms, and the time jump is 120 s.
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS asks for 10 m horizontal accuracy and a 20 s response, while the limits
            // below allow 31.3 m and 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SubmillisecondPrecise;
            // ETC reset is sent once per 10 minutes, and each report is a single shot.
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once10Minutes;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off, although sigma limit items are still listed in the
            // limits container.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc771;

            // Pass criteria: a response within 20.3 s and horizontal error within 31.3 m. Residual
            // checks are off, with a minimum count of 0 and null bounds.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };
            // Called last, after every LbsSettings field above has been assigned, so the container
            // it works on holds the final values.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
