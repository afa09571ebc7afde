/*
 * Defines a signaling testcase for GPS and BeiDou positioning accuracy over a single NR FR1 cell
 * using control-plane LPP, built on LbsGnssSignalingTestcaseBase. The constructor fixes the test
 * metadata. ConfigureTestplanEditor narrows the plan editor's loops to FR1 bands, four
 * environmental conditions, two UE-based positioning methods and LPP. InitializeSettings fills the
 * inherited Settings container with defaults: one SISO cell, one 60-second time step, two edited
 * GNSS scenarios of three GPS and three BeiDou satellites each, measurement timing and QoS values,
 * and pass/fail limits. It then hands the LBS settings to a helper that fills the remaining
 * containers.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using GnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;
using ReleaseDefinition = VelreFen.Contest.CmxPerf.Lbs.Scenario.ReleaseDefinition;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// 13.3-10 GPS & BDS Nominal Accuracy(Stand-alone / FR1 radio) - Control-Plane
    /// This testcase verifies that the UE can report GPS&BDS Position with minimum Horizontal accuracy during stand-alone mode
    /// TS 37.571-1 section 13.3.10
    /// Spec  Version v19.2.0
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_10_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_3_10_B" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_10_B()
        {
            // The same fixed GUID serves as the TestcaseId and as the key for the release
            // visibility lookup, so changing it affects both at once.
            var id = new Guid("B6DD02C9-DD5F-4A1A-B5D8-366FFA4AEA5F");

            // The version string is parsed with SemVersionStyles.Strict, so a build version that
            // is not strict SemVer makes the constructor throw. The runtime estimate uses 40 and 5
            // minutes, and the testcase stays visible even when the license is missing.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-10_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy SA FR1 Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        /// <exception cref="T:System.ArgumentNullException">If a parameter is null.</exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the only parameter before any configurator call, so a null argument fails
            // with the method name in the message instead of failing later inside the chain.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
            }

            // The NR cell's band list keeps only values in the FR1 set and explicitly drops
            // NrBand.None. Bandwidths per band come from NrBandwidthPerCellProvider.
            var scenarioConfigurator = configurator.SetupCellScenario(1);
            scenarioConfigurator.SetupNrCell()
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Add RnD
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when the RnD availability check returns true. It then opens every
                // bandwidth and low, mid and high channel types on the same NR cell setup.
                scenarioConfigurator.SetupNrCell().Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the four conditions Nn, Ll, Ln and Lh pass the main filter, while the Rnd
            // branch of this loop is given all enum values.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Limits the main loop to the UE-based open-loop and closed-loop methods. The Rnd
            // branch again receives every value.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBasedOpenLoop || x == GnssPositioningMethod.UeBasedClosedLoop)
                .Rnd.All();

            // Use only LPP
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.ControlPlaneLpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.ControlPlaneLpp);
        }

        /// <summary>
        /// Initializes the testcase's settings with default values.
        /// </summary>
        protected override void InitializeSettings()
        {
            // dfc refers to the inherited Settings object, so every assignment below writes
            // straight into the testcase's settings rather than into a separate copy.
            LbsConformanceContainer dfc = Settings;
            // A single NR cell with SISO antennas in both directions and noise turned off.
            dfc.CellSettings = new[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()    // Subclause 7.7.3.3 Initial Conditions -85dBm
                }
            };

            // Standalone deployment Option2 with EPS fallback disabled.
            dfc.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One subtest holding one time step. That step runs with a 60-second timeout.
            dfc.SubTests = new[]
            {
                new SubTestContainer
                {                
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Builds from the cell array assigned above, so it must run after
                            // CellSettings is set. Cast<TimeStepCellSettings> throws
                            // InvalidCastException at enumeration if any cell is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60), Cells = dfc.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // Selects control-plane transport and degree output for positions. The reference
            // location set here is replaced later in this method.
            dfc.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.Degrees(), 0.Degrees(), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // The satellite edits below act on the object returned by this call, and that object
            // is what goes into slot 0.
            var gpsAndBds = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var gnssSVsGpsAndBds = gpsAndBds.SatellitesCollection;

            // Clearing all satellites first means only the six explicitly configured below are
            // simulated in this scenario.
            gnssSVsGpsAndBds.DeactivateAllSatellites();

            // GPS - Weight 1
            var svRpgGpsAndBds1_1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite gets its power set and is then marked simulated. The GPS satellites
            // here use -128.5 dBm per carrier, one BeiDou satellite uses -128.0, and the other two
            // BeiDou satellites use -133.0.
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds1_1, -128.5.dBmPerCarrier());
            // The indexer looks up the satellite by the same SpaceVehicleId whose power was just
            // set.
            gnssSVsGpsAndBds[svRpgGpsAndBds1_1].IsSimulated = true;

            // GPS - Weight 2
            var svRpgGpsAndBds1_5 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds1_5, -128.5.dBmPerCarrier());
            gnssSVsGpsAndBds[svRpgGpsAndBds1_5].IsSimulated = true;

            // GPS - Weight 3
            var svRpgGpsAndBds1_9 = new SpaceVehicleId(GnssStandard.Gps, 32);
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds1_9, -128.5.dBmPerCarrier());
            gnssSVsGpsAndBds[svRpgGpsAndBds1_9].IsSimulated = true;

            // BDS - Weight 1
            var svRpgGpsAndBds2_1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds2_1, -128.0.dBmPerCarrier());
            gnssSVsGpsAndBds[svRpgGpsAndBds2_1].IsSimulated = true;

            // BDS - Weight 1.5
            var svRpgGpsAndBds2_3 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds2_3, -133.0.dBmPerCarrier());
            gnssSVsGpsAndBds[svRpgGpsAndBds2_3].IsSimulated = true;

            // BDS - Weight 2
            var svRpgGpsAndBds2_5 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            gnssSVsGpsAndBds.SetSatellitePower(svRpgGpsAndBds2_5, -133.0.dBmPerCarrier());
            gnssSVsGpsAndBds[svRpgGpsAndBds2_5].IsSimulated = true;

            // Index 0 is the slot later read through GetTestScenario(0) for the reference
            // location.
            dfc.LbsSettings.GnssSettings.InsertTestScenario(0, gpsAndBds);

            // Second scenario, built the same way from a different template. Here all three BeiDou
            // satellites use -133.0 dBm per carrier, while GPS stays at -128.5.
            var gpsAndBds2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var gnssSVsGpsAndBds2 = gpsAndBds2.SatellitesCollection;

            // As with the first scenario, this leaves only the six satellites listed below active.
            gnssSVsGpsAndBds2.DeactivateAllSatellites();

            // GPS - Weight 1
            var svRpgGpsAndBds3_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds3_1, -128.5.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds3_1].IsSimulated = true;

            // GPS - Weight 2
            var svRpgGpsAndBds3_5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds3_5, -128.5.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds3_5].IsSimulated = true;

            // GPS - Weight 3
            var svRpgGpsAndBds3_9 = new SpaceVehicleId(GnssStandard.Gps, 26);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds3_9, -128.5.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds3_9].IsSimulated = true;

            // BDS - Weight 1
            var svRpgGpsAndBds4_1 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds4_1, -133.0.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds4_1].IsSimulated = true;

            // BDS - Weight 1.5
            var svRpgGpsAndBds4_3 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds4_3, -133.0.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds4_3].IsSimulated = true;

            // BDS - Weight 2
            var svRpgGpsAndBds4_5 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            gnssSVsGpsAndBds2.SetSatellitePower(svRpgGpsAndBds4_5, -133.0.dBmPerCarrier());
            gnssSVsGpsAndBds2[svRpgGpsAndBds4_5].IsSimulated = true;

            // Index 1 is the slot that ActiveScenario selects just below.
            dfc.LbsSettings.GnssSettings.InsertTestScenario(1, gpsAndBds2);

            // Common settings
            dfc.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The start date and time of day below come from whichever scenario ActiveScenario
            // points at, so changing that index shifts both together.
            var gnssTestScenario = dfc.LbsSettings.GnssSettings.GetActiveScenario();

            // Turns on the GNSS test and sets its type.
            dfc.LbsSettings.GnssSettings.TestEnable = true;
            dfc.LbsSettings.GnssSettings.TestType = GnssTestType.AccuracyTestScenario1;

            dfc.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // The remainder modulo 86400 seconds turns time-of-week into seconds since midnight.
            // For example, a time of week of 90000 s gives 3600 s, which is 01:00:00.
            dfc.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            dfc.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1; // Auto

            // The center of the cell is used a reference location
            dfc.LbsSettings.ReferenceLocation = dfc.LbsSettings.GnssSettings.GetTestScenario(0)
                .DefaultReferencePosition;

            // Maximum offset (between the system clock and the SMW clock) allowed for calculation of the ToD assistance information (only considered if "Time Assistance Type" equal "Time of Day")
            dfc.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            // Time jump in ToD. (only considered if "Time Assistance Type" equal "Time of Day")
            dfc.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Horizontal accuracy as specified in 3GPP - TS 36355 Section 6.5.2.11 horizontalAccuracy
            dfc.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;

            // The LPP QoS response time of 20 s sits 0.3 s under the 20.3 s ResponseTimeLimit set
            // in the limits below.
            dfc.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Time assistance uses MS reference time, which is why the two ToD values above do not
            // apply here. The ETC reset is sent once and reporting is single-shot.
            dfc.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WithMsReferenceCosTime;
            dfc.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
            dfc.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma-based evaluation is disabled in the measurement settings.
            dfc.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test positions are held between 0 and 500 m above sea level.
            dfc.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            dfc.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            // A random location may lie up to 3000 m from the reference position.
            dfc.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // Selects the 3GPP accuracy case for UE-based methods with MS reference time, which
            // matches the time assistance type chosen above.
            dfc.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AccuracyForUeBasedMethodsWithMsReferenceTime;

            // TS37.571-1 13.3.1.7.3 Fig. 13.3.1.7.3-3
            dfc.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                // 16.3 m (3GPP threshold)
                HorizontalAccuracy = 16.3.Meters(),

                // Residuals are not checked in case of stand alone mode
                // as they are checked as part of the HA limits
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                // 3GPP Threshold for 67% success
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.X67, 50, 67),
                    new SigmaXitem(XSigma.X95, 100, 95),
                },

                NumberOfIterations = 0
            };

            // Initialize container that are not applicable for LBS testscenario settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(dfc.LbsSettings);
        }
    }
}
