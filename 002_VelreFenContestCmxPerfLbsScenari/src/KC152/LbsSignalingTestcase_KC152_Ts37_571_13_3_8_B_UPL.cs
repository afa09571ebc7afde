/*
 * Defines one LBS GNSS signaling conformance test case for a standalone NR FR1 cell, with its
 * catalogue metadata, the choices offered in the test plan editor and the settings used at run
 * time. The constructor fills Metadata. ConfigureTestplanEditor narrows the editor's loops to FR1
 * bands, four environmental conditions, two positioning methods and two signaling protocol types.
 * InitializeSettings fills the inherited Settings object step by step: cell, network, sub-test
 * timing, two GNSS satellite scenarios, measurement parameters and pass/fail limits. Several steps
 * read values that earlier steps wrote, so their order matters.
 */
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using TimeSpan = System.TimeSpan;

using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;
using EnvironmentalCondition = VelreFen.Contest.CommonTypes.EnvironmentalCondition;
using IGnssTestScenario = VelreFen.Contest.Technologies.Lbs.IGnssTestScenario;
using GnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;
using SigmaXitem = VelreFen.Contest.Technologies.Lbs.SigmaXitem;
using XSigma = VelreFen.Contest.Technologies.Lbs.XSigma;
using GnssPositioningMethod = VelreFen.Contest.Technologies.Lbs.GnssPositioningMethod;
using SignalingProtocolType = VelreFen.Contest.Technologies.Lbs.SignalingProtocolType;
using LocationSpherical = VelreFen.Contest.Technologies.Lbs.LocationSpherical;
using GnssStandard = VelreFen.Contest.Technologies.Lbs.GnssStandard;
using SignalingTransportMethod = VelreFen.Contest.Technologies.Lbs.SignalingTransportMethod;
using SpaceVehicleId = VelreFen.Contest.Technologies.Lbs.SpaceVehicleId;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed leaf of LbsGnssSignalingTestcaseBase that supplies the metadata, editor options and
    /// settings through the base class's overridable members.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_8_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_8_B_UPL()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so visibility follows whatever the release definition
            // lists for this id.
            var testId = new System.Guid("FE14D80E-3007-42ED-BBFB-460F004554BB");
            // The version comes from the build's GitVersionInformation.SemVer and is parsed with
            // SemVersionStyles.Strict, so a version string that is not strict SemVer throws here
            // at construction.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-8_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy SA FR1 Uplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Overridden with a public setter; the constructor assigns it once.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any builder call, when no configurator is passed.
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Returns the scenario builder on which NR cell 0 is configured below.
            var cellScenario = configurator.SetupCellScenario(1);

            // Set up 5G NR Bands and other relevant option
            cellScenario
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Extra bandwidth and low/mid/high channel choices are added to cell 0 only when R&D
            // availability is reported for this test case; Nop ends the fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the Nn, Ll, Ln and Lh conditions pass the main filter; the Rnd branch of this
            // loop is given All().
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x =>
                    x == EnvironmentalCondition.Nn
                    || x == EnvironmentalCondition.Ll
                    || x == EnvironmentalCondition.Ln
                    || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x =>
                    x == GnssPositioningMethod.MsAssisted
                    || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // Unlike the two loops above, the Rnd branch here gets the same filter as the main
            // loop, so both offer only CPlaneLoop and UPlaneLoop.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x =>
                    x == SignalingProtocolType.CPlaneLoop
                    || x == SignalingProtocolType.UPlaneLoop)
                .Rnd.Filter(x =>
                    x == SignalingProtocolType.CPlaneLoop
                    || x == SignalingProtocolType.UPlaneLoop);
        }

        protected override void InitializeSettings()
        {
            // Local alias for the inherited Settings; every assignment below changes that one
            // object.
            var lbsConformanceSettings = this.Settings;

            // A single NR cell with PCI 0, SISO in both directions, noise off and a downlink power
            // of -85 dBm.
            lbsConformanceSettings.CellSettings = [
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            ];

            lbsConformanceSettings.NetworkSettings = new()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test with one 60 s time step. Its Cells array is built from CellSettings, so
            // CellSettings must already be assigned. Cast throws InvalidCastException if any cell
            // is not a TimeStepCellSettings.
            lbsConformanceSettings.SubTests = [
                new SubTestContainer
                {
                    TimeSteps = [
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsConformanceSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    ],
                },
            ];

            // The zero latitude, longitude and altitude are placeholders here; ReferenceLocation
            // is replaced further down from scenario 0's default reference position.
            lbsConformanceSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0d),
                    new DoubleContest(0d),
                    new Length(0d)),
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Changes go to the writeable copy returned by CreateWriteableCopy, not to the static
            // scenario. All satellites are deactivated first, so only the six set below are used:
            // GPS 20, 28 and 32 at -128.5 and Galileo 5, 11 and 18 at -127.
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satellites = testScenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            var svId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            // Each satellite gets its power first and is then marked as simulated; this pattern
            // repeats for all twelve satellites.
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;


            // Index 0 of the GNSS scenario list.
            lbsConformanceSettings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Second scenario, prepared the same way: all satellites deactivated, then GPS 1, 8
            // and 26 at -128.5 and Galileo 15, 26 and 30 at -127.
            testScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            satellites = testScenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites.SetSatellitePower(svId, new PowerLog(-128.5));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites.SetSatellitePower(svId, new PowerLog(-127d));
            satellites[svId].IsSimulated = true;

            // Index 1; ActiveScenario below refers to this position.
            lbsConformanceSettings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario);

            // Selects the scenario inserted at index 1, so the active scenario read next is the
            // second one.
            lbsConformanceSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Both the scenario date/time and the time of day below are taken from this active
            // scenario.
            IGnssTestScenario lbsTestScenario = lbsConformanceSettings.LbsSettings.GnssSettings.GetActiveScenario();

            lbsConformanceSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsConformanceSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Tc652;
            lbsConformanceSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = lbsTestScenario.NominalStartTime;
            // GPS time of week modulo 86400 seconds gives the seconds into the current day.
            // Example: a time of week of 100000 s gives 13600 s, which is 03:46:40.
            lbsConformanceSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(lbsTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            lbsConformanceSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Unlike the timing values, the reference location comes from scenario 0 and not from
            // the active scenario 1.
            lbsConformanceSettings.LbsSettings.ReferenceLocation = lbsConformanceSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // With MaximumOffset4ToD at 1800 ms and TimeJump4ToD at 120 s, these are the two
            // time-of-day bounds used alongside the external time assistance set below.
            lbsConformanceSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            lbsConformanceSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS sent to the device asks for horizontal accuracy 6 and a 20 s response time;
            // the limits below test against 20.3 s and 16.3 m.
            lbsConformanceSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            lbsConformanceSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsConformanceSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ExternalSource;
            lbsConformanceSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryStartSimAssistanceDataMessage;
            lbsConformanceSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsConformanceSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations lie between 0 and 500 m above sea level and at most 3000 m
            // from the reference position.
            lbsConformanceSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            lbsConformanceSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            lbsConformanceSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            lbsConformanceSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase8_1CPlaneNotCombined;

            // Pass/fail limits: response time 20.3 s and horizontal accuracy 16.3 m. No residual
            // count or bounds are required, because the minimum is 0 and both bounds are null.
            // Sigma entries are given while UseSigmaEvaluation is false, and NumberOfIterations is
            // 0.
            lbsConformanceSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new()
                {
                    new SigmaXitem(XSigma.OneSigma, 50, 67),
                    new SigmaXitem(XSigma.OneSigma, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Runs last, after every LbsSettings field above is assigned, and receives the filled
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceSettings.LbsSettings);
        }
    }
}
