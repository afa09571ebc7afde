/*
 * Builds one test case that runs a GNSS positioning check over one LTE cell and one FR2 NR cell.
 * The constructor fills in the metadata. ConfigureTestplanEditor limits what the plan editor
 * offers: the cell layout, the bands, the environmental conditions, the positioning methods and
 * the protocols. InitializeSettings fills Settings step by step, and the order matters because
 * later steps read earlier ones. The subtest cells are cast from the cell settings, the
 * measurement times come from the active GNSS scenario, and the reference location comes from
 * scenario 0.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    #region Using Directives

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
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Specifications = CmxPerf.Lbs.Scenario.Specification.Specifications;
    using LbsContainerGnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;

    #endregion

    /// <summary>
    /// Generated class: LbsSignalingTestcase_KC212_Ts37_571_13_4_5_UPL
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_5_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_4_5_UPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_5_UPL()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
            var testcaseId = new Guid("F93C673D-0895-4845-B5C5-5999DB5D00BA");
            // The version is parsed with SemVersionStyles.Strict, so a
            // GitVersionInformation.SemVer string that is not strict semantic versioning throws
            // during construction.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-5_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #endregion Constructors

        #region Properties

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call uses it.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells split as one LTE and one NR; the LTE cell is set up at index 0 and the NR
            // cell at index 1, matching the LTE-then-NR order of CellSettings in
            // InitializeSettings.
            var filteredCarrierAggregationConfiguration = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            filteredCarrierAggregationConfiguration.SetupLteCell(cellIndex: 0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // A band passes only if it is in NrBandExtensions.EnumValuesFr2 and is not
            // NrBand.None.
            filteredCarrierAggregationConfiguration.SetupNrCell(cellIndex: 1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only configure RnD if test case is available.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when the RnD provider reports the test case available; each cell then
                // gets all bandwidths and low, mid and high channel types.
                filteredCarrierAggregationConfiguration.SetupLteCell(cellIndex: 0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                filteredCarrierAggregationConfiguration.SetupNrCell(cellIndex: 1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only Nn, Ll and Ln pass this predicate, so Lh and every other condition is left out
            // of the loop.
            configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln) && x != EnvironmentalCondition.Lh)
            .Rnd.All();

            // Only Gnss_LbS_3gpp_eCid and Gnss pass, so these two methods are the only ones
            // offered.
            configurator.EnumLoop<GnssPositioningMethod>()
            .Filter(x => x == GnssPositioningMethod.Gnss_LbS_3gpp_eCid || x == GnssPositioningMethod.Gnss)
            .Rnd.All();

            // O_Sib and O_Epp pass; the Rnd branch is given the same predicate again rather than
            // All().
            configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.O_Sib || x == SignalingProtocolType.O_Epp)
            .Rnd
            .Filter(x => x == SignalingProtocolType.O_Sib || x == SignalingProtocolType.O_Epp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Two entries, LTE first and NR second, both SISO with noise off and -85 dBm downlink
            // power. The order must stay aligned with cell indices 0 and 1 above.
            this.Settings.CellSettings = new ICellSettingsCommon[]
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

            // Option 3 is the EN-DC architecture, matching the one LTE plus one NR cell setup; EPS
            // fallback is off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // One subtest with one 60 s time step. Cast<TimeStepCellSettings> throws
                    // InvalidCastException when ToArray enumerates an element that is not a
                    // TimeStepCellSettings. CellSettings must therefore be assigned first and hold
                    // only such types.
                    TimeSteps = new TimeStepSettings[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } },
                },
            };

            // The zero latitude, longitude and height set here are replaced at the later
            // ReferenceLocation assignment from scenario 0.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.Ip_over_fdd,
                AngleFormat = PositionAngleFormat.Wgs84,
            };

            // Works on the copy from CreateWriteableCopy; the cast throws if that copy does not
            // implement IGnssTestScenario. All satellites are deactivated first, then six are
            // powered and marked simulated: GPS 20, 28 and 32, and GLONASS 5, 10 and 20.
            var test_scenario_0 = (IGnssTestScenario)LbsContainerGnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satellitesCollection_0 = test_scenario_0.SatellitesCollection;
            satellitesCollection_0.DeactivateAllSatellites();
            var spaceVehicle_Sv_0 = new SpaceVehicleId(GnssStandard.Gps, sv: 20, prn: -1);
            // One satellite per constellation is strong and the other two are weaker. For GPS,
            // -128.2 against -146 is a 17.8 dB spread; for GLONASS, -130.7 against -146 is 15.3
            // dB.
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Sv_0, new PowerLog(-128.2));
            satellitesCollection_0[spaceVehicle_Sv_0].IsSimulated = true;
            var spaceVehicle_Sv_1 = new SpaceVehicleId(GnssStandard.Gps, sv: 28, prn: -1);
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Sv_1, new PowerLog(-146));
            satellitesCollection_0[spaceVehicle_Sv_1].IsSimulated = true;
            var spaceVehicle_Sv_2 = new SpaceVehicleId(GnssStandard.Gps, sv: 32, prn: -1);
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Sv_2, new PowerLog(-146));
            satellitesCollection_0[spaceVehicle_Sv_2].IsSimulated = true;
            var spaceVehicle_Prn_0 = new SpaceVehicleId(GnssStandard.Glonass, sv: 5, prn: -1);
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Prn_0, new PowerLog(-130.7));
            satellitesCollection_0[spaceVehicle_Prn_0].IsSimulated = true;
            var spaceVehicle_Prn_1 = new SpaceVehicleId(GnssStandard.Glonass, sv: 10, prn: -1);
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Prn_1, new PowerLog(-146));
            satellitesCollection_0[spaceVehicle_Prn_1].IsSimulated = true;
            var spaceVehicle_Prn_2 = new SpaceVehicleId(GnssStandard.Glonass, sv: 20, prn: -1);
            satellitesCollection_0.SetSatellitePower(spaceVehicle_Prn_2, new PowerLog(-146));
            satellitesCollection_0[spaceVehicle_Prn_2].IsSimulated = true;
            // Stored at index 0, which the reference-location step below reads back.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, test_scenario_0);

            // Same pattern as scenario 0 with the same power levels, but with GPS 1, 8 and 26 and
            // GLONASS 8, 10 and 20.
            var test_scenario_1 = (IGnssTestScenario)LbsContainerGnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satellitesCollection_1 = test_scenario_1.SatellitesCollection;
            satellitesCollection_1.DeactivateAllSatellites();
            var spaceVehicle_Sv_3 = new SpaceVehicleId(GnssStandard.Gps, sv: 1, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Sv_3, new PowerLog(-128.2));
            satellitesCollection_1[spaceVehicle_Sv_3].IsSimulated = true;
            var spaceVehicle_Sv_4 = new SpaceVehicleId(GnssStandard.Gps, sv: 8, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Sv_4, new PowerLog(-146));
            satellitesCollection_1[spaceVehicle_Sv_4].IsSimulated = true;
            var spaceVehicle_Sv_5 = new SpaceVehicleId(GnssStandard.Gps, sv: 26, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Sv_5, new PowerLog(-146));
            satellitesCollection_1[spaceVehicle_Sv_5].IsSimulated = true;
            var spaceVehicle_Prn_3 = new SpaceVehicleId(GnssStandard.Glonass, sv: 8, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Prn_3, new PowerLog(-130.7));
            satellitesCollection_1[spaceVehicle_Prn_3].IsSimulated = true;
            var spaceVehicle_Prn_4 = new SpaceVehicleId(GnssStandard.Glonass, sv: 10, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Prn_4, new PowerLog(-146));
            satellitesCollection_1[spaceVehicle_Prn_4].IsSimulated = true;
            var spaceVehicle_Prn_5 = new SpaceVehicleId(GnssStandard.Glonass, sv: 20, prn: -1);
            satellitesCollection_1.SetSatellitePower(spaceVehicle_Prn_5, new PowerLog(-146));
            satellitesCollection_1[spaceVehicle_Prn_5].IsSimulated = true;
            // Stored at index 1, the index made active right after.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, test_scenario_1);

            // Must be set before GetActiveScenario, so the timing below comes from scenario 1
            // while the reference location comes from scenario 0.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var currentGnssTestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentGnssTestScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within one day, 86400 s. For example, 200000 s
            // into the week gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Overwrites the zero location from the LbsSettings initializer; this needs scenario 0
            // to be inserted first, or GetTestScenario(0) has nothing to return.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The allowed time-of-day offset is 1.8 s and the time jump is 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The response time requested in the QoS is 20 s, and ResponseTimeLimit below allows
            // 20.3 s, so a reply 0.3 s later than requested still passes.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AbsoluteGnss;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtTheStartOfScenarios;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Locations are drawn between 0 m and 500 m above sea level and up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Global_Navigation_Satellite_System_GNSS_Test_Case_4;

            // A fix passes the plain limits at 20.3 s response time and 101.3 m horizontal
            // accuracy. The residual count minimum is 0 and neither residual bound is set. The two
            // sigma items ask for 67 % of fixes within 50 m and 95 % within 100 m.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                    new List<SigmaXitem>
                    {
                        new SigmaXitem(xSigma: XSigma.Sigma1, distanceInMeters: 50, probabilityInPercent: 67),
                        new SigmaXitem(xSigma: XSigma.Sigma1, distanceInMeters: 100, probabilityInPercent: 95),
                    },
                NumberOfIterations = 0,
            };
            // Called last, with the completed LbsSettings passed in.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }

        #endregion Methods
    }
}
