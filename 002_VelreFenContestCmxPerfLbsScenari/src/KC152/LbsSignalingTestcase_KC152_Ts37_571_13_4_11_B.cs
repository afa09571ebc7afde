/*
 * Defines one NR standalone signaling test case with assisted GPS, GLONASS and BeiDou positioning
 * over the control plane. The constructor fills the metadata that identifies and shows the case.
 * ConfigureTestplanEditor narrows what the test plan editor offers: bands, environmental
 * conditions, positioning methods and protocol. InitializeSettings builds the cell, network,
 * sub-test, GNSS scenario, measurement and limit settings on the inherited Settings object,
 * setting each part before the parts that read it.
 */
using Gnss = VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Nr;
using System;
using System.Linq;
using Semver;
using static VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_11_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC152_Ts37_571_13_4_11_B()
		{
			// This one id feeds both TestcaseId and the release lookup for IsVisible, so changing
			// it changes identity and visibility together.
			var id = new Guid("E98AFD4F-4A98-42B7-B3DF-9E17D1B2FCBC");
			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.4-11_B",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & A-GLO & A-BDS Dynamic Range SA FR1 Cplane",
				TestcaseId = id,
				RadioAccessTechnologies = "Nr",
				RsProductInformation = Products.KC152,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(id),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Stops a null configurator before any editor setup is attempted.
			if (configurator is null)
			{
				throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}

			// Sets up one cell scenario, and the single NR cell below belongs to it.
			var cellScenarioConfigurator = configurator.SetupCellScenario(1);
			// Only FR1 bands are offered; NrBand.None is excluded explicitly even if the FR1 list
			// contains it.
			cellScenarioConfigurator.SetupNrCell().SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// Only when R&D availability is reported are all bandwidths and low, mid and high
			// channel types enabled for the cell.
			if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellScenarioConfigurator.SetupNrCell().Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}
			// Four environmental conditions are offered, and the R&D variant selects all of them.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
				|| x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
			
			// Both UE-assisted and UE-based positioning are offered, and all are selected in the
			// R&D variant.
			configurator.EnumLoop<Gnss.GnssPositioningMethod>().Filter(x => x == Gnss.GnssPositioningMethod.UeAssisted || x == Gnss.GnssPositioningMethod.UeBased).Rnd.All();

			// LPP is the only protocol in both the normal filter and the R&D filter, so no other
			// protocol can be chosen.
			configurator.EnumLoop<Gnss.SignalingProtocolType>().Filter(x => x ==  Gnss.SignalingProtocolType.Lpp).Rnd.Filter(y => y == Gnss.SignalingProtocolType.Lpp);
		}

		protected override void InitializeSettings()
		{
			var lbsConfig = Settings;
			// A single NR cell with SISO in both directions, noise disabled and a downlink power
			// of -85 dBm.
			lbsConfig.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm(),
				},
			};
			lbsConfig.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false,
			};
			
			lbsConfig.SubTests = new SubTestContainer[]
			{
				new SubTestContainer()
				{
					// One 60-second time step reuses the cell settings. This must follow the
					// CellSettings assignment, and Cast throws InvalidCastException when the array
					// is enumerated if an element is not a TimeStepCellSettings.
					TimeSteps = new []{ new TimeStepSettings{ Timeout = TimeSpan.FromSeconds(60), Cells = lbsConfig.CellSettings.Cast<TimeStepCellSettings>().ToArray()} },
				},
			};

			lbsConfig.LbsSettings = new Gnss.LbsSettingsContainer()
			{
				ReferenceLocation = new Gnss.LocationSpherical(0, 0, DoubleExtensions.Meters(0)),
				SignalingTransport = Gnss.SignalingTransportMethod.ControlPlane,
				AngleFormat = Gnss.PositionAngleFormat.D,
			};

			// Satellites are edited on the copy returned by CreateWriteableCopy, not on the static
			// scenario object.
			var scenario1 = (Gnss.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
			var satellites = scenario1.SatellitesCollection;
			// After every satellite is deactivated, exactly six are re-enabled: two per
			// constellation, each given an explicit power and marked simulated.
			satellites.DeactivateAllSatellites();

			var gpsSv20 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Gps, 20);
			satellites.SetSatellitePower(gpsSv20, -128.2.dBm());
			satellites[gpsSv20].IsSimulated = true;

			var gpsSv32 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Gps, 32);
			satellites.SetSatellitePower(gpsSv32, -146.0.dBm());
			satellites[gpsSv32].IsSimulated = true;

			var gloSv5 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Glonass, 5);
			satellites.SetSatellitePower(gloSv5, -130.7.dBm());
			satellites[gloSv5].IsSimulated = true;

			var gloSv20 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Glonass, 20);
			satellites.SetSatellitePower(gloSv20, -146.0.dBm());
			satellites[gloSv20].IsSimulated = true;

			var beidouSv1 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Beidou, 1);
			satellites.SetSatellitePower(beidouSv1, -127.7.dBm());
			satellites[beidouSv1].IsSimulated = true;

			var beidouSv7 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Beidou, 7);
			satellites.SetSatellitePower(beidouSv7, -144.0.dBm());
			satellites[beidouSv7].IsSimulated = true;
			// The first scenario goes in at index 0.
			lbsConfig.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

			// Same pattern for the second scenario with different vehicles; the gloSv20 variable
			// is reused and set again.
			var scenario2 = (Gnss.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
			satellites = scenario2.SatellitesCollection;
			satellites.DeactivateAllSatellites();

			var gpsSv1 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Gps, 1);
			satellites.SetSatellitePower(gpsSv1, -128.2.dBm());
			satellites[gpsSv1].IsSimulated = true;

			var gpsSv8 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Gps, 8);
			satellites.SetSatellitePower(gpsSv8, -146.0.dBm());
			satellites[gpsSv8].IsSimulated = true;

			var gloSv10 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Glonass, 10);
			satellites.SetSatellitePower(gloSv10, -130.7.dBm());
			satellites[gloSv10].IsSimulated = true;

			gloSv20 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Glonass, 20);
			satellites.SetSatellitePower(gloSv20, -146.0.dBm());
			satellites[gloSv20].IsSimulated = true;

			var beidouSv25 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Beidou, 25);
			satellites.SetSatellitePower(beidouSv25, -133.5.dBm());
			satellites[beidouSv25].IsSimulated = true;

			var beidouSv27 = new Gnss.SpaceVehicleId(Gnss.GnssStandard.Beidou, 27);
			satellites.SetSatellitePower(beidouSv27, -144.0.dBm());
			satellites[beidouSv27].IsSimulated = true;

			// The second scenario goes in at index 1.
			lbsConfig.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

			// Index 1 makes scenario2 active, so the timing values read through testScenario come
			// from scenario2.
			lbsConfig.LbsSettings.GnssSettings.ActiveScenario = 1;
			var testScenario = lbsConfig.LbsSettings.GnssSettings.GetActiveScenario();
			lbsConfig.LbsSettings.GnssSettings.TestEnable = true;
			lbsConfig.LbsSettings.GnssSettings.TestType = Gnss.GnssTestType.Sensitivity;
			lbsConfig.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
			// Time of day is the scenario's GPS time of week reduced modulo DaySeconds. For
			// example, with DaySeconds of 86400, a time of week of 90000 s gives TimeSpan 3600 s.
			lbsConfig.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % Gnss.GnssTime.DaySeconds);
			lbsConfig.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// The reference location comes from scenario 0 by index, not from the active scenario
			// 1.
			lbsConfig.LbsSettings.ReferenceLocation = lbsConfig.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			lbsConfig.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			lbsConfig.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			lbsConfig.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			lbsConfig.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			lbsConfig.LbsSettings.MeasurementSettings.TimeAssistanceType = Gnss.GnssTimeAssistanceType.Utc;
			lbsConfig.LbsSettings.MeasurementSettings.SendEtcResetFrequency = Gnss.EtcResetSendingFrequencyType.OnceRepetitionLogQuery;
			lbsConfig.LbsSettings.MeasurementSettings.ReportingConfiguration = Gnss.LbsReportingConfiguration.SingleShot;
			lbsConfig.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			lbsConfig.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
			lbsConfig.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
			lbsConfig.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
			lbsConfig.LbsSettings.GnssSettings.TestCase3Gpp = Gnss.Gnss3GppTestCase.Option2;

			// Limits: a 20.3 s response time and 101.3 m horizontal accuracy; no residual bounds
			// are given and the minimum residual count is zero.
			lbsConfig.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Gnss.SigmaXitem>
					{new Gnss.SigmaXitem(
						Gnss.XSigma.PositionErrorInMeter, 50, 67),new Gnss.SigmaXitem(Gnss.XSigma.PositionErrorInMeter, 100, 95) },
				NumberOfIterations = 0,
			};
			// Runs last, after LbsSettings and its GNSS and measurement settings are filled in.
			lbsConfig.LbsSettings.InitializeDefaultContianer();
		}
	}
}
