/*
 * Defines one location-based test case that runs GNSS positioning over a two-cell EN-DC network
 * with one LTE cell and one NR cell. The constructor fixes the metadata the host reads.
 * ConfigureTestplanEditor declares which cell, band and enum options a test plan may vary, with
 * extra R&D choices only when R&D availability is reported. InitializeSettings fills the shared
 * Settings object in order: cells, network, one subtest, LBS settings, two GPS satellite
 * scenarios, measurement settings and KPI limits, and then the final container initialization.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.Technologies;
using Config = VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using PropertyForTest = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KT005
{
    /// <summary>
    /// LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_CPL
    /// </summary>
    public sealed class LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_CPL
        : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_CPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_CPL()
        {
            // This fixed GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes the test's identity and also
            // whether it is visible.
            var testcaseId = new Guid("90F01F74-D03A-4B36-B599-01B4FA0CB2EC");
            // The version comes from GitVersionInformation.SemVer parsed in strict style, so a
            // build version string that is not strict semantic versioning makes SemVersion.Parse
            // throw while the object is being constructed.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "LBS RnD NSA_CPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "LBS Generic R&D NSA Test Case CPL",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KT005,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Metadata of a testcase
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// this is the Testplan Editor Setup configuration.
        /// </summary>
        /// <param name="configurator"></param>
        /// <exception cref="ArgumentNullException">configurator is null</exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Throws ArgumentNullException when configurator is null
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested and then split into 1 LTE plus 1 NR for EN-DC, so the counts
            // must add up to the number passed to SetupCellScenario; index 0 is the LTE cell and
            // index 1 is the NR cell in every call below.
            var cellScenarioSetup = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cellScenarioSetup
                .SetupLteCell(0)
                .SetBandwidthPerBand(new Config.LteBandwidthPerCellProvider());

            // A band passes the filter only if it is in the FR1 value list and is not NrBand.None,
            // so the NR cell can never be offered a band outside that list.
            cellScenarioSetup
                .SetupNrCell(1)
                .SetBandwidthPerBand(new Config.NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                #pragma warning disable CS0618
                cellScenarioSetup
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarioSetup
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                #pragma warning restore CS0618
            }

            // the NOP setters are used here because a switch case
            // on these Enums with different behaviour for different values
            // needs to set all parameters because of the way the
            // EnvironmentVerificationTool works

            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd
                .All();

            // Only Autonomous and ExecuteWithoutEcid are kept, and the R&D view offers both of
            // them through All.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Autonomous 
                             || x== GnssPositioningMethod.ExecuteWithoutEcid)
                .Rnd
                .All();

            // Both the normal filter and the R&D filter keep only Lpp, so the R&D view adds no
            // protocol choice.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp); // for the time being because RRC is currently not supported
        }

        /// <summary>
        /// Initialize the default settings for the test 
        /// Note: you may change the default reporting configuration
        /// ReportingConfiguration = LbsReportingConfiguration.SingleShot
        /// </summary>
        protected override void InitializeSettings()
        {
            // myConfig is another name for Settings, so every assignment below writes into the
            // same settings object.
            var myConfig = Settings;

            // CellSettings for LbsConformanceContainer
            myConfig.CellSettings = new PropertyForTest.ICellSettingsCommon[]
            {
                new PropertyForTest.LteCellSettings()
                {
                    // The array lists LTE first and NR second, the same order as cells 0 and 1 in
                    // ConfigureTestplanEditor; both cells use physical cell id 0, SISO in both
                    // directions, no noise and -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new PropertyForTest.NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // NetworkSettings for LbsConformanceContainer
            myConfig.NetworkSettings = new PropertyForTest.NetworkSettingsContainer()
            {
                DeploymentOption = PropertyForTest.NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // SubTests for LbsConformanceContainer
            myConfig.SubTests = new PropertyForTest.SubTestContainer[]
            {
                new PropertyForTest.SubTestContainer()
                {
                     // There is one subtest with one time step. Its Cells are built by casting
                     // each entry of the CellSettings array assigned just above, so that array
                     // must be set first, and LINQ Cast throws InvalidCastException if an entry is
                     // not a TimeStepCellSettings.
                     TimeSteps = new PropertyForTest.TimeStepSettings[]
                    {
                        new PropertyForTest.TimeStepSettings()
                        {
                            // This single time step is given 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = myConfig.CellSettings.Cast<PropertyForTest.TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // LbsSettings for LbsConformanceContainer
            myConfig.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Lte,
                AngleFormat = PositionAngleFormat.DecimalDegrees,
            };

            //GNSS scenario
            //Channel 6
            var testScenario1GPS = PropertyForTest.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1
                .CreateWriteableCopy();

            // The scenario is a writable copy of the predefined template, so the changes below
            // apply only to this copy.
            var sats1 = testScenario1GPS.SatellitesCollection;

            // Every satellite in the copy is deactivated first, so the eight GPS satellites that
            // are given power and marked simulated below are set from a cleared state.
            sats1.DeactivateAllSatellites();

            var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each power is written as a base level minus 16. For example, -116.0 - 16 gives
            // -132.0 for the first satellite and -126.0 - 16 gives -142.0 for the second.
            sats1.SetSatellitePower(satellite1, new PowerLog(-116.0 - 16));
            sats1[satellite1].IsSimulated = true;

            var satellite2 = new SpaceVehicleId(GnssStandard.Gps, 4);
            sats1.SetSatellitePower(satellite2, new PowerLog(-126.0 - 16));
            sats1[satellite2].IsSimulated = true;

            var satellite3 = new SpaceVehicleId(GnssStandard.Gps, 11);
            sats1.SetSatellitePower(satellite3, new PowerLog(-127.0 - 16));
            sats1[satellite3].IsSimulated = true;

            var satellite4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            sats1.SetSatellitePower(satellite4, new PowerLog(-126.0 - 16));
            sats1[satellite4].IsSimulated = true;

            var satellite5 = new SpaceVehicleId(GnssStandard.Gps, 19);
            sats1.SetSatellitePower(satellite5, new PowerLog(-127.0 - 16));
            sats1[satellite5].IsSimulated = true;

            var satellite6 = new SpaceVehicleId(GnssStandard.Gps, 20);
            sats1.SetSatellitePower(satellite6, new PowerLog(-126.0 - 16));
            sats1[satellite6].IsSimulated = true;

            var satellite7 = new SpaceVehicleId(GnssStandard.Gps, 23);
            sats1.SetSatellitePower(satellite7, new PowerLog(-127.0 - 16));
            sats1[satellite7].IsSimulated = true;

            var satellite8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            sats1.SetSatellitePower(satellite8, new PowerLog(-126.0 - 16));
            sats1[satellite8].IsSimulated = true;

            // This scenario is inserted at index 0, and the second scenario goes to index 1;
            // ActiveScenario and GetTestScenario below refer to these indexes.
            myConfig.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1GPS);


            // Channel 1
            var testScenario2GPS = PropertyForTest.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1
                .CreateWriteableCopy();

            var sats2 = testScenario2GPS.SatellitesCollection;

            sats2.DeactivateAllSatellites();

            var satellite9 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // The second scenario uses the same minus-16 pattern, for example -115.0 - 16 =
            // -131.0, over a different set of eight GPS satellites.
            sats2.SetSatellitePower(satellite9, new PowerLog(-115.0 - 16));
            sats2[satellite9].IsSimulated = true;

            var satellite10 = new SpaceVehicleId(GnssStandard.Gps, 7);
            sats2.SetSatellitePower(satellite10, new PowerLog(-128.0 - 16));
            sats2[satellite10].IsSimulated = true;

            var satellite11 = new SpaceVehicleId(GnssStandard.Gps, 8);
            sats2.SetSatellitePower(satellite11, new PowerLog(-129.0 - 16));
            sats2[satellite11].IsSimulated = true;

            var satellite12 = new SpaceVehicleId(GnssStandard.Gps, 15);
            sats2.SetSatellitePower(satellite12, new PowerLog(-128.0 - 16));
            sats2[satellite12].IsSimulated = true;

            var satellite13 = new SpaceVehicleId(GnssStandard.Gps, 17);
            sats2.SetSatellitePower(satellite13, new PowerLog(-129.0 - 16));
            sats2[satellite13].IsSimulated = true;

            var satellite14 = new SpaceVehicleId(GnssStandard.Gps, 26);
            sats2.SetSatellitePower(satellite14, new PowerLog(-128.0 - 16));
            sats2[satellite14].IsSimulated = true;

            var satellite15 = new SpaceVehicleId(GnssStandard.Gps, 27);
            sats2.SetSatellitePower(satellite15, new PowerLog(-129.0 - 16));
            sats2[satellite15].IsSimulated = true;

            var satellite16 = new SpaceVehicleId(GnssStandard.Gps, 28);
            sats2.SetSatellitePower(satellite16, new PowerLog(-128.0 - 16));
            sats2[satellite16].IsSimulated = true;

            myConfig.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2GPS);

            ////Set test scenario to number TEST1 = 0 , TEST2 = 1           
            myConfig.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario is set to 1 before this call, so testEntry is the second scenario
            // inserted above, and its NominalStartTime drives the measurement times below.
            var testEntry = myConfig.LbsSettings.GnssSettings.GetActiveScenario();

            // if enable
            myConfig.LbsSettings.GnssSettings.TestEnable = true;
            // The test is enabled and set to conducted mode.
            myConfig.LbsSettings.GnssSettings.TestType = GnssTestType.Conducted;

            // Measurement Settings
            myConfig.LbsSettings.MeasurementSettings.ScenarioDateTime = testEntry.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400 seconds. For example, 200000 s
            // gives 200000 - 2 * 86400 = 27200 s, which is 07:33:20.
            myConfig.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testEntry.NominalStartTime.GpsTimeOfWeek % (60 * 60 * 24));

            // added setting for new CMW
            myConfig.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;


            // When testplans have been defined with a valid nominal start time a reset of the TimeAssistance info should not be done
            // i.e. having TimeAssistanceType = GnssTimeAssistanceType.None
            // since the GPS start time default of 2 hours in the Test Tool is not sufficient and causes a problem at the start of all testcases.
            // an etc has to be sent, i.e. no behavior as expected in 3GPP spec
            // (3GPP Secion 7.1.2.10.3.1: Cold start assistance is not provided during the test.
            myConfig.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ColdGoodTime;

            // These are the time-of-day offset and jump limits and the LPP QoS horizontal accuracy
            // and response time that the measurement requests use.
            myConfig.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            myConfig.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            myConfig.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            myConfig.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            myConfig.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Wait2MinuteTimeout;
            myConfig.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, while the sigma percentile limits are still
            // filled in below.
            myConfig.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Scenario Settings
            myConfig.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            // Altitude is bounded to between 0 and 500 m, and the random location may be placed up
            // to 3000 m from the reference position.
            myConfig.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            myConfig.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            // This replaces the zero reference location set earlier with the default reference
            // position of the scenario at index 0, while the active scenario is index 1.
            myConfig.LbsSettings.ReferenceLocation =
                myConfig.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The 3GPP test case is set to Test7_2_1.
            myConfig.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test7_2_1;

            //LBS KPI LIMITS 
            myConfig.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                //flag to indicate the source of the horizontal accuracy limit value
                HorizontalAccuracyLimitSource = LbsLimitSource.HcsSpecification,

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                //New Limits:
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaIsPercentile, 50, 67),
                    new SigmaXitem(XSigma.SigmaIsPercentile, 100, 95)
                },
                NumberOfIterations = 0,
                //flag to indicate the source of the Sigma Limits value
                SigmaLimitsHorizontalAccuracyLimitSource = LbsLimitSource.HcsSpecification
            };

            // This call comes last and receives the fully filled LbsSettings object, so moving it
            // earlier would change which of the values above it sees.
            PropertyForTest.LbsContainerGnssSupport.InitializeDefaultContianer(myConfig.LbsSettings);

        }
    }
}
