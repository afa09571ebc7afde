/*
 * Defines one GNSS positioning test case on a single FR1 NR cell. The constructor fills the
 * metadata. ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and protocols the test plan editor offers. InitializeSettings builds the default
 * settings: it prepares two GNSS scenarios with GPS, Galileo and BeiDou satellites, some of them
 * with multipath. It inserts them at indices 0 and 1 and makes index 1 active, so timing comes
 * from scenario 1 while the reference location comes from scenario 0. It then sets limits and
 * passes the LBS container to the shared default initializer.
 */
using System;
using System.Linq;
using Semver;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case; its behaviour comes from the base class plus the three overrides below.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_13_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_13_B()
        {
            // The same Guid serves as TestcaseId and as the key for the release lookup, so both
            // must change together.
            var Testcase13_5_13_B_ID = new Guid("EA8CFD43-0907-4EE3-BCA4-9419EC6D20C2");
            // The version is the build's semantic version parsed in strict style, so a non-strict
            // version string would throw here. The case stays visible even when the license is
            // missing.
            Metadata = new Scenario.TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.5-13_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Multi-Path SA FR1 Cplane",
                TestcaseId = Testcase13_5_13_B_ID,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(Testcase13_5_13_B_ID),
                RuntimeInfo = new Scenario.TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Overridden with a setter so the constructor can assign the metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the configurator before it is used to build the cell scenario and enum loops.
            if (configurator == null)
                throw new ArgumentNullException("configurator", "configurator is null in " + nameof(ConfigureTestplanEditor));

            // Sets up exactly one cell, so index 0 is the only valid cell index below.
            var testplanConfigurator = configurator.SetupCellScenario(numberOfCells: 1);
            // Offers only FR1 bands and excludes the None value that appears in that enumeration
            // filter.
            testplanConfigurator.SetupNrCell(cellIndex: 0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported does the cell also get all bandwidths and
            // low/mid/high channels; Nop closes that chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                testplanConfigurator.SetupNrCell(cellIndex: 0)
                        .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }

            // Limits the loop to four environmental conditions, and in the R&D view all four are
            // selectable.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn ||
                                 x == EnvironmentalCondition.Ll ||
                                 x == EnvironmentalCondition.Ln ||
                                 x == EnvironmentalCondition.Lh)
                    .Rnd
                    .All();

            // Only UE-based and UE-assisted positioning are offered, in both the normal and the
            // R&D view.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.Ue_Based || x == GnssPositioningMethod.UE_Assisted)
                    .Rnd
                    .All();

            // LPP is the only protocol, filtered separately for the normal view and the R&D view.
            configurator
                .EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                    .Filter(x => x == SignalingProtocolType.Lpp);
        }

        // Sets the default testcase parameter valued. They can be overriden using the Testplan Editor. 
        protected override void InitializeSettings()
        {
            // Enabling and Configuring 1 NR Cell for Connection.
            var testcase = Settings;
            // One NR cell: SISO in both directions, noise disabled, downlink at -85 dBm.
            testcase.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.0.dBm() },
            };
            // Standalone Option 2 deployment with EPS fallback off.
            testcase.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false };
            // One subtest with a single 60 s time step.
            testcase.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast requires each cell setting to be a TimeStepCellSettings;
                            // ToArray forces the cast here, so a mismatched element throws at this
                            // point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = testcase.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
            // The zero location in radians is replaced later in this method by scenario 0's
            // default reference position.
            testcase.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.RrcLpp,
                AngleFormat = PositionAngleFormat.Radians
            };

            // The cast gives access to SatellitesCollection; every edit below goes through the
            // object returned by CreateWriteableCopy.
            var eutraPerformanceTestScenarioWG1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            // SV is reassigned to the second scenario's collection further down, so the order of
            // the two blocks matters.
            var SV = eutraPerformanceTestScenarioWG1.SatellitesCollection;

            // Subclause 7, Subtest 13
            SV.DeactivateAllSatellites();

            // Two satellites per constellation; the second of each pair gets multipath.
            var gps20SV = new SpaceVehicleId(GnssStandard.Gps, 20);
            var gps32SV = new SpaceVehicleId(GnssStandard.Gps, 32);
            var gal05SV = new SpaceVehicleId(GnssStandard.Galileo, 5);
            var gal18SV = new SpaceVehicleId(GnssStandard.Galileo, 18);
            var bds01SV = new SpaceVehicleId(GnssStandard.Beidou, 1);
            var bds07SV = new SpaceVehicleId(GnssStandard.Beidou, 7);

            // Each satellite gets a direct power and is marked simulated. GPS direct power is
            // -128.5 against -134.7 for the multipath, so the multipath is 6.2 dB weaker.
            SV.SetSatellitePower(gps20SV, new PowerLog(-128.5));
            SV[gps20SV].IsSimulated = true;
            SV.SetSatellitePower(gps32SV, new PowerLog(-128.5));
            SV[gps32SV].IsSimulated = true;
            // Multipath uses a time shift of 0.5 and a Doppler shift of -0.1 Hz; the same values
            // are repeated for every multipath satellite in both scenarios.
            SV[gps32SV].MultipathEnabled = true;
            SV[gps32SV].MultipathPower = new PowerLog(-134.7);
            SV[gps32SV].MultipathTimeShift = 0.5;
            SV[gps32SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Galileo direct power is -127.0 and multipath is -131.7, a 4.7 dB gap.
            SV.SetSatellitePower(gal05SV, new PowerLog(-127.0));
            SV[gal05SV].IsSimulated = true;            
            SV.SetSatellitePower(gal18SV, new PowerLog(-127.0));
            SV[gal18SV].IsSimulated = true;
            SV[gal18SV].MultipathEnabled = true;
            SV[gal18SV].MultipathPower = new PowerLog(-131.7);
            SV[gal18SV].MultipathTimeShift = 0.5;
            SV[gal18SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // BeiDou 1 at -128.0 is 5 dB stronger than BeiDou 7 at -133.0, whose multipath at
            // -137.7 sits a further 4.7 dB lower.
            SV.SetSatellitePower(bds01SV, new PowerLog(-128.0));
            SV[bds01SV].IsSimulated = true;                     
            SV.SetSatellitePower(bds07SV, new PowerLog(-133.0));
            SV[bds07SV].IsSimulated = true;
            SV[bds07SV].MultipathEnabled = true;
            SV[bds07SV].MultipathPower = new PowerLog(-137.7);
            SV[bds07SV].MultipathTimeShift = 0.5;
            SV[bds07SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // The first scenario goes in at index 0, which later supplies the reference position.
            testcase.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenarioWG1);

            // The second scenario follows the same pattern, but both Galileo satellites have
            // multipath and both BeiDou satellites use -133.0.
            var eutraPerformanceTestScenarioWG2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            SV = eutraPerformanceTestScenarioWG2.SatellitesCollection;

            // Starts from a fully deactivated collection so that the six satellites below are the
            // ones configured.
            SV.DeactivateAllSatellites();

            var gps01SV = new SpaceVehicleId(GnssStandard.Gps, 1);
            var gps08SV = new SpaceVehicleId(GnssStandard.Gps, 8);
            var gal26SV = new SpaceVehicleId(GnssStandard.Galileo, 26);
            var gal30SV = new SpaceVehicleId(GnssStandard.Galileo, 30);
            var bds25SV = new SpaceVehicleId(GnssStandard.Beidou, 25);
            var bds27SV = new SpaceVehicleId(GnssStandard.Beidou, 27);

            SV.SetSatellitePower(gps01SV, new PowerLog(-128.5));
            SV[gps01SV].IsSimulated = true;
            SV.SetSatellitePower(gps08SV, new PowerLog(-128.5));
            SV[gps08SV].IsSimulated = true;
            SV[gps08SV].MultipathEnabled = true;
            SV[gps08SV].MultipathPower = new PowerLog(-134.7);
            SV[gps08SV].MultipathTimeShift = 0.5;
            SV[gps08SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SV.SetSatellitePower(gal26SV, new PowerLog(-127.0));
            SV[gal26SV].IsSimulated = true;
            SV[gal26SV].MultipathEnabled = true;
            SV[gal26SV].MultipathPower = new PowerLog(-131.7);
            SV[gal26SV].MultipathTimeShift = 0.5;
            SV[gal26SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SV.SetSatellitePower(gal30SV, new PowerLog(-127.0));
            SV[gal30SV].IsSimulated = true;
            SV[gal30SV].MultipathEnabled = true;
            SV[gal30SV].MultipathPower = new PowerLog(-131.7);
            SV[gal30SV].MultipathTimeShift = 0.5;
            SV[gal30SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SV.SetSatellitePower(bds25SV, new PowerLog(-133.0));
            SV[bds25SV].IsSimulated = true;
            SV.SetSatellitePower(bds27SV, new PowerLog(-133.0));
            SV[bds27SV].IsSimulated = true;
            SV[bds27SV].MultipathEnabled = true;
            SV[bds27SV].MultipathPower = new PowerLog(-137.7);
            SV[bds27SV].MultipathTimeShift = 0.5;
            SV[bds27SV].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Index 1 matches the ActiveScenario value set next.
            testcase.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenarioWG2);
            testcase.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read only after ActiveScenario is set, so it returns scenario 1.
            var activeScen = testcase.LbsSettings.GnssSettings.GetActiveScenario();
            testcase.LbsSettings.GnssSettings.TestEnable = true;
            testcase.LbsSettings.GnssSettings.TestType = GnssTestType.Functional;
            // The measurement start time and time of day both follow the active scenario's nominal
            // start.
            testcase.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScen.NominalStartTime;
            // GPS time of week modulo 86400 gives seconds into the day. For example, 176400 s (two
            // days plus one hour) leaves 3600 s, which is 01:00:00.
            testcase.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScen.NominalStartTime.GpsTimeOfWeek % 86400);
            testcase.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Reference position is taken from scenario 0
            testcase.LbsSettings.ReferenceLocation = testcase.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The allowed time-of-day offset is 1.8 s, and the time jump is 120 s.
            testcase.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testcase.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            testcase.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time requested in the LPP QoS compares with the 20.3 s
            // ResponseTimeLimit set below.
            testcase.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // BeiDou supplies the time assistance, while GPS time of week sets TimeOfDay above.
            testcase.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.BDS;
            testcase.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Sending;
            // Single-shot reporting with sigma evaluation off.
            testcase.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            testcase.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random positions stay between 0 and 500 m altitude and within 3000 m of the
            // reference location.
            testcase.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            testcase.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            testcase.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            testcase.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.T971;

            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks get a minimum count of zero and null bounds. The sigma items keep their
            // arguments as given.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,  
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sixty, 50, 67),
                    new SigmaXitem(XSigma.Sixty, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Settings.LbsSettings is the same container filled through testcase above. This call
            // runs last, after every field has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
