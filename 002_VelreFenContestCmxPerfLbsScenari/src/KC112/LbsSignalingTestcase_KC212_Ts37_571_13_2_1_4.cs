///This is generated file from MRT.Cli (MRT tool version 16.3.0.167 release/build/16.3.0)
//// Generator template version: 2.6
using System;
using System.Collections.Generic;
using Semver;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Testcase class for A-GPS &amp; Modernized Gps Sensitivity Coarse time assistance EN-DC Fr2 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_4 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_4()
        {
            // The same GUID serves as the TestcaseId and as the key that
            // ReleaseDefinition.IsInRelease checks to set IsVisible, so changing it changes both
            // the identity and the visibility of the test case.
            var guid = new System.Guid("E86E5BDE-D69C-4C6B-9FAE-83F54E78B790");
            // The version is parsed with SemVersionStyles.Strict, so a malformed
            // GitVersionInformation.SemVer makes the constructor throw. The RuntimeInfo is built
            // from two spans, 40 and 5 minutes.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #region ITestcase Members
        /// <summary>
        /// Holds the metadata the constructor assigns. The public setter lets callers replace it
        /// afterwards.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        #endregion

        #region Testcase Members
        /// <summary>
        /// Describes which loop dimensions the test plan editor offers: the cell and band layout,
        /// the environmental conditions, the positioning methods and the signaling protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any setup call is made on it.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are declared as one EN-DC pair. Cell index 0 is the LTE anchor and index 1
            // is the NR cell, the same order as the CellSettings array built in
            // InitializeSettings.
            var cellScenarioNrLte = configurator.SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cellScenarioNrLte.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell's band list keeps only FR2 bands. NrBand.None is removed explicitly in
            // case the FR2 set contains it.
            cellScenarioNrLte.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D options apply only when the provider reports R&D availability for this test
            // case. Otherwise only the normal filters above take effect.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // With R&D enabled, each cell offers every bandwidth and low, mid and high channel
                // types.
                cellScenarioNrLte.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenarioNrLte.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The normal loop keeps four environmental conditions (Nn, Ll, Ln, Lh). Rnd.All()
            // opens every value of the enum to the R&D loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // UE-based and UE-assisted are the two positioning methods in the normal loop. The R&D
            // loop again gets all values.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UEBased || x == GnssPositioningMethod.UEAssisted).Rnd.All();

            // LPP is the only signaling protocol, in the normal filter and in the R&D filter
            // alike.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }
        #endregion

        #region private  

        /// <summary>
        /// Builds the whole run configuration on base.Settings: the two cells, the network option,
        /// one timed step, two GNSS scenarios, the assistance and environment values, and the pass
        /// limits. The helper at the end receives the filled LBS container.
        /// </summary>
        protected override void InitializeSettings()
        {
            /////////////////////////////////////////////////////////////////////////////////////
            // Configuration lbsconfig for Conformance Test
            var settings = base.Settings;
            // The array order must match the editor's cell indices: LTE first, NR second. Both
            // cells use SISO, no noise and -85 dBm downlink power.
            settings.CellSettings = new ICellSettingsCommon[]
                        {
                            new LteCellSettings()
                            {
                                // Both cells use physical cell id 0. They are different RATs in
                                // separate objects.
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
                                DownlinkPower = -85.0.dBm(),
                            },
                };

            // Option3 is the EN-DC deployment that matches the LTE-plus-NR cell pair. EPS fallback
            // is turned off.
            settings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };
            // One sub-test with a single time step.
            settings.SubTests =
                [
                    new()
                    {
                      // The step's cells come from casting every CellSettings entry to
                      // TimeStepCellSettings. LINQ Cast throws InvalidCastException if any entry
                      // is not of that type.
                      TimeSteps =
                      [
                        new()
                        {
                            // The single time step is limited to 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                      ],
                    }
                ];

            // LBS/GNSS settings
            settings.LbsSettings = new LbsSettingsContainer
                {
                    ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0.0)),
                    SignalingTransport = SignalingTransportMethod.CMWDeviceActions,
                    AngleFormat = PositionAngleFormat.Double,
                };

            // Works on the object returned by CreateWriteableCopy of the predefined scenario, so
            // the edits below go to that returned instance.
            IGnssTestScenario gnssPerformanceScenario1 = (IGnssTestScenario)(GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy());
            var sv_scene_1 = gnssPerformanceScenario1.SatellitesCollection; //SimulatedEvaluatedSVs[0]:1 [1]:11 [2]:17 [3]:19 [4]:23 [5]:28
            // Every satellite is switched off first, so only the six set up next are simulated.
            sv_scene_1.DeactivateAllSatellites();
            // The first satellite gets -141.0, which is 5 dB above the -146.0 given to the other
            // five.
            SpaceVehicleId sv1_scene0 = new SpaceVehicleId(GnssStandard.Gps, 1); sv_scene_1.SetSatellitePower(sv1_scene0, -141.0); sv_scene_1[sv1_scene0].IsSimulated = true;// Count 0
            SpaceVehicleId sv11_scene0 = new SpaceVehicleId(GnssStandard.Gps, 11); sv_scene_1.SetSatellitePower(sv11_scene0, -146.0); sv_scene_1[sv11_scene0].IsSimulated = true;// Count 1
            SpaceVehicleId sv17_scene0 = new SpaceVehicleId(GnssStandard.Gps, 17); sv_scene_1.SetSatellitePower(sv17_scene0, -146.0); sv_scene_1[sv17_scene0].IsSimulated = true;// Count 2
            SpaceVehicleId sv19_scene0 = new SpaceVehicleId(GnssStandard.Gps, 19); sv_scene_1.SetSatellitePower(sv19_scene0, -146.0); sv_scene_1[sv19_scene0].IsSimulated = true;// Count 3
            SpaceVehicleId sv23_scene0 = new SpaceVehicleId(GnssStandard.Gps, 23); sv_scene_1.SetSatellitePower(sv23_scene0, -146.0); sv_scene_1[sv23_scene0].IsSimulated = true;// Count 4
            SpaceVehicleId sv28_scene0 = new SpaceVehicleId(GnssStandard.Gps, 28); sv_scene_1.SetSatellitePower(sv28_scene0, -146.0); sv_scene_1[sv28_scene0].IsSimulated = true;// Count 5
            // This scenario goes in at index 0 of the GNSS scenario list.
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssPerformanceScenario1);

            // The second scenario follows the same pattern with a different satellite set. It also
            // uses one satellite at -141.0 and five at -146.0.
            IGnssTestScenario gnssPerformanceScenario2 = (IGnssTestScenario)(GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy());
            var sv_scene_2 = gnssPerformanceScenario2.SatellitesCollection; //SimulatedEvaluatedSVs[0]:1 [1]:7 [2]:8 [3]:17 [4]:27 [5]:28
            sv_scene_2.DeactivateAllSatellites();
            SpaceVehicleId sv1_scene1 = new SpaceVehicleId(GnssStandard.Gps, 1); sv_scene_2.SetSatellitePower(sv1_scene1, -141.0); sv_scene_2[sv1_scene1].IsSimulated = true;// Count 0
            SpaceVehicleId sv7_scene1 = new SpaceVehicleId(GnssStandard.Gps, 7); sv_scene_2.SetSatellitePower(sv7_scene1, -146.0); sv_scene_2[sv7_scene1].IsSimulated = true;// Count 1
            SpaceVehicleId sv8_scene1 = new SpaceVehicleId(GnssStandard.Gps, 8); sv_scene_2.SetSatellitePower(sv8_scene1, -146.0); sv_scene_2[sv8_scene1].IsSimulated = true;// Count 2
            SpaceVehicleId sv17_scene1 = new SpaceVehicleId(GnssStandard.Gps, 17); sv_scene_2.SetSatellitePower(sv17_scene1, -146.0); sv_scene_2[sv17_scene1].IsSimulated = true;// Count 3
            SpaceVehicleId sv27_scene1 = new SpaceVehicleId(GnssStandard.Gps, 27); sv_scene_2.SetSatellitePower(sv27_scene1, -146.0); sv_scene_2[sv27_scene1].IsSimulated = true;// Count 4
            SpaceVehicleId sv28_scene1 = new SpaceVehicleId(GnssStandard.Gps, 28); sv_scene_2.SetSatellitePower(sv28_scene1, -146.0); sv_scene_2[sv28_scene1].IsSimulated = true;// Count 5
            // Inserted at index 1, directly after the first scenario.
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssPerformanceScenario2);

            // Index 1 selects the second scenario inserted above. This affects the start time read
            // on the next lines.
            base.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must come after ActiveScenario is set; otherwise the nominal start time would come
            // from another scenario.
            var scenario = base.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            base.Settings.LbsSettings.GnssSettings.TestEnable = true;
            base.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
            base.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Seconds into the GPS week modulo 86400 gives seconds into the day. For example,
            // 200000 s gives 200000 - 2 × 86400 = 26800 s, which is 07:26:40.
            base.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            // The scenario start is placed at CMW system time zero.
            base.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // Replaces the zero reference location set when the container was created. The
            // position is taken from scenario index 0, not from the active scenario.
            base.Settings.LbsSettings.ReferenceLocation = base.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            //ASSISTANCE DATA FOR LOCATION SERVER (Time of Day)
            base.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); //<  _MaximumOffset4ToD   name="Maximum Offset 4 ToD"   />
            // Time-of-day assistance values: an 1800 ms maximum offset and a 120 s time jump.
            base.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);            //<  _TimeJump4ToD   name="Time Jump 4 ToD"   />

            //ASSISTANCE DATA FOR LOCATION SERVER
            base.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;               //Quality Of Service for LPP QOS IE (m)
            // The QoS IE requests 19 m horizontal accuracy and a 20 s response time. The
            // response-time pass limit set below is 20.3 s.
            base.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);        //LPP:Maximum Fix Time, Qos IE (s)

            base.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse; // Tod-Assistance is not allowed for NS4-Devices
            // The ETC reset is sent at the start of each test step. Reporting is single-shot.
            base.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtTestStepBegin;
            base.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, even though sigma limits are still filled in the limits
            // container below.
            base.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //ENVIRONMENT SETTINGS
            base.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();  // is set global to all scenarios
            // Generated positions stay between 0 m and 500 m above sea level.
            base.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            // Random positions stay within 3000 m of the reference position.
            base.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();


            // Marks the run as a 3GPP conformance case.
            base.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Conformance; // required to for repetitions testcases

            // Multi-frequency parameters
            base.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // GPS is run on two links, L1 and L5.
            base.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");

            // The dictionary entry for GPS is given the link list filled just above, so it
            // includes L1 and L5.
            base.Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, base.Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);

            // Multi-frequency mode is enabled.
            base.Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            base.Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // Pass limits are 20.3 s response time and 101.3 m horizontal accuracy. No minimum
            // residual count, no residual bounds, and zero iterations. The two sigma items pair 50
            // with 67 and 100 with 95.
            base.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),//f_LCH_IMP_MEA_DELAY_UE_B_PMax_FR2_Limit_s = 20.3 s
                HorizontalAccuracy = Length.FromMeters(101.3),//f_LCH_IMP_MEA_ACCU_UE_B_PMax_FR2_Limit_m = 101.3 m
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                   new SigmaXitem(XSigma.SigmaHorizontal, 50, 67),//f_LCH_IMP_MEA_ACCU_UE_B_PMax_FR2_Nsigma = 50/67%
                   new SigmaXitem(XSigma.SigmaHorizontal, 100, 95),//f_LCH_IMP_MEA_ACCU_UE_B_PMax_FR2_Nsigma2 = 100/95%
                },
                NumberOfIterations = 0
            };


            // Runs after every LBS field above is assigned, so the helper receives the completed
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(base.Settings.LbsSettings);
        }

        #endregion
    }
}
