/*
 * Defines one location-based signaling test case that pairs an LTE cell with an NR FR2 cell in
 * EN-DC and checks assisted GPS and BeiDou fixes over the control plane. The constructor fills in
 * the test metadata. ConfigureTestplanEditor limits what a test plan may vary: cell setup, bands,
 * environmental conditions, positioning methods and protocol. InitializeSettings builds the
 * runtime settings: cells, network, one sub-test, two GNSS satellite scenarios and the pass/fail
 * limits. The framework reads the metadata and calls the two overrides.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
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

    /// <summary>
    /// Inherits the GNSS signaling flow from LbsGnssSignalingTestcaseBase. This class only supplies
    /// the metadata, the editor restrictions and the settings for this case.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_10()
        {
            // The id is kept in a local because it is used twice: once as the TestcaseId and once
            // to look up release visibility. Changing it changes both.
            var testcaseId = new Guid("325D43BF-D0D1-4161-854C-19617B68D2F5");
            // The version is parsed in strict SemVer style from the build's GitVersionInformation,
            // so a version string that is not strict SemVer throws here. RuntimeInfo gets two
            // durations, 40 and 5 minutes.
            this.Metadata = new TestMetadata
                                {
                                    TestcaseNumber = "13.4-10",
                                    TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                                    TestcaseDescription = "A-GPS & A-BDS Dynamic Range EN-DC Fr2 CPlane",
                                    TestcaseId = testcaseId,
                                    RadioAccessTechnologies = "Lte,Nr",
                                    RsProductInformation = Products.KC212,
                                    SpecificationData = Specifications.Ts37_571_1,
                                    IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                                    RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                                    IsVisibleWhenLicenseMissing = true
                                };
        }

        /// <summary>
        /// Settable so the constructor can assign the metadata object it builds.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Throws ArgumentNullException on a null configurator before any setup is done.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells in an EN-DC arrangement. Index 0 is the LTE cell and index 1 is the NR
            // cell, and the calls below address them by these indices.
            var setup = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            setup.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only FR2 NR bands and drops NrBand.None, even if None were
            // listed among the FR2 values.
            setup.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None); // This must be the last call

            // The R&D options are applied only when RnD availability is reported for this test
            // case. Otherwise the cells keep the default bandwidth providers set above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // For R&D use this opens up all bandwidths and low, mid and high channel types on
                // the LTE cell. The same is done for the NR cell next.
                setup.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                setup.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the Nn, Ll, Ln and Lh environmental conditions are offered. In the R&D view all
            // of these are allowed.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only the two assisted GNSS methods, field strength and sensitivity, can be chosen.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AssistedModeFieldStrength || x == GnssPositioningMethod.AssistedModeSensitivity)
                .Rnd.All();

            // The protocol is fixed to RrcV1610 in both the normal and the R&D view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.RrcV1610)
                .Rnd

                // ATTENTION: This is a dynamic test, we therefore use the same protocol as the test requires.
                .Filter(x => x == SignalingProtocolType.RrcV1610);
        }

        /// <summary>
        /// Fills this.Settings in a fixed order. The cell settings must exist before the sub-test
        /// copies them, and both scenarios must be inserted before the active one is chosen and
        /// read.
        /// </summary>
        protected override void InitializeSettings()
        {
            LbsConformanceContainer settings = this.Settings;

            #region base.Setting_Normal
            // The array order follows the editor setup: LTE first, NR second. Both cells use SISO,
            // have noise off and transmit at -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[]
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

            // Option3 deployment, with EPS fallback off.
            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single sub-test with one time step that times out after 60 seconds.
            settings.SubTests = new[] {
                    new SubTestContainer
                    {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                // Cast<TimeStepCellSettings> throws InvalidCastException when
                                // ToArray reaches any cell object that is not a
                                // TimeStepCellSettings. The time step therefore depends on both
                                // cell types being compatible with it.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            }
                        }
                    }
            };

            // The zero reference location here is a placeholder. It is overwritten further down
            // with scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Control,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.Degrees
            };
            #endregion

            // The predefined scenario is read-only, so a writable copy is made and edited. This
            // avoids changing the shared GnssTestScenario instance.
            var scenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10).CreateWriteableCopy();
            var satCollection1 = scenario1.SatellitesCollection;

            // All satellites are switched off first. After that, each of the three GPS and three
            // BeiDou entries below is given a power and marked as simulated.
            satCollection1.DeactivateAllSatellites();
            // Each satellite is set up the same way: build its SpaceVehicleId, set its PowerLog
            // value, then mark it simulated.
            var gpsSatelliteId = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollection1.SetSatellitePower(gpsSatelliteId, new PowerLog(-128.2));
            satCollection1[gpsSatelliteId].IsSimulated = true;

            var gpsSatelliteId1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCollection1.SetSatellitePower(gpsSatelliteId1, new PowerLog(-146.0));
            satCollection1[gpsSatelliteId1].IsSimulated = true;

            var gpsSatelliteId2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCollection1.SetSatellitePower(gpsSatelliteId2, new PowerLog(-146.0));
            satCollection1[gpsSatelliteId2].IsSimulated = true;

            var beidouSatelliteId1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satCollection1.SetSatellitePower(beidouSatelliteId1, new PowerLog(-127.7));
            satCollection1[beidouSatelliteId1].IsSimulated = true;

            var beidouSatelliteId2 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satCollection1.SetSatellitePower(beidouSatelliteId2, new PowerLog(-144.0));
            satCollection1[beidouSatelliteId2].IsSimulated = true;

            var beidouSatelliteId3 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satCollection1.SetSatellitePower(beidouSatelliteId3, new PowerLog(-144.0));
            satCollection1[beidouSatelliteId3].IsSimulated = true;

            // Scenario 1 is stored at index 0.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // The second scenario follows the same pattern as the first, with a different base
            // scenario, different satellite numbers and different powers.
            var scenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10).CreateWriteableCopy();
            var satCollection2 = scenario2.SatellitesCollection;

            satCollection2.DeactivateAllSatellites();
            var gpsSatelliteId4 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollection2.SetSatellitePower(gpsSatelliteId4, new PowerLog(-128.2));
            satCollection2[gpsSatelliteId4].IsSimulated = true;

            var gpsSatelliteId5 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollection2.SetSatellitePower(gpsSatelliteId5, new PowerLog(-146.0));
            satCollection2[gpsSatelliteId5].IsSimulated = true;

            var gpsSatelliteId6 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCollection2.SetSatellitePower(gpsSatelliteId6, new PowerLog(-146.0));
            satCollection2[gpsSatelliteId6].IsSimulated = true;

            var beidouSatelliteId4 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            satCollection2.SetSatellitePower(beidouSatelliteId4, new PowerLog(-132.7));
            satCollection2[beidouSatelliteId4].IsSimulated = true;

            var beidouSatelliteId5 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satCollection2.SetSatellitePower(beidouSatelliteId5, new PowerLog(-144.0));
            satCollection2[beidouSatelliteId5].IsSimulated = true;

            var beidouSatelliteId6 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satCollection2.SetSatellitePower(beidouSatelliteId6, new PowerLog(-144.0));
            satCollection2[beidouSatelliteId6].IsSimulated = true;

            // Scenario 2 is stored at index 1.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            // Index 1 makes scenario 2 active, so the start time and time of day below come from
            // scenario 2, not scenario 1.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = (IGnssTestScenario)settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Simulator;

            // The scenario date/time is taken from the active scenario's nominal start. The CMW
            // system time at scenario start is set to 0.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo by 86400 turns GPS time of week into seconds within the day. For example,
            // 100000 s into the week gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // The reference location comes from scenario 0 (scenario 1), even though scenario 2 is
            // the active one.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day limits: at most 1800 ms offset and a 120 s jump. The LPP QoS IE asks for
            // horizontal accuracy 19 and a 20 s response time.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RelativeToReportedGpsTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithEachLppUeProvideLocationInformation;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are limited to 0–500 m above sea level and at most 3000 m from
            // the reference position. The 3GPP test case is set to sub-clause 7, subtest 10.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sub_Clause_7_Subtest_10;

            // Pass/fail limits: a response time of 20.3 s and a horizontal accuracy of 101.3 m.
            // Residual checks are not constrained: minimum count 0, and no maximum or minimum
            // residual.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                               {
                                                   ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                   HorizontalAccuracy = Length.FromMeters(101.3),
                                                   MinimumNumberOfResiduals = 0,
                                                   MaximumResidual = null,
                                                   MinimumResidual = null,
                                                   SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                                                                                       {
                                                                                           new SigmaXitem(XSigma.MAXIMUM_DIMENSION_0_TO_INF, 50.0, 67.0),
                                                                                           new SigmaXitem(XSigma.MAXIMUM_DIMENSION_0_TO_INF, 100.0, 95.0),
                                                                                       },
                                                   NumberOfIterations = 0
                                               };

            // Called last, after every LbsSettings field above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
