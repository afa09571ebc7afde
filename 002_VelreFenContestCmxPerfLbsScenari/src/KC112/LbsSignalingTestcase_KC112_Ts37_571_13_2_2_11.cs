/*
 * Defines one GNSS signalling test case for a two-cell setup with one LTE cell and one NR cell
 * restricted to FR1 bands, built on LbsGnssSignalingTestcaseBase. The constructor fills the
 * metadata, and ConfigureTestplanEditor limits which cells, bands, conditions, positioning methods
 * and protocol the test plan editor offers. InitializeSettings builds the whole settings
 * container. It creates two satellite scenarios, each with six simulated satellites. It then makes
 * the second scenario active and takes its start time for the measurement clock. It sets the query
 * and limit values and finally passes the finished LBS settings to the shared default initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112 {
	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_11 : LbsGnssSignalingTestcaseBase {
		public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_11 () {
			// The same Guid serves as TestcaseId and as the key for the release visibility lookup,
			// so both stay tied to one identity.
			var testcaseId = new Guid ("A4AD83D2-B1FA-4C62-BB10-1FAECC5A1AF2");
			this.Metadata = new TestMetadata {
				TestcaseNumber = "13.2.2-11",
				TestcaseVersion = Semver.SemVersion.Parse (GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGLO & A-BDS Sensitivity Fine time assistance EN-DC Fr1 CPlane",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC112,
				SpecificationData = Specification.Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease (testcaseId),
				RuntimeInfo = new RuntimeInfo (TimeSpan.FromMinutes (40), TimeSpan.FromMinutes (5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// The null check runs before any scenario setup, so a null configurator fails with
			// ArgumentNullException and changes nothing.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// LTE is set up as cell 0 and NR as cell 1, which matches the order of the
			// CellSettings array built in InitializeSettings.
			var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
			cellScenario.SetupLteCell(
				0).SetBandwidthPerBand(
				new LteBandwidthPerCellProvider());
			// The && keeps only FR1 values and also drops NrBand.None, even if the FR1 list
			// contains it.
			cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(
				x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The extra bandwidth and low/mid/high channel options are added to both cells only
			// when this availability check returns true.
			if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase ()) {
				cellScenario
				   .SetupLteCell(0)
				   .Rnd
				   .EnableAllBandwidths()
				   .SetChannelTypeLowMidHigh()
				   .Nop();
				cellScenario
				   .SetupNrCell(1)
				   .Rnd
				   .EnableAllBandwidths()
				   .SetChannelTypeLowMidHigh()
				   .Nop();
			}

			// Only four environmental conditions are kept: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition >().Filter(
				x => x == EnvironmentalCondition.Nn ||
					 x == EnvironmentalCondition.Ll ||
					 x == EnvironmentalCondition.Ln ||
					 x == EnvironmentalCondition.Lh
			).Rnd.All();



			// The positioning-method loop keeps just MsBased and SpsAssisted.
			configurator.EnumLoop<GnssPositioningMethod>().Filter(
				x => x == GnssPositioningMethod.MsBased ||
						x == GnssPositioningMethod.SpsAssisted
			).Rnd.All();

			// Both the loop and its Rnd view are filtered to the single LPP preamble protocol
			// value, so only that protocol can be selected.
			configurator.EnumLoop<SignalingProtocolType>().Filter(
				x => x == SignalingProtocolType.LppV17_2_0_PerAsn1_Preamble
							).Rnd.Filter(x => x == SignalingProtocolType.LppV17_2_0_PerAsn1_Preamble
							);
		}

		/// <summary>
		/// Builds the settings in order: cells, network, one sub-test, base LBS values, then the
		/// GNSS scenarios, the values derived from them, and the limits, with the default
		/// initializer called last.
		/// </summary>
		protected override void InitializeSettings () {
		    Settings = new LbsConformanceContainer {
				CellSettings = new ICellSettingsCommon [2] {
                    new LteCellSettings {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm ()
                        },
                    new NrCellSettings {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm ()
                        }
                    },
				NetworkSettings = new NetworkSettingsContainer {
					DeploymentOption = NetworkArchitectureDeployment.Option3,
					EpsFallBack = false
				},
				SubTests = new SubTestContainer[1] {
					new SubTestContainer {
						// The single sub-test has one time step with a 60-second timeout, and its
						// Cells array is filled from CellSettings below.
						TimeSteps = new TimeStepSettings [1] {
							new TimeStepSettings () {
								Timeout = TimeSpan.FromSeconds (60),
							}
						}
					}
				},
				LbsSettings = new LbsSettingsContainer() {
					ReferenceLocation = new LocationSpherical (0.0, 0.0, new Length (0.0)),
					SignalingTransport = SignalingTransportMethod.SignalingRadio,
					AngleFormat = PositionAngleFormat.Decimal
				}
			};
			// Cast needs every cell settings object to be a TimeStepCellSettings; otherwise
			// ToArray throws InvalidCastException while it enumerates.
			Settings.SubTests[0].TimeSteps[0].Cells = Settings.CellSettings.Cast<TimeStepCellSettings> ().ToArray ();

			var gpsScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
			var collection1 = gpsScenario1.SatellitesCollection;
			// Every satellite is switched off first, so only the six set below are powered and
			// simulated in this scenario.
			collection1.DeactivateAllSatellites();

			var gps1 = new SpaceVehicleId(GnssStandard.Gps, 20);
			collection1.SetSatellitePower(gps1, (-146.0).dBm());
			collection1[gps1].IsSimulated = true;
			var gps2 = new SpaceVehicleId(GnssStandard.Gps, 32);
			collection1.SetSatellitePower(gps2, (-146.0).dBm());
			collection1[gps2].IsSimulated = true;

			var glonass1 = new SpaceVehicleId (GnssStandard.Glonass, 5);
			collection1.SetSatellitePower (glonass1, (-146.0).dBm ());
			collection1[glonass1].IsSimulated = true;
			var glonass2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			collection1.SetSatellitePower(glonass2, (-146.0).dBm());
			collection1[glonass2].IsSimulated = true;

			var beidou1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
			// This BeiDou satellite gets -141 dBm, 5 dB above the -146 dBm used for each of the
			// other eleven satellites in both scenarios.
			collection1.SetSatellitePower(beidou1, (-141.0).dBm());
			collection1[beidou1].IsSimulated = true;
			var beidou2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
			collection1.SetSatellitePower(beidou2, (-146.0).dBm());
			collection1[beidou2].IsSimulated = true;


			// The edited copy goes in at index 0; the second scenario goes in at index 1.
			Settings.LbsSettings.GnssSettings.InsertTestScenario (0, gpsScenario1);

			var additionalGpsScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
			var collection2 = additionalGpsScenario.SatellitesCollection;
			// As in the first scenario, the satellites are cleared before six others are enabled.
			collection2.DeactivateAllSatellites();

			var gps3 = new SpaceVehicleId(GnssStandard.Gps, 1);
			collection2.SetSatellitePower(gps3, (-146.0).dBm());
			collection2[gps3].IsSimulated = true;
			var gps4 = new SpaceVehicleId(GnssStandard.Gps, 8);
			collection2.SetSatellitePower(gps4, (-146.0).dBm());
			collection2[gps4].IsSimulated = true;

			var glonass3 = new SpaceVehicleId(GnssStandard.Glonass, 10);
			collection2.SetSatellitePower(glonass3, (-146.0).dBm());
			collection2[glonass3].IsSimulated = true;
			var glonass4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
			collection2.SetSatellitePower(glonass4, (-146.0).dBm());
			collection2[glonass4].IsSimulated = true;

			var beidou3 = new SpaceVehicleId(GnssStandard.Beidou, 25);
			collection2.SetSatellitePower(beidou3, (-146.0).dBm());
			collection2[beidou3].IsSimulated = true;
			var beidou4 = new SpaceVehicleId(GnssStandard.Beidou, 27);
			collection2.SetSatellitePower(beidou4, (-146.0).dBm());
			collection2[beidou4].IsSimulated = true;


			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, additionalGpsScenario);

			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			// This is read after ActiveScenario is set to 1, so the start time used below depends
			// on that assignment coming first.
			var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario ();

			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerSt;

			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
			// The week-based GPS time is reduced to seconds within the day; for example, 200000 %
			// 86400 = 27200 s, a time of day of 7:33:20.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

			// The reference location comes from scenario 0, not from the active scenario 1. It
			// replaces the 0,0,0 location set in the container above.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds (1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds (120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds (20);
			// Time assistance uses the time-of-day kind, with the 1800 ms maximum offset and 120 s
			// jump set just above.
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeOfDay;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtBeginningOfTestCase;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

			// Randomised locations stay between 0 and 500 m altitude and within 3000 m
			// horizontally of the reference position set above.
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters ();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters ();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters ();

			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ErrorModel;

			// The pass limits allow a 20.3 s response time and a 101.3 m horizontal accuracy. The
			// query values sent above are 20 s and 19.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = 101.3.Meters(),
				NumberOfIterations = 0,
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Sigma50, 50, 67), new SigmaXitem(XSigma.Sigma50, 100, 95) }
			};

			// This runs last, on the fully populated LbsSettings, so it sees every value set
			// above.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}
}
