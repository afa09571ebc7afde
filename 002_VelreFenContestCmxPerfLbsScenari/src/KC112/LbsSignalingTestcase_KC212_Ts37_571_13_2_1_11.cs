/*
 * Defines one GNSS location test case that runs over an LTE cell paired with an FR2 NR cell. The
 * constructor publishes its metadata. ConfigureTestplanEditor narrows what the test plan editor
 * offers: cell bands, environmental conditions, positioning methods and signaling protocol.
 * InitializeSettings fills the inherited Settings object in order: cells, network, the sub-test
 * (which reuses the cell array), then two satellite scenarios, timing and measurement values taken
 * from the active scenario, and pass limits. It ends by passing the filled LBS settings to a
 * default-container initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CommonTypes;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_11 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_11()
        {
            // This one GUID serves as the test case id and as the key given to
            // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
            var guid = new Guid("B6EF9B6E-77D0-495B-8075-42B927EA9965");
            // TestcaseVersion is parsed with strict SemVer rules from the generated
            // GitVersionInformation.SemVer, so a build version string that is not strict SemVer
            // makes this constructor throw.
            Metadata = new TestMetadata
                       {
                       TestcaseNumber = "13.2.1-11",
                       TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                       TestcaseDescription = "A-GPS & AGLO & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                       TestcaseId = guid,
                       RadioAccessTechnologies = "Lte,Nr",
                       RsProductInformation = Products.KC212,
                       SpecificationData = Specification.Specifications.Ts37_571_1,
                       IsVisible = ReleaseDefinition.IsInRelease(guid),
                           RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                           IsVisibleWhenLicenseMissing = true,
        };
        }
        
        /// <summary>
        /// The setter is public, so code outside the constructor may replace the metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any editor setup happens.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            
            // The LTE cell is set up at index 0 and the NR cell at index 1, the same order in
            // which InitializeSettings lists LteCellSettings and NrCellSettings.
            var masterCell = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            masterCell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // NR bands are limited to FR2 members, and NrBand.None is excluded explicitly so that
            // the placeholder can never be offered.
            masterCell.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D branch only applies when R&D availability is reported for this test case.
            // For both cells it enables every bandwidth and the low, mid and high channel choices;
            // Nop just closes each fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                masterCell
                    .SetupLteCell(0)
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh().Nop();
                masterCell
                    .SetupNrCell(1)
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }
            
            // Normal runs offer four environmental conditions. Rnd.All makes every enum value
            // available in R&D mode.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn
                             || x == EnvironmentalCondition.Ll
                             || x == EnvironmentalCondition.Lh
                             || x == EnvironmentalCondition.Ln
                       )
                .Rnd.All();

            // Normal runs are limited to MS-based and MS-assisted positioning, and R&D mode opens
            // up all methods.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased ||
                             x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();

            // LPP is filtered in both the normal and the R&D selection, so no other protocol can
            // be chosen even in R&D mode.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LPP);
        }

        /// <summary>
        /// The steps here are order-sensitive: the sub-test casts CellSettings, so the cells are
        /// assigned first, and the timing values read the active GNSS scenario, so the scenarios
        /// are inserted first.
        /// </summary>
        protected override void InitializeSettings()
        {
            Settings.CellSettings = new ICellSettingsCommon[]
            {
               
                new LteCellSettings()
                {

                    // Both cells use physical cell id 0, SISO antennas in both directions, no
                    // noise, and -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings()
                {

                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }

            };

            // EN-DC deployment option 3 is used, with EPS fallback disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {

                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false

            };

            // There is a single sub-test with a single time step, and that step has a 60 second
            // timeout.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws when ToArray enumerates it if any cell settings object
                            // is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()    

                        }
                    }
                }
            };

            // The zero reference location set here is only a starting value; it is replaced later
            // from scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {

                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Control_plane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Visible and Invisible Satellites
            var scenario0 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            var satelliteCollection = scenario0.SatellitesCollection;
            // All satellites are deactivated first, so only the six set below are simulated: two
            // GPS, two GLONASS and two BeiDou, each with its own power level.
            satelliteCollection.DeactivateAllSatellites();
            var svid1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection.SetSatellitePower(svid1, new PowerLog(-141));
            satelliteCollection[svid1].IsSimulated = true;
            var svid2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(svid2, new PowerLog(-146));
            satelliteCollection[svid2].IsSimulated = true;
            var svid3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satelliteCollection.SetSatellitePower(svid3, new PowerLog(-146));
            satelliteCollection[svid3].IsSimulated = true;
            var svid4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(svid4, new PowerLog(-146));
            satelliteCollection[svid4].IsSimulated = true;
            var svid5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satelliteCollection.SetSatellitePower(svid5, new PowerLog(-139));
            satelliteCollection[svid5].IsSimulated = true;
            var svid6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satelliteCollection.SetSatellitePower(svid6, new PowerLog(-144));
            satelliteCollection[svid6].IsSimulated = true;
            // The first scenario is stored at index 0, which later supplies the reference
            // location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 0, scenario0);

            // The second scenario follows the same pattern with a different set of satellites and
            // powers.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
            var satelliteCollection1 = scenario1.SatellitesCollection;
            satelliteCollection1.DeactivateAllSatellites();
            var svid7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection1.SetSatellitePower(svid7, new PowerLog(-141));
            satelliteCollection1[svid7].IsSimulated = true;
            var svid8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection1.SetSatellitePower(svid8, new PowerLog(-146));
            satelliteCollection1[svid8].IsSimulated = true;
            var svid9 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection1.SetSatellitePower(svid9, new PowerLog(-146));
            satelliteCollection1[svid9].IsSimulated = true;
            var svid10 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection1.SetSatellitePower(svid10, new PowerLog(-146));
            satelliteCollection1[svid10].IsSimulated = true;
            var svid11 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satelliteCollection1.SetSatellitePower(svid11, new PowerLog(-144));
            satelliteCollection1[svid11].IsSimulated = true;
            var svid12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satelliteCollection1.SetSatellitePower(svid12, new PowerLog(-144));
            satelliteCollection1[svid12].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, scenario1);

            // Index 1 makes the second scenario the active one, and the time settings below are
            // derived from it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced modulo 86400 seconds. For example,
            // 200000 s becomes 200000 − 2·86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0 even though scenario 1 is active.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These values set the LPP QoS request: a horizontal accuracy value of 19 and a 20
            // second response time. The limits below allow 20.3 s and 101.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // The measurement uses coarse time assistance, always sends the ETC reset, and takes a
            // single-shot report without sigma evaluation.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The allowed altitude range is 0 to 500 m, and the random location may be up to 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test53c;
            // A measurement passes against these limits: response within 20.3 s and horizontal
            // error within 101.3 m. Residual checks are off, with a minimum count of 0 and no
            // bounds. The sigma list holds two entries: 50 with 67 and 100 with 95.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.X2, 50, 67), new  SigmaXitem(XSigma.X2, 100, 95) },
                NumberOfIterations = 0,
            };

            // This call runs last and receives the finished LbsSettings, including both inserted
            // scenarios and all the measurement values above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
