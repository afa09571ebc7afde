/*
 * Sets up one signaling test case that pairs an LTE cell with an NR cell that has FR2 enabled, and
 * runs MS-based GPS positioning over control-plane transport, with LPPe transport on unless a
 * configuration parameter turns it off. The constructor fills in the metadata.
 * ConfigureTestplanEditor narrows the test plan to one LTE band, one NR band and one value each
 * for condition, method and protocol. InitializeSettings builds the settings container with two
 * GPS scenarios, cold start and warm start, each cut down to eight satellites. The warm-start
 * scenario is made active, while the reference location is taken from the cold-start one.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN551
{
    using System;
    using System.Linq;

    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Contest.Technologies.Lbs;

    using Semver;

    /// <summary>
    /// Seals a concrete test case whose behaviour beyond metadata, test plan filters and initial
    /// settings comes from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63915 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN551_DRANONO_LBS_Spec_63915()
        {
            // The same Guid serves as TestcaseId and as the key for the release lookup below, so
            // changing it here changes both identity and visibility together.
            var id = new Guid("77503210-FCE8-4F31-9C0B-B29E3A801817");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so a build version string
            // that is not strict semantic versioning makes Parse throw and the constructor fails.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "63915",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_FR2_MSB_LPPe_CP (B66-N261)",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN551,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(24), runtimeUncertaintyRange: TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <summary>
        /// Gets or sets the testcase metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Restricts every choice the test plan editor offers for this test case; the same single
        /// values are what InitializeSettings hard-codes, so the editor cannot offer a combination
        /// the settings do not support.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once, before any cell or loop setup is attempted.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // The cell indexes 0 and 1 used below are also the positions of the LTE and NR entries
            // in the CellSettings array built in InitializeSettings.
            var tc = configurator.SetupCellScenario(2) //2CC+DC Cell settings inline with TC
                .SetupEnDc(1, 1);
            // Bandwidth choices come from the per-band LTE provider, and the band list is filtered
            // down to FDD band 66 alone.
            tc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd66);
            // The NR cell in the plan is filtered down to band N41 alone.
            tc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            // Only when the availability check passes does the R&D layer widen the choices to all
            // bandwidths and low, mid and high channels, while the same single-band filters are
            // applied again.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                tc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd66);
                tc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N41);
            }

            // Configure reduced test plan
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            // The positioning method loop keeps only Msb, matching the GnssTestType.MsBased set in
            // InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msb).Rnd.All();
            // Unlike the two loops above, the R&D layer here filters to Lppe again instead of
            // calling All; either way the protocol loop holds only Lppe.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lppe).Rnd.Filter(x => x == SignalingProtocolType.Lppe);
        }

        /// <summary>
        /// Fills the inherited Settings container in a fixed order: cells, network, sub-tests, base
        /// LBS settings, the two GNSS scenarios, then measurement values that read from those
        /// scenarios, then limits.
        /// </summary>
        protected override void InitializeSettings()
        {
            // LBS Conformance container
            var tc = Settings;

            // Configure LTE/NR cell settings
            tc.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm() },
                    new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm(), EnableFr2 = true, Fr2Band = NrBand.N261 }
                };

            // Configure network settings
            tc.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // Configure sub tests
            tc.SubTests = new[]
            {
                    new SubTestContainer { TimeSteps = new[]
                    {
                        new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = tc.CellSettings.Cast<TimeStepCellSettings>().ToArray() },
                    }},
            };

            // Configure GNSS specific settings
            tc.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cp,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            {
                // EUTRA Performance - Test Scenario 1 for Subclause 7 Subtest 1: Nominal GPS visibility (normal scenario - Cold Start)
                var scenario = (IGnssTestScenario)(PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy());

                // Every satellite is deactivated first, so only the eight GPS satellites set up
                // below take part in this cold-start copy.
                var svCollection = scenario.SatellitesCollection;
                svCollection.DeactivateAllSatellites();

                // Each of the eight satellites gets the same PowerLog(-130) and is marked as
                // simulated; adding one means repeating all three steps with a new id.
                var gps01 = new SpaceVehicleId(GnssStandard.Gps, 01);
                svCollection.SetSatellitePower(gps01, new PowerLog(-130));
                svCollection[gps01].IsSimulated = true;

                var gps04 = new SpaceVehicleId(GnssStandard.Gps, 04);
                svCollection.SetSatellitePower(gps04, new PowerLog(-130));
                svCollection[gps04].IsSimulated = true;

                var gps11 = new SpaceVehicleId(GnssStandard.Gps, 11);
                svCollection.SetSatellitePower(gps11, new PowerLog(-130));
                svCollection[gps11].IsSimulated = true;

                var gps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                svCollection.SetSatellitePower(gps17, new PowerLog(-130));
                svCollection[gps17].IsSimulated = true;

                var gps19 = new SpaceVehicleId(GnssStandard.Gps, 19);
                svCollection.SetSatellitePower(gps19, new PowerLog(-130));
                svCollection[gps19].IsSimulated = true;

                var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
                svCollection.SetSatellitePower(gps20, new PowerLog(-130));
                svCollection[gps20].IsSimulated = true;

                var gps23 = new SpaceVehicleId(GnssStandard.Gps, 23);
                svCollection.SetSatellitePower(gps23, new PowerLog(-130));
                svCollection[gps23].IsSimulated = true;

                var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                svCollection.SetSatellitePower(gps28, new PowerLog(-130));
                svCollection[gps28].IsSimulated = true;

                // Inserted at index 0, the cold-start scenario is the one GetTestScenario(0) reads
                // later for the reference location.
                tc.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }

            {
                // EUTRA Performance - Test Scenario 2 for Subclause 7 Subtest 1: Nominal GPS visibility (normal scenario - Warm Start)
                var scenario = (IGnssTestScenario)(PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy());

                // Same pattern as the cold-start block, but with a different set of eight
                // satellites taken from the warm-start template.
                var svCollection = scenario.SatellitesCollection;
                svCollection.DeactivateAllSatellites();

                var gps01 = new SpaceVehicleId(GnssStandard.Gps, 01);
                svCollection.SetSatellitePower(gps01, new PowerLog(-130));
                svCollection[gps01].IsSimulated = true;

                var gps07 = new SpaceVehicleId(GnssStandard.Gps, 07);
                svCollection.SetSatellitePower(gps07, new PowerLog(-130));
                svCollection[gps07].IsSimulated = true;

                var gps08 = new SpaceVehicleId(GnssStandard.Gps, 08);
                svCollection.SetSatellitePower(gps08, new PowerLog(-130));
                svCollection[gps08].IsSimulated = true;

                var gps15 = new SpaceVehicleId(GnssStandard.Gps, 15);
                svCollection.SetSatellitePower(gps15, new PowerLog(-130));
                svCollection[gps15].IsSimulated = true;

                var gps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                svCollection.SetSatellitePower(gps17, new PowerLog(-130));
                svCollection[gps17].IsSimulated = true;

                var gps26 = new SpaceVehicleId(GnssStandard.Gps, 26);
                svCollection.SetSatellitePower(gps26, new PowerLog(-130));
                svCollection[gps26].IsSimulated = true;

                var gps27 = new SpaceVehicleId(GnssStandard.Gps, 27);
                svCollection.SetSatellitePower(gps27, new PowerLog(-130));
                svCollection[gps27].IsSimulated = true;

                var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                svCollection.SetSatellitePower(gps28, new PowerLog(-130));
                svCollection[gps28].IsSimulated = true;

                // Inserted at index 1, this warm-start scenario is the one the ActiveScenario
                // value of 1 selects below.
                tc.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            }

            // EUTRA Performance: Configure signaling settings
            tc.Common.UseEmergencyCall = false;
            // With both emergency call flags false, positioning runs without an emergency call
            // being set up or required.
            tc.Common.IsEmergencyCallMandatory = false;
            // This must be set before GetActiveScenario is read on the next line, otherwise the
            // start time values would come from whichever scenario was active by default.
            tc.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = tc.LbsSettings.GnssSettings.GetActiveScenario();
            // The comparison is case-sensitive and exact, so only the string "True" skips LPPe;
            // "true" or any other value leaves LPPe enabled.
            if (!TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
            {
                tc.LbsSettings.LppeSettings.TestEnable = true;
                tc.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
                tc.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
            }
            tc.LbsSettings.GnssSettings.TestEnable = true;
            tc.LbsSettings.GnssSettings.TestType = GnssTestType.MsBased;
            // Timing is taken from the active warm-start scenario, not from scenario 0.
            tc.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The scenario's GPS time of week is reduced to seconds into the current day; for
            // example 200000 s into the week gives 200000 - 172800 = 27200 s, a time of day of
            // 7:33:20.
            tc.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            tc.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the zero location given in the LbsSettingsContainer initializer with
            // scenario 0's default reference position.
            tc.LbsSettings.ReferenceLocation = tc.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a time-of-day offset of up to 1.8 s, and uses a separate 120 s value for the
            // time jump.
            tc.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            tc.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            tc.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            // The 20 s response time requested here sits 0.3 s under the 20.3 s ResponseTimeLimit
            // set in the limits below.
            tc.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            tc.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Submillisecond;
            tc.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Sequence;
            tc.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            tc.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Satellite and location settings
            tc.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // Altitude is bounded to 0 to 500 m above sea level, and the random location may lie
            // up to 3000 m from the reference position.
            tc.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            tc.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            tc.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3;
            // Set all DRANONO specific limits:
            tc.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                // Set LBS limits
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                { new SigmaXitem(XSigma.Percent50, 50.0, 67.0), new SigmaXitem(XSigma.Percent50, 100.0, 95.0), },
                NumberOfIterations = 30,
            };
            // Runs last, after every explicit LBS value above has been assigned, and receives the
            // finished LbsSettings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(tc.LbsSettings);
        }
    }
}
