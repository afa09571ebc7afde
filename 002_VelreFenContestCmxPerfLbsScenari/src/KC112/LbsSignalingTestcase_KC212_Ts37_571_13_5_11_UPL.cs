/*
 * Defines one LBS GNSS signalling test case that runs over an EN-DC link with one LTE cell and one
 * FR2 NR cell. The constructor fills in the metadata. ConfigureTestplanEditor limits the choices
 * the test plan editor offers for bands, environment, positioning method and protocol.
 * InitializeSettings builds the network, cell, sub-test and LBS settings in one pass. It loads two
 * predefined GNSS scenarios, keeps six simulated satellites in each, three of them with multipath,
 * and ends with the accuracy and response-time limits.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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
using static VelreFen.Contest.Technologies.Lbs.GnssTestType;
using static VelreFen.Contest.Technologies.Lbs.PositionAngleFormat;
using static VelreFen.Contest.Technologies.Lbs.SignalingProtocolType;
using static VelreFen.Contest.Technologies.Lbs.SignalingTransportMethod;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed leaf of LbsGnssSignalingTestcaseBase. It supplies only metadata, editor configuration
    /// and the InitializeSettings override; everything else is inherited.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_11_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Metadata

        /// <inheritdoc />
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_11_UPL()
        {
            // The same identifier is used both as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes the release visibility too.
            var testcaseId = new Guid("DC3306A6-E0D5-467F-9978-8B670F57D816");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strictly valid semantic version, so a malformed build version fails at
            // construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-11_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Multi Path EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Testplan Editor

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: a null configurator raises ArgumentNullException before any cell or
            // loop setup is touched.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up as an EN-DC pair with one LTE cell and one NR cell. The indices
            // 0 and 1 used below address the LTE and NR cell of this pair.
            var endc = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            endc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR2 bands are offered for the NR cell, and NrBand.None is excluded explicitly
            // even if it appears in EnumValuesFr2.
            endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D variant is configured only when the provider reports R&D availability for
            // this test case. It opens all bandwidths and low/mid/high channels for both cells.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endc.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                endc.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh can be selected, and the R&D
            // view selects all of those.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Only the user-plane positioning variants UpPlane and RrLppUPlane are offered.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UpPlane || x == GnssPositioningMethod.RrLppUPlane).Rnd.All();

            // Both the normal loop and its Rnd view are restricted to LppA and NrLppaA.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == LppA || x == NrLppaA).Rnd.Filter(x => x == LppA || x == NrLppaA);
        }

        #endregion

        #region Test Configuration

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Deployment Option3 with EPS fallback disabled, matching the LTE-anchored EN-DC pair
            // configured in the editor.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // The array holds the LTE settings first and the NR settings second, the same order as
            // cell indices 0 and 1 in the editor setup.
            this.Settings.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings
                    {
                        // Both cells use physical cell id 0, SISO in both directions, no noise and
                        // a downlink power of -85 dBm.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm(),
                    },
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm(),
                    }
                };

            // One sub-test with a single time step. The GNSS measurement therefore runs under one
            // fixed cell configuration.
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The step times out after 60 s. Cast reads CellSettings, so it must
                            // run after CellSettings is assigned. It throws InvalidCastException
                            // when enumerated if either cell object is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is only a starting value; it is replaced further down by
            // the default reference position of scenario 0.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingViaLpp,
                AngleFormat = Degrees,
            };
            // The predefined scenario is accessed through IReadOnly.CreateWriteableCopy, and all
            // satellite edits below are made on that result. The cast throws if it does not
            // implement IGnssTestScenario.
            var testScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11).CreateWriteableCopy();
            var satList = testScenario.SatellitesCollection;
            // After deactivating every satellite, exactly six are simulated: GPS 20 and 32,
            // GLONASS 5 and 20, BeiDou 1 and 7.
            satList.DeactivateAllSatellites();
            var prn_1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satList.SetSatellitePower(prn_1, new PowerLog(-128.5));
            satList[prn_1].IsSimulated = true;
            var prn_2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satList.SetSatellitePower(prn_2, new PowerLog(-128.5));
            satList[prn_2].IsSimulated = true;
            // The multipath replica sits below the direct signal. For GPS 32 it is -134.7 dBm
            // against -128.5 dBm, that is 6.2 dB weaker.
            satList[prn_2].MultipathEnabled = true;
            satList[prn_2].MultipathPower = new PowerLog(-134.7);
            // All three multipath satellites in both scenarios use the same time shift of 0.5 and
            // a Doppler shift of -0.1 Hz.
            satList[prn_2].MultipathTimeShift = 0.5;
            satList[prn_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var prn_3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satList.SetSatellitePower(prn_3, new PowerLog(-131.0));
            satList[prn_3].IsSimulated = true;
            var prn_4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satList.SetSatellitePower(prn_4, new PowerLog(-131.0));
            satList[prn_4].IsSimulated = true;
            satList[prn_4].MultipathEnabled = true;
            // For GLONASS 20 the replica is 12.7 dB below the direct path, -143.7 against -131.0.
            satList[prn_4].MultipathPower = new PowerLog(-143.7);
            satList[prn_4].MultipathTimeShift = 0.5;
            satList[prn_4].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var prn_5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satList.SetSatellitePower(prn_5, new PowerLog(-128.0));
            satList[prn_5].IsSimulated = true;
            var prn_6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satList.SetSatellitePower(prn_6, new PowerLog(-133.0));
            satList[prn_6].IsSimulated = true;
            satList[prn_6].MultipathEnabled = true;
            // For BeiDou 7 the replica is 4.7 dB below the direct path, -137.7 against -133.0.
            satList[prn_6].MultipathPower = new PowerLog(-137.7);
            satList[prn_6].MultipathTimeShift = 0.5;
            satList[prn_6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The second scenario uses the same power and multipath pattern on other satellites.
            // The one exception is its non-multipath BeiDou satellite, BeiDou 25, which runs at
            // -133.0 instead of the -128.0 used for BeiDou 1.
            var testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11).CreateWriteableCopy();
            var satList2 = testScenario2.SatellitesCollection;
            satList2.DeactivateAllSatellites();
            var prn2_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satList2.SetSatellitePower(prn2_1, new PowerLog(-128.5));
            satList2[prn2_1].IsSimulated = true;
            var prn2_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satList2.SetSatellitePower(prn2_2, new PowerLog(-128.5));
            satList2[prn2_2].IsSimulated = true;
            satList2[prn2_2].MultipathEnabled = true;
            satList2[prn2_2].MultipathPower = new PowerLog(-134.7);
            satList2[prn2_2].MultipathTimeShift = 0.5;
            satList2[prn2_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var prn2_3 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satList2.SetSatellitePower(prn2_3, new PowerLog(-131.0));
            satList2[prn2_3].IsSimulated = true;
            var prn2_4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satList2.SetSatellitePower(prn2_4, new PowerLog(-131.0));
            satList2[prn2_4].IsSimulated = true;
            satList2[prn2_4].MultipathEnabled = true;
            satList2[prn2_4].MultipathPower = new PowerLog(-143.7);
            satList2[prn2_4].MultipathTimeShift = 0.5;
            satList2[prn2_4].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var prn2_5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satList2.SetSatellitePower(prn2_5, new PowerLog(-133.0));
            satList2[prn2_5].IsSimulated = true;
            var prn2_6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satList2.SetSatellitePower(prn2_6, new PowerLog(-133.0));
            satList2[prn2_6].IsSimulated = true;
            satList2[prn2_6].MultipathEnabled = true;
            satList2[prn2_6].MultipathPower = new PowerLog(-137.7);
            satList2[prn2_6].MultipathTimeShift = 0.5;
            satList2[prn2_6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The scenarios are inserted at indexes 0 and 1. The ActiveScenario value below refers
            // to these indexes, so index 1 selects testScenario2.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1; // select the simulated moving STARs

            // Reads the scenario back through ActiveScenario (index 1). Its NominalStartTime
            // drives both date and time-of-day settings below.
            var scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // enable stationary scenario & either set RND speed or simulated moving STARS
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;

            // Alfred10 is a GnssTestType value, imported by the static using.
            this.Settings.LbsSettings.GnssSettings.TestType = Alfred10;

            // set measurement settings derived from test scenario
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;

            // not needed to set starting RTC time of GPS device because it is get from WLS GPS time assistance during scenario setup
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));

            // The scenario start is placed at system time 0.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from the scenario at index 0, not from the active
            // scenario used for the start time.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // for real time duration measurement
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // Together with MaximumOffset4ToD, this bounds the time-of-day offset and jump used in
            // the real-time duration measurement.
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // maximum value

            // select LPP QoS for 3GPP HA < 20 m, RT=20 s
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // 19 segments at 0.5 m = 9.5 m
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // TTFF assistance
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Outdated;
            // Outdated time assistance is sent, and an ETC reset goes with every time assistance.
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithEveryTimeAssistance;

            // measurement setting
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // needed for 2 itearions to get at least RMS value
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // needed for first test run, overwritten by test run in LAB or MitLauf learnings
            // background: CMP PR346026 -> minimum over sea (set within CMP) for main case with 3 km error: 0,3000005 and 0 km error 0,2001834
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // The random true position is kept between 0 m and 500 m altitude. Horizontally it may
            // move up to 3000 m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            // for simulation of real position away from reference position
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // MultiPath matches the multipath replicas enabled on three satellites in each
            // scenario.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MultiPath;

            // The response-time limit of 20.3 s sits just above the 20 s LPP QoS response time
            // requested above. The horizontal limit is 101.3 m. The residual checks are neutral:
            // zero minimum count and no bounds. NumberOfIterations is 0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                // changed according RAN4 Is this needed as the tests should pass anyway ...the change in the CU 95% level by the active sagment check makes this test pass even if measuremnets are done in the last second and not in teh active segment
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X63, 50.0, 67.0),
                    new SigmaXitem(XSigma.X63, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // Called last so that it receives the fully populated LbsSettings, including both
            // inserted scenarios and the active-scenario index.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }

        #endregion
    }
}
