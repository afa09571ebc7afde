/*
 * Defines one GNSS positioning test case that runs over an EN-DC pair of one LTE cell and one NR
 * cell, with positioning signaling carried over the user plane. The constructor sets the test
 * metadata. ConfigureTestplanEditor limits which cell, band, bandwidth and loop values a test plan
 * may offer. InitializeSettings fills Settings with cell, network, sub-test, GNSS scenario,
 * measurement and limit values. It stores two edited GNSS scenarios at indexes 0 and 1; the active
 * index decides which one supplies the start time, while index 0 supplies the reference location.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    #region Using Directives
    using System;
    using System.Linq;

    using CommonTypes;
    using CommonTypes.Enumerations;

    using Common;
    using Common.Config;

    using PropertyContainer;

    using Scenario.TestcaseDetails;
    using Specification;

    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using Interfaces.ContestServices;

    using Contest.Technologies.Lbs;
    using Contest.Technologies.Nr;

    #endregion

    /// <summary>
    /// This class contains the env conformance testcase definition, description and nominal settings
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_5_UPL : LbsGnssSignalingTestcaseBase
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_5_5_UPL"/> class
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_5_UPL()
            : base()
        {
            // The same GUID is used as TestcaseId and as the key for the release visibility
            // lookup, so changing it here changes both together.
            Guid testId = new Guid("D0E231FD-EDE9-4A08-8133-5FD3CD920DA9");

            // The version comes from GitVersionInformation.SemVer parsed in strict style, so a
            // non-conforming version string makes Parse throw while the object is being
            // constructed.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = @"13.5-5_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Multi Path EN-DC Fr1 UPlane",
                //! Please use only test IDs stated in KC112 UNT UE test plan
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };         
        }


        #endregion

        #region Overrides

        /// <summary>
        ///  Gets or sets the testcase metadata
        /// </summary>
        public override Interfaces.TestcaseInformation.ITestMetadata Metadata { get; set; }


        /// <summary>
        /// Configures the test plan editor
        /// </summary>
        /// <param name="configurator">interface configurator for the TestPlanEditor</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any setup call, so the editor is never left
            // partly configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // Base Configuration in the framework start
            var enDc = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // Index 0 of the two-cell scenario is the LTE cell and index 1 is the NR cell;
            // InitializeSettings lists the cell settings in the same order (LTE first, then NR),
            // so the two must be changed together.
            enDc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band list keeps only values in the FR1 set and also drops NrBand.None, even
            // if None appears in that set.
            enDc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported are all bandwidths and the low/mid/high
            // channel types enabled on both cells; otherwise the bandwidths come only from the
            // per-band providers set just above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                enDc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }
            // Four environmental conditions remain selectable: Nn, Ll, Ln and Lh; every other
            // condition is filtered out.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)).Rnd.All();
            // Only the MS-assisted and MS-based positioning methods are looped over.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased).Rnd.All();
            // The protocol loop is limited to LPP and RRC, and the R&D view applies that same
            // filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.RRC).Rnd.Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.RRC);
            // Configuration in the framework end.
        }

        /// <summary>
        /// Sets down the application configuration.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Container initialization start -> try to keep it in the order of the container
            Settings.CellSettings = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Common Cell Settings
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    // Time Step Cell Settings
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    // Common Cell Settings
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    // Time Step Cell Settings
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Deployment option 3 matches the EN-DC cell setup declared in
            // ConfigureTestplanEditor, with EPS fallback disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {               
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one time step is defined, so the whole GNSS measurement runs
            // inside a single 60-second step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException when ToArray runs if any entry of
                            // CellSettings is not a TimeStepCellSettings, so any cell type added
                            // to CellSettings must derive from it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // User-plane transport is selected here. The zero reference location is a starting
            // value that gets replaced further down by scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.DecimalSign,
            };
            // Changes are made on the object returned by CreateWriteableCopy, not on the static
            // scenario itself.
            IGnssTestScenario scenario4Sbcl7Sbt5 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            SatelliteCollection cscenario4Sbcl7Sbt5 = scenario4Sbcl7Sbt5.SatellitesCollection;
            // Every satellite starts deactivated, so only the six vehicles set up below are
            // simulated in this scenario.
            cscenario4Sbcl7Sbt5.DeactivateAllSatellites();

            // Each GPS vehicle gets power -128.5 and each GLONASS vehicle -131. Vehicles with
            // multipath get an echo shifted by 0.5 in time and by -0.1 Hz in Doppler.
            SpaceVehicleId svId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId1, -128.5.dBmi());
            cscenario4Sbcl7Sbt5[svId1].IsSimulated = true;

            SpaceVehicleId svId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId2, -128.5.dBmi());
            cscenario4Sbcl7Sbt5[svId2].IsSimulated = true;
            // The GPS echo power -134.7 is numerically 6.2 below the direct -128.5; for GLONASS
            // below, -143.7 is 12.7 below -131.
            cscenario4Sbcl7Sbt5[svId2].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5[svId2].MultipathPower = -134.7.dBm();
            cscenario4Sbcl7Sbt5[svId2].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5[svId2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId3, -128.5.dBmi());
            cscenario4Sbcl7Sbt5[svId3].IsSimulated = true;
            cscenario4Sbcl7Sbt5[svId3].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5[svId3].MultipathPower = -134.7.dBm();
            cscenario4Sbcl7Sbt5[svId3].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5[svId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId4 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId4, -131.dBmi());
            cscenario4Sbcl7Sbt5[svId4].IsSimulated = true;

            SpaceVehicleId svId5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId5, -131.dBmi());
            cscenario4Sbcl7Sbt5[svId5].IsSimulated = true;
            cscenario4Sbcl7Sbt5[svId5].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5[svId5].MultipathPower = -143.7.dBm();
            cscenario4Sbcl7Sbt5[svId5].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5[svId5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            cscenario4Sbcl7Sbt5.SetSatellitePower(svId6, -131.dBmi());
            cscenario4Sbcl7Sbt5[svId6].IsSimulated = true;
            cscenario4Sbcl7Sbt5[svId6].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5[svId6].MultipathPower = -143.7.dBm();
            cscenario4Sbcl7Sbt5[svId6].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5[svId6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first scenario goes to index 0, which later provides the reference location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario4Sbcl7Sbt5);

            // The second scenario repeats the pattern of the first with different satellite
            // numbers: GPS 1, 8 and 26, and GLONASS 8, 10 and 20, with multipath on all but GPS 1
            // and GLONASS 8.
            IGnssTestScenario scenario4Sbcl7Sbt5_2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            SatelliteCollection cscenario4Sbcl7Sbt5_2 = scenario4Sbcl7Sbt5_2.SatellitesCollection;
            cscenario4Sbcl7Sbt5_2.DeactivateAllSatellites();

            SpaceVehicleId svId1_2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId1_2, -128.5.dBmi());
            cscenario4Sbcl7Sbt5_2[svId1_2].IsSimulated = true;

            SpaceVehicleId svId2_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId2_2, -128.5.dBmi());
            cscenario4Sbcl7Sbt5_2[svId2_2].IsSimulated = true;
            cscenario4Sbcl7Sbt5_2[svId2_2].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5_2[svId2_2].MultipathPower = -134.7.dBm();
            cscenario4Sbcl7Sbt5_2[svId2_2].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5_2[svId2_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId3_2 = new SpaceVehicleId(GnssStandard.Gps, 26);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId3_2, -128.5.dBmi());
            cscenario4Sbcl7Sbt5_2[svId3_2].IsSimulated = true;
            cscenario4Sbcl7Sbt5_2[svId3_2].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5_2[svId3_2].MultipathPower = -134.7.dBm();
            cscenario4Sbcl7Sbt5_2[svId3_2].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5_2[svId3_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId4_2 = new SpaceVehicleId(GnssStandard.Glonass, 8);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId4_2, -131.dBmi());
            cscenario4Sbcl7Sbt5_2[svId4_2].IsSimulated = true;

            SpaceVehicleId svId5_2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId5_2, -131.dBmi());
            cscenario4Sbcl7Sbt5_2[svId5_2].IsSimulated = true;
            cscenario4Sbcl7Sbt5_2[svId5_2].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5_2[svId5_2].MultipathPower = -143.7.dBm();
            cscenario4Sbcl7Sbt5_2[svId5_2].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5_2[svId5_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId svId6_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            cscenario4Sbcl7Sbt5_2.SetSatellitePower(svId6_2, -131.dBmi());
            cscenario4Sbcl7Sbt5_2[svId6_2].IsSimulated = true;
            cscenario4Sbcl7Sbt5_2[svId6_2].MultipathEnabled = true;
            cscenario4Sbcl7Sbt5_2[svId6_2].MultipathPower = -143.7.dBm();
            cscenario4Sbcl7Sbt5_2[svId6_2].MultipathTimeShift = 0.5;
            cscenario4Sbcl7Sbt5_2[svId6_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario4Sbcl7Sbt5_2);

            // This must be set before GetActiveScenario is called below; with index 1 active, the
            // start time comes from the second scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            
   
            // This is the scenario stored at index 1, read back through the active index.
            IGnssTestScenario scenario4Sbcl7Sbt5_0 = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // The 3GPP test type is paired with the test case number set further down in the GNSS
            // settings.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestCase3Gpp;
   

            // TimeStepInformation required for LBS transmission data to DSU
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario4Sbcl7Sbt5_0.NominalStartTime;
            // Reducing the GPS time of week modulo 86400 seconds gives the time within the current
            // day; for example, 90000 s into the week gives 3600 s, which is 01:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario4Sbcl7Sbt5_0.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location is taken from scenario 0 even though scenario 1 is active,
            // and it overrides the zero location set in the container initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = Convert.ToInt32(19);
            // The 20-second response time requested in the LPP QoS element sits 0.3 s below the
            // 20.3-second ResponseTimeLimit set in the limits container.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps_or_Utc;
            // An ETC reset is sent periodically after each fix request.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PeriodicResetAfterFixRequest;
            // Single-shot reporting requests one position report per fix.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // GnssSettings
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Generated positions are kept between 0 and 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // A random location may lie up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // This selects 3GPP test case 2, which goes with the TestCase3Gpp test type set above.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase2;

            // LBS limit
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.OneSigma, 50, 67),
                    new SigmaXitem(XSigma.OneSigma, 100, 95),
                },
                NumberOfIterations = 0
            };

            // Container initialization end
            Settings.LbsSettings.InitializeDefaultContianer();
        }

        #endregion
    }
}
