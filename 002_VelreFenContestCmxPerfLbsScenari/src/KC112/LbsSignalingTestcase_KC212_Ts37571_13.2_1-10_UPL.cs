/*
 * Sets up one positioning test case that runs A-GNSS over an EN-DC link of one LTE cell and one
 * FR2 NR cell, using GPS and BeiDou satellites with coarse time-of-day assistance. The constructor
 * fills in the metadata. ConfigureTestplanEditor limits the cell layout, bands and loop values a
 * test plan may choose. InitializeSettings fills the shared Settings object step by step: cells,
 * network, sub-tests, LBS settings with two edited GNSS scenarios, measurement values and limits.
 * The order inside it matters: sub-tests read the cell list, and the active scenario is read only
 * after both scenarios are inserted.
 */
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using Semver;
using System;
using System.Linq;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{

    /// <summary>
    /// Sealed test case that supplies its own metadata, editor restrictions and settings on top of
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_10_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Construction and Destruction
        /// <summary>
        /// Construct this object.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_10_UPL()
        {
            // The same GUID serves as the test ID and as the key for the release visibility check,
            // so it is held in one local.
            var testID = new System.Guid("A26CA644-5BBC-4356-8868-29E034523BBC");
            // The version is parsed with SemVersionStyles.Strict, so a build version string that
            // is not strict semantic-version form makes the constructor throw. RuntimeInfo is
            // given 40 and 5 minutes.
            Metadata = new Scenario.TestcaseDetails.TestMetadata()
            {
                TestcaseNumber = "13.2.1-10_UPL", // as defined by 3GPP
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 UPlane", // as defined by 3GPP
                TestcaseId = testID,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testID),
                RuntimeInfo = new Scenario.TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40),TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }
        #endregion Construction and Destruction

        #region Properties
        /// <summary>
        /// Test case's metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        #endregion Properties

        #region Operators
        /// <summary>
        /// Restricts the test plan editor to this test's cell layout, FR2 NR bands and allowed loop
        /// values for environment, positioning method and protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, before any setup call is made on it.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells split as EN-DC: index 0 is the LTE cell and index 1 the NR cell, and the
            // calls below address them by those indexes.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenarioConfiguratorCarrierAggregationFilterEndc = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // The LTE cell takes its bandwidth choices per band from LteBandwidthPerCellProvider.
            _ = cellScenarioConfiguratorCarrierAggregationFilterEndc
                .SetupLteCell(0)
                .SetBandwidthPerBand(
                    new LteBandwidthPerCellProvider()
                );

            // The NR cell keeps only bands found in EnumValuesFr2 and drops NrBand.None even if
            // that list contains it.
            _ = cellScenarioConfiguratorCarrierAggregationFilterEndc
                .SetupNrCell(1)
                .SetBandwidthPerBand(
                    new NrBandwidthPerCellProvider()
                )
                .FilterBands(x => Technologies.Nr.NrBandExtensions.EnumValuesFr2.Contains(x) && x != Technologies.Nr.NrBand.None);

            // Only when R&D availability is reported for this test do both cells open every
            // bandwidth and the low, mid and high channel types in the Rnd view.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = cellScenarioConfiguratorCarrierAggregationFilterEndc
                    .SetupLteCell(0)
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();

                _ = cellScenarioConfiguratorCarrierAggregationFilterEndc
                    .SetupNrCell(1)
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }


            // Of the environmental conditions, only Nn, Ll, Ln and Lh are offered, and the Rnd
            // view takes all of them.
            _ = configurator
                .EnumLoop<CommonTypes.EnvironmentalCondition>()
                    .Filter(x =>
                        x == CommonTypes.EnvironmentalCondition.Nn
                        || x == CommonTypes.EnvironmentalCondition.Ll
                        || x == CommonTypes.EnvironmentalCondition.Ln
                        || x == CommonTypes.EnvironmentalCondition.Lh
                    )
                    .Rnd.All();

            // Positioning method loops over UE-based and UE-assisted only.
            _ = configurator
                .EnumLoop<Technologies.Lbs.GnssPositioningMethod>()
                .Filter(x => x == Technologies.Lbs.GnssPositioningMethod.UeBased || x == Technologies.Lbs.GnssPositioningMethod.UeAssisted)
                    .Rnd.All();

            // Both the normal selection and the Rnd selection are limited to LPP and RRLP.
            _ = configurator
                .EnumLoop<Technologies.Lbs.SignalingProtocolType>()
                .Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp || x == Technologies.Lbs.SignalingProtocolType.Rrlp)
                    .Rnd.Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp || x == Technologies.Lbs.SignalingProtocolType.Rrlp);
        }
        #endregion Operators

        #region Methods
        /// <summary>
        /// Initializes the members of the test case's settings, such as cell settings, network settings, GNSS scenarios, measurement settings and limits.
        /// </summary>
        protected override void InitializeSettings()
        {

            // Two cells are listed, LTE first and then NR, the same order as cells 0 and 1 in
            // ConfigureTestplanEditor. This array must be assigned before the sub-tests, because
            // the time step reads it.
            Settings.CellSettings = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions and no noise. The
                    // dBm value is negated, which gives minus 85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85.0)
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85.0)
                }
            };

            // EN-DC needs the Option3 deployment; EPS fallback is turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with one time step that ends after a 60 second timeout.
            Settings.SubTests = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.SubTestContainer[]
            {
                new SubTestContainer
                {
                    // Cast throws InvalidCastException unless every entry in CellSettings is a
                    // TimeStepCellSettings, so any new cell settings type added above must derive
                    // from it.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings> ().ToArray () }
                    }
                }
            };

            // The zero reference location here is only a placeholder. Further down it is replaced
            // by the default reference position of the scenario at index 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Init,
                AngleFormat = PositionAngleFormat.DegreesMinutesSeconds100mSeconds
            };

            // All later edits go to the object returned by CreateWriteableCopy, not to the static
            // predefined scenario itself.
            IGnssTestScenario scenarioInterface = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10).CreateWriteableCopy();
            SatelliteCollection satelliteCollectionCopy = scenarioInterface.SatellitesCollection;
            // Every satellite is switched off first, so only the six set below are simulated:
            // three GPS and three BeiDou.
            satelliteCollectionCopy.DeactivateAllSatellites();

            // GPS powers are minus 141, minus 146 and minus 146; BeiDou powers are minus 139,
            // minus 144 and minus 144.
            SpaceVehicleId gpsSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satelliteCollectionCopy.SetSatellitePower(gpsSatellite1, new PowerLog(-141.0));
            satelliteCollectionCopy[gpsSatellite1].IsSimulated = true;

            SpaceVehicleId gpsSatellite2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollectionCopy.SetSatellitePower(gpsSatellite2, new PowerLog(-146.0));
            satelliteCollectionCopy[gpsSatellite2].IsSimulated = true;

            SpaceVehicleId gpsSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satelliteCollectionCopy.SetSatellitePower(gpsSatellite3, new PowerLog(-146.0));
            satelliteCollectionCopy[gpsSatellite3].IsSimulated = true;

            SpaceVehicleId bdsSatellite1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satelliteCollectionCopy.SetSatellitePower(bdsSatellite1, new PowerLog(-139.0));
            satelliteCollectionCopy[bdsSatellite1].IsSimulated = true;

            SpaceVehicleId bdsSatellite2 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satelliteCollectionCopy.SetSatellitePower(bdsSatellite2, new PowerLog(-144.0));
            satelliteCollectionCopy[bdsSatellite2].IsSimulated = true;

            SpaceVehicleId bdsSatellite3 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satelliteCollectionCopy.SetSatellitePower(bdsSatellite3, new PowerLog(-144.0));
            satelliteCollectionCopy[bdsSatellite3].IsSimulated = true;

            // The first edited scenario goes in at index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioInterface);

            // The second scenario is built the same way with its own six satellites. Its GPS
            // powers are minus 141, minus 146 and minus 146, and all three BeiDou satellites are
            // set to minus 144.
            IGnssTestScenario scenarioInterface2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10).CreateWriteableCopy();
            SatelliteCollection satelliteCollectionCopy2 = scenarioInterface2.SatellitesCollection;
            satelliteCollectionCopy2.DeactivateAllSatellites();

            SpaceVehicleId gpsSatellitea = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollectionCopy2.SetSatellitePower(gpsSatellitea, new PowerLog(-141.0));
            satelliteCollectionCopy2[gpsSatellitea].IsSimulated = true;

            SpaceVehicleId gpsSatelliteb = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollectionCopy2.SetSatellitePower(gpsSatelliteb, new PowerLog(-146.0));
            satelliteCollectionCopy2[gpsSatelliteb].IsSimulated = true;

            SpaceVehicleId gpsSatellitec = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satelliteCollectionCopy2.SetSatellitePower(gpsSatellitec, new PowerLog(-146.0));
            satelliteCollectionCopy2[gpsSatellitec].IsSimulated = true;

            SpaceVehicleId bdsSatellitea = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            satelliteCollectionCopy2.SetSatellitePower(bdsSatellitea, new PowerLog(-144.0));
            satelliteCollectionCopy2[bdsSatellitea].IsSimulated = true;

            SpaceVehicleId bdsSatelliteb = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satelliteCollectionCopy2.SetSatellitePower(bdsSatelliteb, new PowerLog(-144.0));
            satelliteCollectionCopy2[bdsSatelliteb].IsSimulated = true;

            SpaceVehicleId bdsSatellitec = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satelliteCollectionCopy2.SetSatellitePower(bdsSatellitec, new PowerLog(-144.0));
            satelliteCollectionCopy2[bdsSatellitec].IsSimulated = true;

            // The second scenario goes in at index 1 and is made active, so scenario_1 below holds
            // the index 1 scenario.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioInterface2);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must follow the insert and the ActiveScenario assignment, or it would return a
            // different scenario.
            var scenario_1 = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.AGnss;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario_1.NominalStartTime;
            // The modulo keeps only the seconds into the current day. For example, a GPS time of
            // week of 172830 s gives 30 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario_1.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Position comes from the scenario at index 0, while the start time above comes from
            // the active scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The 4ToD values allow up to 1800 ms offset and a 120 s time jump. The LPP QoS
            // response time is 20 s, and the time assistance type is CoarseTOD.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTOD;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is held between 0 and 500 m, and MaxRandomLocationOffsetToRefPosition is
            // capped at 3000 m.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0.0);
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500.0);
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000.0);
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Aposition;

            // Pass limits: 20.3 s response time and 101.3 m horizontal accuracy, with no residual
            // bounds. The sigma list holds two X1 entries.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.X1, 50, 67),
                    new SigmaXitem(XSigma.X1, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, once every LbsSettings field above has its value, with the finished
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion Methods

    }
}
