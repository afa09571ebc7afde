/*
 * Sets up an LBS signaling test case that checks GNSS sensitivity over an EN-DC connection, with
 * one LTE cell and one FR1 NR cell, using coarse time assistance and user-plane transport. The
 * constructor fills in the test metadata. ConfigureTestplanEditor limits the cells, bands and loop
 * values the test plan editor offers. InitializeSettings builds the cells, network and a single
 * time step, then loads two GNSS scenarios copied from built-in templates and reduces each to six
 * satellites. It makes the second scenario active, derives the measurement timing from it and sets
 * the pass limits.
 */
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_13_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_13_UPL()
        {
            // The same Guid is used as TestcaseId and as the key for the release visibility check,
            // so the two cannot disagree.
            var testcaseId = new Guid("5A6A03F3-4402-49DC-8C34-6BE969D952C7");
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.1-13_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // scenario configuration
            var scenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            scenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            scenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options are added only when R&D availability is reported for this test
            // case. The same cells are fetched again by index and extended, not replaced.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario
                    .SetupLteCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                scenario
                    .SetupNrCell(1)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // on-demand verdicts
            configurator.EnumLoop<EnvironmentalCondition>().Filter(a => a == EnvironmentalCondition.Nn || a == EnvironmentalCondition.Ll || a == EnvironmentalCondition.Ln || a == EnvironmentalCondition.Lh).Rnd.All();
            // The positioning method loop offers only assisted and stand-alone GNSS.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(a => a == GnssPositioningMethod.AssistedGnss || a == GnssPositioningMethod.StandAloneGnss).Rnd.All();
            // The Ltepp/Rrlp restriction is applied twice: once to the loop and once again after
            // Rnd.
            configurator.EnumLoop<SignalingProtocolType>().Filter(a => a == SignalingProtocolType.Ltepp || a == SignalingProtocolType.Rrlp).Rnd.
                Filter(a => a == SignalingProtocolType.Ltepp || a == SignalingProtocolType.Rrlp);
        }

        protected override void InitializeSettings()
        {
            // The order is LTE first and NR second, as the editor's cell indices expect. Both
            // cells use PCI 0, SISO in both directions, no noise and -85 dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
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
                },
            };

            // Prepare LBS settings

            var cellSettings = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray();

            // Option3 is the EN-DC non-standalone deployment, with LTE as the anchor, which fits
            // the LTE-plus-NR cell pair.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // The cellSettings array comes from Enumerable.Cast, which throws InvalidCastException
            // unless both cell settings objects are TimeStepCellSettings.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // There is one sub-test with one time step: a 60 s timeout, using both
                            // cells defined above.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = cellSettings,
                        },
                    },
                },
            };

            // This reference location of 0, 0, 0 is only provisional, because it is overwritten
            // further down with scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // The template is read-only. Every satellite change below goes to the object returned
            // by CreateWriteableCopy, which is then stored as scenario 0.
            var scenario6 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();

            var satColl = scenario6.SatellitesCollection;
            // All satellites are deactivated first. Each satellite then gets a power and is marked
            // simulated, so only these six are the ones set up for this scenario.
            satColl.DeactivateAllSatellites();

            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // The powers in this scenario are GPS 20 at -141, GPS 32 and both Galileo satellites
            // at -146, BDS 1 at -139 and BDS 7 at -144.
            satColl.SetSatellitePower(gps20, new PowerLog(-141.0));
            satColl[gps20].IsSimulated = true;

            var gps32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satColl.SetSatellitePower(gps32, new PowerLog(-146.0));
            satColl[gps32].IsSimulated = true;

            var gal5 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satColl.SetSatellitePower(gal5, new PowerLog(-146.0));
            satColl[gal5].IsSimulated = true;

            var gal18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satColl.SetSatellitePower(gal18, new PowerLog(-146.0));
            satColl[gal18].IsSimulated = true;

            var bds01 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satColl.SetSatellitePower(bds01, new PowerLog(-139.0));
            satColl[bds01].IsSimulated = true;

            var bds07 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satColl.SetSatellitePower(bds07, new PowerLog(-144.0));
            satColl[bds07].IsSimulated = true;

            // The edited copy is stored as scenario 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario6);

            // The second template is copied and edited the same way. Its powers are GPS 1 at -141,
            // GPS 8 and both Galileo satellites at -146, and both BeiDou satellites at -144.
            var scenario7 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();

            satColl = scenario7.SatellitesCollection;
            satColl.DeactivateAllSatellites();

            var gps01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(gps01, new PowerLog(-141.0));
            satColl[gps01].IsSimulated = true;

            var gps08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl.SetSatellitePower(gps08, new PowerLog(-146.0));
            satColl[gps08].IsSimulated = true;

            var gal26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satColl.SetSatellitePower(gal26, new PowerLog(-146.0));
            satColl[gal26].IsSimulated = true;

            var gal30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satColl.SetSatellitePower(gal30, new PowerLog(-146.0));
            satColl[gal30].IsSimulated = true;

            var bds25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satColl.SetSatellitePower(bds25, new PowerLog(-144.0));
            satColl[bds25].IsSimulated = true;

            var bds27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satColl.SetSatellitePower(bds27, new PowerLog(-144.0));
            satColl[bds27].IsSimulated = true;

            // The second copy is stored as scenario 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario7);

            // Index 1 selects the second scenario. The first is still read below, but only for the
            // reference location.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Gnss3gpp;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s gives
            // 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position is taken from scenario 0, not from the active scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day offset may be at most 1.8 s, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The QoS response time of 20 s sits just under the 20.3 s ResponseTimeLimit set in
            // the limits below.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Coarse time assistance is the time assistance type named in the test description.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            // The ETC reset is sent once per test step, and each fix is reported in a single shot.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.TestStep;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random positions stay between 0 and 500 m above sea level and at most 3000 m from
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Rtk;

            // The limits are a 20.3 s response time and 101.3 m horizontal accuracy. No minimum
            // residual count is required, and no residual bounds are set. Two sigma entries for
            // horizontal accuracy are also listed.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                //Sigma Settings
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.SigmaPercLt50, 50, 67),
                    new SigmaXitem(XSigma.SigmaPercLt50, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // This call runs last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
