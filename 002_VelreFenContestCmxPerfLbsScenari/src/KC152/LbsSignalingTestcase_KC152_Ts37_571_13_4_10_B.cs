/*
 * Defines one GNSS positioning signaling test case with a single FR1 NR cell and two satellite
 * scenarios of GPS and BeiDou satellites. The constructor fills the metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols the test plan editor offers. InitializeSettings builds the Settings container in
 * order: cell first, then network, sub-tests, LBS settings, both satellite scenarios, measurement
 * settings, limits, and finally the default-container call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Nr;

// ReSharper disable InconsistentNaming

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_10_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once. The same Guid is used both as TestcaseId and as the key for
        /// the release-visibility lookup, so the two always agree.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_10_B()
        {
            var id = new Guid("A2D9306E-B432-4624-B685-48F8759CAD34");
            // The version comes from the build's SemVer string, parsed in strict style, so a
            // version string that is not strict SemVer makes the constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-10_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Dynamic Range SA FR1 Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Holds the value assigned in the constructor. Because it is settable, callers can replace
        /// it later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Narrows the choices in the test plan editor to one cell scenario with NR cell 0. The RnD
        /// extras are added only when RnD products are available. A null configurator throws before
        /// any setup is done.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Cell scenario
            ICellScenarioConfigurator cfg = configurator.SetupCellScenario(1);

            // Cell configurator
            cfg.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x=> NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // RND
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only in the RnD case and adds all bandwidths plus low, mid and high channel
                // types on top of the filtered bands.
                cfg.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Test Conditions
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Offers only the two UE-assisted positioning methods, and under RnD all of them.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssistedWithoutPositionInformation || x == GnssPositioningMethod.UeAssistedWithPreferredAccuracy).Rnd.All();
            // LPP is the only protocol offered, in both the normal filter and the RnD filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LPP).Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        /// <summary>
        /// Later steps read values set by earlier ones: SubTests copies CellSettings, and the
        /// measurement times come from the active scenario. Reordering these blocks would therefore
        /// break the settings.
        /// </summary>
        protected override void InitializeSettings()
        {
            LbsConformanceContainer cfg = Settings;

			cfg.CellSettings = new ICellSettingsCommon[]
			{
				new NrCellSettings
				{
					// Single SISO cell with noise off and a fixed downlink power. It is the only
					// entry, so sub-test cells and band settings refer to it.
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				}
			};

			cfg.NetworkSettings = new NetworkSettingsContainer
			{
				DeploymentOption = NetworkArchitectureDeployment.Option2,
				EpsFallBack = false
			};

			// One sub-test with one 60-second time step whose cells are the cell settings above,
			// cast element by element.
			cfg.SubTests = new[] 
			{
				new SubTestContainer
				{
					TimeSteps = new TimeStepSettings[]
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = cfg.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};

			cfg.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(0.0.Degrees(), 0.0.Degrees(), 0.0.Meters()),
				SignalingTransport = SignalingTransportMethod.Auto,
				AngleFormat = PositionAngleFormat.Decimal,
			};

			// All edits below are made on the object returned by CreateWriteableCopy, and that
			// object is then inserted at index 0.
			IGnssTestScenario g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel1 = (IGnssTestScenario) GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
			SatelliteCollection affectedSatellites = g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel1.SatellitesCollection;
			// Deactivating everything first means only the six satellites set below take part:
			// three GPS and three BeiDou, each with its own power and marked as simulated.
			affectedSatellites.DeactivateAllSatellites();
			SpaceVehicleId sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
			affectedSatellites.SetSatellitePower(sv1, new PowerLog(-128.2));
			affectedSatellites[sv1].IsSimulated = true;
			SpaceVehicleId sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			affectedSatellites.SetSatellitePower(sv2, new PowerLog(-146.0));
			affectedSatellites[sv2].IsSimulated = true;
			SpaceVehicleId sv3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
			affectedSatellites.SetSatellitePower(sv3, new PowerLog(-146.0));
			affectedSatellites[sv3].IsSimulated = true;
			SpaceVehicleId sv4 = new SpaceVehicleId(GnssStandard.Beidou,1, -1);
			affectedSatellites.SetSatellitePower(sv4, new PowerLog(-127.7));
			affectedSatellites[sv4].IsSimulated = true;
			SpaceVehicleId sv5 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
			affectedSatellites.SetSatellitePower(sv5, new PowerLog(-144.0));
			affectedSatellites[sv5].IsSimulated = true;
			SpaceVehicleId sv6 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
			affectedSatellites.SetSatellitePower(sv6, new PowerLog(-144.0));
			affectedSatellites[sv6].IsSimulated = true;
			cfg.LbsSettings.GnssSettings.InsertTestScenario(0, g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel1);

			// Same pattern for the second scenario, using a different satellite set, inserted at
			// index 1.
			IGnssTestScenario g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel2 = (IGnssTestScenario) GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
			SatelliteCollection affectedSatellites0 = g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel2.SatellitesCollection;
			affectedSatellites0.DeactivateAllSatellites();
			SpaceVehicleId sv10 = new SpaceVehicleId(GnssStandard.Gps,1, -1);
			affectedSatellites0.SetSatellitePower(sv10, new PowerLog(-128.2));
			affectedSatellites0[sv10].IsSimulated = true;
			SpaceVehicleId sv11 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			affectedSatellites0.SetSatellitePower(sv11, new PowerLog(-146.0));
			affectedSatellites0[sv11].IsSimulated = true;
			SpaceVehicleId sv12 = new SpaceVehicleId(GnssStandard.Gps,26, -1);
			affectedSatellites0.SetSatellitePower(sv12, new PowerLog(-146.0));
			affectedSatellites0[sv12].IsSimulated = true;
			SpaceVehicleId sv13 = new SpaceVehicleId(GnssStandard.Beidou,15, -1);
			affectedSatellites0.SetSatellitePower(sv13, new PowerLog(-132.7));
			affectedSatellites0[sv13].IsSimulated = true;
			SpaceVehicleId sv14 = new SpaceVehicleId(GnssStandard.Beidou,25, -1);
			affectedSatellites0.SetSatellitePower(sv14, new PowerLog(-144.0));
			affectedSatellites0[sv14].IsSimulated = true;
			SpaceVehicleId sv15 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
			affectedSatellites0.SetSatellitePower(sv15, new PowerLog(-144.0));
			affectedSatellites0[sv15].IsSimulated = true;
			cfg.LbsSettings.GnssSettings.InsertTestScenario(1, g_EUTRA_PERF_KC131_Ts37_571_1_7_10_TestModel2);

			cfg.LbsSettings.GnssSettings.ActiveScenario = 1;
			IGnssTestScenario activeScenario = cfg.LbsSettings.GnssSettings.GetActiveScenario();
			cfg.LbsSettings.GnssSettings.TestEnable = true;
			cfg.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
			cfg.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// Takes GPS time of week modulo one day in seconds. For example, a time of week of
			// 90000 s gives 90000 % 86400 = 3600 s, which is 01:00.
			cfg.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
			cfg.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// Reads scenario 0 explicitly, not the active scenario, so the reference position and
			// the start time come from different scenarios.
			cfg.LbsSettings.ReferenceLocation = cfg.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// Time-of-day tolerance of 1.8 s and time jump of 120 s. The LPP QoS values here are
			// 19 for horizontal accuracy and 20 s for response time.
			cfg.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			cfg.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			cfg.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			cfg.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			cfg.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Generic;
			cfg.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryDynamicRequest;
			cfg.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			cfg.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Altitude range of 0 to 500 m, with random locations allowed up to 3000 m from the
			// reference position.
			cfg.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			cfg.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			cfg.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
			cfg.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Eutra;

			cfg.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Cep50, 50, 67), new SigmaXitem(XSigma.Cep50, 100, 95) },
				NumberOfIterations = 0
			};

			// Called last, so it sees every LbsSettings value assigned above.
			LbsContainerGnssSupport.InitializeDefaultContianer(cfg.LbsSettings);
        }
    }
}
