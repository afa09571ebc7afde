/*
 * Defines one location-based signaling test case on an EN-DC cell pair, with one LTE cell and one
 * FR2 NR cell, carrying GNSS assistance for GPS and Galileo satellites. The constructor fills the
 * metadata. ConfigureTestplanEditor limits which bands, bandwidths, environmental conditions,
 * positioning methods and protocols a test plan may select. InitializeSettings then builds the
 * cell, network, time-step, GNSS scenario, measurement and limit settings in order. Two GNSS
 * scenarios are filled with six simulated satellites each and index 1 is made active, while the
 * reference location is taken from scenario 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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
using Length = VelreFen.Contest.CommonTypes.Length;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// LbsSignalingTestcase_KC212_Ts37_571_13_4_8 class.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_8 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_4_8"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_8()
        {
            // The same GUID serves as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility of the test case.
            var testCaseId = new Guid("9D4F0FF5-5A8A-4DD8-B931-7BC1D945751F");

            // TestcaseVersion is parsed with SemVersionStyles.Strict from the build's
            // GitVersionInformation.SemVer, so a version string that is not strict semantic
            // versioning makes construction throw. The runtime estimate is 40 minutes with a
            // 5-minute uncertainty.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.4-8",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
                };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The LTE cell is addressed as index 0 and the NR cell as index 1, the same order in
            // which InitializeSettings lists LteCellSettings and then NrCellSettings.
            var enDc = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells:1, numberOfNrCells:1);

            enDc
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // A band passes only if it is in the FR2 list and is not NrBand.None, so None stays
            // excluded even if that list contains it.
            enDc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D branch runs on top of the regular setup above. On both cells it enables
            // every bandwidth and the low, mid and high channel types. Each chain ends in Nop,
            // whose result is discarded.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDc
                    .SetupLteCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                enDc.SetupNrCell(1)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Regular plans may use only the four conditions Nn, Ll, Ln and Lh. The R&D selection
            // is set with All.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(
                                                              x =>
                                                                  x == EnvironmentalCondition.Nn
                                                                  || x == EnvironmentalCondition.Ll
                                                                  || x == EnvironmentalCondition.Ln
                                                                  || x == EnvironmentalCondition.Lh)
                                                          .Rnd.All();

            // Only standalone and UE-based LPP positioning are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.StandaloneSupport
                                     || x == GnssPositioningMethod.UeBasedLppSupport)

                        .Rnd.All();

            // LPP is the only protocol in both the regular filter and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)

                        .Rnd.Filter(x => x == SignalingProtocolType.Lpp)
                        ;
        }

        /// <inheritdoc/>
        [SuppressMessage("ReSharper", "ObjectCreationAsStatement", Justification = "Next object creation to be assigned.")]
        protected override void InitializeSettings()
        {
            // Both cells use physical cell id 0, SISO in both directions, noise off and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },

                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Option 3 is the EN-DC deployment that matches the one-LTE, one-NR setup, and EPS
            // fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // This builds one sub-test with a single 60-second time step.
            // Cast<TimeStepCellSettings> throws InvalidCastException unless every entry of
            // CellSettings is a TimeStepCellSettings, and it needs CellSettings to be assigned
            // first.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The origin location set here is overwritten later in this method with scenario 0's
            // default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: 0.0.Degrees(), longitude: 0.0.Degrees(), altitude: 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.DegreesMinutesSeconds,
            };

            // The satellites set below are changed on scenario0, which is then stored at index 0.
            var scenario0 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();

            var gpsSatellites0 = scenario0.SatellitesCollection;
            // Six satellites are configured after DeactivateAllSatellites. For each system, one
            // gets a stronger power (GPS -128.2, Galileo -126.7) and two get -146. This gives a
            // spread of 146 - 128.2 = 17.8 for GPS and 146 - 126.7 = 19.3 for Galileo in PowerLog
            // units.
            gpsSatellites0.DeactivateAllSatellites();

            // InitializeSatelliteCollection

            var gpsSat0 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // The power is set first, and then the same id is looked up through the indexer to
            // mark the satellite as simulated.
            gpsSatellites0.SetSatellitePower(gpsSat0, new PowerLog(-128.2));
            gpsSatellites0[gpsSat0].IsSimulated = true;

            var gpsSat1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            gpsSatellites0.SetSatellitePower(gpsSat1, new PowerLog(-146));
            gpsSatellites0[gpsSat1].IsSimulated = true;

            var gpsSat2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            gpsSatellites0.SetSatellitePower(gpsSat2, new PowerLog(-146));
            gpsSatellites0[gpsSat2].IsSimulated = true;

            var gal0 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            gpsSatellites0.SetSatellitePower(gal0, new PowerLog(-126.7));
            gpsSatellites0[gal0].IsSimulated = true;

            var gal1 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            gpsSatellites0.SetSatellitePower(gal1, new PowerLog(-146));
            gpsSatellites0[gal1].IsSimulated = true;

            var gal2 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            gpsSatellites0.SetSatellitePower(gal2, new PowerLog(-146));
            gpsSatellites0[gal2].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario0);

            // This follows the same pattern as scenario 0 with different satellites: GPS 1, 8 and
            // 26, and Galileo 15, 26 and 30, at the same powers.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();

            var gpsSatellites1 = scenario1.SatellitesCollection;
            gpsSatellites1.DeactivateAllSatellites();

            // InitializeSatelliteCollection
            var gpsSat3 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            gpsSatellites1.SetSatellitePower(gpsSat3, new PowerLog(-128.2));
            gpsSatellites1[gpsSat3].IsSimulated = true;

            var gpsSat4 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            gpsSatellites1.SetSatellitePower(gpsSat4, new PowerLog(-146));
            gpsSatellites1[gpsSat4].IsSimulated = true;

            var gpsSat5 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            gpsSatellites1.SetSatellitePower(gpsSat5, new PowerLog(-146));
            gpsSatellites1[gpsSat5].IsSimulated = true;

            var gal3 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            gpsSatellites1.SetSatellitePower(gal3, new PowerLog(-126.7));
            gpsSatellites1[gal3].IsSimulated = true;

            var gal4 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            gpsSatellites1.SetSatellitePower(gal4, new PowerLog(-146));
            gpsSatellites1[gal4].IsSimulated = true;

            var gal5 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            gpsSatellites1.SetSatellitePower(gal5, new PowerLog(-146));
            gpsSatellites1[gal5].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);

            // testScenario is read only after ActiveScenario is set to 1, so the date and
            // time-of-day settings below follow whatever GetActiveScenario returns for index 1.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Static;

            // MeasurementSettings
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Time of week modulo 86400 gives the seconds into the current day. For example,
            // 100000 s of week gives 100000 - 86400 = 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The location is taken from scenario 0 even though scenario 1 is active, so the two
            // values come from different scenarios.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested in the LPP QoS is 20 s, while the pass limit set below
            // is 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ProLowSubframe;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEachMeasurement;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // GnssSettings
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Altitude may range from 0 to 500 m, and the random offset from the reference
            // position may reach 3000 m.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Eutra;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The
            // residual count is 0 and both residual bounds are null. The sigma list holds two
            // entries.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50PercetileVs68Distibution, 50, 67),
                    new SigmaXitem(XSigma.Sigma50PercetileVs68Distibution, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // This is called last so that it receives the LbsSettings container with every value
            // assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
