/*
 * Defines one KN503 GNSS positioning signaling testcase by filling fixed data into the base
 * class's hooks. The constructor builds the metadata. ConfigureTestplanEditor limits the test plan
 * editor to an NR cell on band N41 and an LTE cell on band Fdd4, each with one fixed choice for
 * environment, positioning method and protocol. InitializeSettings fills the shared Settings
 * container: cells, network, subtest, LBS, a GNSS scenario with eight GPS satellites, LPPe,
 * measurement and limit values. Order inside InitializeSettings matters, because later steps read
 * values written by earlier ones: the cell array, the inserted scenario and the active scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;
using ITestMetadata = VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ITestMetadata;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    /// <summary>
    /// Sealed testcase that only overrides the editor configuration and settings hooks of
    /// LbsGnssSignalingTestcaseBase; the test flow itself is not shown here.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62791 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62791()
        {
            // The same Guid is both the testcase identity and the key for the release visibility
            // check below, so changing it affects both.
            var id = new Guid("A7EEC80F-3152-4CAB-8A9C-F06E6C813C2C");

            // The version comes from the build's GitVersionInformation, and strict parsing makes
            // the constructor throw if that string is not strict semantic versioning.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "62791",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_LPPe_UP (N41 - B4)",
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
        /// Set once in the constructor and replaced only if a caller assigns it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #region Overrides of TestcaseBase

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any editor setup is attempted.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cell slots: index 0 is set up as NR and index 1 as LTE, the same order as the
            // CellSettings array built in InitializeSettings.
            var cellScenarioSetup = configurator.SetupCellScenario(2);

            // The bandwidth provider supplies bandwidths per band, and the filter keeps only N41,
            // so no other NR band can be picked.
            _ = cellScenarioSetup.SetupNrCell(0)
                                 //Frequency 
                                 .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                 .FilterBands(x => x == NrBand.N41);

            // Same pattern for the LTE slot, keeping only band Fdd4.
            _ = cellScenarioSetup.SetupLteCell(1)
                                 //Frequency
                                 .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                                 .FilterBands(x => x == LteBand.Fdd4);
            // When RnD availability is reported, the Rnd view of each cell also gets all
            // bandwidths and low, mid and high channels, still filtered to the same single band as
            // the normal view.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = cellScenarioSetup.SetupNrCell(0)
                                     .Rnd.EnableAllBandwidths()
                                     .SetChannelTypeLowMidHigh()
                                     .FilterBands(x => x == NrBand.N41);

                _ = cellScenarioSetup.SetupLteCell(1)
                                     .Rnd.EnableAllBandwidths()
                                     .SetChannelTypeLowMidHigh()
                                     .FilterBands(x => x == LteBand.Fdd4);
            }

            // Only EnvironmentalCondition.Nn stays selectable, matching the table in the comment
            // above; Rnd.All() is applied to the filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                        //UE Condition Enviromental Condition	RC Multipath	Orientation Type
                        //RC	          Nn                  None	            RC1
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            // Positioning is fixed to MS-based GNSS.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.MsBased)
                        .Rnd.All();

            // The protocol is Lpp in both the normal and the Rnd filter; LPPe is switched on
            // separately in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        #endregion

        #region Overrides of LbsGnssSignalingTestcaseBase

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Every setting below is written through this local name for the Settings container.
            LbsConformanceContainer cmxContainer = Settings;

            // The NR and LTE entries both use physical cell id 0, SISO in both directions, no
            // noise, and the dBm(85) value negated, which the inline comment gives as -85 dBm.
            cmxContainer.CellSettings = new ICellSettingsCommon[]
            {
                
                new NrCellSettings
                {
                    PhysicalCellId = 0u,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85d), // PCC -85dBm 
                },
                
                new LteCellSettings
                {
                    PhysicalCellId = 0u,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85d), // PCC -85dBm 
                },
            };

            // Deployment Option2 together with EPS fallback set to true.
            cmxContainer.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true
            };

            // One subtest with one time step.
            cmxContainer.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step has a 60 s timeout.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast<TimeStepCellSettings> runs in ToArray and throws
                            // InvalidCastException if any cell entry is not that type, so
                            // CellSettings must be filled first and any new cell settings type
                            // must derive from it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = cmxContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is overwritten later in this method by the scenario's
            // default reference position.
            cmxContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // All satellite changes below apply to the copy returned here.
            IGnssTestScenario scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // Each of the blocks below selects one GPS satellite, sets its power to -130 and marks
            // it as simulated.
            SatelliteCollection satellitesCollection = scenario.SatellitesCollection;
            // Everything is switched off first, so exactly the eight GPS satellites 1, 4, 11, 17,
            // 19, 20, 23 and 28 are active afterwards.
            satellitesCollection.DeactivateAllSatellites();

            var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 1);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 4);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 17);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 19);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 20);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, sv: 23);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satellitesCollection[spaceVehicle].IsSimulated = true;

            // The modified copy goes in at index 0; the reference position step further down reads
            // that index back.
            cmxContainer.LbsSettings.GnssSettings.InsertTestScenario(0, scenario); // here set indexVal to use in activescenario

            // LPPe Settings
            cmxContainer.Common.UseEmergencyCall = true;
            // The emergency call is both used and marked mandatory.
            cmxContainer.Common.IsEmergencyCallMandatory = true;

            // The active scenario is read after it is selected, so its NominalStartTime is
            // available for the measurement settings below.
            cmxContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = cmxContainer.LbsSettings.GnssSettings.GetActiveScenario();

            // String Equals is case sensitive: only the exact value "True" skips LPPe, while
            // "true", "False" or any other text leaves LPPe enabled.
            if (!TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
            {
                // Enables the LPPe test with barometric value verification and LPPe transport.
                cmxContainer.LbsSettings.LppeSettings.TestEnable = true;
                cmxContainer.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
                cmxContainer.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
            }

            // GNSS Settings
            cmxContainer.LbsSettings.GnssSettings.TestEnable = true;
            // GNSS runs as a measurement-only test.
            cmxContainer.LbsSettings.GnssSettings.TestType = GnssTestType.MeasurementOnly;
            cmxContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day; for example, 190000 s gives
            // 190000 - 2·86400 = 17200 s, which is 04:46:40.
            cmxContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400); // Get TimeOfDay for .PDB file
            // The scenario start is set to system time 0.
            cmxContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Replaces the zero location set earlier with the default position of the scenario at
            // index 0.
            cmxContainer.LbsSettings.ReferenceLocation = cmxContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Values for the ToD checks: maximum offset 1800 ms and time jump 120 s.
            cmxContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            cmxContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS IE requests 10 as horizontal accuracy and a 20 s response time.
            cmxContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            cmxContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            cmxContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gnss;
            cmxContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NotSet;
            cmxContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            cmxContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range is 0 to 500 m, and random locations may lie up to 3000 m from the
            // reference position.
            cmxContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0d); // 0m to 500m
            cmxContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500d);
            cmxContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000d); // 3km
            cmxContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC7614_StandaloneGnskMeas;

            // Prepare and set CMW Limit Values
            cmxContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // Spec: 20s
                HorizontalAccuracy = Length.FromMeters(31.3),    // Spec: 30m
                MinimumNumberOfResiduals = 0,

                // Parameters, that are not used anymore. Due to refactoring subclaus 4 parameters, these parameters seem to be not used anymore. 
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.ChanceOfFailureA, 50, 67),  // 50m/67%
                    new SigmaXitem(XSigma.ChanceOfFailureA, 100, 95), // 100m/95%
                },
                NumberOfIterations = 30
            };

            // Runs last, after the limits container has been filled: response time 20.3 s against
            // a 20 s spec, accuracy 31.3 m against 30 m, sigma items 50 m/67 % and 100 m/95 %, and
            // 30 iterations. This call therefore receives LbsSettings with every value above
            // already set.
            LbsContainerGnssSupport.InitializeDefaultContianer(cmxContainer.LbsSettings);
        }

        #endregion
    }
}
