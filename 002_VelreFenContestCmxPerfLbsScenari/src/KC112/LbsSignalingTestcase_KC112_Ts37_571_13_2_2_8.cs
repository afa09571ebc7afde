using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_8 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_8()
        {
            // The same id goes into the metadata and is also used to check whether the case is in
            // a release.
            Guid TestcaseId = new Guid("AF710ABA-6868-4D38-98C4-FEF432622AB0");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-8",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Fine time assistance EN-DC Fr1 CPlane",
                TestcaseId = TestcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(TestcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any cell scenario is set up.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            // EN-DC, always use 1 LTE and 1 NR cell, FR1 only
            var endc = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // the general bandwidth mapping is applied, but can be overruled for a single cell
            endc
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            endc
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D bandwidths and low/mid/high channel types are added only when R&D
            // availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase()) 
            {
                endc
                    .SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                endc
                    .SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Environmental Conditions
            _ = configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            _ = configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Ms || x == GnssPositioningMethod.MsBasedAndMsAssisted).Rnd.All();

            // Only the LPP protocol is offered, in both the normal and the R&D view.
            _ = configurator.EnumLoop<Technologies.Lbs.SignalingProtocolType>().Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp).Rnd.Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            var Settings = this.Settings;

            // The LTE cell is at index 0 and the NR cell at index 1, matching SetupLteCell(0) and
            // SetupNrCell(1) above.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            }; // array with set of 1 LTE and 1 NR Cell

            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Sixty seconds has to stay longer than the test scenario lasts,
                            // including the 20.3 s response time limit.
                            Timeout = TimeSpan.FromSeconds(60), // set to value greater then duration of test scenario
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };


            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new VelreFen.Contest.Technologies.Lbs.LocationSpherical(new CommonTypes.DoubleContest(0.0), new CommonTypes.DoubleContest(0.0), new CommonTypes.Length(0.0)),

                // default choice for EN-DC and 5GC/MT-LR cases
                SignalingTransport = Technologies.Lbs.SignalingTransportMethod.RRC,
                AngleFormat = VelreFen.Contest.Technologies.Lbs.PositionAngleFormat.DDD_DDDDDD,
            };


            // Some GNSS Parameters have to be configured explicitly as they should not be set according to default scenarios:

            // Sensitivity is only performed for EUTRA Performance Test Scenario #1 and #2
            // Configure Test Scenario #1 for Performance according to TS 37.571-1
            {
                // A writeable copy is taken so that the shared predefined scenario is left
                // unchanged by the edits below.
                var testScenarioGps = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
                var satellitesCollection = testScenarioGps.SatellitesCollection;
                // Every satellite is switched off first, so only the six satellites set below,
                // three GPS and three Galileo, are present at the sensitivity level.
                satellitesCollection.DeactivateAllSatellites();
                var svIdGps20 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 20);
                // Each simulated satellite gets the same power of -146 dBm; the power is set
                // before IsSimulated is switched on.
                satellitesCollection.SetSatellitePower(svIdGps20, -146.dBm());
                satellitesCollection[svIdGps20].IsSimulated = true; // simulate satellite
                var svIdGps28 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 28);
                satellitesCollection.SetSatellitePower(svIdGps28, -146.dBm());
                satellitesCollection[svIdGps28].IsSimulated = true; // simulate satellite
                var svIdGps32 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 32);
                satellitesCollection.SetSatellitePower(svIdGps32, -146.dBm());
                satellitesCollection[svIdGps32].IsSimulated = true; // simulate satellite
                var svIdGal05 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 5);
                satellitesCollection.SetSatellitePower(svIdGal05, -146.dBm());
                satellitesCollection[svIdGal05].IsSimulated = true; // simulate satellite
                var svIdGal11 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 11);
                satellitesCollection.SetSatellitePower(svIdGal11, -146.dBm());
                satellitesCollection[svIdGal11].IsSimulated = true; // simulate satellite
                var svIdGal18 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 18);
                satellitesCollection.SetSatellitePower(svIdGal18, -146.dBm());
                satellitesCollection[svIdGal18].IsSimulated = true; // simulate satellite

                // Index 0 holds scenario #1 and index 1 holds scenario #2; ActiveScenario and
                // GetTestScenario below rely on this order.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioGps);
            }

            // Configure Test Scenario #2 for Performance according to TS 37.571-1
            {
                // Scenario #2 uses a different set of satellites from scenario #1: GPS 1, 8 and 26
                // and Galileo 15, 26 and 30.
                var testScenarioGps = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
                var satellitesCollection = testScenarioGps.SatellitesCollection;
                satellitesCollection.DeactivateAllSatellites();
                var svIdGps01 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 1);
                satellitesCollection.SetSatellitePower(svIdGps01, -146.dBm());
                satellitesCollection[svIdGps01].IsSimulated = true; // simulate satellite
                var svIdGps08 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 8);
                satellitesCollection.SetSatellitePower(svIdGps08, -146.dBm());
                satellitesCollection[svIdGps08].IsSimulated = true; // simulate satellite
                var svIdGps26 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 26);
                satellitesCollection.SetSatellitePower(svIdGps26, -146.dBm());
                satellitesCollection[svIdGps26].IsSimulated = true; // simulate satellite
                var svIdGal15 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 15);
                satellitesCollection.SetSatellitePower(svIdGal15, -146.dBm());
                satellitesCollection[svIdGal15].IsSimulated = true; // simulate satellite
                var svIdGal26 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 26);
                satellitesCollection.SetSatellitePower(svIdGal26, -146.dBm());
                satellitesCollection[svIdGal26].IsSimulated = true; // simulate satellite
                var svIdGal30 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Galileo, 30);
                satellitesCollection.SetSatellitePower(svIdGal30, -146.dBm());
                satellitesCollection[svIdGal30].IsSimulated = true; // simulate satellite

                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioGps);
            }

            // Select active GNSS test scenario
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This reads the scenario at index 1, so it must follow the ActiveScenario assignment;
            // reading it earlier would take the start time from the wrong scenario.
            var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // For simulated scenarios the scenario date/time and the CMW system time is wrong to be used in 4ToD evaluation. 
            // Therefore we use valuesthat are computed from the scenario itself.

            // Enable GNSS testing for all UE tests
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            // Select test type (conformance test for subclause 7 of TS 37.571-5)
            Settings.LbsSettings.GnssSettings.TestType = VelreFen.Contest.Technologies.Lbs.GnssTestType.PkgForSubclause7;

            // The scenario date, time of day and CMW start time are taken from the active scenario
            // itself, not from the scenario date/time or the CMW system time, which are not usable
            // for 4ToD evaluation in simulated scenarios.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Time of day is the nominal start's GPS time of week modulo the seconds per day, so a
            // start at 200000 s into the week gives 200000 - 2*86400 = 27200 s, about 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % VelreFen.Contest.Technologies.Lbs.GnssTime.DaySeconds);
            // Zero places the scenario start at the origin of the CMW system time, which goes
            // together with the scenario-derived date and time of day above.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // Also refrence position is defined after selecting the active GNSS test scenario
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Default setting in 4TOD test cases
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            // Default setting for time Jump in 4TOD test cases
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);


            // The 4TOD value of 1.8 s is default for T5 UEs, but shall be adapted for legacy UEs
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // 550m
            // The LPP QoS response time of 20 s matches the 20 s base in ResponseTimeLimit below.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AverageTiming; // default
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the accuracy check uses the single HorizontalAccuracy
            // limit rather than the sigma list.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

          
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            // The location can be placed up to 3000 m from the reference position, at a height
            // between 0 and 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            // Available for MS-S LBS only
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subsec_7_5_1_5; // GNSS sensitivity

            // The limits go a little beyond the LPP QoS values: the response time limit is 20.3 s
            // against a 20 s QoS value, and the horizontal accuracy is 101.3 m.
            Settings.LbsbsLimitsSettings = new VelreFen.Contest.CmxPerf.Interfaces.ContestServices.LbsLimitsContainer()
            {
                // Since ResponseTimeLppQoSIe is used for assistance related commands begin with "RTT_assist", not for MT_LR when MS becomes a PRU and computes dataset
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // 20 s plus extra wait for DL/UL time slots
                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.3), // 67%: 70 m + cable loss offset of 30 m (set in test platform settings)
                MinimumNumberOfResiduals = 0, // set to zero since requirement given in LPP command
                MaximumResidual = null, // Not applicable 
                MinimumResidual = null, // Not applicable 

                SigmaLimitsHorizontalAccuracy = new List<Technologies.Lbs.SigmaXitem>()
                {
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Sigma67, 50, 67),
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Sigma67, 100, 95)
                },


                NumberOfIterations = 0,
            };

            // This is called last, after all the LBS settings above have been made.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
