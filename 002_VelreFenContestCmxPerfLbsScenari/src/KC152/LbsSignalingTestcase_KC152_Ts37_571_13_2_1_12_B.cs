/*
 * Defines a positioning test case with an NR cell: it fills in the test case metadata, narrows the
 * choices offered in the test plan editor, and builds the default settings. The constructor
 * assigns Metadata. ConfigureTestplanEditor limits the selectable bands, environmental conditions,
 * positioning methods and signaling protocol. InitializeSettings builds one cell, one sub-test
 * with one time step, two GNSS scenarios with six simulated satellites each, the measurement
 * parameters and the pass limits. Order matters inside InitializeSettings: the cells must exist
 * before the time step copies them, and both scenarios must be inserted before one is made active
 * and read.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_12_B : 
        LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_12_B()
        {			
			// The same GUID becomes TestcaseId and is also the key for the release lookup that
			// sets IsVisible, so changing it affects both.
			var guid = new Guid("21772623-1BA0-44DC-9FD1-7653A1A4778C");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)
                ),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator) 
        {
			// Rejects a null configurator before any setup call is made on it.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}
			var cellScenarioConfigurator = configurator.SetupCellScenario(1);
			// Cell 0 offers only bands in the FR1 enum set, and NrBand.None is excluded
			// explicitly.
			cellScenarioConfigurator.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);			

			// Only when R&D availability reports true does cell 0 also get all bandwidths and low,
			// mid and high channel types.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
			cellScenarioConfigurator.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
			}
			// Only four of the environmental conditions are selectable, and the Rnd branch is
			// given all of them.
			configurator.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
				.Rnd.All();				
			// Two assisted positioning methods are offered, and Rnd receives all of them.
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssistedAssistanceAvailabilityIndicator || x == GnssPositioningMethod.MsAssistedMultiSetOnlyAssistanceDataProvided).Rnd.All();
			// RrcLte is the only protocol left after filtering, on both the main branch and the
			// Rnd branch.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.RrcLte).Rnd.
				Filter(x => x == SignalingProtocolType.RrcLte);			
        }

        protected override void InitializeSettings() 
        {			
			// A single cell with physical cell ID 0, SISO in both directions, noise disabled and
			// -85 dBm downlink power.
			Settings.CellSettings = new ICellSettingsCommon[]
			{new NrCellSettings
			{
				PhysicalCellId = 0,
				DownlinkAntennaSystem = AntennaSystem.Siso,
				UplinkAntennaSystem = AntennaSystem.Siso,
				NoiseEnabled = false,
				DownlinkPower = -85d.dBm()
			}	};
			Settings.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false
			};
			Settings.SubTests = new []
			{
				new SubTestContainer
				{
					TimeSteps = new []
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}		
				}
			};
			// Specific settings.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0)),
				SignalingTransport = SignalingTransportMethod.RrcSbassirconsbrrcLpp,
				AngleFormat = PositionAngleFormat.DegMinSecXxddMMmmss
			};
			var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
			var gpsTestSs = gnssTestScenario.SatellitesCollection;
			// All satellites are deactivated first, so only the six set below are simulated: GPS
			// 20 at -141 and five others at -146.
			gpsTestSs.DeactivateAllSatellites();
			var s1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			gpsTestSs.SetSatellitePower(s1, new PowerLog(-141));
			gpsTestSs[s1].IsSimulated = true;

			var s2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
			gpsTestSs.SetSatellitePower(s2, new PowerLog(-146));
			gpsTestSs[s2].IsSimulated = true;

			var s3 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
			gpsTestSs.SetSatellitePower(s3, new PowerLog(-146));
			gpsTestSs[s3].IsSimulated = true;

			var s4 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
			gpsTestSs.SetSatellitePower(s4, new PowerLog(-146));
			gpsTestSs[s4].IsSimulated = true;

			var s5 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
			gpsTestSs.SetSatellitePower(s5, new PowerLog(-146));
			gpsTestSs[s5].IsSimulated = true;

			var s6 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			gpsTestSs.SetSatellitePower(s6, new PowerLog(-146));
			gpsTestSs[s6].IsSimulated = true;
									
			// The first scenario goes in at index 0, and GetTestScenario(0) later reads its
			// reference position.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
			// The second scenario repeats the same pattern with different satellites; GLONASS 20
			// is used in both scenarios.
			var gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
			var gpsTestSs1 = gnssTestScenario1.SatellitesCollection;
			gpsTestSs1.DeactivateAllSatellites();
			var s11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			gpsTestSs1.SetSatellitePower(s11, new PowerLog(-141));
			gpsTestSs1[s11].IsSimulated = true;

			var s21 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			gpsTestSs1.SetSatellitePower(s21, new PowerLog(-146));
			gpsTestSs1[s21].IsSimulated = true;

			var s31 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
			gpsTestSs1.SetSatellitePower(s31, new PowerLog(-146));
			gpsTestSs1[s31].IsSimulated = true;

			var s41 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
			gpsTestSs1.SetSatellitePower(s41, new PowerLog(-146));
			gpsTestSs1[s41].IsSimulated = true;

			var s51 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
			gpsTestSs1.SetSatellitePower(s51, new PowerLog(-146));
			gpsTestSs1[s51].IsSimulated = true;

			var s61 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
			gpsTestSs1.SetSatellitePower(s61, new PowerLog(-146));
			gpsTestSs1[s61].IsSimulated = true;
									
			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario1);
			// Index 1 selects the second scenario, and its nominal start time drives the date and
			// time-of-day settings below.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.SingleInstalledSignal;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
			// GPS time of week modulo 86400 gives seconds into the day, e.g. 200000 % 86400 =
			// 27200 s, i.e. 07:33:20.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
			
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// Replaces the zero location set in the container above with scenario 0's default
			// position, even though scenario 1 is the active one.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; 
			// A time-of-day offset of up to 1800 ms and a 120 s time jump are configured for the
			// time-of-day handling.
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			// The QoS requested from the device is horizontal accuracy 19 and a 20 s response
			// time, while the limits below allow 20.3 s and 101.3 m.
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			// Coarse time assistance is sent; the ETC reset is sent once on the maximum offset,
			// and reporting is single shot.
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.coarseTime;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceSendOnMaximumOffset;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			// With sigma evaluation off, the SigmaLimitsHorizontalAccuracy entries in the limits
			// container are not the active criterion here.
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;			
			// Random locations stay between 0 m and 500 m above sea level and within 3000 m of the
			// reference position.
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ClassA;
			
			// Residual checks are disabled by a minimum count of 0 and null bounds, and
			// NumberOfIterations is 0.
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3d),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
				{
					new SigmaXitem(XSigma.Sigma68, 50.0, 67),
					new SigmaXitem(XSigma.Sigma68, 100, 95)
				},
				NumberOfIterations = 0
			};
			// Runs last, so it sees every LbsSettings value assigned above.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
