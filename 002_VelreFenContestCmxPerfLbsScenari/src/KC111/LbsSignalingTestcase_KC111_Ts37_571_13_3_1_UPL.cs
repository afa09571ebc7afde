/*
 * Defines a signaling test case that checks A-GPS position accuracy over a pair of cells: LTE at
 * index 0 and NR restricted to FR1 bands at index 1, using an Option 3 deployment and user-plane
 * transport. The constructor fixes the metadata shown to the test framework.
 * ConfigureTestplanEditor limits what a test plan may vary: cells and bands, environmental
 * conditions, the two UE positioning methods, and the RRC and NAS protocols. InitializeSettings
 * fills the inherited Settings step by step: cells, network, one time step, LBS settings, two GNSS
 * scenarios, measurement values and limits, and then the default-container call. Its order matters
 * because later steps read objects that earlier steps create.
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
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    /// <summary>
    /// Sealed subclass of LbsGnssSignalingTestcaseBase that overrides only Metadata,
    /// ConfigureTestplanEditor and InitializeSettings, so the run-time behaviour comes from the
    /// base class working on the settings built here.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_3_1_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC111_Ts37_571_13_3_1_UPL()
		{
		  // The same fixed GUID serves as TestcaseId and as the key for
		  // ReleaseDefinition.IsInRelease, so changing it changes both the test case identity and
		  // whether it is visible.
		  var id = new Guid("1CA58629-378A-4701-8E2C-7F62C53F8C4E");
		  // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
		  // is not a strict semantic version, so a malformed build version fails here in the
		  // constructor; the runtime estimate is 40 minutes with a 5 minute uncertainty.
		  Metadata = new TestMetadata
			  {
				  TestcaseNumber = "13.3-1_UPL",
				  TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				  TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy EN-DC Fr1 UPlane",
				  TestcaseId = id,
				  RadioAccessTechnologies = "Lte,Nr",
				  RsProductInformation = Products.KC111,
				  SpecificationData = Specification.Specifications.Ts37_571_1,
				  IsVisible = ReleaseDefinition.IsInRelease(id),
				  RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
				  IsVisibleWhenLicenseMissing = true
			};
		}

        #region Properties

        /// <summary>
        /// Settable auto-property, assigned once by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Public Functions
        #region Testplan Editor Configuration

        /// <summary>
        /// Called if the user open the testplan editor for this test case in MsRT.
        /// If implemented then it is possible to create a testplan in the editor which has a dependency to this cmx perf test package.
        /// </summary>
        /// <param name="configurator">The interface to configure the test plan editor.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
            // Rejects a null configurator up front, before any of the chained calls below would
            // dereference it.
            if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// Two cells are set up here, and the indices used below must match this EN-DC setup:
			// cell 0 is configured as LTE and cell 1 as NR.
			var setupEnDc = configurator
				.SetupCellScenario(2)
				.SetupEnDc(1, 1);
			setupEnDc.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider());
			// The band filter keeps only values found in NrBandExtensions.EnumValuesFr1 and always
			// drops NrBand.None, even if the FR1 list contains it.
			setupEnDc.SetupNrCell(1)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

			// Only when R&D availability is reported for this test case are all bandwidths and the
			// low/mid/high channel types enabled on the Rnd configuration of both cells; otherwise
			// the per-band bandwidth providers alone decide.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				setupEnDc.SetupLteCell(0).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh().Nop();

				setupEnDc.SetupNrCell(1).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh().Nop();
			}

			// Of the EnvironmentalCondition values, only Nn, Ll, Ln and Lh pass the filter into
			// the loop.
			configurator.EnumLoop<EnvironmentalCondition>()
			.Filter(x => x == EnvironmentalCondition.Nn
					  || x == EnvironmentalCondition.Ll
					  || x == EnvironmentalCondition.Ln 
                      || x==EnvironmentalCondition.Lh)
			.Rnd.All();

			// Only UE-assisted and UE-based GNSS positioning are offered.
			configurator.EnumLoop<GnssPositioningMethod>()
			.Filter(x => x == GnssPositioningMethod.Ue_Assisted 
                      || x == GnssPositioningMethod.Ue_Based)
			.Rnd.All();

			// The protocol loop and its Rnd side are both limited to Rrc and Nas with the same
			// predicate.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Rrc || x== SignalingProtocolType.Nas)
				.Rnd.Filter(x=>x == SignalingProtocolType.Rrc || x== SignalingProtocolType.Nas);
		}

        #endregion
        #endregion

        #region protected Functions

        /// <summary>
        /// Fills every part of the inherited settings. The cells must exist before the time step
        /// casts them, and the LBS container must exist before its GNSS settings are read.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Settings is read once into lbsSettings, and every assignment below goes through this
            // variable.
            var lbsSettings = Settings;

            // The array order LTE, then NR matches cell indices 0 and 1 in the editor setup; both
            // cells use PCI 0, SISO in each direction, no noise and -85 dBm downlink power.
            lbsSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                }
            };

            lbsSettings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

		  // One sub-test with one time step.
		  lbsSettings.SubTests = new SubTestContainer[]
		  {
              new SubTestContainer
              {
                  TimeSteps = new[]
                  {
                      new TimeStepSettings
                      {
                          // Cast<TimeStepCellSettings>() throws InvalidCastException if any cell
                          // settings object is not a TimeStepCellSettings, and it needs
                          // CellSettings to be set first.
                          Timeout = TimeSpan.FromSeconds(60),
                          Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                      },
                  }
              }
		  };

            // The all-zero reference location given here is replaced further down by the default
            // reference position of the scenario at index 0.
            lbsSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = default(PositionAngleFormat)
            };

            // Read from the LbsSettingsContainer just created, so this line has to follow its
            // assignment.
            var gnssSettings = lbsSettings.LbsSettings.GnssSettings;
            // First scenario: every satellite is deactivated, and then exactly eight GPS vehicles
            // (1, 4, 11, 17, 19, 20, 23, 28) are each given a power of -130 and marked as
            // simulated.
            var testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection1 = testScenario1.SatellitesCollection;
            satellitesCollection1.DeactivateAllSatellites();
            var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection1.SetSatellitePower(spaceVehicleId, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId].IsSimulated = true;
            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellitesCollection1.SetSatellitePower(spaceVehicleId2, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId2].IsSimulated = true;
            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection1.SetSatellitePower(spaceVehicleId3, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId3].IsSimulated = true;
            var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection1.SetSatellitePower(spaceVehicleId4, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId4].IsSimulated = true;
            var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesCollection1.SetSatellitePower(spaceVehicleId5, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId5].IsSimulated = true;
            var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection1.SetSatellitePower(spaceVehicleId6, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId6].IsSimulated = true;
            var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesCollection1.SetSatellitePower(spaceVehicleId7, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId7].IsSimulated = true;
            var spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection1.SetSatellitePower(spaceVehicleId8, new PowerLog(-130));
            satellitesCollection1[spaceVehicleId8].IsSimulated = true;
            // Stored at index 0; the reference position is later taken from this index.
            gnssSettings.InsertTestScenario(0, testScenario1);

            // Second scenario, built the same way with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28
            // at -130; 1, 17 and 28 are shared with the first set.
            var testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection = testScenario2.SatellitesCollection;
            satellitesCollection.DeactivateAllSatellites();
            var spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection.SetSatellitePower(spaceVehicleId9, new PowerLog(-130));
            satellitesCollection[spaceVehicleId9].IsSimulated = true;
            var spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellitesCollection.SetSatellitePower(spaceVehicleId10, new PowerLog(-130));
            satellitesCollection[spaceVehicleId10].IsSimulated = true;
            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection.SetSatellitePower(spaceVehicleId11, new PowerLog(-130));
            satellitesCollection[spaceVehicleId11].IsSimulated = true;
            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satellitesCollection.SetSatellitePower(spaceVehicleId12, new PowerLog(-130));
            satellitesCollection[spaceVehicleId12].IsSimulated = true;
            var spaceVehicleId13 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection.SetSatellitePower(spaceVehicleId13, new PowerLog(-130));
            satellitesCollection[spaceVehicleId13].IsSimulated = true;
            var spaceVehicleId14 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesCollection.SetSatellitePower(spaceVehicleId14, new PowerLog(-130));
            satellitesCollection[spaceVehicleId14].IsSimulated = true;
            var spaceVehicleId15 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellitesCollection.SetSatellitePower(spaceVehicleId15, new PowerLog(-130));
            satellitesCollection[spaceVehicleId15].IsSimulated = true;
            var spaceVehicleId16 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection.SetSatellitePower(spaceVehicleId16, new PowerLog(-130));
            satellitesCollection[spaceVehicleId16].IsSimulated = true;
            gnssSettings.InsertTestScenario(1, testScenario2);
            // Index 1 makes the second scenario active, so the scenario date and time of day below
            // come from it.
            gnssSettings.ActiveScenario = 1;
            var activeTestScenario = gnssSettings.GetActiveScenario();
            gnssSettings.TestEnable = true;
            gnssSettings.TestType = GnssTestType.Performance;
            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds; for example a time of week
            // of 100000 s gives 13600 s, that is 03:46:40.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Uses scenario 0, not the active scenario 1, as the source of the reference position.
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS values ask for 10 horizontal accuracy and a 20 s response time, while the
            // pass limits further down allow 31.3 m and 20.3 s.
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie=10;
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeAssistance_BTS;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.INIT;
            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Height is bounded between 0 and 500 m, and a random location may lie up to 3000 m
            // from the reference position.
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case3;

            // Pass/fail limits: 20.3 s response time and 31.3 m horizontal accuracy, with no
            // residual bounds and zero set for iterations and minimum residual count.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {

                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma_X_100, 50, 67),
                    new SigmaXitem(XSigma.Sigma_X_100, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Called last so that it sees the fully populated LbsSettings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }



        #endregion
    }
}
