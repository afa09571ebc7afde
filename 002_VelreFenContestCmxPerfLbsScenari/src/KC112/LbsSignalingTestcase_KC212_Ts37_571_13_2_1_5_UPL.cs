/*
 * Defines one GNSS sensitivity test case run over EN-DC, with an LTE cell at index 0 and an FR2 NR
 * cell at index 1. The constructor fills in the metadata. ConfigureTestplanEditor declares which
 * cell, band, environmental-condition, positioning-method and protocol choices a test plan may
 * offer. InitializeSettings builds the defaults: two cells, one sub-test with one time step, two
 * GNSS scenarios with six powered satellites each, the measurement settings, and the pass limits.
 * It then hands the LBS container to a shared initialization helper.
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
using SignalingProtocolType = VelreFen.Contest.Technologies.Lbs.SignalingProtocolType;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112 {
public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_5_UPL : LbsGnssSignalingTestcaseBase {

	public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_5_UPL() {
		// This GUID is used both as TestcaseId and as the key for the ReleaseDefinition visibility
		// lookup, so both uses must keep the same value.
		var id = new Guid("B9931D71-1A1E-4520-9B23-D8F94BCA5ACD");
		// The version is parsed with the Strict style from the build's SemVer string, so a
		// non-conforming version string makes construction fail.
		Metadata = new TestMetadata {
			TestcaseNumber = "13.2.1-5_UPL", TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict), TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance EN-DC Fr2 UPlane", TestcaseId = id,
			RadioAccessTechnologies = "Lte,Nr", RsProductInformation = Products.KC212, SpecificationData = Specifications.Ts37_571_1, IsVisible = ReleaseDefinition.IsInRelease(id),
			RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)), IsVisibleWhenLicenseMissing = true
		};
	}

	public override ITestMetadata Metadata { get; set; }

	public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator) {
		// A null configurator is rejected at once, before any editor setup.
		if (configurator == null) {
			throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
		}

		// Two cells are declared for EN-DC; the LTE cell is index 0 and the NR cell is index 1,
		// matching the order of CellSettings in InitializeSettings.
		var cellSetup = configurator
			.SetupCellScenario(2)
			.SetupEnDc(1, 1)
			;

		cellSetup
			.SetupLteCell(0)
			.SetBandwidthPerBand(new LteBandwidthPerCellProvider())
			;

		cellSetup
			.SetupNrCell(1)
			.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
			.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None)
			;

		// The extra R&D options (all bandwidths, low/mid/high channel types) are added only when
		// the product reports R&D availability; otherwise each cell keeps just its bandwidth
		// provider.
		if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase()) {
			cellSetup
				.SetupLteCell(0).Rnd
				.EnableAllBandwidths()
				.SetChannelTypeLowMidHigh()
				.Nop();

			cellSetup
				.SetupNrCell(1).Rnd
				.EnableAllBandwidths()
				.SetChannelTypeLowMidHigh()
				.Nop();
		}


		// Four environmental conditions are offered, and the Rnd path enables all of them.
		configurator.EnumLoop<EnvironmentalCondition>()
			.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
			.Rnd.All()
		;

		configurator.EnumLoop<GnssPositioningMethod>()
			.Filter(x => x == GnssPositioningMethod.StandAlone || x == GnssPositioningMethod.MsAssistedXtra)
			.Rnd.All()
		;

		// Both U-plane and C-plane are offered, and the same two-value filter is applied again on
		// the Rnd path.
		configurator.EnumLoop<SignalingProtocolType>()
			.Filter(x => x == SignalingProtocolType.Uplane || x == SignalingProtocolType.Cplane)
			.Rnd
			.Filter(x => x == SignalingProtocolType.Uplane || x == SignalingProtocolType.Cplane);
	}

	protected override void InitializeSettings() {
		// Both cells use physical cell ID 0, -85 dBm downlink power, SISO in both directions and
		// no noise; the array order fixes the LTE cell as index 0.
		Settings.CellSettings = new ICellSettingsCommon[] {
			new LteCellSettings {
				PhysicalCellId = 0,
				DownlinkPower = -85.0.dBm(),
				DownlinkAntennaSystem = AntennaSystem.Siso,
				UplinkAntennaSystem = AntennaSystem.Siso,
				NoiseEnabled = false
			},
			new NrCellSettings() {
				PhysicalCellId = 0,
				DownlinkPower = -85.0.dBm(),
				DownlinkAntennaSystem = AntennaSystem.Siso,
				UplinkAntennaSystem = AntennaSystem.Siso,
				NoiseEnabled = false
			},
		};

		Settings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };

		// One sub-test with a single 60 s time step. Cast<TimeStepCellSettings> requires every
		// cell settings object to be a TimeStepCellSettings; otherwise ToArray throws
		// InvalidCastException.
		Settings.SubTests = new[] {
			new SubTestContainer { TimeSteps = new[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } } }
		};

		// The origin set here as ReferenceLocation is replaced further down by the default
		// reference position of the scenario at index 0.
		Settings.LbsSettings = new LbsSettingsContainer {
			ReferenceLocation = new LocationSpherical(0.0, 0.0, 0.0),
			SignalingTransport = SignalingTransportMethod.Lte,
			AngleFormat = PositionAngleFormat.DecimalDegrees
		};

		IGnssTestScenario testScenario;
		{
			// The predefined scenario is cast to IReadOnly, and the result of CreateWriteableCopy
			// is cast back to IGnssTestScenario; an object of any other type would throw
			// InvalidCastException.
			var scenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5).CreateWriteableCopy();
			var satellites = scenario.SatellitesCollection;
			// All satellites are switched off first, so only the six below (three GPS, three
			// GLONASS) are active. The first GPS satellite gets -141 dB and the rest get -146 dB.
			satellites.DeactivateAllSatellites();

			// Set the active satellites
			var satelliteId_4_1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			satellites.SetSatellitePower(satelliteId_4_1, new PowerLog(-141.0));
			satellites[satelliteId_4_1].IsSimulated = true;

			var satelliteId_4_3 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satellites.SetSatellitePower(satelliteId_4_3, new PowerLog(-146.0));
			satellites[satelliteId_4_3].IsSimulated = true;

			var satelliteId_4_4 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
			satellites.SetSatellitePower(satelliteId_4_4, new PowerLog(-146.0));
			satellites[satelliteId_4_4].IsSimulated = true;

			var satelliteId_7_2 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
			satellites.SetSatellitePower(satelliteId_7_2, new PowerLog(-146.0));
			satellites[satelliteId_7_2].IsSimulated = true;

			var satelliteId_7_3 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
			satellites.SetSatellitePower(satelliteId_7_3, new PowerLog(-146.0));
			satellites[satelliteId_7_3].IsSimulated = true;

			var satelliteId_7_4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			satellites.SetSatellitePower(satelliteId_7_4, new PowerLog(-146.0));
			satellites[satelliteId_7_4].IsSimulated = true;

			// This scenario is stored at index 0; the second block below stores its scenario at
			// index 1.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
		}

		{
			var scenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5).CreateWriteableCopy();
			var satellites = scenario.SatellitesCollection;
			satellites.DeactivateAllSatellites();

			// Set the active satellites
			var satelliteId_4_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satellites.SetSatellitePower(satelliteId_4_1, new PowerLog(-141.0));
			satellites[satelliteId_4_1].IsSimulated = true;

			var satelliteId_4_3 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			satellites.SetSatellitePower(satelliteId_4_3, new PowerLog(-146.0));
			satellites[satelliteId_4_3].IsSimulated = true;

			var satelliteId_4_4 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
			satellites.SetSatellitePower(satelliteId_4_4, new PowerLog(-146.0));
			satellites[satelliteId_4_4].IsSimulated = true;

			var satelliteId_7_2 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
			satellites.SetSatellitePower(satelliteId_7_2, new PowerLog(-146.0));
			satellites[satelliteId_7_2].IsSimulated = true;

			var satelliteId_7_3 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
			satellites.SetSatellitePower(satelliteId_7_3, new PowerLog(-146.0));
			satellites[satelliteId_7_3].IsSimulated = true;

			var satelliteId_7_4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			satellites.SetSatellitePower(satelliteId_7_4, new PowerLog(-146.0));
			satellites[satelliteId_7_4].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
		}

		// A value of 1 matches the index used when inserting the second scenario.
		Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

		// This is read after ActiveScenario is set, so the start time and time of day below come
		// from the scenario at index 1.
		testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
		Settings.LbsSettings.GnssSettings.TestEnable = true;
		Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Standalone;
		Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;

		// The time of day is the GPS time of week modulo 86400 s. For example, 200000 s gives
		// 200000 - 2*86400 = 27200 s, which is 07:33:20.
		Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);

		Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
		// The reference location is taken from the scenario at index 0, not from the active
		// scenario.
		Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

		Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
		Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

		Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
		Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
		Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ApproximateTimeUncertainty;
		Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ForEachPositioningRequest;
		Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
		Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

		// Together with MaxOverSeaLevel and the 3000 m offset, these bound the random location to
		// 0–500 m above sea level and within 3000 m of the reference position.
		Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
		Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
		Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
		Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sensitivity;

		// The limits are a 20.3 s response time and 101.3 m horizontal accuracy. No residual
		// bounds are set and zero residuals are required.
		Settings.LbsbsLimitsSettings = new LbsLimitsContainer {
			ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
			HorizontalAccuracy = Contest.CommonTypes.Length.FromMeters(101.3),
			MinimumNumberOfResiduals = 0,
			MaximumResidual = null,
			MinimumResidual = null,
			SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> {
				new SigmaXitem(XSigma.Percent, 50, 67),
				new SigmaXitem(XSigma.Percent, 100, 95)
			},
			NumberOfIterations = 0
		};
		// This is called after every LbsSettings field above has been assigned, and it receives
		// that same container.
		LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
	}
}
}
