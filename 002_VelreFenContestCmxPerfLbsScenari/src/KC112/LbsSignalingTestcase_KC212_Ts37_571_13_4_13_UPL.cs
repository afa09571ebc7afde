/*
 * Defines one GNSS positioning signaling test case over an LTE plus NR EN-DC cell pair, with the
 * position signaling carried over the user plane. The constructor fills the metadata.
 * ConfigureTestplanEditor declares which cells, bands and enumerated parameters the test plan
 * editor may vary. InitializeSettings builds the base run settings: cell powers, network
 * deployment, one timed sub-test, two GNSS satellite scenarios and the pass limits. Cell index 0
 * is LTE and index 1 is NR in both the editor setup and the CellSettings array, so the two orders
 * must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

using Semver;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Checks the dynamic range of A-GPS, A-Galileo and A-BDS positioning for EN-DC FR2 over the user plane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_13_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_13_UPL()
        {
            // The same GUID is both the TestcaseId and the key for the release visibility lookup,
            // so changing it changes both at once.
            var guid = new Guid("288DD027-7538-4690-87B4-8D11D7AFC4FA");
            // RuntimeInfo gets 40 and 5 minutes. SemVer is parsed in strict mode, so a malformed
            // version string throws here at construction.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-13_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned only in the constructor; the setter stays public because the override has to
        /// match the base declaration.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Parameters enabled here are varied by the editor, while InitializeSettings supplies the
        /// fixed base values.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every later step dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells, combined as EN-DC with one LTE and one NR cell. The NR cell's band list
            // keeps only FR2 values and drops NrBand.None, so no FR1 band can be picked.
            var cellConfigurator =
                configurator.SetupCellScenario(2)
                    .SetupEnDc(1, 1);

            // LTE Cell setup: Cell 1
            cellConfigurator.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // NR Cell setup: Cell 2
            cellConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            //// DEFAULTS FOR R&D Testcase runs          
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // LTE R&D settings
                cellConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                // NR R&D settings
                cellConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are allowed, and every one of them is enabled for R&D
            // runs.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both positioning methods, UE-assisted and UE-based, are offered, and both are
            // enabled for R&D runs.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // The R&D filter repeats the main filter, so R&D runs cover LPP and RRLP.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrlp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrlp);
        }

        /// <summary>
        /// The order of the steps matters. CellSettings must exist before the sub-test casts it,
        /// and both scenarios must be inserted before the active one is read.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, noise disabled and -85
            // dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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

            // Option3 deployment, which is EN-DC, with EPS fallback off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test holding a single 60-second time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException unless both cell settings types
                            // derive from TimeStepCellSettings, so any new cell type added above
                            // must do the same.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location here is replaced further down by scenario 0's default
            // position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.DegreesContest(), 0.DegreesContest(), 0.m()),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.DegreesDecimal,
            };

            // The preset is copied into a writeable scenario and its satellites are all
            // deactivated. Six satellites, two each for GPS, Galileo and BeiDou, then get a power
            // and IsSimulated = true. Each pair is one strong and one weak satellite: GPS 20 at
            // -128.2 against GPS 32 at -146 is a spread of 17.8.
            var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var satelliteCollection = gnssTestScenario.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            var gnssSvid = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection.SetSatellitePower(gnssSvid, new PowerLog(-128.2));
            satelliteCollection[gnssSvid].IsSimulated = true;
            gnssSvid = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(gnssSvid, new PowerLog(-146));
            satelliteCollection[gnssSvid].IsSimulated = true;
            var galssSvid = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollection.SetSatellitePower(galssSvid, new PowerLog(-126.7));
            satelliteCollection[galssSvid].IsSimulated = true;
            galssSvid = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollection.SetSatellitePower(galssSvid, new PowerLog(-146));
            satelliteCollection[galssSvid].IsSimulated = true;
            var bdssvid = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satelliteCollection.SetSatellitePower(bdssvid, new PowerLog(-127.7));
            satelliteCollection[bdssvid].IsSimulated = true;
            bdssvid = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satelliteCollection.SetSatellitePower(bdssvid, new PowerLog(-144));
            satelliteCollection[bdssvid].IsSimulated = true;

            // Stored at index 0 and later used only for the reference position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            // The second scenario follows the same pattern with other satellites. Here both
            // Galileo satellites are at -146, so only GPS and BeiDou have a strong and a weak
            // satellite.
            gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            satelliteCollection = gnssTestScenario.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            gnssSvid = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection.SetSatellitePower(gnssSvid, new PowerLog(-128.2));
            satelliteCollection[gnssSvid].IsSimulated = true;
            gnssSvid = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection.SetSatellitePower(gnssSvid, new PowerLog(-146));
            satelliteCollection[gnssSvid].IsSimulated = true;
            galssSvid = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satelliteCollection.SetSatellitePower(galssSvid, new PowerLog(-146));
            satelliteCollection[galssSvid].IsSimulated = true;
            galssSvid = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollection.SetSatellitePower(galssSvid, new PowerLog(-146));
            satelliteCollection[galssSvid].IsSimulated = true;
            bdssvid = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satelliteCollection.SetSatellitePower(bdssvid, new PowerLog(-133.5));
            satelliteCollection[bdssvid].IsSimulated = true;
            bdssvid = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satelliteCollection.SetSatellitePower(bdssvid, new PowerLog(-144));
            satelliteCollection[bdssvid].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);
            // Index 1 selects the second scenario, so currentScenario and the timing below come
            // from it, not from scenario 0.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario currentScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Real-time GNSS testing is switched on.
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.RealTime;

            // The measurement start time is tied to the active scenario's nominal start time.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
            // Modulo 86400 keeps the seconds elapsed within the current day. For example, a time
            // of week of 90000 s gives 3600 s, so the time of day is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The position comes from scenario 0 although scenario 1 is active, and it overwrites
            // the value set when the container was created.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Tolerances for the time-of-day value: up to 1800 ms of offset and a 120-second jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // this value is specified in Table 7.3.3-4
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UsingRequestedMeasurementTime; // we are using the nominal request time
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FirstRequest;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated locations stay between 0 and 500 m above sea level and within 3000 m of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.m();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.m();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.m();

            // Above settings are described in the specified test case
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTest3ForSubclause7Subtest13;

            // The response time limit of 20.3 s leaves 0.3 s over the 20 s LPP QoS response time.
            // The sigma items ask for 67 % of fixes within 50 and 95 % within 100, but they are
            // not applied, because UseSigmaEvaluation is false above. Horizontal accuracy is
            // checked against 101.3 m, and no residual limits are set.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma, 50, 67D),
                    new SigmaXitem(XSigma.Sigma, 100.0, 95D)
                },
                NumberOfIterations = 0, // test every report
            };
            // Runs last, after every LBS field has been filled in.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
