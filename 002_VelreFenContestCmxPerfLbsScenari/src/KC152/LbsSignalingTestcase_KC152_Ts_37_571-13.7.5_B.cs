/*
 * Builds one NR FR1 control-plane LBS signaling testcase for a moving A-GPS and A-GLONASS scenario
 * with periodic LPP reporting. The constructor fixes the testcase metadata,
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols the test plan may loop over, and InitializeSettings fills Settings. InitializeSettings
 * writes the cell, network, sub-test, GNSS scenario, measurement and limit settings in turn. It
 * ends with LbsContainerGnssSupport.InitializeDefaultContianer on the assembled LBS container.
 */
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using System;
using System.Collections.Generic;

using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	/// <summary>
	/// <para>
	/// <documentation:human-readable>
	/// <documentation:title>
	/// A-GPS &amp; A-GLO Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane
	/// </documentation:title>
	/// Operate the UE on 5_Periodic_LPP scenario, Periodic update E-CID Modeled on IETF RFC 5804 Format Periodic update(quantity of reports, Report Granularity have value acceptable to network) power above Min requirement for A-GNSS & verify UE reports assisted GNSS TTFF ETC
	/// </documentation:human-readable>
	/// </para>
	/// </summary>
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_5_B : LbsGnssSignalingTestcaseBase
	{
		#region Constructors

		/// <summary>
		/// Only sets Metadata; all run-time configuration happens in InitializeSettings and
		/// ConfigureTestplanEditor.
		/// </summary>
		public LbsSignalingTestcase_KC152_Ts37_571_13_7_5_B() : base()
		{
			// One fixed GUID serves both as TestcaseId and as the key
			// ReleaseDefinition.IsInRelease uses to decide visibility, so both stay consistent.
			var guid = new System.Guid("30663F0A-3DD9-4466-8E59-DE1A8E1F8310");

			// TestcaseVersion is parsed from GitVersionInformation.SemVer with
			// SemVersionStyles.Strict, so a version string that is not strict semantic versioning
			// makes Parse throw here and the testcase cannot be constructed.
			Metadata = new TestMetadata // use instance initializer, because also testScenario.Metadata will have to be changed with each testcase
			{
					TestcaseNumber												  = "13.7-5_B",
					TestcaseVersion												  = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
					TestcaseDescription 										  = "A-GPS & A-GLO Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
					TestcaseId													  = guid,
					RadioAccessTechnologies										  = "Nr",
					RsProductInformation										  = Products.KC152,
					SpecificationData											  = Specifications.Ts37_571_1,
					IsVisible													  = ReleaseDefinition.IsInRelease(guid),
					RuntimeInfo													  = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(20.0), runtimeUncertaintyRange: TimeSpan.FromMinutes(5.0)),
					IsVisibleWhenLicenseMissing									  = true,
			};
		}

		#endregion Constructors

		#region Properties
		/// <summary>
		/// Backing store for the metadata object built in the constructor; it is settable, so
		/// callers may replace it after construction.
		/// </summary>
		public override ITestMetadata Metadata{ get; set; }

		#endregion Properties

		/// <inheritdoc />
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// A null configurator is rejected at once, before any cell or loop is set up on it.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// number of cells used in the testcase scenario, may be increased or decreased
			var cellScenario = configurator.SetupCellScenario(numberOfCells: 1);
			// specific configuration for the cell (may be different between the cells or loopable)
			cellScenario.SetupNrCell(cellIndex: 0)
				// range of bands that this cell supports (you may define a set of possible Bands here with (chained) FilterBands())
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The R&D cell options are added only when GetRnDAvailabilityForTestCase returns true;
			// otherwise cell 0 keeps just the FR1 band filter above.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				// SetupNrCell is called again for the same index 0, so these R&D options extend
				// the cell configured above.
				cellScenario.SetupNrCell(cellIndex: 0).Rnd
					.EnableAllBandwidths().SetChannelTypeLowMidHigh()
					.Nop();
			}

			// Only four EnvironmentalCondition values stay in the loop (Nn, Ll, Ln, Lh); any other
			// value is filtered out.
			var cond = configurator
				.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh);
			// The Rnd view of this loop gets All(), with no filter of its own.
			cond.Rnd.All();

			// The positioning-method loop keeps UE-based and UE-assisted only.
			var pos = configurator.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x == GnssPositioningMethod.UESBASED || x == GnssPositioningMethod.UEASSISTED)
				;
			// As for the conditions, the Rnd view of this loop gets All().
			pos.Rnd.All();

			// The protocol loop is narrowed to LPP in both the normal and the Rnd view, leaving a
			// single value.
			var lpp = configurator.EnumLoop<SignalingProtocolType>()
				.Filter(x => x == SignalingProtocolType.LPP)
				.Rnd.Filter(x => x == SignalingProtocolType.LPP)
				;
		}

		/// <summary>
		/// The steps run in order because later ones read earlier results: the sub-test reuses
		/// CellSettings, and the measurement times and reference location come from the inserted
		/// GNSS scenario.
		/// </summary>
		protected override void InitializeSettings()
		{
			#region Network Settings
			// A single SISO NR cell at -85 dBm with noise off; this array must be set before
			// SubTests, which casts and copies it.
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings
				                {
				                        PhysicalCellId        = 0,
				                        DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
				                        UplinkAntennaSystem   = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
				                        NoiseEnabled          = false,
				                        DownlinkPower         = -85.0.dBm()
				                }
			};

			// Standalone deployment Option2 with EPS fallback disabled.
			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false
			};
			#endregion Network Settings

			#region TestPlan Settings
			//SubTestContainers
			Settings.SubTests = new SubTestContainer[]
			                    {
			                            new SubTestContainer
			                            {
			                                    // One time step with a 60 s timeout.
			                                    // Cast<TimeStepCellSettings> needs every cell
			                                    // settings object to be a TimeStepCellSettings, or
			                                    // ToArray throws.
			                                    TimeSteps = new TimeStepSettings[]
			                                                {
			                                                        new TimeStepSettings()
			                                                        {
			                                                                    Timeout = TimeSpan.FromSeconds(60),
			                                                                    Cells   = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
			                                                        }
			                                                }
			                            }
			                    };
			#endregion TestPlan Settings

			#region LbsSettings
			// The reference location starts at latitude 0, longitude 0, altitude 0 and is later
			// replaced by the scenario's default reference position.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0.0), longitude: new DoubleContest(0.0), altitude: new Length(0.0)),
				SignalingTransport = SignalingTransportMethod.Lpp,
				AngleFormat = PositionAngleFormat.DEGREE
			};
			// Short alias used for all further LBS edits.
			var ls = Settings.LbsSettings;
			#endregion LbsSettings

			#region GnssTestScenario
			// All satellite edits below apply to this writeable copy, which is then inserted into
			// the GNSS settings.
			var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest5.CreateWriteableCopy();
			// After all satellites are deactivated, exactly six are enabled: GPS 1, 8, 26 and
			// GLONASS 8, 10, 20.
			var satellites = gnssTestScenario.SatellitesCollection;

			// maybe you want to disable all, and enalbe some specific satellites
			satellites.DeactivateAllSatellites();
			//GPS 1, 8, 26
			var vid = new SpaceVehicleId(GnssStandard.Gps, 1);
			// Each enabled vehicle needs two steps, a power via SetSatellitePower and IsSimulated
			// set to true; GPS vehicles use -128.5.
			satellites.SetSatellitePower(vid, new PowerLog(-128.5));
			satellites[vid].IsSimulated = true;

			var vid2 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satellites.SetSatellitePower(vid2, new PowerLog(-128.5));
			satellites[vid2].IsSimulated = true;

			var vid3 = new SpaceVehicleId(GnssStandard.Gps, 26);
			satellites.SetSatellitePower(vid3, new PowerLog(-128.5));
			satellites[vid3].IsSimulated = true;

			//GLONASS 8, 10, 20
			var vid15 = new SpaceVehicleId(GnssStandard.Glonass, 8);
			// GLONASS vehicles use -131, which is 2.5 below the GPS value.
			satellites.SetSatellitePower(vid15, new PowerLog(-131));
			satellites[vid15].IsSimulated = true;

			var vid16 = new SpaceVehicleId(GnssStandard.Glonass, 10);
			satellites.SetSatellitePower(vid16, new PowerLog(-131));
			satellites[vid16].IsSimulated = true;

			var vid17 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			satellites.SetSatellitePower(vid17, new PowerLog(-131));
			satellites[vid17].IsSimulated = true;

			// insert the scenario to the scenarios list:
			ls.GnssSettings.InsertTestScenario(0, gnssTestScenario);
			// The copy sits at list index 0 while ActiveScenario is set to 1; GetActiveScenario
			// below resolves the scenario from this value.
			ls.GnssSettings.ActiveScenario = 1; //for indexing

			// The active scenario's NominalStartTime drives both measurement time fields below.
			var activeScenario = ls.GnssSettings.GetActiveScenario();

			// Enables the GNSS test and marks it as a performance-type test.
			ls.GnssSettings.TestEnable = true;
			ls.GnssSettings.TestType = GnssTestType.PERFORMANCE;

			ls.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// Reduces GPS time of week to seconds into the day; for example, 100000 s of week
			// gives 100000 % 86400 = 13600 s, i.e. 03:46:40.
			ls.MeasurementSettings.TimeOfDay        = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (3600 * 24));
			ls.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			#endregion GnssTestScenario
			// measurment setting

			ls = Settings.LbsSettings;

			// define location:
			ls.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

			// Allows an offset of up to 1.8 s and a jump of 120 s for time of day.
			ls.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			ls.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0); // For talbe entry 2 in Subclause 7.7.5 Receiver time

			// parameters which seams to be important for this kind of measurements
			ls.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
			// The LPP QoS response time of 2 s stays under the 2.5 s ResponseTimeLimit set in the
			// limits container below.
			ls.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2.0);
			ls.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NONE;
			// The "modelOnIETF" note marks CONSTANT as the sending frequency for the ETC reset.
			ls.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.CONSTANT; // "modelOnIETF"
			// Turns on evaluation against SigmaLimitsHorizontalAccuracy in the limits container
			// below.
			ls.MeasurementSettings.UseSigmaEvaluation = true;
			// 15 * 60 = 900 s, i.e. a 15-minute moving-scenario measurement.
			ls.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(15 * 60);
			// Waits up to 240 s for a fix response.
			ls.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
			// Asks for an unlimited number of reports at 2 s intervals; over the 900 s duration
			// that is 450 intervals.
			ls.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

			// Randomised positions are kept between 0 m and 500 m altitude.
			ls.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			ls.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			// The random offset from the reference position may reach 3000 m.
			ls.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
			// The 3GPP test case is set to immediate response.
			ls.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.IMMEDIATE_RESPONSE;

			// Horizontal accuracy is limited to 51.3 m. Sigma checks require 67% of fixes within
			// 50 m and 95% within 100 m, both using CEP50.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
			                // response time does not matter for signaling evaluation
			                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
			                HorizontalAccuracy = Length.FromMeters(51.3),
			                MinimumNumberOfResiduals = 0,
			                // residuals do not matter for signaling evaluaiton
			                MaximumResidual = null,
			                MinimumResidual = null,

			                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
			                                                {
			                                                        new SigmaXitem(xSigma: XSigma.CEP50,
			                                                                       distanceInMeters: 50.0,
			                                                                       probabilityInPercent: 67.0
			                                                        ),

			                                                        new SigmaXitem(xSigma: XSigma.CEP50,
			                                                                       distanceInMeters: 100.0,
			                                                                       probabilityInPercent: 95.0
			                                                        )
			                                                },
			                NumberOfIterations = 0,
			                // for signaling evaluaitons there is no need for GEO computations
			};

			// finalizing update: this function has to be called as very last operation in this function!
			LbsContainerGnssSupport.InitializeDefaultContianer(ls);
		}
	}
}
