/*
 * Defines an emergency-call signaling testcase that sets up an EN-DC scenario with one LTE cell
 * and one NR cell, attaches the UE, releases an active E911 call and then dials a second one. The
 * constructor fixes the metadata. ConfigureTestplanEditor limits what the testplan editor offers
 * for bands, bandwidths and enum options. InitializeSettings fills the shared Settings object with
 * cell, network, GNSS, measurement and limit values. RunPreamble must run before RunProcedure, as
 * its documentation states, and RunPostamble cleans up. All steps reach the test system through
 * RatSignaling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.MMF;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using mddb_eps_nas_all;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// This signaling testcase performs a 911 call, answer and UE release followed by a 2nd 911 call on LTE band 2 and NR band n5.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8610 : LbsSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8610"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8610()
        {
            // This GUID is used twice, as the TestcaseId and as the key
            // ReleaseDefinition.IsInRelease uses to decide visibility, so both uses change
            // together.
            var uuid = new Guid("837F57A7-95C5-4DAA-93E8-B6112D48F129");
                // The version is parsed from GitVersionInformation.SemVer in strict style, so a
                // string that is not strict semantic versioning makes SemVersion.Parse throw while
                // the testcase is constructed. RuntimeInfo receives 3 minutes and 1 minute.
                Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8610",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call, Answer, UE Release followed by 2nd 911 Call LTE Band 2 and Band n5",
                TestcaseId = uuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(uuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(1)),
                IsVisibleWhenLicenseMissing = false,
            };

            // This matches the settings below, where UseSigmaEvaluation is false and
            // NumberOfIterations is 0.
            StatisticalEvaluationReqiured = false;
        }

        /// <summary>
        /// Gets test case metadata
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Called when the testplan editor is open to configure the initial values of the generic question dialogs.
        /// </summary>
        /// <param name="configurator">The configurator.</param>
        [SuppressMessage("GlobalResources", "CAT005:All resources", Justification = "<Pending>")]
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is dereferenced right away, so a null argument is rejected here
            // with a named exception instead of failing later.
            if (configurator is null) {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            // The two cells are addressed by index below, 0 as LTE and 1 as NR. This is the same
            // order as CellSettings in InitializeSettings.
            var endcScenario = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth choices per band from LteBandwidthPerCellProvider
            // and is restricted to FDD band 2.
            endcScenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);

            // Only 5 MHz is offered, and it is also the preferred or maximum value, so the NR cell
            // on band n5 has no other bandwidth to pick.
            endcScenario
                .SetupNrCell(1)
                .SetBandwidth(new NrChannelBandwidth[] { NrChannelBandwidth.MHz5 })
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);

            // The extra Rnd options are added only when this availability check returns true. Each
            // branch ends with the same band filter as the standard setup, so both paths stay on
            // band 2 and n5.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endcScenario
                    .SetupLteCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2); // Reduce to one bands, by default all band will available.

                endcScenario
                    .SetupNrCell(1)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5); // Reduce to one bands, by default all band will available.
            }

            // The filter leaves Nn as the only standard environmental condition, while the Rnd
            // branch is opened with All().
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // The standard choice is reduced to UE-based GNSS positioning only.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBasedOnly)
                .Rnd.All();

            // LPP is the only signaling protocol on both the standard and the Rnd path.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP)
                .Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        /// <summary>
        /// Runs the protocol procedure.
        /// </summary>
        /// <param name="observarion">The observation.</param>
        /// <returns>The verdict of the protocol procedure.</returns>
        public override LbsVerdict RunProtocolProcedure(out string observarion)
        {
            // No check runs here, so the verdict is always Passed with an empty observation.
            var obsString = string.Empty;
            var result = LbsVerdict.Passed;

            observarion = obsString;
            return result;
        }

        /// <summary>
        /// Run procedure that must be performed after configuring the cellular and LBS settings.
        /// </summary>
        protected override void RunProcedure(out IIterationResult measurementResult)
        {
            // The procedure starts from an already active emergency call, as this report states.
            DslReport.Information("Initial 911 call is Active. Releasing in 5 seconds.");

            // Initial call release with a MMF. Release the call 5 seconds late
            RatSignaling.CommonServiceProvider.MmfConfigurator.ActivateRule(new LteRrcReconfigRelBearer());
            // The attach error handler is unsubscribed from deactivate EPS bearer context requests
            // before the wait. A bearer deactivation that follows the activated rule then does not
            // reach that handler.
            RatSignaling.CommonServiceProvider.PeerMsgListener.OnEsmDeactivateEpsBearerContextRequest -= RatSignaling.DutAttachProcessHandler.ErrorHandler.HandleDeactivateEpsBearer;
            // This 5000 ms wait lets the rule act before the call is hung up.
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            // hang up the call with ATH in order to not upset timing
            RatSignaling.CommonServiceProvider.AutomationService.SendAtCommand(new AtCommandRequest("ATH", expectResponse: true, TimeSpan.MaxValue, "Hangup the Call and press Ok"));
            // The procedure waits another 5 s after the hang-up so the release settles before the
            // second call is dialed.
            DslReport.Information("Drop the call");
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);

            //2nd call for 911 to check
            DslReport.Information("Initiating 2nd step. Dial yet another E911 call");
            // A new call-setup helper is built on the same service provider and dials the second
            // emergency call. The argument 1 is passed as it stands.
            var setupProcedure = new ImsMoCallSetup(RatSignaling.CommonServiceProvider);
            setupProcedure.EstablishImsMoCall(1);

            DslReport.Information("Waiting for 5 seconds");
            RatSignaling.CommonServiceProvider.DispatcherSleep(5000);
            // The result is always Complete with "Pass". This method does not inspect how the
            // second call turned out.
            measurementResult = new IterationResult(LbsServerIterationStatus.Complete, true, "Pass");
        }

        /// <summary>
        /// The test procedure that must be run before <see cref="LbsSignalingTestcaseBase.RunProcedure"/>
        /// </summary>
        protected override void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", "RunPreamble");
            // Common setup gets the recovery flag so it can act differently in recovery mode.
            // Attach follows once setup is done.
            RatSignaling.PerformCommonSetup(InRecoveryMode);
            RatSignaling.PerformAttach();
            // Events are dispatched with a zero timeout and a stop condition that never becomes
            // true.
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }

        /// <summary>
        /// The postamble used for this testcase.
        /// </summary>
        protected override void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", "RunPostamble");
            // Cleanup is called with false.
            RatSignaling.TestCleanUp(false);
        }

        /// <summary>
        /// This method is called in the reset of the testcases.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both local names, here and further below, refer to the same Settings object.
            // Everything written through either name lands in one container.
            var containerCellSettings = Settings;
            containerCellSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The LTE entry comes first and the NR entry second, matching cell indexes 0
                    // and 1. Both cells use physical cell ID 0, SISO in both directions, no noise
                    // and −85 dBm downlink power.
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
            // Option 3 with EPS fallback off fits the EN-DC scenario configured for the editor.
            containerCellSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            var containerLbsConformance = Settings;

            // There is one subtest with one 60 s time step. CellSettings must be assigned before
            // this point because its current contents are copied into the time step.
            containerLbsConformance.SubTests = new SubTestContainer[]
            {
                new()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = containerLbsConformance.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                }
            };

            // The zero reference location is replaced later in this method by the default
            // reference position of scenario 0.
            containerLbsConformance.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0.0), longitude: new DoubleContest(0.0), altitude: new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.V4_40,
                AngleFormat = PositionAngleFormat.DMS,
            };

            // Each predefined scenario is taken through CreateWriteableCopy before its satellites
            // are edited. Each scenario keeps only eight GPS satellites.
            var firstScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SimulateSatellites(
                firstScenario.SatellitesCollection,
                new SpaceVehicleId(GnssStandard.Gps, 1, -1),
                new SpaceVehicleId(GnssStandard.Gps, 4, -1),
                new SpaceVehicleId(GnssStandard.Gps, 11, -1),
                new SpaceVehicleId(GnssStandard.Gps, 17, -1),
                new SpaceVehicleId(GnssStandard.Gps, 19, -1),
                new SpaceVehicleId(GnssStandard.Gps, 20, -1),
                new SpaceVehicleId(GnssStandard.Gps, 23, -1),
                new SpaceVehicleId(GnssStandard.Gps, 28, -1));
            // The two scenarios go to slots 0 and 1, and the indexes used below refer to these
            // slots.
            containerLbsConformance.LbsSettings.GnssSettings.InsertTestScenario(0, firstScenario);

            var secondScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SimulateSatellites(
                secondScenario.SatellitesCollection,
                new SpaceVehicleId(GnssStandard.Gps, 1, -1),
                new SpaceVehicleId(GnssStandard.Gps, 7, -1),
                new SpaceVehicleId(GnssStandard.Gps, 8, -1),
                new SpaceVehicleId(GnssStandard.Gps, 15, -1),
                new SpaceVehicleId(GnssStandard.Gps, 17, -1),
                new SpaceVehicleId(GnssStandard.Gps, 26, -1),
                new SpaceVehicleId(GnssStandard.Gps, 27, -1),
                new SpaceVehicleId(GnssStandard.Gps, 28, -1));
            containerLbsConformance.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

            containerLbsConformance.Common.UseEmergencyCall = true;
            containerLbsConformance.Common.IsEmergencyCallMandatory = true;

            // Slot 1, the second scenario, becomes active. Its nominal start time drives the
            // measurement clock.
            containerLbsConformance.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = containerLbsConformance.LbsSettings.GnssSettings.GetActiveScenario()!;

            containerLbsConformance.LbsSettings.GnssSettings.TestEnable = true;
            containerLbsConformance.LbsSettings.GnssSettings.TestType = GnssTestType.Gps;
            containerLbsConformance.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds. For example, 200000 s into
            // the week gives 200000 − 2·86400 = 27200 s, which is 07:33:20.
            containerLbsConformance.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek! % 86400);
            containerLbsConformance.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from slot 0, not from the active slot 1. The
            // null-forgiving operators assume both that scenario and its default position exist.
            containerLbsConformance.LbsSettings.ReferenceLocation = containerLbsConformance.LbsSettings.GnssSettings.GetTestScenario(0)!.DefaultReferencePosition!;

            // The time-of-day tolerances are a maximum offset of 1.8 s and a jump of 120 s. The
            // LPP QoS fields request a horizontal accuracy value of 10 and a response time of 20
            // s.
            containerLbsConformance.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            containerLbsConformance.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            containerLbsConformance.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            containerLbsConformance.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Time assistance is off, and reporting is a single shot without sigma evaluation.
            containerLbsConformance.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Off;
            containerLbsConformance.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.I2;
            containerLbsConformance.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            containerLbsConformance.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range is 0 to 500 m, and the random location may lie up to 3000 m from
            // the reference position.
            containerLbsConformance.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            containerLbsConformance.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            containerLbsConformance.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            containerLbsConformance.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test37316p3;

            // The response-time limit of 20.3 s lies just above the 20 s QoS response time
            // requested above. A position passes the accuracy check within 31.3 m. The sigma items
            // hold the value pairs 50/67 and 100/95.
            containerLbsConformance.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.CdfPercentage, 50.0, 67.0),
                        new SigmaXitem(XSigma.CdfPercentage, 100.0, 95.0)
                    },
                NumberOfIterations = 0,
            };

            // This call runs last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(containerLbsConformance.LbsSettings);
        }

        /// <summary>
        /// Deactivates all satellites of the collection and simulates only the given ones with -130 dBm.
        /// </summary>
        /// <param name="satellites">The satellite collection of a scenario.</param>
        /// <param name="satelliteIds">The satellites to simulate.</param>
        private static void SimulateSatellites(SatelliteCollection satellites, params SpaceVehicleId[] satelliteIds)
        {
            // All satellites are deactivated first, so only the IDs passed in end up active. A
            // repeated ID just sets the same satellite twice.
            satellites.DeactivateAllSatellites();
            foreach (var satelliteId in satelliteIds)
            {
                // Each listed satellite gets −130 dBm and is marked as simulated.
                satellites.SetSatellitePower(satelliteId, new PowerLog(-130.0));
                satellites[satelliteId].IsSimulated = true;
            }
        }
    }
}
