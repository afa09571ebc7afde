/*
 * Sets up a GNSS positioning signaling test case on one NR FR1 cell. The constructor fills the
 * test metadata. ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and signaling protocols the test plan editor offers. InitializeSettings fills the
 * Settings container with the cell, network, subtest, satellite, measurement and limit values. It
 * builds two satellite scenarios the same way: it turns off every satellite, then simulates three
 * GPS and three Galileo vehicles, one per system at a higher power and two at -146 dBm/Hz.
 * Scenario 1 is made active, and its nominal start time drives the measurement date and time of
 * day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes.Enumerations;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_8_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC152_Ts37_571_13_4_8_B()
		{
			// One Guid serves as the TestcaseId and as the key for the release visibility check,
			// so the two always refer to the same test case.
			Guid testcaseGuid = new Guid("60CD82A2-86AC-466B-BBD1-7DB03FDCAB37");
			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.4-8_B",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & A-GAL Dynamic Range SA FR1 Cplane",
				TestcaseId = testcaseGuid,
				RadioAccessTechnologies = "Nr",
				RsProductInformation = Products.KC152,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator before any editor setup begins.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}


			// Creates a single cell scenario. Cell 0 offers only FR1 bands, and NrBand.None is
			// excluded even if it is in the FR1 list.
			var cell = configurator.SetupCellScenario(1);
			cell.SetupNrCell(cellIndex: 0)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// When R&D availability is reported, the same cell 0 also gets every bandwidth and
			// low, mid and high channel types.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cell.SetupNrCell(cellIndex: 0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}
			// Only the four conditions Nn, Ll, Ln and Lh pass the filter, so no other
			// environmental condition can be chosen.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

			// Both assisted and unassisted GNSS positioning are offered.
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.WithAssistanceData || x == GnssPositioningMethod.WithoutAssistanceData).Rnd.All();

			// LPP is the only protocol left, in both the normal filter and the Rnd filter.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
		}

		protected override void InitializeSettings()
		{
			// Local alias, so every change below goes to the shared Settings container.
			LbsConformanceContainer settings = Settings;

			// Exactly one NR cell: SISO in both directions, noise off, downlink at -85 dBm.
			settings.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.dBm()
				},
			};


			settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false
			};

			// One subtest with one 60 s time step. Cast requires every CellSettings entry to be a
			// TimeStepCellSettings, or ToArray throws InvalidCastException, so CellSettings must
			// be assigned before this point.
			settings.SubTests = new[]
			{
				new SubTestContainer
				{
					TimeSteps = new []
					{
						new TimeStepSettings()
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};
			// The origin reference location set here is a placeholder; it is overwritten below
			// with scenario 0's default reference position.
			settings.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(0.DegreesLatitude(), 0.DegreesLongitude(), 0.Meters()),
				SignalingTransport = SignalingTransportMethod.Rrc,
				AngleFormat = PositionAngleFormat.Decimal
			};

			// All satellite changes below go to the object returned by CreateWriteableCopy, and
			// that object is what gets inserted.
			var gnssSettings1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
			var satelliteCollection1 = gnssSettings1.SatellitesCollection;
			// Clearing every satellite first means that only the six vehicles set below are
			// simulated in this scenario.
			satelliteCollection1.DeactivateAllSatellites();
			var gpsSatelitte20 = new SpaceVehicleId(GnssStandard.Gps, 20);
			// For each vehicle, the power is set first and then IsSimulated is turned on. GPS 20
			// and Galileo 5 get the higher powers (-128.2 and -126.7 dBm/Hz); the rest get -146
			// dBm/Hz.
			satelliteCollection1.SetSatellitePower(gpsSatelitte20, ((double)-128.2).dBmPerHz());
			satelliteCollection1[gpsSatelitte20].IsSimulated = true;
			var gpsSatelitte28 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satelliteCollection1.SetSatellitePower(gpsSatelitte28, -146.dBmPerHz());
			satelliteCollection1[gpsSatelitte28].IsSimulated = true;
			var gpsSatelitte32 = new SpaceVehicleId(GnssStandard.Gps, 32);
			satelliteCollection1.SetSatellitePower(gpsSatelitte32, -146.dBmPerHz());
			satelliteCollection1[gpsSatelitte32].IsSimulated = true;
			var galSatelitte5 = new SpaceVehicleId(GnssStandard.Galileo, 5);
			satelliteCollection1.SetSatellitePower(galSatelitte5, ((double)-126.7).dBmPerHz());
			satelliteCollection1[galSatelitte5].IsSimulated = true;
			var galSatelitte11 = new SpaceVehicleId(GnssStandard.Galileo, 11);
			satelliteCollection1.SetSatellitePower(galSatelitte11, -146.dBmPerHz());
			satelliteCollection1[galSatelitte11].IsSimulated = true;
			var galSatelitte18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
			satelliteCollection1.SetSatellitePower(galSatelitte18, -146.dBmPerHz());
			satelliteCollection1[galSatelitte18].IsSimulated = true;
			// Scenario 1 goes in at index 0.
			settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssSettings1);

			// Scenario 2 follows the same pattern with different vehicle ids: GPS 1, 8, 26 and
			// Galileo 15, 26, 30.
			var gnssSettings2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
			var satelliteCollection2 = gnssSettings2.SatellitesCollection;
			satelliteCollection2.DeactivateAllSatellites();
			var gpsSatelitte1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satelliteCollection2.SetSatellitePower(gpsSatelitte1, ((double)-128.2).dBmPerHz());
			satelliteCollection2[gpsSatelitte1].IsSimulated = true;
			var gpsSatelitte8 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satelliteCollection2.SetSatellitePower(gpsSatelitte8, -146.dBmPerHz());
			satelliteCollection2[gpsSatelitte8].IsSimulated = true;
			var gpsSatelitte26 = new SpaceVehicleId(GnssStandard.Gps, 26);
			satelliteCollection2.SetSatellitePower(gpsSatelitte26, -146.dBmPerHz());
			satelliteCollection2[gpsSatelitte26].IsSimulated = true;
			var galSatelitte15 = new SpaceVehicleId(GnssStandard.Galileo, 15);
			satelliteCollection2.SetSatellitePower(galSatelitte15, ((double)-126.7).dBmPerHz());
			satelliteCollection2[galSatelitte15].IsSimulated = true;
			var galSatelitte26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
			satelliteCollection2.SetSatellitePower(galSatelitte26, -146.dBmPerHz());
			satelliteCollection2[galSatelitte26].IsSimulated = true;
			var galSatelitte30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
			satelliteCollection2.SetSatellitePower(galSatelitte30, -146.dBmPerHz());
			satelliteCollection2[galSatelitte30].IsSimulated = true;
			settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, testScenario: gnssSettings2);

			// Index 1 is where scenario 2 was inserted, so GetActiveScenario returns
			// gnssSettings2.
			settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

			settings.LbsSettings.GnssSettings.TestEnable = true;
			settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceSignalingTestcase;
			settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// GPS time of week modulo 86400 s gives the time into the current day; for example,
			// 100000 s becomes 13600 s, which is 03:46:40.
			settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// Takes scenario 0's default position, not the active scenario's, and replaces the
			// origin set earlier.
			settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			// The LPP QoS request asks for accuracy 19 and a 20 s response time; the matching
			// limits below allow 20.3 s and 101.3 m.
			settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AssistanceTime;
			settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EverySubTest;
			settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
			settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
			settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
			settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TS37_571_1_9_5_1;

			// With zero required residuals and null residual bounds, no residual check applies.
			// The sigma items are stored even though UseSigmaEvaluation was set to false above.
			settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Two, 50.0, 67.0), new SigmaXitem(XSigma.Two, 100.0, 95.0), },
				NumberOfIterations = 0
			};

			// Called last, once LbsSettings holds every value assigned above.
			LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
		}
	}
}
