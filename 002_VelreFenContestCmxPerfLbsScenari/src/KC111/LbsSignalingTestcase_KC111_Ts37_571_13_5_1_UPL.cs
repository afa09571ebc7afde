/*
 * Builds an A-GPS multipath positioning test that runs over an EN-DC cell pair, with one LTE cell
 * and one NR FR1 cell. The constructor fills the test metadata. ConfigureTestplanEditor limits the
 * cells, environmental conditions, positioning methods and signaling protocols that the test plan
 * editor can loop over. InitializeSettings fills Settings with cell, network, subtest, LBS and
 * limit data. It builds two GPS scenarios from predefined ones; each simulates five satellites,
 * and three of those carry a multipath echo. The second scenario is made active, and the container
 * is stored in Settings before the default-container helper runs on it.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    ///     Test case implementation for Massive Multipath Test
    /// <para>ETSI/3GPP Test purpose: </para>Measure protection against massive multipath. 
    /// <para>ETSI/3GPP Test number: </para>13.5-1_UPL 
    /// <para>ETSI/3GPP Spec reference: </para> TS37.571-1, Clause 13.5
    /// <para>Contest test case ID: </para> CC81E234-8315-421F-B0F9-4203C5218087
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_5_1_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC111_Ts37_571_13_5_1_UPL"/> class.
        /// Initializes relevant meta data for the test case.
        /// Refer to TS37.571-1 Clause 13.5
        /// </summary>
        public LbsSignalingTestcase_KC111_Ts37_571_13_5_1_UPL()
        {
            // The same GUID goes into TestcaseId and into the ReleaseDefinition visibility lookup,
            // so both stay tied to one identifier; it matches the ID in the class summary.
            Guid id = new Guid("CC81E234-8315-421F-B0F9-4203C5218087");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a non-strict version string makes construction fail.
            // RuntimeInfo is given a 40-minute average runtime and a 5-minute uncertainty range.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-1_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Multi Path EN-DC Fr1 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the connections between devices
        /// </summary>
        /// <param name="configurator"></param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later step calls members on configurator.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), message: "configurator is null in ConfigureTestplanEditor");
            }

            // The two cells are split into one LTE and one NR cell for EN-DC. The explicit cast
            // throws InvalidCastException if the returned object does not implement
            // ICellScenarioConfiguratorCarrierAggregationFilterEndc.
            var commonCells = configurator.SetupCellScenario(numberOfCells: 2);

            ICellScenarioConfiguratorCarrierAggregationFilterEndc carrierAggregationEndc =
                (ICellScenarioConfiguratorCarrierAggregationFilterEndc)commonCells.SetupEnDc(numberOfLteCells: 1,
                    numberOfNrCells: 1);
            carrierAggregationEndc
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR band filter keeps only values listed in EnumValuesFr1 and also rejects
            // NrBand.None, even if it appears in that list.
            carrierAggregationEndc
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the R&D availability check passes do both cells allow every bandwidth and
            // low, mid and high channels; each chain ends with Nop().
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                carrierAggregationEndc.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                carrierAggregationEndc.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // These locals are captured by the filter lambda below; only these four conditions
            // stay selectable.
            EnvironmentalCondition clean = EnvironmentalCondition.Nn;
            EnvironmentalCondition ll = EnvironmentalCondition.Ll;
            EnvironmentalCondition ln = EnvironmentalCondition.Ln;
            EnvironmentalCondition lh = EnvironmentalCondition.Lh;

            // The loop is filtered to the four conditions, while the chain through Rnd calls
            // All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == clean || x == ll || x == ln || x == lh)
                .Rnd.All();

            // 3GPP UP cases
            GnssPositioningMethod positioningModeMsa = GnssPositioningMethod.MsAssisted;
            // As with the environmental loop, the loop keeps only MS-assisted and MS-based, and
            // the Rnd chain calls All().
            GnssPositioningMethod positioningModeMsb = GnssPositioningMethod.MsBased;

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == positioningModeMsa || x == positioningModeMsb)
                .Rnd.All();

            // 3GPP profiles must be SUPL
            SignalingProtocolType supl = SignalingProtocolType.Supl_2_0;
            SignalingProtocolType supl3Gpp = SignalingProtocolType.Supl_2_0UpPlane;

            // Unlike the two loops above, the Rnd chain here is filtered to the same two SUPL
            // values instead of calling All().
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == supl || x == supl3Gpp)
                .Rnd.Filter(x => x == supl || x == supl3Gpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, noise off and -85 dBm
            // downlink power; the LTE entry comes first, the NR entry second.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
            };
            // Option3 selects the EN-DC non-standalone architecture that the LTE-plus-NR cell pair
            // needs.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            // One subtest holds a single 60-second time step. Its Cells are built by casting the
            // CellSettings entries, so this assignment must come after CellSettings is set. Cast
            // plus ToArray throws if an entry is not a TimeStepCellSettings.
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // 3GPP UP config:
            var lbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0),
                    new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.NgSignalingConnection,
                AngleFormat = PositionAngleFormat.Standard,
            };
            // Scenario 1 is cast to IGnssTestScenario. Its satellites are all deactivated first,
            // so only the ones switched on below are simulated.
            var tempScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satColl = tempScenario.SatellitesCollection;
            satColl.DeactivateAllSatellites();

            // GPS PRN 1 and 17 get only a direct signal at -130 dBm.
            var sat0 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(sat0, -130.dBm());
            satColl[sat0].IsSimulated = true;

            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl.SetSatellitePower(sat1, -130.dBm());
            satColl[sat1].IsSimulated = true;

            // PRN 19, 23 and 28 also carry a multipath echo at -136.2, 6.2 dB below the direct
            // -130 dBm, with a 0.5 time shift and a -0.1 Hz Doppler shift.
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satColl.SetSatellitePower(sat2, -130.dBm());
            satColl[sat2].IsSimulated = true;
            satColl[sat2].MultipathEnabled = true;
            satColl[sat2].MultipathPower = new PowerLog(-136.2);
            satColl[sat2].MultipathTimeShift = 0.5;
            satColl[sat2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sat3 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satColl.SetSatellitePower(sat3, -130.dBm());
            satColl[sat3].IsSimulated = true;
            satColl[sat3].MultipathEnabled = true;
            satColl[sat3].MultipathPower = new PowerLog(-136.2);
            satColl[sat3].MultipathTimeShift = 0.5;
            satColl[sat3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sat4 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl.SetSatellitePower(sat4, -130.dBm());
            satColl[sat4].IsSimulated = true;
            satColl[sat4].MultipathEnabled = true;
            satColl[sat4].MultipathPower = new PowerLog(-136.2);
            satColl[sat4].MultipathTimeShift = 0.5;
            satColl[sat4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 1 goes into slot 0; slot 1 is filled next.
            lbsSettings.GnssSettings.InsertTestScenario(0, tempScenario);

            // Scenario 2 repeats the pattern. PRN 1 and 7 are direct only, and PRN 8, 17 and 27
            // get the same -136.2 multipath echo, 0.5 shift and -0.1 Hz Doppler.
            var tempScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            var satColl2 = tempScenario2.SatellitesCollection;
            satColl2.DeactivateAllSatellites();

            var sat5 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl2.SetSatellitePower(sat5, -130.dBm());
            satColl2[sat5].IsSimulated = true;

            var sat6 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satColl2.SetSatellitePower(sat6, -130.dBm());
            satColl2[sat6].IsSimulated = true;

            var sat7 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl2.SetSatellitePower(sat7, -130.dBm());
            satColl2[sat7].IsSimulated = true;
            satColl2[sat7].MultipathEnabled = true;
            satColl2[sat7].MultipathPower = new PowerLog(-136.2);
            satColl2[sat7].MultipathTimeShift = 0.5;
            satColl2[sat7].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sat8 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl2.SetSatellitePower(sat8, -130.dBm());
            satColl2[sat8].IsSimulated = true;
            satColl2[sat8].MultipathEnabled = true;
            satColl2[sat8].MultipathPower = new PowerLog(-136.2);
            satColl2[sat8].MultipathTimeShift = 0.5;
            satColl2[sat8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sat9 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satColl2.SetSatellitePower(sat9, -130.dBm());
            satColl2[sat9].IsSimulated = true;
            satColl2[sat9].MultipathEnabled = true;
            satColl2[sat9].MultipathPower = new PowerLog(-136.2);
            satColl2[sat9].MultipathTimeShift = 0.5;
            satColl2[sat9].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            lbsSettings.GnssSettings.InsertTestScenario(1, tempScenario2);

            // Index 1 makes scenario 2 active, so the start date and time of day below come from
            // scenario 2.
            lbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario2 = lbsSettings.GnssSettings.GetActiveScenario();
            lbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.GnssSettings.TestType = GnssTestType.SbasConfiguration;
            lbsSettings.MeasurementSettings.ScenarioDateTime = scenario2.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s of week
            // minus 2 × 86400 gives 26800 s, which is 07:26:40.
            lbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario2.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the (0, 0, 0) location from the initializer with the default reference
            // position of the scenario in slot 0.
            lbsSettings.ReferenceLocation = lbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AccurateGnssTime;
            lbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoLimit;
            lbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions lie between 0 m and 500 m above sea level, and within 3000 m of
            // the reference position.
            lbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0.00);
            lbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500.00);
            lbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000.00);
            lbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case5;

            // The limits allow 20.3 s response time and 101.3 m horizontal accuracy. They require
            // no residuals, since the minimum count is 0 and both bounds are null, and
            // NumberOfIterations is 0.
            var lbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // LPP QoS ie
                HorizontalAccuracy = Length.FromMeters(101.3), // LPP QoS ie
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Distance50P, 50, 67),
                    new SigmaXitem(XSigma.Distance50P, 100, 95),
                },
                NumberOfIterations = 0,
            };
            // Both containers are stored before the default-container helper runs, so that helper
            // works on the instance built above.
            this.Settings.LbsSettings = lbsSettings;
            this.Settings.LbsbsLimitsSettings = lbsLimitsSettings;
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
