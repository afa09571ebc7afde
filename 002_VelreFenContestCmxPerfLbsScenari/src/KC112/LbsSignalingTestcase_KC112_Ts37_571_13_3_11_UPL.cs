/*
 * Defines one GNSS location test case that runs over a two-cell LTE plus NR EN-DC setup. The
 * constructor fills fixed metadata keyed by a single GUID. ConfigureTestplanEditor declares which
 * NR bands, bandwidths, channels, environmental conditions, positioning methods and signaling
 * protocols the test plan editor may loop over. InitializeSettings then builds the run
 * configuration: two cells, one 60-second time step, two edited satellite scenarios with the
 * second made active, measurement options and pass limits. The two configuration methods share no
 * fields with each other; each works only on objects it receives or reads from the base class.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>Scenario code for test case 13.3-11_UPL - A-GPS &amp; AGLO &amp; A-BDS Nominal Accuracy.</summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_11_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only metadata is set here; cell, GNSS and limit settings are left to InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_11_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the test identity and whether the test is visible.
            Guid testCaseId = new Guid("{2A5FEA7F-E9A3-4851-AC53-DB33BB3F431B}");

            // The RuntimeInfo arguments are two fixed durations, 40 and 5 minutes.
            this.Metadata = new TestMetadata()
            {
                // Testcase information
                TestcaseNumber = "13.3-11_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",

                RsProductInformation = Products.KC112,

                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Assigned once in the constructor; the setter stays public because the base class
        /// declares it abstract with a setter.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            //common settings
            if (configurator == null)
            {
                // Thrown before any editor setup, so a null configurator leaves nothing
                // half-configured.
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // cell configuration
            const int LteCellGroupIndex = 0;
            // These group indices go to SetupLteCell and SetupNrCell below, after SetupEnDc(1, 1)
            // has created one LTE group and one NR group.
            const int NrCellGroupIndex = 1;

            // The cast throws InvalidCastException if SetupCellScenario does not return an object
            // implementing ICellScenarioCarrierAggregationEndc.
            var cellScenarioSetup = (ICellScenarioCarrierAggregationEndc)configurator.SetupCellScenario(2);
            // Every later cell call goes through the object returned here rather than through
            // cellScenarioSetup.
            var cellScenarioSetupFilter = cellScenarioSetup.SetupEnDc(1, 1);
            cellScenarioSetupFilter.SetupLteCell(LteCellGroupIndex).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // A band is kept only if it is in EnumValuesFr1 and is not NrBand.None. For example, a
            // band outside that set is dropped even when its bandwidth provider supports it.
            cellScenarioSetupFilter.SetupNrCell(NrCellGroupIndex).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // RND optimization
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // cell scenario setup
                cellScenarioSetupFilter
                    .SetupLteCell(LteCellGroupIndex)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                // Mirrors the LTE block for the NR group. Both run only when the RnD availability
                // check above returns true; otherwise the Rnd loops keep their default bandwidths
                // and channel types.
                cellScenarioSetupFilter
                    .SetupNrCell(NrCellGroupIndex)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // environmental conditions
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Positioning method
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x =>
                       x == GnssPositioningMethod.MobileBasedGnss
                    || x == GnssPositioningMethod.MobileAssistedGnss)
                .Rnd
                .All();

            // Location information server (LIS) protocol
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(
                x => x == SignalingProtocolType.Lpp
                 || x == SignalingProtocolType.RrlpRrc)
                 .Rnd
                .Filter(
                x => x == SignalingProtocolType.Lpp
                 || x == SignalingProtocolType.RrlpRrc);
        }

        /// <summary>
        /// Sets every field of the inherited Settings container. Its later steps read values that
        /// earlier steps wrote, so the order of statements matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // All assignments below go through this local.
            LbsConformanceContainer lbsConformanceContainer = this.Settings;

            // Array order is LTE first and NR second. Both cells use PhysicalCellId 0, SISO in
            // both directions, no noise and -85 dBm downlink.
            lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings //Cell 0 for System Information
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85)
                },
                new NrCellSettings //Cell 1 for System Information
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85)
                },
            };

            // Option3 with EpsFallBack off matches the LTE-anchored EN-DC cell pair set up in
            // ConfigureTestplanEditor.
            lbsConformanceContainer.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            //TestSettings

            lbsConformanceContainer.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    // One subtest holding a single time step that times out after 60 seconds.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws InvalidCastException at enumeration, here during
                            // ToArray, unless both cell settings objects are TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsConformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                }
            };

            //LbsSettings
            lbsConformanceContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.SuplUmts,
                AngleFormat = PositionAngleFormat.RadiantSigned,
            };

            //png_settings
            IGnssTestScenario eutraPerformanceTestScenario1ForSubclause7Subtest11 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            // All edits to the first scenario go through this SatellitesCollection.
            SatelliteCollection collection = eutraPerformanceTestScenario1ForSubclause7Subtest11.SatellitesCollection;
            // Clears every satellite first, so afterwards only the six set below are active: two
            // GPS, two GLONASS and two BeiDou.
            collection.DeactivateAllSatellites();
            // GPS satellites 20 and 32 are both set to -128.5.
            SpaceVehicleId gpsSatelliteMaxCnId = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            collection.SetSatellitePower(gpsSatelliteMaxCnId, new PowerLog(-128.5));
            collection[gpsSatelliteMaxCnId].IsSimulated = true;

            SpaceVehicleId gpsSatelliteMaxCnoId = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            collection.SetSatellitePower(gpsSatelliteMaxCnoId, new PowerLog(-128.5));
            collection[gpsSatelliteMaxCnoId].IsSimulated = true;

            // GLONASS satellites 5 and 20 are both set to -131.
            SpaceVehicleId gloSatelliteMaxCnoId = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            collection.SetSatellitePower(gloSatelliteMaxCnoId, new PowerLog(-131));
            collection[gloSatelliteMaxCnoId].IsSimulated = true;

            SpaceVehicleId gloSatelliteMaxCnId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            collection.SetSatellitePower(gloSatelliteMaxCnId, new PowerLog(-131));
            collection[gloSatelliteMaxCnId].IsSimulated = true;

            // BeiDou satellite 1 is set to -128 and satellite 7 to -133.
            SpaceVehicleId bdsSatelliteMaxCnoId = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            collection.SetSatellitePower(bdsSatelliteMaxCnoId, new PowerLog(-128));
            collection[bdsSatelliteMaxCnoId].IsSimulated = true;

            SpaceVehicleId bdsSatelliteMaxCnId = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            collection.SetSatellitePower(bdsSatelliteMaxCnId, new PowerLog(-133));
            collection[bdsSatelliteMaxCnId].IsSimulated = true;

            // Slot 0 holds this scenario. The reference location further down is read from this
            // slot.
            lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenario1ForSubclause7Subtest11);

            IGnssTestScenario eutraPerformanceTestScenario2ForSubclause7Subtest11 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
            SatelliteCollection collection1 = eutraPerformanceTestScenario2ForSubclause7Subtest11.SatellitesCollection;
            // Same pattern as the first scenario: every satellite is cleared, then GPS 1 and 8 at
            // -128.5, GLONASS 10 and 20 at -131, and BeiDou 25 and 27 at -133.
            collection1.DeactivateAllSatellites();
            SpaceVehicleId gpsSatelliteMaxCno1Id = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            collection1.SetSatellitePower(gpsSatelliteMaxCno1Id, new PowerLog(-128.5));
            collection1[gpsSatelliteMaxCno1Id].IsSimulated = true;

            SpaceVehicleId gpsSatelliteMaxCn1Id = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            collection1.SetSatellitePower(gpsSatelliteMaxCn1Id, new PowerLog(-128.5));
            collection1[gpsSatelliteMaxCn1Id].IsSimulated = true;

            SpaceVehicleId gloSatelliteMaxCno1Id = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            collection1.SetSatellitePower(gloSatelliteMaxCno1Id, new PowerLog(-131));
            collection1[gloSatelliteMaxCno1Id].IsSimulated = true;

            SpaceVehicleId gloSatelliteMaxCn1Id = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            collection1.SetSatellitePower(gloSatelliteMaxCn1Id, new PowerLog(-131));
            collection1[gloSatelliteMaxCn1Id].IsSimulated = true;

            SpaceVehicleId bdsSatelliteMaxCno1Id = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            collection1.SetSatellitePower(bdsSatelliteMaxCno1Id, new PowerLog(-133));
            collection1[bdsSatelliteMaxCno1Id].IsSimulated = true;

            SpaceVehicleId bdsSatelliteMaxCn1Id = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            collection1.SetSatellitePower(bdsSatelliteMaxCn1Id, new PowerLog(-133));
            collection1[bdsSatelliteMaxCn1Id].IsSimulated = true;

            // Slot 1 holds the second scenario. The ActiveScenario index on the next line selects
            // it.
            lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario2ForSubclause7Subtest11);

            // This must come before GetActiveScenario, because the start time and time of day
            // below come from the active scenario, here slot 1.
            lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssTestScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Subclause7;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Keeps only the seconds into the current day. For example, a time of week of 262800 s
            // gives 262800 % 86400 = 3600, so TimeOfDay is 01:00:00.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Overwrites the zero location set in the LbsSettings initializer. It uses slot 0's
            // default position even though slot 1 is active.
            lbsConformanceContainer.LbsSettings.ReferenceLocation = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceOnStart;
            lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the SigmaLimitsHorizontalAccuracy list in the limits
            // below is still filled in.
            lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            // The random location offset is limited to 3000 m from the reference position, with
            // altitude held between 0 and 500 m.
            lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EpsAll;
            // Pass limits are a 20.3 s response time and 16.3 m horizontal accuracy. A residual
            // count of 0 with null residual bounds sets no residual requirement.
            lbsConformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings value above has been assigned, so it sees the
            // final configuration.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);
        }
    }
}
