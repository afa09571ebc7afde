/*
 * Defines one GNSS positioning test case that reports its own metadata, limits what a test plan
 * editor may choose, and fills the default settings it runs with. The constructor fixes the
 * metadata once. ConfigureTestplanEditor narrows the choices to one LTE cell plus one NR cell in
 * the FR2 range, four environmental conditions, two assisted positioning methods and two signaling
 * protocols. InitializeSettings writes into the shared Settings object: cells, network, one time
 * step, and two satellite scenarios. It then takes the measurement time from the active scenario,
 * sets pass/fail limits, and ends with the container's default initialization.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Linq;

    using VelreFen.Contest.Technologies.Lbs;

    using global::VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using global::VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using global::VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using global::VelreFen.Contest.CmxPerf.Lbs.Common;
    using global::VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using global::VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using global::VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using global::VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using global::VelreFen.Contest.CommonTypes;
    using global::VelreFen.Contest.CommonTypes.Enumerations;
    using global::VelreFen.Contest.Technologies.Lbs;
    using global::VelreFen.Contest.Technologies.Nr;

    using Semver;

    /// <summary>
    ///     A-GPS &amp; AGAL &amp; A-BDS Nominal Accuracy EN-DC Fr2 UPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_13_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The metadata is built here rather than in InitializeSettings, so it exists as soon as
        /// the object is constructed. SemVersion.Parse with SemVersionStyles.Strict throws if the
        /// build's version string is not strict semantic versioning, so a malformed version fails
        /// construction.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_13_UPL()
        {
            // The same Guid serves as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility of this test case.
            var id = new Guid("CEB0BE3A-41C0-49D7-899F-24C971049BCE");
            Metadata = new TestMetadata
                           {
                               TestcaseNumber = @"13.3-13_UPL",
                               TestcaseVersion =
                                   SemVersion.Parse(
                                       GitVersionInformation.SemVer,
                                       SemVersionStyles.Strict),
                               TestcaseDescription = @"A-GPS & AGAL & A-BDS Nominal Accuracy EN-DC Fr2 UPlane",
                               TestcaseId = id,
                               RadioAccessTechnologies = @"Lte,Nr",
                               RsProductInformation = Products.KC212,
                               SpecificationData = Specifications.Ts37_571_1,
                               IsVisible = ReleaseDefinition.IsInRelease(id),
                               RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                               IsVisibleWhenLicenseMissing = true
                           };
        }

        /// <summary>
        /// Settable so the constructor can assign it, and readable through the base type as
        /// ITestMetadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// A null configurator throws ArgumentNullException before any setup call is made.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a two-cell scenario and configures EN-DC on it. The lines below then address
            // LTE at cell index 0 and NR at cell index 1.
            var cs = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            _ = cs.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 bands remain selectable for the NR cell. NrBand.None is excluded
            // explicitly, even if it appears in EnumValuesFr2.
            _ = cs.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(
                x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra R&D options (every bandwidth, plus low/mid/high channel types) are added
            // only when GetRnDAvailabilityForTestCase returns true. Otherwise the cells keep just
            // the per-band bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = cs.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                _ = cs.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Environmental conditions are cut down to Ln, Nn, Ll and Lh, and Rnd.All is applied
            // to that filtered loop.
            _ = configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Lh).Rnd.All();
            // Positioning methods are limited to AssistedGps and AssistedGlonass, even though the
            // scenarios built in InitializeSettings also simulate Galileo and BeiDou satellites.
            _ = configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(
                    x => x == GnssPositioningMethod.AssistedGps || x == GnssPositioningMethod.AssistedGlonass)
                .Rnd.All();
            // Both the main filter and the Rnd filter allow only Rrlp and Lpp.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Rrlp || x == SignalingProtocolType.Lpp).Rnd.Filter(
                x => x == SignalingProtocolType.Rrlp || x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Fills Settings in a fixed order: cells, network, time steps, LBS settings, two GNSS
        /// scenarios and the active-scenario choice, then the time values taken from that scenario,
        /// limits, and finally the container default initialization.
        /// </summary>
        protected override void InitializeSettings()
        {
            // A local alias for Settings; the assignments below go through it.
            var settings = Settings;

            // The LTE cell comes first and the NR cell second, the same order as cell indices 0
            // and 1 in ConfigureTestplanEditor.
            settings.CellSettings = new ICellSettingsCommon[]
                                        {
                                            new LteCellSettings
                                                {
                                                    // Both cells use physical cell id 0, SISO on
                                                    // downlink and uplink, no noise, and -85 dBm
                                                    // downlink power.
                                                    PhysicalCellId = 0,
                                                    DownlinkAntennaSystem = AntennaSystem.Siso,
                                                    UplinkAntennaSystem = AntennaSystem.Siso,
                                                    NoiseEnabled = false,
                                                    DownlinkPower = -85.0.dBm()
                                                },
                                            new NrCellSettings
                                                {
                                                    PhysicalCellId = 0,
                                                    DownlinkAntennaSystem = AntennaSystem.Siso,
                                                    UplinkAntennaSystem = AntennaSystem.Siso,
                                                    NoiseEnabled = false,
                                                    DownlinkPower = -85.0.dBm()
                                                }
                                        };

            // Option3 is the EN-DC deployment, with LTE as the anchor and NR as the secondary
            // cell. EPS fallback is switched off.
            settings.NetworkSettings = new NetworkSettingsContainer
                                           {
                                               DeploymentOption = NetworkArchitectureDeployment.Option3,
                                               EpsFallBack = false
                                           };
            // A single subtest with a single time step.
            settings.SubTests = new SubTestContainer[]
                                    {
                                        new SubTestContainer
                                            {
                                                TimeSteps = new[]
                                                                { // Step 1: Scenario Emulation time step used to allow the activation of scenario.
                                                                    new TimeStepSettings
                                                                        {
                                                                            // Enumerable.Cast performs reference or unboxing
                                                                            // conversions only, not user-defined ones. Every
                                                                            // entry of CellSettings must therefore be a
                                                                            // TimeStepCellSettings, or ToArray throws
                                                                            // InvalidCastException here.
                                                                            Timeout = TimeSpan.FromSeconds(60),
                                                                            Cells =
                                                                                settings.CellSettings.Cast
                                                                                    <TimeStepCellSettings>().ToArray()
                                                                        }
                                                                }
                                            }
                                    };
            // The zero reference location given here is replaced later, once scenario 0 has been
            // inserted.
            settings.LbsSettings =
                new LbsSettingsContainer
                    {
                        ReferenceLocation = new LocationSpherical(
                            new Contest.CommonTypes.DoubleContest(0),
                            new Contest.CommonTypes.DoubleContest(0),
                            new Contest.CommonTypes.Length(0)),
                        
                        SignalingTransport = SignalingTransportMethod.UserPlane,
                        AngleFormat = PositionAngleFormat.DecimalDegree
                    };

            // Scenario 0 starts from the predefined Scenario1 template for subclause 7 subtest 13.
            // Its changes are made on the object returned by CreateWriteableCopy.
            var espi = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var satescaleurope = espi.SatellitesCollection;

            // The collection is deactivated first. Each block below then sets one satellite's
            // power and marks it IsSimulated, giving six satellites: two GPS, two Galileo and two
            // BeiDou.
            satescaleurope.DeactivateAllSatellites();

            var gpsSat1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satescaleurope.SetSatellitePower(gpsSat1, new PowerLog(-128.5));
            satescaleurope[gpsSat1].IsSimulated = true;

            var gpsSat2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satescaleurope.SetSatellitePower(gpsSat2, new PowerLog(-128.5));
            satescaleurope[gpsSat2].IsSimulated = true;

            var galileoSat1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satescaleurope.SetSatellitePower(galileoSat1, new PowerLog(-127));
            satescaleurope[galileoSat1].IsSimulated = true;

            var galileoSat2 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satescaleurope.SetSatellitePower(galileoSat2, new PowerLog(-127));
            satescaleurope[galileoSat2].IsSimulated = true;

            var bieDouSat1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // The two BeiDou satellites in scenario 0 get different powers, -128 and -133, while
            // the GPS pair and the Galileo pair each share one value.
            satescaleurope.SetSatellitePower(bieDouSat1, new PowerLog(-128));
            satescaleurope[bieDouSat1].IsSimulated = true;

            var bieDouSat2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satescaleurope.SetSatellitePower(bieDouSat2, new PowerLog(-133));
            satescaleurope[bieDouSat2].IsSimulated = true;
            // InsertTestScenario places this scenario at index 0, the index read later by
            // GetTestScenario(0).
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, espi);

            // Scenario 1 is built the same way from the Scenario2 template. It uses different
            // satellite numbers, and both BeiDou satellites are set to -133.
            var gfhi = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13
                .CreateWriteableCopy();
            var satescaleurooanpe = gfhi.SatellitesCollection;
            satescaleurooanpe.DeactivateAllSatellites();

            var gpsSat4 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satescaleurooanpe.SetSatellitePower(gpsSat4, new PowerLog(-128.5));
            satescaleurooanpe[gpsSat4].IsSimulated = true;

            var gpsSat5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satescaleurooanpe.SetSatellitePower(gpsSat5, new PowerLog(-128.5));
            satescaleurooanpe[gpsSat5].IsSimulated = true;

            var galileoSat4 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satescaleurooanpe.SetSatellitePower(galileoSat4, new PowerLog(-127));
            satescaleurooanpe[galileoSat4].IsSimulated = true;

            var galileoSat5 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satescaleurooanpe.SetSatellitePower(galileoSat5, new PowerLog(-127));
            satescaleurooanpe[galileoSat5].IsSimulated = true;

            var bieDouSat5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satescaleurooanpe.SetSatellitePower(bieDouSat5, new PowerLog(-133));
            satescaleurooanpe[bieDouSat5].IsSimulated = true;

            var bieDouSat6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satescaleurooanpe.SetSatellitePower(bieDouSat6, new PowerLog(-133));
            satescaleurooanpe[bieDouSat6].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gfhi);

            // Index 1 makes the second inserted scenario, gfhi, the active one. gnssScenario below
            // is that scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.NominalTts2;
            // The scenario date and time come from the active scenario's nominal start time, so
            // changing ActiveScenario also moves the measurement clock.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of week modulo 86400 seconds gives the offset within the day. For example,
            // 349200 s of week gives 3600 s, which is 01:00:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is read from the scenario at index 0, not from
            // ActiveScenario.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The 20 s response time requested through the LPP QoS element sits 0.3 s below the
            // 20.3 s ResponseTimeLimit set in the limits below.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnHorizontalAccuracyFailure;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Randomized locations fall between 0 m and 500 m above sea level and at most 3000 m
            // from the reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NavigationPerformance;
            // The horizontal accuracy limit is 16.3 m. No minimum number of residuals is required,
            // and both residual bounds are left null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                               {
                                                   ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                   HorizontalAccuracy = Length.FromMeters(16.3),
                                                   MinimumNumberOfResiduals = 0,
                                                   MaximumResidual = null,
                                                   MinimumResidual = null,
                                                   SigmaLimitsHorizontalAccuracy =
                                                       new System.Collections.Generic.List<SigmaXitem>
                                                           {
                                                               new SigmaXitem(XSigma.Sigma67, 50, 67),
                                                               new SigmaXitem(XSigma.Sigma67, 100, 95)
                                                           },
                                                   NumberOfIterations = 0
                                               };

            // Called after every LbsSettings field above has been assigned, and on the same
            // Settings.LbsSettings that the local alias has been writing to.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
