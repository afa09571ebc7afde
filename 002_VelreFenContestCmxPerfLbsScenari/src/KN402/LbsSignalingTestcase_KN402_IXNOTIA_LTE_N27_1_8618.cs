/*
 * Defines one LBS signaling testcase. Its constructor fills the metadata. ConfigureTestplanEditor
 * limits the test plan to a two-cell EN-DC setup with an LTE band 12 cell and an NR n2 cell, and
 * pins the environment, positioning-method and protocol loops to one value each.
 * InitializeSettings writes everything else into the shared Settings container in a fixed order:
 * cells, network, sub-tests, LBS settings, two GNSS scenarios, measurement values and limits. Its
 * last step passes the finished LbsSettings to LbsContainerGnssSupport.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    using System;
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
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    ///     Testcase type to test VoLTE E911 MS-Assisted Nominal Accuracy with valid UICC
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8618 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8618()
        {
            // The same GUID serves as TestcaseId and as the key for the ReleaseDefinition lookup
            // that sets IsVisible, so changing it changes both the identity and the visibility.
            Guid id = new Guid("CD51A3D7-586D-4B61-94A6-76F4F02678BA");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8618",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "VoLTE E911 MS-Assisted Nominal Accuracy with valid UICC - Band 12 & 5G Band n2",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Overrides the base metadata property with a settable auto-property; the constructor is
        /// what assigns it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any cell or loop setup is attempted.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells are created. EN-DC pairs one LTE cell with one NR cell; the LTE cell is
            // configured at index 0, and the NR cell at index 1.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenarioConfiguratorAggregationFilterEndc =
                configurator
                    .SetupCellScenario(numberOfCells: 2)
                    .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // The LTE cell at index 0 takes its bandwidths from LteBandwidthPerCellProvider, and
            // the filter keeps only FDD band 12.
            cellScenarioConfiguratorAggregationFilterEndc
                .SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);

            // The NR cell at index 1 uses 10 MHz as both the set and the preferred-or-maximum
            // bandwidth, and the filter keeps only band n2.
            cellScenarioConfiguratorAggregationFilterEndc
                .SetupNrCell(cellIndex: 1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N2);

            // Only when R&D availability is reported, the R&D branch of each cell enables all
            // bandwidths and low, mid and high channel types. It repeats the same band filter, so
            // the R&D variant widens the bandwidth and channel choice but not the band.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfiguratorAggregationFilterEndc.SetupLteCell(cellIndex: 0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd12);

                cellScenarioConfiguratorAggregationFilterEndc.SetupNrCell(cellIndex: 1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N2);
            }

            // LOOPS
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Restricts the positioning method to MS-assisted; as in the loop above, the R&D
            // branch calls All().
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();

            // Unlike the two loops above, the R&D branch here is filtered again to Secure rather
            // than opened with All(), so both branches offer only the secure protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Secure)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Secure);
        }

        /// <summary>
        /// Every assignment below goes into the same container returned by this.Settings, and
        /// several later steps read values set earlier in this method.
        /// </summary>
        protected override void InitializeSettings()
        {
            LbsConformanceContainer lbsConformanceContainer = this.Settings;
            // The array order, LTE first and NR second, lines up with cell indexes 0 and 1 in
            // ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in both directions,
            // no noise and -85 dBm downlink power.
            lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.0.dBm() },
                    new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.0.dBm() }
                };

            // Option 3 deployment fits the one-LTE-plus-one-NR EN-DC cell setup; EPS fallback is
            // turned off.
            lbsConformanceContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single sub-test with a single 60-second time step.
            lbsConformanceContainer.SubTests = new[]
                {
                    new SubTestContainer
                        {
                            TimeSteps = new[]
                                {
                                    new TimeStepSettings
                                        {
                                            // The cells are built by casting each CellSettings
                                            // element to TimeStepCellSettings. CellSettings must
                                            // therefore be assigned first, and Cast throws
                                            // InvalidCastException if any element is not of that
                                            // type.
                                            Timeout = TimeSpan.FromSeconds(60),
                                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                        }
                                }
                        }
                };

            // The 0/0/0 reference location is only a starting value; the reference position of
            // GNSS scenario 0 replaces it further down.
            lbsConformanceContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: 0.0, longitude: 0.0, altitude: 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Control,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Edits the copy returned by CreateWriteableCopy. It deactivates all satellites first
            // and then sets -130 power and IsSimulated on eight GPS satellites with numbers 1, 4,
            // 11, 17, 19, 20, 23 and 28.
            var tmpGnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection tmpSatellites = tmpGnssTestScenario.SatellitesCollection;
            tmpSatellites.DeactivateAllSatellites();

            // The second SpaceVehicleId argument picks the satellite, and the variable names do
            // not follow it: satId21, for example, holds GPS satellite 11.
            SpaceVehicleId satId11 = new SpaceVehicleId(GnssStandard.Gps, 1);
            tmpSatellites.SetSatellitePower(satId: satId11, power: -130);
            tmpSatellites[satId11].IsSimulated = true;

            SpaceVehicleId satId14 = new SpaceVehicleId(GnssStandard.Gps, 4);
            tmpSatellites.SetSatellitePower(satId: satId14, power: -130);
            tmpSatellites[satId14].IsSimulated = true;

            SpaceVehicleId satId21 = new SpaceVehicleId(GnssStandard.Gps, 11);
            tmpSatellites.SetSatellitePower(satId: satId21, power: -130);
            tmpSatellites[satId21].IsSimulated = true;

            SpaceVehicleId satId31 = new SpaceVehicleId(GnssStandard.Gps, 17);
            tmpSatellites.SetSatellitePower(satId: satId31, power: -130);
            tmpSatellites[satId31].IsSimulated = true;

            SpaceVehicleId satId39 = new SpaceVehicleId(GnssStandard.Gps, 19);
            tmpSatellites.SetSatellitePower(satId: satId39, power: -130);
            tmpSatellites[satId39].IsSimulated = true;

            SpaceVehicleId satId41 = new SpaceVehicleId(GnssStandard.Gps, 20);
            tmpSatellites.SetSatellitePower(satId: satId41, power: -130);
            tmpSatellites[satId41].IsSimulated = true;

            SpaceVehicleId satId52 = new SpaceVehicleId(GnssStandard.Gps, 23);
            tmpSatellites.SetSatellitePower(satId: satId52, power: -130);
            tmpSatellites[satId52].IsSimulated = true;

            SpaceVehicleId satId61 = new SpaceVehicleId(GnssStandard.Gps, 28);
            tmpSatellites.SetSatellitePower(satId: satId61, power: -130);
            tmpSatellites[satId61].IsSimulated = true;

            // This scenario goes in at index 0; its DefaultReferencePosition is read back later
            // for the reference location.
            lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(index: 0, testScenario: tmpGnssTestScenario);

            // The second scenario follows the same pattern with GPS satellites 1, 7, 8, 15, 17,
            // 26, 27 and 28, all at -130.
            var tmpGnssTestScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection tmpSatellites1 = tmpGnssTestScenario1.SatellitesCollection;
            tmpSatellites1.DeactivateAllSatellites();

            SpaceVehicleId satId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            tmpSatellites1.SetSatellitePower(satId: satId1, power: -130);
            tmpSatellites1[satId1].IsSimulated = true;

            SpaceVehicleId satId4 = new SpaceVehicleId(GnssStandard.Gps, 7);
            tmpSatellites1.SetSatellitePower(satId: satId4, power: -130);
            tmpSatellites1[satId4].IsSimulated = true;

            SpaceVehicleId satId6 = new SpaceVehicleId(GnssStandard.Gps, 8);
            tmpSatellites1.SetSatellitePower(satId: satId6, power: -130);
            tmpSatellites1[satId6].IsSimulated = true;

            SpaceVehicleId satId10 = new SpaceVehicleId(GnssStandard.Gps, 15);
            tmpSatellites1.SetSatellitePower(satId: satId10, power: -130);
            tmpSatellites1[satId10].IsSimulated = true;

            SpaceVehicleId satId17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            tmpSatellites1.SetSatellitePower(satId: satId17, power: -130);
            tmpSatellites1[satId17].IsSimulated = true;

            SpaceVehicleId satId15 = new SpaceVehicleId(GnssStandard.Gps, 26);
            tmpSatellites1.SetSatellitePower(satId: satId15, power: -130);
            tmpSatellites1[satId15].IsSimulated = true;

            SpaceVehicleId satId20 = new SpaceVehicleId(GnssStandard.Gps, 27);
            tmpSatellites1.SetSatellitePower(satId: satId20, power: -130);
            tmpSatellites1[satId20].IsSimulated = true;

            SpaceVehicleId satId28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            tmpSatellites1.SetSatellitePower(satId: satId28, power: -130);
            tmpSatellites1[satId28].IsSimulated = true;

            // Inserted at index 1, which is the index chosen as the active scenario below.
            lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(index: 1, testScenario: tmpGnssTestScenario1);

            // The emergency call is both enabled and marked mandatory.
            lbsConformanceContainer.Common.UseEmergencyCall = true;
            lbsConformanceContainer.Common.IsEmergencyCallMandatory = true;
            // ActiveScenario must be set before GetActiveScenario is called, so that the nominal
            // start time below comes from the scenario at index 1 and not from index 0.
            lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario gnssScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity;

            lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Reduces GPS time of week to seconds into the current GPS day. For example, a time of
            // week of 90000 s gives 90000 % 86400 = 3600 s, a time of day of 01:00:00.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Takes the reference position from scenario 0, even though scenario 1 is active for
            // timing.
            lbsConformanceContainer.LbsSettings.ReferenceLocation = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(index: 0).DefaultReferencePosition;
            // Allows up to 1800 ms of offset and a 120 s jump for the time of day.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for 10 horizontal accuracy and a 20 s response time; the
            // pass limits further down are 31.3 m and 20.3 s.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            // An ETC reset is sent before every LPP exchange, and each report is single-shot.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeEveryLpp;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions stay between 0 m and 500 m above sea level and within 3000 m
            // of the reference position.
            lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NominalAccuracy;

            // The residual checks are set to a minimum count of 0 with null upper and lower
            // bounds, and NumberOfIterations is 0. Both sigma entries use Sigma50 with the number
            // pairs given here.
            lbsConformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma50, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Runs last, so it receives the LbsSettings with every value above already in place.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);
        }
    }
}
