/*
 * Defines one GNSS signaling test case that runs A-GPS sensitivity with fine time assistance over
 * an LTE/NR EN-DC setup and LPP on the control plane. The constructor fills the test metadata
 * once. ConfigureTestplanEditor limits which cells, bands, environmental conditions, positioning
 * methods and protocols the test plan editor offers. InitializeSettings fills the shared Settings
 * object in a fixed order: cells, network, sub-test time steps, LBS settings, two GPS satellite
 * scenarios, measurement parameters and limits. It ends by handing the LBS container to
 * LbsContainerGnssSupport.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    using System;
    using CmxPerf.Lbs.Common;
    using CmxPerf.Interfaces.ContestServices;
    using CmxPerf.Interfaces.TestcaseInformation;
    using CmxPerf.Lbs.PropertyContainer;
    using CmxPerf.Lbs.Scenario.Specification;
    using CmxPerf.Lbs.Scenario;
    using CmxPerf.Lbs.Scenario.TestcaseDetails;
    using CmxPerf.Lbs.Scenario.TestPackages;
    using CommonTypes;
    using CommonTypes.Enumerations;
    using Technologies.Lbs;
    using Technologies.Nr;
    using Semver;
    using System.Linq;
    using CmxPerf.Lbs.Scenario.TestPackages.KC111;

    /// <summary>
    /// TestcaseLbsSignaling.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_2_2_1 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC111_Ts37_571_13_2_2_1()
        {
            // The same GUID is both the TestcaseId and the key for ReleaseDefinition.IsInRelease,
            // so changing it changes identity and visibility together.
            Guid id = new Guid("4032C181-249B-4A41-AEB7-AE60EE215E4B");

            // SemVersion.Parse with Strict style throws on a version string that is not strict
            // semantic versioning, so a bad GitVersionInformation.SemVer makes construction fail.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),


                TestcaseDescription = "A-GPS L1 C/A Sensitivity Fine time assistance EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",

                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the method name in the message instead of a NullReferenceException
            // from the first fluent call.
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Cell index 0 is set up as LTE and index 1 as NR, matching the order of CellSettings
            // in InitializeSettings (LTE first, then NR).
            var epsFallbackCellSetup = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            epsFallbackCellSetup.SetupLteCell(0)
               .SetBandwidthPerBand(new Lbs.Common.Config.LteBandwidthPerCellProvider());

            // Keeps only bands listed in NrBandExtensions.EnumValuesFr1 and also drops
            // NrBand.None, so the NR cell can only be set to an FR1 band.
            epsFallbackCellSetup.SetupNrCell(1)
                .SetBandwidthPerBand(new Lbs.Common.Config.NrBandwidthPerCellProvider())
               .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added to both cells only
            // when the R&D availability check for this test case returns true.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                epsFallbackCellSetup.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                epsFallbackCellSetup.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Offers only the four listed environmental conditions (Nn, Ll, Ln, Lh); every other
            // EnvironmentalCondition value is filtered out.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Offers only the Al and Ue positioning methods.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Al || x == GnssPositioningMethod.Ue).Rnd.All();
            // Only Lpp passes the filter, both before and after Rnd, so no other signaling
            // protocol can be chosen.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd
               .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Initializes the settings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Alias for this.Settings; every assignment below changes the settings object itself,
            // not a copy.
            var testcase = this.Settings;

            // Both cells use SISO, no noise and the same downlink power; the array order is LTE
            // then NR, which the editor setup and the time step below both follow.
            testcase.CellSettings = new ICellSettingsCommon[]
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

            // Option3 deployment with EpsFallBack set to false.
            testcase.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // The single time step takes its cells from CellSettings through Cast, so each cell
            // settings object must be a TimeStepCellSettings or Cast throws when ToArray
            // enumerates it. The 60 s timeout is well above the 20 s LPP QoS response time set
            // later.
            testcase.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // no signaling measurements available for Light Grid (L1CA, Sub 1) tests
                    // Therefore the action CreateLbsMeasurement is not used.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // As response time LPP QoS IE is used,
                            // no network timeout can be set to 10s.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = testcase.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location set here does not last; it is replaced later in this
            // method by the default reference position of the scenario at index 0.
            testcase.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                new CommonTypes.DoubleContest(0),
                new CommonTypes.DoubleContest(0),
                new CommonTypes.Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Wgs84,
            };

            {
                // Works on a writeable copy of the predefined scenario; all satellites are
                // deactivated first, so only the eight GPS vehicles set up below are powered and
                // simulated.
                var sat = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                var satCol = sat.SatellitesCollection;
                satCol.DeactivateAllSatellites();

                // Note: c consts are used as parameters not accessible in usermanagement
                var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
                // Each listed vehicle gets the same power through the same two-step pattern: set
                // the power, then mark it simulated.
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 4);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 11);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 19);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 23);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                // This scenario goes to index 0; the second scenario goes to index 1.
                testcase.LbsSettings.GnssSettings.InsertTestScenario(0, sat);
            }

            {
                // Same pattern as the first scenario but from the scenario 2 template and with a
                // different set of eight GPS vehicles; only vehicles 1, 17 and 28 are in both
                // sets.
                var sat = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                var satCol = sat.SatellitesCollection;
                satCol.DeactivateAllSatellites();

                // Note: c consts are used as parameters not accessible in usermanagement
                var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 7);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 8);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 15);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 26);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 27);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satCol.SetSatellitePower(spaceVehicleId, new PowerLog(-146));
                satCol[spaceVehicleId].IsSimulated = true;

                testcase.LbsSettings.GnssSettings.InsertTestScenario(1, sat);
            }

            // Index 1 is where the scenario 2 copy was inserted.
            testcase.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The start time of this active scenario drives both ScenarioDateTime and TimeOfDay
            // below.
            var scenario = testcase.LbsSettings.GnssSettings.GetActiveScenario();
            testcase.LbsSettings.GnssSettings.TestEnable = true;
            testcase.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
            // The measurement start time is taken from the active scenario and not from the index
            // 0 scenario used for the reference location.
            testcase.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;

            // Used for Position Calculation from SV Position/ Pseudoranges
            testcase.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            // CmwSystemTimeOfScenarioStart is set to zero.
            testcase.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Replaces the zero reference location with the default position of the scenario at
            // index 0, even though index 1 is the active one.
            testcase.LbsSettings.ReferenceLocation = testcase.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            testcase.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testcase.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // LTE/NR EN-DC TS - LPP QoS IE shall be provided to complete the tests
            testcase.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The QoS response time is 20 s, and the ResponseTimeLimit in the limits below is 20.3
            // s, which is 0.3 s higher.
            testcase.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            testcase.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTimeAssistance;
            // An ETC reset is sent before each fix except the first one.
            testcase.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeEveryFixExceptFirst;
            // Uses single-shot reporting.
            testcase.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is turned off, although SigmaLimitsHorizontalAccuracy is still
            // filled in below.
            testcase.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Parts of UE posisioning parameters which are not configurable through UE not needed
            testcase.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Together with MinOverSeaLevel, this gives an allowed height range of 0 to 500 m.
            testcase.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            // Max. Horizontal Accuracy
            testcase.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // Default Values valid for all calssic GPS testcases
            testcase.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_7_2_1;

            // Test Limits used for limit check
            testcase.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                // Maximum Horizontal Error
                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.3),

                // From [TS37.571-5-1], Chap. 4.7.3.2, Table 4.7.3.2-1: Vertical error
                // Vertical error not defined for 67% and 95% (missing col for 67%). It is used:
                // With default values the value is not considered
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.FixRate, 50, 67),
                    new SigmaXitem(XSigma.FixRate, 100, 95),
                },

                NumberOfIterations = 0,
            };

            // Default Settings reset
            LbsContainerGnssSupport.InitializeDefaultContianer(testcase.LbsSettings);
        }
    }
}
