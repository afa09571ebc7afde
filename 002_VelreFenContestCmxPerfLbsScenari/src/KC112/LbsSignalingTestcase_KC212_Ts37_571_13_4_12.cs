/*
 * Defines an LBS GNSS signaling test case run over EN-DC, with one LTE cell and one FR2 NR cell.
 * The constructor fixes the metadata. ConfigureTestplanEditor limits which bands, environmental
 * conditions, positioning methods and protocol the test plan can loop over. InitializeSettings
 * fills the inherited Settings object with cell, network, sub-test, GNSS scenario, measurement and
 * limit values. It builds two writable satellite scenarios, stores them at indexes 0 and 1, makes
 * index 1 active and takes the measurement start time from it, then passes the finished
 * LbsSettings to a default-container initializer as its last step.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_12 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_12()
        {
            // The id sits in a local because it is used twice: as TestcaseId and in the release
            // visibility check. Both uses must refer to the same value.
            var testcaseId = new Guid("F37227D4-0DD9-4FE0-9D68-1C82FC6C7C41");
            // The version comes from GitVersionInformation.SemVer, parsed with the Semver
            // library's Strict style, so a version string that is not strict semantic versioning
            // makes the constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40),TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs before any setup call, so an invalid call leaves nothing half
            // configured.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // A scenario of 2 cells matches the EN-DC split of 1 LTE plus 1 NR cell, so index 0
            // below is the LTE cell and index 1 is the NR cell.
            var cellsetup = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            cellsetup.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 NR bands can be chosen, and NrBand.None is rejected by an explicit test on
            // top of the FR2 membership check.
            cellsetup.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);
            // RnD Availability Check - Please Do Not Remove if this Test is Applicable for RnD UataPlane
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Only when the RnD availability call returns true, both cells get every bandwidth
                // and low, mid and high channels.
                cellsetup.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                cellsetup.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }
            // The environmental condition loop keeps four values (Nn, Ll, Ln, Lh), and Rnd.All
            // selects all of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn
                    || x == EnvironmentalCondition.Ll
                    || x == EnvironmentalCondition.Ln
                    || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both MS-assisted and MS-based GNSS methods stay in the loop.
            configurator.
                EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msa || x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // The main selection and the Rnd filter use the same predicate, so either way the test
            // runs with control plane signaling only.
            configurator.
                EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.ControlPlane)
                .Rnd.Filter(x => x == SignalingProtocolType.ControlPlane);
        }

        protected override void InitializeSettings()
        {
            // Order matters: the LTE settings come first and the NR settings second, matching cell
            // indexes 0 and 1 in the test plan editor.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
            };
            
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // This must run after CellSettings is assigned, because it reads that array.
            // Cast<TimeStepCellSettings> throws InvalidCastException if either cell settings
            // object is not a TimeStepCellSettings. The result is one sub-test with one 60-second
            // time step covering both cells.
            Settings.SubTests = new[]
            {
                new SubTestContainer{TimeSteps= new []{new TimeStepSettings{Timeout = TimeSpan.FromSeconds(60),Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()}}}
            };
            // The zero reference location is a placeholder that is replaced later from scenario
            // 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0),new DoubleContest(0),new Length(0)),
                SignalingTransport = SignalingTransportMethod.LppOverLpp,
                AngleFormat = PositionAngleFormat.Dms,
            };
            // Satellites are changed on the object returned by CreateWriteableCopy, not on the
            // predefined static scenario.
            var testScenario1 = (GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12).CreateWriteableCopy();

            var satellites1 = testScenario1.SatellitesCollection;
            // All satellites are switched off first, so only the six set up below take part. Each
            // satellite gets a power level and is marked as simulated.
            satellites1.DeactivateAllSatellites();
            // Each system gets one strong and one weak satellite. For GPS, -128.2 against -146
            // gives a spread of 17.8; Galileo -126.7 gives 19.3 and GLONASS -130.7 gives 15.3.
            var sv1_1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites1.SetSatellitePower(sv1_1, new PowerLog(-128.2));
            satellites1[sv1_1].IsSimulated = true;
            var sv1_2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites1.SetSatellitePower(sv1_2, new PowerLog(-146));
            satellites1[sv1_2].IsSimulated = true;
            var sv1_3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites1.SetSatellitePower(sv1_3, new PowerLog(-126.7));
            satellites1[sv1_3].IsSimulated = true;
            var sv1_4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites1.SetSatellitePower(sv1_4, new PowerLog(-146));
            satellites1[sv1_4].IsSimulated = true;
            var sv1_5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellites1.SetSatellitePower(sv1_5, new PowerLog(-130.7));
            satellites1[sv1_5].IsSimulated = true;
            var sv1_6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites1.SetSatellitePower(sv1_6, new PowerLog(-146));
            satellites1[sv1_6].IsSimulated = true;

            // The first scenario is stored at index 0. Index 0 later also supplies the reference
            // location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // Uses the same pattern as scenario 1, except that both Galileo satellites are set to
            // -146.
            var testScenario2 = (GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12).CreateWriteableCopy();
            var satellites2 = testScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();
            var sv2_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(sv2_1, new PowerLog(-128.2));
            satellites2[sv2_1].IsSimulated = true;
            var sv2_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(sv2_2, new PowerLog(-146));
            satellites2[sv2_2].IsSimulated = true;
            var sv2_3 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites2.SetSatellitePower(sv2_3, new PowerLog(-146));
            satellites2[sv2_3].IsSimulated = true;
            var sv2_4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites2.SetSatellitePower(sv2_4, new PowerLog(-146));
            satellites2[sv2_4].IsSimulated = true;
            var sv2_5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites2.SetSatellitePower(sv2_5, new PowerLog(-130.7));
            satellites2[sv2_5].IsSimulated = true;
            var sv2_6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites2.SetSatellitePower(sv2_6, new PowerLog(-146));
            satellites2[sv2_6].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);


            // Index 1 selects scenario 2, so the times derived below come from scenario 2. The
            // reference location, in contrast, is read from index 0.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // The GPS time of week modulo one day gives the time of day. For example, with a
            // DaySeconds of 86400, a time of week of 100000 s gives 13600 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds((testScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The horizontal accuracy of 19 and response time of 20 s are the QoS values placed in
            // the LPP request. They are separate from the pass limits set further down.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LteTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeEveryMeasurementSequence;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._13_4__12;
            // The response time limit of 20.3 s allows 0.3 s beyond the 20 s requested in the QoS.
            // The 101.3 m horizontal accuracy limit is the pass criterion for position error.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1,50.0, 67 ),
                    new SigmaXitem(XSigma.Sigma1,100.0,95 )
                },
                NumberOfIterations = 0,
            };

            // This call comes last so that it receives LbsSettings with every value assigned above
            // already in place.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
