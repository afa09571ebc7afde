/*
 * Defines one LTE plus NR FR2 dual-connectivity GNSS positioning test over control-plane
 * signaling, built on LbsGnssSignalingTestcaseBase. The constructor fixes the test's identity,
 * version, product, specification and runtime metadata. ConfigureTestplanEditor declares a
 * two-cell scenario (LTE cell 0, NR FR2 cell 1) and the loops over environmental condition,
 * positioning method and signaling protocol. InitializeSettings fills the shared Settings object:
 * cell, network and subtest settings, then LBS settings with two writable GNSS scenario copies of
 * six GPS satellites each (four with multipath), L1/L5 multi-frequency, and pass/fail limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Semver;

using GnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case whose whole behaviour comes from overriding the base class's metadata,
    /// testplan-editor and settings hooks.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_4 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only builds Metadata; it sets no radio or GNSS settings.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_4()
        {
            // The same fixed GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility
            // together.
            var testId = new Guid("585788BF-ABE0-4857-91EE-BC435DC13DB5");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Auto-property with a public setter, so the object assigned in the constructor can be
        /// replaced later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Declares what the testplan editor may vary; the cell indices used here (0 for LTE, 1 for
        /// NR) match the order of Settings.CellSettings built in InitializeSettings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast on a null configurator, before any scenario setup is attempted.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Description: A-GPS EN-DC Multi Path Cplane on EN-DC F1(L5)+FR2. [CMSU1_7_x.y_1_2 with GPS L1/L5 multipath] [CPlane]
            var cellScenario = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Setup LTE Cell 1
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Setup NR Cell 2 | NR FR2
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Apply RnD settings
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Only when R&D availability is reported for this test: the LTE cell opens up all
                // bandwidths and low/mid/high channel types on the Rnd branch.
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // Same R&D widening for the NR FR2 cell; the band filter set above still applies
                // to it.
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Restricts the environmental-condition loop to four values (Nn, Ll, Ln, Lh) and lets
            // the Rnd branch keep all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                           x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only the Mbr and Ue_Based positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Mbr || x == GnssPositioningMethod.Ue_Based)
                .Rnd.All();
            // Control plane is the only protocol, on both the normal and the Rnd branch.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Cplane)
                .Rnd.Filter(x => x == SignalingProtocolType.Cplane);
        }

        /// <summary>
        /// Create testcase specific LBs setting
        /// </summary>
        protected override void InitializeSettings()
        {
            /* these settings are specific to LBS testcases only - usually common objects/values based on testsuite */
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both the LTE and the NR cell use physical cell id 0, SISO in both
                    // directions, no noise and -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };
            // Deployment Option3 pairs with the EN-DC cell setup chosen in
            // ConfigureTestplanEditor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // A single subtest with a single time step.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // The time step lasts at most 60 seconds and reuses the cell settings array
                    // built above.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Enumerable.Cast throws InvalidCastException here if either cell
                            // settings object is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                }
            };

            /* Change default TC setting to what is defined in the specification if needed (change scenario transmission power only on PCC) */
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: 0.0, longitude: 0.0, altitude: new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.LocationInformationControl,
                AngleFormat = PositionAngleFormat.TenthsOfaMicroDegree
            };

            #region Modify TestScenario(s)

            /******** EutraPerformanceTestScenario1ForSubclause7Subtest4 ********/
            var modifiedScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();

            // Limit satellites count in GNSS Simulator and disable them and set custom parameters(power, frequency first etc.) for the different test scenarios
            SatelliteCollection satColl = modifiedScenario.SatellitesCollection;
            // Every satellite in the copied scenario is switched off first, so only the ones
            // explicitly enabled below are simulated.
            satColl.DeactivateAllSatellites();

            // GPS satellite 1: direct signal only at -128.5, no multipath.
            SpaceVehicleId id01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(id01, new PowerLog(-128.5));
            satColl[id01].IsSimulated = true;

            // GPS satellite 11: direct signal only at -128.5.
            SpaceVehicleId id11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satColl.SetSatellitePower(id11, new PowerLog(-128.5));
            satColl[id11].IsSimulated = true;

            // Satellites 17, 19, 23 and 28 get the same direct power plus a multipath copy.
            SpaceVehicleId id17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl.SetSatellitePower(id17, new PowerLog(-128.5));
            satColl[id17].IsSimulated = true;
            // The multipath component is set after IsSimulated; it sits 6.2 below the direct
            // signal (-134.7 versus -128.5), with time shift 0.5 and a Doppler shift of -0.1 Hz.
            satColl[id17].MultipathEnabled = true;
            satColl[id17].MultipathPower = new PowerLog(-134.7);
            satColl[id17].MultipathTimeShift = 0.5;
            satColl[id17].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Same direct power and multipath parameters as satellite 17.
            SpaceVehicleId id19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satColl.SetSatellitePower(id19, new PowerLog(-128.5));
            satColl[id19].IsSimulated = true;
            satColl[id19].MultipathEnabled = true;
            satColl[id19].MultipathPower = new PowerLog(-134.7);
            satColl[id19].MultipathTimeShift = 0.5;
            satColl[id19].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Same settings again, for satellite 23.
            SpaceVehicleId id23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satColl.SetSatellitePower(id23, new PowerLog(-128.5));
            satColl[id23].IsSimulated = true;
            satColl[id23].MultipathEnabled = true;
            satColl[id23].MultipathPower = new PowerLog(-134.7);
            satColl[id23].MultipathTimeShift = 0.5;
            satColl[id23].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Same settings again, for satellite 28.
            SpaceVehicleId id28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl.SetSatellitePower(id28, new PowerLog(-128.5));
            satColl[id28].IsSimulated = true;
            satColl[id28].MultipathEnabled = true;
            satColl[id28].MultipathPower = new PowerLog(-134.7);
            satColl[id28].MultipathTimeShift = 0.5;
            satColl[id28].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // The first modified scenario goes in at index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, modifiedScenario);


            /******** EutraPerformanceTestScenario2ForSubclause7Subtest4 ********/
            modifiedScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();

            // Limit satellites count in GNSS Simulator and disable them and set custom parameters(power, frequency first etc.) for the different test scenarios
            satColl = modifiedScenario.SatellitesCollection;
            // The second scenario copy is also cleared before choosing its satellites.
            satColl.DeactivateAllSatellites();

            // Satellite 1 again carries only a direct signal.
            id01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(id01, new PowerLog(-128.5));
            satColl[id01].IsSimulated = true;

            // The variables keep their first-scenario names but now hold other PRNs: id11 is
            // satellite 7 (direct only), and id17, id19, id23 and id28 are satellites 8, 17, 27
            // and 28 (with multipath).
            id11 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satColl.SetSatellitePower(id11, new PowerLog(-128.5));
            satColl[id11].IsSimulated = true;
            // Satellite 8 gets the same power and multipath values as in the first scenario.
            id17 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl.SetSatellitePower(id17, new PowerLog(-128.5));
            satColl[id17].IsSimulated = true;
            satColl[id17].MultipathEnabled = true;
            satColl[id17].MultipathPower = new PowerLog(-134.7);
            satColl[id17].MultipathTimeShift = 0.5;
            satColl[id17].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Satellite 17 again has direct signal plus multipath.
            id19 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl.SetSatellitePower(id19, new PowerLog(-128.5));
            satColl[id19].IsSimulated = true;
            satColl[id19].MultipathEnabled = true;
            satColl[id19].MultipathPower = new PowerLog(-134.7);
            satColl[id19].MultipathTimeShift = 0.5;
            satColl[id19].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Satellite 27 has direct signal plus multipath.
            id23 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satColl.SetSatellitePower(id23, new PowerLog(-128.5));
            satColl[id23].IsSimulated = true;
            satColl[id23].MultipathEnabled = true;
            satColl[id23].MultipathPower = new PowerLog(-134.7);
            satColl[id23].MultipathTimeShift = 0.5;
            satColl[id23].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // Satellite 28 has the same settings as in the first scenario.
            id28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl.SetSatellitePower(id28, new PowerLog(-128.5));
            satColl[id28].IsSimulated = true;
            satColl[id28].MultipathEnabled = true;
            satColl[id28].MultipathPower = new PowerLog(-134.7);
            satColl[id28].MultipathTimeShift = 0.5;
            satColl[id28].MultipathDopplerShift = Frequency.FromHertz(-0.100);

            // The second modified scenario goes in at index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, modifiedScenario);


            /* Set default TC settings if need for scenario collection - set and check active scenario and act state for GNSS*/
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario is set to 1, the index of the second inserted copy, before it is
            // read, so activeScenario supplies the start time used below.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.GnssOutdoor;

            // Scenario date/time and time of day both derive from the active scenario's nominal
            // start.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of week modulo 86400 gives seconds into the current day. Example: a
            // GpsTimeOfWeek of 100000 gives 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from scenario 0, not from the active scenario, and
            // replaces the zero location set in the LbsSettings initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance values: at most a 1800 ms offset and a 120 s time jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The QoS fields sent to the UE (accuracy 19, response time 20 s) are separate from
            // the pass/fail limits in LbsbsLimitsSettings below.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AllAvailableSatellites;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Negotiated;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so the SigmaLimitsHorizontalAccuracy entries below are
            // configured but not selected by this flag.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Height range 0 to 500 m and up to 3000 m random offset from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // Selects the 3GPP GNSS test case enumeration value used by the GNSS settings.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase75;

            // multi frequency settings
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // L1 and L5 are added before the list is registered for GPS in MultiFrequencyLinkDict.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // Limits: a 20.3 s response time and 101.3 m horizontal accuracy. Residual checks are
            // not bounded (minimum count 0, min and max null), and NumberOfIterations is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>(new SigmaXitem[]
                {
                     new SigmaXitem(XSigma.Sigma50, 50, 67),
                     new SigmaXitem(XSigma.Sigma50, 100, 95)
                }),

                NumberOfIterations = 0,
            };

            #endregion

            // Runs last, after every LbsSettings field above is set, so it receives the finished
            // container; moving settings below this call would change what it sees.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
