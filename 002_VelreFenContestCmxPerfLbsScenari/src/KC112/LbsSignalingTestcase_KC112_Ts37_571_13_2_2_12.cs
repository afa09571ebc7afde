/*
 * Defines one GNSS signaling test case over an EN-DC cell pair (one LTE cell, one NR cell) using
 * control-plane signaling. The constructor publishes the metadata the test plan uses to list and
 * show the case. ConfigureTestplanEditor limits the cells, bands, environmental conditions,
 * positioning methods and signaling protocols that a test plan may select. InitializeSettings
 * fills the shared Settings object with cell, network, sub-test and LBS values, two satellite
 * scenarios and the pass limits. The cell order in both methods must agree, because the editor
 * refers to cells by index.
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
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case; the base class supplies Settings and RnDProductsInfoProvider, which the
    /// overrides below fill and read.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_12 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, so every instance reports the same identity and
        /// limits.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_12()
        {
            // The same id sets TestcaseId and is passed to the release lookup, so changing it
            // changes both the identity and the visibility.
            var testcaseId = new Guid("504E4F71-19E6-4102-8F1E-7EBF88439191");
            // The version comes from the build's semantic version, parsed strictly, so a build
            // version that is not valid strict SemVer throws here during construction.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.2-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Fine time assistance EN-DC Fr1 CPlane",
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
        /// Assigned only in the constructor above; the setter is public because the overridden
        /// contract declares one.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Runs against the editor's fluent API, and each chain narrows what a test plan may select
        /// for this case.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the parameter name, instead of failing later on the first chained
            // call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            // Two cells in total, split into one LTE and one NR cell; the indices used below (0
            // for LTE, 1 for NR) must match the order of CellSettings in InitializeSettings.
            var cellScenarioConfigurator = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            cellScenarioConfigurator
                .SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // NR bands are kept only if they appear in the FR1 list, and NrBand.None is dropped
            // explicitly in case that list contains it.
            cellScenarioConfigurator
                .SetupNrCell(cellIndex: 1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra options below apply only when the provider reports availability for this
            // case; otherwise the normal bandwidth and band limits above are all that apply.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The chain is re-entered through SetupLteCell(0) with the same index, so it
                // extends the cell set up above rather than adding a new one.
                cellScenarioConfigurator
                    .SetupLteCell(cellIndex: 0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                cellScenarioConfigurator
                    .SetupNrCell(cellIndex: 1)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions pass the normal filter, while the Rnd branch
            // accepts every value of the enumeration.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Allows two autonomous positioning methods; they differ only in whether the UTC model
            // is included.
            configurator
                .EnumLoop<Technologies.Lbs.GnssPositioningMethod>()
                .Filter(x => x == Technologies.Lbs.GnssPositioningMethod.AutonomousGnssWithAlmanacAndIonosphericModelForLocation || x == Technologies.Lbs.GnssPositioningMethod.AutonomousGnssWithAlmanacAndIonosphericModelAndUtcModelForLocation)
                .Rnd.All();

            // Both the normal and the Rnd branch allow only CPlane, which matches
            // SignalingTransport set in InitializeSettings.
            configurator
                .EnumLoop<Technologies.Lbs.SignalingProtocolType>()
                .Filter(signaling => signaling == Technologies.Lbs.SignalingProtocolType.CPlane)
                .Rnd.Filter(signaling => signaling == Technologies.Lbs.SignalingProtocolType.CPlane);
        }

        /// <summary>
        /// Writes every field of Settings that this case depends on; several later steps read
        /// values that earlier steps set, so the order below matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Array order gives the cell index used by the editor: element 0 is the LTE cell and
            // element 1 is the NR cell, both SISO, noise off and -85 dBm.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };
            // Option3 is the deployment that pairs the LTE and NR cells configured above.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            // This local holds the same reference as Settings and is used inside the sub-test
            // initializer below.
            var settings = this.Settings;
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    // One sub-test containing one time step, so the whole run has a single 60 s
                    // phase.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws InvalidCastException during ToArray if any cell settings
                            // object is not a TimeStepCellSettings, so both entries in
                            // CellSettings must satisfy that type.
                            Timeout = TimeSpan.FromSeconds(60),
                                Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                },
            };
            // The zero reference location set here is a placeholder; it is replaced further down
            // by the default position of scenario 0.
            this.Settings.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
            {
                ReferenceLocation = new Technologies.Lbs.LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = Technologies.Lbs.SignalingTransportMethod.Cplane,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.TwosComplementNotUsingSignBit,
            };
            // Edits below apply to the writeable copy t1, which is what gets inserted as scenario
            // 0.
            var t1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var satellitCollection = t1.SatellitesCollection;
            // Every satellite is turned off first, so the scenario starts from none active before
            // the six below are powered and marked simulated.
            satellitCollection.DeactivateAllSatellites();
            // Each of the three constellations gets two space vehicles, all set to the same
            // PowerLog(-146).
            var gpsSv01 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 20);
            satellitCollection.SetSatellitePower(gpsSv01, new PowerLog(-146));
            satellitCollection[gpsSv01].IsSimulated = true;

            var gpsSv02 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 32);
            satellitCollection.SetSatellitePower(gpsSv02, new PowerLog(-146));
            satellitCollection[gpsSv02].IsSimulated = true;

            var galSv01 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 5);
            satellitCollection.SetSatellitePower(galSv01, new PowerLog(-146));
            satellitCollection[galSv01].IsSimulated = true;

            var galSv02 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 18);
            satellitCollection.SetSatellitePower(galSv02, new PowerLog(-146));
            satellitCollection[galSv02].IsSimulated = true;

            var gloSv01 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 5);
            satellitCollection.SetSatellitePower(gloSv01, new PowerLog(-146));
            satellitCollection[gloSv01].IsSimulated = true;

            var gloSv02 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 20);
            satellitCollection.SetSatellitePower(gloSv02, new PowerLog(-146));
            satellitCollection[gloSv02].IsSimulated = true;

            // Index 0 holds the first scenario, and the reference position is read back from it
            // later.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, t1);

            // The second scenario follows the same pattern as the first, with a different set of
            // space vehicles.
            var t2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var satellitCollection2 = t2.SatellitesCollection;
            satellitCollection2.DeactivateAllSatellites();
            var gpsSv03 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 1);
            satellitCollection2.SetSatellitePower(gpsSv03, new PowerLog(-146));
            satellitCollection2[gpsSv03].IsSimulated = true;

            var gpsSv04 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 8);
            satellitCollection2.SetSatellitePower(gpsSv04, new PowerLog(-146));
            satellitCollection2[gpsSv04].IsSimulated = true;

            var galSv03 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 26);
            satellitCollection2.SetSatellitePower(galSv03, new PowerLog(-146));
            satellitCollection2[galSv03].IsSimulated = true;

            var galSv04 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 30);
            satellitCollection2.SetSatellitePower(galSv04, new PowerLog(-146));
            satellitCollection2[galSv04].IsSimulated = true;

            var gloSv03 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 10);
            satellitCollection2.SetSatellitePower(gloSv03, new PowerLog(-146));
            satellitCollection2[gloSv03].IsSimulated = true;

            var gloSv04 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 20);
            satellitCollection2.SetSatellitePower(gloSv04, new PowerLog(-146));
            satellitCollection2[gloSv04].IsSimulated = true;

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, t2);
            // Index 1 makes t2 the active scenario; this must come before GetActiveScenario so the
            // timing below is taken from t2.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeTestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.GnssPerformance;

            // Scenario date and time of day are both taken from the active scenario's nominal
            // start.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day; for example, 200000 s gives
            // 200000 − 2×86400 = 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from scenario 0 (t1), even though scenario 1 is the
            // active one.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The QoS request asks for a 20 s response time, and the limits below allow 20.3 s.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance matches the "Fine time assistance" wording in the test case
            // description.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = Technologies.Lbs.GnssTimeAssistanceType.Fine;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = Technologies.Lbs.EtcResetSendingFrequencyType.OnlyAtBeginning;

            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = Technologies.Lbs.LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes range from 0 to 500 m, and positions may be offset up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Technologies.Lbs.Gnss3GppTestCase.Case3;
            // Pass limits: a response within 20.3 s and a horizontal accuracy within 101.3 m; both
            // residual bounds are null and the two sigma entries are given as (50, 67) and (100,
            // 95).
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<Technologies.Lbs.SigmaXitem>() { new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Percent, 50, 67), new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Percent, 100, 95) },
                NumberOfIterations = 0,
            };
            // Receives the LbsSettings container after all of its fields above have been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
