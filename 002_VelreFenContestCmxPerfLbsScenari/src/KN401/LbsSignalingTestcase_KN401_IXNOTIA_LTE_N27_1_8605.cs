/*
 * Defines one location test case: an LTE band 2 cell and an NR n5 cell joined by EN-DC, with
 * mobile-assisted GNSS positioning over LPP. The constructor fills the metadata that identifies
 * the test and decides its visibility. ConfigureTestplanEditor narrows the choices offered in the
 * test plan editor. InitializeSettings fills the inherited Settings container with cells, network,
 * one sub test, two GPS scenarios, measurement settings and pass limits. The settings list the
 * cells in the same order as the editor's cell indices: LTE at 0 and NR at 1.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
	/// <inheritdoc />
	public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8605 : LbsGnssSignalingTestcaseBase
	{
		#region Constructors

		/// <summary>
		///     Test class constructor.
		/// </summary>
		public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8605()
		{
			// The id is kept in a local so the same value is used for TestcaseId and for the
			// release lookup that sets IsVisible.
			Guid testId = new Guid("138CD382-B5A6-421F-998C-160463FC9521");
			// SemVersion.Parse in strict style throws on a build version string that is not strict
			// semantic versioning, and the constructor then fails. With
			// IsVisibleWhenLicenseMissing false, the test is not shown when its license is absent.
			this.Metadata = new TestMetadata
			{
				TestcaseNumber = "LTE-N27-1-8605",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "37.571-1-Sec 7 Nominal Accuracy - LTE Band 2 User Plane (SUPL 2.0) & 5G Band n5",
				TestcaseId = testId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
				IsVisible = ReleaseDefinition.IsInRelease(testId),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = false,
			};
		}
		#endregion

		#region Metadata

		/// <inheritdoc />
		public override ITestMetadata Metadata { get; set; }

		#endregion

		#region Testplan Configuration

		/// <inheritdoc />
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Every later step dereferences the configurator, so a null argument is rejected up
			// front with the method's name in the message.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
			}

			// Cell
			var cellConfig = configurator
				.SetupCellScenario(numberOfCells: 2)
				.SetupEnDc(1,1);

			// Cell 0 is the LTE cell, limited to FDD band 2, with its bandwidth choices supplied
			// per band by LteBandwidthPerCellProvider.
			cellConfig
				.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider())
				.FilterBands(x => x == LteBand.Fdd2);

			// Cell 1 is the NR cell, fixed at 5 MHz both as its bandwidth and as its preferred or
			// maximum bandwidth, and limited to band n5.
			cellConfig
				.SetupNrCell(1)
				.SetBandwidth(NrChannelBandwidth.MHz5)
				.SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
				.FilterBands(x => x == NrBand.N5);

			// When R&D availability is reported, both cells also allow every bandwidth and low,
			// mid and high channels. The band filters are repeated, so the R&D options still cover
			// only band 2 and n5.
			if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellConfig
					.SetupLteCell(0).Rnd
					.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.FilterBands(x => x == LteBand.Fdd2);

				cellConfig
					.SetupNrCell(1).Rnd
					.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.FilterBands(x => x == NrBand.N5);
			}

			// EnvironmentalConditions
			configurator.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x == EnvironmentalCondition.Nn)
				.Rnd.All();

			// Gnss position modes
			configurator
				.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x == GnssPositioningMethod.Mobileassisted)
				.Rnd.All();

			// The protocol loop keeps only LPP in the normal view and again in the R&D view. The
			// two loops above use Rnd.All() instead.
			configurator
				.EnumLoop<SignalingProtocolType>()
				.Filter(x => x == SignalingProtocolType.Lpp)
				.Rnd
				.Filter(x => x == SignalingProtocolType.Lpp);
		}

		#endregion


		#region settings

		/// <inheritdoc />
		protected override void InitializeSettings()
		{
			// The following assignments all go through this local, so later steps can read values
			// set earlier, such as CellSettings.
			LbsConformanceContainer baseSettings = this.Settings;

			// The array order gives index 0 to LTE and index 1 to NR, matching the editor's cells.
			// Both cells use physical cell id 0, SISO in both directions, no noise and -85 dBm
			// downlink power.
			baseSettings.CellSettings = new ICellSettingsCommon[] { new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.0.dBm() }, new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.0.dBm() } };

			baseSettings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};

			// This must follow the CellSettings assignment, because it reads that array.
			// Cast<TimeStepCellSettings> throws InvalidCastException when enumerated if either
			// cell object is not a TimeStepCellSettings.
			baseSettings.SubTests = new[]
			{
				new SubTestContainer
				{
					// A single time step with a 60 s timeout carries both cells.
					TimeSteps = new[]
					{
						new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = baseSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),},
					},
				},
			};

			// The 0,0 location at height 0 is only a starting value; it is replaced further down
			// by scenario 0's default reference position.
			baseSettings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(0.0, 0.0, new Length(0)),
				SignalingTransport = SignalingTransportMethod.Direct,
				AngleFormat = PositionAngleFormat.DegreesAndDecimals,
			};

			// Scenario 0 starts from a writable instance of a predefined scenario. All its
			// satellites are switched off, and then GPS vehicles 1, 4, 11, 17, 19, 20, 23 and 28
			// each get -130 power and are marked simulated.
			IGnssTestScenario testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
			SatelliteCollection satelliteCollectionForScenario0 = testScenario.SatellitesCollection;
			satelliteCollectionForScenario0.DeactivateAllSatellites();
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 1), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 1)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 4), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 4)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 11), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 11)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 17), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 17)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 19), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 19)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 20), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 20)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 23), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 23)].IsSimulated = true;
			satelliteCollectionForScenario0.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 28), new PowerLog(-130));
			satelliteCollectionForScenario0[new SpaceVehicleId(GnssStandard.Gps, 28)].IsSimulated = true;
			// Scenario 0 is inserted at index 0 before scenario 1 goes to index 1.
			baseSettings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

			// Scenario 1 follows the same pattern with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and
			// 28, each at -130 power.
			IGnssTestScenario testScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

			SatelliteCollection satelliteCollectionForScenario1 = testScenario1.SatellitesCollection;
			satelliteCollectionForScenario1.DeactivateAllSatellites();
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 1), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 1)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 7), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 7)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 8), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 8)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 15), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 15)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 17), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 17)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 26), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 26)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 27), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 27)].IsSimulated = true;
			satelliteCollectionForScenario1.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 28), new PowerLog(-130));
			satelliteCollectionForScenario1[new SpaceVehicleId(GnssStandard.Gps, 28)].IsSimulated = true;
			baseSettings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario1);
			// Index 1 makes the second scenario active. GetActiveScenario then returns it, and its
			// nominal start time drives the measurement clock below.
			baseSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

			var gnssScenario = baseSettings.LbsSettings.GnssSettings.GetActiveScenario();

			// GNSS
			baseSettings.LbsSettings.GnssSettings.TestEnable = true;
			// Position calculation is selected as the GNSS test type, and GNSS testing is enabled
			// just before.
			baseSettings.LbsSettings.GnssSettings.TestType = GnssTestType.PositionCalculation;
			baseSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
			// Time of day is the GPS time of week modulo 86400 seconds. For example, a time of
			// week of 200000 s gives 200000 % 86400 = 27200 s, which is 07:33:20.
			baseSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
			baseSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
			// The reference location comes from scenario 0 through GetTestScenario(0), while the
			// start time above comes from the active scenario 1.
			baseSettings.LbsSettings.ReferenceLocation = baseSettings
				.LbsSettings
				.GnssSettings
				.GetTestScenario(0)
				.DefaultReferencePosition;

			// The time-of-day assistance may be off by at most 1800 ms, and the time jump is set
			// to 2 minutes.
			baseSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			baseSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(2 * 60);
			// The LPP QoS element asks for horizontal accuracy 10 and a 20 s response time.
			// Assistance time is UTC, ETC reset is always sent, and each request is a single shot
			// without sigma evaluation.
			baseSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
			baseSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			baseSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utc;
			baseSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
			baseSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			baseSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Positions are kept between 0 and 500 m above sea level, and random locations stay
			// within 3000 m of the reference position.
			baseSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			baseSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			baseSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
			baseSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Uea26;

			// A fix passes within 20.3 s and 31.3 m horizontal accuracy. Residuals are unbounded,
			// since both bounds are null and the minimum count is 0. Each sigma entry pairs a
			// distance in metres with a percentage, as the inline notes mark.
			baseSettings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.30),
				HorizontalAccuracy = Length.FromMeters(31.30),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
				{
					new SigmaXitem(XSigma.Sigma67, 50 /* m */, 67 /* % */),
					new SigmaXitem(XSigma.Sigma67, 100 /* m */, 95 /* % */),
				},
				NumberOfIterations = 0,
			};

			// general grid initialization
			LbsContainerGnssSupport.InitializeDefaultContianer(baseSettings.LbsSettings);
		}
		#endregion
	}
}
