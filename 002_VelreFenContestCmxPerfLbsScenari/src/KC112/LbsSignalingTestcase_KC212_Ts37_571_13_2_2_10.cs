/*
 * Defines one positioning signaling test case as metadata plus two configuration steps.
 * ConfigureTestplanEditor limits what a test plan can select: two cells in an EN-DC setup (LTE
 * cell 0, FR2-only NR cell 1), four environmental conditions, two GNSS positioning methods and NAS
 * as the protocol. InitializeSettings fills the shared Settings container with cell, network,
 * sub-test, GNSS scenario, measurement and limit values, and finally hands LbsSettings to a
 * default-initializing helper. Within InitializeSettings the order matters: both GNSS scenarios
 * are inserted before the active one is chosen, and the scenario date and time of day are read
 * from that active scenario.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using DoubleExtensions = VelreFen.Contest.CommonTypes.DoubleExtensions;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case whose behavior comes from the base class plus the three members below:
    /// metadata built in the constructor, the test-plan editor setup and the settings
    /// initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_10()
        {
            // This one Guid is both the TestcaseId and the key for ReleaseDefinition.IsInRelease,
            // so changing it changes the test's identity and its visibility at once.
            var id = new Guid("F16A7BDE-8A41-4402-BC61-087D5B41521A");
            // With SemVersionStyles.Strict, Parse throws if GitVersionInformation.SemVer is not a
            // well-formed semantic version, so metadata construction fails rather than storing an
            // invalid version.
            Metadata = new VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.TestMetadata
            {
                TestcaseNumber          = "13.2.2-10",
                TestcaseVersion         = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription     = "A-GPS & A-BDS Sensitivity Fine time assistance EN-DC Fr2 CPlane",
                TestcaseId              = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation    = Products.KC212,
                SpecificationData       = Specification.Specifications.Ts37_571_1,
                IsVisible               = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo             = new Scenario.TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: a null configurator throws ArgumentNullException before any cell
            // scenario is built.
            if(configurator == null)
            {
                throw new ArgumentNullException("configurator", @"configurator is null in ConfigureTestplanEditor");
            }

            // Creates a two-cell scenario with EN-DC. The cell indices used below, LTE at 0 and NR
            // at 1, refer to this scenario and are in the same order as the CellSettings array in
            // InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            
            cellScenario.SetupLteCell(0)
                        .SetBandwidthPerBand
                            (new LteBandwidthPerCellProvider());
            // The band filter keeps an NR band only if it is in NrBandExtensions.EnumValuesFr2 and
            // is not NrBand.None, so the NR cell can only be configured on FR2 bands.
            cellScenario.SetupNrCell(1)
                        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                        .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The Rnd options (all bandwidths, low/mid/high channel types) are added only when
            // GetRnDAvailabilityForTestCase returns true. Otherwise the cells keep only the
            // bandwidth providers set above.
            if(RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd
                            .EnableAllBandwidths()
                            .SetChannelTypeLowMidHigh()
                            .Nop();

                cellScenario.SetupNrCell(1).Rnd
                            .EnableAllBandwidths()
                            .SetChannelTypeLowMidHigh()
                            .Nop();
            }

            // Exactly four environmental conditions pass the filter: Nn, Ll, Ln and Lh. Every
            // other enum value is hidden from the test plan.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn ||
                                     x == EnvironmentalCondition.Ll ||
                                     x == EnvironmentalCondition.Ln ||
                                     x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Only the Msb and Msa positioning methods are offered, so each test plan entry runs
            // one of these two.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Msb ||
                                     x == GnssPositioningMethod.Msa)
                        .Rnd.All();
            
            // NAS is the only protocol that passes this filter, and the Rnd branch applies the
            // same filter.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Nas)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.Nas);
        }

        protected override void InitializeSettings()
        {
            // Every setting below is written through this local, which is assigned from Settings.
            LbsConformanceContainer conformanceContainer = Settings;

            // CellSettings
            conformanceContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise and a
                    // downlink power of -85 dBm. The array order (LTE first, then NR) matches the
                    // cell indices in ConfigureTestplanEditor.
                    PhysicalCellId         = 0,
                    DownlinkAntennaSystem  = AntennaSystem.Siso,
                    UplinkAntennaSystem    = AntennaSystem.Siso,
                    NoiseEnabled           = false,
                    DownlinkPower          = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings()
                {
                    PhysicalCellId         = 0,
                    DownlinkAntennaSystem  = AntennaSystem.Siso,
                    UplinkAntennaSystem    = AntennaSystem.Siso,
                    NoiseEnabled           = false,
                    DownlinkPower          = -DoubleExtensions.dBm(85)
                }
            };

            // Option3 deployment with EPS fallback disabled.
            conformanceContainer.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            
            // A single sub-test with a single time step lasting up to 60 seconds.
            conformanceContainer.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException during
                            // ToArray if either cell settings object cannot be cast. Any new cell
                            // type added to CellSettings must therefore be castable to
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = conformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude, longitude and altitude here is only an initial value.
            // ReferenceLocation is overwritten later from the first GNSS scenario's
            // DefaultReferencePosition.
            conformanceContainer.LbsSettings = new LbsSettingsContainer()
            {
                // Positioning Settings
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), Length.FromMeters(0)),
                SignalingTransport = SignalingTransportMethod.Rrc, // RRC or NAS signaling transport selection (TS 37.571-1 [41] chapter 4.2)
                AngleFormat = PositionAngleFormat.FractionalDegree,
            };

            #region Gnss Scenario
            // Define local scenarios from VST database
            var gnssScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10
                .CreateWriteableCopy();

            // The collection belongs to the writeable copy of the first scenario. All satellites
            // are deactivated first, so only the ones switched on below are simulated by this
            // code.
            SatelliteCollection satellitesGps1 = gnssScenario1.SatellitesCollection;

            // Simulate and adjust all Gps Sats
            satellitesGps1.DeactivateAllSatellites();

            // Three GPS satellites (IDs 20, 28, 32), each set to -146 dBm and marked as simulated.
            var gpsSatelliteIdList1 = new SpaceVehicleId[] { new SpaceVehicleId(GnssStandard.Gps, 20), 
                                                            new SpaceVehicleId(GnssStandard.Gps, 28), 
                                                            new SpaceVehicleId(GnssStandard.Gps, 32) };
            foreach (var gpsSatId in gpsSatelliteIdList1)
            {
                satellitesGps1.SetSatellitePower(gpsSatId, Power.FromdBm(-146));
                satellitesGps1[gpsSatId].IsSimulated = true;
            }


            // The three BeiDou satellites go into the same collection as the GPS ones, so this
            // scenario simulates six satellites in total.
            var beidouSatelliteIdList1 = new SpaceVehicleId[] { new SpaceVehicleId(GnssStandard.Beidou, 01), 
                                                            new SpaceVehicleId(GnssStandard.Beidou, 07), 
                                                            new SpaceVehicleId(GnssStandard.Beidou, 21) };

            // The first BeiDou satellite (ID 1) gets -141 dBm, 5 dB above the other five
            // satellites in this scenario, which stay at -146 dBm.
            satellitesGps1.SetSatellitePower(beidouSatelliteIdList1[0], Power.FromdBm(-141));
            satellitesGps1[beidouSatelliteIdList1[0]].IsSimulated = true;

            satellitesGps1.SetSatellitePower(beidouSatelliteIdList1[1], Power.FromdBm(-146));
            satellitesGps1[beidouSatelliteIdList1[1]].IsSimulated = true;

            satellitesGps1.SetSatellitePower(beidouSatelliteIdList1[2], Power.FromdBm(-146));
            satellitesGps1[beidouSatelliteIdList1[2]].IsSimulated = true;

            // The definitions made in this test script are applied on previously created Scenario
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);


            // Create Scenario for test step 4.5, 4.6, 4.7
            var gnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();

            // The second scenario follows the same pattern: deactivate all satellites, then enable
            // three GPS and three BeiDou satellites. Here every enabled satellite uses -146 dBm.
            SatelliteCollection satellitesGps2 = gnssScenario2.SatellitesCollection;

            // Simulate and adjust all Gps Sats
            satellitesGps2.DeactivateAllSatellites();

            // GPS satellites 1, 8 and 26 are set to -146 dBm.
            var gpsSatelliteIdList2 = new SpaceVehicleId[] { new SpaceVehicleId(GnssStandard.Gps, 01), 
                                                           new SpaceVehicleId(GnssStandard.Gps, 8),
                                                           new SpaceVehicleId(GnssStandard.Gps, 26)}; 
            foreach (var gpsSatId in gpsSatelliteIdList2)
            {
                satellitesGps2.SetSatellitePower(gpsSatId, Power.FromdBm(-146));
                satellitesGps2[gpsSatId].IsSimulated = true;
            }

            // BeiDou satellites 15, 25 and 27, each set individually to -146 dBm below.
            var beidouSatelliteIdList2 = new SpaceVehicleId[] { new SpaceVehicleId(GnssStandard.Beidou, 15), 
                                                           new SpaceVehicleId(GnssStandard.Beidou, 25),
                                                           new SpaceVehicleId(GnssStandard.Beidou, 27)};

            satellitesGps2.SetSatellitePower(beidouSatelliteIdList2[0], Power.FromdBm(-146));
            satellitesGps2[beidouSatelliteIdList2[0]].IsSimulated = true;

            satellitesGps2.SetSatellitePower(beidouSatelliteIdList2[1], Power.FromdBm(-146));
            satellitesGps2[beidouSatelliteIdList2[1]].IsSimulated = true;

            satellitesGps2.SetSatellitePower(beidouSatelliteIdList2[2], Power.FromdBm(-146));
            satellitesGps2[beidouSatelliteIdList2[2]].IsSimulated = true;


            // The definitions made in this test script are applied on previously created Scenario
            conformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 selects the second scenario. This only works because a scenario was inserted
            // at index 1 just above.
            conformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario read here supplies NominalStartTime for the date and time-of-day
            // settings.
            var scenario = conformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();

            // GNSS testing is turned on and runs in scenario-based mode.
            conformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            conformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.ScenarioBased;

            conformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day (86400 s). For example, a
            // time of week of 90000 s gives 90000 % 86400 = 3600 s, which is 01:00:00.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = 
                TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (60.0 * 60.0 * 24));
            
            // The CMW system time at scenario start is set to zero.
            conformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            
            // The reference location comes from scenario index 0, not from the active scenario
            // (index 1). It replaces the zero location set in the LbsSettingsContainer
            // initializer.
            conformanceContainer.LbsSettings.ReferenceLocation = conformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            #endregion
            
            // Response time and Horizontal Accuracy
            conformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // TimeJump4ToD is set to 120 s, next to MaximumOffset4ToD of 1800 ms.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS values sent are 19 for horizontal accuracy and 20 s for response time. The
            // pass/fail limits below use 101.3 m and 20.3 s.
            conformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            conformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Fine time assistance is used, as the test description states.
            conformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Fine;

            // The ETC reset is sent on every iteration, not only on some of them.
            conformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AllIterations;

            // Each iteration requests a single-shot position report.
            conformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            conformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false; /* no sigma evaluation for sensitivity */

            // The altitude range is 0 to 500 m, and the random location may be up to 3000 m from
            // the reference position.
            conformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            conformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            conformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            // Selects the 3GPP GNSS test case identifier Ts37_571_10.
            conformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_10;

            // Pass/Fail limits dependent on step 4.7
            conformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X50Horizontal, 50, 67.0),
                    new SigmaXitem(XSigma.X50Horizontal, 100, 95.0)
                },
                NumberOfIterations = 0
            };

            // Runs last, so it receives LbsSettings only after every field above is assigned. The
            // limits container assigned just before it sets NumberOfIterations to 0 and uses no
            // residual bounds.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceContainer.LbsSettings);
        }
    }
}
