/*
 * Defines one location signaling test case: GNSS sensitivity with coarse time assistance, run over
 * an EN-DC setup with one LTE cell and one FR1 NR cell. The constructor fills the metadata.
 * ConfigureTestplanEditor narrows what the test plan editor offers for cells, environmental
 * conditions, positioning methods and protocol. InitializeSettings writes cells, network, one
 * sub-test, LBS measurement values, two edited GNSS scenarios and pass limits into base.Settings.
 * Within InitializeSettings the order matters: the time step reads CellSettings, and the
 * measurement timing reads the scenario made active just before.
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
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_12 : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_12()
        {
            // The id is kept in a local because both TestcaseId and the release-visibility lookup
            // need it, and the two must agree.
            var testcaseId = new Guid("73CC3DC5-D3B8-4787-AE99-C2AE34983E3E");
            // TestcaseVersion comes from the build's version information and is parsed in strict
            // mode, so a version string that is not strict SemVer makes the constructor throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later call in this method goes through configurator, so a null
            // is rejected up front with the method named in the message.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The scenario is set up with two cells; the LTE cell is then reached at index 0 and
            // the NR cell at index 1, the same order InitializeSettings uses for CellSettings.
            var cellScenarioEndc = configurator.SetupCellScenario(2u).SetupEnDc(1u, 1u);

            cellScenarioEndc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The band filter keeps only FR1 NR bands and also drops the NrBand.None entry.
            cellScenarioEndc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added only when the base
            // class's provider reports R&D availability for this test case; each cell is reached
            // again through SetupLteCell(0) or SetupNrCell(1) to get at its Rnd options.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioEndc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarioEndc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The standard selection is limited to the four conditions Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Only the two assisted stand-alone positioning methods are offered in the standard
            // selection.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.StandAloneAssisted || x == GnssPositioningMethod.StandAloneAssistedNavigationModel)
                .Rnd
                .All();

            // Unlike the two loops above, the Rnd stage applies the same LPP-only filter, so LPP
            // is the one protocol offered in both cases.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);

        }

        protected override void InitializeSettings()
        {
            // The LTE cell comes first and the NR cell second, matching indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells are SISO in each direction, with noise off and a
            // -85 dBm downlink.
            base.Settings.CellSettings = new ICellSettingsCommon[]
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

            // Deployment Option 3 is the EN-DC architecture, which matches the LTE-plus-NR cell
            // pair above.
            base.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with a single time step that has a 60 s timeout.
            base.Settings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // This reads CellSettings, so it must run after that array is
                            // assigned. Cast throws InvalidCastException unless both cell settings
                            // objects are TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = base.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The all-zero reference location set here is replaced later with the default
            // reference position of scenario 0.
            base.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.Decimal,

            };
            // Changes are made to the object returned by CreateWriteableCopy, not to the static
            // template it was requested from.
            IGnssTestScenario gnssTestScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12).CreateWriteableCopy();
            SatelliteCollection satellites = gnssTestScenario1.SatellitesCollection;
            // All satellites are switched off first, so exactly the six enabled below are
            // simulated: two GPS, two Galileo and two GLONASS. The first GPS one gets power -141
            // and the other five get -146.
            satellites.DeactivateAllSatellites();
            SpaceVehicleId satelliteId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(satelliteId, new PowerLog(-141));
            satellites[satelliteId].IsSimulated = true;
            SpaceVehicleId satelliteId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites.SetSatellitePower(satelliteId2, new PowerLog(-146));
            satellites[satelliteId2].IsSimulated = true;
            SpaceVehicleId satelliteId3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites.SetSatellitePower(satelliteId3, new PowerLog(-146));
            satellites[satelliteId3].IsSimulated = true;
            SpaceVehicleId satelliteId4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites.SetSatellitePower(satelliteId4, new PowerLog(-146));
            satellites[satelliteId4].IsSimulated = true;
            SpaceVehicleId satelliteId5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellites.SetSatellitePower(satelliteId5, new PowerLog(-146));
            satellites[satelliteId5].IsSimulated = true;
            SpaceVehicleId satelliteId6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites.SetSatellitePower(satelliteId6, new PowerLog(-146));
            satellites[satelliteId6].IsSimulated = true;
            // The first edited scenario is stored at index 0.
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario1);
            // Same steps as for the first scenario, using the second template and different
            // vehicle ids; GLONASS 20 appears in both scenarios.
            IGnssTestScenario gnssTestScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12).CreateWriteableCopy();
            SatelliteCollection satellites2 = gnssTestScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();
            SpaceVehicleId satelliteId7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(satelliteId7, new PowerLog(-141));
            satellites2[satelliteId7].IsSimulated = true;
            SpaceVehicleId satelliteId8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(satelliteId8, new PowerLog(-146));
            satellites2[satelliteId8].IsSimulated = true;
            SpaceVehicleId satelliteId9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites2.SetSatellitePower(satelliteId9, new PowerLog(-146));
            satellites2[satelliteId9].IsSimulated = true;
            SpaceVehicleId satelliteId10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites2.SetSatellitePower(satelliteId10, new PowerLog(-146));
            satellites2[satelliteId10].IsSimulated = true;
            SpaceVehicleId satelliteId11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites2.SetSatellitePower(satelliteId11, new PowerLog(-146));
            satellites2[satelliteId11].IsSimulated = true;
            SpaceVehicleId satelliteId12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites2.SetSatellitePower(satelliteId12, new PowerLog(-146));
            satellites2[satelliteId12].IsSimulated = true;
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
            // Index 1 makes the second scenario active, so gnssTestScenario and the timing values
            // below come from it.
            base.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario gnssTestScenario = base.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            base.Settings.LbsSettings.GnssSettings.TestEnable = true;
            base.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test3gpp;
            base.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // TimeOfDay is the GPS time of week reduced modulo one day (86400 s); for example,
            // 200000 s of week gives 200000 - 2·86400 = 27200 s, that is 07:33:20.
            base.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            base.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position is taken from the scenario at index 0, while the timing above
            // comes from the active scenario at index 1.
            base.Settings.LbsSettings.ReferenceLocation = base.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            base.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            base.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for a 20 s response time; the limit container below allows
            // 20.3 s.
            base.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            base.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance matches the case described in the metadata.
            base.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            base.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Off;
            base.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            base.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m, and the random location may lie up to 3000 m from
            // the reference position.
            base.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            base.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            base.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            base.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test1;
            // Pass limits: a response within 20.3 s and a horizontal error within 101.3 m. The
            // residual count is 0, no minimum or maximum residual is set, and two percentage sigma
            // entries are listed.
            base.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0u,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Percent, 50.0, 67.0),
                    new SigmaXitem(XSigma.Percent, 100.0, 95.0)
                },
                NumberOfIterations = 0,

            };
            // Called last, once LbsSettings holds every value assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(base.Settings.LbsSettings);
        }

        #endregion
    }
}
