/*
 * Defines one location-based positioning test that runs over an LTE cell paired as EN-DC with an
 * NR cell in the FR2 band range, with GNSS assistance sent over the user plane. The constructor
 * fixes the identifying metadata. ConfigureTestplanEditor limits which bands, bandwidths,
 * environmental conditions, positioning methods and signaling protocols the plan may loop over.
 * InitializeSettings builds the cells, network mode and a single timed sub-test, then loads two
 * satellite scenarios, each cut down to three GPS and three Galileo satellites. It selects the
 * second scenario as active, derives the start time from it, and finally sets the pass limits
 * before handing the LBS settings to the default container setup.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

// ReSharper disable once CheckNamespace
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <inheritdoc cref="LbsGnssSignalingTestcaseBase" />
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_8_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_3_8_UPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_8_UPL()
        {
            // The same identifier feeds both TestcaseId and the release visibility lookup, so
            // changing it changes both the test's identity and whether it is shown.
            Guid id = new Guid("0FC8ACCA-7866-41F2-8137-FF9A856A22A3");

            // The version is parsed from the build's version information in strict mode, so a
            // version string that is not strict semantic versioning throws here and the test case
            // cannot be constructed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-8_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc cref="LbsGnssSignalingTestcaseBase"/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc cref="LbsGnssSignalingTestcaseBase.ConfigureTestplanEditor"/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected up front because every later step calls into it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells are requested and paired as EN-DC, one on each side. The explicit cast
            // throws InvalidCastException if the returned configurator does not implement the
            // EN-DC filter interface, and the cell indices 0 and 1 used below rely on this shape.
            var cellConfig = (ICellScenarioConfiguratorCarrierAggregationFilterEndc)configurator.SetupCellScenario(2)
                .SetupEnDc(
                    1,
                    1);

            // Cell 0 is the LTE cell; it takes per-band bandwidths from the LTE provider and has
            // no band filter.
            cellConfig.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Cell 1 is the NR cell, and its bands are narrowed to those in the FR2 list.
            // NrBand.None is also excluded, so it cannot be chosen even if that list contains it.
            cellConfig.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            //// Overwrite RND loop to run with only one band with all possible bandwidths
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In the RnD branch both cells are widened to every bandwidth with low, mid and
                // high channels, and Nop closes each chain.
                cellConfig.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellConfig.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The normal loop is filtered to four environmental conditions (Nn, Ll, Ln, Lh), while
            // the Rnd branch is set with All instead of the same filter.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd
                .All();

            // Positioning methods are limited to GPS only and GPS plus Galileo, the two satellite
            // systems enabled in InitializeSettings. As above, the Rnd branch uses All.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.GpsOnlyPositioning || x == GnssPositioningMethod.GpsAndGalileoPositioning).Rnd
                .All();

            // Unlike the two loops above, the Rnd branch here repeats the LPP and MultiPosition
            // filter instead of calling All, so RnD runs keep the same two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.MultiPosition).Rnd
                .Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.MultiPosition);
        }

        #region Overrided settings

        /// <inheritdoc cref="TestcaseBase.InitializeSettings" />
        protected override void InitializeSettings()
        {
            // Note 4: The Common Configuration values are set in the Ts37_571_1 metadata

            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells share physical cell ID 0, SISO in both directions, no added noise
                    // and -85 dBm downlink power. They differ only by type, LTE first and NR
                    // second, the same order as cell indices 0 and 1 in ConfigureTestplanEditor.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option3 is the EN-DC deployment, with LTE as anchor and NR as secondary, so it
            // matches the EN-DC cell setup; EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            //// GNSS specific settings

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One sub-test with a single time step is defined, so the whole run uses one
                    // cell configuration step.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The step times out after 60 seconds. Cast followed by ToArray reuses
                            // the two cell settings objects above, and if either is not a
                            // TimeStepCellSettings, InvalidCastException is thrown when ToArray
                            // enumerates.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only an initial value; it is replaced further down by
            // the default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            //// ####### Test Scenario #######

            // Setting the test scenario
            IGnssTestScenario InnerToaPlaneCollectionPosition = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy(); // ToaPlaneCollectionScenario because UTC Time is relevant
            // The satellite changes below act on the object returned by CreateWriteableCopy, not
            // on the static scenario it was taken from.
            SatelliteCollection ToaPlaneCollectionSatellites3GPP = InnerToaPlaneCollectionPosition.SatellitesCollection;

            // Deactivate all satellites
            ToaPlaneCollectionSatellites3GPP.DeactivateAllSatellites();

            // After deactivating all satellites, set only the ones required
            SpaceVehicleId sat_1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite needs two steps: its power is set with SetSatellitePower, then
            // IsSimulated is set through the indexer. Here GPS 20, 28 and 32 get -128.5 and
            // Galileo 5, 11 and 18 get -127, leaving six active satellites after the deactivation
            // above.
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_1, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites3GPP[sat_1].IsSimulated = true;

            SpaceVehicleId sat_2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_2, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites3GPP[sat_2].IsSimulated = true;

            SpaceVehicleId sat_3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_3, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites3GPP[sat_3].IsSimulated = true;

            SpaceVehicleId sat_4 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_4, new PowerLog(-127));
            ToaPlaneCollectionSatellites3GPP[sat_4].IsSimulated = true;

            SpaceVehicleId sat_5 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_5, new PowerLog(-127));
            ToaPlaneCollectionSatellites3GPP[sat_5].IsSimulated = true;

            SpaceVehicleId sat_6 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            ToaPlaneCollectionSatellites3GPP.SetSatellitePower(sat_6, new PowerLog(-127));
            ToaPlaneCollectionSatellites3GPP[sat_6].IsSimulated = true;

            // Scenario 0 goes to index 0 and the second scenario to index 1. ActiveScenario and
            // GetTestScenario(0) later refer to these indices, so the insertion order matters.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, InnerToaPlaneCollectionPosition); // a-GPS and A-GAL (3GPP-like)


            // The second scenario starts from the other built-in scenario and follows the same
            // deactivate-then-enable pattern with a different six satellites: GPS 1, 8 and 26 at
            // -128.5, and Galileo 15, 26 and 30 at -127.
            IGnssTestScenario OuterToaPlaneCollectionPosition = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            SatelliteCollection ToaPlaneCollectionSatellites4GPP = OuterToaPlaneCollectionPosition.SatellitesCollection;
            // Deactivate all satellites
            ToaPlaneCollectionSatellites4GPP.DeactivateAllSatellites();

            // After deactivating all satellites, set only the ones required
            SpaceVehicleId sat_7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_7, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites4GPP[sat_7].IsSimulated = true;

            SpaceVehicleId sat_8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_8, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites4GPP[sat_8].IsSimulated = true;

            SpaceVehicleId sat_9 = new SpaceVehicleId(GnssStandard.Gps, 26);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_9, new PowerLog(-128.5));
            ToaPlaneCollectionSatellites4GPP[sat_9].IsSimulated = true;

            SpaceVehicleId sat_10 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_10, new PowerLog(-127));
            ToaPlaneCollectionSatellites4GPP[sat_10].IsSimulated = true;

            SpaceVehicleId sat_11 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_11, new PowerLog(-127));
            ToaPlaneCollectionSatellites4GPP[sat_11].IsSimulated = true;

            SpaceVehicleId sat_12 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            ToaPlaneCollectionSatellites4GPP.SetSatellitePower(sat_12, new PowerLog(-127));
            ToaPlaneCollectionSatellites4GPP[sat_12].IsSimulated = true;

            // After this insertion both indices exist, so ActiveScenario can point at index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, OuterToaPlaneCollectionPosition);

            //// ####### Active Scenario #######

            //// Select the correct scenarios
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1; // 3GPP

            //// Evaluate active scenario
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario(); // Important! This Settings.LbsSettings.GnssSettings.ActiveScenario

            //// General GNSS Settings

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // The scenario start and time of day below come from activeScenario, which was fetched
            // after ActiveScenario was set to 1, so they follow the second scenario. Time of day
            // is GPS time of week modulo 86400 seconds: a time of week of 190800 s gives 190800 -
            // 2 × 86400 = 18000 s, which is 05:00:00.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ToaPlaneMapping;

            //// Scenario date and time taken from the active scenario
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;

            //// Time of the day
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400); // GNSS system time

            //// Custom test case
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is read from scenario index 0, not from the active index 1,
            // and it replaces the zero location set when LbsSettings was created.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; // This is 3GPP specific
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // GADA/GADB Out of Range

            //// Positioning sequence, note that these are lower bounds
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The LPP QoS request asks for 6 m horizontal accuracy within 20 s. The limits
            // container below allows 16.3 m and 20.3 s, so the requested QoS is tighter than those
            // limits.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance uses GADB, an ETC reset is sent after the first fix report, and each
            // request is single shot.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gadb;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterFirstFixReport;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //// GNSS Receiver limitations
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // Receiver altitude may range from 0 to 500 m, and random locations may lie up to 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc8GpsAndGalileoPositioningWithLocationServerNbiot;

            //// ####### Test Limits #######
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(default(XSigma), 50, 67),
                    new SigmaXitem(default(XSigma), 100, 95),
                },
                NumberOfIterations = 0,
            };

            // This is called last, so it receives LbsSettings only after every LBS value above has
            // been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion
    }
}
