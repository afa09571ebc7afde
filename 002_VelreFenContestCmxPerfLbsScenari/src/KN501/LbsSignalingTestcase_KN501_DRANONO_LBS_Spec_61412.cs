/*
 * Defines a GNSS multi-path signaling test that pairs one LTE cell and one NR cell in an EN-DC
 * deployment (Option 3). The constructor fixes the test case metadata. ConfigureTestplanEditor
 * limits the bands, bandwidths and loop values the test plan editor may offer. InitializeSettings
 * fills the shared Settings object in a fixed order: cells, network, one sub-test, LPP transport,
 * two GNSS scenarios with chosen GPS satellites, measurement settings and pass limits. It then
 * passes the LBS container to a default initializer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    using System;
    using System.Collections.Generic;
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
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61412 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61412()
        {
            // The same GUID sets TestcaseId and decides IsVisible through the release check, so
            // the two values cannot drift apart.
            Guid testcaseId = new Guid("29F2AA2B-CD91-4DB2-9B82-E85884B7D8EE");

            // The version is parsed strictly from the build's SemVer string, so a string that is
            // not strict semantic versioning makes construction throw. RadioAccessTechnologies
            // lists both technologies because the cell setup below uses one LTE cell and one NR
            // cell.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "61412",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.5-1 Multi-Path scenario",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Holds the object built in the constructor. The base class reads it through this
        /// override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // This guard fails early with a message that names this method, so the configurator is
            // never dereferenced when it is null.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Declares two cells, then sets up EN-DC on them. Index 0 is then set up as the LTE
            // cell and index 1 as the NR cell, the same order as the CellSettings array in
            // InitializeSettings.
            var cellScenarioConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // The LTE cell is held at 20 MHz, and the band filter lets only FDD band 66 through.
            cellScenarioConfigurator.SetupLteCell(0).
                SetBandwidth(ChannelBandwidth.MHz20).
                SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20).
                FilterBands(x => x == LteBand.Fdd66);
            // The NR cell is held at 20 MHz, and only band n71 passes the filter.
            cellScenarioConfigurator.SetupNrCell(1).
                SetBandwidth(NrChannelBandwidth.MHz20).
                SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20).
                FilterBands(x => x == NrBand.N71);

            // When R&D products are available, each cell also gets all bandwidths and low/mid/high
            // channel types. The band filters stay the same, so R&D runs still use only band 66
            // and n71.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd66);
                cellScenarioConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N71);
            }

            // The loop restrictions from here on run whatever the R&D check returned. In the
            // normal mode only the Nn environmental condition is offered, while the Rnd branch
            // opens every value of the enum.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Both normal and Rnd modes allow exactly two positioning methods: standalone GNSS and
            // UE-based OTDOA combined with GNSS.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.StandaloneGnssPositioning || x == GnssPositioningMethod.UeBasedOtdoaAndGnss)
                .Rnd.All();

            // EPC NAS is the only signaling protocol in both normal and Rnd modes.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.EpcNas)
                .Rnd.Filter(x => x == SignalingProtocolType.EpcNas);
        }

        /// <summary>
        /// Steps must keep this order. The time step copies CellSettings, so the cells must exist
        /// first. The LbsSettings container must be created before its GnssSettings and
        /// MeasurementSettings are written.
        /// </summary>
        protected override void InitializeSettings()
        {
            var lbsSettings = Settings;

            // Array order matters: LTE at index 0 and NR at index 1, matching the cell indices
            // used in ConfigureTestplanEditor. Both cells use SISO, no noise and -85 dBm downlink
            // power.
            lbsSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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
                    DownlinkPower = -85.0.dBm()
                },
            };

            // Option 3 sets the EN-DC architecture that SetupEnDc requests in the test plan
            // editor. EPS fallback is disabled.
            lbsSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            lbsSettings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // There is a single time step with a 60 s timeout.
                            // Cast<TimeStepCellSettings>() needs every cell settings object to be
                            // a TimeStepCellSettings at runtime; otherwise ToArray throws an
                            // InvalidCastException.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                }
            };

            // The zero reference location here is a starting value only; it is replaced further
            // down by scenario 0's default reference position.
            lbsSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Changes are made to the copy returned by CreateWriteableCopy, which is then inserted
            // at index 0. DeactivateAllSatellites runs first, so only the GPS satellites listed
            // below are active: 1, 17, 19, 23 and 28, each at -130.
            IGnssTestScenario eutraPerformanceTestScenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesScenario1 = eutraPerformanceTestScenario1.SatellitesCollection;
            satellitesScenario1.DeactivateAllSatellites();
            SpaceVehicleId tempSvId1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesScenario1.SetSatellitePower(tempSvId1, new PowerLog(-130));
            satellitesScenario1[tempSvId1].IsSimulated = true;
            SpaceVehicleId tempSvId17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesScenario1.SetSatellitePower(tempSvId17, new PowerLog(-130));
            satellitesScenario1[tempSvId17].IsSimulated = true;
            SpaceVehicleId tempSvId19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellitesScenario1.SetSatellitePower(tempSvId19, new PowerLog(-130));
            satellitesScenario1[tempSvId19].IsSimulated = true;
            // Satellites 19, 23 and 28 also carry a multi-path copy at -136.2, which is 6.2 below
            // the direct -130 signal, with time shift 0.5 and a Doppler shift of -0.1 Hz.
            satellitesScenario1[tempSvId19].MultipathEnabled = true;
            satellitesScenario1[tempSvId19].MultipathPower = new PowerLog(-136.2);
            satellitesScenario1[tempSvId19].MultipathTimeShift = 0.5;
            satellitesScenario1[tempSvId19].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId tempSvId23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellitesScenario1.SetSatellitePower(tempSvId23, new PowerLog(-130));
            satellitesScenario1[tempSvId23].IsSimulated = true;
            satellitesScenario1[tempSvId23].MultipathEnabled = true;
            satellitesScenario1[tempSvId23].MultipathPower = new PowerLog(-136.2);
            satellitesScenario1[tempSvId23].MultipathTimeShift = 0.5;
            satellitesScenario1[tempSvId23].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId tempSvId28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesScenario1.SetSatellitePower(tempSvId28, new PowerLog(-130));
            satellitesScenario1[tempSvId28].IsSimulated = true;
            satellitesScenario1[tempSvId28].MultipathEnabled = true;
            satellitesScenario1[tempSvId28].MultipathPower = new PowerLog(-136.2);
            satellitesScenario1[tempSvId28].MultipathTimeShift = 0.5;
            satellitesScenario1[tempSvId28].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenario1);

            // The second scenario is built the same way and inserted at index 1, with GPS
            // satellites 1, 7, 8, 17 and 27. Multi-path is set on 8, 17 and 27. The _2 suffixes
            // are needed because C# does not allow a local name to be declared twice in one scope.
            IGnssTestScenario eutraPerformanceTestScenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesScenario2 = eutraPerformanceTestScenario2.SatellitesCollection;
            satellitesScenario2.DeactivateAllSatellites();
            SpaceVehicleId tempSvId1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesScenario2.SetSatellitePower(tempSvId1_2, new PowerLog(-130));
            satellitesScenario2[tempSvId1_2].IsSimulated = true;
            SpaceVehicleId tempSvId7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesScenario2.SetSatellitePower(tempSvId7, new PowerLog(-130));
            satellitesScenario2[tempSvId7].IsSimulated = true;
            SpaceVehicleId tempSvId8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesScenario2.SetSatellitePower(tempSvId8, new PowerLog(-130));
            satellitesScenario2[tempSvId8].IsSimulated = true;
            satellitesScenario2[tempSvId8].MultipathEnabled = true;
            satellitesScenario2[tempSvId8].MultipathPower = new PowerLog(-136.2);
            satellitesScenario2[tempSvId8].MultipathTimeShift = 0.5;
            satellitesScenario2[tempSvId8].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId tempSvId17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesScenario2.SetSatellitePower(tempSvId17_2, new PowerLog(-130));
            satellitesScenario2[tempSvId17_2].IsSimulated = true;
            satellitesScenario2[tempSvId17_2].MultipathEnabled = true;
            satellitesScenario2[tempSvId17_2].MultipathPower = new PowerLog(-136.2);
            satellitesScenario2[tempSvId17_2].MultipathTimeShift = 0.5;
            satellitesScenario2[tempSvId17_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            SpaceVehicleId tempSvId27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesScenario2.SetSatellitePower(tempSvId27, new PowerLog(-130));
            satellitesScenario2[tempSvId27].IsSimulated = true;
            satellitesScenario2[tempSvId27].MultipathEnabled = true;
            satellitesScenario2[tempSvId27].MultipathPower = new PowerLog(-136.2);
            satellitesScenario2[tempSvId27].MultipathTimeShift = 0.5;
            satellitesScenario2[tempSvId27].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario2);

            // ActiveScenario 1 selects the scenario inserted at index 1. Its nominal start time
            // then drives the measurement times below.
            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario testScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();
            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.LpStatic;

            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // The GPS time of week is reduced to the second of the day by taking modulo 86400. For
            // example, 90000 s gives 3600 s, which is 01:00.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario index 0, not from the active scenario.
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The LPP QoS response time of 20 s sits 0.3 s under the 20.3 s ResponseTimeLimit set
            // in the limits below.
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Short;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NewScenarioStart;

            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Simulated positions stay between 0 and 500 m above sea level and at most 3000 m from
            // the reference position.
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformance;

            // Pass limits: the response must arrive within 20.3 s and the horizontal error must
            // stay within 101.3 m. The null residual bounds and a minimum residual count of zero
            // put no constraint on residuals.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.OneSigma, 50.0, 67.0), new SigmaXitem(XSigma.OneSigma, 100, 95.0) },
                NumberOfIterations = 0,
            };

            // This runs last, over the fully populated LBS settings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
