/*
 * Defines an A-GPS and modernized-GPS nominal accuracy signaling test over an EN-DC link, with an
 * LTE cell plus an FR1 NR cell, using user-plane transport. The constructor publishes the test's
 * metadata. ConfigureTestplanEditor narrows the cells, bands, environmental conditions,
 * positioning methods and protocols the test plan editor offers. InitializeSettings builds the
 * default settings in dependency order: cells, network, a subtest reusing those cells, then two
 * GNSS scenarios, timing, multi-frequency and pass limits. LbsContainerGnssSupport then receives
 * the completed LBS settings.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_4_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance so the framework can list, version and estimate
        /// the test before any settings exist.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_4_UPL() : base()
        {
            // The same GUID is both TestcaseId and the key for the release visibility lookup, so
            // changing it changes identity and visibility together.
            var testCaseGUID = new Guid("7CD8E4E3-191B-4F67-AEBA-788B13F16096");
            // The version comes from GitVersionInformation.SemVer parsed in Strict style, so a
            // non-conforming version string throws here at construction; the runtime estimate is
            // 40 minutes with a 5-minute uncertainty.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.3-4_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testCaseGUID,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseGUID),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };

        }

        /// <summary>
        /// Overridden with a setter so the constructor can assign the metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Narrows the editor's choices for this test; it has no effect on the defaults built by
        /// InitializeSettings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every later step dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // add two cell scenario for testing
            var cellScenarioEnDc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // Cell index 0 is the LTE cell, matching position 0 of the CellSettings array built in
            // InitializeSettings.
            cellScenarioEnDc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Cell index 1 is the NR cell, limited to FR1 bands; NrBand.None is excluded
            // explicitly in case the FR1 list contains it.
            cellScenarioEnDc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);


            // Only when R&D availability is reported are all bandwidths and low/mid/high channel
            // types opened on both cells; otherwise the provider defaults above apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // RnD settings
                cellScenarioEnDc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                // Applies the same R&D widening to the NR cell as to the LTE cell.
                cellScenarioEnDc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Reduced Coverage for AGPS test cases
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh).Rnd.All();

            // Positioning methods are limited to Agps and ModernizedGps, the two methods named in
            // the test description.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x is GnssPositioningMethod.Agps or GnssPositioningMethod.ModernizedGps).Rnd.All();

            // Limit signaling protocol types to LPP and LPP/LPPa
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x is SignalingProtocolType.Lpp or SignalingProtocolType.LppAndLppaEnableUePositioningCapabilities).
                Rnd.Filter(x => x is SignalingProtocolType.Lpp or SignalingProtocolType.LppAndLppaEnableUePositioningCapabilities);
        }

        /// <summary>
        /// Order matters here: CellSettings must exist before SubTests casts them, both scenarios
        /// must be inserted before ActiveScenario is set and read, and the support call comes last.
        /// </summary>
        protected override void InitializeSettings()
        {

            var settings = Settings;

            // Array order must match the editor's cell indices: LTE at 0, NR at 1. Both cells are
            // SISO, noiseless, at -85 dBm, and both use PhysicalCellId 0.
            settings.CellSettings = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                 new NrCellSettings()
                 {
                     PhysicalCellId = 0,
                     DownlinkAntennaSystem = AntennaSystem.Siso,
                     UplinkAntennaSystem = AntennaSystem.Siso,
                     NoiseEnabled = false,
                     DownlinkPower = -85d.dBm(),
                 },
            };

            // Option3 is the EN-DC deployment with the LTE cell as anchor, matching the two-cell
            // setup above; EPS fallback is off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single subtest with one explicit time step replaces the general subtest defaults.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // some settings does not work if gernal subtest default settings are used.
                    TimeSteps = new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException when
                            // enumerated if any cell setting is not of that type, so new cell
                            // types must derive from it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };

            // The zero reference location is only a placeholder, because it is overwritten later
            // from scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), 0.000.Meters()),
                SignalingTransport = SignalingTransportMethod.Radio,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // Works on a writeable copy so the shared predefined scenario is not modified.
            var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();

            var satsInScenario = scenario.SatellitesCollection;
            // Clears the predefined constellation, leaving only the six GPS satellites below
            // configured: PRNs 1, 11, 17, 19, 23 and 28.
            satsInScenario.DeactivateAllSatellites();

            // Each satellite step sets the power to -128.5 dBm and then marks the vehicle
            // simulated; the indexer relies on the vehicle existing in the collection.
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satsInScenario.SetSatellitePower(sv1, (-128.5).dBm());
            satsInScenario[sv1].IsSimulated = true;

            var sv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satsInScenario.SetSatellitePower(sv11, (-128.5).dBm());
            satsInScenario[sv11].IsSimulated = true;

            var sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satsInScenario.SetSatellitePower(sv17, (-128.5).dBm());
            satsInScenario[sv17].IsSimulated = true;

            var sv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satsInScenario.SetSatellitePower(sv19, (-128.5).dBm());
            satsInScenario[sv19].IsSimulated = true;

            var sv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satsInScenario.SetSatellitePower(sv23, (-128.5).dBm());
            satsInScenario[sv23].IsSimulated = true;

            var sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satsInScenario.SetSatellitePower(sv28, (-128.5).dBm());
            satsInScenario[sv28].IsSimulated = true;


            // The first scenario takes slot 0 and later supplies the reference position.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);


            // Adding additionl scenario
            var multisatsInScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4
                .CreateWriteableCopy();

            // The second scenario uses the same steps with GPS PRNs 1, 7, 8, 17, 27 and 28.
            var IntialisationRelatedsatsInScenario = multisatsInScenario.SatellitesCollection;
            IntialisationRelatedsatsInScenario.DeactivateAllSatellites();

            var svr = new SpaceVehicleId(GnssStandard.Gps, 1);
            IntialisationRelatedsatsInScenario.SetSatellitePower(svr, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[svr].IsSimulated = true;
            var sv7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            IntialisationRelatedsatsInScenario.SetSatellitePower(sv7, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[sv7].IsSimulated = true;
            var sv8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            IntialisationRelatedsatsInScenario.SetSatellitePower(sv8, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[sv8].IsSimulated = true;
            var svr17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            IntialisationRelatedsatsInScenario.SetSatellitePower(svr17, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[svr17].IsSimulated = true;
            var sv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            IntialisationRelatedsatsInScenario.SetSatellitePower(sv27, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[sv27].IsSimulated = true;
            var svr28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            IntialisationRelatedsatsInScenario.SetSatellitePower(svr28, ((-128.5).dBm()));
            IntialisationRelatedsatsInScenario[svr28].IsSimulated = true;

            // Slot 1 becomes the active scenario, so its timing drives the measurement settings
            // below.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, multisatsInScenario);
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read only after ActiveScenario is set; reading it earlier would return the previous
            // active slot.
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.MultipleSatellite;

            // Timing
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Takes the GPS time of week modulo one day; for example, 200000 s becomes 200000 −
            // 2×86400 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = System.TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Uses scenario 0, not the active scenario 1, as the reference location, so the two
            // slots play different roles.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Sets a 1.8 s maximum time-of-day offset and a 120 s time jump.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These values are sent as the LPP QoS request; the 20 s response time sits just under
            // the 20.3 s limit set below.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Time assistance is synced, and the ETC reset is sent once for the whole test case.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Synced;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceInTestCase;

            // Each position request yields one report.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random positions are drawn from 0 to 500 m altitude, within 3000 m of the reference
            // position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Required to handle Start Time Window for  36.171 7.1.4.2 Tests 
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts36_171_7_1_4_2;

            // Added for Multi-frequency testcases
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // After L1 and L5 are added, the same list object is stored for GPS, so later changes
            // to MultiFrequencyLinksList also show in the dictionary entry.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            // Enables the multi-frequency mode; the offset is a bare number whose unit is not
            // shown here.
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = 3.5;


            // Passing needs a response within 20.3 s and horizontal error within 16.3 m; residual
            // checks are off, with no minimum count and null bounds.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma_0, 50, 67),
                    new SigmaXitem(XSigma.Sigma_0, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Runs last, on the fully populated LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
