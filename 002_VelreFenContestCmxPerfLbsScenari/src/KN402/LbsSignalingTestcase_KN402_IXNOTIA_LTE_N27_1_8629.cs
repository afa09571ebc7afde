/*
 * Defines one location-based signaling test case that runs on a two-cell LTE plus NR EN-DC setup.
 * The constructor registers the metadata, and ConfigureTestplanEditor narrows the selectable
 * options to LTE band 12, NR band n66, UE-assisted GNSS, RRC and the Nn condition.
 * InitializeSettings fills the shared Settings object with cells, network option, one timed
 * subtest, two GPS scenarios and result limits. The preamble sets up and attaches, the procedure
 * ends the initial emergency call and then sets up and releases a mobile-terminated IMS call, and
 * the postamble cleans up.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// KN402 A-GNSS, Signaling tests, CCA Option 3, Sub-Clause 7.4.2
    /// The metadata below is used to display test case information in the test report and the Contest UI.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8629 : LbsSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance and switches statistical evaluation off, which
        /// matches UseSigmaEvaluation being set to false in InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8629()
        {
            // The same Guid serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it affects both.
            Guid testMetadataGuid = new Guid("8BC78307-A466-449F-A5D3-90AEBB1AA5A0");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8629",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call followed by L2M Call (PSAP Callback) LTE Band 12 and Band n66",
                TestcaseId = testMetadataGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testMetadataGuid),
                RuntimeInfo = new RuntimeInfo((TimeSpan.FromMinutes(3)), TimeSpan.FromMinutes(1)),
                IsVisibleWhenLicenseMissing = false,
            };
            StatisticalEvaluationReqiured = false;
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Only narrows the choices the test plan editor offers; it does not touch Settings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails before any editor setup, so a null configurator leaves nothing partly
            // configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested, matching the two entries that InitializeSettings puts in
            // Settings.CellSettings.
            var configuratorCellScenarioEndc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // Cell 0 is LTE, gets its bandwidth from the per-band provider, and is limited to FDD
            // band 12.
            configuratorCellScenarioEndc.SetupLteCell(0)
                .SetBandwidthPerBand(new Common.Config.LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);
            // Cell 1 is NR, fixed at 10 MHz for both bandwidth settings and limited to band n66.
            configuratorCellScenarioEndc.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz10).SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10).FilterBands(x => x == NrBand.N66);

            // With R&D availability, both cells allow every bandwidth and low, mid and high
            // channels, but the band filters stay the same.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                configuratorCellScenarioEndc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd12);
                configuratorCellScenarioEndc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N66);
            }
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted)
                .Rnd.All();

            // RRC is kept as the only protocol in the normal view and again in the R&D view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Rrc)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Rrc);
        }

        /// <summary>
        /// Returns Passed with an empty observation in every case, because no protocol messages are
        /// checked here.
        /// </summary>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            var obs = string.Empty;
            const LbsVerdict verdict = LbsVerdict.Passed;
            observarion = obs;
            return verdict;
        }

        /// <summary>
        /// The steps must stay in this order, because the second call is only set up after the
        /// first call has been dropped and the attach state has been reset.
        /// </summary>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");
            // Activates the bearer-release reconfiguration rule and removes the error handler's
            // subscription, so an EPS bearer deactivation request during this release no longer
            // reaches HandleDeactivateEpsBearer.
            RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new Common.MMF.LteRrcReconfigRelBearer());
            RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -=
                RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            // This 5000 ms wait is the delay announced by the preceding log line.
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // Sends ATH with a TimeSpan.MaxValue timeout and a prompt text asking for the call to
            // be hung up and confirmed.
            RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new Common.HelperInterfaces.AtCommandRequest("ATH", true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
            DslReport.Information("Drop the call");
            // Moves the attach handler back to CellsStarted after the drop, before the
            // mobile-terminated call is set up.
            RatSignaling.DutAttachProcessHandler.State = AttachProcessState.CellsStarted;
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            //Initiate 2nd step L2M Call(PSAP Callback)
            DslReport.Information("Initiating 2nd step L2M Call (PSAP Callback)");
            // The callback is set up as a mobile-terminated IMS call through the same service
            // provider and released after a 5 second wait.
            var imsMtCallSetup = new ImsMtCallSetup(RatSignaling.CommonServiceProvider);
            imsMtCallSetup.EstablishImsMTCall();           
            DslReport.Information("Waiting for 5 seconds");
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
                        
            var imsMTCallRelease = new ImsMtCallRelease(RatSignaling.CommonServiceProvider);
            imsMTCallRelease.ReleaseMtCall(); 
            // The result is built without checking anything: status None, flag true and the text
            // "Pass", whatever happened in the calls above.
            measurementResult = new IterationResult(LbsServerIterationStatus.None, true, "Pass");
        }

        /// <summary>
        /// Runs common setup with the current recovery flag, attaches the device, then calls
        /// DispatchEvents with a zero timeout and a stop condition that never becomes true.
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", nameof(RunPreamble));
            RatSignaling.PerformCommonSetup(InRecoveryMode);
            RatSignaling.PerformAttach();
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () =>
            false
            );
        }

        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", nameof(RunPostamble));
            // Cleanup always passes InRecover false, while the preamble passes the actual
            // InRecoveryMode value.
            RatSignaling.TestCleanUp(InRecover: false);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Order matters: the LTE entry is cell 0 and the NR entry is cell 1, as in
            // ConfigureTestplanEditor. Both use PCI 0, SISO in both directions, no noise and −85
            // dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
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
                    DownlinkPower = -85.0.dBm(),
                },
        };

            // Option 3 is the EN-DC deployment that the editor sets up with SetupEnDc, and EPS
            // fallback is disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with a single 60 second time step that reuses the cell settings. Cast
            // plus ToArray enumerates at once and throws InvalidCastException if any cell entry is
            // not a TimeStepCellSettings.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The reference location starts at 0, 0 with zero height and is replaced further down
            // by scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, new Length(0)),
                SignalingTransport = SignalingTransportMethod.Both,
                AngleFormat = PositionAngleFormat.DecimalDegrees,
            };
            // Works on a writeable copy so the shared predefined scenario is not changed. It
            // deactivates all satellites, re-enables GPS 1, 4, 11, 17, 19, 20, 23 and 28 at power
            // −130.0 as simulated, and inserts the result at index 0.
            var gnssTestScenario0 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var sateliteCollectionList0 = gnssTestScenario0.SatellitesCollection;
            sateliteCollectionList0.DeactivateAllSatellites();
            var sat0_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_1, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_1].IsSimulated = true;
            // active sat
            var sat0_2 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_2, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_2].IsSimulated = true;
            var sat0_3 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_3, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_3].IsSimulated = true;
            // active sat
            var sat0_4 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_4, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_4].IsSimulated = true;
            var sat0_5 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_5, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_5].IsSimulated = true;
            var sat0_6 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_6, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_6].IsSimulated = true;
            var sat0_7 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_7, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_7].IsSimulated = true;
            var sat0_8 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            sateliteCollectionList0.SetSatellitePower(sat0_8, new PowerLog(-130.0));
            sateliteCollectionList0[sat0_8].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario0);

            // Scenario 1 follows the same pattern with GPS 1, 7, 8, 15, 17, 26, 27 and 28. Only
            // GPS 1, 17 and 28 also appear in scenario 0.
            var gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var sateliteCollectionList1 = gnssTestScenario1.SatellitesCollection;
            sateliteCollectionList1.DeactivateAllSatellites();
            // no visible sat
            var sat1_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_1, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_1].IsSimulated = true;
            // Not visible from the previous TestScenario, can be simulated only in addition to GPS 17
            var sat1_2 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_2, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_2].IsSimulated = true;
            // Not visible from the previous TestScenario, can be simulated only in addition to GPS 17
            var sat1_3 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_3, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_3].IsSimulated = true;
            // no visible sat
            var sat1_4 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_4, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_4].IsSimulated = true;
            var sat1_5 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_5, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_5].IsSimulated = true;
            // not simulated by GPS Scenario 1
            var sat1_6 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_6, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_6].IsSimulated = true;
            var sat1_7 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_7, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_7].IsSimulated = true;
            var sat1_8 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            sateliteCollectionList1.SetSatellitePower(sat1_8, new PowerLog(-130.0));
            sateliteCollectionList1[sat1_8].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario1);

            // Marks the emergency call as both used and mandatory, which the procedure relies on
            // when it releases an already active 911 call.
            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;

            // Index 1 selects the second inserted scenario, and its nominal start time drives the
            // scenario date and time of day below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var selectedGnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SensitivityTest;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedGnssTestScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day of 86400 seconds; for
            // example, a time of week of 200000 s gives 200000 − 172800 = 27200 s, which is
            // 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(selectedGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position comes from scenario 0, even though scenario 1 is the active
            // one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); // according to section 6.3.4.1
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // according to section 6.3.3.1    
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10; //according to 3GPP TR 36.509
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); //according to 3GPP TR 36.509
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NetworkTimeTiming; //according to 3GPP TR 36.509 AGNSS Time Assistance is > NTT
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EverySetupHo;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Heights are limited to 0–500 m, and random locations may be up to 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.d31;

            // The pass limits are 20.3 s for response time and 31.3 m for horizontal accuracy, set
            // apart from the 20 s and 10 m values sent in the LPP QoS elements. The residual
            // limits are null, the minimum residual count and iteration count are 0, and two sigma
            // entries are given even though sigma evaluation is off.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.300),

                MinimumNumberOfResiduals = 0,

                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma90, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // Runs last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
