/*
 * Defines one LBS signaling testcase for an LTE anchor cell plus an NR cell. The constructor fills
 * the metadata that identifies and describes it. ConfigureTestplanEditor narrows the test plan
 * choices: two cells on fixed bands and bandwidths, and one value for each enumerated loop.
 * InitializeSettings fills the inherited Settings container: cells, network, one subtest, two GNSS
 * scenarios, LPPe, measurement settings and pass limits. Its order matters: cells are set before
 * the subtest copies them, both scenarios are inserted before one is made active and read, and the
 * default container helper runs last.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

using System.Collections.Generic;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62648
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62648 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_62648()
            : base()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes identity and visibility
            // together. The version is parsed with the Strict style, so a build version string
            // that is not strict semantic versioning makes this constructor throw.
            var testcaseId = new Guid("B39A40DD-EF50-4FD2-8575-D89162DDA055");
            Metadata = new  TestMetadata { TestcaseNumber = "62648", TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict), TestcaseDescription = "AGPS_O3x_4 LTE NR MSB LPPe UP", TestcaseId = testcaseId, RadioAccessTechnologies="Lte,Nr", RsProductInformation = Products.KN501, SpecificationData = Specifications.DRANONO_LBS_Spec_1, IsVisible=ReleaseDefinition.IsInRelease(testcaseId), RuntimeInfo=new RuntimeInfo(TimeSpan.FromMinutes(40.0),TimeSpan.FromMinutes(5.0)), IsVisibleWhenLicenseMissing=false};
        }
        /// <summary>
        /// Metadata
        /// </summary>
        public override ITestMetadata Metadata
        {
            // Overrides the base metadata with a plain auto-property; the constructor is what
            // assigns it.
            get;
            set;
        }
        /// <summary>
        /// Configure Testplan editor
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard: every later step calls into the configurator, so a null argument is rejected
            // here with a named exception.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            // A two-cell scenario with EN-DC; the cell indexes 0 and 1 used below are the LTE
            // anchor and the NR cell.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellConfigurator =  configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // Allows only 20 MHz and LTE band 66 for the anchor; the NR cell below is likewise
            // held to 20 MHz and band n71.
            cellConfigurator.SetupLteCell(0).SetBandwidth(ChannelBandwidth.MHz20).SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20).FilterBands(x => x == LteBand.Fdd66);
            cellConfigurator.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz20).SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20).FilterBands(x => x == NrBand.N71);
            // The extra R&D options are added only when R&D availability is reported. They repeat
            // the band filters, so widening bandwidths and channel positions never brings in other
            // bands.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd66);
                cellConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N71);
            }
            // Each enum loop is filtered to a single value, so the plan offers one environmental
            // condition, one positioning method and one protocol.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Autonomous).Rnd.All();
            // Unlike the two loops above, the R&D side here is filtered again to the same single
            // value instead of opened with All.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.RrcLpp).Rnd.Filter(x => x == SignalingProtocolType.RrcLpp);
        }
        /// <summary>
        /// Setup TestScenario test Parameters
        /// </summary>
        protected override void InitializeSettings()
        {
        // Settings comes from the base class; this local is only an alias, and every assignment
        // below writes into that shared container.
        var lbsConformanceContainer = Settings;
        // Array order matters: the LTE entry is cell 0 and the NR entry is cell 1, matching the
        // editor indexes. Both use SISO, no noise and −85 dBm.
        lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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
        // Option 3 is the non-standalone LTE-anchored deployment, matching the EN-DC cell setup.
        lbsConformanceContainer.NetworkSettings = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
        // Exactly one subtest with one 60 s time step. Its Cells are taken from CellSettings set
        // above, so that assignment must come first. Cast throws if any cell settings object is
        // not a TimeStepCellSettings.
        lbsConformanceContainer.SubTests = new[]
            {
                new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsConformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                }
            };
        // Replaces the whole LBS container. The zero reference location set here is overwritten
        // further down by the first scenario's default reference position.
        lbsConformanceContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.RrcLpp,
                AngleFormat = PositionAngleFormat.Equatorial
            };
        // Edits go to the object returned by CreateWriteableCopy, which is inserted afterwards,
        // not to the predefined scenario itself.
        IGnssTestScenario gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.
            CreateWriteableCopy();
        SatelliteCollection satellitesCollection = gnssTestScenario.SatellitesCollection;
        // Turns every satellite off first, so only the eight GPS vehicles below (1, 4, 11, 17, 19,
        // 20, 23, 28) are simulated, each at −130 power.
        satellitesCollection.DeactivateAllSatellites();
        SpaceVehicleId spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId].IsSimulated = true;
        SpaceVehicleId spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId2, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId2].IsSimulated = true;
        SpaceVehicleId spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId3, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId3].IsSimulated = true;
        SpaceVehicleId spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId4, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId4].IsSimulated = true;
        SpaceVehicleId spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId5, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId5].IsSimulated = true;
        SpaceVehicleId spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId6, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId6].IsSimulated = true;
        SpaceVehicleId spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId7, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId7].IsSimulated = true;
        SpaceVehicleId spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
        satellitesCollection.SetSatellitePower(spaceVehicleId8, new PowerLog(-130.0));
        satellitesCollection[spaceVehicleId8].IsSimulated = true;
        // First scenario goes to index 0; its DefaultReferencePosition later becomes the reference
        // location.
        lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
        // Second scenario is built the same way with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28.
        IGnssTestScenario gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.
            CreateWriteableCopy();
        SatelliteCollection satellitesCollection2 = gnssTestScenario2.SatellitesCollection;
        satellitesCollection2.DeactivateAllSatellites();
        SpaceVehicleId spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId9, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId9].IsSimulated = true;
        SpaceVehicleId spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId10, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId10].IsSimulated = true;
        SpaceVehicleId spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId11, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId11].IsSimulated = true;
        SpaceVehicleId spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId12, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId12].IsSimulated = true;
        SpaceVehicleId spaceVehicleId13 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId13, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId13].IsSimulated = true;
        SpaceVehicleId spaceVehicleId14 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId14, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId14].IsSimulated = true;
        SpaceVehicleId spaceVehicleId15 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId15, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId15].IsSimulated = true;
        SpaceVehicleId spaceVehicleId16 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
        satellitesCollection2.SetSatellitePower(spaceVehicleId16, new PowerLog(-130.0));
        satellitesCollection2[spaceVehicleId16].IsSimulated = true;
        // Index 1 must exist before ActiveScenario can be set to it on the next line.
        lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
        lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
        // Read after activation, so this is the second scenario; its start time drives the
        // measurement time settings below.
        IGnssTestScenario activeScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
        // LPPe is enabled unless the SkipLPPe parameter equals "True" exactly. The string
        // comparison is case-sensitive, so "true" still enables LPPe.
        if(!VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces.TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
        {
            lbsConformanceContainer.LbsSettings.LppeSettings.TestEnable = true;
            lbsConformanceContainer.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
            lbsConformanceContainer.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
        }
        lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
        lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Conformity;
        lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
        // Time of day is the GPS time of week modulo one day. For example, 183600 s − 2 × 86400 =
        // 10800 s, which is 03:00:00.
        lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
        lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
        // Taken from scenario index 0, although the active scenario is index 1.
        lbsConformanceContainer.LbsSettings.ReferenceLocation = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        // The two time-of-day values set here are a 1.8 s maximum offset and a 120 s jump.
        lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
        lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
        // QoS request values sent in LPP: horizontal accuracy 10 and a 20 s response time. The
        // response time limit below allows 20.3 s.
        lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
        lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
        lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ReferenceTime;
        lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachMeasurement;
        // A single position report per measurement, with sigma-based evaluation turned off.
        lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // The generated location stays between 0 and 500 m altitude and within 3000 m of the
        // reference position.
        lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
        lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
        lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
        lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.LbsPerformance;
        // Pass limits are a 20.3 s response time and 31.3 m horizontal accuracy. Residual checks
        // are left unset (zero count, null bounds). Each sigma item pairs an upper limit with two
        // numbers, 50/67 and 100/95.
        lbsConformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(31.3),
            MinimumNumberOfResiduals = 0U,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() {
                new SigmaXitem(XSigma.UpperLimtit, 50.0, 67.0),
                new SigmaXitem(XSigma.UpperLimtit, 100.0, 95.0)
            },
            NumberOfIterations=0
        };
        // Runs last, so it receives the LBS settings after every field above has been assigned.
        LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);

        }
    }
}
