/*
 * Defines one NR FR1 standalone A-GNSS sensitivity test case that uses fine time assistance over
 * the control plane, covering GPS, Galileo and GLONASS. The constructor fixes the metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * protocols the test plan editor offers. InitializeSettings then fills Settings in a fixed order:
 * cell, network, subtest, LBS settings, two GNSS satellite scenarios, timing and accuracy
 * parameters, and limits. It ends by handing the finished LBS container to
 * LbsContainerGnssSupport.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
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

    /// <summary>
    ///     Implementation of testcase LbsSignalingTestcase_KC152_Ts37_571_13_2_2_12_B.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_12_B :
        LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_2_2_12_B" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_12_B()
        {
            // The same GUID serves as the TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility of the test case.
            var testId = new Guid("6ABF280D-9025-4139-98EB-C215D0DEC44C");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so construction throws if
            // GitVersionInformation.SemVer is not a strict semantic version string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-12_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Sensitivity Fine time assistance SA FR1 Cplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Reject a null configurator before any setup call, naming the parameter and this
            // method in the message.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // One cell scenario is created, and its NR cell 0 is configured here and possibly
            // again under the R&D branch below.
            var cellScenario = configurator.SetupCellScenario(
                1);

            // Cell 0 takes bandwidths per band from NrBandwidthPerCellProvider, and its bands are
            // narrowed to FR1 values; NrBand.None is excluded explicitly even if it appears in
            // EnumValuesFr1.
            cellScenario.SetupNrCell(
                0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(
                x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when GetRnDAvailabilityForTestCase returns true does the same cell 0 get extra
            // options through its Rnd builder: all bandwidths and low/mid/high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh();
            }

            // Only four environmental conditions stay selectable (Nn, Ll, Ln, Lh), and Rnd.All()
            // opens all four in the Rnd view as well.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(a => a == EnvironmentalCondition.Nn || a == EnvironmentalCondition.Ll || a == EnvironmentalCondition.Ln || a == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Positioning methods are limited to AGnss and AGps, both also enabled in the Rnd
            // view.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(positioningMethod => positioningMethod == GnssPositioningMethod.AGnss || positioningMethod == GnssPositioningMethod.AGps)
                .Rnd.All();
            // The protocol is pinned to UControlPlane in both the normal and the Rnd filter, which
            // matches the Cplane signaling transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(a => a == SignalingProtocolType.UControlPlane)
                .Rnd
                .Filter(a => a == SignalingProtocolType.UControlPlane);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // A single NR cell with physical cell ID 0, SISO in both directions, no noise and -85
            // dBm downlink power. This must be assigned before SubTests, because the time step
            // below reads and casts this array.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Deployment Option2 is NR standalone, which matches "SA" in the description; EPS
            // fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One subtest with one 60 s time step. Cast<TimeStepCellSettings> throws
            // InvalidCastException if any cell settings entry is not of that type.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only a starting value; it is overwritten later with
            // scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // The first scenario starts with every satellite deactivated. Exactly six are then
            // re-enabled: GPS 20 and 32, Galileo 5 and 18, GLONASS 5 and 20. Each is set to
            // PowerLog -146 and marked simulated, and every other satellite stays off.
            IGnssTestScenario testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satelliteCollection = testScenario.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId].IsSimulated = true;
            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId2,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId2].IsSimulated = true;
            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId3,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId3].IsSimulated = true;
            var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId4,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId4].IsSimulated = true;
            var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId5,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId5].IsSimulated = true;
            var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(
                spaceVehicleId6,
                new PowerLog(-146.0));
            satelliteCollection[spaceVehicleId6].IsSimulated = true;
            // Stored at scenario index 0, which is the index the reference location is later read
            // from.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(
                0,
                testScenario);
            // The second scenario follows the same pattern with six other satellites: GPS 1 and 8,
            // Galileo 26 and 30, GLONASS 10 and 20. GLONASS 20 appears in both scenarios.
            IGnssTestScenario testScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satelliteCollection2 = testScenario2.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();
            var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId7,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId7].IsSimulated = true;
            var spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId8,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId8].IsSimulated = true;
            var spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId9,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId9].IsSimulated = true;
            var spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId10,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId10].IsSimulated = true;
            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId11,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId11].IsSimulated = true;
            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection2.SetSatellitePower(
                spaceVehicleId12,
                new PowerLog(-146.0));
            satelliteCollection2[spaceVehicleId12].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(
                1,
                testScenario2);
            // Index 1, the second scenario, becomes active. It must be selected before
            // GetActiveScenario is called, because the timing values below are read from the
            // returned scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.FineTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s, i.e. seconds into the current
            // day. For example, a time of week of 200000 s gives 200000 - 2*86400 = 27200 s, which
            // is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = (TimeSpan?)TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;
            // The reference location comes from the scenario at index 0, while the start time and
            // time of day above come from the active scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(
                0).DefaultReferencePosition;
            // For time-of-day handling, the maximum offset is 1.8 s and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = (TimeSpan?)TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = (TimeSpan?)TimeSpan.FromSeconds(120.0);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // Together with the single-shot reporting configuration below, each location request
            // asks for a response within 20 s; the limit container allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = (TimeSpan?)TimeSpan.FromSeconds(20.0);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssTimeModelIndexDddd;
            // An ETC reset is sent on every third measurement, and sigma evaluation is switched
            // off for this test.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryThirdMeasurement;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions lie between 0 and 500 m altitude and at most 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A3A43;
            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. At least
            // zero residuals are required, residuals have no upper or lower bound, and the
            // iteration count is 0. The sigma list holds two entries: 67 at 50 and 95 at 100, both
            // under XSigma.x1.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = (TimeSpan?)TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = new uint?(0U),
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new[]
                    {
                        new SigmaXitem(XSigma.x1, 50, 67), new SigmaXitem(XSigma.x1, 100, 95)
                    }.ToList(),
                NumberOfIterations = 0
            };
            // Runs last and receives the fully populated LbsSettings, so every LBS field above is
            // set before this call.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
