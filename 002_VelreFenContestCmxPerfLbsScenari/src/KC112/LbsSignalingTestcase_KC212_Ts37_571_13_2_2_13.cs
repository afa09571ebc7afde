/*
 * Declares test case 13.2.2-13, which runs GNSS positioning over an EN-DC setup with one LTE cell
 * and one FR2 NR cell. The constructor fills the metadata. ConfigureTestplanEditor sets up the
 * cell pair by index and limits the environmental conditions, positioning methods and signaling
 * protocol that are looped over. InitializeSettings writes everything into the shared Settings
 * container in order: cells first, because the sub-test's time step reuses them, then network, LBS
 * and limit settings. Two GNSS scenarios are copied, cut down to six satellites each, inserted,
 * and the second is made active.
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
    /// <summary>
	/// A-GPS &amp; AGAL &amp; A-BDS Sensitivity Fine time assistance EN-DC Fr2 CPlane
	/// </summary>
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_13 : LbsGnssSignalingTestcaseBase
	{
		/// <summary>
		///   Defines metadata, global test settings, test case setup and configuration procedure.
		/// </summary>
		public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_13()
		{
			// The same GUID is used for TestcaseId and for the release lookup, so both literals
			// must change together. SemVersion.Parse with the Strict style throws a
			// FormatException if the generated version string is not strict semantic versioning.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "13.2.2-13",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Fine time assistance EN-DC Fr2 CPlane",
				TestcaseId = new Guid("72B65D27-D713-46BB-932B-5B1E52FAD036"),
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(new Guid("72B65D27-D713-46BB-932B-5B1E52FAD036")),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
			};
		}

        /// <summary>
        ///  Variable which describes the test case.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

		/// <summary>
		///   Configures test setup and linking.
		/// </summary>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails before any cell or loop setup is made, so a null configurator leaves nothing
			// half-configured.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
			}

			// One LTE and one NR cell form the EN-DC pair.
			ICellScenarioConfiguratorCarrierAggregationFilterEndc enDcCells = configurator.SetupCellScenario(numberOfCells: 2U)
				.SetupEnDc(numberOfLteCells: 1U, numberOfNrCells: 1U); // Setup: Two cells for ENDC | Master: Cell 1 (Index 0), Secondary: Cell 2 (Index 1)

			// Index 0 is the LTE cell of the EN-DC pair. Its bandwidths come from the LTE
			// provider.
			enDcCells.SetupLteCell(cellIndex: 0) // Cell 1 (Index 0) is LTE.
					.SetBandwidthPerBand(bandwidthPerBand: new LteBandwidthPerCellProvider());

			// Keeps only bands listed as FR2, and drops NrBand.None even if that list contains it.
			enDcCells.SetupNrCell(cellIndex: 1) // Cell 2 (Index 1) is NR.
					.SetBandwidthPerBand(bandwidthPerBand: new NrBandwidthPerCellProvider())
					.FilterBands(bandFilter: x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

			// Only runs when R&D availability is reported. It fetches the cells again by the same
			// indexes 0 and 1, so these must stay in step with the setup above.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				//Configure RnD setup for LTE cell
				var lteCell1 = enDcCells.SetupLteCell(cellIndex: 0);
				lteCell1.Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

				//Configure RnD setup for NR cell
				var nrcell2 = enDcCells.SetupNrCell(cellIndex: 1);
				nrcell2.Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			// Four of the environmental conditions are kept: Nn, Ll, Ln and Lh. The Rnd branch
			// takes all values via All().
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
						.Rnd.All();

			// The loop covers only the MS-based and MS-assisted positioning methods.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted)
						.Rnd.All();

			// RRC is the only protocol, and the Rnd branch is filtered to RRC as well.
			configurator.EnumLoop<SignalingProtocolType>()
				.Filter(x => x == SignalingProtocolType.RRC)
				.Rnd.Filter(x => x == SignalingProtocolType.RRC);
		}

        /// <summary>
		///   Defines settings to apply before the first TestStep of the test package uses it.
		///   Use this method to set base settings as cell or other measurement settings.
		///   Please remember that the TestPackage settings will apply for ALL TestSteps created based on the current Testcase.
		/// </summary>
        protected override void InitializeSettings()
        {
            // This is an alias, not a copy, so every assignment below changes Settings directly.
            var conformanceContainer = Settings;

            // LTE is listed first and NR second, the same order as cell indexes 0 and 1 in
            // ConfigureTestplanEditor.
            conformanceContainer.CellSettings = new ICellSettingsCommon[]{
                    new LteCellSettings()
                       {
                           // Both cells use physical cell ID 0, SISO in both directions, no noise
                           // and -85 dBm downlink power.
                           PhysicalCellId          = 0U,
                           DownlinkAntennaSystem   = AntennaSystem.Siso,
                           UplinkAntennaSystem     = AntennaSystem.Siso,
                           NoiseEnabled            = false,
                           DownlinkPower           = -85.0.dBm(),
                       },
                       new NrCellSettings()
                       {
                           PhysicalCellId          = 0U,
                           DownlinkAntennaSystem   = AntennaSystem.Siso,
                           UplinkAntennaSystem     = AntennaSystem.Siso,
                           NoiseEnabled            = false,
                           DownlinkPower           = -85.0.dBm(),
                       },
                   };

            // Option 3 is the EN-DC deployment with LTE as master, which matches the cell pair
            // above. EPS fallback is off.
            conformanceContainer.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one sub-test with a single 60 s time step. Its Cells reuse CellSettings
            // through Cast, so this must come after CellSettings is assigned. ToArray forces the
            // cast here, and any element that is not a TimeStepCellSettings throws
            // InvalidCastException.
            conformanceContainer.SubTests = new SubTestContainer[] {
					new SubTestContainer() {
					TimeSteps = new TimeStepSettings[] {
					new PropertyContainer.TimeStepSettings() { Timeout = TimeSpan.FromSeconds(60),
					Cells = conformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray() }
					}
					}
					};

            // The zero latitude, longitude and altitude do not last: ReferenceLocation is later
            // replaced with scenario 0's DefaultReferencePosition.
            conformanceContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                latitude: new DoubleContest(value: 0.0),
                longitude: new DoubleContest(value: 0.0),
                altitude: new Length(value: 0.0)),
                SignalingTransport = SignalingTransportMethod.Sms,
                AngleFormat = PositionAngleFormat.Degree
            };

            // The work is done on the copy returned by CreateWriteableCopy, not on the static
            // scenario object. The cast throws if that copy is not an IGnssTestScenario.
            IGnssTestScenario gpsMultiScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            SatelliteCollection satellitesCollection = gpsMultiScenario.SatellitesCollection;
            // All satellites are turned off first, so only the six enabled below are simulated:
            // GPS 20 and 32, Galileo 5 and 18, BeiDou 1 and 7.
            satellitesCollection.DeactivateAllSatellites();
            SpaceVehicleId gpsSvId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection.SetSatellitePower(gpsSvId, new PowerLog(-146.0));
            satellitesCollection[gpsSvId].IsSimulated = true;
            SpaceVehicleId gpsSvId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesCollection.SetSatellitePower(gpsSvId2, new PowerLog(-146.0));
            satellitesCollection[gpsSvId2].IsSimulated = true;
            SpaceVehicleId galSvId = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesCollection.SetSatellitePower(galSvId, new PowerLog(-146.0));
            satellitesCollection[galSvId].IsSimulated = true;
            SpaceVehicleId galSvId2 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesCollection.SetSatellitePower(galSvId2, new PowerLog(-146.0));
            satellitesCollection[galSvId2].IsSimulated = true;
            SpaceVehicleId bdsSvId = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // BeiDou 1 gets -141, which is 5 dB above the -146 used for every other satellite in
            // both scenarios.
            satellitesCollection.SetSatellitePower(bdsSvId, new PowerLog(-141.0));
            satellitesCollection[bdsSvId].IsSimulated = true;
            SpaceVehicleId bdSvId2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellitesCollection.SetSatellitePower(bdSvId2, new PowerLog(-146.0));
            satellitesCollection[bdSvId2].IsSimulated = true;
            // The first scenario goes in at index 0. Its DefaultReferencePosition is read later.
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gpsMultiScenario);
            // The second scenario gets the same treatment with GPS 1 and 8, Galileo 26 and 30, and
            // BeiDou 25 and 27, all at -146.
            IGnssTestScenario bdsMultiScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            SatelliteCollection satellitesCollection2 = bdsMultiScenario.SatellitesCollection;
            satellitesCollection2.DeactivateAllSatellites();
            SpaceVehicleId gpsSvId3 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection2.SetSatellitePower(gpsSvId3, new PowerLog(-146.0));
            satellitesCollection2[gpsSvId3].IsSimulated = true;
            SpaceVehicleId gpsSvId4 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection2.SetSatellitePower(gpsSvId4, new PowerLog(-146.0));
            satellitesCollection2[gpsSvId4].IsSimulated = true;
            SpaceVehicleId galSvId3 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesCollection2.SetSatellitePower(galSvId3, new PowerLog(-146.0));
            satellitesCollection2[galSvId3].IsSimulated = true;
            SpaceVehicleId galSvId4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesCollection2.SetSatellitePower(galSvId4, new PowerLog(-146.0));
            satellitesCollection2[galSvId4].IsSimulated = true;
            SpaceVehicleId bdsSvId2 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellitesCollection2.SetSatellitePower(bdsSvId2, new PowerLog(-146.0));
            satellitesCollection2[bdsSvId2].IsSimulated = true;
            SpaceVehicleId bdSvId3 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellitesCollection2.SetSatellitePower(bdSvId3, new PowerLog(-146.0));
            satellitesCollection2[bdSvId3].IsSimulated = true;
            // Inserting at index 1 depends on index 0 already being filled by the first scenario.
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, bdsMultiScenario);
            // Index 1 makes the second scenario active. activeGnssScenario is read after this, so
            // the times below come from that scenario.
            conformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeGnssScenario = conformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
            conformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            conformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Positioning;
            conformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario.NominalStartTime;
            // Reduces the GPS time of week to seconds within the day. For example, 190000 s gives
            // 190000 - 2 × 86400 = 17200 s, which is 04:46:40.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Sets the CMW system time at scenario start to 0.0.
            conformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from scenario 0, while the date and time come from the
            // active scenario at index 1.
            conformanceContainer.LbsSettings.ReferenceLocation = conformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Sets the time-of-day offset limit to 1800 ms and the time jump to 120 s.
            conformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            conformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Sets the LPP QoS values: accuracy field 19 and a 20 s response time. The
            // response-time limit below allows 20.3 s.
            conformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            conformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Uses Ati2 time assistance and sends an ETC reset every cycle.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Ati2;
            conformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerCycle;
            // Each run takes a single-shot report. Sigma evaluation is off even though sigma
            // limits are filled in below.
            conformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            conformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is kept between 0 and 500 m, and the random location may move up to 3000 m
            // from the reference position.
            conformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            conformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            conformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            conformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CasePortingOtdoaDataAssistanceForAgpsSuccess;
            // A fix passes if the response comes within 20.3 s and the horizontal accuracy is
            // within 101.3 m. Residual checks need zero residuals and have no bounds.
            // NumberOfIterations is 0.
            conformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0U,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                    {
                        new SigmaXitem(XSigma.LessThan, 50.0, 67.0),
                        new SigmaXitem(XSigma.LessThan, 100.0, 95.0),

                    },
                NumberOfIterations = 0
            };


            // This is called last, after every explicit LBS value is set, so it works on the
            // finished container. Moving it earlier would change which values it sees.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceContainer.LbsSettings);
        }

    }
}
