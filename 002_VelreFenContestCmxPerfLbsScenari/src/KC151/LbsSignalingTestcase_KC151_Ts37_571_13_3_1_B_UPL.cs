/*
 * Defines one GNSS signaling test case for an NR cell that sends positioning over the user plane.
 * The constructor builds the metadata that identifies and describes the test.
 * ConfigureTestplanEditor limits the editor to one FR1 cell and to chosen environmental
 * conditions, positioning methods and signaling protocols. InitializeSettings fills the base
 * class's Settings container in a fixed order: cell, network, a single timed sub-test, LBS
 * transport, two edited satellite scenarios, measurement parameters, pass limits, and a last
 * defaulting call.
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

using static VelreFen.Contest.CommonTypes.DoubleExtensions;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    /// <summary>
    /// testpackage for test number 13.3-1_B_UPL
    /// </summary>
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_3_1_B_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Parses the version with Strict style, so a SemVer string that is not strictly valid
        /// makes construction throw. RuntimeInfo is given two durations, 40 and 5 minutes.
        /// </summary>
        public LbsSignalingTestcase_KC151_Ts37_571_13_3_1_B_UPL()
        {
            // The same GUID feeds both TestcaseId and the ReleaseDefinition lookup, so changing it
            // changes both the test's identity and whether it is visible.
            Guid id = new Guid("39B15BF5-0912-4B4F-B4DA-CC3378A89127");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-1_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, before any editor setup runs.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Only cell index 0 exists in this one-cell scenario. Its bands are limited to the FR1
            // list, and NrBand.None is removed even if that list contains it.
            var cell = configurator.SetupCellScenario(numberOfCells: 1);
            cell.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra Rnd options (every bandwidth, plus low/mid/high channel placement) are
            // added only when the provider reports R&D availability for this test case.
            if(RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions can be chosen: Nn, Ll, Ln and Lh. The Rnd branch
            // then takes All of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd
                    .All();
            // The positioning method loop keeps only GPS and Galileo.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.Gps || x == GnssPositioningMethod.Galileo)
                .Rnd
                    .All();
            // The protocol loop keeps LPP and LPM. Unlike the two loops above, its Rnd branch
            // repeats the same filter instead of calling All.
            configurator
                .EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpm)
                .Rnd
                    .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpm);
        }

        /// <summary>
        /// Every assignment below goes through the local alias, so all of them change the one
        /// Settings object.
        /// </summary>
        protected override void InitializeSettings()
        {
            LbsConformanceContainer containerConformTest = Settings;

            containerConformTest.CellSettings =
                new ICellSettingsCommon[]
                {
                    new NrCellSettings()
                    {
                        // One cell with PCI 0, SISO in both directions, noise off and -85 dBm
                        // downlink power.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm(),
                    }
                };

            // SA deployment (Option2) with EPS fallback turned off.
            containerConformTest.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One sub-test holding one 60-second time step. The step's Cells are built by casting
            // each CellSettings entry to TimeStepCellSettings, so CellSettings must already be set
            // here, and each entry must be of a type that can be cast, or Cast throws.
            containerConformTest.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = containerConformTest.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude/longitude/height set here does not last: it is overwritten further
            // down with scenario 0's DefaultReferencePosition.
            containerConformTest.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Deg
            };

            // Edits go to the object that CreateWriteableCopy returns. That object is then put
            // into the GNSS settings at index 0.
            var scenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var coll = scenario.SatellitesCollection;

            // Every satellite is switched off first, so only the eight vehicles set below (1, 4,
            // 11, 17, 19, 20, 23, 28) take part. Each one gets -130 power and IsSimulated set to
            // true.
            coll.DeactivateAllSatellites();

            SpaceVehicleId sv = new SpaceVehicleId(GnssStandard.Gps, 1);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 4);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 11);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 17);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 19);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 20);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 23);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            sv = new SpaceVehicleId(GnssStandard.Gps, 28);
            coll.SetSatellitePower(sv, new PowerLog(-130.0));
            coll[sv].IsSimulated = true;

            // The first edited scenario goes in at index 0. Later, the reference position is read
            // from this index.
            containerConformTest.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // Built the same way as the first scenario: all satellites off, then vehicles 1, 7, 8,
            // 15, 17, 26, 27 and 28 each get -130 power and are simulated.
            var galileoScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var galileoColl = galileoScenario.SatellitesCollection;

            galileoColl.DeactivateAllSatellites();

            SpaceVehicleId sv2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 15);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 26);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            sv2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            galileoColl.SetSatellitePower(sv2, new PowerLog(-130.0));
            galileoColl[sv2].IsSimulated = true;

            // Goes in at index 1 and is made the active scenario. So testScenario below, and the
            // start times taken from it, come from this second scenario, while the reference
            // location comes from index 0.
            containerConformTest.LbsSettings.GnssSettings.InsertTestScenario(1, galileoScenario);
            containerConformTest.LbsSettings.GnssSettings.ActiveScenario = 1;

            var testScenario = containerConformTest.LbsSettings.GnssSettings.GetActiveScenario();
            containerConformTest.LbsSettings.GnssSettings.TestEnable = true;
            containerConformTest.LbsSettings.GnssSettings.TestType = GnssTestType.SpecifiedScenario;

            // Set waud specific value early so it is present early in tpl
            containerConformTest.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400, the number of seconds in a day.
            // For example, a time of week of 200000 s gives 200000 − 2×86400 = 27200 s, which is
            // 07:33:20.
            containerConformTest.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            containerConformTest.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            containerConformTest.LbsSettings.ReferenceLocation = containerConformTest.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a time-of-day offset of up to 1.8 s and a 120 s time jump.
            containerConformTest.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            containerConformTest.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The LPP QoS fields request a horizontal accuracy of 10 and a response time of 20 s.
            // The response time limit further down (20.3 s) is slightly above this requested
            // value.
            containerConformTest.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            containerConformTest.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);

            // Coarse time assistance, an ETC reset sent once per signaling session, and
            // single-shot reporting. Sigma evaluation is turned off even though sigma limits are
            // filled in below.
            containerConformTest.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            containerConformTest.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSignalingSession;
            containerConformTest.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            containerConformTest.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The random test location must lie between 0 and 500 m above sea level and no more
            // than 3000 m from the reference position.
            containerConformTest.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            containerConformTest.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            containerConformTest.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // Marks these settings with the 3GPP test case value TC13_3_1_2.
            containerConformTest.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC13_3_1_2;

            // The pass limits are a 20.3 s response time and 31.3 m horizontal accuracy. No
            // minimum count of residuals is required and no residual bounds are set. The sigma
            // list pairs multipliers with percentages, (50, 67) and (100, 95), and
            // NumberOfIterations is 0.
            containerConformTest.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),   // Response time limit
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(31.3), // 3GPP Horizontal Accuracy
                MinimumNumberOfResiduals = 0, //SMRS goal, FixedOffsetNone
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>() { new SigmaXitem(XSigma.Mul, 50.0, 67.0), new SigmaXitem(XSigma.Mul, 100, 95.0) },
                NumberOfIterations=0
            };

            // Runs last, on the fully filled LbsSettings, after every explicit value above has
            // been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(containerConformTest.LbsSettings);
        }
    }
}
