/*
 * Defines one GNSS signaling testcase for an LTE plus NR FR1 dual-connectivity setup, running in
 * the test framework through its base class. The constructor fills in fixed metadata that
 * identifies and versions the testcase. ConfigureTestplanEditor limits which cells, bands,
 * conditions, positioning methods and protocol options the editor offers. InitializeSettings
 * builds the starting settings: two cells, one time step, two GNSS satellite scenarios with the
 * second one active, timing and measurement parameters, and pass limits. It finishes by handing
 * the LBS settings to a shared default initializer.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	/// <summary>GNSS signaling testcase</summary>
	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_5_UPL : LbsGnssSignalingTestcaseBase
	{
		/// <summary>Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_4_5_UPL"/> class.</summary>
		public LbsSignalingTestcase_KC112_Ts37_571_13_4_5_UPL()
		{
			// The same GUID is used both as the testcase id and as the key for the release
			// visibility lookup, so changing it affects both.
			var testcaseId = new Guid("9BFF1FE0-7548-4426-A521-E24ECC03E0E8");

			// SemVersion.Parse with Strict style throws if the build's SemVer string is not
			// strictly valid, so a malformed version fails construction.
			this.Metadata = new TestMetadata
			{
				TestcaseNumber = "13.4-5_UPL",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & A-GLO Dynamic Range EN-DC Fr1 UPlane",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC112,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
				RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		/// <summary>Gets or sets the metadata of this GNSS testcase.</summary>
		/// <remarks>The setter is rather to be considered an implementation detail. The value is to be fully constructed.</remarks>
		public override ITestMetadata Metadata { get; set; }

		/// <summary>Configures the test plan editor UI.</summary>
		/// <param name="configurator">Configurator provided by the systema framework.</param>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator before any setup call would dereference it.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
			}

			// Two cells are set up, and the EN-DC call pairs them; the indices 0 and 1 used below
			// refer to these two cells.
			var cellscenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

			// Cell 0 is configured as the LTE cell and is offered bandwidths per band from the LTE
			// provider.
			cellscenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// The NR cell offers only bands listed in the FR1 set, and NrBand.None is explicitly
			// excluded even if it appears there.
			cellscenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The extra R&D options, which enable all bandwidths and low, mid and high channels,
			// are added only when the provider reports R&D availability for this testcase.
			if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellscenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
				cellscenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			// Only four of the EnvironmentalCondition values are offered, and the R&D layer allows
			// all of them.
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
						.Rnd.All();

			// Positioning is limited to GnssA and GnssB.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x == GnssPositioningMethod.GnssA || x == GnssPositioningMethod.GnssB)
						.Rnd.All();

			// The R&D filter repeats the main filter's predicate, so R&D offers the same two
			// protocol options.
			configurator.EnumLoop<SignalingProtocolType>()
						.Filter(x => x == SignalingProtocolType.Without || x == SignalingProtocolType.With)
						.Rnd.Filter(x => x == SignalingProtocolType.Without || x == SignalingProtocolType.With);
		}

		/// <summary>Initializes the initial settings of the GUI when Open is pressed.</summary>
		protected override void InitializeSettings()
		{
			// This local refers to the same object as this.Settings, so writes through either name
			// change the same container.
			var lbsConformanceContainer = this.Settings;

			// The array order matters: the LTE cell is element 0 and the NR cell is element 1,
			// matching the cell indices used in ConfigureTestplanEditor.
			lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
													   {
														   new LteCellSettings
															   {
																   PhysicalCellId = 0,
																   DownlinkAntennaSystem = AntennaSystem.Siso,
																   UplinkAntennaSystem = AntennaSystem.Siso,
																   NoiseEnabled = false,
																   DownlinkPower = -85.dBm(),
															   },
														   new NrCellSettings
															   {
																   PhysicalCellId = 0,
																   DownlinkAntennaSystem = AntennaSystem.Siso,
																   UplinkAntennaSystem = AntennaSystem.Siso,
																   NoiseEnabled = false,
																   DownlinkPower = -85.dBm(),
															   },
													   };

			// Option3 deployment matches the EN-DC cell scenario, with the LTE anchor and the NR
			// secondary cell.
			lbsConformanceContainer.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};

			// One subtest with one 60 second time step is created.
			lbsConformanceContainer.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new TimeStepSettings[]
					{
						new TimeStepSettings
							{
								// The time step's cells come from casting the cell settings array;
								// if any element is not a TimeStepCellSettings, ToArray throws
								// InvalidCastException.
								Timeout = TimeSpan.FromSeconds(60),
								Cells = lbsConformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
							},
					},
				},
			};

			// The zero reference location set here is replaced further down by scenario 0's
			// default reference position.
			lbsConformanceContainer.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.Aid,
				AngleFormat = PositionAngleFormat.WGS84,
			};

			// TC 13.4-5 A-GNSS + GLONASS Dynamic Range
			var firstScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
			// All satellites are switched off first, so only the six that are set up below are
			// simulated in this scenario.
			var satellites = firstScenario.SatellitesCollection;
			satellites.DeactivateAllSatellites();

			var gps_7n = new SpaceVehicleId(GnssStandard.Gps, 20);
			// Each satellite gets its power set and is then marked as simulated; the same two-step
			// pattern repeats for every satellite.
			satellites.SetSatellitePower(gps_7n, new PowerLog(-128.2));
			satellites[gps_7n].IsSimulated = true;
			var gps_24n = new SpaceVehicleId(GnssStandard.Gps, 28);
			satellites.SetSatellitePower(gps_24n, new PowerLog(-146.0));
			satellites[gps_24n].IsSimulated = true;
			var gps_28n = new SpaceVehicleId(GnssStandard.Gps, 32);
			satellites.SetSatellitePower(gps_28n, new PowerLog(-146.0));
			satellites[gps_28n].IsSimulated = true;
			var glonass_10s = new SpaceVehicleId(GnssStandard.Glonass, 5);
			satellites.SetSatellitePower(glonass_10s, new PowerLog(-130.7));
			satellites[glonass_10s].IsSimulated = true;
			var glonass_19s = new SpaceVehicleId(GnssStandard.Glonass, 10);
			satellites.SetSatellitePower(glonass_19s, new PowerLog(-146.0));
			satellites[glonass_19s].IsSimulated = true;
			var glonass_22s = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satellites.SetSatellitePower(glonass_22s, new PowerLog(-146.0));
			satellites[glonass_22s].IsSimulated = true;

			// The first scenario is inserted at index 0, and its default reference position is
			// later read back through GetTestScenario(0).
			lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, firstScenario);

			// The second scenario is a writable copy of a different predefined scenario and is set
			// up with the same deactivate-then-enable pattern.
			var secondScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
			var secondSatellites = secondScenario.SatellitesCollection;
			secondSatellites.DeactivateAllSatellites();

			var gps_1x = new SpaceVehicleId(GnssStandard.Gps, 1);
			secondSatellites.SetSatellitePower(gps_1x, new PowerLog(-128.2));
			secondSatellites[gps_1x].IsSimulated = true;
			var gps_8x = new SpaceVehicleId(GnssStandard.Gps, 8);
			secondSatellites.SetSatellitePower(gps_8x, new PowerLog(-146.0));
			secondSatellites[gps_8x].IsSimulated = true;
			var gps_26x = new SpaceVehicleId(GnssStandard.Gps, 26);
			secondSatellites.SetSatellitePower(gps_26x, new PowerLog(-146.0));
			secondSatellites[gps_26x].IsSimulated = true;
			var glonass_8x = new SpaceVehicleId(GnssStandard.Glonass, 8);
			secondSatellites.SetSatellitePower(glonass_8x, new PowerLog(-130.7));
			secondSatellites[glonass_8x].IsSimulated = true;
			var glonass_10x = new SpaceVehicleId(GnssStandard.Glonass, 10);
			secondSatellites.SetSatellitePower(glonass_10x, new PowerLog(-146.0));
			secondSatellites[glonass_10x].IsSimulated = true;
			var glonass_20x = new SpaceVehicleId(GnssStandard.Glonass, 20);
			secondSatellites.SetSatellitePower(glonass_20x, new PowerLog(-146.0));
			secondSatellites[glonass_20x].IsSimulated = true;

			// The second scenario must be inserted at index 1 before ActiveScenario is set to 1,
			// so that the index refers to it.
			lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

			lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
			// This is read after ActiveScenario is set, so the timing values below come from the
			// second scenario.
			var activeScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();

			lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
			lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.A_Gloss;

			// Timing
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// The time of day is the GPS time of week reduced modulo one day; for example, 100000
			// s gives 100000 % 86400 = 13600 s, which is 03:46:40.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

			// The reference location comes from scenario 0 even though scenario 1 is the active
			// one.
			lbsConformanceContainer.LbsSettings.ReferenceLocation = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

			// Specifies the maximum relative offset between the cellular system time and UTC.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			// The time jump is set together with the maximum offset above, and both apply to the
			// time-of-day settings.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

			// The field is optional and shall be present if the LPP Location Request message includes a LPP QoS IE. It contains the requirements of the requested location. E.g. To get a 19m accuracy location.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			// The 20 s response time requested here sits just under the 20.3 s ResponseTimeLimit
			// in the limits below.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			// Known-time assistance is used, all assistance data is sent, and a single-shot report
			// is requested.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.KnownTime;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendingAllAssistance;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			// Sigma evaluation is turned off, although sigma limits are still filled in below.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

			// These bound the random test location to between 0 and 500 m altitude and to within
			// 3000 m of the reference position.
			lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0.0);
			lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500.0);
			lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000.0);
			// Tags the settings with the 3GPP testcase 13.4.5 enumeration value.
			lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc_13_4_5;

			// These limits are written through this.Settings, which is the same container used
			// above; residual checks are effectively disabled, with a minimum count of 0 and null
			// bounds.
			this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
					   {
						   ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
						   HorizontalAccuracy = Length.FromMeters(101.3),
						   MinimumNumberOfResiduals = 0,
						   MaximumResidual = null,
						   MinimumResidual = null,
						   SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
						   {
							   new SigmaXitem(XSigma.X1, 50, 67), 
							   new SigmaXitem(XSigma.X1, 100, 95)
						   },
						   NumberOfIterations = 0
					   };

			// Runs last, after every LbsSettings field above has been filled in.
			LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);
		}
	}
}
