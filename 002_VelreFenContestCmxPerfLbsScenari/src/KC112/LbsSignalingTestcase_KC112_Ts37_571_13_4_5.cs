/*
 * Describes one positioning test that runs on a two-cell LTE plus NR EN-DC setup and uses GPS and
 * GLONASS satellites set to strong and weak power levels. The constructor fills in the metadata
 * that identifies the test. ConfigureTestplanEditor limits what a test plan editor offers: cells,
 * bands, bandwidths, environments, positioning methods and signaling protocol. InitializeSettings
 * builds the default settings in order, because later steps read values set by earlier ones:
 * cells, network, one timed sub-test, LBS settings with two satellite scenarios, measurement
 * options and pass limits. A final call fills in any remaining defaults.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// LbsSignalingTestcase_KC112_Ts37_571_13_4_5
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_5 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Metadata with test information
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_5()
        {
            // The same Guid is used as TestcaseId and as the key for the release lookup, so
            // changing it changes both the test's identity and whether it is visible.
            var tcId = new Guid("DF95B7D0-4A23-4EE7-9A2D-CF5D5CF2187A");
            // SemVersion.Parse with SemVersionStyles.Strict throws if the build's SemVer string is
            // not a strict semantic version, so metadata construction fails instead of getting a
            // loose version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = tcId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(tcId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // This check runs before any call is made on the configurator, so a null argument
            // fails early and no partial setup is left behind.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up. Index 0 is configured as LTE and index 1 as NR, which matches
            // the LTE-then-NR order of Settings.CellSettings in InitializeSettings. The NR cell's
            // band list is then limited to FR1 bands, and NrBand.None is excluded from it.
            var cellScenario = configurator
                .SetupCellScenario(2u)
                .SetupEnDc(1u, 1u);

            ////Settings:Ul DL parameter
            cellScenario.SetupLteCell(0)
                            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            ////Settings:Ul DL parameter
            cellScenario.SetupNrCell(1)
                            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra RnD options are added only when GetRnDAvailabilityForTestCase returns
            // true. Otherwise the plan keeps only the bandwidth-per-band providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In the RnD view, both cells get every bandwidth and low, mid and high channel
                // choices. The NR cell is set up the same way just below.
                cellScenario.SetupLteCell(0).Rnd
                                    .EnableAllBandwidths()
                                    .SetChannelTypeLowMidHigh()
                                    .Nop();

                cellScenario.SetupNrCell(1).Rnd
                                    .EnableAllBandwidths()
                                    .SetChannelTypeLowMidHigh()
                                    .Nop();
            }

            ////Environment
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
                          || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both autonomous and assisted GNSS runs are offered, and the RnD view offers every
            // value that remains after the filter.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Autonomous || x == GnssPositioningMethod.Assisted)
                .Rnd.All();

            // LPP is the only protocol offered. Unlike the two loops above, the RnD branch is
            // filtered to LPP again instead of calling All, so the RnD view gets no extra
            // protocols either.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Cell order matters: the LTE settings come first and the NR settings second, to match
            // cell indexes 0 and 1 in the editor setup. Both cells are SISO, have no noise and use
            // a -85 dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85),
                },
            };

            // Option3 is the EN-DC deployment, with an LTE anchor cell and an NR secondary cell,
            // which fits the two-cell setup above.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cells is built by casting each entry of Settings.CellSettings to
                            // TimeStepCellSettings, so CellSettings must already be assigned. LINQ
                            // Cast throws InvalidCastException if an entry is not of that type.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // This zero reference location is only a starting value; it is replaced later by the
            // default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // Create Gnss Test Scenarios with more settings
            IGnssTestScenario scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy() as IGnssTestScenario;
            var satelliteCollection = scenario.SatellitesCollection;
            // All satellites are turned off first, so only the six set below are simulated in this
            // scenario.
            satelliteCollection.DeactivateAllSatellites();

            // Each line sets a satellite's power and then marks it as simulated. GPS has one
            // strong satellite at -128.2 and two weak ones at -146.0, a spread of 17.8 dB, which
            // matches the dynamic-range test in the metadata.
            var id = new SpaceVehicleId(GnssStandard.Gps, 20); satelliteCollection.SetSatellitePower(id, new PowerLog(-128.2)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 28); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 32); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;

            // GLONASS follows the same pattern: one satellite at -130.7 and two at -146.0, a
            // spread of 15.3 dB.
            id = new SpaceVehicleId(GnssStandard.Glonass, 5); satelliteCollection.SetSatellitePower(id, new PowerLog(-130.7)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Glonass, 10); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Glonass, 20); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // The second scenario reuses the same variables, with different GPS and GLONASS
            // satellite numbers but the same power levels as the first.
            scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy() as IGnssTestScenario;
            satelliteCollection = scenario.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            id = new SpaceVehicleId(GnssStandard.Gps, 1); satelliteCollection.SetSatellitePower(id, new PowerLog(-128.2)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 8); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 26); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 8); satelliteCollection.SetSatellitePower(id, new PowerLog(-130.7)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Glonass, 10); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Glonass, 20); satelliteCollection.SetSatellitePower(id, new PowerLog(-146.0)); satelliteCollection[id].IsSimulated = true;

            // Scenario 1 is made active, so the timing values below come from the second scenario,
            // not the first.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scen = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.EutraPerformance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scen.NominalStartTime;
            // The GPS time of week modulo 86400 gives the seconds into the current day. For
            // example, 200000 s becomes 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scen.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from scenario 0 even though scenario 1 is active, and
            // it replaces the zero location set in the LbsSettingsContainer initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);

            // The requested response time of 20 s is just under the 20.3 s ResponseTimeLimit set
            // in the limits below.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimingBurstFTA;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoEtcReset;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3_1_3;

            // A position passes when the response time is within 20.3 s and the horizontal
            // accuracy is within 101.3 m. Residual checks are disabled here: the minimum count is
            // 0 and both residual bounds are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>() {
                    new SigmaXitem( XSigma.Meters, 50.0, 67.0),
                    new SigmaXitem( XSigma.Meters, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            //// Initialize other values with default settings. e.g. State Eci satellite scale factors
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
