/*
 * Defines one GNSS signalling test case for a single NR standalone FR1 cell, using control-plane
 * transport and coarse time assistance. The constructor fills in the test's metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols the test plan editor offers. InitializeSettings builds the default settings in order:
 * cell, network, sub-test, LBS transport, two GNSS satellite scenarios, measurement parameters and
 * pass limits. It ends by handing the LBS container to
 * LbsContainerGnssSupport.InitializeDefaultContianer.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_11_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_11_B()
        {
            // This GUID feeds both TestcaseId and the ReleaseDefinition lookup that sets
            // IsVisible, so changing it changes the test's identity and its release visibility
            // together.
            var TestCaseId = new Guid("6834A02C-4E4A-4804-B487-DD789EEB072F");

            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.1-11_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO & A-BDS Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = TestCaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(TestCaseId),
                RuntimeInfo = new RuntimeInfo(
            averageRuntime: TimeSpan.FromMinutes(40),
            runtimeUncertaintyRange: TimeSpan.FromMinutes(5)
            ),
                IsVisibleWhenLicenseMissing = true
            };
        }
        /// <summary>
        /// Assigned in the constructor, so metadata is available before any settings are
        /// initialized.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator),
                  "configurator is null in ConfigureTestplanEditor");
            }

            // One cell scenario is created with a single NR cell at index 0. Its band list keeps
            // only FR1 values and drops NrBand.None.
            var cellSetupConfigurator = configurator.SetupCellScenario(1);
            cellSetupConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported for this test case, the same cell also gets every
            // bandwidth and low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellSetupConfigurator.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }
            // Environmental conditions are narrowed to four values (Nn, Ll, Ln, Lh), and the R&D
            // branch of this loop is opened with All.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                            x == EnvironmentalCondition.Ll ||
                            x == EnvironmentalCondition.Ln ||
                            x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Only the Msa and Msb positioning methods are offered.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msa ||
                            x == GnssPositioningMethod.Msb)
                .Rnd.All();
            // LPP is the only signalling protocol, in both the regular filter and the R&D filter.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Each block below writes into the same Settings instance. The order matters because
            // later assignments read values set earlier.
            var settings = Settings;
            //---------------------------Common parameter---------------------------
            settings.CellSettings =
             new ICellSettingsCommon[]
             {
                new NrCellSettings
                {
                 // A single SISO NR cell at physical cell id 0 and -85 dBm, with noise disabled.
                 PhysicalCellId = 0, // to allow change in time step settings
                 DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso, // to allow change in time step settings
                 UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso, // to allow change in time step settings
                 NoiseEnabled = false, // to allow change in time step settings
                 DownlinkPower = -85.0.dBm() // to allow change in time step settings
                }
             };
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2, // to allow change in time step settings
                EpsFallBack = false // #177716
            };

            //---------------------------Sub test 1---------------------------------
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // One sub-test with one 60-second time step. Its cells are the common cell
                    // settings cast element by element, so CellSettings must already be set here.
                    // Every entry must also be a TimeStepCellSettings, or Cast throws
                    // InvalidCastException when ToArray enumerates it.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                },
            };
            // The zero reference location set here is later overwritten with scenario 0's default
            // reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                new DoubleContest(0),
                new DoubleContest(0),
                new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Degree,
            };


            // Scenario index 0 is built from a writable copy of the subclause 7 subtest 11
            // scenario 1 template, so the template itself is not edited.
            var activeGnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            var activeSatllietCollection = activeGnssTestScenario.SatellitesCollection;

            // All satellites in the copy are deactivated first. Then six vehicles, two each from
            // GPS, GLONASS and BeiDou, are given a power and marked as simulated.
            activeSatllietCollection.DeactivateAllSatellites(); // Default all Disabled
                                                                // GPS Satellite
            var activeSat1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            activeSatllietCollection.SetSatellitePower(activeSat1, -141.0.dBm());
            activeSatllietCollection[activeSat1].IsSimulated = true;

            var activeSat2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            activeSatllietCollection.SetSatellitePower(activeSat2, -146.0.dBm());
            activeSatllietCollection[activeSat2].IsSimulated = true;

            // GLONASS Satellite
            var activeSat3 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            activeSatllietCollection.SetSatellitePower(activeSat3, -146.0.dBm());
            activeSatllietCollection[activeSat3].IsSimulated = true;

            var activeSat4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            activeSatllietCollection.SetSatellitePower(activeSat4, -146.0.dBm());
            activeSatllietCollection[activeSat4].IsSimulated = true;

            // BDS Satellite
            var activeSat5 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            activeSatllietCollection.SetSatellitePower(activeSat5, -139.0.dBm());
            activeSatllietCollection[activeSat5].IsSimulated = true;

            var activeSat6 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            activeSatllietCollection.SetSatellitePower(activeSat6, -144.0.dBm());
            activeSatllietCollection[activeSat6].IsSimulated = true;

            // The scenario is placed at index 0. The reference location read further down comes
            // from this index.
            settings.LbsSettings.GnssSettings.InsertTestScenario(
                    0, //index
                    activeGnssTestScenario);

            // Scenario index 1 is built the same way from the scenario 2 template, with its own
            // six satellites and power levels.
            var normalGnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            var satllietCollection = normalGnssTestScenario.SatellitesCollection;
            satllietCollection.DeactivateAllSatellites(); // Default all Disabled

            // GPS Satellite
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satllietCollection.SetSatellitePower(sat1, -141.0.dBm());
            satllietCollection[sat1].IsSimulated = true;

            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satllietCollection.SetSatellitePower(sat2, -146.0.dBm());
            satllietCollection[sat2].IsSimulated = true;

            // GLONASS Satellite
            var sat3 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satllietCollection.SetSatellitePower(sat3, -146.0.dBm());
            satllietCollection[sat3].IsSimulated = true;

            var sat4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satllietCollection.SetSatellitePower(sat4, -146.0.dBm());
            satllietCollection[sat4].IsSimulated = true;

            // BDS Satellite
            var sat5 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satllietCollection.SetSatellitePower(sat5, -144.0.dBm());
            satllietCollection[sat5].IsSimulated = true;

            var sat6 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satllietCollection.SetSatellitePower(sat6, -144.0.dBm());
            satllietCollection[sat6].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(
                    1, //index
                    normalGnssTestScenario);

            // Default value is normal Scenario(1typ) #177170 #177171
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario is set to 1 just before this call, so GetActiveScenario returns the
            // normal scenario at index 1. Its nominal start time then seeds the measurement date
            // and time.
            var testScenarioToUse = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true; // Default enable
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity; // Default "Sensitivity"

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenarioToUse.NominalStartTime;
            // The time of day is the GPS time of week modulo one day in seconds. For example,
            // 190000 s into the week gives 190000 % 86400 = 17200 s, which is 04:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenarioToUse.NominalStartTime.GpsTimeOfWeek % 86400);

            // Reset to default value #180415
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location is read from scenario index 0, not from the active index 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // MaximumOffset4ToD is set to 1.8 s and TimeJump4ToD to 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS request asks for horizontal accuracy 19 and a 20-second response time.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;// Refer chapter 4.8.7.2 of ProceduralDescription
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);// Refer chapter 4.8.7.2 of ProceduralDescription

            // Coarse time assistance is used. The ETC reset is sent once at test startup, and
            // reporting is single-shot.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse; // to allow change in time step settings #177164
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceOnTestStartup;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is switched off, even though sigma limits are still supplied in the
            // limits container below.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false; // Default not use. #177291

            // Random test locations are bounded to 0 to 500 m altitude and at most 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sensitivity_test; // Set based on test

            // The response time limit of 20.3 s sits slightly above the 20 s LPP response time
            // requested above. A minimum of zero residuals lets a response that lists no
            // satellites still be evaluated.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), //20.3s
				HorizontalAccuracy = Length.FromMeters(101.3), // 101.3m
                MinimumNumberOfResiduals = 0, // Set 0 to allow the no SVs in response case when NoSignal test case
                MaximumResidual = null,   // Unavailable
                MinimumResidual = null,   // Unavailable
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                        new SigmaXitem(XSigma.OneSigma, 50, 67),// Refer chapter 4.8.7.2 of ProceduralDescription
                        new SigmaXitem(XSigma.TwoSigma, 100, 95),
                },
                NumberOfIterations = 0,
			};

            // Called last, so it receives the LBS container after every scenario, measurement and
            // location value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
