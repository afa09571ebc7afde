/*
 * Defines one LBS GNSS signaling testcase that runs on an EN-DC cell pair of one LTE cell and one
 * NR cell. The constructor fills fixed metadata. ConfigureTestplanEditor tells the testplan editor
 * which bands, bandwidths, environmental conditions, positioning methods and signaling protocols
 * can be picked. InitializeSettings fills the inherited Settings object with cell powers, a single
 * 60 s time step, two GNSS scenarios of three GPS and three Beidou satellites each, time
 * assistance and measurement parameters, and pass limits. The two overrides share only inherited
 * members, so they can run in either order.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	using System;
	using System.Linq;
	using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
	using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
	using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
	using VelreFen.Contest.CmxPerf.Lbs.Common;
	using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
	using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
	using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
	using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
	using VelreFen.Contest.Technologies.Lbs;
	using VelreFen.Contest.Technologies.Nr;
	using VelreFen.Contest.CommonTypes;
	using VelreFen.Contest.CommonTypes.Enumerations;

	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_10_UPL : LbsGnssSignalingTestcaseBase
	{
		/// <summary>
		/// The same guid is used both as TestcaseId and as the key for
		/// ReleaseDefinition.IsInRelease, so changing it changes visibility too. The version is
		/// parsed from GitVersionInformation.SemVer in strict style, so a string that is not strict
		/// semver makes the constructor throw.
		/// </summary>
		public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_10_UPL()
		{
			var guid = new Guid("05E49C5A-0F5B-4A63-82D3-FB3C36FFC9EA");
			this.Metadata = new TestMetadata
			{
				TestcaseNumber = "13.2.1-10_UPL",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
				TestcaseId = guid,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC112,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(guid),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails at once with ArgumentNullException instead of a NullReferenceException inside
			// the setup chain below.
			if (configurator is null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}

			// The cast throws InvalidCastException if SetupCellScenario(2) returns something that
			// does not implement ICellScenarioCarrierAggregationEndc.
			var cellScenario = (ICellScenarioCarrierAggregationEndc)configurator.SetupCellScenario(2);
			var filter = cellScenario.SetupEnDc(1, 1);

			filter
				.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// The NR cell at index 1 keeps only bands that are in NrBandExtensions.EnumValuesFr1
			// and are not NrBand.None; the LTE cell at index 0 gets no band filter.
			filter
				.SetupNrCell(1)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// Extra choices for all bandwidths and low, mid and high channels are offered only
			// when the R&D provider reports availability; otherwise the editor keeps the defaults
			// set above.
			var rndAvailable = this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase();

			if (rndAvailable)
			{
				filter
					.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
				filter
					.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			var loopEnvCond = configurator.EnumLoop<EnvironmentalCondition>();
			// Of all EnvironmentalCondition values, only Nn, Ll, Ln and Lh stay selectable, and
			// Rnd.All() is applied to that filtered loop.
			var loopEnvCondOpen = loopEnvCond.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh);
			var rndOpen = loopEnvCondOpen.Rnd;
			rndOpen.All();

			var assistTypes = configurator.EnumLoop<GnssPositioningMethod>();
			// Only the UE-assisted and UE-based positioning methods are offered.
			var assistTypesFilter = assistTypes.Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased);
			var rndAssistTypes = assistTypesFilter.Rnd;
			rndAssistTypes.All();

			var sigProtTypes = configurator.EnumLoop<SignalingProtocolType>();
			var sigProtTypesFilter = sigProtTypes.Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr);
			var rndSigProtTypes = sigProtTypesFilter.Rnd;
			rndSigProtTypes.Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr);
		}

		protected override void InitializeSettings()
		{
			var setting = this.Settings;
			// The LTE cell is listed first and the NR cell second, the same order as the indices 0
			// and 1 used in ConfigureTestplanEditor. Both use SISO, no noise, and a downlink power
			// that is the negated result of DoubleExtensions.dBm(85).
			setting.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -DoubleExtensions.dBm(85),
				},
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -DoubleExtensions.dBm(85),
				},
			};
			setting.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};
			setting.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new TimeStepSettings[]
					{
						new()
						{
							// A single time step with a 60 s timeout. Cast<TimeStepCellSettings>
							// throws InvalidCastException when enumerated if either cell entry is
							// not a TimeStepCellSettings.
							Timeout = TimeSpan.FromSeconds(60),
							Cells = setting.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						}
					},
				}
			};
			// ReferenceLocation starts at latitude 0, longitude 0, length 0 and is replaced
			// further down by the default reference position of scenario 0.
			setting.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.Tcp,
				AngleFormat = PositionAngleFormat.DecimalDegree,
			};
			// The satellite edits act on the object returned by CreateWriteableCopy, not on the
			// static GnssTestScenario member.
			var gpsSingleSatEutraPerfTestScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
			var collection = gpsSingleSatEutraPerfTestScenario1.SatellitesCollection;
			// Deactivating everything first leaves only the six satellites set below: GPS 20 at
			// -141, GPS 28 and 32 at -146, Beidou 1 at -139, Beidou 7 and 21 at -144, each marked
			// as simulated.
			collection.DeactivateAllSatellites();
			var gpsPrn20 = new SpaceVehicleId(GnssStandard.Gps, 20);
			collection.SetSatellitePower(gpsPrn20, new PowerLog(-141)); collection[gpsPrn20].IsSimulated = true;
			var gpsPrn28 = new SpaceVehicleId(GnssStandard.Gps, 28);
			collection.SetSatellitePower(gpsPrn28, new PowerLog(-146)); collection[gpsPrn28].IsSimulated = true;
			var gpsPrn32 = new SpaceVehicleId(GnssStandard.Gps, 32);
			collection.SetSatellitePower(gpsPrn32, new PowerLog(-146)); collection[gpsPrn32].IsSimulated = true;
			var beidouSvid1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
			collection.SetSatellitePower(beidouSvid1, new PowerLog(-139)); collection[beidouSvid1].IsSimulated = true;
			var beidouSvid7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
			collection.SetSatellitePower(beidouSvid7, new PowerLog(-144)); collection[beidouSvid7].IsSimulated = true;
			var beidouSvid21 = new SpaceVehicleId(GnssStandard.Beidou, 21);
			collection.SetSatellitePower(beidouSvid21, new PowerLog(-144)); collection[beidouSvid21].IsSimulated = true;
			setting.LbsSettings.GnssSettings.InsertTestScenario(0, gpsSingleSatEutraPerfTestScenario1);
			var gpsSingleSatEutraPerfTestScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
			var collection2 = gpsSingleSatEutraPerfTestScenario2.SatellitesCollection;
			// The second scenario follows the same pattern: GPS 1 at -141, GPS 8 and 26 at -146,
			// and Beidou 15, 25 and 27 at -144.
			collection2.DeactivateAllSatellites();
			var gpsPrn1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			collection2.SetSatellitePower(gpsPrn1, new PowerLog(-141)); collection2[gpsPrn1].IsSimulated = true;
			var gpsPrn8 = new SpaceVehicleId(GnssStandard.Gps, 8);
			collection2.SetSatellitePower(gpsPrn8, new PowerLog(-146)); collection2[gpsPrn8].IsSimulated = true;
			var gpsPrn26 = new SpaceVehicleId(GnssStandard.Gps, 26);
			collection2.SetSatellitePower(gpsPrn26, new PowerLog(-146)); collection2[gpsPrn26].IsSimulated = true;
			var beidouSvid15 = new SpaceVehicleId(GnssStandard.Beidou, 15);
			collection2.SetSatellitePower(beidouSvid15, new PowerLog(-144)); collection2[beidouSvid15].IsSimulated = true;
			var beidouSvid25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
			collection2.SetSatellitePower(beidouSvid25, new PowerLog(-144)); collection2[beidouSvid25].IsSimulated = true;
			var beidouSvid27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
			collection2.SetSatellitePower(beidouSvid27, new PowerLog(-144)); collection2[beidouSvid27].IsSimulated = true;
			setting.LbsSettings.GnssSettings.InsertTestScenario(1, gpsSingleSatEutraPerfTestScenario2);
			// ActiveScenario is set to 1, the index the second scenario was inserted at. The start
			// time and time of day below are read from that active scenario.
			setting.LbsSettings.GnssSettings.ActiveScenario = 1;
			var activeGnssScenario = setting.LbsSettings.GnssSettings.GetActiveScenario();
			setting.LbsSettings.GnssSettings.TestEnable = true;
			setting.LbsSettings.GnssSettings.TestType = GnssTestType.Evaluation3GPP;
			setting.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario.NominalStartTime;
			// The time of day is the GPS time of week modulo one day. For example, a time of week
			// of 200000 s gives 200000 % 86400 = 27200 s, which is 07:33:20.
			setting.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			setting.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
			// The reference position is read from scenario 0 even though scenario 1 is the active
			// one.
			setting.LbsSettings.ReferenceLocation = setting.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			setting.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			setting.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			setting.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			// The response time requested in the LPP QoS IE is 20 s, while the limit set below
			// allows 20.3 s.
			setting.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			setting.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
			setting.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnModeChange;
			setting.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			setting.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			setting.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
			setting.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
			setting.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
			setting.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformance;
			// The sigma limits are filled in even though UseSigmaEvaluation is set to false above.
			// Residual checks are effectively off, with a minimum count of 0 and null bounds.
			setting.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new()
				{
					new SigmaXitem(XSigma.Pdf, 50, 67),
					new SigmaXitem(XSigma.Pdf, 100, 95),
				},
				NumberOfIterations = 0,
			};
			// Called last, after every LbsSettings field above has been assigned, so it sees the
			// final values.
			LbsContainerGnssSupport.InitializeDefaultContianer(setting.LbsSettings);
		}
	}
}
