/*
 * Defines an A-GNSS nominal accuracy signaling test that runs over EN-DC, with one LTE cell and
 * one FR2 NR cell, on the control plane with LPP. The constructor fills Metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols the test plan editor offers. InitializeSettings fills the inherited Settings object
 * with cell, network, subtest, LBS and limit values, two GNSS scenarios and their satellites, and
 * ends by handing LbsSettings to LbsContainerGnssSupport.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	/// <summary>
	/// TS 37.571.1 - Chapter 13.3.12: A-GPS & AGAL & AGLO Nominal Accuracy EN-DC Fr2 CPlane
	/// </summary>
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_12 : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC212_Ts37_571_13_3_12()
		{
			// The same GUID is both the test case identity and the key for the release visibility
			// lookup below, so the two always agree.
			var testcaseId = new Guid("82C309E0-8D1A-41F8-A239-07F1206A02AA");

			// Parsing with SemVersionStyles.Strict throws if the build's version string is not a
			// strict semantic version. RuntimeInfo declares 40 minutes plus or minus 5.
			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.3-12",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGAL & AGLO Nominal Accuracy EN-DC Fr2 CPlane",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC212,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
				RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// A null configurator fails here, before any editor setup has run.
			if (configurator is null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// Two cells split into one LTE and one NR cell. The LTE cell is index 0 and the NR
			// cell index 1, matching the order of Settings.CellSettings in InitializeSettings.
			var cellScenario = configurator.SetupCellScenario(numberOfCells: 2)
											.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
			cellScenario.SetupLteCell(cellIndex: 0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// Only FR2 bands stay selectable, and NrBand.None is excluded explicitly.
			cellScenario.SetupNrCell(cellIndex: 1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
											   .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

			// R&D options apply only when GetRnDAvailabilityForTestCase returns true: all
			// bandwidths and low, mid and high channel types for both cells.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellScenario.SetupLteCell(0).Rnd
										    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
				cellScenario.SetupNrCell(1).Rnd
										   .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			// Four environmental conditions pass the filter: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
						.Rnd.All();

			// Only GnssAssistedA and GnssAssistedS are offered.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x is GnssPositioningMethod.GnssAssistedA || x is GnssPositioningMethod.GnssAssistedS)
						.Rnd.All();

			// LPP is the only protocol in both the normal filter and the Rnd filter.
			configurator.EnumLoop<SignalingProtocolType>()
						.Filter(x => x is SignalingProtocolType.Lpp)
						.Rnd.Filter(x => x is SignalingProtocolType.Lpp);
		}

		protected override void InitializeSettings()
		{
			// The entries must stay LTE first, then NR, to line up with cell indices 0 and 1. Both
			// cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
			// downlink.
			Settings.CellSettings = new ICellSettingsCommon[]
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

			// Option3 is the EN-DC deployment that the cell setup above expects.
			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};

			// One subtest with one 60-second time step.
			Settings.SubTests = new[]
			{
				new SubTestContainer
				{
					TimeSteps = new[]
					{
						new TimeStepSettings
						{
							// Cast throws InvalidCastException if any cell settings entry is not a
							// TimeStepCellSettings.
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						},
					},
				},
			};

			// The zero reference location is replaced further down by scenario 0's default
			// reference position.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
				SignalingTransport = SignalingTransportMethod.ControlPlane,
				AngleFormat = PositionAngleFormat.NDegreeNMinuteNSecond,
			};

			var gnssScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
			var satCol1 = gnssScenario1.SatellitesCollection;

			// All satellites are switched off first, so only the six configured below take part.
			// Each one needs both a power and IsSimulated set: GPS at -128.5, Galileo at -127 and
			// GLONASS at -131.
			satCol1.DeactivateAllSatellites();
			var gpsSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 20);
			satCol1.SetSatellitePower(gpsSatellite1, new PowerLog(-128.5));
			satCol1[gpsSatellite1].IsSimulated = true;

			var gpsSatellite2 = new SpaceVehicleId(GnssStandard.Gps, 32);
			satCol1.SetSatellitePower(gpsSatellite2, new PowerLog(-128.5));
			satCol1[gpsSatellite2].IsSimulated = true;

			var galileoSatellite1 = new SpaceVehicleId(GnssStandard.Galileo, 05);
			satCol1.SetSatellitePower(galileoSatellite1, new PowerLog(-127d));
			satCol1[galileoSatellite1].IsSimulated = true;

			var galileoSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 18);
			satCol1.SetSatellitePower(galileoSatellite2, new PowerLog(-127d));
			satCol1[galileoSatellite2].IsSimulated = true;

			var glonassSatellite1 = new SpaceVehicleId(GnssStandard.Glonass, 05);
			satCol1.SetSatellitePower(glonassSatellite1, new PowerLog(-131d));
			satCol1[glonassSatellite1].IsSimulated = true;

			var glonassSatellite2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satCol1.SetSatellitePower(glonassSatellite2, new PowerLog(-131d));
			satCol1[glonassSatellite2].IsSimulated = true;

			// Scenario 1 is stored at index 0.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

			// Same pattern as scenario 1 with other satellite IDs. GLONASS 20 appears in both
			// scenarios.
			var gnssScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
			var satCol2 = gnssScenario2.SatellitesCollection;

			satCol2.DeactivateAllSatellites();
			var gpsSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 01);
			satCol2.SetSatellitePower(gpsSatellite3, new PowerLog(-128.5));
			satCol2[gpsSatellite3].IsSimulated = true;

			var gpsSatellite4 = new SpaceVehicleId(GnssStandard.Gps, 08);
			satCol2.SetSatellitePower(gpsSatellite4, new PowerLog(-128.5));
			satCol2[gpsSatellite4].IsSimulated = true;

			var galileoSatellite3 = new SpaceVehicleId(GnssStandard.Galileo, 26);
			satCol2.SetSatellitePower(galileoSatellite3, new PowerLog(-127d));
			satCol2[galileoSatellite3].IsSimulated = true;

			var galileoSatellite4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
			satCol2.SetSatellitePower(galileoSatellite4, new PowerLog(-127d));
			satCol2[galileoSatellite4].IsSimulated = true;

			var glonassSatellite3 = new SpaceVehicleId(GnssStandard.Glonass, 10);
			satCol2.SetSatellitePower(glonassSatellite3, new PowerLog(-131d));
			satCol2[glonassSatellite3].IsSimulated = true;

			var glonassSatellite4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satCol2.SetSatellitePower(glonassSatellite4, new PowerLog(-131d));
			satCol2[glonassSatellite4].IsSimulated = true;

			// Scenario 2 is stored at index 1.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

			// Index 1 makes scenario 2 active, and the start time settings come from it. The
			// reference location, however, is read from scenario 0.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var active = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Legacy;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = active.NominalStartTime;
			// This reduces the GPS time of week to seconds into the day. For example, 200000 s %
			// 86400 = 27200 s, which is 07:33:20.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(active.NominalStartTime.GpsTimeOfWeek % 86400);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// Allows up to 1.8 s time-of-day offset and a 120 s time jump.
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
			// The 20 s LPP QoS response time sits 0.3 s under the 20.3 s ResponseTimeLimit set
			// below.
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UeBasedA;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Random;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Altitude is bounded to 0–500 m, and random locations fall within 3000 m of the
			// reference position.
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NnNominalCase3;
			// The pass limits are 20.3 s response time and 16.3 m horizontal accuracy. No minimum
			// residual count is required, and neither residual bound is set.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(16.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
				{
					new SigmaXitem(XSigma.Sigma67, 50, 67),
					new SigmaXitem(XSigma.Sigma67, 100, 95),
				},
				NumberOfIterations = 0,
			};

			// Runs last, after every LbsSettings value above has been assigned.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}
}
