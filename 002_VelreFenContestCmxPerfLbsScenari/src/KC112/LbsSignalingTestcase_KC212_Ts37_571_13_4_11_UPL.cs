/*
 * Sets up an EN-DC signaling test, with one LTE cell and one FR2 NR cell, that checks GNSS
 * positioning over GPS, GLONASS and BeiDou. The constructor assigns fixed metadata.
 * ConfigureTestplanEditor limits the bands, environmental conditions, positioning methods and
 * protocol types a test plan can loop over. InitializeSettings fills this.Settings with the cell,
 * network, sub-test, GNSS scenario, measurement and limit settings. Two GNSS scenarios are built
 * with six satellites each; the second is made active, while the reference location is taken from
 * the first.
 */
#pragma warning disable
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CommonTypes;
	using Enumerations = CommonTypes.Enumerations;
	using global::VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
	using Interfaces.ContestServices;
	using Lbs.Common;
	using Lbs.Common.Config;
	using Lbs.PropertyContainer;
	using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
	using VelreFen.Contest.Technologies.Nr;
	using TestcaseDetails;
	using Technologies.Lbs;

	/// <summary>
	/// Sealed test case; all its behavior beyond metadata, plan options and settings comes from
	/// LbsGnssSignalingTestcaseBase.
	/// </summary>
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_11_UPL : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC212_Ts37_571_13_4_11_UPL()
			: base()
		{
			// The same id becomes TestcaseId and is passed to ReleaseDefinition.IsInRelease, so
			// whether the test is visible depends on this value.
			var testcaseId = new Guid("F355CC32-48FE-4E91-88CE-63FF3EAFE238");

			this.Metadata = new TestMetadata
			{
				TestcaseNumber = "13.4-11_UPL",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGLO & A-BDS Dynamic Range EN-DC Fr2 UPlane",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC212,
				SpecificationData = Specification.Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)), IsVisibleWhenLicenseMissing = true
			};
		}

		public override Interfaces.TestcaseInformation.ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(Interfaces.TestcaseInformation.ITestplanEditorConfigurator configurator)
		{
			// Throws before any setup, and the message names this method.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
			}

			// The cell scenario holds two cells: the LTE cell at index 0 and the NR cell at index
			// 1. This matches the LTE-then-NR order of CellSettings in InitializeSettings.
			var cellScenario = configurator.SetupCellScenario(2);
			var endcConfig = cellScenario.SetupEnDc(1, 1);

			endcConfig.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// The NR band list keeps only FR2 bands and also drops NrBand.None.
			endcConfig.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

			// The R&D options for all bandwidths and low/mid/high channels are added only when the
			// availability check returns true.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				endcConfig.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
				endcConfig.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			// Only four environmental conditions can be chosen: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted).Rnd.All();
			// The same two-value filter is applied both to the loop and to its Rnd options, so
			// each offers only the LPP variants with and without location information.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppNoLocationInformation || x == SignalingProtocolType.LppAllGnss).Rnd.Filter(x => x == SignalingProtocolType.LppNoLocationInformation || x == SignalingProtocolType.LppAllGnss);
		}

		protected override void InitializeSettings()
		{
			var settings = this.Settings;

			// The order is significant: LTE comes first and NR second. Both cells use physical
			// cell id 0, SISO in both directions, -85 dBm downlink and no noise.
			settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
					UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
					DownlinkPower = -85.dBm(),
					NoiseEnabled = false
				},
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
					UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
					DownlinkPower = -85.dBm(),
					NoiseEnabled = false
				}
			};

			settings.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };

			settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					// A single sub-test with a single 60 s time step reuses the cell settings.
					// Cast throws InvalidCastException at run time if any entry is not a
					// TimeStepCellSettings.
					TimeSteps = new TimeStepSettings[]{new TimeStepSettings {Timeout = TimeSpan.FromSeconds(60), Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()}},
				}
			};

			settings.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(0.deg(), 0.deg(), 0.m()),
				SignalingTransport = SignalingTransportMethod.LppOverLte,
				AngleFormat = PositionAngleFormat.DecimalDegrees,
			};

			// All satellites are deactivated first. Six are then set simulated, two per system:
			// one at the higher power (-128.2, -130.7 or -127.7) and one at the lower power (-146,
			// -146 or -144).
			var gnssScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

			var gnssScenarioCollection = gnssScenario.SatellitesCollection;
			gnssScenarioCollection.DeactivateAllSatellites();
			
			var gpsTestSatelliteId0 = new SpaceVehicleId(GnssStandard.Gps, 20);
			gnssScenarioCollection.SetSatellitePower(gpsTestSatelliteId0, new PowerLog(-128.2));
			gnssScenarioCollection[gpsTestSatelliteId0].IsSimulated = true;
			var gpsTestSatelliteId1 = new SpaceVehicleId(GnssStandard.Gps, 32);
			gnssScenarioCollection.SetSatellitePower(gpsTestSatelliteId1, new PowerLog(-146));
			gnssScenarioCollection[gpsTestSatelliteId1].IsSimulated = true;
			var gloassTestSatelliteId0 = new SpaceVehicleId(GnssStandard.Glonass, 5);
			gnssScenarioCollection.SetSatellitePower(gloassTestSatelliteId0, new PowerLog(-130.7));
			gnssScenarioCollection[gloassTestSatelliteId0].IsSimulated = true;
			var gloassTestSatelliteId1 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			gnssScenarioCollection.SetSatellitePower(gloassTestSatelliteId1, new PowerLog(-146));
			gnssScenarioCollection[gloassTestSatelliteId1].IsSimulated = true;
			var beidouTestSatelliteId0 = new SpaceVehicleId(GnssStandard.Beidou, 1);
			gnssScenarioCollection.SetSatellitePower(beidouTestSatelliteId0, new PowerLog(-127.7));
			gnssScenarioCollection[beidouTestSatelliteId0].IsSimulated = true;
			var beidouTestSatelliteId1 = new SpaceVehicleId(GnssStandard.Beidou, 7);
			gnssScenarioCollection.SetSatellitePower(beidouTestSatelliteId1, new PowerLog(-144));
			gnssScenarioCollection[beidouTestSatelliteId1].IsSimulated = true;

			// Scenario 1 is stored at index 0, and scenario 2 goes to index 1 below.
			settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);

			// Built the same way as the first scenario, but with other satellite numbers. The
			// BeiDou high power is -133.5 here, against -127.7 above.
			var gnssScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
			var gnssScenarioCollection2 = gnssScenario2.SatellitesCollection;
			gnssScenarioCollection2.DeactivateAllSatellites();
			var gpsTestSatelliteId02 = new SpaceVehicleId(GnssStandard.Gps, 1);
			gnssScenarioCollection2.SetSatellitePower(gpsTestSatelliteId02, new PowerLog(-128.2));
			gnssScenarioCollection2[gpsTestSatelliteId02].IsSimulated = true;

			var gpsTestSatelliteId12 = new SpaceVehicleId(GnssStandard.Gps, 8);
			gnssScenarioCollection2.SetSatellitePower(gpsTestSatelliteId12, new PowerLog(-146));
			gnssScenarioCollection2[gpsTestSatelliteId12].IsSimulated = true;

			var gloassTestSatelliteId02 = new SpaceVehicleId(GnssStandard.Glonass, 10);
			gnssScenarioCollection2.SetSatellitePower(gloassTestSatelliteId02, new PowerLog(-130.7));
			gnssScenarioCollection2[gloassTestSatelliteId02].IsSimulated = true;

			var gloassTestSatelliteId12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			gnssScenarioCollection2.SetSatellitePower(gloassTestSatelliteId12, new PowerLog(-146));
			gnssScenarioCollection2[gloassTestSatelliteId12].IsSimulated = true;

			var beidouTestSatelliteId02 = new SpaceVehicleId(GnssStandard.Beidou, 25);
			gnssScenarioCollection2.SetSatellitePower(beidouTestSatelliteId02, new PowerLog(-133.5));
			gnssScenarioCollection2[beidouTestSatelliteId02].IsSimulated = true;
			var beidouTestSatelliteId12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
			gnssScenarioCollection2.SetSatellitePower(beidouTestSatelliteId12, new PowerLog(-144));
			gnssScenarioCollection2[beidouTestSatelliteId12].IsSimulated = true;

			settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

			// Index 1 makes the second scenario active, so gnssActiveScenario and the start times
			// derived from it come from scenario 2.
			settings.LbsSettings.GnssSettings.ActiveScenario = 1;

			var gnssActiveScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
			settings.LbsSettings.GnssSettings.TestEnable = true;
			settings.LbsSettings.GnssSettings.TestType = GnssTestType.FourDim;
			settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssActiveScenario.NominalStartTime;
			// Gives the seconds into the day from the GPS time of week. For example, 200000 s of
			// the week gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
			settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssActiveScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
			// The reference position comes from scenario 0, not from the active scenario 1.
			settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			// Horizontal accuracy and response time are the values requested in the LPP QoS; the
			// limits below are checked against them.
			settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

			settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.MobileOriginated;
			settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PositioningSession;
			settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			// Sigma evaluation is off, so the SigmaLimitsHorizontalAccuracy entries below are
			// supplied but not selected for evaluation here.
			settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Altitudes range from 0 to 500 m, and the location may be offset by at most 3000 m
			// from the reference position.
			settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
			settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
			settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

			settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A4_11;
			// The response limit of 20.3 s is a little above the requested 20 s response time.
			// Residual checks are effectively off: no residuals are required and both residual
			// bounds are null.
			settings.LbsbsLimitsSettings =
				new LbsLimitsContainer()
				{
					ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
					HorizontalAccuracy = Length.FromMeters(101.3),
					MinimumNumberOfResiduals = 0,
					MaximumResidual = null,
					MinimumResidual = null,
					SigmaLimitsHorizontalAccuracy =
					new List<SigmaXitem>
					{
	new SigmaXitem(XSigma.SigmaVertical,50, 67),
	new SigmaXitem(XSigma.SigmaVertical,100, 95)
					},
					NumberOfIterations = 0
				};
			// Called last, after every LBS field above has been assigned.
			settings.LbsSettings.InitializeDefaultContianer();
		}
	}
}
