/*
 * Builds one A-GNSS test case that sets up a two-cell NR and LTE scenario with EPS fallback and a
 * single-shot, UE-assisted GPS position measurement. The constructor fills in the metadata.
 * ConfigureTestplanEditor narrows the choices offered in the test plan editor to one NR band, one
 * LTE band and fixed loop values. InitializeSettings fills the inherited Settings object in a
 * fixed order: cells, network, one sub-test, LBS defaults, a GNSS scenario with eight simulated
 * GPS satellites, measurement values taken from that scenario, then pass limits. It ends by
 * handing the LBS container to the shared defaults initializer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.EnvironmentVerificationLib;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62793 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62793()
        {
            // The same GUID becomes the TestcaseId and is the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and whether
            // the case is visible.
            var id = new Guid("797543F9-7588-4D90-885F-A39F13294F48");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so a build version string
            // that is not strict semantic versioning makes this constructor throw. RuntimeInfo
            // carries two durations, 24 and 3 minutes.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "62793",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_Nominal Accuracy (N71 - B4)",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Overridden with a public setter; the constructor assigns it once.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Cell index 0 is limited to NR band N71 and index 1 to LTE band 4. The environment loop
        /// is fixed to Nn and the positioning method to UE-assisted satellite-based mode. The
        /// signaling protocol is filtered to Ordinary for reference and again for R&amp;D, where
        /// the other two loops instead enable every R&amp;D value with All.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the only parameter before any configurator call.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested; the NR and LTE setups below use indices 0 and 1 of this
            // scenario.
            var cellScenarioCfg = configurator.SetupCellScenario(2);

            /* NR Cell Settings */
            cellScenarioCfg.SetupNrCell(0).
                SetBandwidthPerBand(new Common.Config.NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N71);

            /* LTE Cell Settings */
            cellScenarioCfg.SetupLteCell(1).
                SetBandwidthPerBand(new Common.Config.LteBandwidthPerCellProvider())
                    .FilterBands(x => x == LteBand.Fdd4);

            // R&D options are added only when the provider reports R&D availability. They enable
            // all bandwidths and the low, mid and high channel types, but stay on the same single
            // band per cell.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                /* NR R&D selection is a subset of the reference options */
                cellScenarioCfg.SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh().FilterBands(x => x== NrBand.N71);

                /* LTE R&D selection is a subset of the reference options */
                cellScenarioCfg.SetupLteCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().FilterBands(x => x== LteBand.Fdd4);
            }

            /* Loop over environmental conditions */
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).
                Rnd.All();

            /* Loop over Gnss Positioning Methods */
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.SupportedByModeUeAssistedSatelliteBased)
                .Rnd
                .All();

            /* Loop over Signalling Protocol */
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Ordinary).
                Rnd.Filter(x => x == SignalingProtocolType.Ordinary);
        }

        /// <summary>
        /// Every assignment below writes into the inherited Settings object through the conformance
        /// alias. The final call to LbsContainerGnssSupport.InitializeDefaultContianer receives the
        /// LBS container only after it is fully filled.
        /// </summary>
        protected override void InitializeSettings()
        {
            var conformance = Settings;
    
            // Define the Cell Settings
            conformance.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise and -85
                    // dBm downlink power. The array order, NR then LTE, mirrors cell indices 0 and
                    // 1 in the editor setup.
                    PhysicalCellId                       = 0,
                    DownlinkAntennaSystem    = AntennaSystem.Siso,
                    UplinkAntennaSystem          = AntennaSystem.Siso,
                    NoiseEnabled                        = false,
                    DownlinkPower                      = -85.dBm(),
                },
                new LteCellSettings
                {
                    PhysicalCellId                       = 0,
                    DownlinkAntennaSystem    = AntennaSystem.Siso,
                    UplinkAntennaSystem          = AntennaSystem.Siso,
                    NoiseEnabled                        = false,
                    DownlinkPower                      = -85.dBm(),
                }
            };
            
            // Deployment option 2 with EpsFallBack set pairs with the EpsFallBack GNSS test type
            // and the emergency call flags set further down.
            conformance.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption                     = NetworkArchitectureDeployment.Option2,
                EpsFallBack                               = true
            };
            // One sub-test with a single 60-second time step.
            conformance.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast followed by ToArray puts the same cell objects into the time
                            // step without copying them, so later changes to a cell here also
                            // change CellSettings. Cast throws InvalidCastException if any cell is
                            // not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = conformance.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
         
            // set the default LBS Settings
            conformance.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0.Degrees(), 0.0.Degrees(), 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // Further customize the test scenario settings
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            // Fake GPS parameters
            var sats = testScenario.SatellitesCollection;

            // Deactivate all by default
            sats.DeactivateAllSatellites();
            
            // After all satellites are deactivated, only GPS vehicles 1, 4, 11, 17, 19, 20, 23 and
            // 28 get -130 power and IsSimulated set, so the scenario runs on eight satellites. All
            // changes are made on testScenario before it is inserted at index 0.
            var gps01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            sats.SetSatellitePower(gps01, new PowerLog(-130));
            sats[gps01].IsSimulated = true;
           
            var gps04 = new SpaceVehicleId(GnssStandard.Gps, 4);
            sats.SetSatellitePower(gps04, new PowerLog(-130));
            sats[gps04].IsSimulated = true;

            var gps11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            sats.SetSatellitePower(gps11, new PowerLog(-130));
            sats[gps11].IsSimulated = true;

            var gps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            sats.SetSatellitePower(gps17, new PowerLog(-130));
            sats[gps17].IsSimulated = true;

            var gps19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            sats.SetSatellitePower(gps19, new PowerLog(-130));
            sats[gps19].IsSimulated = true;

            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            sats.SetSatellitePower(gps20, new PowerLog(-130));
            sats[gps20].IsSimulated = true;

            var gps23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            sats.SetSatellitePower(gps23, new PowerLog(-130));
            sats[gps23].IsSimulated = true;

            var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            sats.SetSatellitePower(gps28, new PowerLog(-130));
            sats[gps28].IsSimulated = true;

            // Test Configurations    
            conformance.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Eps Fallback testcase is an emergency call test case, so need to initialize common emergency properties
            conformance.Common.UseEmergencyCall = true;
            // The emergency call is both used and mandatory for this case.
            conformance.Common.IsEmergencyCallMandatory = true;  
                  
            // Configure the scenario to use
            conformance.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario is read only after ActiveScenario is set, and its
            // NominalStartTime feeds the measurement settings below. Reordering these lines would
            // make those values come from a different scenario.
            var activeTestScenario = conformance.LbsSettings.GnssSettings.GetActiveScenario();

            conformance.LbsSettings.GnssSettings.TestEnable = true;
            // The test type must match the EPS fallback network settings above.
            conformance.LbsSettings.GnssSettings.TestType = GnssTestType.EpsFallBack;

            /* NOTE: the following settings are applied over the ones configured in the test scenario.
             * This way, they can be previously tweaked if needed.
             */

            // Measurement settings
            conformance.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // The day's time is the GPS time of week modulo 86400 seconds. For example, 200000 s
            // of the week gives 200000 % 86400 = 27200 s, which is 07:33:20.
            conformance.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            conformance.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Replaces the 0°, 0°, 0 m reference location set earlier with the default reference
            // position of the scenario inserted at index 0.
            conformance.LbsSettings.ReferenceLocation = conformance.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            conformance.LbsSettings.MeasurementSettings.MaximumOffset4ToD                    = TimeSpan.FromMilliseconds(1800);
            conformance.LbsSettings.MeasurementSettings.TimeJump4ToD                                  = TimeSpan.FromSeconds(120);
            // Sets the QoS values requested from the UE over LPP: 10 m horizontal accuracy and a
            // 20 s response time. The pass limits below are looser, at 31.3 m and 20.3 s, over 30
            // iterations.
            conformance.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie  = 10;
            conformance.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            conformance.LbsSettings.MeasurementSettings.TimeAssistanceType   = GnssTimeAssistanceType.SntpIoc;
            conformance.LbsSettings.MeasurementSettings.SendEtcResetFrequency                 = EtcResetSendingFrequencyType.EveryReq;
            conformance.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off here even though sigma limits of 67 % and 95 % are defined
            // in the limits container below.
            conformance.LbsSettings.MeasurementSettings.UseSigmaEvaluation     = false;    

            // Network settings
            conformance.LbsSettings.GnssSettings.MinOverSeaLevel  = 0.0.Meters();
            // Together with the 3000 m random offset on the next line, this bounds the test
            // locations: altitude from 0 to 500 m, and horizontal position within 3 km of the
            // reference.
            conformance.LbsSettings.GnssSettings.MaxOverSeaLevel  = 500.0.Meters();     
            conformance.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            conformance.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTestScenario;
   
            // Limits settings
            conformance.LbsbsLimitsSettings = new LbsLimitsContainer
                {
                    ResponseTimeLimit        = TimeSpan.FromSeconds(20.3), // Test case 3GPP: 20.3s
                    HorizontalAccuracy          = 31.3.Meters(), // Test case 3GPP: 31.3m(r16); 66m(-r15)
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual                  = null,   // Test case 3GPP: Does not support this criterion
                    MinimumResidual                   = null,  // Test case 3GPP: Does not support this criterion
                    SigmaLimitsHorizontalAccuracy    = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Default, 50, 67),         // Test case 3GPP: 67% for 31.3m(r16); 50m for 68% (-r15)
                    new SigmaXitem(XSigma.Default, 100, 95),    // Test case 3GPP: 95% within 2*31.3m(r16); 2*(66m)(-r15)
                },
                    NumberOfIterations                                                   = 30, // Test case 3GPP: 30                               
                }; 

            // Setup the LBS defaults for this Testcase
            LbsContainerGnssSupport.InitializeDefaultContianer(conformance.LbsSettings);
        }
    }
}
