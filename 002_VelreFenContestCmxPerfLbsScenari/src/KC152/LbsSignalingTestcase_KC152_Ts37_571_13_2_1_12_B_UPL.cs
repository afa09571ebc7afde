/*
 * Defines a GNSS sensitivity signaling test with coarse time assistance on a single NR FR1 cell,
 * using user-plane transport. The constructor fills the test metadata. ConfigureTestplanEditor
 * narrows the test plan's cell, band, environmental, positioning-method and protocol loops.
 * InitializeSettings writes the cell, network, subtest, LBS and limit settings into this.Settings.
 * It builds two GNSS scenarios of six satellites each, makes the second one active and takes the
 * measurement start time from it.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Linq;
    using CommonTypes;
    using Common;
    using Common.Config;
    using CommonTypes.Enumerations;
    using Interfaces.ContestServices;
    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using PropertyContainer;
    using Semver;
    using Specification;
    using TestcaseDetails;
    using Technologies.Lbs;
    using Technologies.Nr;

    /// <summary>
    /// KC152: A-GPS &amp; A-GAL &amp; A-GLO Sensitivity Coarse time assistance SA FR1 Uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_12_B_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_2_1_12_B_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_12_B_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for the ReleaseDefinition
            // visibility lookup, so changing it changes both the test's identity and whether it is
            // shown.
            var testcaseId = new Guid("B7DD6991-6695-40C0-AB2E-A1F9BF1CF2BB");
            // TestcaseVersion is parsed with the strict SemVer style, which throws if the build's
            // version string is not a valid semantic version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Sensitivity Coarse time assistance SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call is made on it.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Exactly one cell scenario is created, and both configuration blocks below address
            // its NR cell at index 0.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);

            // The band filter keeps a band only if it is in the FR1 list and is not NrBand.None. A
            // band outside the FR1 list is rejected, and None is excluded explicitly.
            cellScenarioConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options for cell 0 (all bandwidths, low/mid/high channels) are added
            // only when the provider reports R&D availability for this test case.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the Nn, Ll, Ln and Lh environmental conditions are offered to the loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(env => env == EnvironmentalCondition.Nn || env == EnvironmentalCondition.Ll || env == EnvironmentalCondition.Ln || env == EnvironmentalCondition.Lh).Rnd.All();
            // Only the MSB and MSA positioning methods are offered to the loop.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MSB || x == GnssPositioningMethod.MSA).Rnd.All();
            // The protocol loop allows only Lte and Nr. Unlike the two loops above, its Rnd part
            // repeats that same filter instead of calling All.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr).Rnd.Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Nr);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // localS refers to this.Settings, so every assignment below writes into the same
            // settings object.
            var localS = this.Settings;

            // configure network settings.
            localS.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // A single SISO NR cell with noise disabled. The negation wraps the whole dBm
                    // value, giving a downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -((double)85).dBm(),
                },
            };

            // Network deployment option 2 with EPS fallback disabled.
            localS.NetworkSettings = new NetworkSettingsContainer()
            {
                // Option: 2
                DeploymentOption = NetworkArchitectureDeployment.Option2,

                EpsFallBack = false,
            };

            // configure Lbs settings
            localS.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    // One subtest with one 60 s time step. Its Cells come from casting
                    // CellSettings, which requires every element to be a TimeStepCellSettings;
                    // otherwise Cast throws InvalidCastException when ToArray enumerates it.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = localS.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // ReferenceLocation starts at (0, 0, 0) and is replaced further down by scenario 0's
            // default reference position.
            localS.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Edits go to the object returned by CreateWriteableCopy, not to the static scenario.
            // Every satellite is deactivated first, so only the six set below take part.
            var subtest1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var statusSubtest1 = subtest1.SatellitesCollection;
            statusSubtest1.DeactivateAllSatellites();

            var svId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 is given -141 while the other five satellites in this scenario get -146, 5 dB
            // weaker. Each satellite is also marked as simulated.
            statusSubtest1.SetSatellitePower(svId1, new PowerLog(-141));
            statusSubtest1[svId1].IsSimulated = true;

            var svId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            statusSubtest1.SetSatellitePower(svId2, new PowerLog(-146));
            statusSubtest1[svId2].IsSimulated = true;

            var svId3 = new SpaceVehicleId(GnssStandard.Galileo, 05);
            statusSubtest1.SetSatellitePower(svId3, new PowerLog(-146));
            statusSubtest1[svId3].IsSimulated = true;

            var svId4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            statusSubtest1.SetSatellitePower(svId4, new PowerLog(-146));
            statusSubtest1[svId4].IsSimulated = true;

            var svId5 = new SpaceVehicleId(GnssStandard.Glonass, 05);
            statusSubtest1.SetSatellitePower(svId5, new PowerLog(-146));
            statusSubtest1[svId5].IsSimulated = true;

            var svId6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            statusSubtest1.SetSatellitePower(svId6, new PowerLog(-146));
            statusSubtest1[svId6].IsSimulated = true;

            // Scenario 1 of the subclause is stored at index 0.
            localS.LbsSettings.GnssSettings.InsertTestScenario(0, subtest1);

            // The second scenario follows the same pattern: GPS 1 at -141 and the other five at
            // -146. Glonass 20 appears in both scenarios.
            var subtest2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var statusSubtest2 = subtest2.SatellitesCollection;
            statusSubtest2.DeactivateAllSatellites();

            var svId7 = new SpaceVehicleId(GnssStandard.Gps, 01);
            statusSubtest2.SetSatellitePower(svId7, new PowerLog(-141));
            statusSubtest2[svId7].IsSimulated = true;

            var svId8 = new SpaceVehicleId(GnssStandard.Gps, 08);
            statusSubtest2.SetSatellitePower(svId8, new PowerLog(-146));
            statusSubtest2[svId8].IsSimulated = true;

            var svId9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            statusSubtest2.SetSatellitePower(svId9, new PowerLog(-146));
            statusSubtest2[svId9].IsSimulated = true;

            var svId10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            statusSubtest2.SetSatellitePower(svId10, new PowerLog(-146));
            statusSubtest2[svId10].IsSimulated = true;

            var svId11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            statusSubtest2.SetSatellitePower(svId11, new PowerLog(-146));
            statusSubtest2[svId11].IsSimulated = true;

            var svId12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            statusSubtest2.SetSatellitePower(svId12, new PowerLog(-146));
            statusSubtest2[svId12].IsSimulated = true;

            // Scenario 2 is stored at index 1, the index selected as active just below.
            localS.LbsSettings.GnssSettings.InsertTestScenario(1, subtest2);

            // Set active scenario
            localS.LbsSettings.GnssSettings.ActiveScenario = 1;
            // GetActiveScenario is called after ActiveScenario is set to 1, so mts is the second
            // scenario. The start time and time of day below therefore come from it.
            var mts = localS.LbsSettings.GnssSettings.GetActiveScenario();

            localS.LbsSettings.GnssSettings.TestEnable = true;
            localS.LbsSettings.GnssSettings.TestType = GnssTestType.Test2SvSensitivity;

            localS.LbsSettings.MeasurementSettings.ScenarioDateTime = mts.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds since the start of that day. For
            // example, 200000 s of week becomes 200000 - 172800 = 27200 s, which is 07:33:20.
            localS.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(mts.NominalStartTime.GpsTimeOfWeek % 86400);
            localS.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from the scenario at index 0, not from the active
            // scenario read into mts.
            localS.LbsSettings.ReferenceLocation = localS.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day offset limit is 1800 ms, the time jump is 120 s, the LPP QoS horizontal
            // accuracy field is 19 and the QoS response time is 20 s.
            localS.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            localS.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            localS.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            localS.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance and single-shot reporting are set. ETC reset is sent only
            // once after the reference time changes.
            localS.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            localS.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnceAfterChangeOfReferenceTime;
            localS.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            localS.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m, and the random location may be up to 3000 m from
            // the reference position.
            localS.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            localS.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            localS.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            localS.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1_Sub131;

            // Limits
            localS.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.One, 50, 67),
                    new SigmaXitem(XSigma.One, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings field is assigned. The limits set just before
            // allow a 20.3 s response time and 101.3 m horizontal accuracy, with no residual
            // checks and zero iterations.
            LbsContainerGnssSupport.InitializeDefaultContianer(localS.LbsSettings);
        }
    }
}
