/*
 * Defines one location test case that runs GNSS positioning over an LTE plus NR FR2
 * dual-connectivity setup with control-plane signaling. The constructor fills fixed metadata.
 * ConfigureTestplanEditor declares which cells, bands, environmental conditions, positioning
 * methods and protocols a test plan may offer. InitializeSettings builds the whole settings
 * container: it makes two satellite scenarios from templates, stores them at indices 0 and 1, and
 * makes index 1 active. It then takes the start time from the active scenario and the reference
 * location from scenario 0, and sets the measurement parameters and pass limits.
 */
using System;
using System.Linq;

using Semver;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    // A-GPS & AGAL & A-BDS Dynamic Range EN-DC Fr2 CPlane
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_13 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only builds metadata; cell, GNSS and limit settings are left to InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_13()
        {
            // The same id is used both as TestcaseId and for the ReleaseDefinition.IsInRelease
            // lookup, so changing it changes both identity and visibility.
            var id = new Guid("B47D8710-5C58-431D-B1D0-AEC68B795856");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned once in the constructor; the public setter allows callers to replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }


        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message before any configurator call is made.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Declares a two-cell scenario and an EN-DC setup with the arguments as given; the LTE
            // and NR cell setups below are reached through the returned enDc object.
            var enDc = configurator
                       .SetupCellScenario(2u)
                       .SetupEnDc(1u, 1u);

            // The LTE cell at index 0 gets its per-band bandwidth options from
            // LteBandwidthPerCellProvider, with no band filter.
            enDc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell at index 1 keeps only bands listed in EnumValuesFr2, and NrBand.None is
            // excluded explicitly even if that list contains it.
            enDc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D options are added only when the provider reports R&D availability; otherwise
            // the two cells keep just the setup above.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Re-enters the same LTE cell index to enable all bandwidths and low, mid and high
                // channels on its R&D path; Nop ends the chain.
                enDc
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                // Same R&D widening for the NR cell at index 1.
                enDc
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four of the environmental conditions are offered, and the R&D path takes all of the
            // filtered values.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both MS-based and MS-assisted positioning are offered.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();

            // Only control plane passes both the normal filter and the R&D filter, so no
            // user-plane variant can be selected.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.ControlPlane)
                .Rnd.Filter(x => x == SignalingProtocolType.ControlPlane);
        }

        /// <summary>
        /// Runs the steps in a fixed order: container, cell copy into the time step, scenarios,
        /// active index, then measurement values read from the active scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The cell array holds two entries, LTE first and NR second, both with physical cell
            // id 0, SISO in both directions, noise off and -85 dBm downlink power.
            base.Settings = new LbsConformanceContainer()
            {
                CellSettings = new ICellSettingsCommon[]
               {
                       new LteCellSettings
                       {
                            // The NR entry below uses the same physical cell id 0.
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                            UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85d.dBm(),
                       },
                       new NrCellSettings
                       {
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                            UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85d.dBm(),
                       },
               },
                NetworkSettings = new NetworkSettingsContainer()
                {
                    DeploymentOption = NetworkArchitectureDeployment.Option3,
                    EpsFallBack = false,
                },
                SubTests = new SubTestContainer[]
               {
                       new SubTestContainer
                       {
                           // One sub-test with one 60-second time step; the assignment of its
                           // Cells after the initializer depends on SubTests[0].TimeSteps[0]
                           // existing.
                           TimeSteps = new TimeStepSettings[]
                           {
                               new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60) },
                           }
                       }
               },
                LbsSettings = new LbsSettingsContainer()
                {

                   ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0d),
                                                             longitude: new DoubleContest(0d),
                                                             altitude: new Length(0d)),
                   SignalingTransport = SignalingTransportMethod.TransparentTransport,
                   AngleFormat = PositionAngleFormat.ArcDegrees,
                }
            };
            // Each cell entry must be castable to TimeStepCellSettings or the Cast throws InvalidCastException.
            base.Settings.SubTests[0].TimeSteps[0].Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray();

            // The explicit cast throws InvalidCastException if the copy is not an
            // IGnssTestScenario.
            var testScenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var constellations1 = testScenario1.SatellitesCollection;
            // All satellites start deactivated, then each of the six entries below gets a power
            // level and is marked simulated.
            constellations1.DeactivateAllSatellites();
            // Each id passes its GNSS standard, the satellite number given and -1; the variable
            // name suffixes are labels only and are not the numbers passed.
            var gpsSV1_11 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // Power is set before IsSimulated on each satellite, and the same pair of calls
            // repeats for each entry.
            constellations1.SetSatellitePower(gpsSV1_11, new PowerLog(-128.2d));
            constellations1[gpsSV1_11].IsSimulated = true;
            var gpsSV1_27 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            constellations1.SetSatellitePower(gpsSV1_27, new PowerLog(-146.0d));
            constellations1[gpsSV1_27].IsSimulated = true;
            var galSV1_13 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            constellations1.SetSatellitePower(galSV1_13, new PowerLog(-126.7d));
            constellations1[galSV1_13].IsSimulated = true;
            var galSV1_09 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            constellations1.SetSatellitePower(galSV1_09, new PowerLog(-146.0d));
            constellations1[galSV1_09].IsSimulated = true;
            var bdsSV1_18 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            constellations1.SetSatellitePower(bdsSV1_18, new PowerLog(-127.7d));
            constellations1[bdsSV1_18].IsSimulated = true;
            var bdsSV1_39 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            constellations1.SetSatellitePower(bdsSV1_39, new PowerLog(-144.0d));
            constellations1[bdsSV1_39].IsSimulated = true;

            // Scenario 1 goes in at index 0; it must be inserted before scenario 2 so that index 1
            // exists for the second insert.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // Built the same way from the second template, with its own six satellites and power
            // levels.
            var testScenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            var constellations2 = testScenario2.SatellitesCollection;
            constellations2.DeactivateAllSatellites();
            var gpsSV2_11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            constellations2.SetSatellitePower(gpsSV2_11, new PowerLog(-128.2d));
            constellations2[gpsSV2_11].IsSimulated = true;
            var gpsSV2_27 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            constellations2.SetSatellitePower(gpsSV2_27, new PowerLog(-146.0d));
            constellations2[gpsSV2_27].IsSimulated = true;
            var galSV2_13 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            constellations2.SetSatellitePower(galSV2_13, new PowerLog(-146.0d));
            constellations2[galSV2_13].IsSimulated = true;
            var galSV2_09 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            constellations2.SetSatellitePower(galSV2_09, new PowerLog(-146.0d));
            constellations2[galSV2_09].IsSimulated = true;
            var bdsSV2_33 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            constellations2.SetSatellitePower(bdsSV2_33, new PowerLog(-133.5d));
            constellations2[bdsSV2_33].IsSimulated = true;
            var bdsSV2_39 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            constellations2.SetSatellitePower(bdsSV2_39, new PowerLog(-144.0d));
            constellations2[bdsSV2_39].IsSimulated = true;
            // Index 1 is the scenario made active right after this.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // The second scenario is the active one, so the start time below comes from it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Captured once; the ScenarioDateTime and TimeOfDay below both read its
            // NominalStartTime.
            var activeTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            // Enables GNSS testing; TestType is then set to dynamic range.
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            // test-case
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.DynamicRange;

            // measurement parameters
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Reduces GPS time-of-week to seconds within the day, for example 100000 % 86400 =
            // 13600 s, or 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Scenario start is placed at system time zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from scenario 0 even though scenario 1 is active, and
            // it replaces the zero location set in the initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance allows up to 1800 ms of offset and a 120 s time jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // QoS requested from the device: horizontal accuracy value 19 and a 20-second response
            // time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Sets time assistance in milliseconds, an ETC reset per sub-test, single-shot
            // reporting and no sigma evaluation.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.MilliSeconds;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSubTest;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated test locations stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // Sets the 3GPP test case to narrow-band dynamic range, matching the dynamic-range
            // test type set above.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NarrowBandDynamicRageTest;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy, with no
            // residual checks because the minimum count is 0 and both residual bounds are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>()
                {
                   new SigmaXitem(XSigma.Horizontalaccuracy, 50.0, 67.0),
                   new SigmaXitem(XSigma.Horizontalaccuracy, 100.0, 95.0)
                },
                NumberOfIterations = 0,
            };

            // Called last, so it receives LbsSettings with every field set above already in place.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
