/*
 * Defines one location-based-services conformance test case for an NR standalone FR1 cell, with a
 * moving GNSS scenario that combines GPS, Galileo and GLONASS over control-plane LPP signaling.
 * The constructor fixes the test case's identity, version, description and expected runtime in its
 * metadata. ConfigureTestplanEditor sets which bands, environmental conditions, positioning
 * methods and signaling protocol the test plan may iterate over. InitializeSettings fills the
 * shared Settings container in a set order: cell, network, sub-test, LBS scenario, GNSS
 * satellites, measurement parameters and limits. It then hands the LBS settings to the default
 * container initializer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case template whose behaviour comes from LbsGnssSignalingTestcaseBase; only
    /// metadata, test plan options and settings are supplied here.
    /// </summary>
    [SuppressMessage("ReSharper", "StyleCop.SA1600", Justification = "Testcase templates cannot be documented")]
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_12_B : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Builds the metadata once per instance; nothing else is set up until the base class calls
        /// the overridden methods.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_12_B()
        {
            // The same GUID is the test case identity and the key for the release check, so
            // changing it changes both at once.
            var testCaseId = new Guid("9D66537B-6F28-4305-A8BB-2488D9C874CC");
            // SemVersion.Parse with SemVersionStyles.Strict throws if the build's version string
            // is not strict semantic versioning, so construction fails rather than carrying a
            // malformed version.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-12_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(20.0), runtimeUncertaintyRange: TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        #endregion

        #region Properties

        /// <inheritDoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritDoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // ProductConfiguration
            if (configurator == null)
            {
                // Fails fast with the method name in the message before any configurator call is
                // made.
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Only one cell scenario is set up, and the NR cell below is addressed by index 0
            // within it; the band filter keeps FR1 bands and excludes NrBand.None.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1u);

            // nr Cell configuration
            cellScenarioConfigurator.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when the R&D availability check for this test case
            // passes; otherwise the plain band filter above is the only cell configuration.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs on the same cell 0 set up above, enabling all bandwidths and low, mid and
                // high channels for the R&D view.
                cellScenarioConfigurator.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Allows four of the environmental condition values, and the R&D view takes all of
            // those allowed.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both mobile-station-based and mobile-station-assisted GNSS positioning stay
            // selectable.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted).Rnd.All();
            // The protocol is narrowed to C-plane LPP in both the normal and the R&D filter, so no
            // other protocol can be chosen.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.C_Plane_LppSignaling).Rnd.Filter(x => x == SignalingProtocolType.C_Plane_LppSignaling);
        }

        /// <summary>
        /// Overwrites the cell, network, sub-test, LBS and limit sections of Settings on each call
        /// instead of merging into earlier values.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Cell settings
            var lbsConformanceContainer = this.Settings;
            // A single NR cell with SISO on both links, noise off and −85 dBm downlink power; the
            // sub-test's time step below reuses this same array.
            lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
                                    {
                                        new NrCellSettings
                                        {
                                            // Cell 0 matches the one cell index used in the test
                                            // plan configuration.
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            NoiseEnabled = false,
                                            DownlinkPower = -85.0.dBm()
                                        }
                                    };

            // Network architecture settings
            lbsConformanceContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // Sub-tests
            lbsConformanceContainer.SubTests = new[]
            {
                new SubTestContainer {TimeSteps = new[] {new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = lbsConformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()}} }
            };

            // Lbs scenario settings
            lbsConformanceContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.C_Plane,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // Satellites are edited on the object returned by CreateWriteableCopy rather than on
            // the static predefined scenario itself.
            var gnssScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest12.CreateWriteableCopy();
            var satelliteCollection = gnssScenario.SatellitesCollection;
            // Every satellite is switched off first, so only the six vehicles set below are
            // simulated, whatever the predefined scenario contained.
            satelliteCollection.DeactivateAllSatellites();
            var space_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each vehicle gets its power before IsSimulated is set: GPS 1 and 8 at −128.5,
            // Galileo 15 and 30 at −127, GLONASS 10 and 20 at −131.
            satelliteCollection.SetSatellitePower(space_1, new PowerLog(-128.5));
            satelliteCollection[space_1].IsSimulated = true;
            var space_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection.SetSatellitePower(space_2, new PowerLog(-128.5));
            satelliteCollection[space_2].IsSimulated = true;
            var space_3 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satelliteCollection.SetSatellitePower(space_3, new PowerLog(-127));
            satelliteCollection[space_3].IsSimulated = true;
            var space_4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollection.SetSatellitePower(space_4, new PowerLog(-127));
            satelliteCollection[space_4].IsSimulated = true;
            var space_5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection.SetSatellitePower(space_5, new PowerLog(-131));
            satelliteCollection[space_5].IsSimulated = true;
            var space_6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(space_6, new PowerLog(-131));
            satelliteCollection[space_6].IsSimulated = true;

            // The edited copy is inserted at index 0 of the GNSS scenario list, and scenario 0 is
            // also read again below for the reference position.
            lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);
            // The active index is set to 1, and GetActiveScenario on the next line reads whichever
            // scenario sits at that index.
            lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;

            var gnssTestScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day; for example 190000 s of week
            // gives 190000 − 172800 = 17200 s, which is 04:46:40.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;
            lbsConformanceContainer.LbsSettings.ReferenceLocation = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day tolerance of 1.8 s, and a 120 s time jump below.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for horizontal accuracy 13 with a 2 s response time; the
            // pass limit further down allows 2.5 s.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2.0);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeModelGsmcell;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every1stLutRequest;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;

            // Measures for 900 s in the moving scenario with periodic LPP reports every 2 s in
            // unlimited number, which spans 450 reporting intervals.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            // Waits up to 240 s for a fix response.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration =
                new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            // Random test locations are bounded to 0–500 m height and at most 3000 m horizontal
            // offset from the reference position.
            lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.GAL_frequency_332;

            // LBS Limit settings, Lbs Limits profiles and Filters
            lbsConformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.One, 50.0, 67.0),
                    new SigmaXitem(XSigma.One, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };
            // Called last so that it receives the LBS settings after every field above has been
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);
        }

        #endregion
    }
}
