/*
 * Defines a GNSS signaling test case for a single NR FR1 cell. The constructor fills in its
 * metadata, and ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and protocol types a test plan may choose. InitializeSettings builds the cell, network,
 * time-step, LBS, satellite-scenario and limit settings. It inserts two satellite scenarios,
 * selects the one at index 1 as active and reads that scenario's start time into the measurement
 * settings, so the insertion and selection must come before those reads.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	// ### Testcase attributes ###

	/// <summary>
	/// TC name: A-GPS & A-GLO Sensitivity Coarse time assistance SA FR1 Cplane
	/// TC ID Doors: RS_KC152_SA_FR1_LBS_SIGN_FUNC-175552 
	/// </summary>
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_5_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_5_B()
		{
			// The same guid serves as TestcaseId and as the key for the release-visibility lookup,
			// so changing it changes both.
			var guid = new Guid("8C19DC74-D1E2-4F95-B51E-9BD61D6F81D5");

			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.2.1-5_B",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),

				TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance SA FR1 Cplane",
				TestcaseId = guid,
				RadioAccessTechnologies = "Nr",
				RsProductInformation = Products.KC152,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(guid),
				RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40.0), runtimeUncertaintyRange: TimeSpan.FromMinutes(5.0)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator up front, before any configurator call is made.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// Only one cell is set up, so index 0 is the only cell index used below.
			var cellScenario = configurator.SetupCellScenario(numberOfCells: 1);
			// The band filter keeps FR1 values and also drops NrBand.None in case that value
			// appears in the FR1 list.
			cellScenario.SetupNrCell(cellIndex: 0)
						.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
						.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// Only when R&D availability is reported does the same cell 0 also get all bandwidths
			// and low, mid and high channel types enabled.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellScenario.SetupNrCell(0).Rnd
							.EnableAllBandwidths()
							.SetChannelTypeLowMidHigh()
							.Nop();
			}

			// Of the EnvironmentalCondition values, only Nn, Ll, Ln and Lh pass the filter.
			configurator.EnumLoop<EnvironmentalCondition>()
					   .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
															   || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

			// Both UE-assisted and UE-based positioning pass the filter, so a plan may loop over
			// either or both.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => (x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased))
						.Rnd.All();

			// GnssOnly is the only protocol type, on both the normal and the Rnd path.
			configurator.EnumLoop<SignalingProtocolType>()
						.Filter(x => x == SignalingProtocolType.GnssOnly)
						.Rnd
						.Filter(x => x == SignalingProtocolType.GnssOnly);
		}

		protected override void InitializeSettings()
		{
			#region time steps, powers of cell and neighbor cells	

			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm(),
				}
			};

			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false
			};

			Settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new TimeStepSettings[]
					{
						new TimeStepSettings
						{
							// Each time step is limited to 60 seconds. Cast requires every
							// CellSettings entry to be a TimeStepCellSettings, or enumerating it
							// throws InvalidCastException.
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};
			#endregion
			#region   variables for subtest-specific configuration

			// The zero latitude, longitude and height only hold until the reference location is
			// replaced with scenario 0's default position later in this method.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.Rrc,
				AngleFormat = PositionAngleFormat.Degrees
			};
			#endregion
			#region    test cases evaluation

			//Starting location				
			var testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5
					.CreateWriteableCopy();

			var satellites1 = testScenario1.SatellitesCollection;
			// All satellites are switched off first, so only the six set up below take part: three
			// GPS and three GLONASS.
			satellites1.DeactivateAllSatellites();
			var s11 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			// GPS 20 is set to -141 and the other five satellites to -146, which is 5 dB lower.
			satellites1.SetSatellitePower(s11, new PowerLog(-141));
			satellites1[s11].IsSimulated = true;
			var s12 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satellites1.SetSatellitePower(s12, new PowerLog(-146));
			satellites1[s12].IsSimulated = true;
			var s13 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
			satellites1.SetSatellitePower(s13, new PowerLog(-146));
			satellites1[s13].IsSimulated = true;
			var s21 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
			satellites1.SetSatellitePower(s21, new PowerLog(-146));
			satellites1[s21].IsSimulated = true;
			var s22 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
			satellites1.SetSatellitePower(s22, new PowerLog(-146));
			satellites1[s22].IsSimulated = true;
			var s23 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			satellites1.SetSatellitePower(s23, new PowerLog(-146));
			satellites1[s23].IsSimulated = true;

			// The starting-location scenario goes into slot 0.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

			// The second scenario is built the same way: one GPS satellite at -141 and five others
			// at -146, using different satellite numbers.
			var testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5
					.CreateWriteableCopy();

			var satellites2 = testScenario2.SatellitesCollection;
			satellites2.DeactivateAllSatellites();
			var s31 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satellites2.SetSatellitePower(s31, new PowerLog(-141));
			satellites2[s31].IsSimulated = true;
			var s32 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			satellites2.SetSatellitePower(s32, new PowerLog(-146));
			satellites2[s32].IsSimulated = true;
			var s33 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
			satellites2.SetSatellitePower(s33, new PowerLog(-146));
			satellites2[s33].IsSimulated = true;
			var s41 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
			satellites2.SetSatellitePower(s41, new PowerLog(-146));
			satellites2[s41].IsSimulated = true;
			var s42 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
			satellites2.SetSatellitePower(s42, new PowerLog(-146));
			satellites2[s42].IsSimulated = true;
			var s43 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			satellites2.SetSatellitePower(s43, new PowerLog(-146));
			satellites2[s43].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
			//Set active scenario #1
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			// This must come after ActiveScenario is assigned, because it returns the scenario
			// chosen there, which is the one inserted at index 1.
			var activeTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			//Enable custom predef sequence test
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			// Together with TestEnable, this makes the run use the predefined sequence of the
			// inserted scenarios.
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PredefinedSequence;


			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
			// Reduces GPS time of week to time of day. For example, 100000 s % 86400 = 13600 s,
			// which is 03:46:40.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// The position comes from scenario 0, while the times above come from the active
			// scenario 1.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
			// This is the coarse time assistance that the test case name refers to.
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTimeAssistance;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryTestLocation;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = Length.FromMeters(0);
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = Length.FromMeters(500);
			// Test locations lie up to 3000 m from the reference position, at heights between 0
			// and 500 m above sea level.
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = Length.FromMeters(3000);
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A14323;
			#endregion
			#region    limits evaluation
			// The 20.3 s response-time limit sits just above the 20 s requested in the QoS
			// response time.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.EqualOrGreater, 50, 67), new SigmaXitem(XSigma.EqualOrGreater, 100, 95) },
				NumberOfIterations = 0
			};
			#endregion

			// Runs last, after every LbsSettings field above has been assigned, so it receives the
			// finished container.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}
}
