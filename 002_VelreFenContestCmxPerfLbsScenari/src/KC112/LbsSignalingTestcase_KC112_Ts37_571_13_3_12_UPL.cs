/*
 * Defines one GNSS positioning performance test case that runs over an LTE cell and an NR cell
 * joined as EN-DC, with position signaling carried over the user plane. The constructor fills the
 * metadata the test framework uses to list, version and show the case. ConfigureTestplanEditor
 * limits which bands, bandwidths, environments, positioning methods and protocols a test plan may
 * choose. InitializeSettings fills the inherited Settings object: cells, network, one timed
 * subtest, location settings, two satellite scenarios and the pass limits.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;
    using System;
    using System.Linq;

    /// <summary>
    /// Test-specific data lives here; running the test is left to LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_12_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        public LbsSignalingTestcase_KC112_Ts37_571_13_3_12_UPL()
        {
            // The id is kept in a local so the same Guid is both stored as TestcaseId and passed
            // to the release check that sets IsVisible.
            var testcaseId = new Guid("35EDA308-C1A4-4BD7-A777-A3B2721F1603");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-12_UPL",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40d), TimeSpan.FromMinutes(05d)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Overrides the base metadata with a settable property that the constructor assigns once.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with a named argument instead of a NullReferenceException on the first
            // configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The cell scenario holds cell 0 (LTE) and cell 1 (NR), the same order as the array
            // built in InitializeSettings.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR cell may only use bands in the FR1 list, and NrBand.None is removed by name
            // even if that list includes it.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options below (all bandwidths, low, mid and high channels) are added only
            // when the availability provider reports them for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions can be selected, and the Rnd branch enables every
            // value that is left.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                                                                        x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AGPS || x == GnssPositioningMethod.AGNSS).Rnd.All();
            // Unlike the loops above, the Rnd branch filters again to the same two protocols
            // instead of calling All, so R&D mode gets no extra protocol choice.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpp_WithE5).Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpp_WithE5);
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void InitializeSettings()
        {
            // Index order matters: the LTE entry at 0 and the NR entry at 1 match the cells set up
            // in ConfigureTestplanEditor.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells share PCI 0, SISO antennas, no noise and a downlink power of -85
                    // dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem   = AntennaSystem.Siso,
                    NoiseEnabled          = false,
                    DownlinkPower         = -85.0.dBm(),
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
            // Option3 sets the EN-DC deployment, where the NR cell is added to an LTE anchor, and
            // EPS fallback is switched off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one subtest with one 60-second time step, and that step reuses the cell
            // settings above.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Cells must be assigned before this point, and every cell settings object
                    // must be castable to TimeStepCellSettings, or Cast throws
                    // InvalidCastException when the array is built.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells   = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The reference location set here is a placeholder; a later step overwrites it with
            // scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = LocationSpherical.Nullisland,
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.NMEA,
            };

            // The predefined scenario is copied before it is edited. If the copy does not
            // implement IGnssTestScenario, the as cast yields null and the next line throws.
            var gnss1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy() as IGnssTestScenario;
            SatelliteCollection satelliteCollection = gnss1.SatellitesCollection;

            // Every satellite is switched off first, so only the six enabled below are simulated:
            // two GPS at -128.5 dBm, two Galileo at -127 dBm and two GLONASS at -131 dBm.
            satelliteCollection.DeactivateAllSatellites();
            var spaceVehicle1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection.SetSatellitePower(spaceVehicle1, -128.5.dBm());
            satelliteCollection[spaceVehicle1].IsSimulated = true;
            var spaceVehicle2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(spaceVehicle2, -128.5.dBm());
            satelliteCollection[spaceVehicle2].IsSimulated = true;
            var spaceVehicle3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollection.SetSatellitePower(spaceVehicle3, -127.dBm());
            satelliteCollection[spaceVehicle3].IsSimulated = true;
            var spaceVehicle4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollection.SetSatellitePower(spaceVehicle4, -127.dBm());
            satelliteCollection[spaceVehicle4].IsSimulated = true;
            var spaceVehicle5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satelliteCollection.SetSatellitePower(spaceVehicle5, -131.dBm());
            satelliteCollection[spaceVehicle5].IsSimulated = true;
            var spaceVehicle6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(spaceVehicle6, -131.dBm());
            satelliteCollection[spaceVehicle6].IsSimulated = true;

            // Scenario 1 goes in at index 0; the second scenario is inserted at index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnss1);
            var gnss2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy() as IGnssTestScenario;
            SatelliteCollection satelliteCollectionsec = gnss2.SatellitesCollection;

            // The second scenario uses the same steps and per-system powers as the first, but with
            // a different set of space vehicles.
            satelliteCollectionsec.DeactivateAllSatellites();
            var spaceVehicle7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle7, -128.5.dBm());
            satelliteCollectionsec[spaceVehicle7].IsSimulated = true;
            var spaceVehicle8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle8, -128.5.dBm());
            satelliteCollectionsec[spaceVehicle8].IsSimulated = true;
            var spaceVehicle9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle9, -127.dBm());
            satelliteCollectionsec[spaceVehicle9].IsSimulated = true;
            var spaceVehicle10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle10, -127.dBm());
            satelliteCollectionsec[spaceVehicle10].IsSimulated = true;
            var spaceVehicle11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle11, -131.dBm());
            satelliteCollectionsec[spaceVehicle11].IsSimulated = true;
            var spaceVehicle12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollectionsec.SetSatellitePower(spaceVehicle12, -131.dBm());
            satelliteCollectionsec[spaceVehicle12].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnss2);

            // The value 1 selects the scenario inserted at index 1, so the timing values below
            // come from the second scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeGnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Cmx_PerformanceTesting;
            // These timing values must be read after ActiveScenario is set, or they would come
            // from the wrong scenario.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds elapsed in that day. For example,
            // 302400 s of week gives 302400 % 86400 = 43200 s, which is 12:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0, not from the active scenario 1, and
            // replaces the placeholder set when LbsSettings was created.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day values allow up to 1.8 s of offset and a 120 s jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The 20 s response time requested through the LPP QoS element sits just under the
            // 20.3 s limit set below.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetBeforeAssistanceSequence;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off here, although sigma limits are still filled in
            // below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated positions stay between 0 m and 500 m above sea level and no more than 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Outdoor;
            // A result passes only within 20.3 s and 16.3 m of horizontal accuracy; residual
            // checks are disabled by a zero minimum count and null bounds.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem (XSigma.Sigma4, 50, 67),
                    new SigmaXitem (XSigma.Sigma4, 100, 95),
                },
                NumberOfIterations = 0
            };

            // This is the last step, so the default container setup receives LbsSettings after
            // every field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion Protected Methods
    }
}
