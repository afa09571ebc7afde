/*
 * Defines one LBS signalling test case: GNSS positioning over LPP with one LTE and one FR1 NR cell
 * in an EN-DC setup. The constructor fills the metadata. ConfigureTestplanEditor limits which
 * cell, environment, positioning-method and protocol choices the testplan editor offers.
 * InitializeSettings builds the cell, network, subtest, LBS and limit settings in order. It copies
 * a predefined moving GNSS scenario, simulates two GPS, two Galileo and two BeiDou satellites in
 * it, and makes it active, so later fields can be read from it.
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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{

	/// <summary>
	/// A-GPS &amp; AGAL &amp; A-BDS Moving scenario and periodic update EN-DC Fr1 CPlane
	/// </summary>
	public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_13 : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC112_Ts37_571_13_7_13()
		{
			// The same Guid is both the test case identifier and the key for the
			// release-visibility lookup, so changing it affects both.
			var testcaseId = new Guid("FC5D318E-A5B6-492E-99F5-2EC592B1D178");
			Metadata = new TestMetadata()
			{
				TestcaseNumber = "13.7-13",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & AGAL & A-BDS Moving scenario and periodic update EN-DC Fr1 CPlane",
				TestcaseId = testcaseId,
				RadioAccessTechnologies = "Lte,Nr",
				RsProductInformation = Products.KC112,
				SpecificationData = Specifications.Ts37_571_1,
				IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
		}

		#region Overrides

		public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Fails fast, because every following step dereferences the configurator.
			if (configurator == null)
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

			// Two cells, paired as one LTE and one NR cell; the indexes 0 and 1 used below refer
			// to these two cells.
			var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
			cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// Limits NR bands to the FR1 set and excludes the None placeholder, even if it appears
			// in that set.
			cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The extra R&D bandwidth and channel options are added only when the availability
			// check passes; otherwise the cells keep the filters above.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
				cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}

			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.GnssPplOnly || x == GnssPositioningMethod.StandaloneAndPplAssisted).Rnd.All();

			// LPP is the only protocol offered in both the normal and the R&D selection.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
		}

		protected override void InitializeSettings()
		{
			// LTE comes first and NR second, the same order as editor cell indexes 0 and 1.
			Settings.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				},
				new NrCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				}
			};

			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false
			};

			Settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new []
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells =  Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};

			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
				SignalingTransport = SignalingTransportMethod.Rrc,
				AngleFormat = PositionAngleFormat.Formatted
			};

			// The satellite changes below are made on the copy that CreateWriteableCopy returns,
			// not on the static scenario.
			var gnssTestScenarioR99Subtest13 = (GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest13).CreateWriteableCopy();
			var satCol = gnssTestScenarioR99Subtest13.SatellitesCollection;
			// Everything is switched off first, so only the six satellites set below are
			// simulated.
			satCol.DeactivateAllSatellites();
			var sv = new SpaceVehicleId(GnssStandard.Gps, 1);
			// Each satellite gets its power before being marked as simulated. GPS is set to
			// -128.5, Galileo to -127.0 and BeiDou to -133.0.
			satCol.SetSatellitePower(sv, new PowerLog(-128.5));
			satCol[sv].IsSimulated = true;
			sv = new SpaceVehicleId(GnssStandard.Gps, 8);
			satCol.SetSatellitePower(sv, new PowerLog(-128.5));
			satCol[sv].IsSimulated = true;
			sv = new SpaceVehicleId(GnssStandard.Galileo, 15);
			satCol.SetSatellitePower(sv, new PowerLog(-127.0));
			satCol[sv].IsSimulated = true;
			sv = new SpaceVehicleId(GnssStandard.Galileo, 30);
			satCol.SetSatellitePower(sv, new PowerLog(-127.0));
			satCol[sv].IsSimulated = true;
			sv = new SpaceVehicleId(GnssStandard.Beidou, 25);
			satCol.SetSatellitePower(sv, new PowerLog(-133.0));
			satCol[sv].IsSimulated = true;
			sv = new SpaceVehicleId(GnssStandard.Beidou, 27);
			satCol.SetSatellitePower(sv, new PowerLog(-133.0));
			satCol[sv].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenarioR99Subtest13);
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			// The scenario chosen by the ActiveScenario number supplies the start time used for
			// the date and the time of day below.
			var activeTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Signalling;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;

			// The remainder of the time of week divided by 86400 gives the seconds into the
			// current day. For example, 190000 s into the week leaves 190000 − 2·86400 = 17200 s,
			// which is 04:46:40.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
			// This replaces the zero reference location set earlier with the default position of
			// the scenario inserted at index 0.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToD;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetInformationPeriodically;
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
				HorizontalAccuracy = Length.FromMeters(51.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				NumberOfIterations = 0,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
				{
					new SigmaXitem(XSigma.MaxHorizontalError, 50.0, 67.0),
					new SigmaXitem(XSigma.MaxHorizontalError, 100.0, 95.0)
				}
			};

			// Sigma evaluation uses the SigmaLimitsHorizontalAccuracy list in the limits container
			// set above.
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
			Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
			Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
			// With an infinite reporting amount and a 2 s interval, the 900 s measurement duration
			// covers about 900 / 2 = 450 reporting intervals.
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7a16MovingScenarioLppAssisted;
			// This call comes last, so it sees every LBS setting assigned in this method.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}

		#endregion
	}
}
