/*
 * Defines one NR positioning signaling testcase that publishes its metadata, narrows the test plan
 * editor's choices, and fills the settings container with everything a run needs. The constructor
 * sets Metadata once. ConfigureTestplanEditor limits cells, bands, environmental conditions,
 * positioning methods and protocol. InitializeSettings builds one NR cell, the network options,
 * one timed sub-test, two GNSS scenarios with chosen GPS and Galileo satellites, measurement
 * parameters and pass limits. Its steps depend on order: cells come before the sub-test that
 * reuses them, and both scenarios are inserted before the active one is selected and read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Testcase implementation.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1519:Braces should not be omitted from multi-line child statement", Justification = "Suppressed until reworked/checked.")]
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_8_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_3_8_B"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_8_B()
        {
            // One local GUID feeds both TestcaseId and the ReleaseDefinition.IsInRelease lookup,
            // so changing it changes the testcase identity and its release visibility together.
            Guid testcaseGuid = new Guid("C7237EDF-C425-4F3B-B667-A6996C410743");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so construction fails rather than carrying a
            // malformed version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-8_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy SA FR1 Cplane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message, because every later line
            // dereferences configurator.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Exactly one cell is requested, so index 0 in the calls below addresses the only
            // cell.
            ICellScenarioConfigurator cellConfigurator = configurator.SetupCellScenario(numberOfCells: 1);

            // The band filter keeps a band only if it is in the FR1 list and is not NrBand.None,
            // so None is excluded even if the FR1 list contains it.
            cellConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added to the same cell 0
            // only when the R&D availability check returns true; otherwise the filtered setup
            // above is all the editor offers.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The regular filter keeps four environmental conditions (Nn, Ll, Ln, Lh), while the
            // Rnd branch is given All().
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased).Rnd.All();
            // Both the regular and the Rnd filter keep only Lpp, which matches SignalingTransport
            // = Lpp in the LBS settings.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            LbsConformanceContainer settings = Settings;

            // A single NR cell: physical cell ID 0, SISO in both directions, noise disabled and
            // downlink at -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test with one time step that has a 60-second timeout.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // The time step reuses the cell settings assigned above, so
                            // CellSettings must be set first; if an element cannot be cast to
                            // TimeStepCellSettings, ToArray throws InvalidCastException.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The reference location of 0, 0, 0 is later replaced by scenario 0's
            // DefaultReferencePosition.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Satellite edits are made on the object returned by CreateWriteableCopy, not on the
            // predefined scenario property itself.
            IGnssTestScenario eutraScenario1 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();

            SatelliteCollection eutraScenario1SattelliteCollection = eutraScenario1.SatellitesCollection;
            // All satellites are switched off first, so exactly the six listed below end up
            // simulated: three GPS at -128.5 and three Galileo at -127.0, each given its power and
            // then marked IsSimulated.
            eutraScenario1SattelliteCollection.DeactivateAllSatellites();
            var gpsSat1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(gpsSat1, new PowerLog(-128.5));
            eutraScenario1SattelliteCollection[gpsSat1].IsSimulated = true;
            var gpsSat2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(gpsSat2, new PowerLog(-128.5));
            eutraScenario1SattelliteCollection[gpsSat2].IsSimulated = true;
            var gpsSat3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(gpsSat3, new PowerLog(-128.5));
            eutraScenario1SattelliteCollection[gpsSat3].IsSimulated = true;
            var galSat1 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(galSat1, new PowerLog(-127.0));
            eutraScenario1SattelliteCollection[galSat1].IsSimulated = true;
            var galSat2 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(galSat2, new PowerLog(-127.0));
            eutraScenario1SattelliteCollection[galSat2].IsSimulated = true;
            var galSat3 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            eutraScenario1SattelliteCollection.SetSatellitePower(galSat3, new PowerLog(-127.0));
            eutraScenario1SattelliteCollection[galSat3].IsSimulated = true;
            // The first scenario goes into slot 0, which GetTestScenario(0) reads below for the
            // reference position.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraScenario1);

            // The second scenario follows the same pattern with different GPS and Galileo vehicle
            // numbers and the same power levels.
            IGnssTestScenario eutraScenario2 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();

            SatelliteCollection eutraScenario2SattelliteCollection = eutraScenario2.SatellitesCollection;
            eutraScenario2SattelliteCollection.DeactivateAllSatellites();
            var gpsSat4 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(gpsSat4, new PowerLog(-128.5));
            eutraScenario2SattelliteCollection[gpsSat4].IsSimulated = true;
            var gpsSat5 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(gpsSat5, new PowerLog(-128.5));
            eutraScenario2SattelliteCollection[gpsSat5].IsSimulated = true;
            var gpsSat6 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(gpsSat6, new PowerLog(-128.5));
            eutraScenario2SattelliteCollection[gpsSat6].IsSimulated = true;
            var galSat4 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(galSat4, new PowerLog(-127.0));
            eutraScenario2SattelliteCollection[galSat4].IsSimulated = true;
            var galSat5 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(galSat5, new PowerLog(-127.0));
            eutraScenario2SattelliteCollection[galSat5].IsSimulated = true;
            var galSat6 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            eutraScenario2SattelliteCollection.SetSatellitePower(galSat6, new PowerLog(-127.0));
            eutraScenario2SattelliteCollection[galSat6].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraScenario2);

            // Selects slot 1, so GetActiveScenario returns the second scenario, and its
            // NominalStartTime drives the date and time of day. Only the reference position is
            // taken from slot 0.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario currentScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.UserDefinedTestScenario;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
            // Reduces GPS time of week modulo 86400 seconds to a time of day; for example, 200000
            // s minus 2 × 86400 leaves 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a time-of-day offset of up to 1.8 s and a time jump of 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The LPP QoS asks for a horizontal accuracy value of 6 and a 20-second response time.
            // The pass limit below allows 20.3 seconds.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Required;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendOnceAtTestStart;
            // A single-shot report is requested, with TimeAssistanceType set to Required and the
            // ETC reset sent once at test start.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Positions may range from 0 to 500 m above sea level and lie up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SubClause7Subtest8;

            // Pass limits are a 20.3-second response time and 16.3 m horizontal accuracy. The
            // residual checks are set to zero count with null bounds. The sigma list is filled,
            // although UseSigmaEvaluation is set to false above.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };
            // Called last, after every LbsSettings field above has been assigned, on that same
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
