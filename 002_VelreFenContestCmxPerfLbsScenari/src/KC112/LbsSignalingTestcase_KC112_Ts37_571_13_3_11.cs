/*
 * Defines one location-based-services signaling test case for an LTE anchor plus FR1 NR cell
 * (EN-DC) with combined GPS, GLONASS and BeiDou assistance. The constructor fills the identity,
 * version, visibility and runtime metadata. ConfigureTestplanEditor limits what the test plan
 * editor offers: the cell pair, bands, environmental conditions, positioning methods and signaling
 * protocol. InitializeSettings builds the defaults in dependency order: cells, network, a sub-test
 * that reuses those cells, two GNSS scenarios with six simulated satellites each, then measurement
 * timing from the active scenario and the pass limits. The cell settings must exist before the
 * sub-test casts them into time-step cells.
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
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// 13.3.11 A-GPS & AGLO & A-BDS Nominal Accuracy EN-DC Fr1 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_11 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_11()
        {
            // The same id feeds both TestcaseId and the release lookup for IsVisible, so the
            // identity and the visibility check cannot drift apart.
            var _TestcaseId = new Guid("9FAADCD3-9A35-4CD5-9683-F3B71E228A35");
            // With SemVersionStyles.Strict, SemVersion.Parse throws if the build's SemVer string
            // is not a strict semantic version, so construction fails instead of storing a partial
            // version.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Nominal Accuracy EN-DC Fr1 CPlane",
                TestcaseId = _TestcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(_TestcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Plain auto-property overriding the base member; the constructor assigns it once, and the
        /// setter allows replacement later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard runs before any editor call, so a null configurator fails fast and nothing is
            // half-configured.
            configurator = configurator ??
                           throw new ArgumentNullException(nameof(configurator),
                               $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");

            // Two cells are set up; index 0 is addressed as the LTE cell and index 1 as the NR
            // cell below, matching the order of CellSettings in InitializeSettings.
            var enDcCellSetup = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            enDcCellSetup.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only FR1 values and explicitly drops NrBand.None, in case the
            // FR1 list contains it.
            enDcCellSetup.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported do both cells also open all bandwidths and
            // low/mid/high channel selection, through the Rnd branch of the same cell setups.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDcCellSetup.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                enDcCellSetup.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The environmental condition loop is limited to four values; the Rnd branch then
            // takes All of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn
                             || x == EnvironmentalCondition.Ll
                             || x == EnvironmentalCondition.Ln
                             || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only stand-alone and UE-based GNSS positioning methods remain selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.StandAlone
                             || x == GnssPositioningMethod.Ue)
                .Rnd.All();

            // LPP is the only protocol allowed, on both the normal filter and the Rnd branch.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Array order (LTE, then NR) is relied on by the cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells use SISO, noise off and -85 dBm downlink.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Option 3 is the EN-DC non-standalone deployment, which matches the LTE-plus-NR cell
            // pair; EPS fallback stays off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with one time step.
            this.Settings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws InvalidCastException if any CellSettings element cannot
                            // be converted to TimeStepCellSettings, so new cell setting types
                            // added above must support that conversion.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // The zero reference location is a starting value; it is replaced from scenario 0 once
            // the GNSS scenarios exist.
            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation =
                    new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.LppOverLte,
                AngleFormat = PositionAngleFormat.Degree,
            };

            //Default use GnssTestScenario1
            var gnssTestScenario3Gpp_1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
  
            // DeactivateAllSatellites runs first, then six satellites (two GPS, two GLONASS, two
            // BeiDou) each get a power and IsSimulated = true.
            var satellites_sc1 = gnssTestScenario3Gpp_1.SatellitesCollection;
            satellites_sc1.DeactivateAllSatellites();

            //s8.2.
            var svGps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite gets its power in dBm/Hz before being marked simulated; the two GPS
            // vehicles share -128.5 dBm/Hz.
            satellites_sc1.SetSatellitePower(svGps20, -128.5.DbmHz());
            satellites_sc1[svGps20].IsSimulated = true;

            var svGps32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites_sc1.SetSatellitePower(svGps32, -128.5.DbmHz());
            satellites_sc1[svGps32].IsSimulated = true;

            //s9.3.
            var svGlonass5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellites_sc1.SetSatellitePower(svGlonass5, -131.0.DbmHz());
            satellites_sc1[svGlonass5].IsSimulated = true;

            var svGlonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites_sc1.SetSatellitePower(svGlonass20, -131.0.DbmHz());
            satellites_sc1[svGlonass20].IsSimulated = true;

            //s13A.3.
            var svBeidou1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // The two BeiDou vehicles differ in power: -128 dBm/Hz here and -133 dBm/Hz for
            // vehicle 7.
            satellites_sc1.SetSatellitePower(svBeidou1, -128.0.DbmHz());
            satellites_sc1[svBeidou1].IsSimulated = true;

            var svBeidou7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellites_sc1.SetSatellitePower(svBeidou7, -133.0.DbmHz());
            satellites_sc1[svBeidou7].IsSimulated = true;

            //insert the first Scenario
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario3Gpp_1);

            //Repeat the same for Scenario 2
            var gnssTestScenario3Gpp_2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            // Scenario 2 follows the same pattern with a different satellite set. GLONASS 20
            // appears in both scenarios but is configured separately in each collection.
            var satellites_sc2 = gnssTestScenario3Gpp_2.SatellitesCollection;
            satellites_sc2.DeactivateAllSatellites();

            //s8.2.
            var svGps1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites_sc2.SetSatellitePower(svGps1, -128.5.DbmHz());
            satellites_sc2[svGps1].IsSimulated = true;

            var svGps8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites_sc2.SetSatellitePower(svGps8, -128.5.DbmHz());
            satellites_sc2[svGps8].IsSimulated = true;

            //s9.3.
            var svGlonass10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites_sc2.SetSatellitePower(svGlonass10, -131.0.DbmHz());
            satellites_sc2[svGlonass10].IsSimulated = true;

            var svGlonass20_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites_sc2.SetSatellitePower(svGlonass20_2, -131.0.DbmHz());
            satellites_sc2[svGlonass20_2].IsSimulated = true;

            //s13A.7.
            var svBeidou25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellites_sc2.SetSatellitePower(svBeidou25, -133.0.DbmHz());
            satellites_sc2[svBeidou25].IsSimulated = true;

            var svBeidou27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellites_sc2.SetSatellitePower(svBeidou27, -133.0.DbmHz());
            satellites_sc2[svBeidou27].IsSimulated = true;

            //insert the second scenario
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario3Gpp_2);

            //Make the second scenario initially active for selection
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // ActiveScenario was just set to 1, so this returns the second scenario, and the time
            // settings below come from it.
            var gnssTestScenario3Gpp = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Gnss3GPP;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario3Gpp.NominalStartTime;
            // Time of day is the GPS time of week modulo one day; for example, 100000 s of week
            // gives 100000 % 86400 = 13600 s, i.e. 03:46:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(gnssTestScenario3Gpp.NominalStartTime.GpsTimeOfWeek % 86400.0);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is taken from the scenario at index 0, not from the active
            // one, overwriting the zero location set earlier.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Allowed time-of-day offset is 1.8 s, and a time jump of 120 s is applied.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);

            // LPP QoS request: horizontal accuracy 6 and a 20 s response time; the response time
            // limit in LbsbsLimitsSettings is 20.3 s, 0.3 s above the requested time.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;
            // ETC reset is sent once per positioning session, with single-shot reporting and sigma
            // evaluation off.
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency =
                EtcResetSendingFrequencyType.OncePerPositioningSession;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration =
                LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude range 0 to 500 m; random test locations may lie up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Lpp_DelayedLocation;

            // Pass limits: 20.3 s response time and 16.3 m horizontal accuracy. Residual checks
            // are disabled through zero minimum count and null bounds, and iterations are 0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma, 50, 67),
                    new SigmaXitem(XSigma.Sigma, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Runs last so it sees the fully populated LbsSettings, including both inserted
            // scenarios and the active index.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings as ILbsSettings);
        }
    }
}
