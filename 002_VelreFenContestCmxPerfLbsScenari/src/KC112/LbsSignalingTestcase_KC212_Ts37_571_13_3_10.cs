/*
 * Defines one GNSS signaling test case: its identity, which choices the test plan editor offers,
 * and the settings a run starts from. The constructor fills Metadata, and the test case is visible
 * only if its fixed Guid is found by ReleaseDefinition. ConfigureTestplanEditor builds a two-cell
 * EN-DC scenario, an LTE cell and an NR cell limited to FR2 bands, and narrows the loops over
 * environmental condition, positioning method and signaling protocol. InitializeSettings builds
 * the cell, network, subtest and LBS settings and loads two predefined satellite scenarios, each
 * with its own GPS and BeiDou satellites. It makes the second scenario active and takes its start
 * time, then passes the LBS settings to LbsContainerGnssSupport.
 */
using System;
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// All behaviour not defined here comes from LbsGnssSignalingTestcaseBase. This class only
    /// supplies metadata, editor limits and settings values.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_10()
        {
            // Kept in a local because it is used twice, as TestcaseId and as the key for the
            // release-visibility lookup, so the two cannot drift apart.
            Guid testcaseId = new Guid("2E3B4808-5E61-4FA0-AD48-4FD2FBE22B30");

            // SemVersion.Parse with SemVersionStyles.Strict throws if the build's version string
            // is not strict semantic versioning, so construction fails rather than storing a
            // malformed version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-10",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40d), TimeSpan.FromMinutes(5d)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any scenario setup, so no partial editor
            // configuration is left behind.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $@"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The LTE cell is index 0 and the NR cell index 1, the same order in which
            // InitializeSettings lists the cell settings.
            var scenario = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            scenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Keeps a band only if it is in the FR2 value list and is not NrBand.None. This drops
            // None even if EnumValuesFr2 contains it.
            scenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // These extra choices are added only when the provider reports R&D availability.
            // Otherwise each cell offers just the bandwidths from its provider above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                scenario.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Offers exactly four environmental conditions. The positioning-method loop below uses
            // the same Filter then Rnd.All pattern.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Limits the positioning methods to A-GPS and A-BDS, which fits the two satellite
            // scenarios built in InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.A_GPS || x == GnssPositioningMethod.A_BDS)
                .Rnd.All();

            // The same predicate is applied to the loop and to its Rnd part, so LtePosProtocolA is
            // the only protocol in both.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LtePosProtocolA)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LtePosProtocolA);
        }

        protected override void InitializeSettings()
        {
            // Two cells, LTE then NR, both SISO, with noise off, physical cell id 0 and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0d.dBm()
                }
            };

            // Option3 is the EN-DC deployment, matching the SetupEnDc call in
            // ConfigureTestplanEditor. EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with a single 60-second time step. It must come after CellSettings is
            // assigned because it reads that array. Cast throws InvalidCastException if either
            // cell setting is not a TimeStepCellSettings.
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
                },
            };

            #region LBS

            // The zero reference location set here is replaced further down by scenario 0's
            // default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0d), new DoubleContest(0.0d), new Length(0)),
                SignalingTransport = SignalingTransportMethod.OnDedicatedTraffic,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // The satellite edits below go to the object returned by CreateWriteableCopy, not to
            // the static GnssTestScenario member.
            var satelliteScenarioGps = ((IReadOnly<IGnssTestScenario>)GnssTestScenario
                    .EutraPerformanceTestScenario1ForSubclause7Subtest10)
                .CreateWriteableCopy();

            var satellitesGps = satelliteScenarioGps.SatellitesCollection;
            // Deactivating every satellite first leaves only the six set below active. GPS 20, 28
            // and 32 are at -128.5, BeiDou 1 at -128, and BeiDou 7 and 21 at -133. Each one has
            // its power set and is then marked as simulated.
            satellitesGps.DeactivateAllSatellites();
            var satelliteGps20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesGps.SetSatellitePower(satelliteGps20, new PowerLog(-128.5));
            satellitesGps[satelliteGps20].IsSimulated = true;
            var satelliteGps28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesGps.SetSatellitePower(satelliteGps28, new PowerLog(-128.5));
            satellitesGps[satelliteGps28].IsSimulated = true;
            var satelliteGps32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesGps.SetSatellitePower(satelliteGps32, new PowerLog(-128.5));
            satellitesGps[satelliteGps32].IsSimulated = true;
            var satelliteBds1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satellitesGps.SetSatellitePower(satelliteBds1, new PowerLog(-128));
            satellitesGps[satelliteBds1].IsSimulated = true;
            var satelliteBds7 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satellitesGps.SetSatellitePower(satelliteBds7, new PowerLog(-133));
            satellitesGps[satelliteBds7].IsSimulated = true;
            var satelliteBds21 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satellitesGps.SetSatellitePower(satelliteBds21, new PowerLog(-133));
            satellitesGps[satelliteBds21].IsSimulated = true;
            // Inserted at index 0, which GetTestScenario(0) reads back for the reference position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, satelliteScenarioGps);

            var satelliteScenarioBds = ((IReadOnly<IGnssTestScenario>)GnssTestScenario
                    .EutraPerformanceTestScenario2ForSubclause7Subtest10)
                .CreateWriteableCopy();

            var satellitesBds = satelliteScenarioBds.SatellitesCollection;
            // Same pattern as the first scenario: GPS 1, 8 and 26 at -128.5 and BeiDou 15, 25 and
            // 27 at -133.
            satellitesBds.DeactivateAllSatellites();
            var satelliteGps1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesBds.SetSatellitePower(satelliteGps1, new PowerLog(-128.5));
            satellitesBds[satelliteGps1].IsSimulated = true;
            var satelliteGps8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesBds.SetSatellitePower(satelliteGps8, new PowerLog(-128.5));
            satellitesBds[satelliteGps8].IsSimulated = true;
            var satelliteGps26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesBds.SetSatellitePower(satelliteGps26, new PowerLog(-128.5));
            satellitesBds[satelliteGps26].IsSimulated = true;
            var satelliteBds15 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            satellitesBds.SetSatellitePower(satelliteBds15, new PowerLog(-133));
            satellitesBds[satelliteBds15].IsSimulated = true;
            var satelliteBds25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellitesBds.SetSatellitePower(satelliteBds25, new PowerLog(-133));
            satellitesBds[satelliteBds25].IsSimulated = true;
            var satelliteBds27 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellitesBds.SetSatellitePower(satelliteBds27, new PowerLog(-133));
            satellitesBds[satelliteBds27].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, satelliteScenarioBds);

            // Index 1 selects the second inserted scenario. GetActiveScenario is called only after
            // this, so the start times below come from that scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ReceiverPerformance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Takes GPS time of week modulo the seconds in a day. For example, 100000 % 86400 =
            // 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;

            // Takes the position from the scenario at index 0, while the timing values above come
            // from active index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The LPP QoS response time of 20 s asked of the device sits just under the 20.3 s
            // ResponseTimeLimit checked below.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0d);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AccurateTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetWithDayjump;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //location acc1
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // Allowed altitudes are 0 to 500 m, and the random location may lie up to 3000 m from
            // the reference position.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Gnss3GppTestCase1Tc1Or2Ttff20X;

            // The pass limits are a 20.3 s response time and 16.3 m horizontal accuracy. The sigma
            // entries give 50 at 67% and 100 at 95%, while UseSigmaEvaluation is set to false
            // above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Is67,50.0d),
                    new SigmaXitem(XSigma.Is95,100.0d)
                },
                NumberOfIterations = 0
            };

            #endregion
            //DO NOT TOUCH
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
