/*
 * Defines one location-based-services signaling test case that runs a GNSS moving scenario with
 * periodic position updates over an LTE cell plus an NR FR1 cell. The constructor fills in the
 * catalogue metadata. ConfigureTestplanEditor declares which cells, bands and loop values the test
 * plan editor offers. InitializeSettings then builds the run settings: cells first, then a
 * sub-test that reuses those cells, then the LBS block with a six-satellite GNSS scenario,
 * measurement parameters and pass/fail limits. The order of those steps matters because later
 * steps read values written by earlier ones.
 */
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case whose behaviour comes from the GNSS signaling base class; it only supplies
    /// metadata, plan-editor options and settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_11 : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Only builds metadata; run settings are created separately in InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_11()
        {
            // The same Guid is both the test case identity and the key that
            // ReleaseDefinition.IsInRelease uses to decide visibility, so the two cannot drift
            // apart.
            Guid TestcaseId = new Guid("2EE4F421-1DCB-43AA-A902-53E0DE76A7D4");

            // Setup metadata
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.7-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Moving scenario and periodic update EN-DC Fr1 CPlane",
                TestcaseId = TestcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = TestPackages.Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(TestcaseId),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(20), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }        

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Assigned once in the constructor; the setter lets the base type or the framework replace
        /// it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Configuration of loop settings and cell settings
        /// </summary>
        /// <param name="configurator">Testplan Editor Configurator</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast before any configurator call, so no partial plan-editor setup can exist.
            if (configurator == null)
            {
                // Uses the string form of the parameter name, so renaming the parameter will not
                // update it automatically.
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // NOTE: Test Case Uses Cell#1 and Cell#2
            // Subtest 11: PCC - LTE; SCC1 - NR FR1

            var cellScenario1 = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // Cell index 0 is the LTE primary cell; its bandwidth options per band come from the
            // LTE provider.
            cellScenario1.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                ;


            // Cell index 1 is the NR secondary cell; the predicate keeps only FR1 bands and
            // explicitly drops NrBand.None even if the FR1 list contains it.
            cellScenario1.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => (NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None));

            // Only setup RND parameters for enabled products
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when R&D availability is reported; SetupLteCell(0) is called again for
                // the same index to reach its Rnd view, enabling all bandwidths and low/mid/high
                // channels.
                cellScenario1.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                // Same R&D setup for the NR cell at index 1; Nop only closes the fluent chain.
                cellScenario1.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Restricts the environmental-condition loop to four values (Nn, Ll, Ln, Lh), and R&D
            // runs get all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn
                || x == EnvironmentalCondition.Ll
                || x == EnvironmentalCondition.Ln
                || x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Both UE-based and UE-assisted positioning are offered, so each selected condition
            // can run with either method.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => (x== GnssPositioningMethod.UeBased
                || x == GnssPositioningMethod.UeAssisted))
                .Rnd.All();
            // LPP is the only protocol in both the normal and the R&D filter, so this loop always
            // yields a single value.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);

        }

        /// <summary>
        /// Builds Settings step by step; the sub-test reads CellSettings and the measurement fields
        /// read the active GNSS scenario, so the assignment order here must be kept.
        /// </summary>
        protected override void InitializeSettings()
        {

            //#374121 CMW50x lbs connected mode settings

            Settings.CellSettings = new ICellSettingsCommon[]
            {
                   new LteCellSettings
                   {
                       // Both cells use physical cell id 0, SISO on downlink and uplink, no noise
                       // and -85 dBm; the array order LTE then NR matches cell indices 0 and 1 in
                       // the plan editor.
                       PhysicalCellId = 0,
                       DownlinkAntennaSystem = AntennaSystem.Siso,
                       UplinkAntennaSystem = AntennaSystem.Siso,
                       NoiseEnabled = false,
                       DownlinkPower = -85.dBm(),
                   },
                   new NrCellSettings
                   {
                       PhysicalCellId = 0,
                       DownlinkAntennaSystem = AntennaSystem.Siso,
                       UplinkAntennaSystem = AntennaSystem.Siso,
                       NoiseEnabled = false,
                       DownlinkPower = -85.dBm(),
                   },
                };

            //#374127 - Network settings | #392351
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // LTE SIGNALING Subtest 11: PCC - LTE; SCC1 - NR FR1
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single sub-test with a single time step, so the whole run uses one cell
                    // configuration.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast runs lazily and throws InvalidCastException at ToArray if any
                            // cell settings object is not a TimeStepCellSettings; it also needs
                            // CellSettings to be assigned above.
                            Timeout= TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };

            //Configuration of LBS system in arb mode - Location specification
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),// use same location as used in #76590 
                SignalingTransport = SignalingTransportMethod.ReassembleAtEasyLbsModule,
                AngleFormat = PositionAngleFormat.Signed_180_180
                
            };

            // NOTE: Global Properties
            // LbsSettings.GnssSettings
            //      .TestEnable = true
            //      .TestCase3Gpp = <Gnss3GppTestCase.TestCase6>
            //      .MinOverSeaLevel, MaxOverSeaLevel: if not set automatic height law applies.

            var gnssScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest11.CreateWriteableCopy();
            // The scenario is taken from a writable copy of the predefined performance scenario,
            // so its satellites can be edited.
            var availableSatellites = gnssScenario.SatellitesCollection;
            // All satellites are switched off first so that only the six enabled below are
            // simulated; without this, the template's other satellites would stay active.
            availableSatellites.DeactivateAllSatellites();

            // GPS satellites 1 and 8 at -128.5 each get their power set and are then marked
            // simulated.
            var svGps1 = new SpaceVehicleId(GnssStandard.Gps, 01, -1);
            availableSatellites.SetSatellitePower(svGps1, new PowerLog(-128.5));
            availableSatellites[svGps1].IsSimulated = true;
            var svGps8 = new SpaceVehicleId(GnssStandard.Gps, 08, -1);
            availableSatellites.SetSatellitePower(svGps8, new PowerLog(-128.5));
            availableSatellites[svGps8].IsSimulated = true;

            // GLONASS satellites 10 and 20 use -131, below the GPS level.
            var svGlo10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            availableSatellites.SetSatellitePower(svGlo10, new PowerLog(-131));
            availableSatellites[svGlo10].IsSimulated = true;
            var svGlo20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            availableSatellites.SetSatellitePower(svGlo20, new PowerLog(-131));
            availableSatellites[svGlo20].IsSimulated = true;

            // BeiDou satellites 25 and 27 use -133, the lowest of the three systems.
            var svBei25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            availableSatellites.SetSatellitePower(svBei25, new PowerLog(-133));
            availableSatellites[svBei25].IsSimulated = true;
            var svBei27 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            availableSatellites.SetSatellitePower(svBei27, new PowerLog(-133));
            availableSatellites[svBei27].IsSimulated = true;

            // The edited scenario goes to index 0, which is also the index read later for the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(
                index: 0,
                testScenario: gnssScenario
                );
            // Selects the scenario that GetActiveScenario returns on the next line.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Holds the active scenario only for reading; its NominalStartTime feeds the scenario
            // date and the time of day below. Example for the time of day: a GPS time of week of
            // 200000 s minus two days of 86400 s leaves 27200 s, which gives 07:33:20.
            var gnssTestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();   // #370934: make gnssTestScenario readable to avoid changes

            //enable tests and select test type
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // Enabling the test and choosing the use-case-5 performance type must happen together;
            // one without the other leaves GNSS testing unconfigured.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.UseCase5Performance;

            // MeasurementSettings used for Mobility test case (contain parameters that are not included in the scenario).
            // #113823: Mean Scenario date and time
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;

            // #113763: TimeOfDay equals GPS time of week in all other cases. theServingGnssTimeOfWeekInSeconds % SecondsPerDay since we have no date information.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % TimeSpan.FromDays(1).TotalSeconds);

            // #313266: CMW system time for GNSS scenario start time, scenario starts at CMW system time 0 in the same call
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Reference Location (Used for periodic assistance altitude limits) //#474154
            Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            //374115
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);

            // #310325
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            //#374116
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;

            //374117
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);

            //#374118
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LpLPPAssistanceData;

            //#374119
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithErrorGenerationOnSetup;

            //#374120
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;

            // #291523 - only applies for moving scenarios, MovingScnMeasurementDuration = Scenario Active Duration + 2 minutes
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);

            //#374123 
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);

            //#374124
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration =
                           new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);


            //#374125: Remove sync with arb file 
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            // Random positions are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position. That reference position comes from scenario 0 and replaces the
            // zero location set in the LbsSettings initializer.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            // 374133 Limits settings (#371060 or below for more limit values e.g. height)
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            // Sets the 3GPP test case explicitly to TestCase6 instead of leaving it unset. The
            // limits that follow require a 2.5 s response time and 51.3 m horizontal accuracy;
            // both sigma entries use Sigma1, and residual checks are effectively off (zero minimum
            // count, null bounds).
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase6;


            // Completed with #76590 
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5), // #411722
				HorizontalAccuracy = Length.FromMeters(51.3),  //#443914
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.Sigma1, 50, 67), new SigmaXitem(XSigma.Sigma1, 100, 95)},
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings value above is in place, and receives that
            // fully populated container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
        #endregion Methods

    }
}
