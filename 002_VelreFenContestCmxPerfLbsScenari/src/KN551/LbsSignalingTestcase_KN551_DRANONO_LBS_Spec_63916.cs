/*
 * Defines one GNSS location test case that pairs an LTE cell with an NR cell, restricts which
 * bands and loop values the test plan editor offers, and fills the settings the base class runs
 * with. The constructor sets the metadata, ConfigureTestplanEditor narrows the editor choices, and
 * InitializeSettings builds the cells, network, one timed sub-test, two satellite scenarios and
 * the measurement and limit values. InitializeSettings reads Settings.CellSettings after writing
 * it and takes the active scenario's start time after the scenarios are inserted, so its steps
 * must stay in this order.
 */
using System;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Logging;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN551;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN551
{
    /// <summary>
    /// Sealed test case whose behaviour beyond metadata comes from LbsGnssSignalingTestcaseBase; it
    /// only supplies editor filters and concrete settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63916 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same Guid is used both as TestcaseId and as the key for
        /// ReleaseDefinition.IsInRelease, so changing it changes identity and visibility together.
        /// </summary>
        public LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63916() : base()
        {
            var guidTestCase = new Guid("79FC9F84-2552-4103-9C25-72AFE2DE2A06");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so a build version string
            // that is not strict semantic versioning makes the constructor throw. RuntimeInfo
            // receives 24 and 3 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "63916", TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict), TestcaseDescription = "AGPS_FR2_MSB_LPPe_UP (B66-N261)",
                TestcaseId = guidTestCase, RadioAccessTechnologies = "Lte,Nr", RsProductInformation = Products.KN551,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1, IsVisible = ReleaseDefinition.IsInRelease(guidTestCase),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Holds the object built in the constructor; the setter lets the base type or callers
        /// replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup, because every later step calls into
            // it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Both cell setups below go through this object, with cell index 0 for LTE and index 1
            // for NR.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc scenarioConfigurator =
        configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // Cell 0 keeps only band Fdd66, with bandwidths taken from the LTE provider.
            scenarioConfigurator.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd66);

            // Cell 1 keeps only band N41 in the editor, while InitializeSettings sets the NR
            // cell's Fr2Band to N261.
            scenarioConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            // Optionally perform an RnD scan if Rnd is available for this testcase
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The Rnd side repeats the same single-band filters but enables every bandwidth
                // and the low, mid and high channel types. This happens only when the availability
                // check returns true.
                scenarioConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().FilterBands(band => band == LteBand.Fdd66);
                scenarioConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().FilterBands(band => band == NrBand.N41);;
            }

            // Each loop is filtered to a single value, so the editor offers one environmental
            // condition, one positioning method and one protocol type. The third loop also limits
            // its Rnd side to the same value instead of allowing all.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Umts)
                .Rnd.Filter(x => x == SignalingProtocolType.Umts);
        }

        /// <summary>
        /// Builds the complete settings tree for a run; later parts read values written by earlier
        /// ones.
        /// </summary>
        protected override void InitializeSettings()
        {

            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                #region NR
                new NrCellSettings
                {
                          
                    PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm(),
                    EnableFr2 = true,
                    Fr2Band = NrBand.N261,
                }
                #endregion NR
            };

            // Option3 deployment with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with one time step of 60 seconds.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Enumerable.Cast throws InvalidCastException unless both cell
                            // settings objects can be cast to TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
                SignalingTransport = SignalingTransportMethod.Mac,
                AngleFormat = PositionAngleFormat.Degrees,
            };
            // Scenario 1 starts from the named template. After every satellite is deactivated,
            // eight GPS vehicles (1, 4, 11, 17, 19, 20, 23, 28) are each set to -130 and marked
            // simulated.
            var referenceScenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var reference1SatelliteCollection = referenceScenario1.SatellitesCollection;
            reference1SatelliteCollection.DeactivateAllSatellites();
            var geostationary1Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            reference1SatelliteCollection.SetSatellitePower(geostationary1Id, new PowerLog(-130d));
            reference1SatelliteCollection[geostationary1Id].IsSimulated = true;
            var geostationary2Id = new SpaceVehicleId(GnssStandard.Gps, 4);
            reference1SatelliteCollection.SetSatellitePower(geostationary2Id, new PowerLog(-130d));
            reference1SatelliteCollection[geostationary2Id].IsSimulated = true;
            var non_geostationary1id = new SpaceVehicleId(GnssStandard.Gps, 11);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary1id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary1id].IsSimulated = true;
            var non_geostationary2Id = new SpaceVehicleId(GnssStandard.Gps, 17);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary2Id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary2Id].IsSimulated = true;
            var non_geostationary3Id = new SpaceVehicleId(GnssStandard.Gps, 19);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary3Id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary3Id].IsSimulated = true;
            var non_geostationary4Id = new SpaceVehicleId(GnssStandard.Gps, 20);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary4Id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary4Id].IsSimulated = true;
            var non_geostationary5id = new SpaceVehicleId(GnssStandard.Gps, 23);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary5id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary5id].IsSimulated = true;
            var non_geostationary6Id = new SpaceVehicleId(GnssStandard.Gps, 28);
            reference1SatelliteCollection.SetSatellitePower(non_geostationary6Id, new PowerLog(-130d));
            reference1SatelliteCollection[non_geostationary6Id].IsSimulated = true;
            // Inserted at position 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, referenceScenario1);

            // Scenario 2 follows the same pattern from its own template with GPS vehicles 1, 7, 8,
            // 15, 17, 26, 27 and 28, also at -130 each.
            var referenceScenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var reference2SatelliteCollection = referenceScenario2.SatellitesCollection;
            reference2SatelliteCollection.DeactivateAllSatellites();
            var geostationary2_1Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            reference2SatelliteCollection.SetSatellitePower(geostationary2_1Id, new PowerLog(-130d));
            reference2SatelliteCollection[geostationary2_1Id].IsSimulated = true;
            var geostationary2_2Id = new SpaceVehicleId(GnssStandard.Gps, 7);
            reference2SatelliteCollection.SetSatellitePower(geostationary2_2Id, new PowerLog(-130d));
            reference2SatelliteCollection[geostationary2_2Id].IsSimulated = true;
            var geostationary2_3Id = new SpaceVehicleId(GnssStandard.Gps, 8);
            reference2SatelliteCollection.SetSatellitePower(geostationary2_3Id, new PowerLog(-130d));
            reference2SatelliteCollection[geostationary2_3Id].IsSimulated = true;
            var geostationary2_4Id = new SpaceVehicleId(GnssStandard.Gps, 15);
            reference2SatelliteCollection.SetSatellitePower(geostationary2_4Id, new PowerLog(-130d));
            reference2SatelliteCollection[geostationary2_4Id].IsSimulated = true;
            var non_geostationary2_1id = new SpaceVehicleId(GnssStandard.Gps, 17);
            reference2SatelliteCollection.SetSatellitePower(non_geostationary2_1id, new PowerLog(-130d));
            reference2SatelliteCollection[non_geostationary2_1id].IsSimulated = true;
            var non_geostationary2_2Id = new SpaceVehicleId(GnssStandard.Gps, 26);
            reference2SatelliteCollection.SetSatellitePower(non_geostationary2_2Id, new PowerLog(-130d));
            reference2SatelliteCollection[non_geostationary2_2Id].IsSimulated = true;
            var non_geostationary2_3Id = new SpaceVehicleId(GnssStandard.Gps, 27);
            reference2SatelliteCollection.SetSatellitePower(non_geostationary2_3Id, new PowerLog(-130d));
            reference2SatelliteCollection[non_geostationary2_3Id].IsSimulated = true;
            var non_geostationary2_4Id = new SpaceVehicleId(GnssStandard.Gps, 28);
            reference2SatelliteCollection.SetSatellitePower(non_geostationary2_4Id, new PowerLog(-130d));
            reference2SatelliteCollection[non_geostationary2_4Id].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, referenceScenario2);

            Settings.Common.UseEmergencyCall = false;
            Settings.Common.IsEmergencyCallMandatory = false;

            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            // The LPPe settings stay unchanged if the parameter equals "True". Any other value
            // switches on LPPe testing, barometric value checking and LPPe transport.
            if (!TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
            {
                Settings.LbsSettings.LppeSettings.TestEnable = true;
                Settings.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
                Settings.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
            }
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestCase3Gpp;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position comes from the scenario at position 0, not from the active
            // scenario at position 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a time-of-day offset of up to 1800 ms, alongside a time jump of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Requested quality of service is 10 m horizontal accuracy and a 20 s response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is periodic, the reset is sent once per scenario run, and each fix
            // is a single-shot report.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Periodic;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceperScenarioRun;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Gnss3Gpp3;
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.X1, 50 , 67),
                    new SigmaXitem(XSigma.X1, 100, 95),
                },
                NumberOfIterations = 30,
            };

            // Called last so it receives the LBS settings after every value above is set.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
