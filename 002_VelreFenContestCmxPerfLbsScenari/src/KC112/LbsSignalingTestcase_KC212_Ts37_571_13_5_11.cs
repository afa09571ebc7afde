/*
 * Defines a location-service test case that runs GNSS positioning over an EN-DC setup with one LTE
 * cell and one NR cell, with the NR cell limited to FR2 bands. The constructor fills in the test
 * metadata. ConfigureTestplanEditor limits what the test plan editor offers: cell bands,
 * environmental conditions, positioning methods and signaling protocols. InitializeSettings builds
 * the cell, network, sub-test, LBS and limit settings. It also creates two GNSS scenarios, each
 * with six simulated satellites (three with multipath), stores them at indices 0 and 1, and makes
 * index 1 active.
 */
using System;
using System.Linq;

using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_11 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_5_11"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_11()
        {
            // The same Guid serves as the TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility of the test case.
            var testId = new Guid("CF7F8D95-C784-4ECE-BEEE-B49161FD8244");

            // The version uses the Semver library's Strict style, so Parse throws if
            // GitVersionInformation.SemVer is not a strict semantic version. The planned runtime
            // is 40 minutes with an uncertainty of 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-11",
                TestcaseVersion = Semver.SemVersion.Parse(
                    GitVersionInformation.SemVer,
                    Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(
            ITestplanEditorConfigurator configurator)
        {
            // The null check throws before the editor is touched, so a null argument leaves no
            // partial configuration behind.
            if (configurator is null)
            {
                throw new ArgumentNullException(
                    nameof(configurator),
                    $"configurator is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The cell scenario has two cells, split into one LTE and one NR cell. Indices 0 and 1
            // below address these cells and match the order of the array built in
            // InitializeSettings.
            var endc = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            _ = endc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only bands in NrBandExtensions.EnumValuesFr2 pass the filter. NrBand.None is
            // rejected explicitly, so it stays out even if that set contains it.
            _ = endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x =>
                    NrBandExtensions.EnumValuesFr2.Contains(x)
                    && x != NrBand.None);

            // The Rnd settings for both cells are applied only when R&D availability is reported
            // for this test case. They enable all bandwidths and low/mid/high channel types, and
            // Nop ends each chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = endc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                _ = endc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions are offered: Nn, Ll, Ln and Lh. All is then called on
            // the Rnd view of this loop.
            _ = configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(
                    x => x == EnvironmentalCondition.Nn
                    || x == EnvironmentalCondition.Ll
                    || x == EnvironmentalCondition.Ln
                    || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // The positioning methods are limited to Msb and Msa.
            _ = configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb ||
                x == GnssPositioningMethod.Msa)
                .Rnd.All();
            // The same LPP-only filter is applied to the main loop and to its Rnd view, so neither
            // can offer another protocol.
            _ = configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // The array order (LTE first, NR second) must match cell indices 0 and 1 used in
            // ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in each direction,
            // no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[] {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },

                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option3 is the EN-DC non-standalone deployment, in which the LTE cell works
            // alongside the NR cell. EPS fallback is disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is a single sub-test with a single time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws InvalidCastException during ToArray if any cell settings
                            // object is not a TimeStepCellSettings, so every entry added to
                            // CellSettings must derive from it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // This reference location at 0/0/0 is only a starting value. It is overwritten further
            // down with the default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // The satellite changes below are made on the object returned by CreateWriteableCopy,
            // which is then stored at index 0.
            var gnssTestScenarioAgps = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

            var gnssSatelliteAgpsCollection = gnssTestScenarioAgps.SatellitesCollection;

            // The reset runs before the six satellites are set up, so it cannot undo the settings
            // made below.
            gnssSatelliteAgpsCollection.DeactivateAllSatellites();
            // The satellites come in pairs: two GPS, two GLONASS and two BeiDou. In each pair the
            // second one gets multipath.
            var spaceVehicleIdAgps1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps1, new PowerLog(-128.5));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps1].IsSimulated = true;

            var spaceVehicleIdAgps2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps2, new PowerLog(-128.5));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps2].IsSimulated = true;
            // Multipath sits below the direct signal: GPS is 6.2 dB lower (-128.5 vs -134.7),
            // GLONASS 12.7 dB lower (-131 vs -143.7), and BeiDou 4.7 dB lower (-133 vs -137.7).
            // Every multipath signal uses a time shift of 0.5 and a Doppler shift of -0.1 Hz.
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps2].MultipathEnabled = true;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps2].MultipathPower = new PowerLog(-134.7);
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps2].MultipathTimeShift = 0.5;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleIdAgps3 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps3, new PowerLog(-131));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps3].IsSimulated = true;

            var spaceVehicleIdAgps4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps4, new PowerLog(-131));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps4].IsSimulated = true;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps4].MultipathEnabled = true;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps4].MultipathPower = new PowerLog(-143.7);
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps4].MultipathTimeShift = 0.5;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleIdAgps5 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps5, new PowerLog(-128));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps5].IsSimulated = true;

            var spaceVehicleIdAgps6 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            gnssSatelliteAgpsCollection.SetSatellitePower(spaceVehicleIdAgps6, new PowerLog(-133));
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps6].IsSimulated = true;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps6].MultipathEnabled = true;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps6].MultipathPower = new PowerLog(-137.7);
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps6].MultipathTimeShift = 0.5;
            gnssSatelliteAgpsCollection[spaceVehicleIdAgps6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The scenario is stored at index 0, and that index is read back for the reference
            // location further down.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenarioAgps);

            // The second scenario follows the same pairing and multipath pattern but uses
            // different satellite numbers. Both of its BeiDou satellites run at -133, whereas the
            // first scenario uses -128 and -133.
            var gnssTestScenatrioAglo = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            var gnssSatelliteAgloCollection = gnssTestScenatrioAglo.SatellitesCollection;

            gnssSatelliteAgloCollection.DeactivateAllSatellites();
            var spaceVehicleIdAglo1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo1, new PowerLog(-128.5));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo1].IsSimulated = true;

            var spaceVehicleIdAglo2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo2, new PowerLog(-128.5));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo2].IsSimulated = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo2].MultipathEnabled = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo2].MultipathPower = new PowerLog(-134.7);
            gnssSatelliteAgloCollection[spaceVehicleIdAglo2].MultipathTimeShift = 0.5;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleIdAglo3 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo3, new PowerLog(-131));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo3].IsSimulated = true;

            var spaceVehicleIdAglo4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo4, new PowerLog(-131));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo4].IsSimulated = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo4].MultipathEnabled = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo4].MultipathPower = new PowerLog(-143.7);
            gnssSatelliteAgloCollection[spaceVehicleIdAglo4].MultipathTimeShift = 0.5;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleIdAglo5 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo5, new PowerLog(-133));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo5].IsSimulated = true;

            var spaceVehicleIdAglo6 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            gnssSatelliteAgloCollection.SetSatellitePower(spaceVehicleIdAglo6, new PowerLog(-133));
            gnssSatelliteAgloCollection[spaceVehicleIdAglo6].IsSimulated = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo6].MultipathEnabled = true;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo6].MultipathPower = new PowerLog(-137.7);
            gnssSatelliteAgloCollection[spaceVehicleIdAglo6].MultipathTimeShift = 0.5;
            gnssSatelliteAgloCollection[spaceVehicleIdAglo6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Index 1 is the slot that is made active next.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenatrioAglo);

            // The active index is set before GetActiveScenario is called, so gnssScenario refers
            // to the scenario just stored at index 1.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to give a time of day. For
            // example, 176400 s into the week gives 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0, not from the active scenario at index
            // 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Response time in the LPP QoS is set to 20 s, while the response time limit further
            // down allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.On;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Vvstart;

            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated positions must lie between 0 m and 500 m above sea level and within 3000 m
            // of the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCaseRsv13_5;

            // A fix passes if it arrives within 20.3 s and is accurate to 101.3 m horizontally.
            // Residuals are not checked: the minimum count is 0 and both bounds are null. The
            // sigma limits require 67 % of fixes within 50 m and 95 % within 100 m.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new[]
                {
                    new SigmaXitem(XSigma.Custom, 50, 67),
                    new SigmaXitem(XSigma.Custom, 100, 95),
                }.ToList(),
                NumberOfIterations = 0,
            };
            // This call receives the finished LbsSettings container, so it comes after every LBS
            // field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
