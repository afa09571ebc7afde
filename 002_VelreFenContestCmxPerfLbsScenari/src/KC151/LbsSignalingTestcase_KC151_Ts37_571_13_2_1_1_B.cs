/*
 * Defines one GNSS signaling test case on a single NR FR1 cell. The constructor fills in the test
 * metadata. ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and protocols the test plan loops over. InitializeSettings fills the shared Settings
 * object with one cell, one subtest, control-plane LBS settings, two GPS satellite scenarios and
 * the pass limits. Inside InitializeSettings the steps depend on their order: cells come before
 * the subtest that reuses them, scenarios are inserted before one is made active and read back,
 * and the default container initialization runs last on the finished LbsSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelreFen.Contest.CmxPerf.Interfaces;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    /// <summary>
    /// A concrete test case: it adds metadata, the test-plan filters and the settings values to
    /// what LbsGnssSignalingTestcaseBase provides.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_2_1_1_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC151_Ts37_571_13_2_1_1_B()
        {
            // A fixed GUID, used twice: as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, which decides IsVisible.
            Guid testcaseId = new Guid("E3D18750-96BF-479E-845D-BCE8179C7D02");
            // RuntimeInfo receives two durations, 40 and 5 minutes. IsVisibleWhenLicenseMissing is
            // true, so the metadata allows the test to be shown even without a license.
            Metadata = new TestMetadata
            {
                // ~TESTCASE_PROPERTIES_BEGIN~
                TestcaseNumber = "13.2.1-1_B", // TTTT.SS.ff-nn_x
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance SA FR1 Cplane",

                // Unique identifier for each test case
                TestcaseId = testcaseId,

                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(05)),
                // ~TESTCASE_PROPERTIES_END~
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// The setter is public, so code outside the constructor can replace the metadata object as
        /// well as read it.
        /// </summary>
        public override ITestMetadata Metadata { set; get; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once on a null configurator, before any loop is configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // ~TESTACASE_CELLSCENARIO_CONFIGURATION_BEGIN~
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
                // Cell 0 of cell scenario 1 gets its per-band bandwidths from
                // NrBandwidthPerCellProvider. The band filter keeps a band only if it is in the
                // FR1 list and is not NrBand.None.
                cellScenarioConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())//configure per bands the low,mid and high scs/bw
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);//apply filters if needed

            // The Rnd block runs only when GetRnDAvailabilityForTestCase returns true. Otherwise
            // cell 0 keeps just the band setup above. Nop closes the fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())//RND test cases section
            {
                cellScenarioConfigurator
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions remain in the loop: Nn, Ll, Ln and Lh. Rnd.All
            // applies no further restriction on the Rnd side.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // The positioning-method loop keeps only Assisted and UeBased.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // The protocol loop keeps only Lpp, both in the normal filter and on the Rnd side.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
            // ~TESTACASE_CELLSCENARIO_CONFIGURATION_END~
        }

        // To overwrite the specific settings of the LbsConformanceContainer
        protected override void InitializeSettings()
        {
            // ~TESTCASE_PARAMETER_INITIALIZATIONS_BEGIN~
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // A single SISO NR cell with PCI 0, no noise and -85 dBm downlink. SubTests
                    // below reuses this array.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };
            // Uses deployment option 2 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            // One subtest with a single time step. The time step gets a 60 s timeout and reuses
            // the cell settings above.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> needs every element of CellSettings to be
                            // a TimeStepCellSettings. If one is not, ToArray throws
                            // InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                }
            };
            // The zero reference location set here is a placeholder. Later in this method it is
            // replaced by scenario 0's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Builds the first GNSS scenario from a copy of the predefined scenario 1. All
            // satellites are deactivated first, then eight GPS vehicles are added. SV 1 is set to
            // -141 dBm and SVs 4, 11, 17, 19, 20, 23 and 28 to -146 dBm, each marked IsSimulated.
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satCollection = testScenario.SatellitesCollection;
            // The collection is cleared first, so the scenario holds only the power and simulation
            // settings applied below.
            satCollection.DeactivateAllSatellites();
            var satelliteGps1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollection.SetSatellitePower(satelliteGps1, -141.dBm());
            satCollection[satelliteGps1].IsSimulated = true;
            var satelliteGps4 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satCollection.SetSatellitePower(satelliteGps4, -146.dBm());
            satCollection[satelliteGps4].IsSimulated = true;
            var satelliteGps11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satCollection.SetSatellitePower(satelliteGps11, -146.dBm());
            satCollection[satelliteGps11].IsSimulated = true;
            var satelliteGps17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCollection.SetSatellitePower(satelliteGps17, -146.dBm());
            satCollection[satelliteGps17].IsSimulated = true;
            var satelliteGps19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satCollection.SetSatellitePower(satelliteGps19, -146.dBm());
            satCollection[satelliteGps19].IsSimulated = true;
            var satelliteGps20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollection.SetSatellitePower(satelliteGps20, -146.dBm());
            satCollection[satelliteGps20].IsSimulated = true;
            var satelliteGps23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satCollection.SetSatellitePower(satelliteGps23, -146.dBm());
            satCollection[satelliteGps23].IsSimulated = true;
            var satelliteGps28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCollection.SetSatellitePower(satelliteGps28, -146.dBm());
            satCollection[satelliteGps28].IsSimulated = true;

            // Scenario 1 goes in at index 0. Later this method reads that index for the reference
            // position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            // The second scenario follows the same pattern on predefined scenario 2. SV 1 is set
            // to -141 dBm and SVs 7, 8, 15, 17, 26, 27 and 28 to -146 dBm. The b-suffixed
            // variables only keep the names separate; the vehicle IDs are the same as in the first
            // scenario.
            var testScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satCollection2 = testScenario2.SatellitesCollection;
            satCollection2.DeactivateAllSatellites();
            var satelliteGps1b = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollection2.SetSatellitePower(satelliteGps1b, -141.dBm());
            satCollection2[satelliteGps1b].IsSimulated = true;
            var satelliteGps7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satCollection2.SetSatellitePower(satelliteGps7, -146.dBm());
            satCollection2[satelliteGps7].IsSimulated = true;
            var satelliteGps8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollection2.SetSatellitePower(satelliteGps8, -146.dBm());
            satCollection2[satelliteGps8].IsSimulated = true;
            var satelliteGps15 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satCollection2.SetSatellitePower(satelliteGps15, -146.dBm());
            satCollection2[satelliteGps15].IsSimulated = true;
            var satelliteGps17b = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCollection2.SetSatellitePower(satelliteGps17b, -146.dBm());
            satCollection2[satelliteGps17b].IsSimulated = true;
            var satelliteGps26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCollection2.SetSatellitePower(satelliteGps26, -146.dBm());
            satCollection2[satelliteGps26].IsSimulated = true;
            var satelliteGps27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satCollection2.SetSatellitePower(satelliteGps27, -146.dBm());
            satCollection2[satelliteGps27].IsSimulated = true;
            var satelliteGps28b = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCollection2.SetSatellitePower(satelliteGps28b, -146.dBm());
            satCollection2[satelliteGps28b].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            // Index 1 is where testScenario2 was just inserted. The timing values below come from
            // that scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read only after ActiveScenario is set, so that the nominal start time used below
            // belongs to the selected scenario.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s, the number of seconds in a day.
            // For example, a time of week of 100000 s gives 100000 % 86400 = 13600 s, which is
            // 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Takes the reference position from scenario 0, not from the active scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Selects coarse time assistance. ETC reset is sent at every measurement occasion,
            // with single-shot reporting.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendInEveryMeasurementOccasion;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is limited to 0–500 m above sea level. The random location may be up to
            // 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceFoundationalTestcase;
            // Limits for judging each fix: a response time of 20.3 s, measured against the 20 s
            // requested in QoS, and a horizontal accuracy of 101.3 m. Residual checks are off: the
            // minimum count is 0 and the bounds are null. The sigma list holds two X67 items, but
            // UseSigmaEvaluation was set to false above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                /*---LBS limits configuartions---*/
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X67, 50, 67),
                    new SigmaXitem(XSigma.X67, 100, 95)
                },
                NumberOfIterations = 0
            };
            // Runs last, so the default container initialization works on the LbsSettings fully
            // filled in above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);  
            // ~TESTCASE_PARAMETER_INITIALIZATIONS_END~
        }
    }
}
