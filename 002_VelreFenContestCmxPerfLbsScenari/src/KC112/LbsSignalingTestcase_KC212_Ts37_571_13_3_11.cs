/*
 * Defines one GNSS positioning signaling test case that runs over an LTE cell plus an NR cell
 * restricted to FR2 bands, with the LPP protocol. The constructor fills the metadata.
 * ConfigureTestplanEditor narrows the cell, environmental-condition, positioning-method and
 * protocol choices the editor offers. InitializeSettings builds the cell, network, subtest, LBS
 * and limit settings in order. It first builds two writable GNSS scenarios with six simulated
 * satellites each, then selects the second as active and derives the measurement start time from
 * it. It finishes by passing the LBS settings to a default-container initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_11 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Has a public setter; the constructor assigns it once with the values below.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public LbsSignalingTestcase_KC212_Ts37_571_13_3_11()
        {
            // This one GUID serves both as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so visibility follows the id.
            Guid testcaseId = new Guid("937693FE-8DBA-4C42-B732-7A92B8CA6D01");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, which makes construction fail.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.3-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Nominal Accuracy EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override void ConfigureTestplanEditor([NotNull] ITestplanEditorConfigurator configurator)
        {
            // Guards the [NotNull] contract at runtime, since every following step dereferences
            // configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The LTE cell is then addressed as index 0 and the NR cell as index 1, matching the
            // order of Settings.CellSettings in InitializeSettings.
            var cell = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            cell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only FR2 NR bands; NrBand.None is excluded explicitly in case the FR2 value
            // list contains it.
            cell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D extras are applied only when this check returns true; otherwise the cells
            // keep just the per-band bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // On both cells, R&D mode enables every bandwidth and low, mid and high channel
                // selection.
                cell.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                cell.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The editor loops over only four environmental conditions: Nn, Ll, Ln and Lh; every
            // other enum value is filtered out.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Offers both the assisted and the UE-based positioning methods and drops any other
            // method.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.UeBased).Rnd.All();

            // LPP is the only protocol offered.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // The array order is LTE first, then NR, which matches cell indexes 0 and 1 in
            // ConfigureTestplanEditor. Both cells use PCI 0, SISO in both directions, no noise and
            // -85 dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                     PhysicalCellId = 0,
                     DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                     UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                     NoiseEnabled = false,
                     DownlinkPower = -85d.dBm()
                },
                new NrCellSettings()
                {
                     PhysicalCellId = 0,
                     DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                     UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                     NoiseEnabled = false,
                     DownlinkPower = -85d.dBm()
                }
            };

            // Option3 is the non-standalone EN-DC deployment, consistent with the EN-DC cell setup
            // in the editor configuration.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is a single subtest with a single 60-second time step.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Enumerable.Cast is a reference conversion, so the time step shares
                            // the same cell objects rather than copies. It throws
                            // InvalidCastException if an element is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                }
            };

            // This zero reference location only fills the slot; it is overwritten later from
            // scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Rrc, 
                AngleFormat = PositionAngleFormat.Degree,
            };
            //same as in 7.11 But the Power changed here
            IGnssTestScenario scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

            // The scenario is a writable copy, so these edits leave the predefined scenario
            // untouched. All satellites are deactivated first, so that only the six set below
            // remain: two GPS, two GLONASS and two BeiDou.
            var satCol = scenario1.SatellitesCollection;
            satCol.DeactivateAllSatellites();

            //GPS
            var gps_1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite needs both a power and IsSimulated = true; the power values differ
            // per constellation, with GPS at -128.5 and GLONASS at -131.
            satCol.SetSatellitePower(gps_1, new PowerLog(-128.5));
            satCol[gps_1].IsSimulated = true;

            var gps_2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCol.SetSatellitePower(gps_2, new PowerLog(-128.5));
            satCol[gps_2].IsSimulated = true;

            var glo_1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCol.SetSatellitePower(glo_1, new PowerLog(-131));
            satCol[glo_1].IsSimulated = true;

            var glo_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol.SetSatellitePower(glo_2, new PowerLog(-131));
            satCol[glo_2].IsSimulated = true;

            var bei_1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // The two BeiDou satellites in this scenario get different powers, -128 and -133.
            satCol.SetSatellitePower(bei_1, new PowerLog(-128));
            satCol[bei_1].IsSimulated = true;

            var bei_2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCol.SetSatellitePower(bei_2, new PowerLog(-133));
            satCol[bei_2].IsSimulated = true;


            //add
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            //same as in 7.11 But the Power changed here
            IGnssTestScenario scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            // Built the same way as the first scenario, but from scenario 2's template, with other
            // satellite numbers and both BeiDou satellites at -133.
            var satCol2 = scenario2.SatellitesCollection;
            satCol2.DeactivateAllSatellites();
            //GPS
            var gps_1_2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol2.SetSatellitePower(gps_1_2, new PowerLog(-128.5));
            satCol2[gps_1_2].IsSimulated = true;

            var gps_2_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCol2.SetSatellitePower(gps_2_2, new PowerLog(-128.5));
            satCol2[gps_2_2].IsSimulated = true;

            var glo_1_2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol2.SetSatellitePower(glo_1_2, new PowerLog(-131));
            satCol2[glo_1_2].IsSimulated = true;

            var glo_2_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol2.SetSatellitePower(glo_2_2, new PowerLog(-131));
            satCol2[glo_2_2].IsSimulated = true;

            var bei_1_2 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCol2.SetSatellitePower(bei_1_2, new PowerLog(-133));
            satCol2[bei_1_2].IsSimulated = true;

            var bei_2_2 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCol2.SetSatellitePower(bei_2_2, new PowerLog(-133));
            satCol2[bei_2_2].IsSimulated = true;

            //set
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            // Index 1 is scenario2, inserted just above, so sc below reads that scenario's nominal
            // start time.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var sc = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SrlCuPlaneTest;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = sc.NominalStartTime;
            // The modulo by 86400 seconds per day turns the GPS time of week into seconds into the
            // current day. For example, 100000 s of the week becomes 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(sc.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position comes from scenario 0, the first inserted scenario, even
            // though scenario 1 is the active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The requested response time of 20 s sits 0.3 s below the ResponseTimeLimit of 20.3 s
            // set in the limits.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.DatagramWithCiphering;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendAfterNominalScenarioStart;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the SigmaLimitsHorizontalAccuracy entries in the limits
            // below are configured but not used for this run.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random test locations lie within 3000 m of the reference position, at altitudes from
            // 0 to 500 m.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.YE_3_GPP_Tests_Advanced_GNSS_receiver;

            // A position passes on response time up to 20.3 s and horizontal error up to 16.3 m.
            // No residual bounds are set: the minimum count is 0 and both extremes are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3D),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                        //these are from 7.11, but because the H38 are the same (as i know) i reused those.
                        //i could not find another numbers
                        new(XSigma.HorizontalAccuracy, 50.0, 67.0),
                        new(XSigma.HorizontalAccuracy, 100.0, 95.0),
                    },

                NumberOfIterations = 0,
            };

            // Runs last, so that it sees the fully populated LbsSettings, including both scenarios
            // and the active-scenario choice.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
