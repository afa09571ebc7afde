/*
 * Defines one location-based-services signaling test case that runs over an EN-DC cell setup. The
 * constructor fills the test metadata. ConfigureTestplanEditor declares one LTE cell and one FR1
 * NR cell plus enum loops over environmental condition, positioning method and signaling protocol.
 * InitializeSettings then fills the shared Settings object in order: cells, network, the subtest
 * that reuses those cells, and the LBS settings. The LBS settings get two GPS scenarios with
 * multipath satellites, the second of which is made active, plus multi-frequency links,
 * measurement values and pass limits. LbsContainerGnssSupport.InitializeDefaultContianer is called
 * last, on the finished LBS container.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using Common;
    using Common.Config;
    using CommonTypes;
    using CommonTypes.Enumerations;
    using Interfaces.ContestServices;
    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using PropertyContainer;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using System;
    using System.Linq;
    using TestcaseDetails;

    /// <summary>
    /// Sealed test case whose specific behaviour lives in three overrides of
    /// LbsGnssSignalingTestcaseBase: Metadata, ConfigureTestplanEditor and InitializeSettings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_4_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, so the values below are fixed for the object's
        /// lifetime unless the settable Metadata property is replaced.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_4_UPL()
        {
            // One GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease.
            // Changing it therefore changes both the identity and the visibility lookup together.
            Guid testcaseGuid = new Guid("895BF977-D5C9-4D38-8D50-79B8606449CE");

            // TestcaseVersion is parsed from GitVersionInformation.SemVer with
            // SemVersionStyles.Strict, so construction fails if that string is not a strict
            // semantic version. RuntimeInfo receives two durations: 40 minutes and 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-4_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Multi Path EN-DC Fr1 UPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard runs before the configurator is used for anything, so a null argument leaves
            // no partial test plan behind.
            if (configurator == null)
            {
                // The message names both the parameter and this method through nameof, so renames
                // keep it accurate.
                throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Cell Scenario Setup
            const int PslLteAPcell = 0, SslNrBPcell = 1;
            // The ushort value 2 is passed unchanged to SetupCellScenario.
            ushort scenarioGuid = 2;
            // The cell indices 0 (LTE) and 1 (NR) declared above are reused in the RnD block
            // below, so both blocks address the same two cells.
            ICellScenarioCarrierAggregationEndc cellScenarioEndcCaEndc = configurator.SetupCellScenario(scenarioGuid);
            // SetupEnDc(1, 1) returns the EN-DC filter through which each cell is configured.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc endc = cellScenarioEndcCaEndc.SetupEnDc(1, 1);
            // Return values are discarded with `_ =`; the fluent calls take effect on the
            // configurator, not through the returned objects.
            _ = endc.SetupLteCell(PslLteAPcell).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // A band passes only if it is in NrBandExtensions.EnumValuesFr1 and is not
            // NrBand.None, so NrBand.None is rejected even if it appears in that set.
            _ = endc.SetupNrCell(SslNrBPcell).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).
            FilterBands(band => NrBandExtensions.EnumValuesFr1.Contains(band) && (band != NrBand.None));

            // RnD Configuration

            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when GetRnDAvailabilityForTestCase returns true. It addresses each
                // cell by the same index as above and adds all bandwidths and the low/mid/high
                // channel types to the RnD side.
                _ = endc.SetupLteCell(PslLteAPcell).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                _ = endc.SetupNrCell(SslNrBPcell).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The normal loop is limited to Nn, Ll, Ln and Lh, while the RnD side calls All()
            // instead of repeating this filter.
            _ = configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Only UeBased and UeAssisted are kept in the normal loop; the RnD side again uses
            // All().
            _ = configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted).Rnd.All();
            // Unlike the two loops above, the RnD side here repeats the same filter, so both sides
            // are limited to Lpp and Rrc.
            _ = configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc).
            Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // CellSettings
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                  new LteCellSettings
                  {
                      // Both cells use PhysicalCellId 0, SISO in both directions, noise off and
                      // -85 dBm downlink power. The array lists LTE first and NR second.
                      PhysicalCellId = 0,
                      DownlinkAntennaSystem = AntennaSystem.Siso,
                      UplinkAntennaSystem = AntennaSystem.Siso,
                      NoiseEnabled = false,
                      DownlinkPower = -85.dBm(),
                  },
                  new NrCellSettings
                  {
                      PhysicalCellId = 0,
                      DownlinkAntennaSystem = AntennaSystem.Siso,
                      UplinkAntennaSystem = AntennaSystem.Siso,
                      NoiseEnabled = false,
                      DownlinkPower = -85.dBm(),
                  },
            };

            // Deployment Option3 with EPS fallback off. This matches the LTE-plus-NR pair of cells
            // and the EN-DC scenario.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // SubTestCaseSettings
            this.Settings.SubTests = new SubTestContainer[]
            {
                 new SubTestContainer
                 {
                    // One subtest with one 60-second time step whose cells come from CellSettings.
                    // CellSettings must therefore be assigned first, and ToArray forces the LINQ
                    // Cast right away. An element not convertible to TimeStepCellSettings throws
                    // InvalidCastException here, not later.
                    TimeSteps = new TimeStepSettings[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } },
                 },
            };

            //Lbs Settings
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.RRC,
                AngleFormat = PositionAngleFormat.Wgs84,
            };

            // Works on the object returned by CreateWriteableCopy, cast to IGnssTestScenario. The
            // explicit cast throws InvalidCastException if that object does not implement the
            // interface.
            IGnssTestScenario eutraPerformanceTestScenario1ForSubclause7Subtest4 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            SatelliteCollection satsGenPerformanceTestScenario1ForSubclause7Subtest4 = eutraPerformanceTestScenario1ForSubclause7Subtest4.SatellitesCollection;
            // All satellites in the collection are deactivated before the six GPS satellites below
            // are set. Any satellite not listed here is left as DeactivateAllSatellites set it.
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.DeactivateAllSatellites();
            // Scenario 1 uses GPS satellites 1, 11, 17, 19, 23 and 28, each set to -128.5 dB and
            // IsSimulated. The -1 third argument is the same for all twelve SpaceVehicleId values
            // in this method.
            var satGenPerformanceTestScenario1ForSubclause7Subtest4First = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4First, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4First].IsSimulated = true;
            var satGenPerformanceTestScenario1ForSubclause7Subtest4Second = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4Second, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Second].IsSimulated = true;
            var satGenPerformanceTestScenario1ForSubclause7Subtest4Third = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4Third, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Third].IsSimulated = true;
            // Multipath is enabled only on satellites 17, 19, 23 and 28; satellites 1 and 11 stay
            // direct-signal only. The multipath power of -134.7 dB sits 6.2 dB below the -128.5 dB
            // direct power, with time shift 0.5 and Doppler shift -0.1 Hz.
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Third].MultipathEnabled = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Third].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Third].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Third].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth].IsSimulated = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth].MultipathEnabled = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth].MultipathTimeShift = 0.5;
            // Every multipath satellite here repeats the same four values, so a change to one of
            // them has to be made on each satellite to keep them equal.
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fourth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth].IsSimulated = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth].MultipathEnabled = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Fifth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satsGenPerformanceTestScenario1ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth, -128.5.dB());
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth].IsSimulated = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth].MultipathEnabled = true;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario1ForSubclause7Subtest4[satGenPerformanceTestScenario1ForSubclause7Subtest4Sixth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenario1ForSubclause7Subtest4);

            // Scenario 2 follows the same steps as scenario 1 but starts from its own predefined
            // scenario and uses GPS satellites 1, 7, 8, 17, 27 and 28.
            IGnssTestScenario eutraPerformanceTestScenario2ForSubclause7Subtest4 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            SatelliteCollection satsGenPerformanceTestScenario2ForSubclause7Subtest4 = eutraPerformanceTestScenario2ForSubclause7Subtest4.SatellitesCollection;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.DeactivateAllSatellites();
            var satGenPerformanceTestScenario2ForSubclause7Subtest4First = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4First, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4First].IsSimulated = true;
            var satGenPerformanceTestScenario2ForSubclause7Subtest4Second = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4Second, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Second].IsSimulated = true;
            var satGenPerformanceTestScenario2ForSubclause7Subtest4Third = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4Third, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Third].IsSimulated = true;
            // Here multipath is enabled on satellites 8, 17, 27 and 28 with the same -134.7 dB,
            // 0.5 and -0.1 Hz values; satellites 1 and 7 have none.
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Third].MultipathEnabled = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Third].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Third].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Third].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth].IsSimulated = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth].MultipathEnabled = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fourth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth].IsSimulated = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth].MultipathEnabled = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Fifth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satsGenPerformanceTestScenario2ForSubclause7Subtest4.SetSatellitePower(satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth, -128.5.dB());
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth].IsSimulated = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth].MultipathEnabled = true;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth].MultipathPower = -134.7.dB();
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth].MultipathTimeShift = 0.5;
            satsGenPerformanceTestScenario2ForSubclause7Subtest4[satGenPerformanceTestScenario2ForSubclause7Subtest4Sixth].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Inserted at index 1, after scenario 1, so the two scenarios occupy indices 0 and 1.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario2ForSubclause7Subtest4);

            // ActiveScenario 1 matches the index at which scenario 2 was inserted, so scenario 2
            // supplies the timing values below.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The `is var` pattern matches every value, null included, so this block always runs.
            // A null active scenario would therefore fail at the first NominalStartTime access.
            if (this.Settings.LbsSettings.GnssSettings.GetActiveScenario() is var activeGnss)
            {
                // Enables the GNSS test in manual mode before the start time is copied from the
                // active scenario.
                this.Settings.LbsSettings.GnssSettings.TestEnable = true;
                this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Manual;
                // The scenario date/time and the time of day both derive from the active
                // scenario's NominalStartTime, so the two always agree.
                this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnss.NominalStartTime;
                // The GPS time of week is reduced modulo 86400 seconds to a time within the day.
                // For example, a time of week of 90000 s gives 3600 s, which is 01:00:00.
                this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnss.NominalStartTime.GpsTimeOfWeek % 86400);
                // System time at scenario start is set to 0.
                this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
                // The reference location comes from scenario index 0, not from the active scenario
                // 1. It replaces the zero location assigned in the LbsSettingsContainer
                // initializer above.
                this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            }

            // The maximum time-of-day offset is 1800 ms and the time jump is 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS values request 19 for horizontal accuracy and 20 s for response time.
            // The response-time limit below allows 20.3 s, which is 0.3 s above this request.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is SSR, the ETC reset is sent on each tracking session, and
            // reporting is single shot.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Ssr;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachTrackingSession;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off. The sigma horizontal-accuracy limits below are still
            // populated.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range is 0 to 500 m above sea level, and a random location may lie up
            // to 3000 m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            //GNSS multi Frequency feature settings.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Multipath;
            // L1 and L5 are added to the link list before the list is registered under
            // GnssStandard.Gps. Gps is the only standard used by the two scenarios above.
            this.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            this.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            this.Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, this.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            // Multi-frequency is switched on with a power offset of 3.5, after the Gps link entry
            // exists.
            this.Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            this.Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = 3.5;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy, with
            // zero required residuals and no residual bounds. Two SigmaX50 items take the value
            // pairs 50/67 and 100/95, and NumberOfIterations is 0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.SigmaX50, 50, 67),
                    new SigmaXitem(XSigma.SigmaX50, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings value above is assigned, so it receives the
            // complete container. Moving it earlier would hand it a partly filled one.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
