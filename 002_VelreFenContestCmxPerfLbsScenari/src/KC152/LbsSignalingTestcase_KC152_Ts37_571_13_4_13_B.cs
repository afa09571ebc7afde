/*
 * Defines one GNSS signaling testcase on a single standalone NR FR1 cell using LPP, with three
 * parts: fixed metadata, the options a test plan may loop over, and the run settings.
 * InitializeSettings builds the cell first, because the single time step reuses those cell
 * objects. It then fills two GNSS scenarios, each with six simulated satellites at fixed powers.
 * Only after both scenarios are inserted does it mark the second one active and derive the start
 * time from it. The limits and the default-container call come last.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_13_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_13_B()
        {
            // One local GUID feeds both TestcaseId and the release visibility check, so the
            // identifier and the visibility lookup cannot diverge.
            var testCaseMetadataId = new Guid("D203079A-9AE8-4C07-9D6A-4856D8FE0AF6");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-13_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Dynamic Range SA FR1 Cplane",
                TestcaseId = testCaseMetadataId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease( testCaseMetadataId ),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // The argument 1 asks for a one-cell scenario, so index 0 is the only cell configured
            // below.
            var testScenario = configurator.SetupCellScenario(1);

            // Band choices are limited to FR1 members, with NrBand.None removed explicitly so it
            // cannot appear even if the FR1 list holds it.
            testScenario.SetupNrCell(0)
                .SetBandwidthPerBand( new NrBandwidthPerCellProvider() )
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are offered only when the
            // availability check returns true; otherwise the cell keeps the filtered defaults
            // above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                testScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh remain selectable.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // LPP is the only protocol left in both the plain filter and the Rnd filter, matching
            // the LPP transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            var lbsSettings = Settings;
            // The cell settings must exist before SubTests is built, because the time step below
            // reads this array.
            lbsSettings.CellSettings = new[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false, DownlinkPower = -85.dBm()
                }
            };
            lbsSettings.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false };
            lbsSettings.SubTests = new[] {
            new SubTestContainer
            {
                TimeSteps = new TimeStepSettings[]
                {
                    new TimeStepSettings
                    {
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            } };
            lbsSettings.LbsSettings = new LbsSettingsContainer();
            lbsSettings.LbsSettings.ReferenceLocation = new LocationSpherical(0.0.Degrees(), 0.0.Degrees(), 0.Meters());

            var specificScenario = (LbsSettingsContainer)lbsSettings.LbsSettings;
            specificScenario.SignalingTransport =SignalingTransportMethod.Lpp;
            specificScenario.AngleFormat = PositionAngleFormat.RelativeBearing;


            // The shared scenario definition is not edited directly; a writable copy is taken
            // instead. All of its satellites are switched off, so only the six set below are
            // simulated.
            var gnssScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var scenario1SatColl = gnssScenario1.SatellitesCollection;
            scenario1SatColl.DeactivateAllSatellites();

            var svGps20 =
                new SpaceVehicleId(GnssStandard.Gps, 20);
            scenario1SatColl.SetSatellitePower(svGps20, -128.2.dBW());
            scenario1SatColl[svGps20].IsSimulated = true;

            var svGps32 =
                new SpaceVehicleId(GnssStandard.Gps, 32);
            scenario1SatColl.SetSatellitePower(svGps32, -146.dBW());
            scenario1SatColl[svGps32].IsSimulated = true;

            var svGal5 =
                new SpaceVehicleId(GnssStandard.Galileo, 5);
            scenario1SatColl.SetSatellitePower(svGal5, -126.7.dBW());
            scenario1SatColl[svGal5].IsSimulated = true;

            var svGal18 =
                new SpaceVehicleId(GnssStandard.Galileo, 18);
            scenario1SatColl.SetSatellitePower(svGal18, -146.dBW());
            scenario1SatColl[svGal18].IsSimulated = true;

            var svBds1 =
                new SpaceVehicleId(GnssStandard.Beidou, 1);
            scenario1SatColl.SetSatellitePower(svBds1, -127.7.dBW());
            scenario1SatColl[svBds1].IsSimulated = true;

            var svBds7 =
                new SpaceVehicleId(GnssStandard.Beidou, 7);
            scenario1SatColl.SetSatellitePower(svBds7, -144.dBW());
            scenario1SatColl[svBds7].IsSimulated = true;

            specificScenario.GnssSettings.InsertTestScenario(0, gnssScenario1);

            var gnssScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            var scenario2SatColl = gnssScenario2.SatellitesCollection;
            // As with the first scenario, every satellite is deactivated before six are re-enabled
            // with their own powers.
            scenario2SatColl.DeactivateAllSatellites();

            var svGps1 =
                new SpaceVehicleId(GnssStandard.Gps, 1);
            scenario2SatColl.SetSatellitePower(svGps1, -128.2.dBW());
            scenario2SatColl[svGps1].IsSimulated = true;

            var svGps8 =
                new SpaceVehicleId(GnssStandard.Gps, 8);
            scenario2SatColl.SetSatellitePower(svGps8, -146.dBW());
            scenario2SatColl[svGps8].IsSimulated = true;

            var svGal26 =
                new SpaceVehicleId(GnssStandard.Galileo, 26);
            scenario2SatColl.SetSatellitePower(svGal26, -146.dBW());
            scenario2SatColl[svGal26].IsSimulated = true;

            var svGal30 =
                new SpaceVehicleId(GnssStandard.Galileo, 30);
            scenario2SatColl.SetSatellitePower(svGal30, -146.dBW());
            scenario2SatColl[svGal30].IsSimulated = true;

            var svBds25 =
                new SpaceVehicleId(GnssStandard.Beidou, 25);
            scenario2SatColl.SetSatellitePower(svBds25, -133.5.dBW());
            scenario2SatColl[svBds25].IsSimulated = true;

            var svBds27 =
                new SpaceVehicleId(GnssStandard.Beidou, 27);
            scenario2SatColl.SetSatellitePower(svBds27, -144.dBW());
            scenario2SatColl[svBds27].IsSimulated = true;

            specificScenario.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 selects the second inserted scenario, so it must run after both
            // InsertTestScenario calls.
            specificScenario.GnssSettings.ActiveScenario = 1;
            var activeTestScenario = specificScenario.GnssSettings.GetActiveScenario();

            specificScenario.GnssSettings.TestEnable = true;
            specificScenario.GnssSettings.TestType = GnssTestType.Performance;

            // The scenario start date and time of day both come from the active scenario 2, while
            // the reference location comes from scenario 0.
            specificScenario.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 keeps only the seconds into the current
            // day. For example, 100000 s of week gives 13600 s, which is 03:46:40.
            specificScenario.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % (60 * 60 * 24));
            specificScenario.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            specificScenario.ReferenceLocation = specificScenario.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            specificScenario.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            specificScenario.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // This horizontal accuracy value is sent in the LPP QoS IE, while the metre limit that
            // is checked is set separately in LbsLimitsContainer.
            specificScenario.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;//3GPP-TS37.571-1, clause 13.4.10.2.1)
            // The requested response time is 20 s, and the pass limit below allows 20.3 s, which
            // leaves 0.3 s of margin.
            specificScenario.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);//3GPP-TS37.571-1, clause 13.4.10.2.1)

            specificScenario.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AccurateOrEstimated;
            specificScenario.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.None;
            // Single-shot reporting means each iteration asks for one location report.
            specificScenario.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            specificScenario.MeasurementSettings.UseSigmaEvaluation = false;

            // A random location between 0 m and 500 m altitude is allowed, within 3000 m
            // horizontally of the reference position.
            specificScenario.GnssSettings.MinOverSeaLevel = 0.Meters();
            specificScenario.GnssSettings.MaxOverSeaLevel = 500.Meters();
            specificScenario.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            // This tags the GNSS settings with the 3GPP case that matches TestcaseNumber 13.4-13_B
            // in the metadata.
            specificScenario.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.XvlpTest13_4_13_B;

            // 3GPP-TS37.571-1, clause 13.4.13.4
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),//3GPP-TS37.571-1, clause 13.4.10.3.1
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,//3GPP-TS37.571-1, clause 13.4.10.3.1
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma2, 100, 95),//3GPP-TS37.571-1, clause 13.4.10.3.1
                },
                NumberOfIterations = 0,
            };

            // Runs last, after every explicit setting above has been assigned, so the default
            // container initialization sees the finished LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
