/*
 * Defines one EN-DC GNSS signaling testcase, with one LTE cell and one NR cell limited to FR1
 * bands, as overrides of LbsGnssSignalingTestcaseBase. The constructor fills the metadata.
 * ConfigureTestplanEditor narrows the cell, environment, positioning and protocol choices that the
 * testplan editor offers. InitializeSettings builds the cell, network, sub-test, GNSS scenario,
 * measurement and limit settings. Inside InitializeSettings, the cell settings must exist before
 * the sub-test casts them, and both scenarios must be inserted before the active one is chosen and
 * read.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_11 : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC112_Ts37_571_13_4_11()
		{
			// The same Guid is both the TestcaseId and the key passed to
			// ReleaseDefinition.IsInRelease, so changing it changes the identity and the
			// visibility together.
			var testCaseId = new Guid("7DAE3907-D963-4F77-A33D-90E280494DB8");
			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.4-11",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGLO & A-BDS Dynamic Range EN-DC Fr1 CPlane",
				TestcaseId = testCaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC112,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails at once with the method name in the message, before any call is made on the
			// configurator.
			if (configurator is null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}

			// Cell index 0 is the LTE cell and index 1 is the NR cell, which matches the
			// LTE-then-NR order of CellSettings in InitializeSettings.
			var cellsConfigurator = configurator.SetupCellScenario(numberOfCells: 2)
				.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

			cellsConfigurator.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider());

			// NrBand.None is excluded explicitly, so it stays out of the offered bands even if
			// EnumValuesFr1 contains it.
			cellsConfigurator.SetupNrCell(1)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None); //This case will only apply to Fr1

			// Only when this check returns true do both cells get every bandwidth and the low, mid
			// and high channel types in the Rnd section; otherwise only the providers set above
			// apply.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellsConfigurator.SetupLteCell(0).Rnd
					.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.Nop();

				cellsConfigurator.SetupNrCell(1).Rnd
					.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.Nop();
			}

			// Keeps four conditions: Nn, Ll, Ln and Lh. The `or` pattern and the `||` form are
			// equivalent here, so the filter is a plain four-way membership test.
			configurator.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln || x is EnvironmentalCondition.Lh)
				.Rnd.All();

			// Keeps only the two positioning methods Standalone and Msassisted, for both the
			// normal and the Rnd selection.
			configurator.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x is GnssPositioningMethod.Standalone or GnssPositioningMethod.Msassisted)
				.Rnd.All();

			configurator.EnumLoop<SignalingProtocolType>()
	            .Filter(x => x is SignalingProtocolType.LPPa)
				.Rnd.Filter(x => x is SignalingProtocolType.LPPa); //2 MS assisted should be always LPPa
		}

		protected override void InitializeSettings()
		{
			// Short alias; every assignment below writes into the same Settings object.
			var s = Settings;

			// Both cells use physical cell id 0, SISO in both directions, -85 dBm downlink and no
			// noise, and they differ only in technology.
			s.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					DownlinkPower = -DoubleExtensions.dBm(85),
					NoiseEnabled = false
				},
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					DownlinkPower = -DoubleExtensions.dBm(85),
					NoiseEnabled = false
				}
			};

			s.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};

			// One sub-test with a single 60 s time step whose Cells are the CellSettings entries
			// cast to TimeStepCellSettings. CellSettings must therefore be assigned first, and any
			// entry that is not a TimeStepCellSettings makes ToArray throw InvalidCastException.
			s.SubTests = new[]
			{
				new SubTestContainer
				{
					TimeSteps = new[]
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};

			//------------------Initialise and set Gnss settings-----------------------
			s.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.Lppa,
				AngleFormat = PositionAngleFormat.Decimal
			};

			// Scenario 1 is edited through the object returned by CreateWriteableCopy and only
			// then inserted into the settings.
			var gnssScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

			SatelliteCollection satellitesInScenario1 = gnssScenario1.SatellitesCollection;

			// Starts with every satellite deactivated. Six vehicles are then given a power and
			// marked simulated: GPS 20 and 32, GLONASS 5 and 20, and BeiDou 1 and 7.
			satellitesInScenario1.DeactivateAllSatellites();

			var gpsSatellitePrn20Visible1 = new SpaceVehicleId(GnssStandard.Gps, 20);
			satellitesInScenario1.SetSatellitePower(gpsSatellitePrn20Visible1, new PowerLog(-128.2d));
			satellitesInScenario1[gpsSatellitePrn20Visible1].IsSimulated = true;

			var gpsSatellitePrn32Visible1 = new SpaceVehicleId(GnssStandard.Gps, 32);
			satellitesInScenario1.SetSatellitePower(gpsSatellitePrn32Visible1, new PowerLog(-146.0d));
			satellitesInScenario1[gpsSatellitePrn32Visible1].IsSimulated = true;

			var glonassSatellitePrn5Visible1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
			satellitesInScenario1.SetSatellitePower(glonassSatellitePrn5Visible1, new PowerLog(-130.7d));
			satellitesInScenario1[glonassSatellitePrn5Visible1].IsSimulated = true;

			var glonassSatellitePrn20NotVisibleButPredicted1 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satellitesInScenario1.SetSatellitePower(glonassSatellitePrn20NotVisibleButPredicted1, new PowerLog(-146.0d));
			satellitesInScenario1[glonassSatellitePrn20NotVisibleButPredicted1].IsSimulated = true;

			var bdsSatellitePrn1Visible1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
			satellitesInScenario1.SetSatellitePower(bdsSatellitePrn1Visible1, new PowerLog(-127.7d));
			satellitesInScenario1[bdsSatellitePrn1Visible1].IsSimulated = true;

			var bdsSatellitePrn7Visible1 = new SpaceVehicleId(GnssStandard.Beidou, 7);
			satellitesInScenario1.SetSatellitePower(bdsSatellitePrn7Visible1, new PowerLog(-144.0d));
			satellitesInScenario1[bdsSatellitePrn7Visible1].IsSimulated = true;

			// Scenario 1 goes to index 0 and scenario 2 to index 1, and ActiveScenario later
			// selects scenarios by these indices.
			s.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

			var gnssScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

			SatelliteCollection satellitesInScenario2 = gnssScenario2.SatellitesCollection;

			// Scenario 2 follows the same pattern with GPS 1 and 8, GLONASS 10 and 20, and BeiDou
			// 25 and 27. Unlike scenario 1, its second BeiDou vehicle uses -133.5 and not -127.7.
			satellitesInScenario2.DeactivateAllSatellites();

			var gpsSatellitePrn1Visible2 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satellitesInScenario2.SetSatellitePower(gpsSatellitePrn1Visible2, new PowerLog(-128.2d));
			satellitesInScenario2[gpsSatellitePrn1Visible2].IsSimulated = true;

			var gpsSatellitePrn8Invisible2 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satellitesInScenario2.SetSatellitePower(gpsSatellitePrn8Invisible2, new PowerLog(-146.0d));
			satellitesInScenario2[gpsSatellitePrn8Invisible2].IsSimulated = true;

			var glonassSatellitePrn10Visible2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
			satellitesInScenario2.SetSatellitePower(glonassSatellitePrn10Visible2, new PowerLog(-130.7d));
			satellitesInScenario2[glonassSatellitePrn10Visible2].IsSimulated = true;

			var glonassSatellitePrn20NotVisibleButPredicted2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satellitesInScenario2.SetSatellitePower(glonassSatellitePrn20NotVisibleButPredicted2, new PowerLog(-146.0d));
			satellitesInScenario2[glonassSatellitePrn20NotVisibleButPredicted2].IsSimulated = true;

			var bdsSatellitePrn25Visible2 = new SpaceVehicleId(GnssStandard.Beidou, 25);
			satellitesInScenario2.SetSatellitePower(bdsSatellitePrn25Visible2, new PowerLog(-133.5d));
			satellitesInScenario2[bdsSatellitePrn25Visible2].IsSimulated = true;

			var bdsSatellitePrn27Visible2 = new SpaceVehicleId(GnssStandard.Beidou, 27);
			satellitesInScenario2.SetSatellitePower(bdsSatellitePrn27Visible2, new PowerLog(-144.0d));
			satellitesInScenario2[bdsSatellitePrn27Visible2].IsSimulated = true;

			s.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

			// Index 1 makes the second scenario active, and selectedScenario supplies the start
			// date and time-of-day below.
			s.LbsSettings.GnssSettings.ActiveScenario = 1;
			var selectedScenario = s.LbsSettings.GnssSettings.GetActiveScenario();

			s.LbsSettings.GnssSettings.TestEnable = true;
			s.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

			s.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedScenario.NominalStartTime;

			// Keeps only the seconds within the current day of the GPS week. For example, a time
			// of week of 200000 s gives 200000 − 2·86400 = 27200 s, which is 07:33:20.
			s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
			s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

			// Replaces the zero location set in the container initializer. Note that it is taken
			// from scenario index 0, while the times above come from the active scenario at index
			// 1.
			s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

			// The requested QoS is 19 horizontal accuracy and a 20 s response time, set as a
			// single-shot report with full time assistance.
			s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Full;
			s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
			s.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

			// Sigma evaluation is switched off, even though SigmaLimitsHorizontalAccuracy is still
			// filled in the limits below.
			s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

			s.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
			s.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);

			// The position is allowed to vary from 0 to 500 m in altitude and up to 3000 m
			// horizontally from the reference position.
			s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
			s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case2Sec96;

			// The response-time limit of 20.3 s sits just above the 20 s QoS response time. No
			// minimum residual count and no iterations are set.
			s.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,//Derived limit
				MinimumResidual = null,//Derived Limit
				SigmaLimitsHorizontalAccuracy = new() { new SigmaXitem(XSigma.Sigma39, 50, 67), new SigmaXitem(XSigma.Sigma39, 100, 95) },
				NumberOfIterations = 0
			};

			// Receives the LbsSettings container last, after every field above has been assigned.
			LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
		}
	}
}
