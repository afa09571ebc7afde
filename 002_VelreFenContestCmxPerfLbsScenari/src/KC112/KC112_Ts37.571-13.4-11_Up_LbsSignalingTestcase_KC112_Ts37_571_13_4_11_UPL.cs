/*
 * Defines one GNSS positioning test case for an EN-DC setup with one LTE cell and one FR1 NR cell,
 * and builds its metadata, its testplan-editor options and its default settings. The constructor
 * fills fixed metadata. ConfigureTestplanEditor limits which cells, bands and loop values a plan
 * may choose. InitializeSettings builds the cell, network, time-step, satellite, measurement and
 * limit settings. Two GNSS scenarios are built from writable copies of templates, each with six
 * satellites at set powers. The second scenario is made active, and its nominal start time drives
 * the measurement clock.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>       
    /// Implements test Ts37.571-13.4 Up (A-GPS &amp; AGLO &amp; A-BDS Dynamic Range EN-DC Fr1 UPlane) in Testplan KC 112
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_11_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor. Sets the values of meta data
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_11_UPL()
        {
            // The same fixed GUID is both the test case identity and the key for the release
            // visibility check, so changing it changes both.
            var testId = new System.Guid("EE6D2A7A-948F-4507-BD2E-BBE5A70FF71F");
            //private set; attribute enables value injection by Contest-Core, this  call creates  the default (invalid)  version of the MetadataInjectable instance 
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-11_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease( testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Interface which provides access to the Metadata of this testcase
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Method to configure the TestplanEditor settings for this testcase
        /// Following editor settings are currently configured:
        ///     Cell EutraNR
        /// </summary>
        /// <param name="configurator">ITestplanEditorConfigurator object, which is used to configure the TestplanEditor</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fail early with a named exception rather than a NullReferenceException on the first
            // configurator call.
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator), $"configurator is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Setup Cells 
            var cellConfiguratorEn_Dc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // Cell index 0 of the EN-DC pair is the LTE anchor and index 1 is the NR cell; the
            // later R&D block uses the same indices.
            cellConfiguratorEn_Dc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only FR1 values and also drops the None placeholder, so an
            // empty or unset band cannot be offered.
            cellConfiguratorEn_Dc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D extras, all bandwidths and low/mid/high channels, are added only when this
            // availability check returns true; otherwise the editor keeps the per-band bandwidth
            // providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Nop() only ends the fluent chain; both cells get the same R&D options.
                cellConfiguratorEn_Dc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // Kept in step with the LTE cell so both carriers in the pair offer the same R&D
                // bandwidth and channel choices.
                cellConfiguratorEn_Dc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Setup Loops
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x =>
                    x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln ||
                    x == EnvironmentalCondition.Lh).Rnd.All();
                // Only the assisted and UE-based positioning methods pass the filter.
                configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.UeBased).Rnd.All();
            // Only LPP and RRC with EPC NAS are offered; the R&D view is limited to the same two.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x =>   x == SignalingProtocolType.Lpp ||           x == SignalingProtocolType.RrcEpcNas   ).Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcEpcNas);
        }

        /// <summary>
        /// Configures the default settings for this TestCase
        /// </summary>
        protected override void InitializeSettings()
        {
            // Cells are listed LTE first, NR second, both on SISO in both directions, noise off,
            // at -85 dBm downlink, each with physical cell ID 0.
            Settings.CellSettings = new ICellSettingsCommon[]
                { new LteCellSettings
                {
                    // Both cells use physical cell ID 0, one on the LTE cell and one on the NR
                    // cell.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                  new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }};
            // EPS fallback is turned off alongside the option 3 deployment.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                // LBO: allow only NSA I3 25x.28
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // There is one subtest with one time step.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // The single time step carries the same cell objects as Settings.CellSettings.
                    // So this must run after that array is assigned; Cast on a null source would
                    // throw.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The time step ends after 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            //PropertyConverter could not convert into IEnumerable
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };


            //LBS config
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
              
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.Degree
            };
            //Configure GNSS 
            var scenario1TemplateWriteable = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

            // Configure satellites properties    09_155r8( table 3.2.0.1 scenario1
            var satsCollection1 = scenario1TemplateWriteable.SatellitesCollection;
            // All satellites in the copied scenario 1 are switched off first. Then six are powered
            // and simulated by hand, two per constellation.
            satsCollection1.DeactivateAllSatellites();

            //GPS - tracked acquisition range
            var gpsCtraced1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // The power is set before the satellite is looked up by indexer and marked simulated.
            // Each constellation gets one stronger and one weaker satellite.
            satsCollection1.SetSatellitePower(gpsCtraced1, new PowerLog(-128.2));
            satsCollection1[gpsCtraced1].IsSimulated = true;
            //GPS - tracked demodulation range
            var gpsCdemod1 = new SpaceVehicleId(GnssStandard.Gps, 32);
            // GPS 32 sits 17.8 dB below GPS 20 (-146 vs -128.2 dBm).
            satsCollection1.SetSatellitePower(gpsCdemod1, new PowerLog(-146));
            satsCollection1[gpsCdemod1].IsSimulated = true;

            //GLO - tracked acquisition range
            var gbest1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            // GLONASS 5 at -130.7 dBm is the stronger of the two GLONASS satellites.
            satsCollection1.SetSatellitePower(gbest1, new PowerLog(-130.7));
            satsCollection1[gbest1].IsSimulated = true;
            //GLO -  tracked demodulation range
            var gRef2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            // GLONASS 20 sits 15.3 dB below GLONASS 5 (-146 vs -130.7).
            satsCollection1.SetSatellitePower(gRef2, new PowerLog(-146));
            satsCollection1[gRef2].IsSimulated = true;

            // BeiDou acquisition-range satellite for scenario 1, at -127.7 dBm.
            var bSat = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satsCollection1.SetSatellitePower(bSat, new PowerLog(-127.7));
            satsCollection1[bSat].IsSimulated = true;
            //BeiDou - tracked demodulation range
            var bTra2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            // BeiDou 7 sits 16.3 dB below BeiDou 1 (-144 vs -127.7).
            satsCollection1.SetSatellitePower(bTra2, new PowerLog(-144));
            satsCollection1[bTra2].IsSimulated = true;

            // Scenario 1 goes to index 0. Later the reference location is read from this index,
            // even though index 1 is the active one.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1TemplateWriteable);


            // Scenario 2 is built the same way from its own template, with different satellite
            // numbers.
            var scenario2TemplateWriteable = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            // Configure satellites properties    09_155r8( table 3.2.0.1 scenario1
            var satsCollection2 = scenario2TemplateWriteable.SatellitesCollection;

            // As for scenario 1, switch everything off so only the six satellites below are set
            // up.
            satsCollection2.DeactivateAllSatellites();

            //GPS - tracked acquisition range
            var gpsCtraced2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // GPS 1 and GPS 8 reuse the scenario 1 powers: -128.2 and -146 dBm.
            satsCollection2.SetSatellitePower(gpsCtraced2, new PowerLog(-128.2));
            satsCollection2[gpsCtraced2].IsSimulated = true;
            //GPS - tracked demodulation range
            var gpsCdemod2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satsCollection2.SetSatellitePower(gpsCdemod2, new PowerLog(-146));
            satsCollection2[gpsCdemod2].IsSimulated = true;

            //GLO - tracked acquisition range
            var g2best = new SpaceVehicleId(GnssStandard.Glonass, 10);
            // GLONASS 10 and 20 reuse the scenario 1 GLONASS powers: -130.7 and -146 dBm.
            satsCollection2.SetSatellitePower(g2best, new PowerLog(-130.7));
            satsCollection2[g2best].IsSimulated = true;
            //GLO -  tracked demodulation range
            var g2Ref = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satsCollection2.SetSatellitePower(g2Ref, new PowerLog(-146));
            satsCollection2[g2Ref].IsSimulated = true;

            // BeiDou 25 is set to -133.5 dBm, 5.8 dB lower than the scenario 1 BeiDou acquisition
            // satellite. That leaves a 10.5 dB gap to BeiDou 27 here.
            var b2Sat = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satsCollection2.SetSatellitePower(b2Sat, new PowerLog(-133.5));
            satsCollection2[b2Sat].IsSimulated = true;
            //BeiDou - tracked demodulation range
            var b2Tra2 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satsCollection2.SetSatellitePower(b2Tra2, new PowerLog(-144));
            satsCollection2[b2Tra2].IsSimulated = true;

            // Scenario 2 goes to index 1, after index 0 is filled.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2TemplateWriteable);
            // Index 1 is selected, so scenario 2 is the one run.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read only after ActiveScenario is set. Read earlier, it would return whichever
            // scenario was active before, and the times below would come from it.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            // Enables the GNSS test and sets its test type.
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.A4_9_2;

            // The measurement clock starts at the active scenario's nominal start time.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s into the
            // week gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            // The scenario start is placed at CMW system time 0.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // This replaces the zero location set in the container initializer. It takes the
            // default position of the scenario at index 0, not the active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows up to 1800 ms of time-of-day offset; the time jump used is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested in the LPP QoS IE is 20 s. The limit further down is
            // 20.3 s, 0.3 s above the request.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            //GNSS TimeAssistanceUsageType
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Needed;
            // The ETC reset is sent with every location request, and each request is single-shot.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnEachLocationRequest;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            //vendor specific sigma evaluation
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = VelreFen.Contest.CommonTypes.DoubleExtensions.Meters(0);
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = VelreFen.Contest.CommonTypes.DoubleExtensions.Meters(500);
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = VelreFen.Contest.CommonTypes.DoubleExtensions.Meters(3000);
            // Selects the 3GPP test case variant used by the GNSS settings.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sla25x;

            //LBS limits
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                //8.1.1.2.1.1
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                //page 48) 8.1.1.2.1.2
                //8.1.1.2.1.3) .8.1.1.2.2) and 8.1.1.2.3) measurement uncertainty
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(101.3),

                //8.1.1.5.1.1
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                //8.1.1.5.1.2 95% 5 meter
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.SigmaX4Percenti, 50, 67), new SigmaXitem(XSigma.SigmaX4Percenti, 100, 95) },
                NumberOfIterations = 0
            };

            //initalize tetContianer properties
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
