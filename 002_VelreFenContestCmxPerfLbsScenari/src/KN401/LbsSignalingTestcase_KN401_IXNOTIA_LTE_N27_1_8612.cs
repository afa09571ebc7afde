/*
 * Defines one location-based signaling test case that combines an LTE Band 2 anchor cell with an
 * NR n5 cell and runs an emergency call followed by a network-originated IMS callback. The test
 * framework reads the metadata and editor filters, then calls InitializeSettings to fill the
 * shared Settings container with cells, network option, GNSS scenarios and limits. RunPreamble
 * attaches the device, RunProcedure releases the first call and sets up and releases the callback,
 * and RunPostamble tears the test down. The emergency-call flags set in InitializeSettings tie the
 * settings to the call flow that RunProcedure expects to find active.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

using VelreFen.Contest.CmxPerf.Interfaces;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;

using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using VelreFen.Mrt.DeviceApi.SharedLib;

using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// Sealed test case whose behaviour comes from the base class calling the overrides below; its
    /// only state of its own is the metadata and the shared Settings and RatSignaling members it
    /// configures and drives.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8612 : LbsSignalingTestcaseBase
    {
        /// <summary>
        /// This one GUID is used twice in the constructor, as the metadata TestcaseId and as the
        /// key for the release visibility lookup, so changing it changes both.
        /// </summary>
        private static readonly Guid TestcaseGuidId = new Guid("FDF4F186-736F-4A4F-8367-721E16772658");

        /// <summary>
        /// Only fills in metadata and turns off statistical evaluation; all radio and GNSS
        /// configuration is deferred to InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8612()
        {
            // The version is parsed in strict SemVer style from the build's version information,
            // so a non-conforming version string makes construction throw. Visibility is decided
            // by whether the release definition contains this test's GUID.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8612",
                TestcaseVersion = global::Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "911 Call followed by L2M Call (PSAP Callback) LTE Band 2 and Band n5",
                TestcaseId = TestcaseGuidId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(TestcaseGuidId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(1)),
                #region --- advanced properties ---
                IsVisibleWhenLicenseMissing = false,
                #endregion
            };

            // Matches the limits further down, where NumberOfIterations is 0 and sigma evaluation
            // is disabled.
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Auto-property assigned once in the constructor; the base class reads it through
        /// ITestMetadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Narrows what the test plan editor may offer for this test: one EN-DC pair with fixed
        /// bands and single-value loops for environment, positioning method and protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, since every following call dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            //The Pcell Configuration Set
            ICellScenarioConfiguratorCarrierAggregationFilterEndc endcCellCfg = ((ICellScenarioCarrierAggregationEndc)configurator.SetupCellScenario(2))
                                                                                        .SetupEnDc(1, 1);
                
            // The scenario from SetupCellScenario(2) is cast to the EN-DC interface, and that cast
            // throws if the returned object doesn't implement it. Cell index 0 is the LTE cell,
            // limited to FDD Band 2, with bandwidths taken from the per-band provider.
            endcCellCfg.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);
            // Cell index 1 is the NR cell, pinned to band n5 with 5 MHz as both the set and the
            // preferred or maximum bandwidth.
            endcCellCfg.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz5)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);

            // Add RnD Lte and Nr Cells
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when RnD products are available for this test. It repeats the same
                // band filters but opens all bandwidths and low, mid and high channels, so RnD
                // users get more combinations on the same bands.
                endcCellCfg.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);
                
                // Same RnD widening for the NR cell, still restricted to n5.
                endcCellCfg.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);
            }
            
            // Each enum loop is filtered down to a single value, here the Nn environmental
            // condition, so these parameters don't multiply the number of test plan entries.
            configurator.EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn).Rnd
                .All();
            // Only standalone GNSS positioning is offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.GnssStandalone).Rnd
                .All();
            // The signaling protocol loop is reduced to RRC alone.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Rrc).Rnd
                .Filter(x => x == SignalingProtocolType.Rrc);
        }
        #region Core Protocol Procedures

        /// <summary>
        /// Does no protocol checks. It always reports Passed with an empty observation; the local
        /// is copied into the out parameter before returning.
        /// </summary>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            // Starts empty and is never changed, so callers always get an empty string in
            // observarion.
            string observation = string.Empty;

            LbsVerdict result = LbsVerdict.Passed;
            observarion = observation;
            return result;
        }

        /// <summary>
        /// Runs the call sequence in a fixed order: release the active emergency call, wait, mark
        /// the cells as started, then set up and release an IMS mobile-terminated callback. Any
        /// exception from these steps leaves measurementResult unassigned, because the result is
        /// only set at the end.
        /// </summary>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            // Relies on the emergency call that is already up before this method runs, as the log
            // text states; UseEmergencyCall and IsEmergencyCallMandatory are both set in
            // InitializeSettings.
            DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");
            // The MMF rule is activated before the hangup so that it is in place when the bearer
            // is released.
            RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
            // Unsubscribes the attach handler's deactivate-EPS-bearer callback, so the bearer
            // deactivation that follows the hangup is no longer routed to that handler for the
            // rest of the procedure.
            RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            // The 5000 ms wait is the five seconds announced in the log line above.
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            // Sends ATH to hang up the call. The request carries TimeSpan.MaxValue as its timeout
            // and a prompt text asking the operator to hang up and confirm.
            RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
            DslReport.Information("Drop the call");

            // Rewinds the attach handler state to CellsStarted before the callback is placed.
            RatSignaling.DutAttachProcessHandler.State = AttachProcessState.CellsStarted;
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            DslReport.Information("Initiating 2nd step L2M Call (PSAP Callback)");
            // The call setup and release helpers are built on the same common service provider, so
            // both act on the same signaling session.
            ImsMtCallSetup imsCallSetup = new ImsMtCallSetup(RatSignaling.CommonServiceProvider);
            imsCallSetup.EstablishImsMTCall();

            DslReport.Information("Waiting for 5 seconds");
            // Holds the callback for 5000 ms before releasing it.
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            ImsMtCallRelease callRelease = new ImsMtCallRelease(RatSignaling.CommonServiceProvider);
            callRelease.ReleaseMtCall();

            // Reached only when every step above returns normally. It then always yields a regular
            // iteration marked true with the text "Pass".
            measurementResult = new IterationResult(LbsServerIterationStatus.RegularIteration, true, "Pass");
        }

        /// <summary>
        /// Runs common setup and attach before the procedure. InRecoveryMode is passed through so
        /// that setup can take recovery into account.
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", "RunPreamble");
            RatSignaling.PerformCommonSetup(InRecoveryMode);
            RatSignaling.PerformAttach();
            // Pumps the event dispatcher with a zero timeout and a condition that never turns
            // true, processing any events already queued after the attach.
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }

        /// <summary>
        /// The only teardown step is TestCleanUp, called with false.
        /// </summary>
        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", "RunPostamble");
            RatSignaling.TestCleanUp(false);
        }
        #endregion
        /// <summary>
        /// Builds all test parameters into Settings: cells, network option, one time step, LBS
        /// transport, two GNSS scenarios, measurement parameters and limits. Order matters, because
        /// later lines read scenarios inserted earlier.
        /// </summary>
        protected override void InitializeSettings()
        {
            // testStepCfg is only a shorter name for Settings, so every assignment below changes
            // the shared container that the base class uses.
            var testStepCfg = Settings;
            testStepCfg.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO antennas in each direction, no noise
                    // and -85 dBm downlink power. The array order, LTE first and NR second, lines
                    // up with cell indices 0 and 1 in the editor setup.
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
            //Network Architecture Deployment
            testStepCfg.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with one time step and a 60 s timeout. Cast requires every cell setting
            // to be a TimeStepCellSettings and throws InvalidCastException on the first element
            // that isn't.
            testStepCfg.SubTests = new[]
            {
                new SubTestContainer
                {
                // The time step's cells are a new array built from the cell settings assigned
                // above, so it must come after CellSettings is set.
                TimeSteps = new[]
                {
                        new TimeStepSettings
                        {
                            // The timeout is the only per-step value set here; the cells are taken
                            // over unchanged.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = testStepCfg.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // The reference location starts at 0, 0, 0 and is replaced further down by scenario
            // 0's default reference position.
            testStepCfg.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                //Signaling Transport Method
                //Specify the transport method used to send positioning LPP messages between the network and the UE(s) in the signalling test. 
                //Available methods: Control Plane (Default), User Plane(use UDP/IP), User Plane (via L1N as eCSFB). 
                SignalingTransport = SignalingTransportMethod.ControlPlaneSignaling,
                //Angle Format(LPP Reports):
                //Defines which angle format is used in the AGNSS POSITION MESSAGE. Options are signed and unsigned. 
                AngleFormat = PositionAngleFormat.Signed
            };

            #region GNSS Satellites StdPreacqIndex mapping

            #region OTA Scenario
            // Works on a writeable copy of the predefined scenario. All satellites are switched
            // off first, and then exactly eight GPS satellites (1, 4, 11, 17, 19, 20, 23, 28) are
            // set to -130 and marked as simulated.
            IGnssTestScenario otaTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesOta = otaTestScenario.SatellitesCollection;
            satellitesOta.DeactivateAllSatellites();

            SpaceVehicleId svidOta;

            svidOta = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            svidOta = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesOta.SetSatellitePower(svidOta, new PowerLog(-130));
            satellitesOta[svidOta].IsSimulated = true;
            // Inserted at index 0. The reference-location step later reads this scenario back
            // through GetTestScenario(0).
            testStepCfg.LbsSettings.GnssSettings.InsertTestScenario(0, otaTestScenario);
            #endregion

            #region CondTest Scenario
            // The second scenario uses the same pattern with another eight GPS satellites (1, 7,
            // 8, 15, 17, 26, 27, 28) at -130. Satellites 1, 17 and 28 appear in both sets.
            IGnssTestScenario condTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellitesCond = condTestScenario.SatellitesCollection;
            satellitesCond.DeactivateAllSatellites();

            SpaceVehicleId svidCond;

            svidCond = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;
            svidCond = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCond.SetSatellitePower(svidCond, new PowerLog(-130));
            satellitesCond[svidCond].IsSimulated = true;

            // Inserted at index 1, which is the index later chosen as the active scenario.
            testStepCfg.LbsSettings.GnssSettings.InsertTestScenario(1, condTestScenario);



            #endregion
            #endregion

            //Parameter Updates
            testStepCfg.Common.UseEmergencyCall = true;
            // Makes the emergency call mandatory, which RunProcedure depends on when it treats the
            // call as active.
            testStepCfg.Common.IsEmergencyCallMandatory = true;

            // Index 1 selects the second scenario inserted above, so activeScenario must be read
            // after both insertions.
            testStepCfg.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = testStepCfg.LbsSettings.GnssSettings.GetActiveScenario();

            //Time And Date
            //Date And Time Settings------------------------------
            testStepCfg.LbsSettings.GnssSettings.TestEnable = true;
            // Together with TestEnable this sets up an AGNSS performance test driven by the active
            // scenario.
            testStepCfg.LbsSettings.GnssSettings.TestType = GnssTestType.AgnssPerformance;
            // The scenario date and time come from the active scenario's nominal start time.
            testStepCfg.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced to seconds within one day. For example, 100000 s %
            // 86400 gives 13600 s, a time of day of 03:46:40.
            testStepCfg.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % OneDayInSeconds);
            // The scenario start in system time is set to 0.
            testStepCfg.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from scenario 0 even though scenario 1 is active.
            testStepCfg.LbsSettings.ReferenceLocation = testStepCfg.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            //MaximumOffsetTOD
            //This Parameter define the maximum offset between the UE time and the simulated time in CMX.
            //This parameter is configure in Milliseconds. 
            //LTE 3GPP specified limit: MAXOFFSET_MS=1800ms ... see enum "MAXOFFSET_MS".
            testStepCfg.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            //TimeJump4ToD
            //time UE time can jump forward and backward
            testStepCfg.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            //HorizontalAccuracy
            //Value in meter
            testStepCfg.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;

            //ResponseTime LPP QoS IE
            //Value of Duration: 0..120
            testStepCfg.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            //TimeAssistenceType
            //Available for GNSS and GPS
            testStepCfg.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.MeasurementTime;

            //SendEtcReset 
            //Frequency of sending ETC reset in a GNSS test
            testStepCfg.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SetGpsTimeWhenNeeded;

            //ReportingConfiguration
            //If Reporting Configuration is 'SingleShot', define UseSigmaEvaluation
            testStepCfg.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Reporting is single-shot and sigma evaluation is turned off, so the sigma limit list
            // below is configured but not enabled by this flag.
            testStepCfg.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //GnssTestScenarioManager
            testStepCfg.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            // Together with MinOverSeaLevel, this bounds the altitude to 0 to 500 m, and random
            // locations may lie up to 3000 m from the reference position.
            testStepCfg.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            testStepCfg.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // Tags the settings with the GPS performance prechannelization test case.
            testStepCfg.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.GnssStdPrechannelizationGpsPerformance;
            //--------------Limits Settings or Eval Settings--------------------
            #region Define Limits for Horizontal Accuracy 
            testStepCfg.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                //Response Time Limit
                //Response is measured with time until last PA Message
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                //Horizontal Accuracy
                //Horizontal accuracy of 31.3 m for 95% fixes
                //Contest Standalone requires Probablility of fix, 
                //The percentage 95% means we want to check that the position's horizontal error is below the limit for 95.000% of the iterations
                HorizontalAccuracy = Length.FromMeters(31.3),
                //Individual residuals compared to respective truth
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                //Sigma Limit for Horizontal Accuracy
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma67, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma67, 100.0, 95.0),
                },
                NumberOfIterations = 0
            };
            #endregion
            // Called last, once every LBS setting above has been assigned, and passed the
            // completed LbsSettings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(testStepCfg.LbsSettings);
        }
        #region Constants

        /// <summary>
        /// 86400 seconds, the divisor used to fold the GPS time of week into a time of day.
        /// </summary>
        private const int OneDayInSeconds = 24 * 3600;

        #endregion Constants
    }
}
