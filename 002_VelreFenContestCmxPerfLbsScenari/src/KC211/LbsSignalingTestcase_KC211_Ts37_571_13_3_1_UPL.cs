/*
 * Defines one signaling test case: A-GPS L1 C/A nominal accuracy over EN-DC with an FR2 NR cell,
 * using the user-plane variant. The constructor publishes fixed metadata. ConfigureTestplanEditor
 * limits which cells, bands, environments, positioning methods and protocols the test-plan editor
 * offers. InitializeSettings fills the inherited Settings object with the radio cells, the network
 * option, one sub-test, two GNSS satellite scenarios, measurement parameters and limits. It then
 * passes the LBS container to a shared default initializer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CommonTypes;
    using CommonTypes.Enumerations;

    using Common;
    using Common.Config;

    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;

    using PropertyContainer;
    using TestcaseDetails;
    using Technologies.Lbs;
    using Specification;
    using Interfaces.ContestServices;

    using Semver;

    /// <summary>
    /// A-GPS L1 C/A Nominal Accuracy FR2
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_3_1_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC211_Ts37_571_13_3_1_UPL()
        {
            // This one GUID is both the TestcaseId and the key for the release-visibility lookup,
            // so changing it affects both the identity and whether the test is shown.
            var testkey = Guid.Parse(@"2F17D96A-A75E-4ED2-88B7-2FB84EB5E9AE");

            // SemVersionStyles.Strict makes SemVersion.Parse throw if GitVersionInformation.SemVer
            // is not a strict semantic version, so a malformed build version fails construction.
            // RuntimeInfo receives 40 and 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-1_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy EN-DC Fr2 UPlane",
                TestcaseId = testkey,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testkey),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the TG Editor.
        /// </summary>
        /// <param name="configurator">The configurator.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with ArgumentNullException, and the message names this method.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Builds a two-cell scenario in which index 0 is set up as the LTE cell and index 1 as
            // the NR cell below. The indices used later must match this layout.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only bands found in EnumValuesFr2 are kept, and NrBand.None is excluded explicitly,
            // so the NR cell can only use FR2 bands.
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => Technologies.Nr.NrBandExtensions.EnumValuesFr2.Contains(x) && x != Technologies.Nr.NrBand.None);

            // Configure the LTE and NR cells for R&D testing.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The R&D extensions apply only when R&D availability reports true. Both cells
                // then get all bandwidths and low, mid and high channels.
                cellScenario.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenario.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Configuring locale of R&D testplan
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x =>
                    x == EnvironmentalCondition.Nn ||
                    x == EnvironmentalCondition.Ll ||
                    x == EnvironmentalCondition.Ln ||
                    x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both A-GPS variants, UE-based and UE-assisted, stay selectable, and the R&D plan
            // loops over all of them.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(
                x => x == GnssPositioningMethod.AssistedGpsUeBased || x == GnssPositioningMethod.AssistedGpsUeAssisted).Rnd.All();

            // The same LPP/SUPL filter is applied before and after .Rnd, so the normal plan and
            // the R&D plan offer the same two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Supl)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Supl);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // All assignments below mutate the inherited Settings object through this local
            // reference.
            var settings = Settings;

            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in each direction, no noise, and -85
                    // dBm downlink power.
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

            // Deployment option 3 is the EN-DC architecture, with LTE as anchor and NR as
            // secondary, which matches the SetupEnDc call in the editor.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Builds one sub-test with a single 60-second time step holding both cells.
                    // Enumerable.Cast requires each cell object to be a TimeStepCellSettings at
                    // runtime, or ToArray throws InvalidCastException.
                    TimeSteps = new[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } }
                }
            };

            // The all-zero ReferenceLocation is replaced further down by the scenario's default
            // reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lte,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // The explicit cast throws InvalidCastException if the copy does not implement
            // IGnssTestScenario.
            var testScenarioGps = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitesGps = testScenarioGps.SatellitesCollection;
            // All satellites are deactivated first. The eight GPS IDs that follow (1, 4, 11, 17,
            // 19, 20, 23, 28) are then each given power -130 and marked as simulated.
            satellitesGps.DeactivateAllSatellites();

            // A single vehId variable is reused for every satellite in both scenarios.
            SpaceVehicleId vehId;
            vehId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesGps.SetSatellitePower(vehId, -130);
            satellitesGps[vehId].IsSimulated = true;

            // Insert a The GPS test scenario at pos 0
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioGps);


            // This second scenario is built the same way as the first, but from
            // EutraPerformanceTestScenario2 and with IDs 1, 7, 8, 15, 17, 26, 27 and 28.
            var testScenarioGalileo = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitesGalileo = testScenarioGalileo.SatellitesCollection;
            satellitesGalileo.DeactivateAllSatellites();

            vehId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 15);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            vehId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesGalileo.SetSatellitePower(vehId, -130);
            satellitesGalileo[vehId].IsSimulated = true;

            // Insert the second GPS test scenario at position 1
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioGalileo);

            // Index 1 is where testScenarioGalileo was inserted, so the measurement date and time
            // below come from that scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Eutra;

            // Set the measurement date and Time of Day
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo turns GPS time of week into seconds of the day. For example, 190000 s
            // gives 190000 − 2·86400 = 17200 s, which is 04:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // The scenario start is pinned to system time 0.00.
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.00;

            // Set the reference position to the set from the scenario.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day check allows at most 1800 ms of offset and uses a 120-second jump.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS fields request horizontal accuracy 10 and a 20-second response time. The
            // response-time limit set further down is slightly larger, at 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SystemFrameNumberAndTow;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryScenario;
            // Single-shot reporting is used, and sigma evaluation is switched off.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations are drawn between 0 and 500 m altitude and at most 3000 m from
            // the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case3;

            // set the Limits >> not used here
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma50, 100.0, 95.0)
                },

                NumberOfIterations = 0
            };

            // Runs last, after both scenarios and all measurement values are assigned, so the
            // shared initializer sees the complete LBS container.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
