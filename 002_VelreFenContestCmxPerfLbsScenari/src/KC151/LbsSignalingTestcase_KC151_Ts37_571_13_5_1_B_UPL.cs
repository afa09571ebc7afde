/*
 * Registers one positioning test case: A-GPS L1 C/A with multipath on a single standalone NR FR1
 * cell, tested over the user plane. The constructor builds the metadata, keyed by a fixed GUID.
 * ConfigureTestplanEditor narrows what the GUI offers: one NR cell in FR1, four environmental
 * conditions, two positioning methods and two signaling protocols. InitializeSettings fills
 * this.Settings in a set order. It adds the cell and network, one timed sub-test, and two GNSS
 * scenarios with five GPS satellites each, stored at indexes 0 and 1. It then selects the active
 * scenario and reads timing from it, sets the measurement parameters and pass limits, and finally
 * passes the LBS settings to a default-container initializer.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151 {
    /// <summary>
    /// A-GPS L1 C/A Multi-Path SA FR1 Uplane - with LBS support.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_5_1_B_UPL : LbsGnssSignalingTestcaseBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC151_Ts37_571_13_5_1_B_UPL"/> class.
        /// </summary>
        /// <exception cref="System.Exception">A testcase with the same id has already been loaded.</exception>
        public LbsSignalingTestcase_KC151_Ts37_571_13_5_1_B_UPL() {
            // The same GUID is used as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes both the test's identity and
            // whether it is visible.
            Guid guid = new Guid(g: "CCE05C88-D193-479B-9458-E4E72F289587");
            // The version comes from GitVersionInformation.SemVer parsed in strict style, so a
            // build whose version string is not a strict semantic version fails here. RuntimeInfo
            // reports about 40 minutes, plus or minus 5.
            this.Metadata = new TestMetadata {
                TestcaseNumber = "13.5-1_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, style: Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Multi-Path SA FR1 Uplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Gets the metadata of the testcase.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testplan based on the selected options on the GUI.
        /// </summary>
        /// <param name="configurator">Configurator to edit the testplan.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator) {
            // Define test plan element; GUI Tag name e.g.: "ConfigureTestplan"
            if (configurator is null) {
                // The null check comes before any call on configurator, so nothing is
                // half-configured when it throws.
                throw new ArgumentNullException(paramName: nameof(configurator), message: "configurator is null in ConfigureTestplanEditor");
            }

            // Exactly one cell is created, so index 0 is the only valid cell index below. The
            // chained setup gives cell 0 a per-cell bandwidth provider and offers only FR1 bands,
            // with NrBand.None removed.
            ICellScenarioConfigurator iceConf1 = configurator.SetupCellScenario(numberOfCells: 1);

            // These are the main settings per cell (LTE- & NR-specific).
            _ = iceConf1
                .SetupNrCell(cellIndex: 0)
                .SetBandwidthPerBand(bandwidthPerBand: new NrBandwidthPerCellProvider())
                .FilterBands(bandFilter: (x) => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // This R&D-only step runs only when the availability check returns true. It adds all
            // bandwidths and the low/mid/high channel choice to the same cell 0.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase()) {
                _ = iceConf1
                    .SetupNrCell(cellIndex: 0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop(); // workaround, until endswith bug is fixed (due to the RND part at the end).
                // Nop() must be placed in the last line of the code block, since the functions "SetChannelTypeLowMidHigh()" must be chained.
            }


            // User Settings
            _ = configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(predicate: x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln
                ||  x == EnvironmentalCondition.Lh)
                .Rnd
                .All();


            // GNSS specific settings
            _ = configurator.EnumLoop<GnssPositioningMethod>()
              .Filter(predicate: (positioningMethod) => positioningMethod == GnssPositioningMethod.Standalone || positioningMethod == GnssPositioningMethod.UeBasedA_Gps)
              .Rnd.All();


            // The two loops above keep four environmental conditions (Nn, Ll, Ln, Lh) and two
            // positioning methods (Standalone, UeBasedA_Gps), and they open every value on the Rnd
            // side with All(). This protocol loop instead applies the same two-value filter on the
            // Rnd side, so R&D gets only LPP and LcsAndLocInfReporting.
            _ = configurator.EnumLoop<SignalingProtocolType>()
                .Filter(predicate: (type) => type == SignalingProtocolType.Lpp || type == SignalingProtocolType.LcsAndLocInfReporting)
                .Rnd
                .Filter(predicate: (type) => type == SignalingProtocolType.Lpp || type == SignalingProtocolType.LcsAndLocInfReporting);

        }

        /// <summary>
        /// Defines the settings based on protocols within the 3GPP spec for the initial settings.
        /// </summary>
        protected override void InitializeSettings() {
            // The cell array holds one NR cell, matching the single cell set up in
            // ConfigureTestplanEditor. It uses PCI 0, SISO in both directions, no baseband noise
            // and -85 dBm downlink.
            LbsConformanceContainer internalSettings = this.Settings;
            internalSettings.CellSettings = new ICellSettingsCommon[] {
            new NrCellSettings() {
                 // Define default etsFarcode for UTRA, E-UTRA & NR,
                 PhysicalCellId=0,
                 // Define default Antennas,
                 DownlinkAntennaSystem=VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                 UplinkAntennaSystem=VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                 // Define BB-noise,
                 NoiseEnabled=false,
                 // Define Tx level,
                 DownlinkPower = -85d.dBm(),
             },
            };
            // Network uses deployment option 2 (standalone NR), with EPS fallback switched off.
            internalSettings.NetworkSettings = new NetworkSettingsContainer {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            // One sub-test with one time step. The step's Cells are built from CellSettings, so
            // CellSettings must be set before this block.
            this.Settings.SubTests = new SubTestContainer[] {
            new SubTestContainer {
                TimeSteps = new TimeStepSettings[] {
                    new TimeStepSettings() {
                        // Cast<TimeStepCellSettings>() throws InvalidCastException if any cell
                        // entry cannot be cast to that type. The 60 s Timeout bounds this single
                        // step.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells=this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()}},
            }};

            // AGNSS specific settings
            this.Settings.LbsSettings = new LbsSettingsContainer() {

                // Reference location
                ReferenceLocation = new LocationSpherical(0d.Deg(), 0d.Deg(), 0d.Meters()),
                SignalingTransport = SignalingTransportMethod.Data,
                AngleFormat = PositionAngleFormat.DecimalDegree,
            };

            // Scenario 1 is edited through the object returned by CreateWriteableCopy. Five GPS
            // satellites (1, 17, 19, 23, 28) are set to -130 and marked simulated. Satellites 1
            // and 17 have multipath off. Satellites 19, 23 and 28 each get an echo at -136.2,
            // which is 6.2 dB below the direct -130 level, with a time shift of 0.5 and a Doppler
            // shift of -0.1 Hz.
            var tmpScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            VelreFen.Contest.Technologies.Lbs.SatelliteCollection satillites = tmpScenario.SatellitesCollection;

            // All satellites are deactivated first, so the scenario starts from none instead of
            // its predefined set.
            satillites.DeactivateAllSatellites();
            // A SpaceVehicleId is the GNSS standard plus the satellite number. The satId variable
            // is reused for each satellite that follows.
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId satId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            // The indexer is used only after SetSatellitePower has been called for the same id.
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = false;

            satId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = false;

            satId = new SpaceVehicleId(GnssStandard.Gps, 19);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            // The echo's power, time shift and Doppler are set right after MultipathEnabled is
            // turned on for this satellite.
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            satId = new SpaceVehicleId(GnssStandard.Gps, 23);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            satId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, tmpScenario);

            // Scenario 2 follows the same pattern with satellites 1, 7, 8, 17 and 27. Satellites 1
            // and 7 are direct only, and 8, 17 and 27 carry the same -136.2 echo, 0.5 shift and
            // -0.1 Hz Doppler.
            tmpScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            satillites = tmpScenario.SatellitesCollection;

            satillites.DeactivateAllSatellites();

            satId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = false;

            satId = new SpaceVehicleId(GnssStandard.Gps, 7);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = false;

            satId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            satId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            satId = new SpaceVehicleId(GnssStandard.Gps, 27);
            satillites.SetSatellitePower(satId, new PowerLog(-130));
            satillites[satId].IsSimulated = true;
            satillites[satId].MultipathEnabled = true;
            satillites[satId].MultipathPower = new PowerLog(-136.2);// Reduce level by 2d, 1.0, 8d, 11.5 and 15.0 dB relative to SV’s original level 
            satillites[satId].MultipathTimeShift = 0.5;// 0.5, 1.5, 3.5, 5.5, 9 chips
            satillites[satId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 2 is stored at index 1.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, tmpScenario);

            // The active scenario is chosen by the integer value of the GnssScenarioType member,
            // not by the insertion index. The scenario read on the next line is therefore whatever
            // GnssSettings maps that number to.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = (int)GnssScenarioType.EutraPerformanceTestScenario2ForSubclause7Subtest1;
            // This read must come after both inserts and after ActiveScenario is set, because the
            // measurement timing below is taken from its NominalStartTime.
            IGnssTestScenario scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.BasicMeasurement;

            // Select test-configuration MS
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            
            // Taking GPS time of week modulo 86400 (seconds per day) gives the time of day. For
            // example, 200000 s minus 2 × 86400 leaves 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // This replaces the 0°/0°/0 m location set in the initializer above. It uses the
            // default position of the scenario at index 0, not the active scenario.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The allowed time-of-day offset is 1800 ms, and the next line sets a 120 s time jump.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // x'010011'B
            // The 20 s response time requested in the LPP QoS IE sits 0.3 s under the 20.3 s
            // ResponseTimeLimit in the limits below.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTimeOnly;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WhenAnyIeEtcMsChanged;
            // Single-shot reporting is used, and sigma evaluation is switched off on the next
            // line.
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is kept between 0 and 500 m. Random locations may lie up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerfIndividualSaFr1WithEsa;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The
            // residual limits are 0 and null, and NumberOfIterations is 0. The sigma list has two
            // Sigma1 entries, (50, 67) and (100, 95).
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer() {

                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = 101.3d.Meters(),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.Sigma1, 50d, 67d), new SigmaXitem(XSigma.Sigma1, 100d, 95d) },
                NumberOfIterations = 0
            };

            // This runs last, on the fully populated LbsSettings, after every field above has been
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
