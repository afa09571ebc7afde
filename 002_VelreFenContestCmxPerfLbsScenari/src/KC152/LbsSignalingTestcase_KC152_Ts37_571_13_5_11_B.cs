/*
 * Declares one LBS GNSS signaling test case on a single NR cell, built on
 * LbsGnssSignalingTestcaseBase. The constructor fills the metadata once, ConfigureTestplanEditor
 * narrows the choices the test plan editor may loop over, and InitializeSettings fills Settings
 * with cell, network, subtest, LBS and limit values. InitializeSettings builds two satellite
 * scenarios from copies of predefined ones, each with six simulated satellites, of which three
 * carry a multipath echo. It stores them at indices 0 and 1 and makes index 1 active. The active
 * scenario's start time drives the measurement time settings, while the reference location is
 * taken from the scenario at index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// KC152 TS37.571-1 13.5.11 LBS Signaling testcase B
    /// Subclauses: TS 37.571-1 Section 13.5.11
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_11_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Fixed identity of this test case; it is used both as TestcaseId and as the key
        /// ReleaseDefinition checks for visibility, so changing it affects both.
        /// </summary>
        private static readonly Guid InternalTestcaseId = new Guid("7D018549-4AD8-4762-9CC4-9A4A4DF7AE8C");

        /// <summary>
        /// Sets Metadata once per instance; the version comes from the build's version information
        /// rather than a literal.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_11_B()
        {
            // SemVersion.Parse with the Strict style throws if the version string is not a
            // strictly formed semantic version, so a malformed build version stops construction
            // here.
            Metadata = new TestMetadata
                           {
                               TestcaseNumber = "13.5-11_B",
                               TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                               TestcaseDescription = "A-GPS & A-GLO & A-BDS Multi-Path SA FR1 Cplane",
                               TestcaseId = InternalTestcaseId,
                               RadioAccessTechnologies = "Nr",
                               RsProductInformation = Products.KC152,
                               SpecificationData = Specifications.Ts37_571_1,
                               IsVisible = ReleaseDefinition.IsInRelease(InternalTestcaseId),
                               RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                               IsVisibleWhenLicenseMissing = true
                           };
        }

        /// <summary>
        /// Settable override so the constructor can assign the metadata object; nothing else in
        /// this class writes it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Restricts the values the editor can loop over: NR cell band and bandwidth choices,
        /// environmental conditions, positioning method and signaling protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once with ArgumentNullException, before any
            // scenario is set up.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Requests a cell scenario with one cell; the NR setup below addresses that cell as
            // index 0.
            ICellScenarioConfigurator nr = configurator.SetupCellScenario(1);

            // Keeps only bands that are in the FR1 set and are not NrBand.None, so the None
            // placeholder can never be offered even if it appears in that set.
            nr.SetupNrCell(0)
             .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
             .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D defaults for cell 0 (all bandwidths, low/mid/high channels) are applied only
            // when the provider reports R&D availability; otherwise the filtered setup above
            // stands alone.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Activating R&D by default.
                nr.SetupNrCell(0).Rnd
                  .EnableAllBandwidths()
                  .SetChannelTypeLowMidHigh()
                  .Nop();
            }

            // Keeps exactly four environmental conditions, Nn, Ll, Ln and Lh, and enables all of
            // them for R&D.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
                                                                       x == EnvironmentalCondition.Ll ||
                                                                       x == EnvironmentalCondition.Ln ||
                                                                       x == EnvironmentalCondition.Lh).Rnd.All();

            // GNSS A-GPS (MSB or MSA))
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => (x == GnssPositioningMethod.MsB || x == GnssPositioningMethod.MsA)).Rnd.All();

            // TCP
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Tcp).Rnd.Filter(x => x == SignalingProtocolType.Tcp);
        }

        protected override void InitializeSettings()
        {
            // One NR cell with physical cell ID 0, SISO in both directions, noise off and a
            // downlink power of -85 dBm. It must be assigned before SubTests, which reads
            // CellSettings.
            this.Settings.CellSettings = new ICellSettingsCommon[]
                                             {
                                                 new NrCellSettings
                                                     {
                                                         PhysicalCellId = 0,
                                                         DownlinkAntennaSystem = AntennaSystem.Siso,
                                                         UplinkAntennaSystem = AntennaSystem.Siso,
                                                         NoiseEnabled = false,
                                                         DownlinkPower = -85.0.dBm()
                                                     }
                                             };

            // Deployment option 2 with EPS fallback off; no other network setting is changed here.
            this.Settings.NetworkSettings = new NetworkSettingsContainer()
                                                {
                                                    DeploymentOption = NetworkArchitectureDeployment.Option2,
                                                    EpsFallBack = false
                                                };

            // One subtest with one time step of 60 s. Cast<TimeStepCellSettings>() throws
            // InvalidCastException during ToArray if any element of CellSettings is not a
            // TimeStepCellSettings, so every cell placed in CellSettings has to satisfy that cast.
            this.Settings.SubTests = new[]
                                         {
                                             new SubTestContainer()
                                                 {
                                                     // The time step shares the cell setting objects
                                                     // through a cast rather than new ones, so the time
                                                     // step refers to the same cell objects held in
                                                     // CellSettings.
                                                     TimeSteps = new[] { new TimeStepSettings() { Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()} }

                                                 }
                                         };

            // setup LBS settings
            this.Settings.LbsSettings = new LbsSettingsContainer
                                            {
                                                ReferenceLocation = new LocationSpherical(0.0, 0.0, new Length(0.0)),
                                                SignalingTransport = SignalingTransportMethod.Tcp,
                                                AngleFormat = PositionAngleFormat.Wgs84Degrees
                                            };

            // Insert GPS, GLONASS and BDS
            IGnssTestScenario scenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            // All edits below go to the collection of the copy returned by CreateWriteableCopy,
            // not to the static predefined scenario object.
            SatelliteCollection satCol = scenario.SatellitesCollection;
            // Every satellite is switched off first, so exactly the six satellites enabled below
            // end up simulated in this scenario.
            satCol.DeactivateAllSatellites();
            // GPS SV 20
            SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Power is set through the collection before the satellite entry is marked as
            // simulated; svId is reused for each satellite, and each reassignment comes before the
            // indexer calls that use it.
            satCol.SetSatellitePower(svId, new PowerLog(-128.5));
            satCol[svId].IsSimulated = true;
            // GPS SV 32
            svId = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCol.SetSatellitePower(svId, new PowerLog(-128.5));
            satCol[svId].IsSimulated = true;
            // SV 32 carries a multipath echo at -134.7 against a direct power of -128.5, so the
            // echo is 6.2 dB weaker.
            satCol[svId].MultipathEnabled = true;
            satCol[svId].MultipathPower = new PowerLog(-134.7);
            satCol[svId].MultipathTimeShift = 0.5;
            satCol[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // GLONASS SV5
            svId = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCol.SetSatellitePower(svId, new PowerLog(-131));
            satCol[svId].IsSimulated = true;
            // GLONASS SV20
            svId = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol.SetSatellitePower(svId, new PowerLog(-131));
            satCol[svId].IsSimulated = true;
            // GLONASS SV 20's echo is set to -143.7 against -131, which makes it 12.7 dB below the
            // direct signal. The time shift and Doppler shift are the same as for the GPS echo.
            satCol[svId].MultipathEnabled = true;
            satCol[svId].MultipathPower = new PowerLog(-143.7);
            satCol[svId].MultipathTimeShift = 0.5;
            satCol[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // BDS SV1
            svId = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCol.SetSatellitePower(svId, new PowerLog(-128));
            satCol[svId].IsSimulated = true;
            // BDS SV7
            svId = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCol.SetSatellitePower(svId, new PowerLog(-133));
            satCol[svId].IsSimulated = true;
            // BDS SV 7 is set to -133 with an echo at -137.7, a 4.7 dB gap. This is the third
            // multipath satellite in this scenario.
            satCol[svId].MultipathEnabled = true;
            satCol[svId].MultipathPower = new PowerLog(-137.7);
            satCol[svId].MultipathTimeShift = 0.5;
            satCol[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // The first scenario is stored at index 0; ReferenceLocation is later read from this
            // index.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);


            // Insert GPS, GLONASS and BDS
            IGnssTestScenario scenario2 = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
            // The second scenario repeats the same pattern on another predefined copy with a
            // different satellite set, and it also starts with every satellite disabled.
            SatelliteCollection satCol2 = scenario2.SatellitesCollection;
            satCol2.DeactivateAllSatellites();

            // GPS SV 1
            svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol2.SetSatellitePower(svId, new PowerLog(-128.5));
            satCol2[svId].IsSimulated = true;
            // GPS SV 8
            svId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCol2.SetSatellitePower(svId, new PowerLog(-128.5));
            satCol2[svId].IsSimulated = true;
            // GPS SV 8 takes the multipath role that SV 32 has in the first scenario, with the
            // same -128.5 / -134.7 power pair.
            satCol2[svId].MultipathEnabled = true;
            satCol2[svId].MultipathPower = new PowerLog(-134.7);
            satCol2[svId].MultipathTimeShift = 0.5;
            satCol2[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // GLONASS SV10
            svId = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol2.SetSatellitePower(svId, new PowerLog(-131));
            satCol2[svId].IsSimulated = true;
            // GLONASS SV20
            svId = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol2.SetSatellitePower(svId, new PowerLog(-131));
            satCol2[svId].IsSimulated = true;
            // GLONASS SV 20 is set up here exactly as in the first scenario, including the 12.7 dB
            // weaker echo.
            satCol2[svId].MultipathEnabled = true;
            satCol2[svId].MultipathPower = new PowerLog(-143.7);
            satCol2[svId].MultipathTimeShift = 0.5;
            satCol2[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // BDS SV25
            svId = new SpaceVehicleId(GnssStandard.Beidou, 25);
            // Both BDS satellites in this scenario are set to -133. Only SV 27 gets the echo, at
            // -137.7.
            satCol2.SetSatellitePower(svId, new PowerLog(-133));
            satCol2[svId].IsSimulated = true;
            // BDS SV27
            svId = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCol2.SetSatellitePower(svId, new PowerLog(-133));
            satCol2[svId].IsSimulated = true;
            satCol2[svId].MultipathEnabled = true;
            satCol2[svId].MultipathPower = new PowerLog(-137.7);
            satCol2[svId].MultipathTimeShift = 0.5;
            satCol2[svId].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // The second scenario goes to index 1, and the next line makes it the active one.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Reads back the active scenario, which is scenario2 because ActiveScenario was set to
            // 1 just before; its start time feeds the measurement settings below.
            IGnssTestScenario testScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            // Turns the GNSS test on in scenario mode, so the stored scenarios are used rather
            // than another test type.
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Scenario;
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Reduces GPS time of week to seconds into the current day. For example, a time of
            // week of 90000 s gives 90000 % 86400 = 3600, a TimeOfDay of one hour.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % (3600 * 24));
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Overwrites the 0,0,0 reference location set at the start of LbsSettings with the
            // default reference position of the scenario at index 0, not of the active one.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // Requests a 20 s response time; the response time limit below allows 20.3 s, which is
            // 0.3 s more.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;   //Accurate
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PeriodicAndInfeasibleAccesibility; //PerodicEnAndInfeasibleAccessibility
            // Requests a single-shot report, and sigma-based evaluation is turned off for the
            // measurement.
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Bounds height to 0–500 m above sea level and allows a random offset of up to 3000 m
            // from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1;

            // Pass/fail limits: 20.3 s response time and 101.3 m horizontal accuracy, with
            // residual limits fixed as the existing comments require.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,    // MW_LC_5GPP_TS-37.571_19.9@1.4.8  method: must be set to 0 (fixed)
                MaximumResidual = null,          // MW_LC_5GPP_TS-37.571_19.9@1.4.8  method: must be set to NULL (fixed)
                MinimumResidual = null,          // MW_LC_5GPP_TS-37.571_19.9@1.4.8  method: must be set to NULL (fixed)
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                {
                                                                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                                                                    new SigmaXitem(XSigma.Sigma1, 100, 95)
                                                                },
                                                    NumberOfIterations = 0
            };

            // setup GNSS parameters
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
