/*
 * Defines one signaling test case for GPS sensitivity with fine time assistance on a standalone NR
 * FR1 cell, using control-plane transport. The constructor fills Metadata. ConfigureTestplanEditor
 * limits which bands, environmental conditions, positioning methods and protocols a test plan can
 * pick. InitializeSettings fills the inherited Settings with cell, network, sub-test, GNSS and
 * limit settings. It builds two GNSS constellation scenarios, each cut down to six GPS satellites,
 * puts them at indexes 0 and 1, makes index 1 active and takes the measurement start time from
 * that scenario.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Linq;
    using CommonTypes;
    using Common;
    using Common.Config;
    using CommonTypes.Enumerations;
    using TestcaseDetails;
    using Interfaces.ContestServices;
    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using PropertyContainer;
    using VelreFen.Contest.Technologies.Lbs;
    using Specification;
    using Technologies.Nr;

    /// <summary>
    /// Testcase 
    /// TS 37.571-1 / Subclause 13.2.2.4 B
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_4_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_4_B()
        {
            // The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the test case identity and whether it is visible.
            var testCaseGuid = new Guid("C6115BB6-6827-4CD1-9C55-8689F47DED9B");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-4_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Sensitivity Fine time assistance SA FR1 Cplane",
                TestcaseId = testCaseGuid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message; every later call dereferences the
            // configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // The returned scenario handle is reused below, so the RnD options apply to the same
            // cell 0 whose bands are filtered here.
            var nr5G = configurator.SetupCellScenario(1);
            // Keeps only bands listed in EnumValuesFr1 and drops NrBand.None, so the plan never
            // offers FR2 bands or the placeholder value.
            nr5G.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).
                FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            /*enable RND parameters*/
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                /*RND Inputs*/
                nr5G.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            /*Only the Standard ENV Conditions*/
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            /*Filter for Extended Coverage Mode A and B*/
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.ExtendedCoverageModeA || x == GnssPositioningMethod.ExtendedCoverageModeB).Rnd.All();

            /*Filter for Control plane*/
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Cplane).Rnd.Filter(x => x == SignalingProtocolType.Cplane);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // The local is only a shorter name for this.Settings; every assignment below goes
            // through it.
            var lbsSettings = this.Settings;

            lbsSettings.CellSettings = new ICellSettingsCommon[]
                                         {
                                             new NrCellSettings()
                                                   {
                                                       // Single SISO NR cell with noise disabled and a
                                                       // fixed downlink level of -85 dBm.
                                                       PhysicalCellId = 0,
                                                       DownlinkAntennaSystem = AntennaSystem.Siso,
                                                       UplinkAntennaSystem = AntennaSystem.Siso,
                                                       NoiseEnabled = false,
                                                       DownlinkPower = -85.0.dBm(),
                                                   },
                                         };
            lbsSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            lbsSettings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One sub-test with one 60-second time step. The cells come from CellSettings
                    // through LINQ Cast, which throws InvalidCastException during ToArray if any
                    // element is not a TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only a starting value; it is replaced further down by
            // the default reference position of scenario index 0.
            lbsSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // Scenario 1 starts from a predefined constellation. The cast to IGnssTestScenario
            // gives access to SatellitesCollection for the edits below.
            var gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();

            // Every satellite is deactivated first, so only the six GPS vehicles set below (1, 11,
            // 17, 19, 23, 28) are simulated, each at -146.
            var satColl1 = gnssTestScenario1.SatellitesCollection;

            // Inactive all Satellite and set power to Default value -146
            satColl1.DeactivateAllSatellites();

            // Each vehicle needs both steps: power set through the collection, then IsSimulated
            // turned on through the indexer.
            var id1Scenario = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl1.SetSatellitePower(id1Scenario, new PowerLog(-146.0));
            satColl1[id1Scenario].IsSimulated = true;

            var id11Scenario = new SpaceVehicleId(GnssStandard.Gps, 11);
            satColl1.SetSatellitePower(id11Scenario, new PowerLog(-146.0));
            satColl1[id11Scenario].IsSimulated = true;

            var id17Scenario = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl1.SetSatellitePower(id17Scenario, new PowerLog(-146.0));
            satColl1[id17Scenario].IsSimulated = true;

            var id19Scenario = new SpaceVehicleId(GnssStandard.Gps, 19);
            satColl1.SetSatellitePower(id19Scenario, new PowerLog(-146.0));
            satColl1[id19Scenario].IsSimulated = true;

            var id23Scenario = new SpaceVehicleId(GnssStandard.Gps, 23);
            satColl1.SetSatellitePower(id23Scenario, new PowerLog(-146.0));
            satColl1[id23Scenario].IsSimulated = true;

            var id28Scenario = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl1.SetSatellitePower(id28Scenario, new PowerLog(-146.0));
            satColl1[id28Scenario].IsSimulated = true;

            // Index 0 holds scenario 1; its default reference position is used later as the LBS
            // reference location.
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario1);

            // Scenario 2 goes through the same deactivate-then-enable sequence with a different
            // set of six GPS vehicles: 1, 7, 8, 17, 27, 28.
            var gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();

            var satColl2 = gnssTestScenario2.SatellitesCollection;

            // Inactive all Satellite and set power to Default value -146
            satColl2.DeactivateAllSatellites();

            var id1Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl2.SetSatellitePower(id1Scenario2, new PowerLog(-146.0));
            satColl2[id1Scenario2].IsSimulated = true;

            var id7Scenario = new SpaceVehicleId(GnssStandard.Gps, 7);
            satColl2.SetSatellitePower(id7Scenario, new PowerLog(-146.0));
            satColl2[id7Scenario].IsSimulated = true;

            var id8Scenario = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl2.SetSatellitePower(id8Scenario, new PowerLog(-146.0));
            satColl2[id8Scenario].IsSimulated = true;

            var id17Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satColl2.SetSatellitePower(id17Scenario2, new PowerLog(-146.0));
            satColl2[id17Scenario2].IsSimulated = true;

            var id27Scenario = new SpaceVehicleId(GnssStandard.Gps, 27);
            satColl2.SetSatellitePower(id27Scenario, new PowerLog(-146.0));
            satColl2[id27Scenario].IsSimulated = true;

            var id28Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satColl2.SetSatellitePower(id28Scenario2, new PowerLog(-146.0));
            satColl2[id28Scenario2].IsSimulated = true;

            // Index 1 must match the ActiveScenario value set next, so the timing below comes from
            // this scenario.
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);

            /*Selection of Constellation scenario to be used in signalling tests*/
            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Reads the scenario at active index 1, the second one inserted above. Its
            // NominalStartTime gives the scenario date and time of day.
            var currentTestScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();

            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;

            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.NavigationAssistanceWithUeConnected;
            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentTestScenario.NominalStartTime;
            // Time of week modulo 86400 s gives seconds into the current day. For example, 200000
            // s of week gives 200000 - 172800 = 27200 s, which is 07:33:20.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;

            // Set ReferenceLocation in "Reference Position Settings" of "LBS Settings" to same Reference Position in GNSS Simulated Scenario
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day settings: a maximum offset of 1.8 s and a jump of 120 s.
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            
            /*Setting for Normal Data Call Horizontal accuracy IE for LPP QoS IE including required accuracy of 100m and Confidence of 95%*/
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            // Response Time = 20s (Nominally).
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is UE-based, ETC reset is sent only when requested, and each run
            // reports one single-shot position fix.
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UeBased;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetWhenRequested;
            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            /*Random position offset from reference position should not exceed 3000m*/
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Random test positions lie between 0 and 500 m altitude and within 3000 m
            // horizontally of the reference position.
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

             // Select "3GPP Test Case 2" from the "3GPP Test Case" for Position Methods - ExtendedCoverageModeA and ExtendedCoverageModeB
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test2;

             // Select Multiple Frequency Links as L1 and L5 by checking its respective checkbox
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // L1 and L5 are appended to any entries the list already holds.
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            // The dictionary stores this same list instance under Gps, so later changes to the
            // list show up in the dictionary entry. Dictionary.Add throws if a Gps key already
            // exists.
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
             // Select Multiple Frequency as "Include Multiple Frequency"
            lbsSettings.LbsSettings.GnssSettings.IsMultiFrequency = true;
             // Set the "Multiple Frequency Power Offset" in [dB] is "3.5".
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // The pass limits sit slightly above the nominal request: response time 20.3 s against
            // the 20 s QoS value, and horizontal accuracy 101.3 m. Residual checks set a minimum
            // count of 0 and no upper or lower residual bound.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Runs last, so it gets the LbsSettings container after every GNSS and measurement
            // field above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
