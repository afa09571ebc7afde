/*
 * Defines one GNSS positioning signaling testcase that runs over a pair of cells, one LTE and one
 * NR, with user-plane transport. The constructor builds the metadata once. ConfigureTestplanEditor
 * declares the cell scenario, the allowed bands, and the loops over environmental condition,
 * positioning method and signaling protocol that the test plan editor offers. InitializeSettings
 * fills the inherited Settings object in a fixed order: cells, network, subtests, LBS settings,
 * two edited GNSS scenarios, measurement parameters and limits. It then hands the LBS settings to
 * LbsContainerGnssSupport as its final step.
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
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	/// <summary>
	/// Supplies its base class with metadata through the constructor and with the test plan and
	/// settings through the two overrides below.
	/// </summary>
	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_8_UPL : LbsGnssSignalingTestcaseBase
	{

		#region Constructors

		/// <summary>
		/// The same guid is used both as TestcaseId and as the key passed to
		/// ReleaseDefinition.IsInRelease, so changing it changes the testcase identity and its
		/// visibility together.
		/// </summary>
		public LbsSignalingTestcase_KC112_Ts37_571_13_5_8_UPL()
		{
			//Guid of this testcase. NOTE: IF YOU COPY THIS CODE THIS VALUE IS ALSO COPIED -> CREATE A UNIQUE ID BEFORE ADDING THIS TESTCASE TO CONTEST!!!
			var guid = new Guid("E0BD7C81-4D3B-4D24-B139-D01E63F66D12");

			//Metadata of the Testcase
			Metadata = new TestMetadata
			{
				//Name in testplan as well as in testcase_mapping.json
				TestcaseNumber = "13.5-8_UPL",

				//Version of the testcase resp. the commit tag
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),

				//Description of the testcase. Can be identical to TestcaseNumber
				TestcaseDescription = "A-GPS & A-GAL Multi Path EN-DC Fr1 UPlane",

				//Guid of the testcase
				TestcaseId = guid,

				//Additional description, e.g., the radio access technology. Freestyle-String.
				RadioAccessTechnologies = "Lte,Nr",

				RsProductInformation = Products.KC112,

				SpecificationData = Specifications.Ts37_571_1,

				//Defines in which releasegroup and in which contest version this testcase is visible.
				IsVisible = ReleaseDefinition.IsInRelease(guid),

				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),

				IsVisibleWhenLicenseMissing = true,
			};
		}
		#endregion

		/// <summary>
		/// TestcaseMetadata, contains metadata that might be used in validation or reporting.
		/// </summary>
		/// <value>Information about the testcase.</value>
		public override ITestMetadata Metadata { get; set; }

		/// <summary>
		/// The method that is used to create TPE configurations. It includes all the environmental or
		/// band loops that must be tested to pass the validation
		/// </summary>
		/// <param name="configurator">Class used to setup the TPE configurations that are to be verified.</param>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails fast with the method name in the message, because every following step
			// dereferences the configurator.
			if (configurator == null)
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");

			// Two cells are set up as an EN-DC pair; the calls below address the LTE cell as index
			// 0 and the NR cell as index 1.
			var lteNr = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

			lteNr.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

			// Only bands that are in the FR1 list and are not NrBand.None survive, so the
			// placeholder value is excluded even if the FR1 list contains it.
			lteNr.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			//only test in early releases
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				// Runs only when R&D availability is reported. For both cells, all bandwidths and
				// the low, mid and high channel types are enabled under Rnd.
				lteNr.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
					.Nop();
				lteNr.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
					.Nop();
			}

			// Only Nn, Ll, Ln and Lh pass the filter, and Rnd then takes all four of them.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn
			                                                  || x == EnvironmentalCondition.Ll
			                                                  || x == EnvironmentalCondition.Ln
			                                                  || x == EnvironmentalCondition.Lh)
				.Rnd.All();

			// Limits the loop to the standalone and assisted methods, and Rnd takes both.
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Standalone ||
			                                                  x == GnssPositioningMethod.Assisted).Rnd.All();

			// The same Lpp-or-Rrc predicate is applied at both the normal level and the Rnd level,
			// so both levels offer only those two protocols.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x =>
				                                             x == SignalingProtocolType.Lpp ||
				                                             x == SignalingProtocolType.Rrc)
				.Rnd.Filter(x =>
				            x == SignalingProtocolType.Lpp ||
				            x == SignalingProtocolType.Rrc
				);
		}

		/// <summary>
		/// The order matters here. SubTests reads CellSettings, the measurement time values read
		/// the active scenario, and the default container initialization runs last so that it sees
		/// the finished LBS settings.
		/// </summary>
		protected override void InitializeSettings()
		{
			//
			// the following settings are defined here
			// - cell scenario test parameters
			//   default preset right now.
			//
			// - link features used for testing
			//   default preset right now.
			//
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings() {
					// Both cells share physical cell id 0, SISO in both directions, no noise and
					// -85 dBm downlink power.
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm(),
				},
				new NrCellSettings() {
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm(),
				},
			};
			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false
			};
			// One subtest with a single time step; the step's timeout is 60 seconds.
			Settings.SubTests = new[] {
				new SubTestContainer {
					TimeSteps =
					new[] { new TimeStepSettings {
						// Each CellSettings entry is cast to TimeStepCellSettings; Cast throws
						// InvalidCastException if an entry is not of that type, and this line must
						// stay after the CellSettings assignment.
						Timeout = TimeSpan.FromSeconds(60),
						Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
					}}
				}};
			// The zero reference location set here is replaced later from scenario 0's default
			// reference position.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.UserPlane,
				AngleFormat = PositionAngleFormat.DecimalDegrees,
			};

			// The predefined scenario is cast through IReadOnly to obtain a writeable copy; that
			// copy is what gets edited below and inserted at index 0.
			var scenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8).CreateWriteableCopy();

			var satCollection = scenario.SatellitesCollection;
			// All satellites are deactivated first, so the six configured below are the ones set
			// up for this scenario.
			satCollection.DeactivateAllSatellites();
			// This GPS satellite gets -128.5 power and no multipath.
			var svId = new SpaceVehicleId(GnssStandard.Gps, 20);
			satCollection.SetSatellitePower(svId, new PowerLog(-128.5));
			satCollection[svId].IsSimulated = true;

			// For the GPS multipath satellites, the multipath power is -134.7, which is 6.2 dB
			// below the direct -128.5. The time shift is 0.5 and the Doppler shift is -0.1 Hz.
			var svId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satCollection.SetSatellitePower(svId2, new PowerLog(-128.5));
			satCollection[svId2].IsSimulated = true;
			satCollection[svId2].MultipathEnabled = true;
			satCollection[svId2].MultipathPower = new PowerLog(-134.7);
			satCollection[svId2].MultipathTimeShift = 0.5;
			satCollection[svId2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var svId3 = new SpaceVehicleId(GnssStandard.Gps, 32);
			satCollection.SetSatellitePower(svId3, new PowerLog(-128.5));
			satCollection[svId3].IsSimulated = true;
			satCollection[svId3].MultipathEnabled = true;
			satCollection[svId3].MultipathPower = new PowerLog(-134.7);
			satCollection[svId3].MultipathTimeShift = 0.5;
			satCollection[svId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			// Galileo satellites use -127 direct power. Their multipath entries use -131.7, which
			// is 4.7 dB below.
			var svId4 = new SpaceVehicleId(GnssStandard.Galileo, 5);
			satCollection.SetSatellitePower(svId4, new PowerLog(-127));
			satCollection[svId4].IsSimulated = true;

			var svId5 = new SpaceVehicleId(GnssStandard.Galileo, 11);
			satCollection.SetSatellitePower(svId5, new PowerLog(-127));
			satCollection[svId5].IsSimulated = true;
			satCollection[svId5].MultipathEnabled = true;
			satCollection[svId5].MultipathPower = new PowerLog(-131.7);
			satCollection[svId5].MultipathTimeShift = 0.5;
			satCollection[svId5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var svId6 = new SpaceVehicleId(GnssStandard.Galileo, 18);
			satCollection.SetSatellitePower(svId6, new PowerLog(-127));
			satCollection[svId6].IsSimulated = true;
			satCollection[svId6].MultipathEnabled = true;
			satCollection[svId6].MultipathPower = new PowerLog(-131.7);
			satCollection[svId6].MultipathTimeShift = 0.5;
			satCollection[svId6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			// Scenario 0 is the one whose DefaultReferencePosition later becomes the reference
			// location.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

			// The second scenario follows the same pattern: one plain and two multipath satellites
			// per system, with different satellite ids and the same power and shift values.
			var eutraPerformanceTestScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8).CreateWriteableCopy();

			var satCollection2 = eutraPerformanceTestScenario.SatellitesCollection;
			satCollection2.DeactivateAllSatellites();
			var svId1_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satCollection2.SetSatellitePower(svId1_1, new PowerLog(-128.5));
			satCollection2[svId1_1].IsSimulated = true;

			var svId2_1 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satCollection2.SetSatellitePower(svId2_1, new PowerLog(-128.5));
			satCollection2[svId2_1].IsSimulated = true;
			satCollection2[svId2_1].MultipathEnabled = true;
			satCollection2[svId2_1].MultipathPower = new PowerLog(-134.7);
			satCollection2[svId2_1].MultipathTimeShift = 0.5;
			satCollection2[svId2_1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var svId3_1 = new SpaceVehicleId(GnssStandard.Gps, 26);
			satCollection2.SetSatellitePower(svId3_1, new PowerLog(-128.5));
			satCollection2[svId3_1].IsSimulated = true;
			satCollection2[svId3_1].MultipathEnabled = true;
			satCollection2[svId3_1].MultipathPower = new PowerLog(-134.7);
			satCollection2[svId3_1].MultipathTimeShift = 0.5;
			satCollection2[svId3_1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var svId4_1 = new SpaceVehicleId(GnssStandard.Galileo, 15);
			satCollection2.SetSatellitePower(svId4_1, new PowerLog(-127));
			satCollection2[svId4_1].IsSimulated = true;

			var svId5_1 = new SpaceVehicleId(GnssStandard.Galileo, 26);
			satCollection2.SetSatellitePower(svId5_1, new PowerLog(-127));
			satCollection2[svId5_1].IsSimulated = true;
			satCollection2[svId5_1].MultipathEnabled = true;
			satCollection2[svId5_1].MultipathPower = new PowerLog(-131.7);
			satCollection2[svId5_1].MultipathTimeShift = 0.5;
			satCollection2[svId5_1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var svId6_1 = new SpaceVehicleId(GnssStandard.Galileo, 30);
			satCollection2.SetSatellitePower(svId6_1, new PowerLog(-127));
			satCollection2[svId6_1].IsSimulated = true;
			satCollection2[svId6_1].MultipathEnabled = true;
			satCollection2[svId6_1].MultipathPower = new PowerLog(-131.7);
			satCollection2[svId6_1].MultipathTimeShift = 0.5;
			satCollection2[svId6_1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario);

			// Selects the second inserted scenario. GetActiveScenario has to follow this
			// assignment, or it would return whatever scenario was active before.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var activeTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Precise;

			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
			// Reduces GPS time of week to a time of day by taking it modulo 86400 seconds, which
			// is TicksPerDay divided by TicksPerSecond. The double cast keeps fractional seconds.
			// For example, 100000 s of the week gives 100000 % 86400 = 13600 s, which is 03:46:40.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % (TimeSpan.TicksPerDay / (double)TimeSpan.TicksPerSecond));
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
			// The reference location comes from scenario 0, while the active scenario set above is
			// index 1.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// The time-of-day offset is bounded at 1800 ms, and the time jump value is 120
			// seconds.
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			// The response time requested through the LPP QoS element is 20 s, while the response
			// time limit below allows 20.3 s.
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeAssistanceGnss;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			// Sigma evaluation is turned off here, although sigma limits are still filled in the
			// limits container below.
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			// Randomized test locations stay between 0 and 500 m above sea level and within 3000 m
			// of the reference position.
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.RrmTestCase14DoubleTts;

			// Pass limits are 20.3 s for response time and 101.3 m for horizontal accuracy.
			// Residual checks are left open with a minimum count of zero and null bounds.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(0, 50, 67), new SigmaXitem(0, 100, 95), },
				NumberOfIterations = 0
			};

			// Called after every LBS value is assigned, so the defaults it applies work on the
			// finished settings.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}

	}
}
