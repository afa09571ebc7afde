/*
 * Sets up a GNSS positioning test case for a single NR FR1 cell in standalone deployment. The
 * constructor fills the test metadata. ConfigureTestplanEditor limits which bands and loop values
 * can be chosen. InitializeSettings writes cell, network, sub-test, LBS and GNSS settings into
 * this.Settings. It builds two GNSS scenarios, each with three GPS and three Galileo satellites at
 * -146, and makes the second one active. The last step, after every value is set, is to hand the
 * LBS container to LbsContainerGnssSupport.InitializeDefaultContianer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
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
	using VelreFen.Contest.CommonTypes;
	using VelreFen.Contest.CommonTypes.Enumerations;
	using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    using Semver;

	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_8_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_8_B()
		{
            // One GUID serves two roles: it becomes TestcaseId and it is the key passed to
            // ReleaseDefinition.IsInRelease, which decides visibility.
            var testIdentifier = System.Guid.Parse("87A07042-E063-4BE3-BAE3-C70488962A29");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-8_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Fine time assistance SA FR1 Cplane",
				TestcaseId = testIdentifier,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testIdentifier),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }



		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator before any setup call is made on it.
			if (configurator == null)
			{
				throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
			}

			// The scenario is set up with argument 1, and only cell index 0 is configured on it,
			// both here and in the R&D branch below.
			var rootCS = configurator.SetupCellScenario(1);
			rootCS
				.SetupNrCell(0)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// The extra Rnd options for cell 0 (all bandwidths and low/mid/high channels) apply
			// only when the R&D provider reports availability for this test case.
			if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				rootCS
					.SetupNrCell(0)
					.Rnd.EnableAllBandwidths()
    				.SetChannelTypeLowMidHigh()
					.Nop();
			}
			// Four environmental conditions remain: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.Autonomous).Rnd.All();
			// The same single-value filter is applied to the main loop and to its Rnd branch, so
			// both offer only UserPlaneSecureUserPlaneLocation.
			configurator.EnumLoop<SignalingProtocolType>()
				.Filter(x => x == SignalingProtocolType.UserPlaneSecureUserPlaneLocation)
				.Rnd
				.Filter(x => x == SignalingProtocolType.UserPlaneSecureUserPlaneLocation);
		}

		protected override void InitializeSettings()
		{

            var rfCommon = this.Settings;
            // One SISO NR cell at -85 dBm with noise off; later steps use this array as the cells
            // of the time step.
            rfCommon.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                }
            };
			rfCommon.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
#pragma warning disable 0618
				EpsFallBack = false,
#pragma warning restore 0618
			};


            // Reads this.Settings again; the sub-test below relies on CellSettings having been
            // assigned above.
            var result = this.Settings;
			result.SubTests = new[]
			{
				new SubTestContainer
				{
					TimeSteps = new[]
					{
						new TimeStepSettings
						{							
							// Cast<TimeStepCellSettings> throws during ToArray if an entry is not
							// of that type, so each cell settings object placed in CellSettings
							// must be one.
							Timeout = TimeSpan.FromSeconds(60.0),
							Cells = result.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						}
					},
				}
			};
			// This zero reference location is temporary; it is replaced with scenario 0's default
			// position once both scenarios are inserted.
			result.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), Length.Zero),
				SignalingTransport = SignalingTransportMethod.SignalingTransportNone,
				AngleFormat = PositionAngleFormat.AngleFormatWgs84,
			};
			var gnssSettings = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
			var SatCol = gnssSettings.SatellitesCollection;
			// All satellites are switched off first, so only the six set below are simulated, each
			// at power -146.
			SatCol.DeactivateAllSatellites();
			var Sat7432_1_1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			SatCol.SetSatellitePower(Sat7432_1_1, new PowerLog(-146.000));
			SatCol[Sat7432_1_1].IsSimulated = true;
			var Sat7432_2_1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			SatCol.SetSatellitePower(Sat7432_2_1, new PowerLog(-146.000));
			SatCol[Sat7432_2_1].IsSimulated = true;
			var Sat7432_3_1 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
			SatCol.SetSatellitePower(Sat7432_3_1, new PowerLog(-146.000));
			SatCol[Sat7432_3_1].IsSimulated = true;
			var Sat7432_4_1 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
			SatCol.SetSatellitePower(Sat7432_4_1, new PowerLog(-146.000));
			SatCol[Sat7432_4_1].IsSimulated = true;
			var Sat7432_5_1 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
			SatCol.SetSatellitePower(Sat7432_5_1, new PowerLog(-146.000));
			SatCol[Sat7432_5_1].IsSimulated = true;
			var Sat7432_6_1 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
			SatCol.SetSatellitePower(Sat7432_6_1, new PowerLog(-146.000));
			SatCol[Sat7432_6_1].IsSimulated = true;
			// Scenario 1's satellite set goes in at index 0; the active-scenario index and
			// GetTestScenario(0) below depend on this order.
			result.LbsSettings.GnssSettings.InsertTestScenario(0, gnssSettings);
			var gnssSettings7432_2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
			var SatCol7432_2 = gnssSettings7432_2.SatellitesCollection;
			// Same pattern for the second scenario: deactivate all, then enable GPS 1, 8, 26 and
			// Galileo 15, 26, 30.
			SatCol7432_2.DeactivateAllSatellites();
			var Sat7432_2_1_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_1_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_1_1].IsSimulated = true;
			var Sat7432_2_2_1 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_2_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_2_1].IsSimulated = true;
			var Sat7432_2_3_1 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_3_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_3_1].IsSimulated = true;
			var Sat7432_2_4_1 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_4_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_4_1].IsSimulated = true;
			var Sat7432_2_5_1 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_5_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_5_1].IsSimulated = true;
			var Sat7432_2_6_1 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
			SatCol7432_2.SetSatellitePower(Sat7432_2_6_1, new PowerLog(-146.000));
			SatCol7432_2[Sat7432_2_6_1].IsSimulated = true;
			result.LbsSettings.GnssSettings.InsertTestScenario(1, gnssSettings7432_2);

			// Index 1 makes the second inserted scenario active, so start date and time of day
			// come from it.
			result.LbsSettings.GnssSettings.ActiveScenario = 1;
			var ActivGnssScenario = result.LbsSettings.GnssSettings.GetActiveScenario();
			result.LbsSettings.GnssSettings.TestEnable = true;
			result.LbsSettings.GnssSettings.TestType = GnssTestType.UTDFTest;
			result.LbsSettings.MeasurementSettings.ScenarioDateTime = ActivGnssScenario.NominalStartTime;
			// Time of day is GPS time of week modulo one day, e.g. 200000 s gives 200000 - 2·86400
			// = 27200 s, i.e. 07:33:20.
			result.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(ActivGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			result.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// The reference location is taken from scenario 0 even though scenario 1 is active.
			result.LbsSettings.ReferenceLocation = result.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// Time-of-day assistance allows a maximum offset of 1.8 s and a jump of 120 s.
			result.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			result.LbsSettings.MeasurementSettings.TimeJump4ToD       = TimeSpan.FromSeconds(120);
			// The requested QoS is 19 for horizontal accuracy with a 20 s response time; the
			// limits below set 20.3 s and 101.3 m.
			result.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			result.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
			result.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTime;
			result.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtEveryAssistanceDataRequest;
			result.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			result.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			//Additional settings
			result.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
			result.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
			// Random locations stay between 0 m and 500 m above sea level and within 3000 m of the
			// reference position.
			result.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
			result.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TypeBench1;
            // Residual checks are left off, with a zero minimum count and null bounds; sigma
            // evaluation was disabled above, so the sigma items are set but not used for
            // evaluation.
            result.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = 101.3.Meters(),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
		        {
			        new SigmaXitem(XSigma.Sigma50, 50, 67.0),
			        new SigmaXitem(XSigma.Sigma50, 100, 95.0)
		        },
                NumberOfIterations = 0,
            };

			LbsContainerGnssSupport.InitializeDefaultContianer(result.LbsSettings);
		}
	}
}
