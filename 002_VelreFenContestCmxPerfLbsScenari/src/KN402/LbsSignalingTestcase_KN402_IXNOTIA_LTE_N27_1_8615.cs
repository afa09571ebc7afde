/*
 * Defines one LBS GNSS signaling test case that runs on an EN-DC cell setup with one LTE cell and
 * one NR cell. The constructor fills the metadata shown to users. ConfigureTestplanEditor narrows
 * the choices the test plan editor offers: bands, bandwidths, environment, positioning method and
 * protocol. InitializeSettings builds the settings container in a fixed order: cells, network, one
 * subtest, LBS settings with two GNSS satellite scenarios (the second one active), and pass/fail
 * limits. The cells must exist before the subtest copies them, and both scenarios must be inserted
 * before the active index is set and read.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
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
	using VelreFen.Contest.Technologies.LTE;
	using VelreFen.Contest.Technologies.Lbs;
	using VelreFen.Contest.Technologies.Nr;
	using Semver;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
    /// LBS_KN402_IXNOTIA_LTE-N27-1-8615
	/// </summary>
	public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8615 : LbsGnssSignalingTestcaseBase
	{
        /// <summary>
		/// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8615"/> class.
        /// </summary>
		public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8615()
		{
            // The same GUID serves as the test case identity and as the key for the release lookup
            // that decides visibility, so changing it affects both.
            var testCaseId = new Guid("0082C03A-9281-48B3-AA19-6EFF667F912A");

            // Metadata
			Metadata = new TestMetadata
			{
				// Variable Data
				TestcaseNumber = "LTE-N27-1-8615",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "37.571-1-Sec 7 Nominal Accuracy - LTE Band 12 Control Plane & 5G Band n2",
                TestcaseId = testCaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),

				// Time in DUT for Signaling Test and CMWS for Default Manual DL In Results
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = false,
			};
		}

		/// <summary>
		/// Gets or sets test case metadata.
		/// </summary>
		public override ITestMetadata Metadata { get; set; }

		/// <summary>
		/// Configures Test Plan Editor
		/// </summary>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
            // The discard assignment only forces the null check, so a null configurator fails here
            // before any cell setup begins.
            _ = configurator ?? throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // Two cells in total, one LTE and one NR, so the LTE cell is index 0 and the NR cell
            // index 1. This matches the order of the CellSettings array in InitializeSettings. The
            // explicit cast throws InvalidCastException if the returned scenario does not
            // implement the EN-DC interface.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellscenario = ((ICellScenarioCarrierAggregationEndc)configurator.SetupCellScenario(2))
                    .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // The LTE cell is limited to FDD band 12, and its selectable bandwidths come from the
            // per-cell provider rather than a fixed value.
            cellscenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);
            // The NR cell is pinned to 10 MHz as both the set and the preferred or maximum
            // bandwidth, and only band n2 is offered.
            cellscenario.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N2);
            // Radio Network Devkit (RnD) Config
            // These settings will only have an effect if RnD is connected and licensed
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // This runs only when the availability check returns true. The RnD view of each
                // cell keeps the same band filter as the normal view but opens all bandwidths and
                // low, mid and high channels.
                cellscenario
                .SetupLteCell(cellIndex: 0)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd12);
                cellscenario
                .SetupNrCell(1)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N2);
            }

            // Other Options
            configurator.EnumLoop<EnvironmentalCondition>()
               .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd
                .All();

            // MS-assisted is the only positioning method in the normal view, and the RnD view
            // offers every value that passes this filter.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ms_Assisted)
                .Rnd
                .All();

            // Unlike the two loops above, the RnD side ends with a second filter instead of All(),
            // so both views offer LPP only.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
            }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            var container = Settings;

            // Array position is the cell index used by the editor setup, so LTE must stay first
            // and NR second. Both cells use SISO, no noise and -85 dBm downlink.
            container.CellSettings = new ICellSettingsCommon[]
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
                },
            };

            // Option 3 deployment with EPS fallback off keeps the setup as LTE anchor plus NR
            // secondary, matching the EN-DC cell scenario.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // Exactly one subtest holding exactly one time step.
            container.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                        // Cells are built by casting each CellSettings entry to
                        // TimeStepCellSettings. ToArray enumerates the cast at once, so
                        // CellSettings must already be assigned, and an entry of another type
                        // throws InvalidCastException here.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only a starting value; it is replaced further down by
            // the default reference position of scenario 0.
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Internal,
                AngleFormat = PositionAngleFormat.DecimalDegrees
            };

            // scenario 1
            IGnssTestScenario scenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            // Edits below act on the writeable copy of the predefined scenario, and that copy is
            // what gets inserted into the GNSS settings.
            SatelliteCollection satelliteCollectionSc1 = scenario1.SatellitesCollection;
            // Clearing every satellite first means only the eight GPS vehicles set below take
            // part: 1, 4, 11, 17, 19, 20, 23 and 28.
            satelliteCollectionSc1.DeactivateAllSatellites();
            
            // Each block follows the same pattern. It builds the id, sets -130 dBm for it, then
            // uses the same id with the indexer to mark that vehicle simulated.
            SpaceVehicleId satScenario1TransmittingSv1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv1, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv1].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv4 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv4, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv4].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv11, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv11].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv17, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv17].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv19, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv19].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv20, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv20].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv23, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv23].IsSimulated = true;

            SpaceVehicleId satScenario1TransmittingSv28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollectionSc1.SetSatellitePower(satScenario1TransmittingSv28, -130.0.dBm());
            satelliteCollectionSc1[satScenario1TransmittingSv28].IsSimulated = true;

            // Scenario 1 takes index 0 in the GNSS scenario list.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);
            
            // scenario 2
            IGnssTestScenario scenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
            SatelliteCollection satelliteCollectionSc2 = scenario2.SatellitesCollection;
            // As for scenario 1, everything is cleared first, then eight GPS vehicles are enabled
            // at -130 dBm: 1, 7, 8, 15, 17, 26, 27 and 28.
            satelliteCollectionSc2.DeactivateAllSatellites();

            SpaceVehicleId satScenario2TransmittingSv1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv1, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv1].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv7, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv7].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv8, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv8].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv15 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv15, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv15].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv17, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv17].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv26, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv26].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv27, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv27].IsSimulated = true;

            SpaceVehicleId satScenario2TransmittingSv28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollectionSc2.SetSatellitePower(satScenario2TransmittingSv28, -130.0.dBm());
            satelliteCollectionSc2[satScenario2TransmittingSv28].IsSimulated = true;

            // Scenario 2 takes index 1, which the active-scenario index below refers to.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Index 1 selects scenario 2. This must come after both insertions, or
            // GetActiveScenario would have no entry at that index.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = container.LbsSettings.GnssSettings.GetActiveScenario();

            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // GPS time of week modulo one day gives the seconds into the current day. For example,
            // 200000 s into the week minus 2 × 86400 leaves 27200 s, which is 07:33:20.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is taken from scenario 0 even though scenario 1 is the active
            // one. This overwrites the zero location set when the container was created.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day tolerances: up to 1800 ms of offset, and a jump step of 120 s.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for 10 m horizontal accuracy within 20 s. The limits below
            // accept up to 31.3 m and 20.3 s, so the response-time limit sits 0.3 s above the
            // requested time.
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CellAdvanced;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OneTimeThenNeverAgain;
            // One single-shot report per attempt, with sigma-based evaluation switched off.
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions are drawn between 0 m and 500 m altitude and at most 3000 m
            // away from the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NominalAccuracy;

            // Pass/fail limits. A fix must arrive within 20.3 s and lie within 31.3 m
            // horizontally. Residual checks carry no minimum count and no bounds (null).
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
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
                NumberOfIterations = 0,
            };

            // The helper is called last and receives the LbsSettings only after every field above
            // has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
