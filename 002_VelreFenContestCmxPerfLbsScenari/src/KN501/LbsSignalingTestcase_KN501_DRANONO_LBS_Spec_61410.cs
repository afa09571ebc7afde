/*
 * Defines a GNSS positioning signaling test case whose metadata is fixed in the constructor and
 * whose editor options and default settings describe the same two-cell layout.
 * ConfigureTestplanEditor declares cell 0 as LTE band 66 and cell 1 as NR band n71 in an EN-DC
 * scenario, then restricts the measurement loops to one environmental condition, two positioning
 * methods and one signaling protocol. InitializeSettings builds the matching cell array in the
 * same LTE-then-NR order and reuses it for the single time step. It also loads two predefined GNSS
 * scenarios, each reduced to eight simulated GPS satellites, makes the second one active, and
 * derives the measurement start time from it. It sets the pass limits and hands the finished
 * LbsSettings to LbsContainerGnssSupport as its last step.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    ///     LbsSignalingTestcase_KN501_DRANONO
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61410 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61410" /> class.
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61410()
        {
            // The same identifier feeds both TestcaseId and the release visibility check, so
            // changing it in one place changes both.
            var testcaseId = new Guid("DFF8AE8A-D242-4A89-8934-B1032E25DFCC");
            // With the Strict style, SemVersion.Parse throws if the build-generated version string
            // is not strict semantic versioning, so construction fails instead of producing a
            // default version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "61410",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.3-1 Nominal Accuracy",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        ///     Gets or sets the testcase information.
        /// </summary>
        /// <value>
        ///     The testcase metadata.
        /// </value>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        ///     Configure the information available within the Testplan Editor.
        /// </summary>
        /// <param name="configurator">Configurator for the Testplan Editor.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested, and the index used for each SetupLteCell and SetupNrCell
            // call below must match that cell's position in the CellSettings array built by
            // InitializeSettings.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc testplan = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The band filter leaves only Fdd66 selectable for the LTE cell, at a fixed 20 MHz
            // bandwidth.
            testplan.SetupLteCell(0).SetBandwidth(ChannelBandwidth.MHz20).SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20).FilterBands(x => x == LteBand.Fdd66);

            testplan.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz20).SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20).FilterBands(x => x == NrBand.N71);

            // In R&D mode all bandwidths and low, mid and high channels become selectable, but the
            // same single-band filters are applied again, so the band choice does not widen.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                testplan.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd66);
                testplan.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N71);
            }

            // Measurements/ Sub tests
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Only the MS-assisted and MS-based methods remain in the loop, so the test plan
            // iterates over at most these two.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // The same filter is applied on both the normal and the R&D path, so LppAndQz1 is the
            // only protocol either way.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppAndQz1)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LppAndQz1);
        }

        /// <summary>
        ///     Setup the settings that need to be adjusted when this testcase is opened at the first time or opened without any
        ///     loaded file.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Every assignment below goes through this local reference to the shared Settings
            // container.
            LbsConformanceContainer settings = Settings;
            // The array order is significant: the LTE cell is index 0 and the NR cell is index 1,
            // matching ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in both
            // directions, no noise and -85 dBm downlink power.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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
                }
            };

            // Deployment Option 3 fits the EN-DC cell pair set up above, and EPS fallback stays
            // off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // The single subtest has a single 60 second time step.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // LINQ Cast throws InvalidCastException if any element cannot be cast,
                            // so every entry in CellSettings must be usable as a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero reference location is only an initial value; it is overwritten further down
            // with the default reference position of the scenario at index 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.DegreeMinutesSeconds
            };

            // The predefined scenario is viewed through IReadOnly, and the result of
            // CreateWriteableCopy is the object edited and inserted below.
            var satTestpoint1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            SatelliteCollection satsTestpoint1 = satTestpoint1.SatellitesCollection;
            // Every satellite is deactivated first, so only the eight GPS PRNs set below (1, 4,
            // 11, 17, 19, 20, 23, 28) end up powered at -130 and flagged as simulated.
            satsTestpoint1.DeactivateAllSatellites();
            SpaceVehicleId prn = new SpaceVehicleId(GnssStandard.Gps, 1);
            satsTestpoint1.SetSatellitePower(prn, new PowerLog(-130));
            satsTestpoint1[prn].IsSimulated = true;
            SpaceVehicleId prn2 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satsTestpoint1.SetSatellitePower(prn2, new PowerLog(-130));
            satsTestpoint1[prn2].IsSimulated = true;
            SpaceVehicleId prn3 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satsTestpoint1.SetSatellitePower(prn3, new PowerLog(-130));
            satsTestpoint1[prn3].IsSimulated = true;
            SpaceVehicleId prn4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satsTestpoint1.SetSatellitePower(prn4, new PowerLog(-130));
            satsTestpoint1[prn4].IsSimulated = true;
            SpaceVehicleId prn5 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satsTestpoint1.SetSatellitePower(prn5, new PowerLog(-130));
            satsTestpoint1[prn5].IsSimulated = true;
            SpaceVehicleId prn6 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satsTestpoint1.SetSatellitePower(prn6, new PowerLog(-130));
            satsTestpoint1[prn6].IsSimulated = true;
            SpaceVehicleId prn7 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satsTestpoint1.SetSatellitePower(prn7, new PowerLog(-130));
            satsTestpoint1[prn7].IsSimulated = true;
            SpaceVehicleId prn8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satsTestpoint1.SetSatellitePower(prn8, new PowerLog(-130));
            satsTestpoint1[prn8].IsSimulated = true;
            // This first scenario goes in at index 0, which is also the source of the reference
            // location.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, satTestpoint1);

            var satTestpoint2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
            SatelliteCollection satsTestpoint2 = satTestpoint2.SatellitesCollection;
            // The second scenario is cleared the same way and then gets a different set of eight
            // GPS PRNs: 1, 7, 8, 15, 17, 26, 27 and 28.
            satsTestpoint2.DeactivateAllSatellites();
            SpaceVehicleId prnb = new SpaceVehicleId(GnssStandard.Gps, 1);
            satsTestpoint2.SetSatellitePower(prnb, new PowerLog(-130));
            satsTestpoint2[prnb].IsSimulated = true;
            SpaceVehicleId prnb2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satsTestpoint2.SetSatellitePower(prnb2, new PowerLog(-130));
            satsTestpoint2[prnb2].IsSimulated = true;
            SpaceVehicleId prnb3 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satsTestpoint2.SetSatellitePower(prnb3, new PowerLog(-130));
            satsTestpoint2[prnb3].IsSimulated = true;
            SpaceVehicleId prnb4 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satsTestpoint2.SetSatellitePower(prnb4, new PowerLog(-130));
            satsTestpoint2[prnb4].IsSimulated = true;
            SpaceVehicleId prnb5 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satsTestpoint2.SetSatellitePower(prnb5, new PowerLog(-130));
            satsTestpoint2[prnb5].IsSimulated = true;
            SpaceVehicleId prnb6 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satsTestpoint2.SetSatellitePower(prnb6, new PowerLog(-130));
            satsTestpoint2[prnb6].IsSimulated = true;
            SpaceVehicleId prnb7 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satsTestpoint2.SetSatellitePower(prnb7, new PowerLog(-130));
            satsTestpoint2[prnb7].IsSimulated = true;
            SpaceVehicleId prnb8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satsTestpoint2.SetSatellitePower(prnb8, new PowerLog(-130));
            satsTestpoint2[prnb8].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, satTestpoint2);

            // Index 1 selects the second inserted scenario, so actScen and the timing values
            // derived from it come from that scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario actScen = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Simulated3Gpp;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = actScen.NominalStartTime;
            // Taking the GPS time of week modulo the 86400 seconds in a day gives the time of day.
            // For example, a time of week of 200000 s gives 200000 % 86400 = 27200 s, which is
            // 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(actScen.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position comes from scenario index 0, not from the active scenario at
            // index 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The allowed time-of-day offset is 1.8 s, and the time jump is 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The requested LPP QoS is 10 for horizontal accuracy and a 20 s response time; the
            // response-time limit set below is 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.PeriodicContinuous;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceForEachMeasurement;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, even though sigma limit items are filled in
            // the limits container below.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range is 0 to 500 m, and random positions may lie up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Testcase3Using16SimulatedSats;

            // Pass limits are a 20.3 s response time and 31.3 m horizontal accuracy. The residual
            // checks are neutralised by a minimum count of 0 and null bounds.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0),
                },
                NumberOfIterations = 0
            };

            // This call comes last so that it works on the LbsSettings object after every field
            // above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
