/*
 * Defines one LBS signaling testcase that pairs an LTE cell with an NR cell and checks GNSS
 * positioning accuracy. The constructor fixes the metadata, ConfigureTestplanEditor limits which
 * bands and parameters the test plan editor can offer, and InitializeSettings fills the shared
 * Settings object. InitializeSettings builds the cells, network, time step and LBS settings, then
 * two satellite scenarios, then the limits. It finishes by handing LbsSettings to
 * LbsContainerGnssSupport, so that call sees every value set above it.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed testcase class whose base type supplies Settings and calls the overrides below.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_13 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance. The same GUID is both the TestcaseId and the key
        /// ReleaseDefinition uses to decide IsVisible, so changing it changes both together.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_13()
        {
            var uuid = new Guid("11825909-6E02-48ED-9E78-3903E371D89A");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Nominal Accuracy EN-DC Fr2 CPlane",
                TestcaseId = uuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(uuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Holds the object built in the constructor; it has a public setter, so callers can
        /// replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            var s0 = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            s0.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only NR bands that are in EnumValuesFr2, and drops NrBand.None even if that
            // set contains it.
            s0.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // When the RnD availability check returns true, both cells also offer every bandwidth
            // and low, mid and high channels; otherwise only the settings above apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                s0.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                s0.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Offers exactly four environmental conditions, and the Rnd view uses all four.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh).Rnd.All();
            // Only the MsAssisted and MsBased positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased).Rnd.All();
            // Lpp is the only protocol, in both the normal and the Rnd filter, so the loop has a
            // single value.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Fills Settings in order, because later steps read values set earlier: the time step
        /// reads CellSettings, and the measurement time fields read the active GNSS scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            var settings = Settings;
            // Both cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // A single subtest with a single 60-second time step.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.LcsCsFb,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Takes a writable copy of the first predefined scenario so its satellites can be
            // changed.
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();

            var satelliteCollection = testScenario.SatellitesCollection;
            // Switches every satellite off first, so only the six set up below stay active: two
            // each of GPS, Galileo and BeiDou. Their power is -128.5, -127 and -128 or -133.
            satelliteCollection.DeactivateAllSatellites();

            var gpsSatellite1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satelliteCollection.SetSatellitePower(gpsSatellite1, new PowerLog(-128.5));
            satelliteCollection[gpsSatellite1].IsSimulated = true;

            var gpsSatellite2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satelliteCollection.SetSatellitePower(gpsSatellite2, new PowerLog(-128.5));
            satelliteCollection[gpsSatellite2].IsSimulated = true;

            var galileoSatellite1 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satelliteCollection.SetSatellitePower(galileoSatellite1, new PowerLog(-127));
            satelliteCollection[galileoSatellite1].IsSimulated = true;

            var galileoSatellite2 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satelliteCollection.SetSatellitePower(galileoSatellite2, new PowerLog(-127));
            satelliteCollection[galileoSatellite2].IsSimulated = true;

            var beidouSatellite1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satelliteCollection.SetSatellitePower(beidouSatellite1, new PowerLog(-128));
            satelliteCollection[beidouSatellite1].IsSimulated = true;

            var beidouSatellite2 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satelliteCollection.SetSatellitePower(beidouSatellite2, new PowerLog(-133));
            satelliteCollection[beidouSatellite2].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Builds the second scenario the same way with six other satellites; both BeiDou
            // satellites here are set to -133.
            var testScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            var satelliteCollection1 = testScenario1.SatellitesCollection;
            satelliteCollection1.DeactivateAllSatellites();
            var gpsSatellite3 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection1.SetSatellitePower(gpsSatellite3, new PowerLog(-128.5));
            satelliteCollection1[gpsSatellite3].IsSimulated = true;
            var gpsSatellite4 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection1.SetSatellitePower(gpsSatellite4, new PowerLog(-128.5));
            satelliteCollection1[gpsSatellite4].IsSimulated = true;

            var galileoSatellite3 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satelliteCollection1.SetSatellitePower(galileoSatellite3, new PowerLog(-127));
            satelliteCollection1[galileoSatellite3].IsSimulated = true;
            var galileoSatellite4 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satelliteCollection1.SetSatellitePower(galileoSatellite4, new PowerLog(-127));
            satelliteCollection1[galileoSatellite4].IsSimulated = true;

            var beidouSatellite3 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satelliteCollection1.SetSatellitePower(beidouSatellite3, new PowerLog(-133));
            satelliteCollection1[beidouSatellite3].IsSimulated = true;
            var beidouSatellite4 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satelliteCollection1.SetSatellitePower(beidouSatellite4, new PowerLog(-133));
            satelliteCollection1[beidouSatellite4].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario1);

            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeTestScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.FunctionalTest;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Reduces GPS time of week to the time of day. For example, 100000 s modulo 86400
            // gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0, while the timing comes from active
            // scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Sets the time-of-day tolerance to 1.8 s and the time jump to 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Requests 6 in the LPP QoS horizontal accuracy and 20 s as the response time. The
            // pass limits below are looser: 16.3 m and 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UtcAssistance;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerMobileStationPositioningSession;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is off, although the limits below still list sigma items.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Any random location must stay within 3000 m of the reference point and between 0 and
            // 500 m above sea level.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7_3_1;

            // Limits container; the property name is used as spelled. No residual limits apply:
            // the minimum count is 0 and both bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.ResidualsSigma, 50, 67),
                    new SigmaXitem(XSigma.ResidualsSigma, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Called last, so it works on the fully populated LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
