/*
 * Defines one signaling testcase that measures uplink GPS positioning sensitivity over a
 * standalone NR FR1 cell with coarse time assistance. The constructor fills the metadata.
 * ConfigureTestplanEditor narrows what a test plan can select: the cell's bands, environmental
 * conditions, positioning methods and signaling protocols. InitializeSettings builds the shared
 * Settings container in a fixed order. It sets up the cell, then the network, then the subtests,
 * which reuse the cell objects. Next come two GPS scenarios and the measurement parameters, then
 * the pass limits. Last, it hands the LBS settings to LbsContainerGnssSupport.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

    /// <summary>
    /// Testcase for Rel15 3GPP Testcase - 13.2.1.4.b Uplink: Annex B: GPS and Modernized GPS (FR1) with Coarse Time Assistance – SA   
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_4_B_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Builds the metadata eagerly, so every instance carries its identity, version and
        /// visibility as soon as it is created.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_4_B_UPL()
        {
            // One Guid serves as both TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes the testcase's identity and
            // its visibility together. The version string is parsed with SemVersionStyles.Strict,
            // so a build version that fails strict parsing makes construction throw.
            Guid id = new Guid("C276E186-8FEE-4868-9EC9-CC4B28583CB1");
            Metadata = new TestMetadata
            {                
                TestcaseNumber = "13.2.1-4_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Coarse time assistance SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }
        #endregion Constructors

        /// <summary>
        /// Overridden with a public setter, so callers can replace the metadata the constructor
        /// built.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #region LbsGnssSignalingTestcaseBase
        /// <summary>
        /// Rejects a null configurator up front with ArgumentNullException, so none of the editor
        /// restrictions below are applied partially.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Requests the cell scenario with argument 1 and configures NR cell index 0 of it.
            ICellScenarioConfigurator cell = configurator.SetupCellScenario(1);

            // The band filter needs both conditions: a band must be in the FR1 enum set and must
            // not be NrBand.None, so None is dropped even if the FR1 set lists it.
            cell
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);          // FR1 only

            // Set RND depending on availability
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when R&D availability is reported. It opens every bandwidth and the
                // low/mid/high channel choice on the same cell 0 configured above; Nop closes the
                // fluent chain.
                cell.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Permits exactly four environmental conditions in normal mode, while Rnd.All lifts
            // the restriction in R&D mode.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn || // Nominal test conditions
                        x == EnvironmentalCondition.Ll || // Extreme test conditions
                        x == EnvironmentalCondition.Ln || // Extreme Normal
                        x == EnvironmentalCondition.Lh) // Low electric Hi temperature
                    .Rnd.All();

            // Limits the positioning method to the two UE-assisted variants; R&D mode again allows
            // every value.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssistedA_Gnss ||
                             x == GnssPositioningMethod.UeAssistedStandaloneA_Gnss)
                .Rnd.All();

            // Unlike the two loops above, the R&D branch is filtered to the same two protocols,
            // LPP and RRC, rather than opened to all values.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc);             
        }

        /// <summary>
        /// The order of steps matters. CellSettings must exist before SubTests, which casts those
        /// same cell objects. Both scenarios must be inserted before ActiveScenario and
        /// GetActiveScenario are used. LbsContainerGnssSupport is called only at the end.
        /// </summary>
        protected override void InitializeSettings()
        {
            var container = Settings;

            // A single NR cell with SISO in both directions, noise off and a downlink power of -85
            // dBm.
            container.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso, 
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };

            #region NetworkSettings

            // Deployment Option2 with EPS fallback disabled.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            #endregion

            #region SubTest settings
            // One subtest with one 60-second time step. Cast succeeds only if every cell setting
            // is a TimeStepCellSettings; otherwise ToArray throws InvalidCastException. For
            // reference types, Cast yields the same objects, so the step shares the cell instances
            // rather than copying them.
            container.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray() }
                    }
                },
            };
            #endregion SubTest settings

            #region LBS parameters
            // This zero reference location is a starting value only; a later step overwrites it
            // with scenario 0's default reference position.
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, 0.Meters()),
                SignalingTransport = SignalingTransportMethod.RFControlledByLBSIT,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Scenario in range 1 TestScenario 1
            {
                // Works on a writeable copy of a predefined scenario so the shared definition is
                // not changed. All satellites are deactivated first, so only the six GPS vehicles
                // enabled below are simulated. SV 1 runs at -141 dBm and the other five at -146
                // dBm, which is 5 dB weaker.
                var tmp = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy<IGnssTestScenario>();
                SatelliteCollection satellitesCollection = tmp.SatellitesCollection;
                satellitesCollection.DeactivateAllSatellites();
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 1);
                    satellitesCollection.SetSatellitePower(key, -141.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 11);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 17);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 19);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 23);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 28);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                // Stored at index 0; the reference location is later read back from this index.
                container.LbsSettings.GnssSettings.InsertTestScenario(0, tmp);
            }

            // Scenario in range 2 TestScenario 2
            {
                // Same pattern as the first scenario, but with a different satellite set: SVs 1,
                // 7, 8, 17, 27 and 28, again with SV 1 5 dB stronger than the rest.
                var tmp = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy<IGnssTestScenario>();
                SatelliteCollection satellitesCollection = tmp.SatellitesCollection;
                satellitesCollection.DeactivateAllSatellites();
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 1);
                    satellitesCollection.SetSatellitePower(key, -141.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 7);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 8);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 17);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 27);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                {
                    SpaceVehicleId key = new SpaceVehicleId(GnssStandard.Gps, 28);
                    satellitesCollection.SetSatellitePower(key, -146.dBm());
                    satellitesCollection[key].IsSimulated = true;
                }
                container.LbsSettings.GnssSettings.InsertTestScenario(1, tmp);
            }

            // The active scenario is chosen by value 1; its nominal start time then drives the
            // measurement date and time-of-day settings below.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario travelTestScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.Test3Gpp;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = travelTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds. For example, a time of
            // week of 200000 s gives 200000 − 2·86400 = 27200 s, which is 07:33:20.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(travelTestScenario.NominalStartTime.GpsTimeOfWeek % (3600.0 * 24.0));
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // Always taken from scenario 0, regardless of which scenario is active.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Allows a time-of-day offset of up to 1800 ms and a time jump of 120 s.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20-second LPP response time sits just under the 20.3-second response time limit
            // set in the limits container.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Coarse time assistance, a single ETC reset per testcase and single-shot reporting,
            // with sigma evaluation switched off.
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendEtcOncePerTestcase;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is bounded between 0 and 500 m, and any random location offset stays within
            // 3000 m of the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Option1;

            // The dictionary entry stores the same list instance, so later additions to
            // MultiFrequencyLinksList also appear under the GPS key. Dictionary.Add throws
            // ArgumentException if GPS is already present, so this block must run only once per
            // container.
            container.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            container.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            container.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, container.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            container.LbsSettings.GnssSettings.IsMultiFrequency = true;
            container.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            #endregion LBS parameters

            #region LBS Limit Check Data
            // Pass limits are a 20.3-second response time and 101.3 m horizontal accuracy.
            // Residual checks are neutral, with no minimum count and no residual bounds. The two
            // sigma items are both of type X1.
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X1, 50.0,67.0),
                    new SigmaXitem(XSigma.X1, 100.0,95.0),
                },
                NumberOfIterations = 0,
            };

            #endregion
            // Runs last, on the fully populated LbsSettings; moving this call earlier would hand
            // it a partly filled container.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }

        #endregion LbsGnssSignalingTestcaseBase
    }
}
