/*
 * Defines one GNSS location test case for an LTE plus NR cell pair, with GPS assistance sent over
 * the control plane. The constructor fills Metadata once. ConfigureTestplanEditor limits what the
 * test plan editor may offer. InitializeSettings builds the run configuration on the inherited
 * Settings object in a fixed order: cell settings first, because the subtest time step copies
 * them; then two GPS satellite scenarios; then measurement values read from the active scenario;
 * and finally the shared default-container routine.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN551
{
    public sealed class LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63913 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63913()
        {
            // The same identifier is used as TestcaseId and as the key for the release lookup, so
            // the two cannot drift apart.
            var testCaseId = new Guid("41053373-4BB0-4385-A264-D10E677AE038");
            // Metadata is built once per instance, and the version is parsed in strict SemVer
            // style, so a malformed version string throws here at construction.
            Metadata = new VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.TestMetadata
            {
              TestcaseNumber = "63913",
              TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
              TestcaseDescription = "AGPS_FR2_MSB_LPP_CP (B2-N261)",
              TestcaseId = testCaseId,
              RadioAccessTechnologies = "Lte,Nr",
              RsProductInformation = Products.KN551,
              SpecificationData = Specifications.DRANONO_LBS_Spec_1,
              IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
              RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24.0), TimeSpan.FromMinutes(3.0)),
              IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Overridden with a public setter, so callers can replace the metadata assigned in the
        /// constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any builder call, so no partial editor setup is
            // left behind.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Requests a two-cell scenario and splits it 1 plus 1 for EN-DC; indices 0 and 1 below
            // address the LTE and the NR cell of that split.
            var scenBuilder = configurator.SetupCellScenario(2);
            var scenBuilderCA = scenBuilder.SetupEnDc(1, 1);

            // Each filter keeps exactly one band, so the editor offers only LTE band 2 for cell 0
            // and only NR n41 for cell 1.
            scenBuilderCA.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);

            scenBuilderCA.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            // The R&D branch reuses the same band filters but unlocks every bandwidth and low, mid
            // and high channels; without R&D availability only the defaults from the providers
            // above apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenBuilderCA.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);

                scenBuilderCA.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41);
            }

            // Restricts environmental condition and positioning method to a single value each (Nn
            // and MS-based), so these loops contribute one iteration each.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // Set signaling protocol to CP
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppOverCP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LppOverCP);
        }

        /// <summary>
        /// Writes every part of the settings in place. Later steps read earlier ones: the time step
        /// copies CellSettings, and the measurement time values come from the scenario made active
        /// further down.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias only; all assignments go to the inherited Settings object.
            var lbsSettings = Settings;

            // Configure cell parameters
            lbsSettings.CellSettings = new ICellSettingsCommon[]
            {
                // LTE:
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0 and the same −85 dBm with noise off. The
                    // NR cell additionally enables FR2 on n261, which matches the B2-N261 band
                    // pair in the description.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                // NR:
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    EnableFr2 = true,
                    Fr2Band = NrBand.N261,
                },
            };

            // Option 3 is the EN-DC deployment, consistent with the EnDc split used in the editor
            // setup.
            lbsSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with a single time step. Its 60 s timeout bounds that step.
            lbsSettings.SubTests = new[]
            {
                // Sub-clause 7: UE Assistance Data Provision Performance without measurements (the DRANONO-LBS-Spec-1 v3.0 Spec)
                new SubTestContainer
                {
                    // Subtest 7.1: UE Assisted GPS – one NR cell
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException for any element that is not a
                            // TimeStepCellSettings, so both cell settings types must convert to it
                            // by reference.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // Override the default settings
            lbsSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.CP_NAS,
                AngleFormat = PositionAngleFormat.InRdfInFractionalDegrees,
            };

            // Works on a writeable copy so the shared predefined scenario is not modified. All
            // satellites are switched off first, so only the eight GPS vehicles enabled below (1,
            // 4, 11, 17, 19, 20, 23, 28) are simulated, each at −130.
            var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satelliteCol = scenario.SatellitesCollection;
            satelliteCol.DeactivateAllSatellites();
            var gpssv = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCol.SetSatellitePower(gpssv, new PowerLog(-130));
            satelliteCol[gpssv].IsSimulated = true;
            var gpssv1 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satelliteCol.SetSatellitePower(gpssv1, new PowerLog(-130));
            satelliteCol[gpssv1].IsSimulated = true;
            var gpssv2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satelliteCol.SetSatellitePower(gpssv2, new PowerLog(-130));
            satelliteCol[gpssv2].IsSimulated = true;
            var gpssv3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCol.SetSatellitePower(gpssv3, new PowerLog(-130));
            satelliteCol[gpssv3].IsSimulated = true;
            var gpssv4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satelliteCol.SetSatellitePower(gpssv4, new PowerLog(-130));
            satelliteCol[gpssv4].IsSimulated = true;
            var gpssv5 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCol.SetSatellitePower(gpssv5, new PowerLog(-130));
            satelliteCol[gpssv5].IsSimulated = true;
            var gpssv6 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satelliteCol.SetSatellitePower(gpssv6, new PowerLog(-130));
            satelliteCol[gpssv6].IsSimulated = true;
            var gpssv7 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCol.SetSatellitePower(gpssv7, new PowerLog(-130));
            satelliteCol[gpssv7].IsSimulated = true;
            // Stored at index 0; the reference position below is read from this index.
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // The second scenario reuses the same variables and pattern with a different set of
            // eight GPS vehicles (1, 7, 8, 15, 17, 26, 27, 28), also at −130.
            scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            satelliteCol = scenario.SatellitesCollection;
            satelliteCol.DeactivateAllSatellites();
            gpssv = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCol.SetSatellitePower(gpssv, new PowerLog(-130));
            satelliteCol[gpssv].IsSimulated = true;
            gpssv1 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satelliteCol.SetSatellitePower(gpssv1, new PowerLog(-130));
            satelliteCol[gpssv1].IsSimulated = true;
            gpssv2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCol.SetSatellitePower(gpssv2, new PowerLog(-130));
            satelliteCol[gpssv2].IsSimulated = true;
            gpssv3 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satelliteCol.SetSatellitePower(gpssv3, new PowerLog(-130));
            satelliteCol[gpssv3].IsSimulated = true;
            gpssv4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCol.SetSatellitePower(gpssv4, new PowerLog(-130));
            satelliteCol[gpssv4].IsSimulated = true;
            gpssv5 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCol.SetSatellitePower(gpssv5, new PowerLog(-130));
            satelliteCol[gpssv5].IsSimulated = true;
            gpssv6 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satelliteCol.SetSatellitePower(gpssv6, new PowerLog(-130));
            satelliteCol[gpssv6].IsSimulated = true;
            gpssv7 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCol.SetSatellitePower(gpssv7, new PowerLog(-130));
            satelliteCol[gpssv7].IsSimulated = true;
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);

            // No emergency call is used, and none is required for this case.
            lbsSettings.Common.UseEmergencyCall = false;
            lbsSettings.Common.IsEmergencyCallMandatory = false;

            // Index 1 selects the scenario inserted second. It must be set before
            // GetActiveScenario is read on the next line.
            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;  // Default Scenario

            var activeScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();
            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Static;
            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The seconds within the GPS week are reduced to seconds within the day. For example,
            // 200000 % 86400 = 27200 s, which gives a time of day of 07:33:20.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds((activeScenario.NominalStartTime.GpsTimeOfWeek % 86400));
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Configure the GNSS related default values like test scenario data
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // For time-of-day assistance these allow an offset of up to 1.8 s and a jump of 120 s.
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS element requests 10 m horizontal accuracy within 20 s. The limits
            // container then checks against 31.3 m and 20.3 s.
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Short;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnRequest;
            // Single-shot reporting with sigma evaluation off, so the sigma limit items are
            // present but are not applied to the results.
            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Bounds the random test location to between 0 and 500 m altitude and to within 3000 m
            // of the reference position.
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraCaMeasibrityAccuracy;  // Sub-clause 7 only

            // LBS verification container for checking limit values: vpctemplate.lbs363
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaX, 50, 67),
                    new SigmaXitem(XSigma.SigmaX, 100, 95),
                },
                NumberOfIterations = 30,
            };

            // Runs last, after every value above is set, and receives the finished LBS container.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
