/*
 * Defines one NR FR1 user-plane location test case that combines GPS and GLONASS and uses coarse
 * time assistance. The constructor fixes the test case identity and metadata.
 * ConfigureTestplanEditor limits the bands, environmental conditions, positioning methods and
 * signaling protocols that a test plan may offer. InitializeSettings fills the shared Settings
 * object: one NR cell, the network deployment, one sub-test with one time step, two six-satellite
 * GNSS scenarios with the second made active, the measurement parameters and the pass/fail limits.
 * The last step hands the finished LBS container to LbsContainerGnssSupport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using DoubleExtensions = VelreFen.Contest.CommonTypes.DoubleExtensions;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// LBS A-GPS & A-GLO Sensitivity Coarse time assistance SA FR1 Uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_5_B_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_5_B_UPL()
        {
            // This one GUID is used both as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes the test case identity and its
            // release visibility together.
            var guid = new Guid("DE37C81C-BB5F-47E5-A3C1-A11EBEF03E0F");

            // Metadata is built once per instance, in the constructor, and is then exposed through
            // the overridden Metadata property.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-5_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance SA FR1 Uplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Set by the constructor, so every instance starts with the metadata built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call is made on it.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            var cellScenario = configurator.SetupCellScenario(1);

            // NR cell 0 may only use FR1 bands, and NrBand.None is excluded even if the FR1
            // enumeration contains it.
            cellScenario
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x =>
                    NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

                // In this branch cell 0 is widened to all bandwidths and low, mid and high channel
                // types, and Nop ends the fluent chain.
                if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                {
                    cellScenario
                        .SetupNrCell(0).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
                }

                // The negated AND means x is Nn, Ll or Ln, and the OR adds Lh, so exactly those
                // four conditions remain; for example, any other condition fails both sides of the
                // OR.
                configurator
                    .EnumLoop<EnvironmentalCondition>()
                        .Filter(x => !(x != EnvironmentalCondition.Nn && x != EnvironmentalCondition.Ll && x != EnvironmentalCondition.Ln) || x == EnvironmentalCondition.Lh)
                        .Rnd.All();
            // Only the two combined GPS+GLONASS methods are offered, one MS-assisted and one
            // MS-based.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.Ms_Assisted_Gps_Glo || x == GnssPositioningMethod.Ms_Based_Gps_Glo)
                    .Rnd.All();

            // The same two-value filter, Custom or Rrc_Lpp, is applied both before and after Rnd,
            // so both branches of the chain offer the same two protocols.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Custom || x == SignalingProtocolType.Rrc_Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Custom || x == SignalingProtocolType.Rrc_Lpp);
        }

        /// <summary>
        /// Builds all settings on the Settings object, in an order that matters: the time step
        /// copies the cells, and the active scenario must be chosen before it is read.
        /// </summary>
        protected override void InitializeSettings()
        {
             var base_Settings = Settings;
            // Declares a single NR cell; the time step below reuses this array.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // A SISO cell with noise disabled and a -85 dBm downlink.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = DoubleExtensions.dBm(-85)
                }
            };

            // Standalone Option 2 deployment with EPS fallback turned off.
            base_Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
        };

            // One sub-test holding one time step with a 60 s timeout.
            base_Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = base_Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                }
            };

            // configuration of all critical GNSS settings
            // gnss settings
            base_Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Uplane,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };
            var global_LbsSettings = base_Settings.LbsSettings;

            var testScenario0 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satCollection0 = testScenario0.SatellitesCollection;
            // All satellites are switched off first, so only the six enabled below are simulated
            // in this scenario.
            satCollection0.DeactivateAllSatellites();

            var svG1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 is set 5 higher in log power than the other five satellites of this scenario,
            // which are all at -146.
            satCollection0.SetSatellitePower(svG1, new PowerLog(-141));
            satCollection0[svG1].IsSimulated = true;

            var svG2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection0.SetSatellitePower(svG2, new PowerLog(-146));
            satCollection0[svG2].IsSimulated = true;

            var svG3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection0.SetSatellitePower(svG3, new PowerLog(-146));
            satCollection0[svG3].IsSimulated = true;

            var svGlo1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCollection0.SetSatellitePower(svGlo1, new PowerLog(-146));
            satCollection0[svGlo1].IsSimulated = true;

            var svGlo2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection0.SetSatellitePower(svGlo2, new PowerLog(-146));
            satCollection0[svGlo2].IsSimulated = true;

            var svGlo3 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection0.SetSatellitePower(svGlo3, new PowerLog(-146));
            satCollection0[svGlo3].IsSimulated = true;

            // Scenario 0 is inserted before scenario 1, so index 1 refers to the second scenario
            // when it is inserted and selected.
            global_LbsSettings.GnssSettings.InsertTestScenario(0, testScenario0);

            var testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satCollection1 = testScenario1.SatellitesCollection;
            satCollection1.DeactivateAllSatellites();
            // The second scenario follows the same pattern: GPS 1 at -141, and GPS 8 and 26 plus
            // GLONASS 8, 10 and 20 at -146.
            var svG4 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection1.SetSatellitePower(svG4, new PowerLog(-141));
            satCollection1[svG4].IsSimulated = true;

            var svG5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection1.SetSatellitePower(svG5, new PowerLog(-146));
            satCollection1[svG5].IsSimulated = true;

            var svG6 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection1.SetSatellitePower(svG6, new PowerLog(-146));
            satCollection1[svG6].IsSimulated = true;

            var svGlo4 = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satCollection1.SetSatellitePower(svGlo4, new PowerLog(-146));
            satCollection1[svGlo4].IsSimulated = true;

            var svGlo5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection1.SetSatellitePower(svGlo5, new PowerLog(-146));
            satCollection1[svGlo5].IsSimulated = true;

            var svGlo6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection1.SetSatellitePower(svGlo6, new PowerLog(-146));
            satCollection1[svGlo6].IsSimulated = true;

            global_LbsSettings.GnssSettings.InsertTestScenario(1, testScenario1);
            // Selects the second scenario, the one at index 1, as active.
            global_LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read after ActiveScenario is set, so this returns scenario 1, whose nominal start
            // time drives the timing below.
            var activeTestScenario = global_LbsSettings.GnssSettings.GetActiveScenario();

            global_LbsSettings.GnssSettings.TestEnable = true;
            global_LbsSettings.GnssSettings.TestType = GnssTestType.FixedDuration;
            global_LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Reduces the GPS time of week to seconds within a day; for example, 200000 s mod
            // 86400 gives 27200 s, which is 07:33:20.
            global_LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % (double)TimeSpan.FromDays(1).TotalSeconds);
            global_LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Replaces the 0°, 0°, 0 m location set above with the default reference position of
            // the scenario at index 0.
            global_LbsSettings.ReferenceLocation = global_LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            
            // Time-of-day offset and jump values, then the LPP QoS values that are sent: accuracy
            // 19 and a 20 s response time, compared with a 20.3 s response-time limit.
            global_LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            global_LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            global_LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            global_LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance, a single-shot report, and sigma evaluation switched off.
            global_LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            global_LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Low;
            global_LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            global_LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            
            
            // Random test locations are drawn between 0 and 500 m altitude and at most 3000 m from
            // the reference position.
            global_LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            global_LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            global_LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            // The 3GPP case is set to Case_2; the limits container that follows sets a 20.3 s
            // response time and a 101.3 m horizontal accuracy.
            global_LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case_2;
            // Set Lbs Limits
            base_Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X_50Ci, 50, 67),
                    new SigmaXitem(XSigma.X_50Ci, 100, 95)
                },
                NumberOfIterations = 0
            };
            // Called last, after every LBS, GNSS and limit value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(global_LbsSettings);
                }
    }
}
