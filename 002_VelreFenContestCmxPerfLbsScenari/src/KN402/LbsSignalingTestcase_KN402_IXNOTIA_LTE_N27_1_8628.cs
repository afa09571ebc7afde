/*
 * Defines one signaling testcase for an emergency-call scenario with one LTE cell and one NR cell
 * paired over EN-DC, with GNSS positioning assistance. The constructor fills metadata,
 * ConfigureTestplanEditor limits which bands, bandwidths and loop values the testplan can offer,
 * and InitializeSettings builds the cell, network, sub-test, GNSS and limit settings. At run time
 * RunPreamble sets up and attaches the device, RunProcedure hangs up the active call and dials a
 * second one, and RunPostamble cleans up. RunProtocolProcedure and RunProcedure both report
 * success without checking any result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// Sealed testcase whose behaviour comes from overriding the hooks and settings of
    /// LbsSignalingTestcaseBase; it adds no fields of its own.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8628 : LbsSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8628()
        {
            // The same id is stored in the metadata and passed to ReleaseDefinition.IsInRelease,
            // so visibility in the release follows this exact Guid; changing it changes both.
            Guid testcaseId = new Guid("87430BEA-9014-4906-82AC-2C6FFA21200F");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8628",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call, Answer, UE Release followed by 2nd 911 Call LTE Band 12 and Band n66",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(1)),
                IsVisibleWhenLicenseMissing = false
            };
            // Set in the constructor, so the base class sees it as false before any settings or
            // run hooks are called.
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Holds the TestMetadata built in the constructor; it stays settable to satisfy the
        /// override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        [SuppressMessage("ReSharper", "FormatStringProblem", Justification = "Keep the formatting as it is to understand the testplan better")]
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message, because every later step calls into
            // the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $@"configurator is null in {MethodBase.GetCurrentMethod().Name}");
            }

            // There are two cells, and EN-DC pairs one LTE cell with one NR cell. The LTE anchor
            // is cell 0 and the NR cell is cell 1.
            var endcGroup = configurator.SetupCellScenario(numberOfCells: 2)
                                        .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Cell 0 takes its bandwidth per band from LteBandwidthPerCellProvider and is
            // restricted to LTE band 12 (Fdd12).
            endcGroup
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);

            // Cell 1 is fixed to 10 MHz for both set and preferred or maximum bandwidth, and
            // restricted to band n66, so the editor offers one NR band and one width.
            endcGroup
                .SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N66);

            // The extra Rnd options are added only when RnDProductsInfoProvider reports
            // availability; otherwise the cells keep the narrower setup above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Under Rnd all bandwidths and low, mid and high channel types are enabled, while
                // the band filter still keeps band 12 for this cell.
                endcGroup.SetupLteCell(0)
                         .Rnd.EnableAllBandwidths()
                         .SetChannelTypeLowMidHigh()
                         .FilterBands(x => x == LteBand.Fdd12);

                // Same Rnd widening for the NR cell, still limited to n66.
                endcGroup.SetupNrCell(1)
                         .Rnd.EnableAllBandwidths()
                         .SetChannelTypeLowMidHigh()
                         .FilterBands(x => x == NrBand.N66);
            }

            // Each enum loop is filtered down to one value, so the testplan yields one iteration
            // per combination of cell choices, for the main view and under Rnd alike.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Theoretical)
                        .Rnd.All();

            // The filter to SignalingProtocolType.C is applied to the main loop and again on Rnd,
            // so both offer only that value.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.C)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.C);
        }

        /// <summary>
        /// Returns Passed and an empty observation on every call; nothing is measured or checked
        /// here.
        /// </summary>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            var reportText = string.Empty;

            LbsVerdict res = LbsVerdict.Passed;
            observarion = reportText;
            return res;
        }

        /// <summary>
        /// Runs while the first emergency call is active: release it, wait, then set up a second
        /// call. Each wait is a DispatcherSleep of 5000, matching the five seconds in the report
        /// text.
        /// </summary>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");
            // The MMF rule is activated before the hang-up, so it is already in place when the
            // release signaling starts.
            RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
            // Removes the error handler's HandleDeactivateEpsBearer from
            // OnEsmDeactivateEpsBearerContextRequest, so that handler is not called for bearer
            // deactivation requests raised by this release; nothing here subscribes it again.
            RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // Sends ATH, the standard AT hang-up command, with an unlimited TimeSpan and an
            // operator prompt, so the step can wait for the operator indefinitely.
            RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
            DslReport.Information("Drop the call");
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            DslReport.Information("Initiating 2nd step. Dial yet another E911 call");
            // The second call is set up through a fresh ImsMoCallSetup built on the same service
            // provider and started with EstablishImsMoCall(1).
            var mt = new ImsMoCallSetup(RatSignaling.CommonServiceProvider);
            mt.EstablishImsMoCall(1);
            DslReport.Information("Waiting for 5 seconds");
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // The iteration result is always Ok and true with text Pass; no outcome of the second
            // call is read back.
            measurementResult = new IterationResult(LbsServerIterationStatus.Ok, true, "Pass");
        }

        /// <summary>
        /// Order matters: common setup, with the recovery flag, must come before the attach that
        /// depends on it, and the event dispatch runs only after attach.
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", nameof(RunPreamble));

            RatSignaling.PerformCommonSetup(InRecoveryMode);
            RatSignaling.PerformAttach();

            // This dispatching has to remain here to purge away all unwanted measurement reports after attach
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }

        /// <summary>
        /// Passes false to TestCleanUp after every run; what that flag selects is decided by
        /// RatSignaling.
        /// </summary>
        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", nameof(RunPostamble));

            RatSignaling.TestCleanUp(false);
        }

        /// <summary>
        ///     This method is executed before testcase gets scheduled.
        ///     Configure the testcase specific context informations here(i.e containers).
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias so the many assignments below all write into the same Settings object.
            var testSettings = Settings;

            // Array order follows the editor setup: index 0 is the LTE anchor and index 1 the NR
            // cell, both SISO with noise off at -85 dBm downlink.
            testSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };

            // Option 3 deployment matches the EN-DC pairing set in the editor, and EPS fallback is
            // turned off.
            testSettings.NetworkSettings = new NetworkSettingsContainer
                                               {
                                                   DeploymentOption = NetworkArchitectureDeployment.Option3,
                                                   EpsFallBack = false
                                               };

            // One sub-test with one 60-second time step whose cells are the cell settings above
            // cast to TimeStepCellSettings.
            testSettings.SubTests = new[]
                                        {
                                            new SubTestContainer
                                                {
                                                    TimeSteps = new[]
                                                                    {
                                                                        new TimeStepSettings
                                                                            {
                                                                                Timeout = TimeSpan.FromSeconds(60),
                                                                                Cells = testSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                                            }
                                                                    }
                                                }
                                        };

            // The zero reference location set here is only temporary; it is replaced further down
            // by the default reference position of GNSS scenario 0.
            testSettings.LbsSettings = new LbsSettingsContainer
                                           {
                                               ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                               SignalingTransport = SignalingTransportMethod.Rrc,
                                               AngleFormat = PositionAngleFormat.Decimal
                                           };

            // Starts from a writable copy of a predefined scenario so the shared template is not
            // altered, switches every satellite off, then enables eight GPS satellites, each
            // simulated at -130 power.
            var globalSetting = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var svCollection = globalSetting.SatellitesCollection;
            svCollection.DeactivateAllSatellites();
            var gpsSvId = new SpaceVehicleId(GnssStandard.Gps, 1);
            svCollection.SetSatellitePower(gpsSvId, new PowerLog(-130.0));
            svCollection[gpsSvId].IsSimulated = true;
            var gpsSvId1 = new SpaceVehicleId(GnssStandard.Gps, 4);
            svCollection.SetSatellitePower(gpsSvId1, new PowerLog(-130.0));
            svCollection[gpsSvId1].IsSimulated = true;
            var gpsSvId2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            svCollection.SetSatellitePower(gpsSvId2, new PowerLog(-130.0));
            svCollection[gpsSvId2].IsSimulated = true;
            var gpsSvId3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            svCollection.SetSatellitePower(gpsSvId3, new PowerLog(-130.0));
            svCollection[gpsSvId3].IsSimulated = true;
            var gpsSvId4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            svCollection.SetSatellitePower(gpsSvId4, new PowerLog(-130.0));
            svCollection[gpsSvId4].IsSimulated = true;
            var gpsSvId5 = new SpaceVehicleId(GnssStandard.Gps, 20);
            svCollection.SetSatellitePower(gpsSvId5, new PowerLog(-130.0));
            svCollection[gpsSvId5].IsSimulated = true;
            var gpsSvId6 = new SpaceVehicleId(GnssStandard.Gps, 23);
            svCollection.SetSatellitePower(gpsSvId6, new PowerLog(-130.0));
            svCollection[gpsSvId6].IsSimulated = true;
            var gpsSvId7 = new SpaceVehicleId(GnssStandard.Gps, 28);
            svCollection.SetSatellitePower(gpsSvId7, new PowerLog(-130.0));
            svCollection[gpsSvId7].IsSimulated = true;
            // This first scenario goes in at index 0; its default reference position later becomes
            // the LBS reference location.
            testSettings.LbsSettings.GnssSettings.InsertTestScenario(0, globalSetting);

            // Second scenario is built the same way from another template, again with eight GPS
            // satellites at -130, and is inserted at index 1.
            var globalSetting1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var svCollection1 = globalSetting1.SatellitesCollection;
            svCollection1.DeactivateAllSatellites();
            var gpsSvId8 = new SpaceVehicleId(GnssStandard.Gps, 1);
            svCollection1.SetSatellitePower(gpsSvId8, new PowerLog(-130.0));
            svCollection1[gpsSvId8].IsSimulated = true;
            var gpsSvId9 = new SpaceVehicleId(GnssStandard.Gps, 7);
            svCollection1.SetSatellitePower(gpsSvId9, new PowerLog(-130.0));
            svCollection1[gpsSvId9].IsSimulated = true;
            var gpsSvId10 = new SpaceVehicleId(GnssStandard.Gps, 8);
            svCollection1.SetSatellitePower(gpsSvId10, new PowerLog(-130.0));
            svCollection1[gpsSvId10].IsSimulated = true;
            var gpsSvId11 = new SpaceVehicleId(GnssStandard.Gps, 15);
            svCollection1.SetSatellitePower(gpsSvId11, new PowerLog(-130.0));
            svCollection1[gpsSvId11].IsSimulated = true;
            var gpsSvId12 = new SpaceVehicleId(GnssStandard.Gps, 17);
            svCollection1.SetSatellitePower(gpsSvId12, new PowerLog(-130.0));
            svCollection1[gpsSvId12].IsSimulated = true;
            var gpsSvId13 = new SpaceVehicleId(GnssStandard.Gps, 26);
            svCollection1.SetSatellitePower(gpsSvId13, new PowerLog(-130.0));
            svCollection1[gpsSvId13].IsSimulated = true;
            var gpsSvId14 = new SpaceVehicleId(GnssStandard.Gps, 27);
            svCollection1.SetSatellitePower(gpsSvId14, new PowerLog(-130.0));
            svCollection1[gpsSvId14].IsSimulated = true;
            var gpsSvId15 = new SpaceVehicleId(GnssStandard.Gps, 28);
            svCollection1.SetSatellitePower(gpsSvId15, new PowerLog(-130.0));
            svCollection1[gpsSvId15].IsSimulated = true;
            testSettings.LbsSettings.GnssSettings.InsertTestScenario(1, globalSetting1);
            // The emergency call is switched on and marked mandatory, so the setup and procedure
            // both run over an emergency call.
            testSettings.Common.UseEmergencyCall = true;
            testSettings.Common.IsEmergencyCallMandatory = true;
            // Selecting index 1 makes GetActiveScenario return the second inserted scenario, so
            // the start time below comes from it while the reference location comes from scenario
            // 0.
            testSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = testSettings.LbsSettings.GnssSettings.GetActiveScenario();
            testSettings.LbsSettings.GnssSettings.TestEnable = true;
            testSettings.LbsSettings.GnssSettings.TestType = GnssTestType.PositionTimeTest;
            testSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within one day; for example 90000 seconds modulo
            // 86400 gives 3600, a time of day of 01:00:00.
            testSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            testSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            testSettings.LbsSettings.ReferenceLocation = testSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day limits: offset at most 1800 ms and a time jump of 120 seconds.
            testSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // LPP QoS asks for 10 of horizontal accuracy and a 20-second response time; these are
            // request values, separate from the pass limits set below.
            testSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            testSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            testSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RelativeTime;
            testSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerRequestOrIteration;
            testSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            testSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is bounded to 0 to 500 m, and any random location may lie up to 3000 m from
            // the reference position.
            testSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            testSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            testSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            testSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTestcaseV3_24_0;

            // Pass limits: response time up to 20.3 s, just above the 20 s requested, and
            // horizontal accuracy up to 31.3 m; residual limits are left null with a minimum count
            // of zero.
            testSettings.LbsbsLimitsSettings = new LbsLimitsContainer
                                                   {
                                                       ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                       HorizontalAccuracy = Length.FromMeters(31.3),
                                                       MinimumNumberOfResiduals = 0U,
                                                       MaximumResidual = null,
                                                       MinimumResidual = null,
                                                       SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                                           {
                                                                                               new SigmaXitem(XSigma.X50, 50, 67),
                                                                                               new SigmaXitem(XSigma.X50, 100, 95)
                                                                                           },
                                                       NumberOfIterations = 0
                                                   };

            // Called last, after LbsSettings has been fully filled, so the default container
            // initialisation sees the final GNSS and measurement settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(testSettings.LbsSettings);
        }
    }
}
