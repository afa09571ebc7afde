/*
 * Defines one GNSS location-based-services signaling test case, run over an EN-DC setup with one
 * LTE cell and one FR1 NR cell. The constructor fixes the metadata. ConfigureTestplanEditor limits
 * which cells, bands, environmental conditions, positioning methods and protocols the test plan
 * may offer. InitializeSettings fills the shared Settings object in a set order: cells, network,
 * sub-test steps that reuse the cells, two GNSS satellite scenarios, measurement settings taken
 * from the active scenario, and pass/fail limits. It finishes by handing LbsSettings to the
 * container support helper.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using Semver;/// <summary>
                 /// 
                 /// Testcase id: TS 37.571 Section 13.2.1.10
                 /// 
                 /// Test Scenario 1 (S1): one predefined location, no dynamic
                 /// movement.
                 /// 
                 /// A–GPS or A–BDS  sensitivity/Coarse time assistance test 
                 /// EN–DC/FR1/Control plane, Accuracy based response.
                 /// Specific message contents C-3
                 /// NOTE:  LCS  capability  handling  is  verified by  a  
                 /// separate test  case automatically included  into  each test  
                 /// case.
                 /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_10() : base()
        {
            // The same GUID serves as the metadata TestcaseId and as the key for the
            // release-visibility lookup, so changing it changes both.
            var testcaseId = new Guid("7B19151B-CC56-445D-B6BA-0FDDD5C5A421");

            // Metadata is assigned in the constructor, so every instance carries it before any
            // other member is called. RuntimeInfo gets two TimeSpans of 40 and 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-10",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(new TimeSpan(0, 40, 0), new TimeSpan(0, 5, 0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configure testplan editor
        /// </summary>
        /// <param name="configurator">ITestplanEditorConfigurator</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every following step dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The chained result is kept so that both the LTE and NR cells below are configured on
            // the same EN-DC carrier setup.
            var mcCarrierSetup = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // Cell index 0 gets LTE bandwidths; the discard shows that the fluent return value is
            // not needed.
            _ = mcCarrierSetup.SetupLteCell(0)
                                          .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The filter keeps only bands in the FR1 enumeration and drops NrBand.None, so the
            // placeholder value is never offered even if the FR1 list contains it.
            _ = mcCarrierSetup.SetupNrCell(1)
                                          .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                          .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The Rnd extensions are applied only when this availability check returns true;
            // otherwise the cells keep only the restrictions set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Nop ends the fluent chain without further changes.
                mcCarrierSetup.SetupLteCell(0).Rnd
                              .EnableAllBandwidths()
                              .SetChannelTypeLowMidHigh()
                              .Nop();

                mcCarrierSetup.SetupNrCell(1).Rnd
                              .EnableAllBandwidths()
                              .SetChannelTypeLowMidHigh()
                              .Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh stay selectable, and Rnd.All
            // enables every value that is left.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter((x) => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only the Ab and As positioning methods stay selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ab || x == GnssPositioningMethod.As)
                .Rnd.All();

            // Ltpp is the only signaling protocol, both in the normal loop and in the Rnd loop.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Ltpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Ltpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // The LTE entry sits at index 0 and the NR entry at index 1, matching the cell indices
            // used in ConfigureTestplanEditor. Both cells use PCI 0 and -85 dBm downlink with
            // noise off.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    //// Table 13.2.1-10.3.1-1: Serving cell common physical layer settings
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    //// Table 13.2.1-10.3.1-2: Serving cell common physical layer settings
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
            };

            // Option3 is the EN-DC deployment that matches the LTE plus NR cell pair above.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Must come after CellSettings is assigned, since the time step reads that array.
            this.Settings.SubTests = new[]
            {
                //// Table 13.2.1-10.7.1.2-2
                new SubTestContainer()
                {
                    // There is a single sub-test with one 60-second time step.
                    // Cast<TimeStepCellSettings>() throws InvalidCastException during ToArray if
                    // any cell settings object is not of that type.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Figure 13.2.1-10.7.1.2-1
                            Timeout = TimeSpan.FromSeconds(60),

                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            //// Table 13.2.1-10.3.2-1: LBS Server function parameters
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Control,
                AngleFormat = PositionAngleFormat.Degree
            };

            //// Table 13.2.1-10.3.2-1: Scenario parameters for scenario S1
            var gnssEutraTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10
                                                                                .CreateWriteableCopy();

            // The same pattern repeats for each satellite: all satellites are deactivated first,
            // then each listed one gets its power and IsSimulated = true. In the shown code that
            // leaves only GPS 20, 28 and 32 and BeiDou 1, 7 and 21 simulated in this scenario.
            var satellitesEutraTestScenario1 = gnssEutraTestScenario1.SatellitesCollection;
            satellitesEutraTestScenario1.DeactivateAllSatellites();
            var gpsSpaceVehicleIdEutraSatellite20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesEutraTestScenario1.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite20, new PowerLog(-141));
            satellitesEutraTestScenario1[gpsSpaceVehicleIdEutraSatellite20].IsSimulated = true;

            var gpsSpaceVehicleIdEutraSatellite28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesEutraTestScenario1.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite28, new PowerLog(-146));
            satellitesEutraTestScenario1[gpsSpaceVehicleIdEutraSatellite28].IsSimulated = true;

            var gpsSpaceVehicleIdEutraSatellite32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesEutraTestScenario1.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite32, new PowerLog(-146));
            satellitesEutraTestScenario1[gpsSpaceVehicleIdEutraSatellite32].IsSimulated = true;

            //// Table 13.2.1-10.3.2-3: Electromagnetic environment
            var beidouSpaceVehicleIdEutraSatellite01 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            // BeiDou satellites are added to the same collection as the GPS ones, so scenario S1
            // mixes both constellations.
            satellitesEutraTestScenario1.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite01, new PowerLog(-139));
            satellitesEutraTestScenario1[beidouSpaceVehicleIdEutraSatellite01].IsSimulated = true;

            var beidouSpaceVehicleIdEutraSatellite07 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satellitesEutraTestScenario1.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite07, new PowerLog(-144));
            satellitesEutraTestScenario1[beidouSpaceVehicleIdEutraSatellite07].IsSimulated = true;

            var beidouSpaceVehicleIdEutraSatellite21 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satellitesEutraTestScenario1.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite21, new PowerLog(-144));
            satellitesEutraTestScenario1[beidouSpaceVehicleIdEutraSatellite21].IsSimulated = true;

            // S1 is inserted at index 0 of the scenario list, so the later GetTestScenario(0)
            // returns this copy.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssEutraTestScenario1);

            //// Table 13.2.1-10.3.2-4: Scenario parameters for scenario S2
            var gnssEutraTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10
                                                                                .CreateWriteableCopy();

            // S2 starts from its own writeable copy, so deactivating satellites here does not
            // touch S1. After this step only GPS 1, 8 and 26 and BeiDou 15, 25 and 27 remain
            // simulated.
            var satellitesEutraTestScenario2 = gnssEutraTestScenario2.SatellitesCollection;
            satellitesEutraTestScenario2.DeactivateAllSatellites();

            var gpsSpaceVehicleIdEutraSatellite01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesEutraTestScenario2.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite01, new PowerLog(-141));
            satellitesEutraTestScenario2[gpsSpaceVehicleIdEutraSatellite01].IsSimulated = true;

            var gpsSpaceVehicleIdEutraSatellite08 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesEutraTestScenario2.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite08, new PowerLog(-146));
            satellitesEutraTestScenario2[gpsSpaceVehicleIdEutraSatellite08].IsSimulated = true;

            var gpsSpaceVehicleIdEutraSatellite26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesEutraTestScenario2.SetSatellitePower(gpsSpaceVehicleIdEutraSatellite26, new PowerLog(-146));
            satellitesEutraTestScenario2[gpsSpaceVehicleIdEutraSatellite26].IsSimulated = true;

            var beidouSpaceVehicleIdEutraSatellite15 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            satellitesEutraTestScenario2.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite15, new PowerLog(-144));
            satellitesEutraTestScenario2[beidouSpaceVehicleIdEutraSatellite15].IsSimulated = true;

            var beidouSpaceVehicleIdEutraSatellite25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellitesEutraTestScenario2.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite25, new PowerLog(-144));
            satellitesEutraTestScenario2[beidouSpaceVehicleIdEutraSatellite25].IsSimulated = true;

            var beidouSpaceVehicleIdEutraSatellite27 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellitesEutraTestScenario2.SetSatellitePower(beidouSpaceVehicleIdEutraSatellite27, new PowerLog(-144));
            satellitesEutraTestScenario2[beidouSpaceVehicleIdEutraSatellite27].IsSimulated = true;

            // Inserted after index 0 is filled, so S2 lands at index 1.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssEutraTestScenario2);

            // Index 1 selects S2 as the active scenario.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must follow the ActiveScenario assignment; read here, testScenario is S2, and its
            // start time drives the date and time settings below.
            var testScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            //// Table 13.2.1-10.3.2-2: GNSS-positioning settings
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            // The test type is fixed to Exact3Gpp for this case.
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Exact3Gpp;

            //// Table 13.2.1-10.3.2-2: Simulation settings: Date/time
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // The time of day is the GPS time of week reduced to one day. For example, 200000 s %
            // 86400 = 26800 s, which is 07:26:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400 /*seconds per day*/);
            // The scenario start time for the CMW system is set to 0.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            //// Table 13.2.1-10.3.2-2: TAE
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // The time-of-day offset bound is 1.8 s and the jump is 120 s, both given as TimeSpans
            // so that their units are fixed.
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The QoS values sent in the LPP request are a horizontal-accuracy field value of 19
            // and a response time of 20 s.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time pairs with the 20.3 s ResponseTimeLimit below, which leaves
            // 0.3 s of margin over the requested response time.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance uses GPS time, and an ETC reset is sent on every second fix.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            // Every2ndFix sets how often the ETC reset is sent during the run.
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every2ndFix;

            //// Testcase accuracy based response
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            //// Testcase evaluation
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The allowed altitude band runs from 0 m to 500 m.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // The upper altitude bound is 500 m, matching the band set on the previous line.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            // Random test locations stay within 3000 m of the reference position.
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Selects the accuracy and response-time evaluation variant for the 3GPP test case.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AccuracyResponseTimeAccuracyMobile;

            //// Table 13.2.1-10.4.2-1: LBS GNSS-Position errors to be compared with requirement
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.LessThanEqual, 50, 67),
                    new SigmaXitem(XSigma.LessThanEqual, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Called last, once LbsSettings holds every value set above.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
