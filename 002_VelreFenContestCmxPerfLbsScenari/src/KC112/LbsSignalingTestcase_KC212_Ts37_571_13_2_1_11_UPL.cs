/*
 * Defines a location-based-services signaling testcase that uses EN-DC with one LTE cell and one
 * FR2 NR cell, limits which parameter sweeps the testplan editor offers, and fills the settings
 * with two GNSS satellite scenarios, timing values and accuracy limits. The constructor fixes the
 * metadata, ConfigureTestplanEditor shapes the sweep space, and InitializeSettings builds the
 * cell, network, subtest and LBS settings. Inside InitializeSettings the order matters: the time
 * step reads the cell array built before it, and the measurement time values read the scenario
 * selected as active. The last step passes the filled LBS container to a shared default
 * initializer.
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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

#pragma warning disable AR039
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Testcase TS 37.571-1, 13.2.1-11
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_11_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Testcase TS 37.571-1, 13.2.1-11.
        /// A-GPS, A-GLO and A-BDS sensitivity with coarse time assistance,
        /// EN-DC with an LTE cell and an NR FR2 cell, user plane.
        /// It is expected to respond with a location estimate with expected measurement error ≤ 100 m.
        /// A-GNSS is tested.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_11_UPL()
        {
            // One fixed GUID serves both as TestcaseId and as the key for the release-visibility
            // check, so changing it changes both the testcase identity and whether it is shown.
            var testId = new Guid("B46768F2-A0BB-420B-9954-58381249D9F2");

            // The version is parsed with SemVersionStyles.Strict, so a version string that is not
            // strict semantic versioning makes this constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-11_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any of the setup calls below can dereference it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Declares a two-cell scenario. Index 0 is configured as LTE and index 1 as NR, which
            // is the same order as the CellSettings array in InitializeSettings.
            var carrierAggregationEndcScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            carrierAggregationEndcScenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values listed in EnumValuesFr2. It also drops NrBand.None
            // explicitly, even if None appears in that list.
            carrierAggregationEndcScenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            //// RnD sweeps:
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // These calls are made only when the RnD availability provider returns true. They
                // open every bandwidth and the low, mid and high channel types for the LTE cell.
                carrierAggregationEndcScenario
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                // Applies the same RnD widening to the NR cell at index 1.
                carrierAggregationEndcScenario
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The regular loop offers only the Nn, Ll, Ln and Lh conditions. The Rnd chain calls
            // All() instead of applying a filter.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Agnss and Otdoa both stay in the sweep, although InitializeSettings sets the GNSS
            // test type to Agnss.
            configurator
               .EnumLoop<GnssPositioningMethod>()
               .Filter(x => x == GnssPositioningMethod.Agnss || x == GnssPositioningMethod.Otdoa)
               .Rnd.All();

            // The Rnd filter repeats the regular predicate, so RnD runs offer the same two
            // signaling protocols: control plane and user plane.
            configurator
               .EnumLoop<SignalingProtocolType>()
               .Filter(x => x == SignalingProtocolType.Control || x == SignalingProtocolType.User)
               .Rnd.Filter(x => x == SignalingProtocolType.Control || x == SignalingProtocolType.User);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Cell Settings
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells get physical cell ID 0, SISO in both directions, noise disabled,
                    // and a downlink power of -85 dBm, written as the negated dBm(85).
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
                }
            };

            // Option3 is the EN-DC deployment, which matches the LTE-plus-NR cell pair. EPS
            // fallback is turned off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // A single subtest with a single time step. All measurement behaviour therefore runs
            // inside one 60-second window.
            this.Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings>() throws InvalidCastException if any
                            // element of CellSettings is not a TimeStepCellSettings. Any cell
                            // settings type added to the array must pass this cast.
                            Timeout = TimeSpan.FromSeconds(60), //From table D.14 t1.
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                }
            };

            // The reference location starts at latitude 0, longitude 0 and 0 m. It is replaced
            // further down by scenario 0's DefaultReferencePosition.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, DoubleExtensions.Meters(0)),
                SignalingTransport = SignalingTransportMethod.User,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // The predefined scenario is cast to IReadOnly so that CreateWriteableCopy can be
            // called on it. All edits below go to the returned object, which is cast to
            // IGnssTestScenario; that cast throws if the object has another type.
            var gnssScenarioA = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11).CreateWriteableCopy();

            var svCollA = gnssScenarioA.SatellitesCollection;
            // Starts from all satellites deactivated. Six satellites are then given a power and
            // marked as simulated: GPS 20 (-141) and 32 (-146), GLONASS 5 and 20 (-146), and
            // BeiDou 1 (-139) and 7 (-144).
            svCollA.DeactivateAllSatellites();
            var spaceVehicleIdGpsA2041 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            svCollA.SetSatellitePower(spaceVehicleIdGpsA2041, new PowerLog(-141));
            svCollA[spaceVehicleIdGpsA2041].IsSimulated = true;
            var spaceVehicleIdGpsA2047 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            svCollA.SetSatellitePower(spaceVehicleIdGpsA2047, new PowerLog(-146));
            svCollA[spaceVehicleIdGpsA2047].IsSimulated = true;
            var spaceVehicleIdGloA2098 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            svCollA.SetSatellitePower(spaceVehicleIdGloA2098, new PowerLog(-146));
            svCollA[spaceVehicleIdGloA2098].IsSimulated = true;
            var spaceVehicleIdGloA2099 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            svCollA.SetSatellitePower(spaceVehicleIdGloA2099, new PowerLog(-146));
            svCollA[spaceVehicleIdGloA2099].IsSimulated = true;
            var spaceVehicleIdBdsA20110 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            svCollA.SetSatellitePower(spaceVehicleIdBdsA20110, new PowerLog(-139));
            svCollA[spaceVehicleIdBdsA20110].IsSimulated = true;
            var spaceVehicleIdBdsA20170 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            svCollA.SetSatellitePower(spaceVehicleIdBdsA20170, new PowerLog(-144));
            svCollA[spaceVehicleIdBdsA20170].IsSimulated = true;
            // Scenario A goes into slot 0. Slot 0 is also where the reference position is read
            // from later.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenarioA);

            var gnssScenarioB = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11).CreateWriteableCopy();
            var svCollB = gnssScenarioB.SatellitesCollection;
            // Scenario B is built the same way: GPS 1 (-141) and 8 (-146), GLONASS 10 and 20
            // (-146), and BeiDou 25 and 27 (-144).
            svCollB.DeactivateAllSatellites();
            var spaceVehicleIdGpsB4041 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            svCollB.SetSatellitePower(spaceVehicleIdGpsB4041, new PowerLog(-141));
            svCollB[spaceVehicleIdGpsB4041].IsSimulated = true;
            var spaceVehicleIdGpsB4047 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            svCollB.SetSatellitePower(spaceVehicleIdGpsB4047, new PowerLog(-146));
            svCollB[spaceVehicleIdGpsB4047].IsSimulated = true;
            var spaceVehicleIdGloB4098 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            svCollB.SetSatellitePower(spaceVehicleIdGloB4098, new PowerLog(-146));
            svCollB[spaceVehicleIdGloB4098].IsSimulated = true;
            var spaceVehicleIdGloB4099 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            svCollB.SetSatellitePower(spaceVehicleIdGloB4099, new PowerLog(-146));
            svCollB[spaceVehicleIdGloB4099].IsSimulated = true;
            var spaceVehicleIdBdsB40110 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            svCollB.SetSatellitePower(spaceVehicleIdBdsB40110, new PowerLog(-144));
            svCollB[spaceVehicleIdBdsB40110].IsSimulated = true;
            var spaceVehicleIdBdsB40170 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            svCollB.SetSatellitePower(spaceVehicleIdBdsB40170, new PowerLog(-144));
            svCollB[spaceVehicleIdBdsB40170].IsSimulated = true;

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioB);

            // Selects scenario B as the active one. GetActiveScenario must be called after this
            // assignment, because the timing values below are taken from its result.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Agnss;

            // The scenario date and time come from the active scenario (B), and the instrument
            // system time at scenario start is set to 0.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Seconds of the GPS week modulo 86400 give the seconds since midnight. For example, a
            // time of week of 100000 s gives 100000 - 86400 = 13600 s, which is 03:46:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is taken from scenario 0 (A), not from the active scenario B.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows at most 1800 ms of time-of-day offset. The time jump below is set to 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); //Default value for the GPS simulator
            // Mode 1 according to TS37.571-1 A.12.4.1 => set TimeJump4ToD
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS horizontal accuracy field is given as the integer 19. The requested response
            // time is 20 s, while the limit container allows 20.3 s.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is used, and the ETC reset is sent once and again after a
            // restart. Reporting is single-shot, and sigma evaluation is disabled.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAndAfterIsRestarted;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Max random location offset 3000 m
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            // The random position altitude is kept between 0 m and 500 m. The horizontal offset
            // from the reference position is at most 3000 m.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            // Selects the 3GPP GNSS test case value ThreeGppTestCase2 for the GNSS settings.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ThreeGppTestCase2;

            // Horizontal Accuracy 101.3 m
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MaximumResidual = null,
                MinimumResidual = null,
                MinimumNumberOfResiduals = 0,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.OneSigma, 50, 67),
                    new SigmaXitem(XSigma.OneSigma, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Runs after every LBS field and the limits container have been assigned. The limits
            // set a 20.3 s response-time limit, 101.3 m horizontal accuracy, no residual bounds,
            // and two one-sigma items (50/67 and 100/95), although UseSigmaEvaluation is false.
            // Only LbsSettings is passed to this call.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
#pragma warning restore AR039
