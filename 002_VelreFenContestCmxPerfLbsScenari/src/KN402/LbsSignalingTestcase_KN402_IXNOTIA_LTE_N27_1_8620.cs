/*
 * Defines a location-based-services signaling test case for an EN-DC setup with one LTE cell on
 * band 12 and one NR cell on band n2. ConfigureTestplanEditor narrows the test plan to that cell
 * pair and to one environmental condition, positioning method and signaling protocol.
 * InitializeSettings builds the default cells, network option, one time step, two GNSS scenarios
 * with eight GPS satellites each, and the measurement and limit values. RunPreamble does common
 * setup and attach. RunProcedure then hangs up the active emergency call, places a second one and
 * reports a pass. RunPostamble cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.Helper;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Logging = VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
	/// <summary>
	/// Test case registered for the KN402 product with emergency calling enabled in its settings.
	/// </summary>
	public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620 : LbsSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620()
		{
			// This fixed id identifies the test case and is also passed to
			// ReleaseDefinition.IsInRelease to decide visibility.
			var testcaseId = new Guid("FF33F4E2-C901-4A8D-BA45-1B9D21D94A70");
			// The version is parsed from the build's semantic version in strict style, so a
			// version string that is not strict semver makes the constructor throw.
			Metadata = new TestMetadata
			{
				TestcaseNumber = "LTE-N27-1-8620",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "911 Call, Answer, UE Release followed by 2nd 911 Call LTE Band 12 and Band n2",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KN402,
				SpecificationData = Specifications.IXNOTIA_10776,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(1)),
				IsVisibleWhenLicenseMissing = false
			};
			StatisticalEvaluationReqiured = false;
		}

		public override ITestMetadata Metadata { get; set; }

		/// <summary>
		/// Restricts the test plan choices; a null configurator is rejected before any setup call
		/// is made.
		/// </summary>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			if (configurator == null)
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");

			// Two cells; EN-DC pairs one LTE cell with one NR cell.
			var cellScenario = configurator.SetupCellScenario(2)
				.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
			// Cell index 0 is the LTE cell and index 1 the NR cell, matching the order of
			// Settings.CellSettings built in InitializeSettings.
			cellScenario.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider())
				.FilterBands(x => x == LteBand.Fdd12);
			// The NR cell is fixed at 10 MHz as both set and preferred or maximum bandwidth, and
			// only band n2 passes the filter.
			cellScenario.SetupNrCell(1)
				.SetBandwidth(NrChannelBandwidth.MHz10)
				.SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
				.FilterBands(x => x == NrBand.N2);

			// In R&D builds both cells allow every bandwidth and low, mid and high channels, but
			// the band filters stay the same, so only the LTE band 12 and NR n2 pair is offered.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd12);

				cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N2);
			}
			// Each enum loop is filtered to a single value, so every generated plan uses the Nn
			// condition, E-911 positioning and control-plane LPP.
			configurator
				.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
			configurator
				.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.E_911).Rnd.All();
			configurator
				.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.ControlPlaneLpp)
					.Rnd.Filter(x => x == SignalingProtocolType.ControlPlaneLpp);
		}
		/// <summary>
		/// Returns Passed with an empty observation without sending any signaling.
		/// </summary>
		public override LbsVerdict RunProtocolProcedure(out string observarion)
		{
			string procedureStatus = string.Empty;
			LbsVerdict procedureResult = LbsVerdict.Passed;
			observarion = procedureStatus;
			return procedureResult;
		}

		/// <summary>
		/// Runs after the preamble, while the first emergency call is up, as the opening log line
		/// states.
		/// </summary>
		protected override void RunProcedure(out IIterationResult measurementResult)
		{
			Logging::DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");

			// The MMF rule is activated and the ESM deactivate-bearer error handler is detached
			// before the hangup, so a bearer deactivation that follows the dropped call does not
			// reach that handler.
			RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
			RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;

			// Each DispatcherSleep(5000) waits 5000 ms, which is the 5 seconds the log messages
			// announce.
			RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
			// ATH is sent with an unbounded timeout and an operator prompt, so this step waits
			// until the hangup is confirmed.
			RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
			Logging::DslReport.Information("Drop the call");

			// Pause between the dropped call and the second call setup.
			RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

			Logging::DslReport.Information("Initiating 2nd step. Dial yet another E911 call");
			// A new MO IMS call setup on the same service provider places the second emergency
			// call.
			var callSetupRequest = new ImsMoCallSetup(RatSignaling.CommonServiceProvider);
			callSetupRequest.EstablishImsMoCall(1);
			Logging::DslReport.Information("Waiting for 5 seconds");

			RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
			// The iteration result is fixed as NoIssuesFound and pass, so no value from either
			// call is evaluated here.
			measurementResult = new IterationResult(LbsServerIterationStatus.NoIssuesFound, true, "Pass");
		}


		/// <summary>
		/// Setup runs before attach; InRecoveryMode is passed through so common setup can run in
		/// recovery.
		/// </summary>
		protected override void RunPreamble()
		{
			Logging::DslTrace.Debug($"Inside {nameof(RunPreamble)}", nameof(RunPreamble));
			RatSignaling.PerformCommonSetup(InRecoveryMode);
			RatSignaling.PerformAttach();
			// Events are dispatched with a zero timeout and a stop condition that never returns
			// true, so the zero timeout alone ends the call.
			RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
		}

		protected override void RunPostamble()
		{
			Logging::DslTrace.Debug($"Inside {nameof(RunPostamble)}", nameof(RunPostamble));
			RatSignaling.TestCleanUp();
		}

		/// <summary>
		/// Builds the default settings: cells, network option, one subtest, two GNSS scenarios,
		/// measurement parameters and limits.
		/// </summary>
		protected override void InitializeSettings()
		{
			//Network Settings
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings
				{
					// Both cells use PCI 0, SISO on uplink and downlink, no noise and -85 dBm
					// downlink power.
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm()
				}, new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm()
				}
			};
			// Deployment option 3 is the EN-DC non-standalone mode that matches the LTE plus NR
			// pairing set in ConfigureTestplanEditor.
			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false
			};

			//LBS Settings
			Settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					// One subtest with one 60 s time step; the LINQ Cast throws
					// InvalidCastException if a cell settings entry cannot be cast to
					// TimeStepCellSettings.
					TimeSteps = new[]
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					},
				},
			};

			// The zero reference location is a starting value; it is replaced by scenario 0's
			// default reference position further down.
			Settings.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
				SignalingTransport = SignalingTransportMethod.CPlane,
				AngleFormat = PositionAngleFormat.SecondsHorizontal,
			};

			// The predefined scenario is used through a writeable copy, and all its satellites are
			// deactivated first so only the eight listed GPS vehicles take part.
			var testcase7_2_16Sc1_Subtest1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
			var satellitestcase7_2_16Sc1 = testcase7_2_16Sc1_Subtest1.SatellitesCollection;

			satellitestcase7_2_16Sc1.DeactivateAllSatellites();

			// Activate and simulate the satellites with the right power
			var gps1_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			// Each satellite gets -130 on the PowerLog scale and is marked simulated; scenario 1
			// uses GPS 1, 4, 11, 17, 19, 20, 23 and 28.
			satellitestcase7_2_16Sc1.SetSatellitePower(gps1_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps1_7_2_16Sc1].IsSimulated = true;

			var gps4_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 4);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps4_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps4_7_2_16Sc1].IsSimulated = true;

			var gps11_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 11);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps11_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps11_7_2_16Sc1].IsSimulated = true;

			var gps17_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps17_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps17_7_2_16Sc1].IsSimulated = true;

			var gps19_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 19);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps19_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps19_7_2_16Sc1].IsSimulated = true;

			var gps20_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 20);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps20_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps20_7_2_16Sc1].IsSimulated = true;

			var gps23_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 23);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps23_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps23_7_2_16Sc1].IsSimulated = true;

			var gps28_7_2_16Sc1 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satellitestcase7_2_16Sc1.SetSatellitePower(gps28_7_2_16Sc1, new PowerLog(-130));
			satellitestcase7_2_16Sc1[gps28_7_2_16Sc1].IsSimulated = true;

			// Scenario 1 goes to index 0 and scenario 2 to index 1; ActiveScenario and
			// GetTestScenario below rely on these positions.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testcase7_2_16Sc1_Subtest1);


			// Second scenario built the same way, with GPS 1, 7, 8, 15, 17, 26, 27 and 28 at the
			// same power.
			var testcase7_2_16Sc2_Subtest1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
			var satellitestcase7_2_16Sc2 = testcase7_2_16Sc2_Subtest1.SatellitesCollection;

			satellitestcase7_2_16Sc2.DeactivateAllSatellites();

			// Activate and simulate the satellites with the right power
			var gps1_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps1_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps1_7_2_16Sc2].IsSimulated = true;

			var gps7_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 7);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps7_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps7_7_2_16Sc2].IsSimulated = true;

			var gps8_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps8_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps8_7_2_16Sc2].IsSimulated = true;

			var gps15_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 15);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps15_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps15_7_2_16Sc2].IsSimulated = true;

			var gps17_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps17_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps17_7_2_16Sc2].IsSimulated = true;

			var gps26_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 26);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps26_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps26_7_2_16Sc2].IsSimulated = true;

			var gps27_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 27);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps27_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps27_7_2_16Sc2].IsSimulated = true;

			var gps28_7_2_16Sc2 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satellitestcase7_2_16Sc2.SetSatellitePower(gps28_7_2_16Sc2, new PowerLog(-130));
			satellitestcase7_2_16Sc2[gps28_7_2_16Sc2].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testcase7_2_16Sc2_Subtest1);

			Settings.Common.UseEmergencyCall = true;
			Settings.Common.IsEmergencyCallMandatory = true;
			// Index 1 selects the second scenario; GetActiveScenario must run after this
			// assignment so the timing values below come from that scenario.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// Seconds of GPS time of week modulo 86400 give the time of day; for example a time of
			// week of 100000 s gives 13600 s, which is 03:46:40.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds((activeScenario.NominalStartTime.GpsTimeOfWeek % 86400));
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
			// The reference location is taken from scenario 0, while the active scenario is index
			// 1.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

			//EDIT Test parameters
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			// Time-of-day assistance may be off by at most 1800 ms, and the time jump is 120 s.
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			//ProtocolRelatedParameters
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
			// The LPP QoS asks for 10 m horizontal accuracy within 20 s, and the limits below
			// allow 20.3 s and 31.3 m.
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TotType;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryGpsMeasurement;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			// Random positions lie within 3000 m of the reference position, between 0 and 500 m
			// above sea level.
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Autonomous;
			// Residual limits are left at zero and default lengths, and the iteration count is 0
			// in the defaults.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(31.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = default(Length),
				MinimumResidual = default(Length),
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
					{new SigmaXitem(XSigma.OneSigma, 50.0, 67.0), new SigmaXitem(XSigma.OneSigma, 100.0, 95.0)},
				NumberOfIterations = 0,
			};
			// Runs last, after every LbsSettings field above has been set.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}
}
