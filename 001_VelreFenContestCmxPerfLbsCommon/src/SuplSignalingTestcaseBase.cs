/*
 * Sets up and runs a location-services conformance test case whose procedure is carried out by an
 * external TTCN-3 test framework through SuplProcedures. InitializeSettings builds the default
 * cell, network, GNSS scenario and limit settings, and ConfigureTestplanEditor declares the
 * matching cell scenario and parameter loops. The choice between an LTE plus NR dual-connectivity
 * setup and a standalone NR setup depends on whether Metadata lists "Lte", and both methods make
 * this check. RunPreamble copies the active signaling protocol from the test plan into Settings,
 * then sets up the signaling and attaches. RunProcedureSupl prepares the external package, runs
 * the named test case and converts its verdict, and RunPostamble tears the connection down.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Helper;
using VelreFen.Contest.Technologies.Lbs;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using System.Threading;
using VelreFen.Contest.Technologies;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    public class SuplSignalingTestcaseBase : LbsSignalingTestcaseBase
    {
        #region testcase info

        /// <summary>
        /// Read without a null check by ConfigureTestplanEditor and InitializeSettings, so it must
        /// be assigned before either runs.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Module name handed to StartTestCase; derived classes can override it to pick another
        /// module of the same package.
        /// </summary>
        protected virtual string TcModule
        {
            get { return "SUPL_V2_SLP_INITIATED_Tests"; }
        }

        /// <summary>
        /// Forms the "CMW-" part of the package directory together with TcVersion.
        /// </summary>
        protected virtual string TcPackage
        {
            get { return "KAC12"; }
        }

        /// <summary>
        /// Static and not virtual, so every derived class resolves the same version subfolder under
        /// its package.
        /// </summary>
        private static string TcVersion
        {
            get { return "5.70"; }
        }

        #endregion

        /// <summary>
        /// Declares the cell scenario and the randomized loops for environment, positioning method
        /// and signaling protocol; throws ArgumentNullException when configurator is null.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");

            // When "Lte" is listed, two cells form a dual-connectivity pair with the LTE cell at
            // index 0 and the NR cell at index 1; this matches the two-cell array built in
            // InitializeSettings.
            if (Metadata.RadioAccessTechnologies.Contains("Lte"))
            {
                // Set Cell and TX scenario to N
                ICellScenarioConfiguratorCarrierAggregationFilterEndc scenario = configurator.SetupCellScenario(2)
                    .SetupEnDc(1, 1);

                scenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider()).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                scenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh();
            }
            else
            {
                // Without "Lte" only a single NR cell at index 0 is configured, matching the
                // one-element cell array in InitializeSettings.
                ICellScenarioConfigurator scenario = configurator.SetupCellScenario(1);

                scenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Environmental Condition
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();


            // LBS testcases with different positioning methods
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted).Rnd.All();


            // LBS testcases with different signaling protocols
            configurator.EnumLoop<SignalingProtocolType>()
              .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Supl).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Supl);
        }

        /// <summary>
        /// Order matters: the protocol must be copied into Settings before the RRC check, and the
        /// check runs before any signaling setup, so an unsupported plan aborts without touching
        /// the connection.
        /// </summary>
        protected override void RunPreamble()
        {
            // Get signaling Protocol information from testplanconfig
            var lbsSettings = (LbsSettingsContainer)Settings.LbsSettings.Clone();
            // The active value of the SignalingProtocolType loop replaces the Lpp default written
            // by InitializeSettings.
            var planService = ServiceProvider.GetService<IPathSearchService>();
            lbsSettings.SignalingProtocol = planService.GetTestplanConfiguration().EnumLoop<SignalingProtocolType>().Active;
            // The settings are cloned, edited and assigned back as a whole, not changed in place
            // on Settings.LbsSettings.
            Settings.LbsSettings = lbsSettings;

            // RRC is rejected with ProtocolViolationException; only Lpp or Supl get past this
            // point.
            if (Settings.LbsSettings.SignalingProtocol == SignalingProtocolType.Rrc)
                throw new ProtocolViolationException("RRC Protocol isn't supported");

            // call MRT Signaling
            RatSignaling.PerformCommonSetup(false);

            // Attach
            RatSignaling.PerformAttach();
        }
        /// <summary>
        /// Runs the external test and returns its mapped verdict, with the framework's textual
        /// verdict passed back through observ.
        /// </summary>
        protected override LbsVerdict RunProcedureSupl(out string observ, IContestPlatformServiceProvider serviceProvider)
        {
            // With the default TcPackage "KAC12" and TcVersion "5.70", the directory ends in
            // "CMW-KAC12\5.70"; the framework jar and config file are found under its lib and
            // config subfolders.
            string packageDir = "C:\\VelreFen\\ATE\\SUPL_TC\\CMW-" + TcPackage + "\\" + TcVersion;
            string frameworkLocation = packageDir + "\\lib\\TTCN3Framework.jar";
            string configFilePath = packageDir + "\\config\\taconfig.xml";
            string verdict, stringServiceName, stringServerAddress, stringServerPort;
            // The service name, server address and port come from the contest parameters; they are
            // logged and then written into the package's testsuite.tsp before the test starts.
            SuplProcedures.ReadContestParams(out stringServiceName, out stringServerAddress, out stringServerPort, ServiceProvider);
            SuplProcedures.PrintSuplParameters(stringServiceName, stringServerAddress, stringServerPort, configFilePath);
            SuplProcedures.WriteParamsToPixit(packageDir + "\\testsuite.tsp", stringServiceName, stringServerAddress, stringServerPort);
            // The packet capture starts only when the parameter is exactly "True"; this is a
            // case-sensitive string comparison, so "true" leaves capture off.
            if (TcConfigurationReader.GetParameterValue("SuplPcapRetrieval").Equals("True"))
            {
                SuplProcedures.StartWiresharkCapture(TestCase);
            }

            //Message to indicate Teststart
            RatSignaling.SendPositioningReset();



            //Remove Bandwith Info from Test-Case name if existing, e.g. 5.4.2.1.1.2_B20 -> 5.4.2.1.1.2
            var splittedTestcase = TestCase;
            // Example: "5.4.2.1.1.2_B20" has its last "_B" at index 11, and Remove(11) gives
            // "5.4.2.1.1.2". Because LastIndexOf is used, only the final band suffix is cut.
            if (splittedTestcase.Contains("_B"))
            {
                // Remove everything from the band suffix on
                splittedTestcase = splittedTestcase.Remove(splittedTestcase.LastIndexOf("_B"));
            };

            // Returns the raw verdict that DetermineVerdict converts later, and also writes the
            // textual verdict that ends up in observ.
            var tcVerdict = SuplProcedures.StartTestCase("172.22.1.200", "8209", "TS-COMPACT",
                                                                                TcModule,
                                                                                frameworkLocation,
                                                                                splittedTestcase,
                                                                                packageDir,
                                                                                out verdict);

            // Uses the same condition as the start, so the capture is stopped only if it was
            // started.
            if (TcConfigurationReader.GetParameterValue("SuplPcapRetrieval").Equals("True"))
            {
                SuplProcedures.EndWiresharkCapture();
            }

            // Set before the log retrieval, so the out parameter holds the framework's verdict
            // text.
            observ = verdict;

            // Logfile retrieval
            SuplProcedures.RetrieveSUPLLogs(packageDir, ServiceProvider);


            //Convert SUPL verdict to LBS verdict
            LbsVerdict tcLbsVerdict = SuplProcedures.DetermineVerdict(tcVerdict);

            return tcLbsVerdict;
        }

        /// <summary>
        /// InRecoveryMode is passed on, so the cleanup can behave differently after an earlier
        /// failure.
        /// </summary>
        protected override void RunPostamble()
        {
            // CleanUp - Disconnect
            RatSignaling.TestCleanUp(InRecoveryMode);
        }

        /// <summary>
        /// Builds every default setting that RunPreamble and the procedure later read; values set
        /// later here replace earlier ones.
        /// </summary>
        protected override void InitializeSettings()
        {
            var lbsSettingsContainer = Settings;

            if (Metadata.RadioAccessTechnologies.Contains("Lte"))
            {
                // Dual-connectivity case: an LTE and an NR cell, both PCI 0, SISO, no noise, -85
                // dBm downlink, with deployment Option3.
                lbsSettingsContainer.CellSettings = new ICellSettingsCommon[]{new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.dBm() },
                                                                             new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.dBm() }};
                lbsSettingsContainer.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3 };
            }
            else
            {
                // Standalone case: one NR cell with the same radio values, with deployment
                // Option2.
                lbsSettingsContainer.CellSettings = new ICellSettingsCommon[] { new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85.dBm() } };
                lbsSettingsContainer.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option2 };
            }

            // A single sub-test with one 60 s time step whose cells are the cell settings above,
            // cast to TimeStepCellSettings.
            lbsSettingsContainer.SubTests = new[]{
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettingsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                }
            };

            //Set LBS Signaling Protocol - Default Value

            lbsSettingsContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, 0.Meters()),
                SignalingTransport = SignalingTransportMethod.VoiceCall,
                SignalingProtocol = SignalingProtocolType.Lpp,
                AngleFormat = PositionAngleFormat.LocationRelative
            };


            // A writeable copy of the predefined scenario is used so the shared template stays
            // unchanged. All satellites are switched off, then eight GPS vehicles (1, 4, 11, 17,
            // 19, 20, 23, 28) are set to -130 dBm and simulated.
            var testScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satColl = testScenario.SatellitesCollection;
            satColl.DeactivateAllSatellites();
            var machDopplerG01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satColl.SetSatellitePower(machDopplerG01, (-130).dBm());
            satColl[machDopplerG01].IsSimulated = true;
            var machDopplerG04 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satColl.SetSatellitePower(machDopplerG04, (-130).dBm());
            satColl[machDopplerG04].IsSimulated = true;
            var machDopplerG11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satColl.SetSatellitePower(machDopplerG11, (-130).dBm());
            satColl[machDopplerG11].IsSimulated = true;
            var machDopplerG17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satColl.SetSatellitePower(machDopplerG17, (-130).dBm());
            satColl[machDopplerG17].IsSimulated = true;
            var machDopplerG19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satColl.SetSatellitePower(machDopplerG19, (-130).dBm());
            satColl[machDopplerG19].IsSimulated = true;
            var machDopplerG20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satColl.SetSatellitePower(machDopplerG20, (-130).dBm());
            satColl[machDopplerG20].IsSimulated = true;
            var machDopplerG23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satColl.SetSatellitePower(machDopplerG23, (-130).dBm());
            satColl[machDopplerG23].IsSimulated = true;
            var machDopplerG28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satColl.SetSatellitePower(machDopplerG28, (-130).dBm());
            satColl[machDopplerG28].IsSimulated = true;

            // Stored at index 0; ReferenceLocation is later read from this index.
            lbsSettingsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Second scenario, built the same way with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28
            // at -130 dBm; it is stored at index 1.
            var testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satColl2 = testScenario2.SatellitesCollection;
            satColl2.DeactivateAllSatellites();
            var machDopplerG01_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satColl2.SetSatellitePower(machDopplerG01_2, (-130).dBm());
            satColl2[machDopplerG01_2].IsSimulated = true;
            var machDopplerG07_2 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satColl2.SetSatellitePower(machDopplerG07_2, (-130).dBm());
            satColl2[machDopplerG07_2].IsSimulated = true;
            var machDopplerG08_2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satColl2.SetSatellitePower(machDopplerG08_2, (-130).dBm());
            satColl2[machDopplerG08_2].IsSimulated = true;
            var machDopplerG15_2 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satColl2.SetSatellitePower(machDopplerG15_2, (-130).dBm());
            satColl2[machDopplerG15_2].IsSimulated = true;
            var machDopplerG17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satColl2.SetSatellitePower(machDopplerG17_2, (-130).dBm());
            satColl2[machDopplerG17_2].IsSimulated = true;
            var machDopplerG26_2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satColl2.SetSatellitePower(machDopplerG26_2, (-130).dBm());
            satColl2[machDopplerG26_2].IsSimulated = true;
            var machDopplerG27_2 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satColl2.SetSatellitePower(machDopplerG27_2, (-130).dBm());
            satColl2[machDopplerG27_2].IsSimulated = true;
            var machDopplerG28_2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satColl2.SetSatellitePower(machDopplerG28_2, (-130).dBm());
            satColl2[machDopplerG28_2].IsSimulated = true;

            lbsSettingsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // TC uses Emergency Call, but LBS5-KN901 is not enabled and everything is working as there would be the emergency call.
            if (Metadata.RsProductInformation.DisplayLicenseName.Contains("LBS5-KN901"))
            {
                // Runs only when the license display name contains the string; it makes the
                // emergency call required and turns off the LBS capability check.
                lbsSettingsContainer.Common.UseEmergencyCall = true;
                lbsSettingsContainer.Common.IsEmergencyCallMandatory = true;
                lbsSettingsContainer.CheckLbsCapability = false;
            }

            // ActiveScenario must be set before GetActiveScenario, so activeScenario is the second
            // scenario, and its start time drives the measurement time fields.
            lbsSettingsContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = lbsSettingsContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsSettingsContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.NetworkData;

            lbsSettingsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is GPS time of week modulo DaySeconds; if DaySeconds is 86400, a time of
            // week of 200000 s gives 27200 s, which is 07:33:20.
            lbsSettingsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            lbsSettingsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettingsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position comes from scenario 0, not from the active scenario 1.
            lbsSettingsContainer.LbsSettings.ReferenceLocation = lbsSettingsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Sets the allowed time-of-day offset (1.8 s) and jump (120 s), and the LPP QoS
            // request values: a horizontal accuracy value of 10 and a 20 s response time.
            lbsSettingsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettingsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsSettingsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            lbsSettingsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            lbsSettingsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssTimeAssistanceSat;
            lbsSettingsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FrequencyCommonSetup;
            lbsSettingsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is kept between 0 and 500 m, and random locations stay within 3000 m of the
            // reference position.
            lbsSettingsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettingsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettingsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettingsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ConformanceAcqAssistance;
            lbsSettingsContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.NetworkData;

            // Pass limits: 20.3 s response time and 101.3 m horizontal accuracy. Zero minimum
            // residuals and null bounds leave the residual limits unset.
            lbsSettingsContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null
            };

            // Called last, after every LBS field above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettingsContainer.LbsSettings);
        }

    }
}
