/*
 * Configures one control-plane A-GPS sensitivity test case with fine time assistance over an EN-DC
 * cell pair made of one LTE cell and one NR FR1 cell. The constructor fixes the case's identity
 * and metadata, ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and protocols a test plan may loop over, and InitializeSettings fills the shared
 * Settings object. Inside InitializeSettings, cell settings come first because the time step
 * reuses them; next two GPS scenarios are built and one is made active; that active scenario's
 * start time then drives the measurement timing. The default container initialization at the end
 * runs after every LBS value is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using Semver;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using SignalingProtocol = VelreFen.Contest.Technologies.Lbs.SignalingProtocolType;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using static VelreFen.Contest.Technologies.Nr.NrBandExtensions;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    // TS 37.571-1 release 16.2.0 Clause 13.2.2.4, [Figure 13.2.2-4: A-GPS & Modernized Gps Sensitivity Fine time assistance EN-DC Fr1 CPlane]

    /// <summary>Description of <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_2_2_4"/>.</summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_4 : Common.LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the whole metadata record in one object initializer, so Metadata is set before
        /// any other member of the instance is used.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_4()
        {
            // The same fixed GUID is both the test case ID and the key for the release visibility
            // lookup, so changing it changes both the identity and whether the case is shown.
            var testcaseId = new Guid("9F1926D2-4E4F-412E-B175-8463FDD5E959");
            // The version is parsed with SemVersionStyles.Strict, so a build version string that
            // is not strict semantic versioning throws here and no instance is created.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Fine time assistance EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112, 
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every later step calls into the configurator.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");

            // Creates two cells and pairs one LTE with one NR cell; the indices 0 and 1 used below
            // are the LTE and NR cells of this pair.
            var cellScenario = configurator.SetupCellScenario(2) // 2 Cells
                .SetupEnDc(1, 1); // 1 LTE + 1 NR EN-DC

            // conforamnce with TS37 571-1 V16.2!
            cellScenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The filter keeps a band only if it is in the FR1 set and is not NrBand.None, so the
            // placeholder value never reaches the band loop.
            cellScenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                // restrict NR to FR1 bands
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // 配置RND
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // This part runs only when R&D availability is reported; otherwise the R&D side of
                // both cells keeps its default settings.
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // condtion in test case see ts37 7.4.1 and 7.5.1 table
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // loop on LBS over CP and MC, Network based never
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            //loop over all signaling Protocols except NetworkSpecific that is supported by test device
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocol.Lpp)
                .Rnd.Filter(x => x == SignalingProtocol.Lpp); // RND
        }

        /// <summary>This method initializes settings used in a TESTplan.
        /// It contains parameters that are configured once per TESTplan and used for all test steps. These could
        /// be used to enable/disable features for instance.
        /// Used tools: Kopernikus (Generic TESTplan List), Saleen (Preconfigured TESTplan List),
        /// Ale (Test Case Configurator Settings).</summary>
        protected override void InitializeSettings()
        {
            #region Signaling Testcase settings

            // Initialize Cell Settings
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                    new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem  = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm() },
                    new NrCellSettings  { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem  = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm() },
            };

            // Initialize network settings
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // Group LBS sub tests according to 3GPP sub clauses
            // There can be multiple substeps - see legacy conformance test cases
            Settings.SubTests = new[]
            {
                    new SubTestContainer
                    {
                        // Holds a single sub test with a single time step, so the whole
                        // measurement runs under one timeout and one cell configuration.
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                // Cast requires each element of CellSettings to be a
                                // TimeStepCellSettings; if one is not, ToArray throws
                                // InvalidCastException. CellSettings must therefore be assigned
                                // before this initializer runs, as it is above.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            },
                        }
                    },
                };

            // Initialize LBS and GNSS settings
            Settings.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                            latitude: new DoubleContest(0),
                            longitude: new DoubleContest(0),
                            altitude: new Length(0)),

                SignalingTransport = SignalingTransportMethod.Cp,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            // The predefined scenario is cast to IReadOnly to reach CreateWriteableCopy, and every
            // satellite edit below goes to the returned object, which is what gets inserted at
            // index 0.
            var gnssScenario_0 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4).CreateWriteableCopy();
            var satCollection_0 = gnssScenario_0.SatellitesCollection;
            // Runs before the per-vehicle calls, so they start from a deactivated collection; each
            // of the six GPS vehicles below then gets the same power and is marked simulated.
            satCollection_0.DeactivateAllSatellites();
            var vehicle_0_0 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection_0.SetSatellitePower(vehicle_0_0, new PowerLog(-146));
            satCollection_0[vehicle_0_0].IsSimulated = true;
            var vehicle_0_1 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satCollection_0.SetSatellitePower(vehicle_0_1, new PowerLog(-146));
            satCollection_0[vehicle_0_1].IsSimulated = true;
            var vehicle_0_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection_0.SetSatellitePower(vehicle_0_2, new PowerLog(-146));
            satCollection_0[vehicle_0_2].IsSimulated = true;
            var vehicle_0_3 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satCollection_0.SetSatellitePower(vehicle_0_3, new PowerLog(-146));
            satCollection_0[vehicle_0_3].IsSimulated = true;
            var vehicle_0_4 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satCollection_0.SetSatellitePower(vehicle_0_4, new PowerLog(-146));
            satCollection_0[vehicle_0_4].IsSimulated = true;
            var vehicle_0_5 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection_0.SetSatellitePower(vehicle_0_5, new PowerLog(-146));
            satCollection_0[vehicle_0_5].IsSimulated = true;
            // Scenario index 0 is also the source of the reference location taken further down.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario_0);


            // Built the same way as scenario 0 but from the second predefined scenario, with GPS
            // vehicles 1, 7, 8, 17, 27 and 28 instead of 1, 11, 17, 19, 23 and 28.
            var gnssScenario_1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4).CreateWriteableCopy();
            var satCollection_1 = gnssScenario_1.SatellitesCollection;
            satCollection_1.DeactivateAllSatellites();
            var vehicle_1_0 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection_1.SetSatellitePower(vehicle_1_0, new PowerLog(-146));
            satCollection_1[vehicle_1_0].IsSimulated = true;
            var vehicle_1_1 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCollection_1.SetSatellitePower(vehicle_1_1, new PowerLog(-146));
            satCollection_1[vehicle_1_1].IsSimulated = true;
            var vehicle_1_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection_1.SetSatellitePower(vehicle_1_2, new PowerLog(-146));
            satCollection_1[vehicle_1_2].IsSimulated = true;
            var vehicle_1_3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection_1.SetSatellitePower(vehicle_1_3, new PowerLog(-146));
            satCollection_1[vehicle_1_3].IsSimulated = true;
            var vehicle_1_4 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCollection_1.SetSatellitePower(vehicle_1_4, new PowerLog(-146));
            satCollection_1[vehicle_1_4].IsSimulated = true;
            var vehicle_1_5 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection_1.SetSatellitePower(vehicle_1_5, new PowerLog(-146));
            satCollection_1[vehicle_1_5].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario_1);

            // The index refers to the scenario inserted at position 1, so the second scenario is
            // the active one.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must follow the ActiveScenario assignment; it returns scenario 1, whose start time
            // feeds the measurement timing below, while the reference position comes from scenario
            // 0.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            // The scenario start date and time and the time of day below are both derived from the
            // same NominalStartTime, so they stay consistent.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;

            // Reduces the GPS time of week to seconds into the current day, because 86400 is the
            // number of seconds in a day; for example, a time of week of 200000 s gives 200000 %
            // 86400 = 27200 s, a time of day of 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Places the scenario start at system time zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;   // seconds

            // Take reference position from scenario
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); // test case parameter
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // test case parameter
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time asked for in the LPP QoS is 0.3 s below the ResponseTimeLimit
            // of 20.3 s set in the limits container.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Fine;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAfterModeChange;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Together with the maximum below, this bounds altitude to 0 to 500 m, while the
            // horizontal position may be offset by up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SensitivityHorizontal;
            // Both links go into the list before the list is registered for GPS in the next
            // statement.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            #endregion

            #region Condition settings
            // Test case condition limits
            var hacList = new List<SigmaXitem>();
            // Entries are added in this order and handed over as SigmaLimitsHorizontalAccuracy in
            // the limits container below.
            hacList.Add(new SigmaXitem(XSigma.X, 50, 67)); // according spec
            hacList.Add(new SigmaXitem(XSigma.X, 100, 95)); // according spec

            // Only the response time, the horizontal accuracy and the sigma list carry limits;
            // both residual bounds are null, and the residual count and iteration count are zero.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = hacList,
                NumberOfIterations = 0
            };
            #endregion

            // Must be last call
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
