/*
 * Defines one signaling test case: one FR1 NR cell plus two GNSS satellite scenarios with direct
 * and multipath signals, with position requests sent over LPP. The constructor fixes the metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols a test plan may choose. InitializeSettings builds the cell, network, time-step, GNSS
 * and limit settings. Within it, both scenarios must be inserted before the active index is set
 * and read, and the start time is derived from the active scenario.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Overrides Metadata, ConfigureTestplanEditor and InitializeSettings of
    /// LbsGnssSignalingTestcaseBase; the class is sealed, so these overrides are final.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_8_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_8_B()
        {
            // One GUID serves as the TestcaseId and as the key for the release-visibility lookup,
            // so changing it changes both together.
            var testcaseId = new Guid("B4A6E17C-72FC-44EC-A580-F5EA390AD686");
            // The version is parsed with the Semver library in Strict style, so a non-conforming
            // GitVersionInformation.SemVer string throws here, in the constructor.
            // IsVisibleWhenLicenseMissing keeps the case listed even without a license.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-8_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Multi-Path SA FR1 Cplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Plain auto-property; the constructor fills it and nothing else in this class reads it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is dereferenced on every later line, so a null is rejected up front
            // with the parameter name attached.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Only cell index 0 of this cell setup is configured. Its bands are filtered to FR1
            // values, with NrBand.None excluded even if it appears in that list.
            var cellSetupMaster = configurator.SetupCellScenario(1);

            (cellSetupMaster.SetupNrCell(0))
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // Extra R&D choices (all bandwidths, low/mid/high channels) are offered only when the
            // R&D provider reports availability; Nop() just closes the chain.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellSetupMaster.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions are offered in the normal filter: Nn, Ll, Ln and
            // Lh. The Rnd branch is set to All.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Standalone and MS-assisted navigation are the only positioning methods in the normal
            // filter.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Standalone || x == GnssPositioningMethod.MsAssistedNavigation).Rnd.All();

            // LPP is the only protocol in both the normal and the Rnd filter, unlike the loops
            // above, whose Rnd branch uses All.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // A single NR cell with PCI 0, SISO uplink and downlink, noise off and −85 dBm
            // downlink power.
            this.Settings.CellSettings =
            new ICellSettingsCommon[]
            {
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Deployment option 2 without EPS fallback.
            this.Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cells comes from casting every entry of CellSettings. Cast throws
                            // InvalidCastException for any entry that is not a
                            // TimeStepCellSettings, so new cell settings types must derive from
                            // it. CellSettings must also be assigned before this point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // This zero reference location is replaced later in this method by scenario 0's
            // DefaultReferencePosition.
            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Auto,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            var scenarioA = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8;

            // All satellite edits below go to this writeable copy; scenarioA itself is not
            // modified.
            IGnssTestScenario scenarioWriteableA = (IGnssTestScenario)scenarioA.CreateWriteableCopy();
            // Scenario A
            SatelliteCollection satellitesA = scenarioWriteableA.SatellitesCollection;
            // Every satellite is switched off first, so only the six set below are simulated in
            // scenario A: GPS 20, 28 and 32, and Galileo 5, 11 and 18.
            satellitesA.DeactivateAllSatellites();
            // Direct signal only, no multipath or Shadowing
            SpaceVehicleId gps20_8dB = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Direct GPS signals use −128.5 and Galileo signals −127.0 in both scenarios.
            satellitesA.SetSatellitePower(gps20_8dB, new PowerLog(-128.5));
            satellitesA[gps20_8dB].IsSimulated = true;
            // Multipath signal
            SpaceVehicleId gps28_6dB = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesA.SetSatellitePower(gps28_6dB, new PowerLog(-128.5));
            satellitesA[gps28_6dB].IsSimulated = true;
            // Multipath signal
            satellitesA[gps28_6dB].MultipathEnabled = true;
            // The multipath copy is 6.2 dB below the direct GPS signal: −128.5 − (−134.7) = 6.2.
            satellitesA[gps28_6dB].MultipathPower = new PowerLog(-134.7);
            // The same time shift of 0.5 and Doppler shift of −0.1 Hz are used for every multipath
            // satellite in both scenarios.
            satellitesA[gps28_6dB].MultipathTimeShift = 0.5;
            // Min Doppler shift scenario
            satellitesA[gps28_6dB].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Multipath signal
            SpaceVehicleId gps32_6dB = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesA.SetSatellitePower(gps32_6dB, new PowerLog(-128.5));
            satellitesA[gps32_6dB].IsSimulated = true;
            // Multipath signal
            satellitesA[gps32_6dB].MultipathEnabled = true;
            satellitesA[gps32_6dB].MultipathPower = new PowerLog(-134.7);
            satellitesA[gps32_6dB].MultipathTimeShift = 0.5;
            // Min Doppler shift scenario
            satellitesA[gps32_6dB].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Direct signal only, no multipath or Shadowing
            SpaceVehicleId galE5_2dB = new SpaceVehicleId(GnssStandard.Galileo, 5);
            // Galileo 5 is the direct-only Galileo satellite of scenario A.
            satellitesA.SetSatellitePower(galE5_2dB, new PowerLog(-127.0));
            satellitesA[galE5_2dB].IsSimulated = true;
            // Multipath signal
            SpaceVehicleId galE11_0dB = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satellitesA.SetSatellitePower(galE11_0dB, new PowerLog(-127.0));
            satellitesA[galE11_0dB].IsSimulated = true;
            // Multipath signal
            satellitesA[galE11_0dB].MultipathEnabled = true;
            // For Galileo the multipath copy is 4.7 dB below the direct signal: −127.0 − (−131.7)
            // = 4.7.
            satellitesA[galE11_0dB].MultipathPower = new PowerLog(-131.7);
            satellitesA[galE11_0dB].MultipathTimeShift = 0.5;
            // Min Doppler shift scenario
            satellitesA[galE11_0dB].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Multipath signal
            SpaceVehicleId galE18_1dB = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesA.SetSatellitePower(galE18_1dB, new PowerLog(-127.0));
            satellitesA[galE18_1dB].IsSimulated = true;
            // Multipath signal
            satellitesA[galE18_1dB].MultipathEnabled = true;
            satellitesA[galE18_1dB].MultipathPower = new PowerLog(-131.7);
            satellitesA[galE18_1dB].MultipathTimeShift = 0.5;
            // Min Doppler shift scenario
            satellitesA[galE18_1dB].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Add Scenario A
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioWriteableA);

            // Standard scenario B
            var scenarioB = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8;
            // Scenario B is built the same way from its own template copy. It uses the same power,
            // multipath, time-shift and Doppler values as A, on a different set of satellites.
            IGnssTestScenario scenarioWritableB = (IGnssTestScenario)scenarioB.CreateWriteableCopy();
            SatelliteCollection satellitesB = scenarioWritableB.SatellitesCollection;
            // After the reset, only GPS 1, 8 and 26 and Galileo 15, 26 and 30 are simulated in
            // scenario B.
            satellitesB.DeactivateAllSatellites();

            // GPS 1 is direct only; GPS 8 and 26 add multipath.
            SpaceVehicleId gps01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesB.SetSatellitePower(gps01, new PowerLog(-128.5));
            satellitesB[gps01].IsSimulated = true;
            SpaceVehicleId gps08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesB.SetSatellitePower(gps08, new PowerLog(-128.5));
            satellitesB[gps08].IsSimulated = true;
            satellitesB[gps08].MultipathEnabled = true;
            satellitesB[gps08].MultipathPower = new PowerLog(-134.7);
            satellitesB[gps08].MultipathTimeShift = 0.5;
            satellitesB[gps08].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId gps26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesB.SetSatellitePower(gps26, new PowerLog(-128.5));
            satellitesB[gps26].IsSimulated = true;
            satellitesB[gps26].MultipathEnabled = true;
            satellitesB[gps26].MultipathPower = new PowerLog(-134.7);
            satellitesB[gps26].MultipathTimeShift = 0.5;
            satellitesB[gps26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo 15 is direct only; Galileo 26 and 30 add multipath.
            SpaceVehicleId gal15 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satellitesB.SetSatellitePower(gal15, new PowerLog(-127));
            satellitesB[gal15].IsSimulated = true;
            SpaceVehicleId gal26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesB.SetSatellitePower(gal26, new PowerLog(-127));
            satellitesB[gal26].IsSimulated = true;
            satellitesB[gal26].MultipathEnabled = true;
            satellitesB[gal26].MultipathPower = new PowerLog(-131.7);
            satellitesB[gal26].MultipathTimeShift = 0.5;
            satellitesB[gal26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId gal30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesB.SetSatellitePower(gal30, new PowerLog(-127));
            satellitesB[gal30].IsSimulated = true;
            satellitesB[gal30].MultipathEnabled = true;
            satellitesB[gal30].MultipathPower = new PowerLog(-131.7);
            satellitesB[gal30].MultipathTimeShift = 0.5;
            satellitesB[gal30].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Add Scenario B
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioWritableB);

            // Index 1 is scenario B, the second one inserted. This must follow both
            // InsertTestScenario calls, because GetActiveScenario reads the scenario at this
            // index.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day (86400 s). Example: 200000 s
            // gives 200000 − 2·86400 = 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0 (A), even though scenario 1 (B) is
            // active.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day checks allow up to 1800 ms of offset and use a 120 s time jump.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These QoS values are requested from the device, a horizontal-accuracy value of 19
            // and a 20 s response time. They pair with the limits set below.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is always sent, ETC resets are session-independent, and each request
            // produces a single report.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AlwaysSend;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SessionIndependent;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Test positions may lie between 0 and 500 m above sea level and up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformance;

            // The response-time limit of 20.3 s leaves 0.3 s over the requested 20 s. No minimum
            // number of residuals is required and no residual bounds are set. The two sigma
            // entries pair 50 with 67 and 100 with 95.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3), // Value taken for DOP 3 alpha 0.95
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50d, 67d),
                    new SigmaXitem(XSigma.Sigma2, 100d, 95d),
                },
                NumberOfIterations = 0,
            };

            // This runs last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
