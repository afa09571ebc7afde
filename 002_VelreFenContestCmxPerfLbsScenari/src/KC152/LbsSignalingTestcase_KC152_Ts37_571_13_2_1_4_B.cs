/*
 * Defines one A-GPS and modernized GPS sensitivity test case on a single standalone FR1 NR cell
 * using control-plane signaling. The constructor fills the test metadata. ConfigureTestplanEditor
 * narrows the test plan choices to FR1 bands, four environmental conditions, two positioning
 * methods and the control plane. InitializeSettings fills the inherited Settings container in a
 * fixed order: cell, network and time-step settings, then two GPS satellite scenarios with the
 * second one active, then coarse-time measurement parameters and pass limits, before handing
 * LbsSettings to a defaults helper.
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case whose behaviour comes from LbsGnssSignalingTestcaseBase; it only supplies
    /// metadata, test plan filters and settings values.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_4_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_4_B()
        {
            // The same GUID serves as TestcaseId and as the key for the release visibility check,
            // so both always refer to the same identifier.
            var testCaseGuid = new Guid("20BF0AFA-690D-4DE9-92C3-FEC287CDD32E");
            // The version comes from the build-generated GitVersionInformation.SemVer string,
            // parsed with strict rules, so SemVersion.Parse throws if that string is not strict
            // semantic versioning.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-4_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = testCaseGuid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Plain auto-property; the constructor is what assigns its value.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Adds no settings values; it only limits which cell, band, environment, positioning and
        /// protocol options the test plan editor offers.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator fails fast here, before any cell scenario is created.
            if (configurator is null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }
            else
            {
                // Sets up one cell scenario, and both NR cell chains below work on this object.
                var cellSetup = configurator.SetupCellScenario(1);

                // Bandwidths come from NrBandwidthPerCellProvider. The band list keeps only
                // members of EnumValuesFr1 and drops NrBand.None, even if None appears in that
                // set.
                cellSetup.SetupNrCell()
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

                // The extra R&D options are only offered when the provider reports R&D
                // availability for this test case.
                if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                {
                    // The chain is closed with Nop and its result is discarded; only the side
                    // effects on the cell setup matter.
                    _ = cellSetup.SetupNrCell().Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh().Nop();
                }

                // Environmental condition
                _ = configurator.EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                                 x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

                // Positioning method
                _ = configurator.EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.Autonomous || x == GnssPositioningMethod.Standalone).Rnd
                    .All();

                // Protocol type
                _ = configurator.EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Cplane).Rnd
                    .Filter(x => x == SignalingProtocolType.Cplane);
            }
        }

        /// <summary>
        /// Order matters here. CellSettings must exist before SubTests reads it, and both GNSS
        /// scenarios must be inserted before ActiveScenario is set and GetActiveScenario is read.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Container for common LBS conformance test case settings
            var settings = Settings;

            // Exactly one NR cell; the whole test runs on this single cell.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings // Downlink settings of the cell roughly emulate conformance of testcase.
                {
                    // Cell 0 is SISO in both directions, has noise disabled and transmits downlink
                    // at -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option2 is the standalone NR deployment, matching the SA in the description, and EPS
            // fallback is turned off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One sub-test with one time step; the time step reuses the cell array defined just
            // above.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The time step times out after 60 s. Cast relies on each cell entry
                            // being a TimeStepCellSettings, otherwise ToArray throws
                            // InvalidCastException while enumerating.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude, longitude and height are placeholders; a later step replaces them
            // with scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                // Reference location is randomized by ScenarioUtilities service.
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.SignallingUnitTest,
                // Position angle format
                AngleFormat = PositionAngleFormat.Degree
            };

            // A writable copy of the read-only template is edited, not the static GnssTestScenario
            // member. The cast throws if the copy is not an IGnssTestScenario.
            IGnssTestScenario gnssScenario1 =
                (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4)
                    .CreateWriteableCopy();

            SatelliteCollection satellites1 = gnssScenario1.SatellitesCollection;

            // Clearing every satellite first means only the six GPS vehicles configured below are
            // simulated, whatever the template enabled.
            satellites1.DeactivateAllSatellites();

            var gpsPrn1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // PRN 1 gets -141.0 while the other five get -146.0, so one satellite is 5 dB stronger
            // than the rest.
            satellites1.SetSatellitePower(gpsPrn1, new PowerLog(-141.0));
            satellites1[gpsPrn1].IsSimulated = true;

            var gpsPrn11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites1.SetSatellitePower(gpsPrn11, new PowerLog(-146.0));
            satellites1[gpsPrn11].IsSimulated = true;

            var gpsPrn17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites1.SetSatellitePower(gpsPrn17, new PowerLog(-146.0));
            satellites1[gpsPrn17].IsSimulated = true;

            var gpsPrn19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites1.SetSatellitePower(gpsPrn19, new PowerLog(-146.0));
            satellites1[gpsPrn19].IsSimulated = true;

            var gpsPrn23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites1.SetSatellitePower(gpsPrn23, new PowerLog(-146.0));
            satellites1[gpsPrn23].IsSimulated = true;

            var gpsPrn28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites1.SetSatellitePower(gpsPrn28, new PowerLog(-146.0));
            satellites1[gpsPrn28].IsSimulated = true;

            // Stored at index 0; this scenario also supplies the reference position used later.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

            // The second scenario follows the same pattern from a different template: PRN 1 at
            // -141.0 and PRNs 7, 8, 17, 27 and 28 at -146.0.
            IGnssTestScenario gnssScenario2 =
                (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4)
                    .CreateWriteableCopy();

            SatelliteCollection satellites2 = gnssScenario2.SatellitesCollection;

            satellites2.DeactivateAllSatellites();

            // The suffixed names only avoid clashing with the locals of the first scenario; PRNs
            // 1, 17 and 28 are the same vehicles in both.
            var gpsPrn1_2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(gpsPrn1_2, new PowerLog(-141.0));
            satellites2[gpsPrn1_2].IsSimulated = true;

            var gpsPrn7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites2.SetSatellitePower(gpsPrn7, new PowerLog(-146.0));
            satellites2[gpsPrn7].IsSimulated = true;

            var gpsPrn8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(gpsPrn8, new PowerLog(-146.0));
            satellites2[gpsPrn8].IsSimulated = true;

            var gpsPrn17_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites2.SetSatellitePower(gpsPrn17_2, new PowerLog(-146.0));
            satellites2[gpsPrn17_2].IsSimulated = true;

            var gpsPrn27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites2.SetSatellitePower(gpsPrn27, new PowerLog(-146.0));
            satellites2[gpsPrn27].IsSimulated = true;

            var gpsPrn28_2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites2.SetSatellitePower(gpsPrn28_2, new PowerLog(-146.0));
            satellites2[gpsPrn28_2].IsSimulated = true;

            // Inserted after scenario 0, at index 1.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 makes the second scenario the active one for the run.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // The active scenario's NominalStartTime sets both the scenario date and the time of
            // day below.
            var gnssScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.ModernizedGpsSignalsPerfLowSv;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day of 86400 s. For example, a time
            // of week of 200000 s gives 200000 - 172800 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // Uses scenario 0's default position even though scenario 1 is active.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            // The 20 s requested in the QoS element sits 0.3 s below the 20.3 s pass limit set
            // further down.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = new TimeSpan(0, 0, 20);

            // Coarse time assistance matches the test description.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType =
                GnssTimeAssistanceType.CoarseTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendEtcReset;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations are kept between 0 m and 500 m above sea level.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();

            // Keep satellites visible in the whole simulation
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp =
                Gnss3GppTestCase.DlFrequency3Gpp; // Default value is considered as DlFrequency3Gpp mode

            // L1 and L5 are added before the list is registered as the GPS entry of the link
            // dictionary.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps,
                settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);

            // Together with the L1/L5 list, this makes the GPS scenario multi-frequency.
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;

            // Power offsets of multifrequency bands relative to L1.
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = 3.5;

            // Pass limits: response within 20.3 s and horizontal error within 101.3 m. There is no
            // residual bound and zero iterations.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                // Response time limit.
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaCoverage, 50, 67),
                    new SigmaXitem(XSigma.SigmaCoverage, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Called last, after both scenarios and all measurement values have been written into
            // the same LbsSettings instance it receives.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
