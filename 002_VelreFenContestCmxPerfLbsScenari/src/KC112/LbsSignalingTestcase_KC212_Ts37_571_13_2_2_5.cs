/*
 * Defines one GNSS sensitivity test case on an LTE plus NR dual-connectivity setup, with fine time
 * assistance and control-plane LPP signaling. The constructor builds the metadata that identifies
 * the test. ConfigureTestplanEditor limits the choices a user can make in the test plan editor.
 * InitializeSettings fills this.Settings in a set order: cells, network, one timed subtest,
 * location settings, two edited GNSS satellite scenarios, measurement parameters, and then pass
 * limits of 20.3 s response time and 101.3 m horizontal accuracy. It ends by applying the default
 * GNSS support container to the location settings.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;
    using GnssTestScenarios = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;

    /// <summary>Test class for testcase 13.2.2-5.</summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_5 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_2_2_5" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_5()
        {
            // The same GUID is stored as TestcaseId and passed to ReleaseDefinition.IsInRelease,
            // so changing it changes both the test's identity and whether it is visible.
            var testcaseId = new Guid("0DB042C4-20EF-4168-8225-5847238F6FDE");
            // The version is parsed from the build's semantic version string in strict mode, so a
            // string that is not strict SemVer makes the constructor throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity Fine time assistance EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #region ITestcaseBase members

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs first because the next statement dereferences the configurator.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The scenario object returned for two cells must implement
            // ICellScenarioCarrierAggregationEndc, or this explicit cast throws
            // InvalidCastException. Cell index 0 is then set up as LTE and index 1 as NR.
            var testControl = ((ICellScenarioCarrierAggregationEndc)configurator.SetupCellScenario(2)).SetupEnDc(1, 1);

            testControl.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band choice keeps only bands in the FR2 enum set and also drops NrBand.None,
            // so the placeholder value cannot be offered even if it is in that set.
            testControl.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported for this test are all bandwidths and the low,
            // mid and high channel types opened on both cells. These calls go on top of the normal
            // setup above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                testControl.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                testControl.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four of the environmental conditions are offered: Nn, Ll, Ln and Lh. On the R&D
            // side, All() is applied to this filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // The positioning method loop is limited to UE-assisted GNSS and conventional GNSS.
            configurator.EnumLoop<Technologies.Lbs.GnssPositioningMethod>().Filter(x => x == Technologies.Lbs.GnssPositioningMethod.UeAssistedGnss || x == Technologies.Lbs.GnssPositioningMethod.ConventionalGnss).Rnd.All();
            // LPP is the only signaling protocol left, in both the normal filter and the R&D
            // filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        #endregion

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // General settings
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions and no noise.
                    // Their downlink power is the negated value of DoubleExtensions.dBm(85).
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
            };

            // Option3 is the deployment here, with EPS fallback turned off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is a single subtest holding a single time step.
            this.Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step reuses the cell settings assigned above, so this block must
                    // come after CellSettings is set. Cast<TimeStepCellSettings> throws
                    // InvalidCastException when ToArray enumerates an element that is not of that
                    // type.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                }
            };

            // The zero latitude, longitude and altitude here are replaced later by the default
            // reference position of scenario 0.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new Technologies.Lbs.LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // The predefined scenario is cast to IReadOnly, and the satellite edits below are made
            // on the object that CreateWriteableCopy returns.
            var scenario = (IGnssTestScenario)((IReadOnly)GnssTestScenarios.EutraPerformanceTestScenario1ForSubclause7Subtest5).CreateWriteableCopy();
            SatelliteCollection satCollection = scenario.SatellitesCollection;
            // All satellites are turned off first, so only the six listed next are active: GPS 20,
            // 28 and 32, and GLONASS 5, 10 and 20. Each gets the same power, PowerLog(-146), and
            // is marked as simulated.
            satCollection.DeactivateAllSatellites();
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(sat1, new PowerLog(-146));
            satCollection[sat1].IsSimulated = true;
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(sat2, new PowerLog(-146));
            satCollection[sat2].IsSimulated = true;
            var sat3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(sat3, new PowerLog(-146));
            satCollection[sat3].IsSimulated = true;
            var sat4 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCollection.SetSatellitePower(sat4, new PowerLog(-146));
            satCollection[sat4].IsSimulated = true;
            var sat5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection.SetSatellitePower(sat5, new PowerLog(-146));
            satCollection[sat5].IsSimulated = true;
            var sat6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(sat6, new PowerLog(-146));
            satCollection[sat6].IsSimulated = true;
            // Scenario 1 takes index 0 and scenario 2 takes index 1. ActiveScenario and
            // GetTestScenario below select scenarios by these indices.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            // The second predefined scenario goes through the same steps with a different
            // satellite set: GPS 1, 8 and 26, and GLONASS 8, 10 and 20, all at PowerLog(-146).
            var scenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenarios.EutraPerformanceTestScenario2ForSubclause7Subtest5).CreateWriteableCopy();
            SatelliteCollection satCollection2 = scenario2.SatellitesCollection;
            satCollection2.DeactivateAllSatellites();
            var sat21 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(sat21, new PowerLog(-146));
            satCollection2[sat21].IsSimulated = true;
            var sat22 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(sat22, new PowerLog(-146));
            satCollection2[sat22].IsSimulated = true;
            var sat23 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(sat23, new PowerLog(-146));
            satCollection2[sat23].IsSimulated = true;
            var sat24 = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satCollection2.SetSatellitePower(sat24, new PowerLog(-146));
            satCollection2[sat24].IsSimulated = true;
            var sat25 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection2.SetSatellitePower(sat25, new PowerLog(-146));
            satCollection2[sat25].IsSimulated = true;
            var sat26 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection2.SetSatellitePower(sat26, new PowerLog(-146));
            satCollection2[sat26].IsSimulated = true;
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Fine time settings
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario was set to 1 just before, so TestScenario is scenario2. Its
            // NominalStartTime drives the date and time-of-day settings below.
            var TestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PositionalAccuracy;

            // Default measurement applications setup
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = TestScenario.NominalStartTime;
            // GPS time of week modulo 86400 seconds gives the seconds into the current day. For
            // example, 190800 s into the week gives 190800 − 2 × 86400 = 18000 s, which is
            // 05:00:00.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(TestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // The instrument system time at scenario start is fixed at 0.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position is taken from scenario index 0, while the start time above
            // came from the active scenario at index 1.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance may be offset by at most 1800 ms, and the time jump is 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS values sent to the UE are a horizontal accuracy value of 19 and a 20 s
            // response time. The response time limit set further down is 20.3 s.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance is selected. The ETC reset is sent only once, and each position
            // request is a single-shot report.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTime;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnce;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, even though the limits below still include a horizontal
            // sigma list with two entries.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Override defaults
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // Generated positions are kept between 0 m and 500 m above sea level and at most 3000
            // m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // The 3GPP test case variant is set to EutraCasePerformanceTestV2_1. The limits
            // container and the default GNSS support initialization come after it.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraCasePerformanceTestV2_1;

            // Limit settings
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Horizontal, 50, 67d),
                    new SigmaXitem(XSigma.Horizontal, 100, 95d),
                },
                NumberOfIterations = 0,
            };

            // Apply GNSS support settings
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }

    }
}
