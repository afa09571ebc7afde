using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    /// <summary>
    /// TS 37.571-1, Section 13.7.1 - LBS/GNSS Signaling/A-GPS L1 C/A Moving scenario/EN-DC/FR1 (Rel-14 Onwards)
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_7_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC111_Ts37_571_13_7_1"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC111_Ts37_571_13_7_1()
        {
            // The same id feeds both TestcaseId and the release-visibility lookup, so changing it
            // changes the test's identity and whether it is shown at all.
            var testcaseId = new Guid(g: "4283B157-8F06-429F-BE8F-7A614642F42A");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-1",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Moving scenario and periodic update EN-DC FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Gets or sets the metadata of this test case.
        /// </summary>
        public override VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testplanEditor of the test case. The provided <see cref="ITestplanEditorConfigurator"/> is used to configure the test plan.
        /// It is possible to create subconfigurations by calling <see cref="ITestplanEditorEntry.CreateSubconfiguration()"/> and to link this to the current configuration.
        /// As soon as ITestplanEditorConfigurator.Configure () is called, the subconfigurations are generated and the setting of the superordinate configurator are applied.
        /// It is recommended to keep the number of combinations as low as possible. This means that not all possible scenarios should be tested.
        /// On the other hand, all important effects of a test case should be tested.
        /// </summary>
        /// <param name="configurator">ITestplanEditorConfigurator to configure the test plan.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once, before any cell or loop setup takes place.
            if (configurator is null)
            {
                throw new ArgumentNullException(paramName: nameof(configurator), message: $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The scenario uses two cells paired as EN-DC. Cell 0 is the LTE anchor and cell 1 is
            // the NR cell, matching the order of Settings.CellSettings below.
            var default_lte_nr_cell =
                configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);

            default_lte_nr_cell.SetupLteCell(0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            default_lte_nr_cell.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(band => NrBandExtensions.EnumValuesFr1.Contains(band) && band != NrBand.None);  // Keep only bands in FR1 in combinations

            // The extra R&D combinations, which cover all bandwidths and the low, mid and high
            // channels, are added only when R&D availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                default_lte_nr_cell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                default_lte_nr_cell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Configuration of LBS testcase-specific parameters like Positioning method, Test environment and Protocol
            // sequence of enumloops gives hierarchy of configurations
            configurator.EnumLoop<EnvironmentalCondition>()   // test environment: NN, LL, LN, LH
                           .Filter(enabledEnvironments => enabledEnvironments == EnvironmentalCondition.Nn ||
                                                           enabledEnvironments == EnvironmentalCondition.Ll ||
                                                           enabledEnvironments == EnvironmentalCondition.Ln ||
                                                           enabledEnvironments == EnvironmentalCondition.Lh)
                           .Rnd.All();
            // Only the UE-based methods are offered, with and without assistance, so every
            // combination has the phone compute its own position.
            configurator.EnumLoop<GnssPositioningMethod>()    // Positioning method type
                          .Filter(positioningMethods => positioningMethods == GnssPositioningMethod.UeBasedStandalone ||
                                 positioningMethods == GnssPositioningMethod.UeBasedWithAssistance)
                          .Rnd.All();

            // The same LPP filter is applied to both the regular loop and the R&D loop, so no
            // other protocol reaches any combination.
            configurator.EnumLoop<SignalingProtocolType>()    // Protocol type: LPP
              .Filter(protocolType => protocolType == SignalingProtocolType.LPP)
              .Rnd.Filter(protocolType => protocolType == SignalingProtocolType.LPP);
        }


        /// <summary> Initializes all setting container </summary>
        protected override void InitializeSettings()
        {
            // Conformance Container
            Settings.CellSettings =
                new ICellSettingsCommon[]
                 {
                        new LteCellSettings
                        {
                            // Both the LTE cell and the NR cell use physical cell id 0. The two
                            // ids belong to different radio technologies, so they can be the same.
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = AntennaSystem.Siso,
                            UplinkAntennaSystem = AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85.0.dBm(),
                        },new NrCellSettings
                        {
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = AntennaSystem.Siso,
                            UplinkAntennaSystem = AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85.0.dBm(),
                        }
                 };

            // Option3 is the non-standalone deployment in which NR is added to an LTE anchor,
            // which is what the EN-DC cell setup above requires.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            Settings.SubTests = new[]
            {
              new SubTestContainer()
              {
                TimeSteps = new[]
                                 {
                                    new TimeStepSettings
                                    {
                                      // The single time step ends after 60 s. Every cell setting
                                      // is cast to the time-step cell type, so each entry in
                                      // CellSettings must support that cast or ToArray throws.
                                      Timeout = TimeSpan.FromSeconds(60), // T2
                                      Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                    }
                                 }
              }
            };

            #region LBS Settings 
            {
                Settings.LbsSettings = new LbsSettingsContainer()
                {
                    ReferenceLocation = new LocationSpherical(latitude: 0.0, longitude: 0.0, altitude: 0.0.Meters()),  
                    SignalingTransport = SignalingTransportMethod.SendSignalingMessageBin, 
                    AngleFormat = PositionAngleFormat.DegreeMinuteSecond
                };
                // A writeable copy is taken from the read-only predefined scenario, so the
                // satellite changes below apply only to this test and leave the shared scenario
                // untouched.
                IGnssTestScenario defaultScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1).CreateWriteableCopy();
                {
                  SatelliteCollection satCol = defaultScenario.SatellitesCollection;
                  // Every satellite is turned off first, so only the five GPS vehicles enabled
                  // below are simulated, each at -130 power.
                  satCol.DeactivateAllSatellites();

                  SpaceVehicleId gps_7_id = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
                  satCol.SetSatellitePower(gps_7_id, new PowerLog(-130));
                  satCol[gps_7_id].IsSimulated = true;

                  SpaceVehicleId gps_8_id = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                  satCol.SetSatellitePower(gps_8_id, new PowerLog(-130));
                  satCol[gps_8_id].IsSimulated = true;

                  SpaceVehicleId gps_17_id = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                  satCol.SetSatellitePower(gps_17_id, new PowerLog(-130));
                  satCol[gps_17_id].IsSimulated = true;

                  SpaceVehicleId gps_27_id = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
                  satCol.SetSatellitePower(gps_27_id, new PowerLog(-130));
                  satCol[gps_27_id].IsSimulated = true;

                  SpaceVehicleId gps_28_id = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                  satCol.SetSatellitePower(gps_28_id, new PowerLog(-130));
                  satCol[gps_28_id].IsSimulated = true;

                }

                // The edited copy goes in at index 0, and the reference position is later read
                // from that same index.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, defaultScenario);  // This has to be configured before scenario activation
                Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
                IGnssTestScenario scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

                Settings.LbsSettings.GnssSettings.TestEnable = true;
                Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Tc3Gpp;
                Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
                // GPS time of week counts seconds from the start of the week, so taking it modulo
                // 86400 (seconds per day) leaves the time within the current day. For example,
                // 200000 s of the week gives 200000 % 86400 = 27200 s, which is 07:33:20.
                Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
                Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = (0.0);
                // This replaces the zero reference location set when the container was created
                // with the default reference position of the scenario inserted at index 0. Any
                // location given in the initializer above therefore never stays in effect.
                Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

                // TC position percentile and comparison of  sigma
                Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);   // 1.8 second, the limit of the absolute ToD difference
                // Relative ToD jumps up to 120 s are still accepted once adjusted, whereas the
                // absolute difference is held to 1.8 s.
                Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);   // the limit of the adjusted relative ToD difference 

                Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // comes from 3GPP requirements
                Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2); // comes from 3GPP requirements
                Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.DelayCompensation;   // a good way to provide accuracy time to UE, see TS37.571-1 Annex-O, O.8
                Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnEvery4ToD;  // a good way to sync test envelope to ToD
                Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;

                // Primary Criteria (PC) --> Response time: the time it takes from when the LPP: Measurement Request is sent to when the LPP: Measurement Response is received by SS.
                Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900); // 15 min --> The simulation time, i.e. the sum of Response time per sample is used as a measurement duration
                // If no fix response arrives within 240 s, the request counts as timed out.
                Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
                // Reports keep coming with no fixed count, one every 2 s. Over the 900 s
                // measurement duration this gives about 900 / 2 = 450 position reports.
                Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);  

                // gnss simulation general settings
                Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.00.Meters();  // user height above mean sea level, i.e. geoid (approximately same as orthometric)
                Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();   // user height above mean sea level, i.e. geoid (approximately same as orthometric)
                Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters(); // each packet is distributed randomly in maximum circle of radius MaxRandomLocationOffsetToRefPosition
                Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTestScenarioForSubclause7;
            }
            #endregion

            // LBS Limits Container 
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
              ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
              HorizontalAccuracy = Length.FromMeters(101.3),
              MinimumNumberOfResiduals = 0,  // this evaluation is based on one or more samples
              MaximumResidual = null, // Fixes are removed (ie not used) if residual > MaximumResidual
              MinimumResidual = null, // Fixes are removed if residual < MinimumResidual
              SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() {new SigmaXitem(XSigma.K6pz, 50.0, 67.0), new SigmaXitem(XSigma.K6pz, 100.0, 95.0 )},
              NumberOfIterations = 0   // evaluation values are combined on this many subsequent test case iterations
            };

            // This runs last so that the default filling works on the LBS settings already set
            // above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
