/*
 * Defines one GNSS location-test case that runs A-GPS L1 C/A positioning over an LTE plus NR EN-DC
 * cell pair, reporting over the user plane. The constructor publishes the case's metadata.
 * ConfigureTestplanEditor decides which bands, bandwidths, environmental conditions, positioning
 * methods and protocols the test plan can loop over. InitializeSettings fills the shared Settings
 * object in a fixed order: cells, network, sub-tests, LBS options, two satellite scenarios,
 * measurement values and pass limits. It finally hands the LBS settings to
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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    /// <summary>
    ///     Implements the testcase LBS Signaling Testcase KC111_TS37.571[13.4-1_UPL] A-GPS L1 C/A Dynamic Range EN-DC Fr1
    ///     U plane.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_4_1_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LbsSignalingTestcase_KC111_Ts37_571_13_4_1_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC111_Ts37_571_13_4_1_UPL()
        {
            // The same Guid is both the TestcaseId and the key ReleaseDefinition.IsInRelease uses
            // to decide IsVisible, so changing it changes visibility too. SemVersion.Parse with
            // SemVersionStyles.Strict throws when GitVersionInformation.SemVer is not a strict
            // semantic version, so a bad build version stops construction.
            Guid testcaseId = new Guid("08FDD4DF-49EF-4ED7-825A-5D9A4DD9BDFD");

            // Global test testcase information
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-1_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        ///     Gets or sets the test metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        ///     Configures the testplan.
        /// </summary>
        /// <param name="configurator">The test plan configurator.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Reject a null configurator before any setup call dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(
                    nameof(configurator),
                    $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The scenario is built with two cells. Index 0 is then set up as the LTE cell and
            // index 1 as the NR cell.
            var endc = configurator.SetupCellScenario(2u).SetupEnDc(1u, 1u);

            endc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell keeps only bands found in NrBandExtensions.EnumValuesFr1 and drops
            // NrBand.None, so an FR1 list that included None still never offers it.
            endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when RnDProductsInfoProvider reports them available
            // for this case. Otherwise both cells keep only the band and bandwidth setup above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Nop ends the fluent chain and discards its result; the calls before it do the
                // configuring.
                endc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                endc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions pass the filter: Nn, Ll, Ln and Lh. The grouping with
            // parentheses does not change which values pass.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln) ||
                             (x == EnvironmentalCondition.Lh))
                .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ms || x == GnssPositioningMethod.Ue)
                .Rnd.All();

            // Both the normal loop and the Rnd loop are limited to the LPP and RRC protocol types.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc);
        }

        /// <summary>
        ///     Initializes the settings from the class <see cref="TestcaseSettings" />.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Each later step writes into this same Settings object, so the order matters.
            // SubTests reads CellSettings, so CellSettings must already be set.
            var settings = Settings;

            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The LTE and NR cells get identical values: cell id 0, SISO in both
                    // directions, no noise and -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Deployment Option3 matches the EN-DC cell pair set up in ConfigureTestplanEditor.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One sub-test with one time step of 60 seconds. Its cell list is built from
                    // the cell settings above through Enumerable.Cast, which throws
                    // InvalidCastException if either cell object is not a TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The reference location starts at latitude 0, longitude 0, height 0. Further down it
            // is overwritten with the default reference position of the scenario at index 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0d)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal
            };
            // The scenario is a writable copy of a predefined one, so the changes below stay in
            // this copy.
            var gnssScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satColl = gnssScenario.SatellitesCollection;
            // Deactivate every satellite first, so that only the six GPS space vehicles set below
            // are simulated. Each vehicle gets its power from SetSatellitePower and is then marked
            // IsSimulated through the indexer.
            satColl.DeactivateAllSatellites();
            var svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(svId, new PowerLog(-128.2));
            satColl[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 11);
            satColl.SetSatellitePower(svId, new PowerLog(-134d));
            satColl[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl.SetSatellitePower(svId, new PowerLog(-140d));
            satColl[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 19);
            satColl.SetSatellitePower(svId, new PowerLog(-146d));
            satColl[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 23);
            satColl.SetSatellitePower(svId, new PowerLog(-146d));
            satColl[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl.SetSatellitePower(svId, new PowerLog(-146d));
            satColl[svId].IsSimulated = true;
            // Index 0 holds this first scenario. Index 1 holds the second one built below.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);

            // The second scenario follows the same pattern with a different predefined source,
            // different GPS vehicle numbers and the same six power values.
            var gnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satColl2 = gnssScenario2.SatellitesCollection;
            satColl2.DeactivateAllSatellites();
            var svId2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl2.SetSatellitePower(svId2, new PowerLog(-128.2));
            satColl2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satColl2.SetSatellitePower(svId2, new PowerLog(-134d));
            satColl2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl2.SetSatellitePower(svId2, new PowerLog(-140d));
            satColl2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl2.SetSatellitePower(svId2, new PowerLog(-146d));
            satColl2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satColl2.SetSatellitePower(svId2, new PowerLog(-146d));
            satColl2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl2.SetSatellitePower(svId2, new PowerLog(-146d));
            satColl2[svId2].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);
            // Select the second scenario. GetActiveScenario on the next line reads this index, so
            // the two steps must stay in this order.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.CustomProfile;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds. For example, a nominal
            // start of 100000 s into the week gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position comes from the scenario at index 0, not from the active
            // scenario at index 1.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The horizontal accuracy of 19 and the 20 second response time are the QoS values
            // sent in the LPP request.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachPos;
            // Single-shot reporting, with an ETC reset before every positioning, so each attempt
            // starts without earlier assistance state.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random test positions stay between 0 m and 500 m above sea level and within 3000 m
            // of the reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3;

            // Update limitations to configured values
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma50, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // This runs last, after every LBS value above has been set, so the container defaults
            // are applied to the finished settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
