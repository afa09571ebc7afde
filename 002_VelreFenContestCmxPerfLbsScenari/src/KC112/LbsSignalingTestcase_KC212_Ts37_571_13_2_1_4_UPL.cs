/*
 * Defines a GPS sensitivity signaling testcase over EN-DC, with one LTE cell and one FR2 NR cell.
 * The constructor fills fixed metadata. ConfigureTestplanEditor limits which bands, bandwidths,
 * environmental conditions, positioning methods and protocols the test plan can offer.
 * InitializeSettings builds the default settings: cells, network, one time step, and two GPS
 * scenarios with six simulated satellites each. It makes the second scenario active and derives
 * the scenario start times from it, then sets the limits and finally passes LbsSettings to
 * LbsContainerGnssSupport.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_4_UPL : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_4_UPL() : base()
		{
			// This one Guid is both the TestcaseId and the key ReleaseDefinition uses to decide
			// visibility, so changing it affects both.
			System.Guid id = new Guid("84F12CA2-9AC6-4D22-9CBC-EB09C3B758D8");
			// The version is parsed strictly from GitVersionInformation.SemVer, and
			// SemVersion.Parse throws if that string is not strict semantic versioning.
			// RuntimeInfo receives 40 and 5 minutes.
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "13.2.1-4_UPL",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
				TestcaseId = id,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC212,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(id),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		public override ITestMetadata Metadata { get; set; }
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails fast, because every later call goes through the configurator.
			if (null == configurator)
			{
				throw new System.ArgumentNullException(nameof(configurator),"configurator is null in ConfigureTestplanEditor");
			}
			// Two cells in EN-DC form, so index 0 is set up as LTE and index 1 as NR; these
			// indexes match the order of Settings.CellSettings below.
			var scenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
			scenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// Keeps only bands found in the FR2 value list and drops NrBand.None in any case.
			scenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
					.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && (x != NrBand.None));

			// Runs only when the R&D provider reports availability; it then opens all bandwidths
			// and low/mid/high channel types on both cells, and each chain is closed with Nop.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				scenario
					.SetupLteCell(0)
						.Rnd.EnableAllBandwidths()
							.SetChannelTypeLowMidHigh()
								.Nop();

				scenario
					.SetupNrCell(1)
						.Rnd.EnableAllBandwidths()
							.SetChannelTypeLowMidHigh()
								.Nop();
			}

			// Only four environmental conditions pass the filter: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition>()
						.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
									|| x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
						.Rnd.All();

			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x == GnssPositioningMethod.Ue_Based || x == GnssPositioningMethod.Ue_Assisted)
						.Rnd.All();

			// The main filter and the Rnd filter both keep the same two protocol types, so either
			// view offers only LPP and the TS 37.355 protocol.
			configurator.EnumLoop<SignalingProtocolType>()
								.Filter(x => x == SignalingProtocolType.TS_36_355_LPP || x == SignalingProtocolType.TS_37_355_LTE_Positioning_Protocol)
								.Rnd
								.Filter(x => x == SignalingProtocolType.TS_36_355_LPP || x == SignalingProtocolType.TS_37_355_LTE_Positioning_Protocol);
		}

		protected override void InitializeSettings()
		{
			#region Container defaults

			// The array order must match the editor setup, LTE first and NR second. Both cells use
			// PCI 0, SISO, no noise and -85 dBm downlink.
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
					UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				},
				new NrCellSettings
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
					UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				}
			};

			// Option3 is the EN-DC deployment, with LTE as the anchor for the NR cell.
			Settings.NetworkSettings = new NetworkSettingsContainer()
			{
					DeploymentOption = NetworkArchitectureDeployment.Option3,
					EpsFallBack = false,
			};

			Settings.SubTests = new[]
			{
				new SubTestContainer()
				{
					// A single 60 s time step covers the run. Cast<TimeStepCellSettings> throws
					// InvalidCastException during ToArray if either cell settings object is not a
					// TimeStepCellSettings.
					TimeSteps = new[]
					{
						new TimeStepSettings()
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() // all cells 
						}
					}
				}
			};

			// This zero reference location is only a placeholder, because it is replaced by the
			// first scenario's default reference position further down.
			Settings.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(latitude: 0d, longitude: 0d, altitude: new Length(0d)),
				SignalingTransport = SignalingTransportMethod.Lte, // LPP or RRC container internally 
				AngleFormat = PositionAngleFormat.Degrees
			};

			// The template is copied with CreateWriteableCopy and cast to IGnssTestScenario, and
			// the cast throws if the copy does not implement that interface.
			var scenario_KC212_Sc7_4_u2 = (IGnssTestScenario)Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();

			SatelliteCollection satellitesCollection1 = scenario_KC212_Sc7_4_u2.SatellitesCollection;
			// All satellites are switched off first, so only the six GPS PRNs below end up
			// simulated: PRN 1 at -141 and PRNs 11, 17, 19, 23 and 28 at -146, 5 dB weaker.
			satellitesCollection1.DeactivateAllSatellites();

			var SvId_KC212_Sc7_4_u1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u1, new CommonTypes.PowerLog(-141));
			satellitesCollection1[SvId_KC212_Sc7_4_u1].IsSimulated = true;
			var SvId_KC212_Sc7_4_u2 = new SpaceVehicleId(GnssStandard.Gps, 11);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u2, new CommonTypes.PowerLog(-146));
			satellitesCollection1[SvId_KC212_Sc7_4_u2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u3 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u3, new CommonTypes.PowerLog(-146));
			satellitesCollection1[SvId_KC212_Sc7_4_u3].IsSimulated = true;
			var SvId_KC212_Sc7_4_u4 = new SpaceVehicleId(GnssStandard.Gps, 19);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u4, new CommonTypes.PowerLog(-146));
			satellitesCollection1[SvId_KC212_Sc7_4_u4].IsSimulated = true;
			var SvId_KC212_Sc7_4_u5 = new SpaceVehicleId(GnssStandard.Gps, 23);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u5, new CommonTypes.PowerLog(-146));
			satellitesCollection1[SvId_KC212_Sc7_4_u5].IsSimulated = true;
			var SvId_KC212_Sc7_4_u6 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satellitesCollection1.SetSatellitePower(SvId_KC212_Sc7_4_u6, new CommonTypes.PowerLog(-146));
			satellitesCollection1[SvId_KC212_Sc7_4_u6].IsSimulated = true;

			// Inserted at index 0, so ActiveScenario = 0 would select this scenario.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 0, scenario_KC212_Sc7_4_u2);

			// The second scenario follows the same pattern with PRNs 1, 7, 8, 17, 27 and 28. PRN 1
			// is again at -141 and the other five are at -146.
			var scenario_KC212_Sc7_4_u3 = (IGnssTestScenario)Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
			
			SatelliteCollection satellitesCollection = scenario_KC212_Sc7_4_u3.SatellitesCollection;
			satellitesCollection.DeactivateAllSatellites();

			var SvId_KC212_Sc7_4_u1_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u1_sc_2, new CommonTypes.PowerLog(-141));
			satellitesCollection[SvId_KC212_Sc7_4_u1_sc_2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u2_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 7);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u2_sc_2, new CommonTypes.PowerLog(-146));
			satellitesCollection[SvId_KC212_Sc7_4_u2_sc_2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u3_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u3_sc_2, new CommonTypes.PowerLog(-146));
			satellitesCollection[SvId_KC212_Sc7_4_u3_sc_2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u4_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u4_sc_2, new CommonTypes.PowerLog(-146));
			satellitesCollection[SvId_KC212_Sc7_4_u4_sc_2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u5_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 27);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u5_sc_2, new CommonTypes.PowerLog(-146));
			satellitesCollection[SvId_KC212_Sc7_4_u5_sc_2].IsSimulated = true;
			var SvId_KC212_Sc7_4_u6_sc_2 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satellitesCollection.SetSatellitePower(SvId_KC212_Sc7_4_u6_sc_2, new CommonTypes.PowerLog(-146));
			satellitesCollection[SvId_KC212_Sc7_4_u6_sc_2].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, scenario_KC212_Sc7_4_u3);

			// Index 1 selects the second inserted scenario, and its nominal start time drives the
			// date and time-of-day values below.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.GnssSensitivity;

			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime; 			
			// Taking the week time modulo 86400 gives the seconds into the current day. For
			// example, TOW 400000 minus four full days (345600) leaves 54400 s, which is 15:06:40.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400); // GPS TOW of day
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0; // start immediatly

			// The reference position comes from the scenario at index 0, not from the active
			// scenario at index 1.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(index: 0).DefaultReferencePosition;

			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

			// The requested response time is 20 s, and the response-time limit below is 0.3 s
			// above it.
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);

			// Coarse time assistance combined with the sensitivity test type gives the variant
			// named in the metadata description.
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every10;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

			// The altitude range runs from 0 to 500 m, and the random location offset from the
			// reference position is at most 3000 m.
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sensitivity;
			// The same list instance holding L1 and L5 is stored in the dictionary under GPS, so
			// any later change to the list also shows through the dictionary entry.
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
			Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
			Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
			Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

			#endregion

			#region Testcase specific modifications

			// Pass limits are 20.3 s response time and 101.3 m horizontal accuracy. Residual
			// checks are disabled by the zero minimum and null bounds, and the sigma items are
			// given as 50/67 and 100/95.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.X1, 50, 67), new SigmaXitem(XSigma.X1, 100, 95) },
				NumberOfIterations = 0
			};

			#endregion

			// Called last so the helper sees the fully populated LbsSettings, including the
			// inserted scenarios and the multi-frequency entries.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
	}

}
