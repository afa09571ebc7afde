/*
 * Builds one location-based test case: an A-GPS accuracy run over an EN-DC link with one LTE cell
 * and one FR2 NR cell, with LPP signalling. The constructor fills in the test metadata.
 * ConfigureTestplanEditor limits the cell setup and the loop values that the test plan editor
 * offers. InitializeSettings fills the shared Settings object with cell, network, time-step and
 * LBS values. It then sets two GPS satellite scenarios, makes the second one active and sets the
 * pass limits.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;
using VelreFen.Contest.CommonTypes.Enumerations;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	/// <summary>
	/// Sealed test case; the base class supplies Settings and calls the overrides.
	/// </summary>
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_4 : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC212_Ts37_571_13_3_4() : base()
		{
			// The same GUID is used as the test case ID and as the key for the release check
			// below, so both must change together.
			var guid = new Guid("8DCACE50-D06C-4B89-90E6-A5BADB2BA96C");
			// Visibility depends on ReleaseDefinition.IsInRelease for this GUID, but the case
			// stays visible when the license is missing.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "13.3-4",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy EN-DC Fr2 CPlane",
				TestcaseId = guid,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC212,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(guid),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true,
			};
		}

		public override ITestMetadata Metadata { get; set; }

		/// <summary>
		/// Throws ArgumentNullException if no configurator is given; otherwise it only narrows the
		/// editor's choices and sets no test values.
		/// </summary>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}

			// Two cells joined as EN-DC. SetupLteCell(0) and SetupNrCell(1) below address this
			// pair by index.
			var cellConfiguratorEndc = configurator.SetupCellScenario(2)
													.SetupEnDc(1, 1);
			cellConfiguratorEndc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// Offers only NR bands in the FR2 list, and also drops NrBand.None in case that list
			// contains it.
			cellConfiguratorEndc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
												.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

			// The extra bandwidth and low/mid/high channel options are added only when RnD
			// availability is reported for this test case.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellConfiguratorEndc.SetupLteCell(0).Rnd
												.EnableAllBandwidths()
												.SetChannelTypeLowMidHigh()
												.Nop();
				cellConfiguratorEndc.SetupNrCell(1).Rnd
												.EnableAllBandwidths()
												.SetChannelTypeLowMidHigh()
												.Nop();
			}


			// Of all EnvironmentalCondition values, only Nn, Ll, Ln and Lh are offered, and all
			// four are then selected in the Rnd view.
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x == EnvironmentalCondition.Nn
									|| x == EnvironmentalCondition.Ll
									|| x == EnvironmentalCondition.Ln
									|| x == EnvironmentalCondition.Lh)
						.Rnd.All();


			// Both UE-based and UE-assisted positioning are offered and selected.
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeBased
																	|| x == GnssPositioningMethod.UeAssistedRequestLocationInformation)
															.Rnd.All();
			// LPP is the only protocol, both in the general filter and in the Rnd filter, matching
			// the Lpp transport set in InitializeSettings.
			configurator.EnumLoop<SignalingProtocolType>()
						.Filter(x => x == SignalingProtocolType.Lpp)
						.Rnd
						.Filter(x => x == SignalingProtocolType.Lpp);
		}


		protected override void InitializeSettings()
		{
			// Both cells use SISO on uplink and downlink, with noise off and -85 dBm downlink
			// power. Array order matters: the time step below copies these cells in this order.
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm(),
				},
				new NrCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85d.dBm(),
				},
			};

			Settings.NetworkSettings = new NetworkSettingsContainer()
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false
			};

			// One sub-test with a single time step that has a 60 s timeout.
			Settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new[]
					{
						new TimeStepSettings
						{
							// Cast makes each cell settings object be used as a
							// TimeStepCellSettings. If one is not of that type, ToArray throws
							// InvalidCastException. The cells must be assigned before this step
							// runs.
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						},
					},
				}
			};

			// The zero reference location set here is only a starting value. It is replaced later
			// by the default reference position of scenario 0.
			Settings.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
				SignalingTransport = SignalingTransportMethod.Lpp,
				AngleFormat = PositionAngleFormat.DecimalDegree,
			};

			// Works on a writeable copy of the predefined scenario. After all satellites are
			// turned off, only GPS vehicles 1, 11, 17, 19, 23 and 28 are simulated, each at
			// -128.5.
			IGnssTestScenario scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
			var satCollection0 = scenario1.SatellitesCollection;
			satCollection0.DeactivateAllSatellites();
			var id_0 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satCollection0.SetSatellitePower(id_0, new PowerLog(-128.5));
			satCollection0[id_0].IsSimulated = true;
			var id_1 = new SpaceVehicleId(GnssStandard.Gps, 11);
			satCollection0.SetSatellitePower(id_1, new PowerLog(-128.5));
			satCollection0[id_1].IsSimulated = true;
			var id_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satCollection0.SetSatellitePower(id_2, new PowerLog(-128.5));
			satCollection0[id_2].IsSimulated = true;
			var id_3 = new SpaceVehicleId(GnssStandard.Gps, 19);
			satCollection0.SetSatellitePower(id_3, new PowerLog(-128.5));
			satCollection0[id_3].IsSimulated = true;
			var id_4 = new SpaceVehicleId(GnssStandard.Gps, 23);
			satCollection0.SetSatellitePower(id_4, new PowerLog(-128.5));
			satCollection0[id_4].IsSimulated = true;
			var id_5 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satCollection0.SetSatellitePower(id_5, new PowerLog(-128.5));
			satCollection0[id_5].IsSimulated = true;
			// Scenario 1 is stored at index 0.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

			// The second scenario follows the same pattern, with GPS vehicles 1, 7, 8, 17, 27 and
			// 28 at -128.5 each.
			IGnssTestScenario scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
			var satCollection1 = scenario2.SatellitesCollection;
			satCollection1.DeactivateAllSatellites();
			var id_6 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satCollection1.SetSatellitePower(id_6, new PowerLog(-128.5));
			satCollection1[id_6].IsSimulated = true;
			var id_7 = new SpaceVehicleId(GnssStandard.Gps, 7);
			satCollection1.SetSatellitePower(id_7, new PowerLog(-128.5));
			satCollection1[id_7].IsSimulated = true;
			var id_8 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satCollection1.SetSatellitePower(id_8, new PowerLog(-128.5));
			satCollection1[id_8].IsSimulated = true;
			var id_9 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satCollection1.SetSatellitePower(id_9, new PowerLog(-128.5));
			satCollection1[id_9].IsSimulated = true;
			var id_10 = new SpaceVehicleId(GnssStandard.Gps, 27);
			satCollection1.SetSatellitePower(id_10, new PowerLog(-128.5));
			satCollection1[id_10].IsSimulated = true;
			var id_11 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satCollection1.SetSatellitePower(id_11, new PowerLog(-128.5));
			satCollection1[id_11].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
			// Makes index 1 (scenario2) active, while the reference location below is still taken
			// from index 0.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			// This read must come after the ActiveScenario assignment so that it returns
			// scenario2, whose nominal start time sets the measurement clock.
			var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ParallelForSupl;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
			// GPS time of week modulo 86400 gives seconds into the day. For example, 200000 s of
			// week minus 2 × 86400 leaves 27200 s, so TimeOfDay is 07:33:20.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// Sets the allowed time-of-day offset to 1.8 s and the time jump to 120 s.
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

			// The LPP QoS asks for 6 m horizontal accuracy within 20 s. The limits further down
			// allow 16.3 m and 20.3 s.
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.MillisecondsAndOffsetOnly;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachRun;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Sets the altitude range to 0–500 m and allows up to 3000 m random offset from the
			// reference position.
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Eutra_RB;
			// The L1 and L5 link names are added to a list, and that list is then registered for
			// GPS in the dictionary. Together with IsMultiFrequency this sets up the
			// dual-frequency run.
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
			Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
			Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

			// Residual limits are switched off: zero required residuals and no minimum or maximum.
			// Sigma evaluation was disabled above, so SigmaLimitsHorizontalAccuracy is set but not
			// applied by these settings.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
				{
					ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
					HorizontalAccuracy = Length.FromMeters(16.3),
					MinimumNumberOfResiduals = 0,
					MaximumResidual = null,
					MinimumResidual = null,
					SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.X0, 50, 67), new SigmaXitem(XSigma.X0, 100, 95) },
					NumberOfIterations = 0
				};
			// Runs last, after all LBS settings above have been filled in.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}
}
