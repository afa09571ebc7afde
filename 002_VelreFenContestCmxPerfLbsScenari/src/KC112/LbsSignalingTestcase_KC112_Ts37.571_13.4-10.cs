/*
 * Sets up one location test case for an EN-DC pairing of one LTE cell with one NR FR1 cell, in
 * which GPS and BeiDou satellites are simulated, using LPP over the control plane. The constructor
 * fills Metadata. ConfigureTestplanEditor declares the cells, the band filters and the
 * enumerations the test plan can loop over. InitializeSettings fills the inherited Settings
 * container with cells, network options, one sub-test, two GNSS scenarios and the pass limits.
 * Within InitializeSettings, both scenarios are inserted before the active one is read for timing,
 * and the default-container call runs last, on fully populated LBS settings.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    

    /// <summary>
    /// Testcase KC112 Ts37.571_13.4-10
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_10 : LbsGnssSignalingTestcaseBase
    {

        /// <summary>
        /// Builds the metadata once per instance, so Metadata is ready before any editor or
        /// settings call.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_10()
        {
            // The same Guid serves as TestcaseId and as the key for the release check below, so
            // both stay tied to one identity.
            Guid id_testcase = new Guid("2015F48F-6588-4398-897C-F181F25C4541");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a version string that is not strict SemVer makes the
            // constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-10",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = id_testcase,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id_testcase),         // remove this in case that you want to create a release candidate
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40),
                                               TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }


        /// <summary>
        /// Auto-property overriding the base member; its setter lets the constructor assign the
        /// TestMetadata instance.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }


        /// <summary>
        /// Declares the test-plan choices: the cell layout, the bands per cell and the enumeration
        /// loops, each with its own Rnd variant.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the parameter name, because every later step dereferences the
            // configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up as one EN-DC pair of one LTE and one NR cell; cell 0 is the
            // LTE cell and cell 1 the NR cell.
            var cellSetupConfigurator = 
                configurator.SetupCellScenario(numberOfCells: 2)
                            .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            //Configure Bandwidth Per Band
            cellSetupConfigurator.SetupLteCell(0)
               .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Keeps only FR1 bands for the NR cell and drops NrBand.None explicitly, even if the
            // FR1 list contains it.
            cellSetupConfigurator.SetupNrCell(1)
               .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
               .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            
            // The comparison with true also accepts a nullable bool; the Rnd channel and bandwidth
            // options are only configured when this returns true.
            if( RnDProductsInfoProvider.GetRnDAvailabilityForTestCase() == true)
            {
               // Cell 0 is the LTE cell of the EN-DC pair, so it gets the LTE Rnd options.
               cellSetupConfigurator.SetupLteCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();   //required to configure default channel to loop over, without it the whole range is used if R&D is availlable

                // Cell 1 is the NR cell and gets the same Rnd options.
                cellSetupConfigurator.SetupNrCell(1).Rnd
               .EnableAllBandwidths()
               .SetChannelTypeLowMidHigh()
               .Nop();   //required to configure default channel to loop over, without it the whole range is used if R&D is availlable
            }
            
            // Restricts the environmental loop to four conditions; Rnd.All() is called on the
            // restricted loop.
            configurator.EnumLoop<EnvironmentalCondition>()
               .Filter(x => x == EnvironmentalCondition.Nn ||
                            x == EnvironmentalCondition.Ll ||
                            x == EnvironmentalCondition.Ln ||
                            x == EnvironmentalCondition.Lh)
               .Rnd.All();

            // Both MS-based and MS-assisted positioning stay in the loop, so the plan can cover
            // each method.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => (x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted))
                .Rnd.All();

            // LPP is the only protocol, and the same filter is applied again on the Rnd view so
            // that view also offers only LPP.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);


        }

        /// <summary>
        /// Fills the inherited Settings container; the steps read values written earlier, so their
        /// order matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias only; every assignment below changes the shared Settings object.
            var containerBase = Settings;
            containerBase.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                { 
                    // Index 0 of the array is the LTE cell and index 1 the NR cell, matching cell
                    // indices 0 and 1 in ConfigureTestplanEditor.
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
                },
            };

            // Option3 sets the non-standalone EN-DC deployment that matches the LTE and NR cell
            // pair.
            containerBase.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // A single sub-test with a single time step.
            containerBase.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast reuses the two cell settings objects as time-step cells; if
                            // either cannot be cast to TimeStepCellSettings, Cast throws
                            // InvalidCastException when ToArray enumerates it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = containerBase.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                },
            };

            // The zero reference location here is temporary: it is replaced later by the default
            // reference position of scenario 0.
            containerBase.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Krasowsky1940

            };

            //we insert two different scenarios, called scenario 1 and scenario 2 in the scenario gui
            IGnssTestScenario testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();    
            // The collection of the writeable copy is edited, not the GnssTestScenario member it
            // was copied from.
            var satsCol = testScenario1.SatellitesCollection;
            // Switching every satellite off first means only the six vehicles set below take part
            // in scenario 1.
            satsCol.DeactivateAllSatellites();
            // Each vehicle gets a power and IsSimulated = true. One GPS vehicle is at -128.2 and
            // two at -146; one BeiDou vehicle is at -127.7 and two at -144.
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satsCol.SetSatellitePower(sv1, new PowerLog(-128.2));
            satsCol[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satsCol.SetSatellitePower(sv2, new PowerLog(-146d));
            satsCol[sv2].IsSimulated = true;
            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satsCol.SetSatellitePower(sv3, new PowerLog(-146d));
            satsCol[sv3].IsSimulated = true;
            var sv4 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satsCol.SetSatellitePower(sv4, new PowerLog(-127.7));
            satsCol[sv4].IsSimulated = true;
            var sv5 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satsCol.SetSatellitePower(sv5, new PowerLog(-144d));
            satsCol[sv5].IsSimulated = true;
            var sv6 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satsCol.SetSatellitePower(sv6, new PowerLog(-144d));
            satsCol[sv6].IsSimulated = true;

            // Index 0 is scenario 1 in the scenario GUI.
            containerBase.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            //scenario 2
            IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            // Scenario 2 follows the same pattern on its own copy: all satellites off, then three
            // GPS and three BeiDou vehicles with their own powers.
            var satsCol2 = testScenario2.SatellitesCollection;
            satsCol2.DeactivateAllSatellites();
            var sv1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satsCol2.SetSatellitePower(sv1_2, new PowerLog(-128.2));
            satsCol2[sv1_2].IsSimulated = true;
            var sv2_2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satsCol2.SetSatellitePower(sv2_2, new PowerLog(-146d));
            satsCol2[sv2_2].IsSimulated = true;
            var sv3_2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satsCol2.SetSatellitePower(sv3_2, new PowerLog(-146d));
            satsCol2[sv3_2].IsSimulated = true;
            var sv4_2 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            // In scenario 2 the strongest BeiDou vehicle is at -132.7, not -127.7 as in scenario
            // 1.
            satsCol2.SetSatellitePower(sv4_2, new PowerLog(-132.7));
            satsCol2[sv4_2].IsSimulated = true;
            var sv5_2 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satsCol2.SetSatellitePower(sv5_2, new PowerLog(-144d));
            satsCol2[sv5_2].IsSimulated = true;
            var sv6_2 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satsCol2.SetSatellitePower(sv6_2, new PowerLog(-144d));
            satsCol2[sv6_2].IsSimulated = true;

            // Index 1 holds scenario 2, so ActiveScenario = 1 below selects it.
            containerBase.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);   

            //when scenario 2 should be used, just change the active scenario to 2
            containerBase.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Returns scenario 2; its NominalStartTime supplies both timing values below.
            IGnssTestScenario testScenario = containerBase.LbsSettings.GnssSettings.GetActiveScenario();


            containerBase.LbsSettings.GnssSettings.TestEnable = true;
            containerBase.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceRequirements;
            containerBase.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400 seconds, for example 100000 s
            // gives 13600 s, which is 03:46:40.
            containerBase.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            containerBase.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the zero location set earlier with scenario 0's default position, even
            // though scenario 2 is active.
            containerBase.LbsSettings.ReferenceLocation = containerBase.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The offset and jump values for time of day are set here, together with the LPP QoS
            // values: horizontal accuracy 19 and a 20 s response time.
            containerBase.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            containerBase.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            containerBase.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            containerBase.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            containerBase.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeRecoveryAccuracy;
            containerBase.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AllScenariosInTestcase;
            containerBase.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            containerBase.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            containerBase.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            containerBase.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            containerBase.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            containerBase.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case2b;

            // The response-time limit of 20.3 s is 0.3 s above the 20 s response time requested in
            // the LPP QoS.
            containerBase.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(xSigma: XSigma.P50, distanceInMeters:50.0, probabilityInPercent: 67),
                    new SigmaXitem(xSigma: XSigma.P50, distanceInMeters:100.0, probabilityInPercent: 95),
                },
                NumberOfIterations = 0
            };

            // Called last, so it gets the LBS settings with both scenarios, the timing values and
            // the measurement values already filled in.
            LbsContainerGnssSupport.InitializeDefaultContianer(containerBase.LbsSettings);
        }
    }
}
