/*
 * Defines one GNSS positioning conformance testcase for a single standalone NR FR1 cell. The
 * constructor fills in fixed metadata. ConfigureTestplanEditor limits which bands, environmental
 * conditions, positioning methods and signaling protocols the testplan editor offers.
 * InitializeSettings builds the cell, network, sub-test and LBS settings. In those settings, two
 * GPS scenarios each keep six satellites at stepped power levels, and the second scenario is made
 * active for time setup. The LBS container is passed to LbsContainerGnssSupport last, after every
 * LBS field has been assigned.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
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
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    /// Conformance test 13.4-1_B_UPL (3GPP TS 37.571-1): A-GPS L1 C/A Dynamic Range SA FR1 Uplane
    /// </summary>
    /// <seealso cref="VelreFen.Contest.CmxPerf.Lbs.Common.LbsGnssSignalingTestcaseBase" />
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_4_1_B_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="LbsSignalingTestcase_KC151_Ts37_571_13_4_1_B_UPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC151_Ts37_571_13_4_1_B_UPL()
        {
            // The same GUID is used as the metadata TestcaseId and as the key for the release
            // visibility check below, so both always refer to one identifier.
            Guid testcaseId = new Guid("EF0854EF-806A-44C3-83ED-D38EB3BC6AF8");

            // The version comes from the build's GitVersionInformation, parsed in strict SemVer
            // style, so a non-conforming version string fails at construction. Visibility is
            // decided per testcase id through ReleaseDefinition. The testcase stays visible even
            // when its license is missing.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-1_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Dynamic Range SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message, before any editor setup has been
            // applied.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Exactly one cell is set up, so index 0 is the only valid cell index in the calls
            // below.
            ICellScenarioConfigurator cellScenarioConfigurator = configurator
            .SetupCellScenario(numberOfCells: 1);

            // Offers only FR1 NR bands and explicitly drops the None placeholder, so the band list
            // never contains an empty choice.
            cellScenarioConfigurator
            .SetupNrCell(0)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options are added only when R&D availability is reported for this
            // testcase. Otherwise the editor keeps the default bandwidth and channel choices.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In R&D mode every bandwidth is enabled and low, mid and high channels are
                // offered for cell 0.
                cellScenarioConfigurator
                .SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh are looped over, and all
            // four are enabled for R&D.
            configurator.EnumLoop<EnvironmentalCondition>()
                       .Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh)
                       .Rnd.All();

            // Restricts the positioning method loop to LbsMode1 and LbsMode2, and enables both for
            // R&D.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x is GnssPositioningMethod.LbsMode1 or GnssPositioningMethod.LbsMode2)
                        .Rnd.All();

            // Both the main filter and the R&D filter admit exactly LpP and RrC, so R&D offers the
            // same two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                         .Filter(x => x is SignalingProtocolType.LpP or SignalingProtocolType.RrC)
                            .Rnd
                                .Filter(x => x is SignalingProtocolType.RrC or SignalingProtocolType.LpP);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // LbsGeneralSettings
            var settings = this.Settings;

            // A single NR cell is defined here. The sub-test time step below reuses this same
            // array, so the two must stay in step.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Uses SISO on both links with noise disabled, and a fixed -85 dBm downlink
                    // power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Deployment Option2 with EPS fallback turned off.
            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test that contains a single time step.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    // The time step's cell list is built from settings.CellSettings, so
                    // CellSettings must be assigned before this line runs.
                    TimeSteps = new List<TimeStepSettings>()
                    {
                        new()
                        {
                            // The time step times out after 60 seconds. Enumerable.Cast throws
                            // InvalidCastException if any cell entry cannot be cast to
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The reference location of 0,0,0 is only a starting value. It is overwritten further
            // down with the default reference position of scenario 0.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0d, 0d, 0d.Meters()),
                SignalingTransport = SignalingTransportMethod.RrC,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Deactivating all satellites first means only the six GPS vehicles set below are
            // simulated. Their powers step from -128.2 to -146 dBW, which spans 17.8 dB between
            // the strongest and the weakest.
            IGnssTestScenario testScenarioWriteableCopy = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellites = testScenarioWriteableCopy.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            var satellite = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(satellite, -128.2d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites.SetSatellitePower(satellite, -134d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(satellite, -140d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            // The first scenario is inserted at index 0. The second insert at index 1 depends on
            // this one having happened first.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioWriteableCopy);

            // The second scenario follows the same pattern as the first but with a different set
            // of satellite IDs: 1, 7, 8, 17, 27 and 28, using the same power steps.
            testScenarioWriteableCopy = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            satellites = testScenarioWriteableCopy.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            satellite = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(satellite, -128.2d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites.SetSatellitePower(satellite, -134d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(satellite, -140d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            satellite = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satellite, -146d.DbW());
            satellites[satellite].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioWriteableCopy);

            // Selects the scenario inserted at index 1, which GetActiveScenario then returns.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // The start time used below comes from this active scenario (index 1), while the
            // reference location on the later line comes from scenario 0.
            IGnssTestScenario selectedScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.EutraPerformance;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to get a time of day. For
            // example, a time of week of 190800 s gives 190800 - 2×86400 = 18000 s, which is
            // 05:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Sets the maximum time-of-day offset to 1.8 s and the time jump to 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested in the LPP QoS IE is 20 s. The response time limit set
            // below is 20.3 s.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gbl;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryAssistanceDataRequest;
            // Requests a single-shot report and turns sigma evaluation off. Because of that, the
            // sigma limits defined below are still populated but not used for evaluation.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Sets the altitude band to 0–500 m and allows random locations up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // Selects the 3GPP testcase variant without evaluation.
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCaseWithoutEvaluation_13_6;

            // LbsbsLimitsSettings
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.NoLimit, 50.0, 67.0),
                    new SigmaXitem(XSigma.NoLimit, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // This call receives the fully populated LbsSettings, so it has to stay after every
            // LBS assignment above.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
