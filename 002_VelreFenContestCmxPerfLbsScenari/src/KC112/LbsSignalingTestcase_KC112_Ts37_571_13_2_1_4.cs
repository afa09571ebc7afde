/*
 * Defines one GNSS signaling test case on top of LbsGnssSignalingTestcaseBase, built from three
 * parts: fixed metadata set in the constructor, the choices offered in the test plan editor, and
 * default values written in InitializeSettings. ConfigureTestplanEditor builds a two-cell EN-DC
 * scenario with an LTE cell at index 0 and an FR1 NR cell at index 1, then narrows the
 * environmental condition, positioning method and protocol loops. InitializeSettings fills the
 * shared Settings object in steps: cells and network, one sub test, two GNSS scenarios with chosen
 * GPS satellites, measurement values, limits, and GPS L1/L5 multi-frequency data. Later steps read
 * values written by earlier ones, such as the cell array and the active scenario, so their order
 * matters.
 */
using System;
using System.Collections.Generic;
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same Guid is used for TestcaseId and for the IsInRelease lookup, so both must change
        /// together. TestcaseVersion is parsed from GitVersionInformation.SemVer in strict mode, so
        /// a version string that is not strict semantic versioning makes construction throw.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4() =>
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = new Guid("6176D337-85F2-48D7-AE62-1F559F67D212"),
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Scenario.Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(new Guid("6176D337-85F2-48D7-AE62-1F559F67D212")),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        ///<inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any editor setup runs.
            if (null == configurator)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The returned configurator is reused for both cells. Like the CellSettings array in
            // InitializeSettings, it puts the LTE cell at index 0 and the NR cell at index 1.
            var cellScenarioConfiguratorCarrierAggregationEndc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            cellScenarioConfiguratorCarrierAggregationEndc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only bands found in NrBandExtensions.EnumValuesFr1 and also drops NrBand.None,
            // so None is excluded even if that list contains it.
            cellScenarioConfiguratorCarrierAggregationEndc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra Rnd options are added only when the provider reports availability.
            // Otherwise the cells keep just the bandwidth providers set above. SetupLteCell(0) and
            // SetupNrCell(1) are called again to reach the same cells.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfiguratorCarrierAggregationEndc.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarioConfiguratorCarrierAggregationEndc.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Limits the environmental condition loop to Nn, Ll, Ln and Lh, and the Rnd branch
            // then calls All on that filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Standalone || x == GnssPositioningMethod.Assisted)
                .Rnd.All();

            // Both the main loop and its Rnd branch are filtered to LppRrc, so no other protocol
            // can be chosen. This matches the Rrc transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppRrc).Rnd
                .Filter(x => x == SignalingProtocolType.LppRrc);
        }

        protected override void InitializeSettings()
        {
            // Local alias, so every assignment below writes into the same Settings object.
            var settings = Settings;
            // The order is fixed: LTE at index 0 and NR at index 1, the same positions used by
            // ConfigureTestplanEditor.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell id 0, SISO in both directions, noise off and
                    // -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };
            // Option3 deployment with EPS fallback disabled.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single 60-second time step reuses the cell settings through
                    // Cast<TimeStepCellSettings>(). Cast throws InvalidCastException if an element
                    // is not a TimeStepCellSettings, so both cell types must be convertible by
                    // reference. This step must come after CellSettings is assigned.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero latitude, longitude and height set here are overwritten later by the
            // DefaultReferencePosition of scenario 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0), //LAT
                    new DoubleContest(0), //LONG
                    new Length(0)
                ),                
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.Signed
            };

            // Set Satellites for the two Test Scenarios
            var gnssScenarioS1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            // Each scenario starts from a writable copy, deactivates everything and then enables
            // six GPS satellites. Satellite 1 gets -141 and the other five get -146. Each
            // satellite needs both SetSatellitePower and IsSimulated = true.
            var satellitesScenario1 = gnssScenarioS1.SatellitesCollection;
            satellitesScenario1.DeactivateAllSatellites();
            var sat1TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesScenario1.SetSatellitePower(sat1TestScenario1, new PowerLog(-141));
            satellitesScenario1[sat1TestScenario1].IsSimulated = true;
            var sat11TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesScenario1.SetSatellitePower(sat11TestScenario1, new PowerLog(-146));
            satellitesScenario1[sat11TestScenario1].IsSimulated = true;
            var sat17TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesScenario1.SetSatellitePower(sat17TestScenario1, new PowerLog(-146));
            satellitesScenario1[sat17TestScenario1].IsSimulated = true;
            var sat19TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesScenario1.SetSatellitePower(sat19TestScenario1, new PowerLog(-146));
            satellitesScenario1[sat19TestScenario1].IsSimulated = true;
            var sat23TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesScenario1.SetSatellitePower(sat23TestScenario1, new PowerLog(-146));
            satellitesScenario1[sat23TestScenario1].IsSimulated = true;
            var sat28TestScenario1 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesScenario1.SetSatellitePower(sat28TestScenario1, new PowerLog(-146));
            satellitesScenario1[sat28TestScenario1].IsSimulated = true;
            // Scenario 1 goes in at index 0. The index matters because GetTestScenario(0) is read
            // further down.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenarioS1);

            // The second scenario uses the same pattern with satellites 1 at -141 and 7, 8, 17, 27
            // and 28 at -146.
            var gnssScenarioS2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            var satellitesScenario2 = gnssScenarioS2.SatellitesCollection;
            satellitesScenario2.DeactivateAllSatellites();
            var sat1TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesScenario2.SetSatellitePower(sat1TestScenario2, new PowerLog(-141));
            satellitesScenario2[sat1TestScenario2].IsSimulated = true;
            var sat7TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellitesScenario2.SetSatellitePower(sat7TestScenario2, new PowerLog(-146));
            satellitesScenario2[sat7TestScenario2].IsSimulated = true;
            var sat8TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesScenario2.SetSatellitePower(sat8TestScenario2, new PowerLog(-146));
            satellitesScenario2[sat8TestScenario2].IsSimulated = true;
            var sat17TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesScenario2.SetSatellitePower(sat17TestScenario2, new PowerLog(-146));
            satellitesScenario2[sat17TestScenario2].IsSimulated = true;
            var sat27TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellitesScenario2.SetSatellitePower(sat27TestScenario2, new PowerLog(-146));
            satellitesScenario2[sat27TestScenario2].IsSimulated = true;
            var sat28TestScenario2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesScenario2.SetSatellitePower(sat28TestScenario2, new PowerLog(-146));
            satellitesScenario2[sat28TestScenario2].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioS2);

            // Index 1 selects the second inserted scenario. The start time and time of day below
            // therefore come from scenario 2, while the reference location comes from index 0.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test3Gpp;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;

            // Reduces GPS time of week to seconds within a day. For example, a GpsTimeOfWeek of
            // 200000 gives 200000 % 86400 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(
            scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20-second response time requested here sits just below the 20.3-second
            // ResponseTimeLimit set in the limits container.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance, combined with a single-shot report and an ETC reset sent
            // once before the test range.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once_Before_Test_Range;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off, although SigmaLimitsHorizontalAccuracy is still
            // filled in below.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test positions are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Outdoor_Test_Case_1;

            // Pass limits are 20.3 s response time and 101.3 m horizontal accuracy, with the
            // residual checks left unset and NumberOfIterations at 0.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.LessEqualXMeter, 50, 67),
                    new SigmaXitem(XSigma.LessEqualXMeter, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Configuration for GPS Multi Frequency
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // L1 and L5 are added to the list first, then the list is registered under
            // GnssStandard.Gps. The list is already filled when the dictionary entry is made.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            // Sets a 3.5 power offset between the multi-frequency links.
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            // Runs last, after every LbsSettings value above has been written.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
