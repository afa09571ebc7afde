/*
 * Defines one A-GNSS sensitivity signaling testcase that runs on a two-cell EN-DC setup with an
 * LTE cell and an FR1 NR cell. The constructor fills the testcase metadata.
 * ConfigureTestplanEditor limits the testplan loops for cells, environmental conditions,
 * positioning methods and protocol. InitializeSettings builds the cell, network, subtest, LBS
 * measurement and limit settings. Two GNSS scenarios are copied from read-only templates and get
 * their satellites replaced, and the second one is made active. The measurement timing then comes
 * from that active scenario, and a default-filling call runs last on the finished LBS container.
 */
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Everything the testcase needs is set in its constructor and in the overrides below; the base
    /// class decides when those overrides are called.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_11 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_11()
        {
            // The id is held in a local so that TestcaseId and the release-visibility lookup use
            // the same value.
            var testcaseId = new Guid("629388FD-297F-4CC7-8F0D-F42F15236EBB");
            // SemVersion.Parse with the Strict style throws if the build's SemVer string is not
            // strict semantic versioning, so a bad version string stops construction here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40d), TimeSpan.FromMinutes(5d)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Get testcase information.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configure the editor for the testplan with the initial values.
        /// </summary>
        /// <param name="configurator">Configurator for the testplan.</param>
        /// <exception cref="ArgumentNullException">Thrown when the configurator is not set.</exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs before any configurator call, so a null argument never leaves
            // the editor half configured.
            if (configurator == null) { throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor"); }

            // Sets up a scenario with two cells, then the EN-DC configurator that is reused below
            // for cell 0 as the LTE cell and cell 1 as the NR cell.
            var endcConfigurator = configurator
                .SetupCellScenario(2u)
                .SetupEnDc(1u, 1u);

            endcConfigurator.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Keeps only FR1 bands for the NR cell and drops NrBand.None even though it may appear
            // in the FR1 value list.
            endcConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options for all bandwidths and low/mid/high channels apply only when
            // the provider reports R&D availability; otherwise the default band and bandwidth
            // choices above stay as they are.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endcConfigurator
                    .SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                endcConfigurator
                    .SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions stay in the loop, and the R&D view enables all of
            // the four that remain after the filter.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both UE-assisted and UE-based positioning are looped, in normal and R&D mode alike.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted ||
                                                x == GnssPositioningMethod.UeBased).Rnd.All();

            // LPP is filtered in both the normal loop and the Rnd view, so no other signaling
            // protocol can be chosen even with R&D enabled.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Initialize everything in the settings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both cells use SISO in each direction, no noise and -85 dBm downlink power. Each has
            // physical cell id 0, one on the LTE side and one on the NR side.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Deployment option 3 is the non-standalone LTE-anchored setup that matches the EN-DC
            // cell scenario configured in the editor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This zero reference location is replaced further down by scenario 0's default
            // reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.CPLANE,
                AngleFormat = PositionAngleFormat.Dd
            };

            // The template is reached through IReadOnly and copied, so the shared static scenario
            // is never changed; only the writeable copy is edited below.
            var testScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11).CreateWriteableCopy();
            var satCol1 = testScenario1.SatellitesCollection;
            // All satellites are switched off first, so only the six listed below are simulated:
            // two GPS, two GLONASS and two BeiDou, each at its own power.
            satCol1.DeactivateAllSatellites();
            var spaceVehicleId01 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCol1.SetSatellitePower(spaceVehicleId01, new PowerLog(-141.0));
            satCol1[spaceVehicleId01].IsSimulated = true;
            var spaceVehicleId02 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCol1.SetSatellitePower(spaceVehicleId02, new PowerLog(-146.0));
            satCol1[spaceVehicleId02].IsSimulated = true;

            var spaceVehicleId03 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCol1.SetSatellitePower(spaceVehicleId03, new PowerLog(-146.0));
            satCol1[spaceVehicleId03].IsSimulated = true;

            var spaceVehicleId04 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol1.SetSatellitePower(spaceVehicleId04, new PowerLog(-146.0));
            satCol1[spaceVehicleId04].IsSimulated = true;

            var spaceVehicleId05 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCol1.SetSatellitePower(spaceVehicleId05, new PowerLog(-139.0));
            satCol1[spaceVehicleId05].IsSimulated = true;

            var spaceVehicleId06 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCol1.SetSatellitePower(spaceVehicleId06, new PowerLog(-144.0));
            satCol1[spaceVehicleId06].IsSimulated = true;

            // Scenario 1 goes in at index 0. Its default reference position is later used as the
            // LBS reference location, even though index 1 ends up active.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            var testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11).CreateWriteableCopy();
            var satCol2 = testScenario2.SatellitesCollection;
            // Same pattern as the first scenario, with a different set of six satellites and
            // different powers.
            satCol2.DeactivateAllSatellites();
            var spaceVehicleId07 = new SpaceVehicleId(GnssStandard.Gps, 01);
            satCol2.SetSatellitePower(spaceVehicleId07, new PowerLog(-141.0));
            satCol2[spaceVehicleId07].IsSimulated = true;
            var spaceVehicleId08 = new SpaceVehicleId(GnssStandard.Gps, 08);
            satCol2.SetSatellitePower(spaceVehicleId08, new PowerLog(-146.0));
            satCol2[spaceVehicleId08].IsSimulated = true;

            var spaceVehicleId09 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol2.SetSatellitePower(spaceVehicleId09, new PowerLog(-146.0));
            satCol2[spaceVehicleId09].IsSimulated = true;

            var spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol2.SetSatellitePower(spaceVehicleId10, new PowerLog(-146.0));
            satCol2[spaceVehicleId10].IsSimulated = true;

            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCol2.SetSatellitePower(spaceVehicleId11, new PowerLog(-144.0));
            satCol2[spaceVehicleId11].IsSimulated = true;

            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCol2.SetSatellitePower(spaceVehicleId12, new PowerLog(-144.0));
            satCol2[spaceVehicleId12].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            // Index 1, the second scenario, is made active, and finalScenario is therefore that
            // second scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var finalScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ContinousSimulation;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = finalScenario.NominalStartTime;
            // The GPS time of week is reduced modulo one day of 86400 s. For example, 190800 s
            // gives 190800 − 2·86400 = 18000 s, which is a time of day of 05:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(finalScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a maximum time-of-day offset of 1.8 s; the time jump is set to 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for horizontal accuracy value 19 and a 20 s response time.
            // The pass limits below are looser, at 20.3 s and 101.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is the variant named in the testcase description.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.RepeatAfterNScenarios;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations lie between 0 m and 500 m above sea level and up to 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sensitivity;

            // MinimumNumberOfResiduals set to 0 and null residual bounds leave residuals without
            // limits; only the response time and horizontal accuracy limits carry values.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50Value, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma50Value, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Called last, after every explicit LBS setting above has been assigned, so it works
            // on the completed container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
