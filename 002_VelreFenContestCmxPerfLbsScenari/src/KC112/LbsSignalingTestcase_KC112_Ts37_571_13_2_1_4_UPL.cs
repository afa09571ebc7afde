/*
 * Defines one location-based-service GNSS signaling testcase on an EN-DC setup with one LTE cell
 * and one FR1 NR cell. The constructor fills the testcase metadata, and ConfigureTestplanEditor
 * limits which cells, bands, bandwidths, environmental conditions, positioning methods and
 * signaling protocols the testplan editor offers. InitializeSettings writes into the inherited
 * Settings object in a fixed order: cells, network, one sub-test with one time step, LBS
 * parameters, two edited GNSS scenarios, measurement parameters and pass limits. It ends with a
 * call that receives the finished LbsSettings. The second GNSS scenario is made active and its
 * nominal start time drives the measurement clock, while the reference location is taken from the
 * first scenario.
 */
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    ///     This class represents the information and behaviors related to the LBS signaling testcases based on
    ///     3GPP TS 37.571-1 EN-DC Fr1 UPlane Testcases A-GPS &amp; Modernized Gps Scenario
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance; the base class and any caller read it through the
        /// overridden Metadata property.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_4_UPL()
        {
            // The same Guid serves as TestcaseId and as the key for the release check below, so
            // changing it changes both the identity and the visibility of the testcase.
            var id = new Guid("BB14CFB5-74D6-4565-AF2A-2AD367D922CE");
            // The version is parsed with the strict SemVer style, so a version string that is not
            // strict semantic versioning makes the constructor throw. RuntimeInfo is given 40 and
            // 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-4_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Has a public setter, so the metadata built in the constructor can be replaced after
        /// construction.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }


        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with ArgumentNullException rather than a null dereference on the first
            // configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Requests a two-cell scenario in EN-DC mode with one active cell for each of its two
            // counts.
            const uint amount2CellMode = 2;
            const uint amount2ActiveCells = 1;
            var scenario = configurator.SetupCellScenario(amount2CellMode).SetupEnDc(amount2ActiveCells,
                amount2ActiveCells);

            // Cell index 0 is the LTE cell and index 1 the NR cell, matching the order of the cell
            // settings array in InitializeSettings.
            scenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // NR bands are restricted to the FR1 enumeration values, and NrBand.None is excluded
            // explicitly in case that list contains it.
            scenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(
                    x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the R&D availability check returns true are all bandwidths and low, mid
            // and high channel types enabled on both cells. Otherwise the per-band bandwidth
            // providers set above stay the only bandwidth source.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                scenario.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Offers only four environmental conditions: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Restricts the positioning method to UE-assisted and UE-based.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // The RRC-or-LPP filter is applied both before and after Rnd, so both paths offer the
            // same two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Overrides the base hook that fills Settings. Later steps read values written by earlier
        /// ones, so the order of the blocks matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both cells use physical cell id 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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

            // Option3 with EPS fallback off matches the EN-DC cell setup chosen in
            // ConfigureTestplanEditor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single sub-test with a single 60-second time step is created.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step reuses the cell settings objects. Cast requires each of them
                    // to also be a TimeStepCellSettings, otherwise ToArray throws
                    // InvalidCastException.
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

            // The zero reference location given here is overwritten further down with the default
            // reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.ExternalCmwSign,
                AngleFormat = PositionAngleFormat.DecimalDegrees

            };

            // Satellite edits in this method are applied to the object returned by
            // CreateWriteableCopy.
            var eutraScenario =
                (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4
                .CreateWriteableCopy();

            var eutraSatellitesGps = eutraScenario.SatellitesCollection;
            // Deactivation runs before the per-satellite settings so that it does not undo them.
            eutraSatellitesGps.DeactivateAllSatellites();

            // Six GPS vehicles (1, 11, 17, 19, 23, 28) are simulated. Vehicle 1 gets -141 and the
            // rest -146; the variable names do not match the vehicle numbers.
            var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            eutraSatellitesGps.SetSatellitePower(satellite1, new PowerLog(-141d));
            eutraSatellitesGps[satellite1].IsSimulated = true;


            var satellite20 = new SpaceVehicleId(GnssStandard.Gps, 11);
            eutraSatellitesGps.SetSatellitePower(satellite20, new PowerLog(-146d));
            eutraSatellitesGps[satellite20].IsSimulated = true;

            var satellite25 = new SpaceVehicleId(GnssStandard.Gps, 17);
            eutraSatellitesGps.SetSatellitePower(satellite25, new PowerLog(-146d));
            eutraSatellitesGps[satellite25].IsSimulated = true;

            var satellite26 = new SpaceVehicleId(GnssStandard.Gps, 19);
            eutraSatellitesGps.SetSatellitePower(satellite26, new PowerLog(-146d));
            eutraSatellitesGps[satellite26].IsSimulated = true;

            var satellite27 = new SpaceVehicleId(GnssStandard.Gps, 23);
            eutraSatellitesGps.SetSatellitePower(satellite27, new PowerLog(-146d));
            eutraSatellitesGps[satellite27].IsSimulated = true;

            var satellite28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            eutraSatellitesGps.SetSatellitePower(satellite28, new PowerLog(-146d));
            eutraSatellitesGps[satellite28].IsSimulated = true;

            // Inserted at index 0, which GetTestScenario(0) reads below for the reference
            // position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraScenario);

            var eutraScenario2 =
                (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4
                .CreateWriteableCopy();
            // Despite the variable name, every vehicle added to this collection is GPS: 1, 7, 8,
            // 17, 27 and 28.
            var eutraSatellitesBeidou = eutraScenario2.SatellitesCollection;
            eutraSatellitesBeidou.DeactivateAllSatellites();

            var satellite15 = new SpaceVehicleId(GnssStandard.Gps, 1);
            eutraSatellitesBeidou.SetSatellitePower(satellite15, new PowerLog(-141d));
            eutraSatellitesBeidou[satellite15].IsSimulated = true;

            var satellite17 = new SpaceVehicleId(GnssStandard.Gps, 7);
            eutraSatellitesBeidou.SetSatellitePower(satellite17, new PowerLog(-146d));
            eutraSatellitesBeidou[satellite17].IsSimulated = true;

            var satellite19 = new SpaceVehicleId(GnssStandard.Gps, 8);
            eutraSatellitesBeidou.SetSatellitePower(satellite19, new PowerLog(-146d));
            eutraSatellitesBeidou[satellite19].IsSimulated = true;

            var satellite22 = new SpaceVehicleId(GnssStandard.Gps, 17);
            eutraSatellitesBeidou.SetSatellitePower(satellite22, new PowerLog(-146d));
            eutraSatellitesBeidou[satellite22].IsSimulated = true;

            var satellite24 = new SpaceVehicleId(GnssStandard.Gps, 27);
            eutraSatellitesBeidou.SetSatellitePower(satellite24, new PowerLog(-146d));
            eutraSatellitesBeidou[satellite24].IsSimulated = true;

            var satellite30 = new SpaceVehicleId(GnssStandard.Gps, 28);
            eutraSatellitesBeidou.SetSatellitePower(satellite30, new PowerLog(-146d));
            eutraSatellitesBeidou[satellite30].IsSimulated = true;



            // Inserted at index 1. Making index 1 active selects this second scenario, so
            // GetActiveScenario returns it.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraScenario2);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must run after ActiveScenario is set, otherwise the time settings below would come
            // from another scenario.
            var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Indoor;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s gives
            // 200000 - 2 × 86400 = 26800 s, which is 07:26:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Needs scenario 0 to be inserted already. It replaces the zero location set in the
            // LbsSettingsContainer initializer.
            Settings.LbsSettings.ReferenceLocation =
                Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day handling allows a 1800 ms maximum offset and uses a 120-second time
            // jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The LPP QoS response time of 20 s sits just under the 20.3 s ResponseTimeLimit set
            // in the limits below.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            // Coarse time assistance is used, with the reset sent on every A-GPS session and a
            // single-shot report.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency =
                EtcResetSendingFrequencyType.EveryAgpsSession;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m, and random locations may lie up to 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCaseB3;
            // L1 and L5 are added to the list before that list is registered for GPS in the
            // dictionary, and multi-frequency is switched on with a 3.5 power offset.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps,
                Settings.LbsSettings.GnssSettings
                    .MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = 3.5;

            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Sigma limits
            // are filled in, but UseSigmaEvaluation was set to false above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new() { new(XSigma.x1, 50, 67), new(XSigma.x1, 100, 95) },
                NumberOfIterations = 0

            };
            // Runs last, so it receives LbsSettings after every setting above has been written.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
