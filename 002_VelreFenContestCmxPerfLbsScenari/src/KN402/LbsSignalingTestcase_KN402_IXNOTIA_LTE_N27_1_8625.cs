/*
 * Defines one location-based-services signaling testcase in which a single LTE band 12 cell and a
 * single NR band n66 cell run together in EN-DC while simulated GPS satellites, some with a
 * delayed multipath copy, feed a UE-assisted LPP position test. The constructor fixes the testcase
 * identity, ConfigureTestplanEditor limits which cells, bands and enum values the test plan may
 * offer, and InitializeSettings fills the shared Settings object with cells, network, one
 * sub-test, two satellite scenarios, measurement parameters and pass limits. The cell indices 0
 * and 1 used in the editor match the order of the CellSettings array.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8625 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8625()
        {
            // The same Guid is both TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes identity and release
            // visibility together.
            Guid id = new Guid("9CA73D97-2C00-4BDF-8B5D-702526428888");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8625",
                TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Multi-Path scenario - LTE Band 12 Control Plane & 5G Band n66",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// The constructor assigns this, so it is non-null after construction unless a caller later
        /// sets it to null.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails before any editor call, so a null configurator never leaves a partly
            // configured plan.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells split as one LTE and one NR; below, index 0 addresses the LTE cell and
            // index 1 the NR cell.
            var scenarioConfiguration = configurator
               .SetupCellScenario(numberOfCells: 2)
               .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // The LTE cell takes its bandwidth choices from a per-cell provider but may only use
            // FDD band 12.
            scenarioConfiguration
            .SetupLteCell(0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
            .FilterBands(x => x == LteBand.Fdd12);
            // The NR cell is pinned to 10 MHz as both the set and the preferred-or-maximum
            // bandwidth, on band n66 only.
            scenarioConfiguration
                .SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N66);

            // Only when R&D availability is reported are all bandwidths and low, mid and high
            // channels opened; the band filters are repeated so the R&D options stay on band 12
            // and n66.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioConfiguration
                .SetupLteCell(0)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd12);
                scenarioConfiguration
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N66);
            }

            // The standard options keep only the Nn condition; the Rnd branch is then given all of
            // its values.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();

            // Positioning Method
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted).Rnd.All();

            // Signaling Protocol
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // An alias for Settings, so every assignment below lands on the shared settings
            // object.
            var postamble = Settings;

            // Array order must match the editor's cell indices: element 0 is LTE, element 1 is NR.
            // Both use physical cell id 0, SISO both ways, no noise and -85 dBm downlink.
            postamble.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85.0)
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85.0)
                }
            };

            // Option 3 matches the EN-DC setup of one LTE anchor cell and one NR cell.
            postamble.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one 60-second time step. Its cells are built from CellSettings, so
            // this must follow that assignment; Cast throws InvalidCastException during ToArray if
            // any cell setting is not a TimeStepCellSettings.
            postamble.SubTests = new SubTestContainer[]
            {
                new SubTestContainer {TimeSteps = new TimeStepSettings[]
                {
                    new TimeStepSettings
                    {Timeout = TimeSpan.FromSeconds(60), Cells = postamble.CellSettings.Cast<TimeStepCellSettings>().ToArray()},
                }}
            };

            // The zero reference location is only a starting value; it is replaced from scenario 0
            // further down.
            postamble.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.RrcEmbedded,
                AngleFormat = PositionAngleFormat.DecimalDegree,
            };

            // Scenario 1 is taken from the predefined template and edited through the writable
            // object returned here.
            IGnssTestScenario testScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesAlt = testScenario.SatellitesCollection;
            // Deactivating all satellites first means only the satellites set below take part.
            satellitesAlt.DeactivateAllSatellites();

            // GPS satellites 1 and 17 get a direct signal at -130 only.
            SpaceVehicleId spaceVehicleIdAlt = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesAlt.SetSatellitePower(spaceVehicleIdAlt, new PowerLog(-130.0));
            satellitesAlt[spaceVehicleIdAlt].IsSimulated = true;

            SpaceVehicleId spaceVehicleIdAlt2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesAlt.SetSatellitePower(spaceVehicleIdAlt2, new PowerLog(-130.0));
            satellitesAlt[spaceVehicleIdAlt2].IsSimulated = true;

            SpaceVehicleId spaceVehicleIdAlt3 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesAlt.SetSatellitePower(spaceVehicleIdAlt3, new PowerLog(-130.0));
            satellitesAlt[spaceVehicleIdAlt3].IsSimulated = true;
            // Satellites 19, 23 and 28 also send a multipath copy at -136.2, which is 6.2 dB below
            // the direct -130 signal, shifted by 0.5 in time and -0.1 Hz in Doppler.
            satellitesAlt[spaceVehicleIdAlt3].MultipathEnabled = true;
            satellitesAlt[spaceVehicleIdAlt3].MultipathPower = new PowerLog(-136.2);
            satellitesAlt[spaceVehicleIdAlt3].MultipathTimeShift = 0.5;
            satellitesAlt[spaceVehicleIdAlt3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId spaceVehicleIdAlt4 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesAlt.SetSatellitePower(spaceVehicleIdAlt4, new PowerLog(-130.0));
            satellitesAlt[spaceVehicleIdAlt4].IsSimulated = true;
            satellitesAlt[spaceVehicleIdAlt4].MultipathEnabled = true;
            satellitesAlt[spaceVehicleIdAlt4].MultipathPower = new PowerLog(-136.2);
            satellitesAlt[spaceVehicleIdAlt4].MultipathTimeShift = 0.5;
            satellitesAlt[spaceVehicleIdAlt4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId spaceVehicleIdAlt5 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesAlt.SetSatellitePower(spaceVehicleIdAlt5, new PowerLog(-130.0));
            satellitesAlt[spaceVehicleIdAlt5].IsSimulated = true;
            satellitesAlt[spaceVehicleIdAlt5].MultipathEnabled = true;
            satellitesAlt[spaceVehicleIdAlt5].MultipathPower = new PowerLog(-136.2);
            satellitesAlt[spaceVehicleIdAlt5].MultipathTimeShift = 0.5;
            satellitesAlt[spaceVehicleIdAlt5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Index 0 holds scenario 1; the active-scenario and reference-position lookups below
            // depend on this position.
            postamble.LbsSettings.GnssSettings.InsertTestScenario(index: 0, testScenario: testScenario);

            // Scenario 2 follows the same steps with a different satellite set.
            IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satelliteCollection = testScenario2.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();

            // Satellites 1 and 7 are direct only; 8, 17 and 27 carry the same -136.2 multipath
            // copy as in scenario 1.
            SpaceVehicleId spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-130.0));
            satelliteCollection[spaceVehicleId].IsSimulated = true;

            SpaceVehicleId spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satelliteCollection.SetSatellitePower(spaceVehicleId2, new PowerLog(-130.0));
            satelliteCollection[spaceVehicleId2].IsSimulated = true;

            SpaceVehicleId spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection.SetSatellitePower(spaceVehicleId3, new PowerLog(-130.0));
            satelliteCollection[spaceVehicleId3].IsSimulated = true;
            satelliteCollection[spaceVehicleId3].MultipathEnabled = true;
            satelliteCollection[spaceVehicleId3].MultipathPower = new PowerLog(-136.2);
            satelliteCollection[spaceVehicleId3].MultipathTimeShift = 0.5;
            satelliteCollection[spaceVehicleId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection.SetSatellitePower(spaceVehicleId4, new PowerLog(-130.0));
            satelliteCollection[spaceVehicleId4].IsSimulated = true;
            satelliteCollection[spaceVehicleId4].MultipathEnabled = true;
            satelliteCollection[spaceVehicleId4].MultipathPower = new PowerLog(-136.2);
            satelliteCollection[spaceVehicleId4].MultipathTimeShift = 0.5;
            satelliteCollection[spaceVehicleId4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satelliteCollection.SetSatellitePower(spaceVehicleId5, new PowerLog(-130.0));
            satelliteCollection[spaceVehicleId5].IsSimulated = true;
            satelliteCollection[spaceVehicleId5].MultipathEnabled = true;
            satelliteCollection[spaceVehicleId5].MultipathPower = new PowerLog(-136.2);
            satelliteCollection[spaceVehicleId5].MultipathTimeShift = 0.5;
            satelliteCollection[spaceVehicleId5].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            postamble.LbsSettings.GnssSettings.InsertTestScenario(index: 1, testScenario: testScenario2);

            // Index 1 selects scenario 2, inserted just above, as the active scenario.
            postamble.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = postamble.LbsSettings.GnssSettings.GetActiveScenario();
            postamble.LbsSettings.GnssSettings.TestEnable = true;
            postamble.LbsSettings.GnssSettings.TestType = GnssTestType.User;

            // Start time and time of day come from the active scenario, scenario 2.
            postamble.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The week time modulo 86400 seconds gives the time within the day, e.g. a GPS time of
            // week of 100000 s gives 13600 s, which is 03:46:40.
            postamble.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            postamble.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position comes from scenario 0 even though scenario 1 is active, and
            // replaces the zero location set earlier.
            postamble.LbsSettings.ReferenceLocation = postamble.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            postamble.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            postamble.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            postamble.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20-second response time requested through LPP QoS sits 0.3 s under the
            // 20.3-second ResponseTimeLimit set below.
            postamble.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            postamble.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Msa;
            postamble.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerSubTest;
            postamble.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here even though sigma limits are filled in below.
            postamble.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m altitude and within 3000 m horizontally
            // of the reference position.
            postamble.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0.0);
            postamble.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500.0);
            postamble.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000.0);
            postamble.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.UeAssistedA_GpsL1Ca;

            // Pass limits are a 20.3-second response time and a 101.3 m horizontal error. The
            // residual checks ask for zero residuals and have no bounds.
            postamble.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0U,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.OneSigma, 50.0, 67.0),
                    new SigmaXitem(XSigma.TwoSigma, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };
            // Runs last, after every LbsSettings field above is set, so it sees the finished
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(postamble.LbsSettings);
        }
    }
}
