/*
 * Defines one GNSS positioning test case for a two-cell EN-DC setup, with an LTE cell at index 0
 * and an FR1 NR cell at index 1, in three steps. The constructor fills in the metadata.
 * ConfigureTestplanEditor declares the cells, bands and loops a user can choose from.
 * InitializeSettings builds the runtime settings, including two custom GNSS satellite scenarios,
 * and activates the second of them. Cell indices 0 and 1 have to match in the editor and in the
 * CellSettings array, and InitializeSettings must set every LBS value before it hands the
 * container to the final default initialization call.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_5 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_5()
        {
            // The same GUID is used as TestcaseId and for the release check, so the test's
            // visibility always follows its own identity.
            var testcaseId = new Guid("3AD45571-5690-4CC5-9128-9269A16A299D");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-5",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Nominal Accuracy EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),

                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// The constructor assigns this property, and it stays settable through the override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard fails early with a descriptive message, before any fluent setup call can
            // run on a null configurator.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are declared and then joined by SetupEnDc, and both cell setups below
            // reuse this scenario object.
            var cellscenario = configurator
				.SetupCellScenario(numberOfCells: 2u)
				.SetupEnDc(1u, 1u);

			// Index 0 is the LTE cell, which matches the first entry of Settings.CellSettings.
			cellscenario.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider());

			// Only FR1 NR bands are offered, and NrBand.None is excluded even though it may appear
			// in the FR1 enumeration.
			cellscenario.SetupNrCell(1)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            
            // The extra R&D options are added only when the availability provider returns true. In
            // that case both cells get all bandwidths and low, mid and high channel choices.
            if(RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                 cellscenario
                    .SetupLteCell(0).Rnd
                    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
 
                 cellscenario
                   .SetupNrCell(1).Rnd
                   .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }


			// Four environmental conditions are offered, and all of them are enabled on the Rnd
			// branch.
			configurator.EnumLoop<EnvironmentalCondition>()
            .Filter((x) => x == EnvironmentalCondition.Nn
            || x == EnvironmentalCondition.Ll
            || x == EnvironmentalCondition.Ln
            || x == EnvironmentalCondition.Lh).Rnd.All();

			// Both UE-assisted and UE-based GNSS positioning are offered.
			configurator.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
				.Rnd.All();
			// NrRrcOnly is the only signaling protocol allowed.
			configurator.EnumLoop<SignalingProtocolType>()
				   .Filter(x => x == SignalingProtocolType.NrRrcOnly)
				   .Rnd
				   .Filter(x => x == SignalingProtocolType.NrRrcOnly);
		}
        /// <summary>
        /// Order matters in this method. CellSettings must exist before SubTests, which reuse that
        /// array, and the LBS container must be complete before InitializeDefaultContianer runs at
        /// the end.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Array positions 0 (LTE) and 1 (NR) match the cell indices used in
            // ConfigureTestplanEditor.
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
                    DownlinkPower = -85d.dBm()
                }
            };
            // Option3 matches the EN-DC cell scenario set up in the editor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // There is a single subtest with one time step, and that step has a 60-second
                    // timeout.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // This zero reference location is a placeholder until it is replaced from scenario 0
            // further down.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // The first custom scenario starts from the predefined scenario 1 and has its
            // satellite set rebuilt below.
            var customGnssTestScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
                
          

            var satCollection = customGnssTestScenario.SatellitesCollection;
            // Every satellite is switched off first, so that only the six set below (three GPS,
            // then three GLONASS) are active.
            satCollection.DeactivateAllSatellites();

            // Each satellite follows the same pattern: set its power, then mark it simulated
            // through the collection indexer. All GPS entries use -128.5 and all GLONASS entries
            // use -131.
            var satellite = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-128.5));
            satCollection[satellite].IsSimulated = true;
            satellite = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-128.5));
            satCollection[satellite].IsSimulated = true;
            satellite = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-128.5));
            satCollection[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-131));
            satCollection[satellite].IsSimulated = true;
            satellite = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-131));
            satCollection[satellite].IsSimulated = true;
            satellite = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollection.SetSatellitePower(satellite, new PowerLog(-131));
            satCollection[satellite].IsSimulated = true;

            // Inserting at position 0 makes this scenario reachable later as GetTestScenario(0).
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, customGnssTestScenario);



            // The second scenario repeats the same steps on predefined scenario 2, with a
            // different set of satellite numbers.
            var customGnssTestScenario_2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
          


            var satCollection_2 = customGnssTestScenario_2.SatellitesCollection;
            satCollection_2.DeactivateAllSatellites();

            var satellite_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-128.5));
            satCollection_2[satellite_2].IsSimulated = true;
            satellite_2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-128.5));
            satCollection_2[satellite_2].IsSimulated = true;
            satellite_2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-128.5));
            satCollection_2[satellite_2].IsSimulated = true;

            satellite_2 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-131));
            satCollection_2[satellite_2].IsSimulated = true;
            satellite_2 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-131));
            satCollection_2[satellite_2].IsSimulated = true;
            satellite_2 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollection_2.SetSatellitePower(satellite_2, new PowerLog(-131));
            satCollection_2[satellite_2].IsSimulated = true;

            // Inserting at position 1 is what lets ActiveScenario = 1 below select this scenario.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, customGnssTestScenario_2);

            // The active index is set before GetActiveScenario is read, so the start time and time
            // of day below come from the second scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var replayScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ReplaySignalGenerator;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = replayScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 seconds gives the time of day. For example,
            // 349200 s modulo 86400 leaves 3600 s, which is 01:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(replayScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0, even though scenario 1 is the active
            // one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The requested response time of 20 s is checked against the 20.3 s ResponseTimeLimit
            // set in the limits container below.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.DynamicWithFrameRequest;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // The random location offset from the reference position is capped at 3000 m, and the
            // altitude ranges from 0 to 500 m.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TraceabilityAndDynamicRangeToleranceLimitValidation;
            // Sigma evaluation is turned off above, so horizontal accuracy is judged against the
            // fixed 16.3 m limit. The sigma list is still filled in.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.Sigma67, 50, 67),
                        new SigmaXitem(XSigma.Sigma67, 100, 95)
                    },
                NumberOfIterations = 0
            };

            // This call comes last so that the default initialization sees every LBS value set
            // above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
