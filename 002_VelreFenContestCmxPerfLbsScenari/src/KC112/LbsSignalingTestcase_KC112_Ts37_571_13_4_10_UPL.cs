/*
 * Defines a location-based-services GNSS signaling test case that runs on two cells, one LTE and
 * one NR in FR1, under an EN-DC Option 3 deployment. The constructor fills in the test metadata.
 * ConfigureTestplanEditor limits which cells, bands, environmental conditions, positioning methods
 * and signaling protocols the test plan editor offers. InitializeSettings builds the cell,
 * network, sub-test and LBS settings, including two edited GNSS scenarios, in an order where each
 * step reads values set by an earlier one.
 */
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

// ReSharper disable once CheckNamespace --> as per coding guidelines

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Class 13_4_10_UPL = A-GPS &amp; A-BDS Dynamic Range EN-DC Fr1 UPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_10_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same Guid feeds both TestcaseId and the release visibility check, so changing the id
        /// changes both the test's identity and whether it is shown.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_10_UPL()
        {
            // TestCaseID has to be changed for every new test case. Use
            //  'System.Guid.NewGuid()'
            // to create a new TestCase-ID.
            var testCaseId = new Guid("9C978E28-5583-4BF5-B626-9044E3021007");

            // The version comes from the build's semantic version string parsed in strict style,
            // so a build string that is not strict semver fails here when the object is
            // constructed. The runtime estimate is 40 minutes with a 5 minute uncertainty.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-10_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Settable so the constructor can assign the metadata object built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast on null, since every following line dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are created with one LTE cell and one NR cell; the indexes 0 and 1 used
            // below and the LTE-then-NR order of Settings.CellSettings depend on this layout.
            var mainScenarioConfigurator = configurator.SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            mainScenarioConfigurator.SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band filter keeps only FR1 values and also drops NrBand.None, so a
            // placeholder band is never offered for the NR cell.
            mainScenarioConfigurator.SetupNrCell(cellIndex: 1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported do both cells expose all bandwidths plus the
            // low, mid and high channel choice.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                mainScenarioConfigurator.SetupLteCell(cellIndex: 0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                mainScenarioConfigurator.SetupNrCell(cellIndex: 1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // ConditionLoop - Enum
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // PositioningMethodLoop - Enum
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msa || x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // Unlike the two loops above, whose R&D variant enables every value, this loop limits
            // both the normal and the R&D selection to S1ap and Lpp.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => (SignalingProtocolType.S1ap == x || SignalingProtocolType.Lpp == x))
                .Rnd.Filter(x => (SignalingProtocolType.S1ap == x || SignalingProtocolType.Lpp == x));
        }

        /// <summary>
        /// Builds all run settings; later steps read values written by earlier ones, so the order
        /// of the blocks matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The LTE entry comes first and the NR entry second, matching cell indexes 0 and 1 in
            // the editor. Both use SISO at -85 dBm with noise disabled.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with a single 120 second time step reuses the cell settings above. Cast
            // throws at run time if any entry is not a TimeStepCellSettings, so new cell types
            // added above must derive from it.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(120),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only an initial value; it is replaced below from the
            // first GNSS scenario.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Udp,
                AngleFormat = PositionAngleFormat.DegreesDecimal,
            };

            // The predefined scenario is edited through the copy returned by CreateWriteableCopy.
            // All satellites are switched off first, so only the six set up below are active: GPS
            // 22, 26 and 29 and BeiDou 3, 7 and 22. One satellite of each system is at -129.1, the
            // other GPS ones at -146 and the other BeiDou ones at -144.
            IGnssTestScenario modifiedTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var constellation11 = modifiedTestScenario1.SatellitesCollection;
            constellation11.DeactivateAllSatellites();
            SpaceVehicleId space160 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 22, prn: -1);
            constellation11.SetSatellitePower(space160, new PowerLog(-129.1));
            // The satellite is marked as simulated only after its power is set, using the same
            // SpaceVehicleId as the indexer key.
            constellation11[space160].IsSimulated = true;
            SpaceVehicleId space163 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 26, prn: -1);
            constellation11.SetSatellitePower(space163, new PowerLog(-146.0));
            constellation11[space163].IsSimulated = true;
            SpaceVehicleId space164 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 29, prn: -1);
            constellation11.SetSatellitePower(space164, new PowerLog(-146));
            constellation11[space164].IsSimulated = true;
            SpaceVehicleId space1a = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 3, prn: -1);
            constellation11.SetSatellitePower(space1a, new PowerLog(-129.1));
            constellation11[space1a].IsSimulated = true;
            SpaceVehicleId space1d = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 7, prn: -1);
            constellation11.SetSatellitePower(space1d, new PowerLog(-144.0));
            constellation11[space1d].IsSimulated = true;
            SpaceVehicleId space1e = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 22, prn: -1);
            constellation11.SetSatellitePower(space1e, new PowerLog(-144.0));
            constellation11[space1e].IsSimulated = true;
            // The first edited scenario goes into slot 0, which also supplies the reference
            // position later on.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, modifiedTestScenario1);

            // This follows the same pattern on the second predefined scenario with GPS 3, 9 and 18
            // and BeiDou 5, 23 and 26, at the same three power levels.
            IGnssTestScenario modifiedTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var constellation21 = modifiedTestScenario2.SatellitesCollection;
            constellation21.DeactivateAllSatellites();
            SpaceVehicleId space260 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 3, prn: -1);
            constellation21.SetSatellitePower(space260, new PowerLog(-129.1));
            constellation21[space260].IsSimulated = true;
            SpaceVehicleId space263 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 9, prn: -1);
            constellation21.SetSatellitePower(space263, new PowerLog(-146.0));
            constellation21[space263].IsSimulated = true;
            SpaceVehicleId space264 = new SpaceVehicleId(gnssStandard: GnssStandard.Gps, sv: 18, prn: -1);
            constellation21.SetSatellitePower(space264, new PowerLog(-146));
            constellation21[space264].IsSimulated = true;
            SpaceVehicleId space2a = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 5, prn: -1);
            constellation21.SetSatellitePower(space2a, new PowerLog(-129.1));
            constellation21[space2a].IsSimulated = true;
            SpaceVehicleId space2d = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 23, prn: -1);
            constellation21.SetSatellitePower(space2d, new PowerLog(-144.0));
            constellation21[space2d].IsSimulated = true;
            SpaceVehicleId space2e = new SpaceVehicleId(gnssStandard: GnssStandard.Beidou, sv: 26, prn: -1);
            constellation21.SetSatellitePower(space2e, new PowerLog(-144.0));
            constellation21[space2e].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, modifiedTestScenario2);

            // Index 1 selects the second inserted scenario. It must be set after both inserts,
            // because GetActiveScenario on the next line reads from it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            //get test scenario
            var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Reducing GPS time of week modulo 86400 seconds gives the time within the day, for
            // example 100000 s becomes 13600 s, or 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The position is taken from scenario index 0 while timing comes from the active
            // scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(index: 0).DefaultReferencePosition; //Reference position from scenario is "random" since Generator is not seeded with constant value
            // The time-of-day assistance may be offset by at most 1800 ms, and the time jump is
            // 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS asks for a horizontal accuracy value of 19 and a 20 second response
            // time. The response limit below is set slightly higher, at 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LocationServerGpsSatelliteTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryScenario;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The test altitude stays between 0 and 500 m, and the random location may lie up to
            // 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case4;
            // The pass limits are a 20.3 s response time and 101.30 m horizontal accuracy, with no
            // residual requirements. Because UseSigmaEvaluation is false above, the two sigma
            // entries do not drive this run.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.30),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Sigma64xAsNonNegativeValue,  50, 67), new SigmaXitem(XSigma.Sigma64xAsNonNegativeValue, 100, 95) },
                NumberOfIterations = 0,
            };

            // Called last, after every explicit LBS value above is set, and given the same LBS
            // settings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
