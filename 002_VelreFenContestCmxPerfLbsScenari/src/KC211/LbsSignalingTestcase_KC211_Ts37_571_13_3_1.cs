/*
 * Defines one LBS GNSS signaling test case with three parts. The constructor fills Metadata.
 * ConfigureTestplanEditor limits what the test-plan editor offers: one LTE cell and one FR2 NR
 * cell in an EN-DC setup, and fixed subsets of environmental condition, positioning method and
 * signaling protocol. InitializeSettings fills the inherited Settings container, and its steps run
 * in a fixed order because later steps read values set by earlier ones. The sub-test cells come
 * from the cell settings, and the start time and reference location come from the GNSS scenarios
 * inserted before them.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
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
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    /// LBS signaling test case TS 37.571-1/- Section 13.3.1: A-GPS L1 C/A Nominal Accuracy EN-DC Fr2 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_3_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC211_Ts37_571_13_3_1"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_3_1()
        {
            // This fixed GUID is the test case's identity, and ReleaseDefinition.IsInRelease also
            // uses it below to decide visibility, so changing it changes both.
            var testcaseId = new Guid("6036FE22-083C-4C5D-B679-AD68E10883A6");
            // The version is parsed from the build's GitVersionInformation.SemVer in strict mode,
            // so a version string that is not strict semantic versioning makes the constructor
            // throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard is needed because every later statement calls into the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Creates a two-cell scenario with EN-DC. Cell 0 is set up as LTE and cell 1 as NR
            // below, and InitializeSettings builds its cell array in the same order.
            var cellConfigurator = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

             cellConfigurator
                .SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell only offers bands in the FR2 list. NrBand.None is excluded explicitly as
            // well.
            cellConfigurator
                .SetupNrCell(cellIndex: 1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // R&D options are added only when the provider reports availability for this test
            // case. Each cell then gets all bandwidths and low, mid and high channel types, and
            // Nop closes each fluent chain.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator
                .SetupLteCell(cellIndex: 0)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();

                cellConfigurator
                    .SetupNrCell(cellIndex: 1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions (Nn, Ll, Ln, Lh) are offered, and the R&D list allows
            // all of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // UE-based and UE-assisted positioning are the two methods looped over, and both are
            // also allowed in the R&D list.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
                .Rnd.All();

            // Unlike the two loops above, the R&D list is filtered again rather than opened with
            // All, so LPP is the only protocol in both the normal and the R&D selection.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // The local holds the inherited Settings container, so every assignment below changes
            // the test's own settings.
            var container = this.Settings;

            // The array order matches the editor's cell indices: index 0 is LTE and index 1 is NR.
            // Both cells use PCI 0, SISO in each direction, no noise and -85 dBm downlink power.
            container.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Option 3 is the EN-DC architecture with an LTE anchor, which matches SetupEnDc in
            // the editor configuration. EPS fallback is off.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with a single 60 s time step is built. Its cells come from CellSettings
            // through Cast, which throws InvalidCastException if any entry is not a
            // TimeStepCellSettings, so CellSettings must be assigned first.
            container.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            
            // The zero latitude, longitude and altitude are only a starting value; the reference
            // location is replaced later from GNSS scenario 0.
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.NasOverCPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Every satellite in this scenario is deactivated first, so only the satellites
            // enabled explicitly below are active.
            var scn1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satCol1 = scn1.SatellitesCollection;
            satCol1.DeactivateAllSatellites();

            // Each satellite block sets one GPS space vehicle to -130 power and marks it
            // simulated. This scenario uses GPS numbers 1, 4, 11, 17, 19, 20, 23 and 28, eight in
            // total.
            var svId1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCol1.SetSatellitePower(svId1, new PowerLog(-130));
            satCol1[svId1].IsSimulated = true;

            var svId2 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satCol1.SetSatellitePower(svId2, new PowerLog(-130));
            satCol1[svId2].IsSimulated = true;

            var svId16 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satCol1.SetSatellitePower(svId16, new PowerLog(-130));
            satCol1[svId16].IsSimulated = true;

            var svId22 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCol1.SetSatellitePower(svId22, new PowerLog(-130));
            satCol1[svId22].IsSimulated = true;

            var svId24 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satCol1.SetSatellitePower(svId24, new PowerLog(-130));
            satCol1[svId24].IsSimulated = true;

            var svId25 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCol1.SetSatellitePower(svId25, new PowerLog(-130));
            satCol1[svId25].IsSimulated = true;

            var svId28 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satCol1.SetSatellitePower(svId28, new PowerLog(-130));
            satCol1[svId28].IsSimulated = true;


            var svId33 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCol1.SetSatellitePower(svId33, new PowerLog(-130));
            satCol1[svId33].IsSimulated = true;

            // The first scenario goes into slot 0, which supplies the reference location further
            // down.
            container.LbsSettings.GnssSettings.InsertTestScenario(index: 0, testScenario: scn1);

            // The second scenario is prepared the same way: all satellites off, then eight GPS
            // satellites (1, 7, 8, 15, 17, 26, 27, 28) at -130 and simulated.
            var scn2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satCol2 = scn2.SatellitesCollection;
            satCol2.DeactivateAllSatellites();

            var svId40 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCol2.SetSatellitePower(svId40, new PowerLog(-130));
            satCol2[svId40].IsSimulated = true;

            var svId42 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satCol2.SetSatellitePower(svId42, new PowerLog(-130));
            satCol2[svId42].IsSimulated = true;

            var svId43 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCol2.SetSatellitePower(svId43, new PowerLog(-130));
            satCol2[svId43].IsSimulated = true;

            var svId44 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satCol2.SetSatellitePower(svId44, new PowerLog(-130));
            satCol2[svId44].IsSimulated = true;

            var svId45 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satCol2.SetSatellitePower(svId45, new PowerLog(-130));
            satCol2[svId45].IsSimulated = true;

            var svId46 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCol2.SetSatellitePower(svId46, new PowerLog(-130));
            satCol2[svId46].IsSimulated = true;

            var svId47 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satCol2.SetSatellitePower(svId47, new PowerLog(-130));
            satCol2[svId47].IsSimulated = true;

            var svId48 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satCol2.SetSatellitePower(svId48, new PowerLog(-130));
            satCol2[svId48].IsSimulated = true;

            // Inserting at index 1 and then setting ActiveScenario to 1 makes the second scenario
            // the active one, so the start time below comes from it.
            container.LbsSettings.GnssSettings.InsertTestScenario(index: 1, testScenario: scn2);
            container.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This reads back the active scenario, which is scn2 here, so its nominal start time
            // drives the measurement timing.
            var testScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.E;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 gives seconds into the current day. For
            // example, 100000 s into the week gives 13600 s, a time of day of 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0 even though scenario 1 is active, and
            // it replaces the zero placeholder set above.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day settings allow a 1800 ms maximum offset and a 120 s jump.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS IE requests horizontal accuracy 10 and a 20 s response time. The limits
            // below allow 20.3 s for the response.
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AttachAndDedicatedBearerSetup;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m above sea level and at most 3000 m from
            // the reference position, under the 3GPP subclause 7 test case.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7;

            // The pass limits are a 20.3 s response time and a 31.3 m horizontal accuracy. The
            // residual checks are left unset: minimum count 0 and null bounds. Two SIGMA_H items
            // are listed, with values (50, 67) and (100, 95).
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SIGMA_H, 50, 67),
                    new SigmaXitem(XSigma.SIGMA_H, 100, 95)
                },
                NumberOfIterations = 0
            };

            // This runs last and receives the fully populated LBS settings, after the scenarios,
            // measurement values and limits have all been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
