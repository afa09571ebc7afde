/*
 * Defines an NR FR1 A-GPS L1 C/A sensitivity test with coarse time assistance over the user plane.
 * The constructor fills the metadata. ConfigureTestplanEditor narrows the cell scenario and the
 * loops over environmental condition, positioning method and signaling protocol.
 * InitializeSettings builds one NR cell, one sub-test, the LBS and limit settings, and two GPS
 * satellite scenarios. Scenario 1 is made active and supplies the start time, while scenario 0
 * supplies the reference location. The last step passes the filled LbsSettings to
 * LbsContainerGnssSupport.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using SpaceVehicleId = VelreFen.Contest.Technologies.Lbs.SpaceVehicleId;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    /// <summary>
    /// A-GPS L1 C/A Sensitivity Coarse time assistance SA FR1 Uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_2_1_1_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC151_Ts37_571_13_2_1_1_B_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for the release lookup, so
            // changing it also changes whether the test is visible.
            var testId = new Guid("A0294F13-355E-4B64-8643-A6D84CDD1559");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so construction fails on a malformed version
            // string.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-1_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance SA FR1 Uplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call, with a message that names this
            // method.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Only one cell scenario is set up, and it has a single NR cell at index 0; its band
            // list keeps FR1 values and drops NrBand.None.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            cellScenarioConfigurator.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options (all bandwidths and low, mid and high channels) are added only
            // when R&D availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            //configure test loops
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Lh).Rnd.All();
            // Only the two MS-based positioning methods stay selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBasedPreferred || x == GnssPositioningMethod.MsBasedOnly).Rnd.All();
            // The same two LPP protocol types are allowed in both the normal filter and the Rnd
            // filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppInterRat)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppInterRat);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            #region Settings

            var conformance = Settings;

            #region CellSettings

            // One NR cell with physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            conformance.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0U,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
            };

            #endregion CellSettings

            #region Network Settings

            // Deployment option 2 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            #endregion Network Settings

            #region SubTests

            // One sub-test with a single time step and a 60 s timeout.
            conformance.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // LINQ Cast throws InvalidCastException when the array is enumerated
                            // if any cell settings object is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = conformance.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                }
            };

            #endregion SubTests

            #region LbsSettings

            // The 0/0/0 reference location set here is overwritten further down by the default
            // reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Uplane,
                AngleFormat = PositionAngleFormat.Dms,
            };

            #endregion LbsSetings

            #region Scenario

            // Scenario 0 is built from a writeable copy of scenario 1 for subclause 7 sub-test 1,
            // and all edits go to that copy's satellite collection.
            var originalTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitesCollection = originalTestScenario.SatellitesCollection;
            // All satellites are deactivated first, so only the eight GPS SVs enabled below are
            // simulated. Each SV needs both a power level and IsSimulated set to true.
            satellitesCollection.DeactivateAllSatellites();

            var sv01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // SV 1 gets -141 dBm, 5 dB above the -146 dBm used for the other seven SVs in this
            // scenario.
            satellitesCollection.SetSatellitePower(sv01, new PowerLog(-141.0));
            satellitesCollection[sv01].IsSimulated = true;

            var sv04 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellitesCollection.SetSatellitePower(sv04, new PowerLog(-146.0));
            satellitesCollection[sv04].IsSimulated = true;

            var sv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection.SetSatellitePower(sv11, new PowerLog(-146.0));
            satellitesCollection[sv11].IsSimulated = true;

            var sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection.SetSatellitePower(sv17, new PowerLog(-146.0));
            satellitesCollection[sv17].IsSimulated = true;

            var sv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesCollection.SetSatellitePower(sv19, new PowerLog(-146.0));
            satellitesCollection[sv19].IsSimulated = true;

            var sv20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection.SetSatellitePower(sv20, new PowerLog(-146.0));
            satellitesCollection[sv20].IsSimulated = true;

            var sv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesCollection.SetSatellitePower(sv23, new PowerLog(-146.0));
            satellitesCollection[sv23].IsSimulated = true;

            var sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection.SetSatellitePower(sv28, new PowerLog(-146.0));
            satellitesCollection[sv28].IsSimulated = true;

            // The edited scenario goes into slot 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, originalTestScenario);

            // Scenario 1 is built from a copy of scenario 2 with a different set of SVs: 1, 7, 8,
            // 15, 17, 26, 27 and 28. It uses the same power pattern of -141 dBm for SV 1 and -146
            // dBm for the rest.
            var faultyScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var faultySatellitesCollection = faultyScenario.SatellitesCollection;

            faultySatellitesCollection.DeactivateAllSatellites();

            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            faultySatellitesCollection.SetSatellitePower(sv1, new PowerLog(-141.0));
            faultySatellitesCollection[sv1].IsSimulated = true;

            var sv7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            faultySatellitesCollection.SetSatellitePower(sv7, new PowerLog(-146.0));
            faultySatellitesCollection[sv7].IsSimulated = true;

            var sv8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            faultySatellitesCollection.SetSatellitePower(sv8, new PowerLog(-146.0));
            faultySatellitesCollection[sv8].IsSimulated = true;

            var sv15 = new SpaceVehicleId(GnssStandard.Gps, 15);
            faultySatellitesCollection.SetSatellitePower(sv15, new PowerLog(-146.0));
            faultySatellitesCollection[sv15].IsSimulated = true;

            // SVs 17 and 28 also appear in scenario 0, so separate variables with an F suffix are
            // used here.
            var sv17F = new SpaceVehicleId(GnssStandard.Gps, 17);
            faultySatellitesCollection.SetSatellitePower(sv17F, new PowerLog(-146.0));
            faultySatellitesCollection[sv17F].IsSimulated = true;

            var sv26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            faultySatellitesCollection.SetSatellitePower(sv26, new PowerLog(-146.0));
            faultySatellitesCollection[sv26].IsSimulated = true;

            var sv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            faultySatellitesCollection.SetSatellitePower(sv27, new PowerLog(-146.0));
            faultySatellitesCollection[sv27].IsSimulated = true;

            var sv28F = new SpaceVehicleId(GnssStandard.Gps, 28);
            faultySatellitesCollection.SetSatellitePower(sv28F, new PowerLog(-146.0));
            faultySatellitesCollection[sv28F].IsSimulated = true;

            // After this insert, index 1 holds the second scenario, and the active index chosen
            // next points to it.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, faultyScenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1; //faulty
            // terminal is the active scenario, index 1, and it drives the date and time settings
            // below.
            var terminal = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            #endregion

            #region Gnss Settings

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SubClause7;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = terminal.NominalStartTime;
            // The time of day is the GPS time of week modulo one day. For example, a time of week
            // of 200000 s gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(terminal.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0, not from the active scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            #endregion Gnss Settings

            #region Measurement Settings

            // The time-of-day offset is capped at 1.8 s, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS element asks for horizontal accuracy 19 and a 20 s response time. The
            // response-time limit below is set to 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is used, and the ETC reset is sent with every request; each
            // request asks for a single-shot report.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AllRequests;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            #endregion Measurement Settings

            #region GnssSettings

            // Random test positions are limited to 0 to 500 m above sea level and to within 3000 m
            // of the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts_38_171_A1_2;

            #endregion GnssSettings

            #region Limits Settings

            // Pass limits are a response time of 20.3 s and a horizontal accuracy of 101.3 m. No
            // residual bounds are set, and the residual count and iteration count are both 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                        {
                            new SigmaXitem(XSigma._0, 50, 67),
                            new SigmaXitem(XSigma._0, 100, 95),
                        },
                NumberOfIterations = 0
            };

            #endregion

            // This call is made last so that it receives the fully populated LbsSettings
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

            #endregion
        }
    }
}
