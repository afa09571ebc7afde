/*
 * Builds one GNSS dynamic-range signalling testcase for an EN-DC link with one LTE cell and one
 * FR1 NR cell. The constructor fills the metadata. ConfigureTestplanEditor declares the cells,
 * bands and enum loops that the testplan editor offers. InitializeSettings writes every cell,
 * network, subtest, GNSS-scenario, measurement and limit value into the shared Settings object.
 * Within InitializeSettings, later steps read values written by earlier ones (cell settings,
 * active scenario, scenario 0's reference position), so those steps have to stay in order.
 */
#pragma warning disable 1591

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Contest.Technologies.Lbs;

    /// <summary>
    /// main class
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_4_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_4_4_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_4_UPL() : base()
        {
            // The same GUID is both the testcase identity and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it affects identification and visibility
            // together.
            var testcaseId = new Guid("85B3C29D-15B4-4755-986A-BD259138B0AD");
            // The version comes from the build's SemVer string, parsed in strict style, so a build
            // version that is not strict semantic-version text makes construction fail.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-4_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                
                RadioAccessTechnologies = "Lte,Nr",
                
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Gets or sets the test metadata.
        /// </summary>
        /// <value>
        /// The <see cref="ITestMetadata"/> instance with the technical details of this testcase.
        /// </value>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testcase (consistency/values checked within base call later).
        /// </summary>
        /// <param name="configurator">The configurator.</param>
        /// <exception cref="global::System.ArgumentNullException">
        /// Parameter configurator is null
        /// </exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call, so nothing is half-configured
            // when the exception is thrown.
            if (configurator == null)
            {
                // The message names both the parameter and this method, so the failure can be
                // traced to the testplan-editor path.
                throw new global::System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are created and joined as EN-DC from index 1 to 1; the lines below use
            // index 0 for the LTE cell and index 1 for the NR cell.
            var cell = configurator.SetupCellScenario(2).SetupEnDc(1, 1); // place cell scenario an n->n+1 link

            // Index 0 must stay the LTE cell, since the NR setup below uses index 1.
            cell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR1 NR bands are offered, and NrBand.None is excluded even though it appears in
            // the enum.
            cell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and channel options are added only when R&D availability reports
            // true; otherwise the bandwidth providers above are the whole offer.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Both cells get identical R&D options, so every bandwidth and a low, mid and high
                // channel can be chosen for each side of the link.
                cell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are allowed, and Rnd.All makes all four available in
            // R&D mode as well.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Only the MS-assisted and MS-based positioning methods are looped over.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Ms_Assisted || x == GnssPositioningMethod.Ms_Based).Rnd.All();
            // Unlike the two loops above, the R&D side repeats the RRC and LPP filter instead of
            // calling All, so both modes offer the same two protocols.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// It allows to initialize common settings
        /// </summary>
        protected override void InitializeSettings()
        {
            // config refers to the Settings object, so each assignment below writes into the
            // testcase's settings.
            var config = this.Settings;

            // The array order matches the cell indices used in ConfigureTestplanEditor: LTE first,
            // then NR.
            config.CellSettings = new ICellSettingsCommon[] 
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise and a
                    // -85 dBm downlink.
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

            // Option 3 deployment with EPS fallback off is the EN-DC network setup.
            config.NetworkSettings = new NetworkSettingsContainer()
            {
                // EnDc mode network settings
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // A single subtest with a single time step, so the whole run is one 60-second step.
            config.SubTests = new[]
            {
                new SubTestContainer
                { 
                    // Reads config.CellSettings, so it must follow that assignment; LINQ Cast
                    // throws InvalidCastException while ToArray enumerates if an element is not a
                    // TimeStepCellSettings.
                    TimeSteps = new[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = config.CellSettings.Cast<TimeStepCellSettings>().ToArray() }, },
                },
            };

            // LBS settings
            config.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.PdpContext,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Scenarios
            // Scenario 0
            var scenario0 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            // All satellite changes for scenario 0 go through this collection before the scenario
            // is inserted at index 0.
            var satsScenario0 = scenario0.SatellitesCollection;

            // Manipulations
            satsScenario0.DeactivateAllSatellites();

            // Activate satellites used
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Every satellite is set up in two steps, power and then IsSimulated; the pattern here
            // is two satellites at -128.2 and four at -146.
            satsScenario0.SetSatellitePower(sat1, new PowerLog(-128.2));
            satsScenario0[sat1].IsSimulated = true;
            // Same two-step pattern for GPS satellite 11 at the higher power.
            var sat11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satsScenario0.SetSatellitePower(sat11, new PowerLog(-128.2));
            satsScenario0[sat11].IsSimulated = true;
            // The remaining four satellites of scenario 0 (17, 19, 23 and 28) use the lower -146
            // power.
            var sat17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satsScenario0.SetSatellitePower(sat17, new PowerLog(-146));
            satsScenario0[sat17].IsSimulated = true;
            var sat19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satsScenario0.SetSatellitePower(sat19, new PowerLog(-146));
            satsScenario0[sat19].IsSimulated = true;
            var sat23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satsScenario0.SetSatellitePower(sat23, new PowerLog(-146));
            satsScenario0[sat23].IsSimulated = true;
            var sat28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satsScenario0.SetSatellitePower(sat28, new PowerLog(-146));
            satsScenario0[sat28].IsSimulated = true;

            // Insert TestScenario
            config.LbsSettings.GnssSettings.InsertTestScenario(0, scenario0);

            // Scenario 1
            var scenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            // Scenario 1 follows the same steps as scenario 0 with a different satellite set, and
            // is inserted at index 1.
            var satsScenario1 = scenario1.SatellitesCollection;

            // Manipulations
            satsScenario1.DeactivateAllSatellites();

            // Activate satellites used
            var sat1Case2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Satellites 1 and 7 are at -128.2; satellites 8, 17, 27 and 28 below are at -146.
            satsScenario1.SetSatellitePower(sat1Case2, new PowerLog(-128.2));
            satsScenario1[sat1Case2].IsSimulated = true;
            var sat7Case2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satsScenario1.SetSatellitePower(sat7Case2, new PowerLog(-128.2));
            satsScenario1[sat7Case2].IsSimulated = true;
            var sat8Case2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satsScenario1.SetSatellitePower(sat8Case2, new PowerLog(-146));
            satsScenario1[sat8Case2].IsSimulated = true;
            var sat17Case2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satsScenario1.SetSatellitePower(sat17Case2, new PowerLog(-146));
            satsScenario1[sat17Case2].IsSimulated = true;
            var sat27Case2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satsScenario1.SetSatellitePower(sat27Case2, new PowerLog(-146));
            satsScenario1[sat27Case2].IsSimulated = true;
            var sat28Case2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satsScenario1.SetSatellitePower(sat28Case2, new PowerLog(-146));
            satsScenario1[sat28Case2].IsSimulated = true;

            // Insert TestScenario
            config.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);

            // Select the active scenario inserted in the GnssSettings module
            config.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read only after ActiveScenario is set, so the timing values below follow the index 1
            // selection.
            var activeScenario = config.LbsSettings.GnssSettings.GetActiveScenario();

            // Setting GNSS Module
            config.LbsSettings.GnssSettings.TestEnable = true;
            // The trailing remark means the multi-profile option belongs to the GNSS module's
            // settings.
            config.LbsSettings.GnssSettings.TestType = GnssTestType.MultiProfile;  // this option has to be in the GNSS module

            // Setting Measurement Module
            config.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds; for example 200000 s gives
            // 200000 - 172800 = 27200 s, which is 07:33:20.
            config.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Zero sets the CMW system time at the start of the scenario.
            config.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Set Reference Location from the first Test scenario
            // since it has altitude  = 173 translates to an orange SU
            config.LbsSettings.ReferenceLocation = config.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Measurement configuration
            config.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // The time jump for time-of-day is 120 s, while the maximum offset is 1800 ms.
            config.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // at least 11 times the duration of max offset

            // Set LPP/LPP-IE or Rrc Qos
            config.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested QoS is 19 m horizontal accuracy and 20 s response time; the limits set
            // below are 101.3 m and 20.3 s.
            config.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Set time assistance type
            config.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Pdp;

            // Set ETC reset behaviour
            config.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeEveryFix;

            // Set reporting configuration
            config.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Set GNSS Module
            config.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false; // use 95% test
            // Along with the next two lines, this allows altitudes from 0 to 500 m and random
            // positions up to 3000 m from the reference position.
            config.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            config.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            config.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters(); // this will keep us away from the map edge

            // Configuration for MF test scenario
            config.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.DynamicRangeOfGNSS;

            // L1 and L5 go into the link list before the list is registered for GPS.
            config.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            config.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            // The list object itself is stored under GPS, so later changes to
            // MultiFrequencyLinksList also appear under that key.
            config.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, config.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            config.LbsSettings.GnssSettings.IsMultiFrequency = true;
            config.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.50);

            // Set Limits
            config.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaFile, distanceInMeters: 50, probabilityInPercent: 67),
                    new SigmaXitem(XSigma.SigmaFile, distanceInMeters: 100, probabilityInPercent: 95),
                },

                NumberOfIterations = 0,
            };

           // Called last, after every LbsSettings value above has been assigned, so it works on
           // the final container.
           LbsContainerGnssSupport.InitializeDefaultContianer(config.LbsSettings);
        }
    }
}
