/*
 * Defines one LBS GNSS signaling test case that runs over EN-DC with one LTE cell and one FR1 NR
 * cell and uses user-plane transport. The constructor fills in the metadata.
 * ConfigureTestplanEditor declares the cell layout and the enum loops the test plan varies.
 * InitializeSettings builds the cell, network, subtest, LBS and limit settings in an order where
 * later steps read earlier ones. Two GNSS scenarios are copied, trimmed to six satellites each,
 * and inserted at indexes 0 and 1; index 1 is made active.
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
    /// <summary>
    /// Sealed test case that overrides only Metadata, ConfigureTestplanEditor and
    /// InitializeSettings from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_13_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_13_UPL()
        {
            // The same GUID is both TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it also changes whether the test case is
            // visible.
            var testcaseId = new Guid(@"3317A8B3-6EB3-44EA-8018-B937705804FD");
            // TestcaseVersion uses SemVersion.Parse with the Strict style, which throws if
            // GitVersionInformation.SemVer is not a strict semantic version string, so
            // construction fails in that case.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = @"13.3-13_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                TestcaseDescription = @"A-GPS & AGAL & A-BDS Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = @"Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Settable override that the constructor assigns; nothing else in this class writes it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Checked before any call on the configurator, so a null argument fails here with a
            // named message.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two-cell scenario set up as EN-DC; the calls below address the LTE cell at index 0
            // and the NR cell at index 1.
            var cell = configurator.SetupCellScenario(2)
            .SetupEnDc(1, 1);

            cell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values in NrBandExtensions.EnumValuesFr1 and excludes
            // NrBand.None explicitly, so the NR cell offers only FR1 bands even if None is in that
            // set.
            cell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The RnD declarations are added only when the provider reports RnD availability, and
            // they reuse the same cell indexes 0 and 1 as the declarations above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Declaration of cells that can be switched over to RnD generator mode for debug purposes

                // declare LTE cell(s)
                cell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                // declare NR cell(s)
                cell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Restricts the environmental-condition loop to exactly four values: Nn, Ll, Ln and
            // Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only two positioning methods are looped: StandAlone_Assisted and MsBased.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.StandAlone_Assisted || x == GnssPositioningMethod.MsBased).Rnd.All();

            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrlpMs)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrlpMs); // Roundrobin mode with GNSS: LPP and RRLP-MS alternating between InitialMeasurementSet and (Reconfigure)MeasurementSet
        }

        /// <summary>
        /// Order matters here: CellSettings must be assigned before SubTests, because the time step
        /// copies Settings.CellSettings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // >>> Lte & Nr generic settings
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                // Both cells use physical cell ID 0, SISO in both directions, noise off and a
                // downlink power of -85 dBm.
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -(85.0.dBm())
                },

                new NrCellSettings
                {
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -(85.0.dBm())
                },
            };
            // <<< Lte & Nr generic settings

            // >>> Network Architecture Settings

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            // <<< Network Architecture Settings

            // >>> sub test settings
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One subtest with one time step. Cast<TimeStepCellSettings> is evaluated by
                    // ToArray, which throws InvalidCastException if any cell settings object is
                    // not a TimeStepCellSettings.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The single time step times out after 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
            // <<< sub test settings

            // >>> LBS settings
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Dedecimal,
            };
            // Works on the writeable copy of scenario 1. DeactivateAllSatellites runs first, so
            // only the six satellites that are given a power and marked simulated below are
            // active.
            var buffer4 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var satCollection4 = buffer4.SatellitesCollection;
            satCollection4.DeactivateAllSatellites();
            // Scenario 1 satellite set: two GPS at -128.5 dBm, two Galileo at -127 dBm, one Beidou
            // at -128 dBm and one Beidou at -133 dBm.
            var sat4 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollection4.SetSatellitePower(sat4, -128.5.dBm());
            satCollection4[sat4].IsSimulated = true;
            var sat10 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCollection4.SetSatellitePower(sat10, -128.5.dBm());
            satCollection4[sat10].IsSimulated = true;
            var sat9 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satCollection4.SetSatellitePower(sat9, -127.0.dBm());
            satCollection4[sat9].IsSimulated = true;
            var sat11 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satCollection4.SetSatellitePower(sat11, -127.0.dBm());
            satCollection4[sat11].IsSimulated = true;
            var sat7 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satCollection4.SetSatellitePower(sat7, -128.0.dBm());
            satCollection4[sat7].IsSimulated = true;
            var sat8 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satCollection4.SetSatellitePower(sat8, -133.0.dBm());
            satCollection4[sat8].IsSimulated = true;
            // Scenario 1 goes into slot 0 and scenario 2 goes into slot 1; ActiveScenario and
            // GetTestScenario below refer to these slot numbers.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, buffer4);
            // Scenario 2 is built the same way: two GPS at -128.5 dBm, two Galileo at -127 dBm and
            // two Beidou at -133 dBm.
            var buffer5 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            var satCollection5 = buffer5.SatellitesCollection;
            satCollection5.DeactivateAllSatellites();
            var sat12 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollection5.SetSatellitePower(sat12, -128.5.dBm());
            satCollection5[sat12].IsSimulated = true;
            var sat13 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollection5.SetSatellitePower(sat13, -128.5.dBm());
            satCollection5[sat13].IsSimulated = true;
            var sat14 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satCollection5.SetSatellitePower(sat14, -127.0.dBm());
            satCollection5[sat14].IsSimulated = true;
            var sat17 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satCollection5.SetSatellitePower(sat17, -127.0.dBm());
            satCollection5[sat17].IsSimulated = true;
            var sat15 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satCollection5.SetSatellitePower(sat15, -133.0.dBm());
            satCollection5[sat15].IsSimulated = true;
            var sat16 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satCollection5.SetSatellitePower(sat16, -133.0.dBm());
            satCollection5[sat16].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, buffer5);
            // Selects slot 1 (scenario 2), which matches TestType ConformanceTestScenario2.
            // GetActiveScenario on the next line must come after this assignment to return that
            // scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario4 = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ConformanceTestScenario2;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario4.NominalStartTime;
            // Time of day is the GPS time of week modulo GnssTime.DaySeconds. For example, with a
            // time of week of 90000 s and DaySeconds of 86400, the result is 3600 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario4.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0d;
            // Replaces the zero location set in the container initializer with the default
            // reference position of the scenario in slot 0, not the active slot 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The LPP QoS response time requested is 20 s, while the limit below allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GsmTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtFirstMeasurement;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, although sigma limits for horizontal accuracy are still
            // filled in below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Random test locations stay within 3000 m of the reference position, at altitudes
            // from 0 m to 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.UpLaneTests;
            // <<< LBS settings

            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Default, 50, 67), new SigmaXitem(XSigma.Default, 100, 95) },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings field above has been assigned, so it receives
            // the finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
