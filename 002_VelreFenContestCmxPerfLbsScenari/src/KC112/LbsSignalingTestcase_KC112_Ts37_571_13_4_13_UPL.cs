/*
 * Defines one GNSS location test case that runs over a two-cell LTE plus NR (EN-DC) link. The
 * constructor fixes the test's identity, version and runtime estimate. ConfigureTestplanEditor
 * sets which cell, environment, positioning-method and protocol choices the test plan editor
 * offers. InitializeSettings fills the inherited Settings object step by step: cells, network, one
 * sub-test, two GNSS satellite scenarios with the second one active, timing, measurement options
 * and pass limits, and finally a call to the default-container helper.
 */
using System;
using System.Linq;

using Semver;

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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// A-GPS &amp; AGAL &amp; A-BDS Dynamic Range EN-DC Fr1 UPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_13_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc />
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_13_UPL()
        {
            // The same fixed GUID serves as TestcaseId and as the key for the release lookup, so
            // both stay tied to one identifier.
            var id = Guid.Parse("8EDDA77B-479D-44B1-A13D-D005B958FC52");

            // The version comes from the build's GitVersion SemVer string, parsed in strict mode,
            // so a non-strict string makes construction throw. The runtime estimate is 40 minutes
            // plus or minus 5.
            Metadata = new TestMetadata
            {
                TestcaseNumber = $"13.4-13_UPL",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = $"A-GPS & AGAL & A-BDS Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures user interface for this test case.
        /// </summary>
        /// <param name="configurator">The object to use for accessing configuration.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                // Fails at once on a null configurator, before any editor setup starts.
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            {
                // Two cells in one EN-DC pairing. Index 0 is set up below as the LTE cell and
                // index 1 as the NR cell, matching the order of Settings.CellSettings.
                var cellScenario = configurator.SetupCellScenario(2)
                    .SetupEnDc(1, 1);

                cellScenario
                    .SetupLteCell(0)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

                // The band filter keeps only FR1 values and also drops NrBand.None, so no NR band
                // outside FR1 can be chosen.
                cellScenario
                    .SetupNrCell(1)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

                // The extra bandwidth and low/mid/high channel choices are added to both cells
                // only when RnDProductsInfoProvider reports them as available for this test case.
                if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                {
                    cellScenario
                        .SetupLteCell(0)
                        .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();

                    cellScenario
                        .SetupNrCell(1)
                        .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
                }
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh. Rnd.All is
            // applied to that filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => (x == EnvironmentalCondition.Nn) || (x == EnvironmentalCondition.Ll) || (x == EnvironmentalCondition.Ln) || (x == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Positioning is limited to the Msa and Ms methods.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => (x == GnssPositioningMethod.Msa) || (x == GnssPositioningMethod.Ms)).Rnd.All();

            // Both UserPlane and ControlPlane pass the filter, and the same predicate is applied
            // again to the Rnd selection, so both protocols can be chosen.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => (x == SignalingProtocolType.UserPlane) || (x == SignalingProtocolType.ControlPlane)).Rnd
                .Filter(x => (x == SignalingProtocolType.UserPlane) || (x == SignalingProtocolType.ControlPlane));
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // LTE comes first and NR second, matching cell indices 0 and 1 in the editor setup.
            // Both cells use SISO, no noise, -85 dBm and physical cell id 0.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 is the EN-DC architecture, with LTE as anchor and NR as secondary. EPS
            // fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // One sub-test with a single 60 s time step. Cast<TimeStepCellSettings> needs every
            // cell settings object to be of that type, or ToArray throws InvalidCastException.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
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


            // This reference location of 0/0/0 m is replaced further down by the default reference
            // position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.InDegrees,
            };

            // Create and activate signals considering latest UE specification for EUTRA performance tests
            {
                // CreateWriteableCopy lets powers and flags change without touching the predefined
                // scenario. All satellites are switched off first, so only the six listed here are
                // simulated: a strong and a weak one for each of GPS, Galileo and BeiDou
                // (-128.2/-146.0, -126.7/-146.0, -127.7/-144.0 dBm).
                var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
                var satCollection = scenario.SatellitesCollection;
                satCollection.DeactivateAllSatellites();
                {
                    var id = new SpaceVehicleId(GnssStandard.Gps, 20);
                    // The power is set through the collection and the satellite is then marked
                    // simulated through the id indexer. Both steps are needed for every listed
                    // satellite.
                    satCollection.SetSatellitePower(id, -128.2.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Gps, 32);
                    satCollection.SetSatellitePower(id, -146.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Galileo, 5);
                    satCollection.SetSatellitePower(id, -126.7.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Galileo, 18);
                    satCollection.SetSatellitePower(id, -146.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Beidou, 1);
                    satCollection.SetSatellitePower(id, -127.7.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Beidou, 7);
                    satCollection.SetSatellitePower(id, -144.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                // Stored as scenario index 0.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }

            {
                // A second copy built the same way with different satellites. Here GPS gets
                // -128.2/-146.0, both Galileo satellites get -146.0, and BeiDou gets -133.5/-144.0
                // dBm.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
                var satCollection = scenario.SatellitesCollection;
                satCollection.DeactivateAllSatellites();
                {
                    var id = new SpaceVehicleId(GnssStandard.Gps, 1);
                    satCollection.SetSatellitePower(id, -128.2.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Gps, 8);
                    satCollection.SetSatellitePower(id, -146.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Galileo, 26);
                    satCollection.SetSatellitePower(id, -146.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Galileo, 30);
                    satCollection.SetSatellitePower(id, -146.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Beidou, 25);
                    satCollection.SetSatellitePower(id, -133.5.dBm());
                    satCollection[id].IsSimulated = true;
                }
                {
                    var id = new SpaceVehicleId(GnssStandard.Beidou, 27);
                    satCollection.SetSatellitePower(id, -144.0.dBm());
                    satCollection[id].IsSimulated = true;
                }
                // Stored as scenario index 1.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            }
            // Index 1 makes the second scenario active. Its NominalStartTime then drives the date
            // and time-of-day settings below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var currentScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // Periodic GNSS testing is enabled.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Periodic;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
            // GPS time of week modulo 86400 s gives seconds into the current day. For example,
            // 200000 s minus 2 × 86400 leaves 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            // The instrument's system time counts from zero at scenario start.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is taken from scenario index 0, not from the active scenario.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allowed time-of-day offset is 1.8 s, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Horizontal accuracy 19 and a 20 s response time go into the LPP QoS element. The
            // response-time limit below allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Accurate time assistance is given for all satellites, and an ETC reset is sent
            // before every measurement.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AccurateTimeAssistanceForAllSatellites;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryMeasurement;
            // Each request gets a single-shot report. Sigma evaluation is turned off even though
            // sigma items are listed in the limits.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations lie between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTest3ForSubclause7Subtest13;
            // Pass limits are a 20.3 s response and 101.3 m horizontal accuracy. The residual
            // checks use a minimum count of 0 and null bounds, and the iteration count is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = 101.3.Meters(),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.X1Sigma, 50, 67.0),
                    new SigmaXitem(XSigma.X1Sigma, 100, 95.0),
                },
                NumberOfIterations = 0
            };
            // Runs last, on the LbsSettings as completed above, so it sees every value set earlier
            // in this method.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
