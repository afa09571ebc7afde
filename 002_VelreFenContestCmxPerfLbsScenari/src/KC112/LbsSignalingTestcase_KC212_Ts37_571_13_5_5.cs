/*
 * Builds one LBS signaling test case that pairs an LTE cell with an FR2 NR cell in EN-DC and
 * checks A-GPS plus A-GLONASS positioning with multipath satellites. The constructor fixes the
 * test metadata once. ConfigureTestplanEditor limits the options offered in the test plan editor:
 * cells, bands, environmental conditions, positioning methods and signaling protocol.
 * InitializeSettings fills the shared Settings object step by step: cells, network, one subtest,
 * LBS settings, two GNSS scenarios and then the pass limits. Inside it the order matters, because
 * the active scenario is selected and read only after both scenarios are inserted, and the
 * container helper runs last.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Test case for LBS signaling tests.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_5 : LbsGnssSignalingTestcaseBase
    {
        #region Constructors
        /// <summary>
        /// Assigns Metadata once, so every value below is fixed for this test case class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_5()
        {
            // This one GUID is used both as TestcaseId and as the key for the release-visibility
            // lookup, so changing it changes both together.
            var testID = new Guid("84392D3E-81B0-4258-AEC0-D2AF56AD9B29");

            // With the strict style, SemVersion.Parse throws on a version string that is not
            // strict semantic versioning, so a malformed build version fails construction here.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-5",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testID,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testID),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        #endregion

        /// <summary>
        /// Settable, but in this class it is only assigned in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any editor setup runs, so the configurator is never left partly
            // configured by a null call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells split into one LTE and one NR. The indices used below (0 for LTE, 1 for
            // NR) must stay inside these counts and in this order.
            var cellScenario = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // cell 1
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // cell 2
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra bandwidth and channel choices are registered only when the R&D
            // availability check returns true; otherwise the editor keeps the base setup above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenario.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions pass the filter, and the R&D view is not narrowed
            // further than that.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x is EnvironmentalCondition.Nn || x is EnvironmentalCondition.Ll || x is EnvironmentalCondition.Ln || x is EnvironmentalCondition.Lh)
                    .Rnd.All();

            // Control plane and SUPL are both offered in the R&D loop, even though the signaling
            // protocol below is restricted to LPP.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.RrcControlPlane || x == GnssPositioningMethod.Supl)
                    .Rnd.All(); // A-GPS + A-GLO is currently only defined for these positioning methods...

            // A-GPS & A-GLO RRC Control Plane
            configurator
                .EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Lpp)
                    .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
       }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // cell settings
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The LTE settings come first and the NR settings second, matching cell
                    // indices 0 and 1 in the editor setup. Both use physical cell ID 0, SISO, no
                    // noise and -85 dBm downlink.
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

            // network settings
            this.Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // subtests
            this.Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One subtest with a single time step, which waits at most 60 seconds.
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException at run time
                            // if any cell settings object is not a TimeStepCellSettings, so both
                            // cell types must stay compatible with it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // LBS specific settings
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),  // will be overwritten because default GNSS scenario
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.OursHalfLow
            };

            // configure default GNSS scenario
            var gnssScenarioA = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            // All satellite changes below are made on the copy returned above, through its
            // SatellitesCollection.
            var satellitesCollectionA = gnssScenarioA.SatellitesCollection;

            // Deactivating everything first leaves the six satellites set up below as the ones
            // configured for scenario A.
            satellitesCollectionA.DeactivateAllSatellites();

            // G20
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // GPS satellites get -128.5 and GLONASS satellites -131.0. For GPS the multipath power
            // of -134.7 sits 6.2 below the direct path (-128.5 - -134.7 = 6.2). For GLONASS,
            // -143.7 sits 12.7 below (-131.0 - -143.7 = 12.7).
            satellitesCollectionA.SetSatellitePower(sv1, new PowerLog(-128.5));
            satellitesCollectionA[sv1].IsSimulated = true;

            // G28 with multipath
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollectionA.SetSatellitePower(sv2, new PowerLog(-128.5));
            satellitesCollectionA[sv2].IsSimulated = true;
            // A multipath satellite needs MultipathEnabled plus its own power, time shift and
            // Doppler. Leaving out the flag would leave the three values below set on a satellite
            // without multipath enabled.
            satellitesCollectionA[sv2].MultipathEnabled = true;
            satellitesCollectionA[sv2].MultipathPower = new PowerLog(-134.7);
            // Every multipath satellite in both scenarios uses the same time shift of 0.5 and the
            // same Doppler of -0.1 Hz.
            satellitesCollectionA[sv2].MultipathTimeShift = 0.5;
            satellitesCollectionA[sv2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // G32 with multipath
            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesCollectionA.SetSatellitePower(sv3, new PowerLog(-128.5));
            satellitesCollectionA[sv3].IsSimulated = true;
            satellitesCollectionA[sv3].MultipathEnabled = true;
            satellitesCollectionA[sv3].MultipathPower = new PowerLog(-134.7);
            satellitesCollectionA[sv3].MultipathTimeShift = 0.5;
            satellitesCollectionA[sv3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // R5
            var sv4 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            // First GLONASS satellite of scenario A, with no multipath, at the GLONASS direct
            // power.
            satellitesCollectionA.SetSatellitePower(sv4, new PowerLog(-131.0));
            satellitesCollectionA[sv4].IsSimulated = true;

            // R10 with multipath
            var sv5 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellitesCollectionA.SetSatellitePower(sv5, new PowerLog(-131.0));
            satellitesCollectionA[sv5].IsSimulated = true;
            satellitesCollectionA[sv5].MultipathEnabled = true;
            satellitesCollectionA[sv5].MultipathPower = new PowerLog(-143.7);
            satellitesCollectionA[sv5].MultipathTimeShift = 0.5;
            satellitesCollectionA[sv5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // R20 with multipath
            var sv6 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellitesCollectionA.SetSatellitePower(sv6, new PowerLog(-131.0));
            satellitesCollectionA[sv6].IsSimulated = true;
            satellitesCollectionA[sv6].MultipathEnabled = true;
            satellitesCollectionA[sv6].MultipathPower = new PowerLog(-143.7);
            satellitesCollectionA[sv6].MultipathTimeShift = 0.5;
            satellitesCollectionA[sv6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario A goes in at index 0. That index is read again later for the reference
            // location.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenarioA);

            // configure default GNSS scenario
            var gnssScenarioB = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            // Scenario B follows the same pattern as A: deactivate all, then set up three GPS and
            // three GLONASS satellites, four of them with multipath. R10 and R20 appear in both
            // scenarios.
            var satellitesCollectionB = gnssScenarioB.SatellitesCollection;

            // Without this reset, satellites active in the predefined scenario 2 template would
            // stay active next to the six set below.
            satellitesCollectionB.DeactivateAllSatellites();

            // G1
            var sv7 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollectionB.SetSatellitePower(sv7, new PowerLog(-128.5));
            satellitesCollectionB[sv7].IsSimulated = true;

            // G8 with multipath
            var sv8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollectionB.SetSatellitePower(sv8, new PowerLog(-128.5));
            satellitesCollectionB[sv8].IsSimulated = true;
            satellitesCollectionB[sv8].MultipathEnabled = true;
            satellitesCollectionB[sv8].MultipathPower = new PowerLog(-134.7);
            satellitesCollectionB[sv8].MultipathTimeShift = 0.5;
            satellitesCollectionB[sv8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // G26 with multipath
            var sv9 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollectionB.SetSatellitePower(sv9, new PowerLog(-128.5));
            satellitesCollectionB[sv9].IsSimulated = true;
            satellitesCollectionB[sv9].MultipathEnabled = true;
            satellitesCollectionB[sv9].MultipathPower = new PowerLog(-134.7);
            satellitesCollectionB[sv9].MultipathTimeShift = 0.5;
            satellitesCollectionB[sv9].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // R8
            var sv10 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
            // GLONASS direct satellite of scenario B, with the same power rule as in scenario A.
            satellitesCollectionB.SetSatellitePower(sv10, new PowerLog(-131.0));
            satellitesCollectionB[sv10].IsSimulated = true;

            // R10 with multipath
            var sv11 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellitesCollectionB.SetSatellitePower(sv11, new PowerLog(-131.0));
            satellitesCollectionB[sv11].IsSimulated = true;
            satellitesCollectionB[sv11].MultipathEnabled = true;
            satellitesCollectionB[sv11].MultipathPower = new PowerLog(-143.7);
            satellitesCollectionB[sv11].MultipathTimeShift = 0.5;
            satellitesCollectionB[sv11].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // R20 with multipath
            var sv12 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellitesCollectionB.SetSatellitePower(sv12, new PowerLog(-131.0));
            satellitesCollectionB[sv12].IsSimulated = true;
            satellitesCollectionB[sv12].MultipathEnabled = true;
            satellitesCollectionB[sv12].MultipathPower = new PowerLog(-143.7);
            satellitesCollectionB[sv12].MultipathTimeShift = 0.5;
            satellitesCollectionB[sv12].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario B goes in at index 1, which the ActiveScenario assignment below refers to.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioB);

            // Selecting index 1 makes scenario B active, so gnssScenario below is B, and B's
            // nominal start time drives the date and time of day.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SignalingTestMultiPath;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of day is the GPS time of week taken modulo one day of 86400 seconds. For
            // example, a time of week of 200000 s gives 200000 - 2*86400 = 27200 s, which is
            // 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Replaces the zero placeholder location set above with the default reference position
            // of the scenario at index 0 (A), not of the active scenario.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance settings: a maximum offset of 1800 ms and a jump of 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time requested here is matched by the 20.3 s ResponseTimeLimit
            // below, which leaves 0.3 s of margin.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Full;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FrequencyModified;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is off, so the SigmaLimitsHorizontalAccuracy entries in the limits
            // below are configured but not switched on by this flag.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range runs from 0 to 500 m, and the random location may lie up to 3000
            // m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase5;

            // Pass limits: a 20.3 s response time and 101.3 m horizontal accuracy. The residual
            // checks are left open: zero minimum count and null bounds.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.OnePointZero, 50, 67), new SigmaXitem(XSigma.OnePointZero, 100, 95) },
                NumberOfIterations = 0
            };

            // Called last so that the helper receives the fully populated LbsSettings. Moving it
            // earlier would hand it a container that is still being filled.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
