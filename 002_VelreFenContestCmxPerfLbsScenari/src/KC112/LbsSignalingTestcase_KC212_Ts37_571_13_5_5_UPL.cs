/*
 * Defines a GNSS signalling test case on a two-cell LTE plus NR dual-connectivity setup, with two
 * GPS and GLONASS satellite scenarios that include multipath. The constructor fills Metadata with
 * a fixed GUID, a strictly parsed version and a runtime estimate. ConfigureTestplanEditor limits
 * what the test plan editor offers: FR2 NR bands, four environmental conditions, two positioning
 * methods and two signalling protocols. InitializeSettings writes cell, network, sub-test, LBS and
 * limit settings into the inherited Settings object. Inside it, order matters: cell settings must
 * exist before the sub-test reads them, and both GNSS scenarios must be inserted before the active
 * scenario, start time and reference location are read from them.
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
    /// Sealed test case that only overrides Metadata, ConfigureTestplanEditor and
    /// InitializeSettings; everything else comes from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_5_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_5_5_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_5_UPL()
        {
            // The GUID is held in one local so that TestcaseId and the
            // ReleaseDefinition.IsInRelease lookup are sure to use the same value; changing it
            // changes both the test identity and its visibility.
            var id = new Guid("DB94AF12-6D70-460A-90CE-96C10F504881");

            // TestcaseVersion is parsed with SemVersionStyles.Strict, so the constructor throws if
            // GitVersionInformation.SemVer is not a strict semantic version string. The runtime
            // estimate is 40 minutes with a 5-minute uncertainty range.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-5_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Multi Path EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40),
                                              runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        #endregion

        #region Properties

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Methods
        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast before any editor setup, so a null configurator never leaves a
            // half-configured plan.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Creates a scenario with two cells and sets up EN-DC on it. The LTE cell is then
            // addressed as index 0 and the NR cell as index 1, which matches the order of the cell
            // settings array in InitializeSettings.
            var dualConnectivity = configurator.SetupCellScenario(2u).SetupEnDc(1u, 1u);

            // The LTE cell takes its bandwidth choices from LteBandwidthPerCellProvider with no
            // band filter.
            dualConnectivity.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 NR bands are kept. The explicit NrBand.None check keeps None out of the
            // list even if EnumValuesFr2 contains it.
            dualConnectivity.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                           .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra Rnd options run only when GetRnDAvailabilityForTestCase returns true.
            // Otherwise each cell keeps just the provider-based bandwidths set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The Rnd chains enable all bandwidths and low, mid and high channel types for
                // both cells. Nop ends each chain without adding anything further.
                dualConnectivity.SetupLteCell(0)
                                .Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();

                dualConnectivity.SetupNrCell(1)
                                .Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();
            }

            // The environmental condition loop offers exactly four values: Nn, Ll, Ln and Lh.
            // Adding a condition means extending this predicate.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
                        x == EnvironmentalCondition.Ll ||
                        x == EnvironmentalCondition.Ln ||
                        x == EnvironmentalCondition.Lh).Rnd.All();

            // Positioning methods are limited to Msa and Msb.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msa || x == GnssPositioningMethod.Msb).Rnd.All();

            // Only the Lpp and Rrls signalling protocols are offered.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrls).Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrls);

        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Index 0 is the LTE cell and index 1 is the NR cell, matching SetupLteCell(0) and
            // SetupNrCell(1) in ConfigureTestplanEditor. This array must be assigned before
            // SubTests, which reads it.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 deployment matches the EN-DC setup in ConfigureTestplanEditor, and EPS
            // fallback is turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single sub-test with a single time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The one time step reuses the cell settings defined above.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException when ToArray
                            // enumerates it, if any entry in CellSettings cannot be cast to that
                            // type. Any new cell settings class added above must therefore be
                            // castable.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude, longitude and altitude given here do not last. ReferenceLocation
            // is overwritten further down with the default reference position of the scenario at
            // index 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.DegreesContest(), 0.DegreesContest(), 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.RriEnr,
                AngleFormat = PositionAngleFormat.DegreesDms,
            };

            // The predefined scenario is obtained through CreateWriteableCopy and cast to
            // IGnssTestScenario. The cast throws if the returned object does not implement that
            // interface. All the satellite edits that follow are made on this returned object.
            var eutraPerformanceTestScenario1ForSubclause7Subtest5 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites = eutraPerformanceTestScenario1ForSubclause7Subtest5.SatellitesCollection;
            // Every satellite is deactivated first. Each of the six satellites below is then given
            // a power and has IsSimulated set to true.
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.DeactivateAllSatellites();
            // For each satellite, the power is set through the collection before the indexer is
            // used to set its other properties on the same ID.
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // GPS satellites are set to -128.5 dBm. GLONASS satellites are set to -131.0 dBm,
            // which is 2.5 dB lower.
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS20, -128.5.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS20].IsSimulated = true;
            // GPS28 and GPS32 get multipath and GPS20 does not.
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28, -128.5.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28].IsSimulated = true;
            // The multipath power for GPS is -134.7 dBm, which is 6.2 dB below its -128.5 dBm
            // direct signal. The time shift is 0.5 and the Doppler shift is -0.1 Hz.
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28].MultipathEnabled = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28].MultipathPower = -134.7.dBm();
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS28].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32, -128.5.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32].IsSimulated = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32].MultipathEnabled = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32].MultipathPower = -134.7.dBm();
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GPS32].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // GLO5 is simulated without multipath, while GLO10 and GLO20 get it.
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO5 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO5, -131.0.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO5].IsSimulated = true;
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10, -131.0.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10].IsSimulated = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10].MultipathEnabled = true;
            // The GLONASS multipath power is -143.7 dBm, which is 12.7 dB below the -131.0 dBm
            // direct signal. A smaller gap than GPS uses would make a different test.
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10].MultipathPower = -143.7.dBm();
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO10].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20, -131.0.dBm());
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20].IsSimulated = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20].MultipathEnabled = true;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20].MultipathPower = -143.7.dBm();
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario1ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario1ForSubclause7Subtest5g_GLO20].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Inserted at index 0. The active-scenario index and the GetTestScenario(0) call below
            // depend on this position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenario1ForSubclause7Subtest5);

            // The second scenario follows the same steps as the first: a writeable copy, all
            // satellites deactivated, then six satellites with the same power and multipath
            // values.
            var eutraPerformanceTestScenario2ForSubclause7Subtest5 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites = eutraPerformanceTestScenario2ForSubclause7Subtest5.SatellitesCollection;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.DeactivateAllSatellites();
            // In this scenario GPS1 and GLO8 have no multipath. GPS8, GPS26, GLO10 and GLO20 use
            // the same multipath settings as the first scenario.
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS1, -128.5.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS1].IsSimulated = true;
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8, -128.5.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8].IsSimulated = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8].MultipathEnabled = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8].MultipathPower = -134.7.dBm();
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS8].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26, -128.5.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26].IsSimulated = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26].MultipathEnabled = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26].MultipathPower = -134.7.dBm();
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GPS26].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO8 = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO8, -131.0.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO8].IsSimulated = true;
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10, -131.0.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10].IsSimulated = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10].MultipathEnabled = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10].MultipathPower = -143.7.dBm();
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO10].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites.SetSatellitePower(satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20, -131.0.dBm());
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20].IsSimulated = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20].MultipathEnabled = true;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20].MultipathPower = -143.7.dBm();
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20].MultipathTimeShift = 0.5;
            eutraPerformanceTestScenario2ForSubclause7Subtest5Satellites[satelliteIdEutraPerformanceTestScenario2ForSubclause7Subtest5g_GLO20].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Inserted at index 1, after the first scenario, so the two scenarios keep their 0 and
            // 1 positions.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario2ForSubclause7Subtest5);
            // Index 1 selects the second scenario inserted above. It must be set after both
            // inserts so that the index points at an existing scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read only after ActiveScenario has been set, so the NominalStartTime of the index-1
            // scenario drives the time settings below.
            var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day. For example, 100000 s into
            // the week gives 100000 % 86400 = 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from the scenario at index 0, not from the active
            // scenario. It replaces the zero location set in the container initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time set here sits 0.3 s below the 20.3 s ResponseTimeLimit in the
            // limits container.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Lsa;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryPositioningReporting;
            // SingleShot reporting, with an ETC reset sent at every positioning report.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off, even though sigma limits are still filled in the
            // limits container below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range runs from 0 to 500 m. Random locations may be placed up to 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // The 3GPP test-case selector is set to Test5.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test5;
            // Pass and fail limits: a 20.3 s response time and a 101.3 m horizontal accuracy. The
            // residual checks are disabled, with a minimum count of 0 and null bounds, and the
            // iteration count is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = 101.3.Meters(),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma2, 100, 95),
                },
                NumberOfIterations = 0,
            };
            // Runs last, after every LbsSettings value above has been assigned, and receives that
            // same container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

        }
        #endregion
    }
}
