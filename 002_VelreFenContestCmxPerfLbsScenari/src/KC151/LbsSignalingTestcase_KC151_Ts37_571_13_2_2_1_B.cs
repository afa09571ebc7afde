/*
 * Builds a GNSS positioning test case that runs over a single NR FR1 cell. The constructor fixes
 * the metadata. ConfigureTestplanEditor limits what a test plan may loop over: cell bands,
 * environmental conditions, positioning methods and signaling protocol. InitializeSettings fills
 * the inherited Settings container with cell, network, sub-test, GNSS scenario and limit values.
 * Two GNSS scenarios are made from read-only templates: each is copied, all its satellites are
 * switched off, and then eight GPS satellites are enabled at equal power. The second scenario
 * becomes the active one and supplies the timing, while the first supplies the reference location.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
	/// <summary>
	/// Sealed test case whose behaviour comes entirely from the metadata and the two overrides
	/// below, layered on the GNSS signaling base class.
	/// </summary>
	public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_2_2_1_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC151_Ts37_571_13_2_2_1_B()
			: base()
		{
			// One Guid serves both as TestcaseId and as the key for the release lookup, so the
			// visibility check follows the same identifier.
			Guid testcaseGuid = new Guid("E082CF60-E1F6-4FC9-ADA7-CDC9C9BEB35C");
			// TestcaseVersion is parsed with the Semver Strict style, so a version string that is
			// not strictly formatted throws here, during construction.
			Metadata = new TestMetadata
			{
				TestcaseNumber = "13.2.2-1_B",
				TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS L1 C/A Sensitivity Fine time assistance SA FR1 Cplane",
				TestcaseId = testcaseGuid,
				RadioAccessTechnologies = "Nr",
				RsProductInformation =Products.KC151,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails fast, because every following step dereferences the configurator.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), @"configurator is null in " + nameof(ConfigureTestplanEditor));
			}

			// Keeps the returned cell configurator so that the standard band setup and the
			// optional R&D setup below act on the same NR cell.
			ICellScenarioConfigurator cellConfigurator = configurator.SetupCellScenario(1);
			// A band passes only if it is in the FR1 value list and is not NrBand.None, so None is
			// excluded even if that list contains it.
			cellConfigurator.SetupNrCell()
						   .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
						   .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The extra R&D options (all bandwidths, low/mid/high channels) are added only when
			// this availability check returns true.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellConfigurator.SetupNrCell()
							   .Rnd
							   .EnableAllBandwidths()
							   .SetChannelTypeLowMidHigh()
							   .Nop();
			}

			// Allows exactly four environmental conditions, and on the Rnd path it enables all of
			// the values that remain after filtering.
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x == EnvironmentalCondition.Nn
						|| x == EnvironmentalCondition.Ll
						|| x == EnvironmentalCondition.Ln
						|| x == EnvironmentalCondition.Lh)
						.Rnd
						.All();

			// Limits the positioning method loop to the two A-GNSS variants shown.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x == GnssPositioningMethod.A_Gnss_Msba
						|| x == GnssPositioningMethod.A_Gnss_Msb)
						.Rnd
						.All();

			// LPP is the only protocol allowed, and the Rnd chain repeats the same filter instead
			// of calling All.
			configurator.EnumLoop<SignalingProtocolType>()
						.Filter(x => x == SignalingProtocolType.Lpp)
						.Rnd
						.Filter(x => x == SignalingProtocolType.Lpp);
		}

		protected override void InitializeSettings()
		{
			#region settings
			// Local alias for the inherited Settings, so every assignment below writes into the
			// container that the base class uses.
			LbsConformanceContainer lbsLcsconformanceContainer = Settings;
			// One NR cell with physical cell ID 0, SISO in both directions, noise off and a
			// downlink power of -85 dBm.
			lbsLcsconformanceContainer.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
					DownlinkPower = -85d.dBm(),
				}
			};

			lbsLcsconformanceContainer.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

			// One sub-test with a single 60 s time step. Cast requires each cell settings object
			// to be a TimeStepCellSettings, otherwise ToArray throws InvalidCastException.
			lbsLcsconformanceContainer.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new []
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = lbsLcsconformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						}
					},
				}
			};

			lbsLcsconformanceContainer.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.Cplane,
				AngleFormat = PositionAngleFormat.Degree
			};

			// Works on a writable copy so the shared template stays unchanged. Deactivating all
			// satellites first means that only the satellites enabled below are active.
			IGnssTestScenario scenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
			SatelliteCollection satCol1 = scenario1.SatellitesCollection;
			satCol1.DeactivateAllSatellites();

			// Each satellite gets -146 through SetSatellitePower and is then marked as simulated
			// through the collection indexer. Scenario 1 uses GPS 1, 4, 11, 17, 19, 20, 23 and 28.
			SpaceVehicleId sGS1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satCol1.SetSatellitePower(sGS1, new PowerLog(-146));
			satCol1[sGS1].IsSimulated = true;

			SpaceVehicleId sGS4 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
			satCol1.SetSatellitePower(sGS4, new PowerLog(-146));
			satCol1[sGS4].IsSimulated = true;

			SpaceVehicleId sGS11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
			satCol1.SetSatellitePower(sGS11, new PowerLog(-146));
			satCol1[sGS11].IsSimulated = true;

			SpaceVehicleId sGS17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
			satCol1.SetSatellitePower(sGS17, new PowerLog(-146));
			satCol1[sGS17].IsSimulated = true;

			SpaceVehicleId sGS19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
			satCol1.SetSatellitePower(sGS19, new PowerLog(-146));
			satCol1[sGS19].IsSimulated = true;

			SpaceVehicleId sGS20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			satCol1.SetSatellitePower(sGS20, new PowerLog(-146));
			satCol1[sGS20].IsSimulated = true;

			SpaceVehicleId sGS23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
			satCol1.SetSatellitePower(sGS23, new PowerLog(-146));
			satCol1[sGS23].IsSimulated = true;

			SpaceVehicleId sGS28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satCol1.SetSatellitePower(sGS28, new PowerLog(-146));
			satCol1[sGS28].IsSimulated = true;

			lbsLcsconformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);



			// Same pattern with a different GPS set: 1, 7, 8, 15, 17, 26, 27 and 28.
			IGnssTestScenario scenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
			SatelliteCollection satCol2 = scenario2.SatellitesCollection;
			satCol2.DeactivateAllSatellites();

			SpaceVehicleId sGS2_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satCol2.SetSatellitePower(sGS2_1, new PowerLog(-146));
			satCol2[sGS2_1].IsSimulated = true;

			SpaceVehicleId sGS2_7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
			satCol2.SetSatellitePower(sGS2_7, new PowerLog(-146));
			satCol2[sGS2_7].IsSimulated = true;

			SpaceVehicleId sGS2_8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			satCol2.SetSatellitePower(sGS2_8, new PowerLog(-146));
			satCol2[sGS2_8].IsSimulated = true;

			SpaceVehicleId sGS2_15 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
			satCol2.SetSatellitePower(sGS2_15, new PowerLog(-146));
			satCol2[sGS2_15].IsSimulated = true;

			SpaceVehicleId sGS2_17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
			satCol2.SetSatellitePower(sGS2_17, new PowerLog(-146));
			satCol2[sGS2_17].IsSimulated = true;

			SpaceVehicleId sGS2_26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
			satCol2.SetSatellitePower(sGS2_26, new PowerLog(-146));
			satCol2[sGS2_26].IsSimulated = true;

			SpaceVehicleId sGS2_27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
			satCol2.SetSatellitePower(sGS2_27, new PowerLog(-146));
			satCol2[sGS2_27].IsSimulated = true;

			SpaceVehicleId sGS2_28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satCol2.SetSatellitePower(sGS2_28, new PowerLog(-146));
			satCol2[sGS2_28].IsSimulated = true;

			lbsLcsconformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

			// Index 1 selects scenario2, so the start time and time of day below come from the
			// second scenario, not the first.
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
			IGnssTestScenario gnssTestScenario1 = lbsLcsconformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario1.NominalStartTime;
			// Reduces the GPS time of week to seconds within one day. Example: a time of week of
			// 200000 s minus 2×86400 gives 27200 s, which is 07:33:20.
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario1.NominalStartTime.GpsTimeOfWeek % 86400d);
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// Takes the location from index 0 even though index 1 is active, so position and
			// timing come from different scenarios.
			lbsLcsconformanceContainer.LbsSettings.ReferenceLocation = lbsLcsconformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SecondarySchedule;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSession;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			lbsLcsconformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			// Sets an altitude window of 0–500 m and allows a random offset of up to 3000 m from
			// the reference position.
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			lbsLcsconformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase7_2_3;
			// Pass criteria: the response time limit is 20.3 s and the horizontal accuracy limit
			// is 101.3 m. The residual checks are left open (no minimum count, null bounds), and
			// the sigma items are stored even though sigma evaluation is switched off above.
			lbsLcsconformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer()
			{
				ResponseTimeLimit = new TimeSpan?(TimeSpan.FromSeconds(20.3)),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				HorizontalAccuracy = Length.FromMeters(101.3),
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
				{
					new SigmaXitem(XSigma.X1, 50, 67),
					new SigmaXitem(XSigma.X1, 100, 95),
				},
				NumberOfIterations = 0

			};

			// Called last, after every LbsSettings field above has been assigned.
			LbsContainerGnssSupport.InitializeDefaultContianer(lbsLcsconformanceContainer.LbsSettings);
			#endregion settings
		}
	}
}
