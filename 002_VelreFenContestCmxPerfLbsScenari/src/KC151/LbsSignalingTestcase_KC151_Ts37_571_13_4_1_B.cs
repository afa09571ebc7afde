/*
 * Declares the metadata, test plan editor options and initial settings of one GNSS signalling test
 * case that runs on a single FR1 NR cell. ConfigureTestplanEditor limits what the editor offers,
 * and InitializeSettings fills the inherited Settings container. The settings are built in a fixed
 * order: cells, network, sub tests, LBS settings, two GNSS scenarios, measurement values and
 * limits. The sub tests read the cell list, so cells must come first. The active GNSS scenario
 * must be chosen before its start time is read.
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_4_1_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Fills Metadata at construction. IsVisible uses the same GUID as TestcaseId, so changing
        /// one without the other breaks the link. The version string is parsed with the Strict
        /// style, which throws if the string is not a strict semantic version.
        /// </summary>
        public LbsSignalingTestcase_KC151_Ts37_571_13_4_1_B() => Metadata = new TestMetadata()
        {
            TestcaseNumber = "13.4-1_B",
            TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS L1 C/A Dynamic Range SA FR1 Cplane",
            TestcaseId = new Guid("A6E1682C-9040-45D8-B5F4-9FD1F1074D84"),
            RadioAccessTechnologies = "Nr",
            RsProductInformation = Products.KC151,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(new Guid("A6E1682C-9040-45D8-B5F4-9FD1F1074D84")),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true
        };
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected with ArgumentNullException before any setup call is
            // made.
            if (configurator is null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }
            ICellScenarioConfigurator cellScenario = configurator.SetupCellScenario(1U);
            // Sets up cell scenario 1 as an NR cell. Only bands in the FR1 enum list are offered,
            // and NrBand.None is removed even if it appears in that list.
            cellScenario.SetupNrCell()
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // The extra Rnd options, all bandwidths and low, mid and high channels, are added only
            // when the provider reports availability for this test case.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                cellScenario.SetupNrCell().Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh. Rnd.All is
            // applied to that set.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Offers both UE-assisted and UE-based positioning.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased).Rnd.All();
            // Lpp is the only protocol in both the normal filter and the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            LbsConformanceContainer settings = Settings;

            // cellContainer and subTestContainer are the same object as settings, so every
            // assignment lands in Settings.
            LbsConformanceContainer cellContainer = settings;
            ICellSettingsCommon[] cells = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // A single SISO cell with noise off and downlink power at -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };
            cellContainer.CellSettings = cells;

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false // No EPS fall back in 5GS
            };

            LbsConformanceContainer subTestContainer = settings;
            SubTestContainer[] subTests = new SubTestContainer[]
            {
                new()
                {
                    // One sub test with one 60-second time step. Its cells come from
                    // Settings.CellSettings assigned above. Cast throws InvalidCastException if an
                    // element is not a TimeStepCellSettings.
                    TimeSteps = new[] 
                    { 
                        new TimeStepSettings 
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            subTestContainer.SubTests = subTests;

            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.LpppLppw,
                AngleFormat = PositionAngleFormat.Wgs84,
            };

            IGnssTestScenario TestScenario_KC151_GPS_ES7_Subtest1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            // Every satellite is deactivated first. Only the six satellites set below get a power
            // value and are marked simulated. Their power steps down from -128.2 through -134 and
            // -140 to -146, and the last three all use -146.
            SatelliteCollection satellites = TestScenario_KC151_GPS_ES7_Subtest1.SatellitesCollection;
            satellites.DeactivateAllSatellites();
            SpaceVehicleId sv1 = new(GnssStandard.Gps, 1, -1);
            satellites.SetSatellitePower(sv1, new PowerLog(-128.2));
            satellites[sv1].IsSimulated = true;
            SpaceVehicleId sv11 = new(GnssStandard.Gps, 11, -1);
            satellites.SetSatellitePower(sv11, new PowerLog(-134));
            satellites[sv11].IsSimulated = true;
            SpaceVehicleId sv17 = new(GnssStandard.Gps, 17, -1);
            satellites.SetSatellitePower(sv17, new PowerLog(-140));
            satellites[sv17].IsSimulated = true;
            SpaceVehicleId sv19 = new(GnssStandard.Gps, 19, -1);
            satellites.SetSatellitePower(sv19, new PowerLog(-146));
            satellites[sv19].IsSimulated = true;
            SpaceVehicleId sv23 = new(GnssStandard.Gps, 23, -1);
            satellites.SetSatellitePower(sv23, new PowerLog(-146));
            satellites[sv23].IsSimulated = true;
            SpaceVehicleId sv28 = new(GnssStandard.Gps, 28, -1);
            satellites.SetSatellitePower(sv28, new PowerLog(-146));
            satellites[sv28].IsSimulated = true;

            // Scenario 1 goes in at index 0 of the GNSS settings.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, TestScenario_KC151_GPS_ES7_Subtest1);

            IGnssTestScenario TestScenario_KC151_GPS_ES7_Subtest2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            // The second scenario uses the same power pattern on GPS satellites 1, 7, 8, 17, 27
            // and 28. The variable names do not match these satellite numbers.
            SatelliteCollection satellites2 = TestScenario_KC151_GPS_ES7_Subtest2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();
            SpaceVehicleId sv_2 = new(GnssStandard.Gps, 1, -1);
            satellites2.SetSatellitePower(sv_2, new PowerLog(-128.2));
            satellites2[sv_2].IsSimulated = true;
            SpaceVehicleId sv11_2 = new(GnssStandard.Gps, 7, -1);
            satellites2.SetSatellitePower(sv11_2, new PowerLog(-134));
            satellites2[sv11_2].IsSimulated = true;
            SpaceVehicleId sv17_2 = new(GnssStandard.Gps, 8, -1);
            satellites2.SetSatellitePower(sv17_2, new PowerLog(-140));
            satellites2[sv17_2].IsSimulated = true;
            SpaceVehicleId sv19_2 = new(GnssStandard.Gps, 17, -1);
            satellites2.SetSatellitePower(sv19_2, new PowerLog(-146));
            satellites2[sv19_2].IsSimulated = true;
            SpaceVehicleId sv23_2 = new(GnssStandard.Gps, 27, -1);
            satellites2.SetSatellitePower(sv23_2, new PowerLog(-146));
            satellites2[sv23_2].IsSimulated = true;
            SpaceVehicleId sv28_2 = new(GnssStandard.Gps, 28, -1);
            satellites2.SetSatellitePower(sv28_2, new PowerLog(-146));
            satellites2[sv28_2].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, TestScenario_KC151_GPS_ES7_Subtest2);
            // Index 1 selects the second inserted scenario as active. The nominal start time read
            // next therefore comes from scenario 2.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario gnssScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time within the day. For
            // example, a time of week of 90000 s gives 3600 s, which is 01:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0, not from the active scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The QoS asks for a 20 s response, while the response time limit below is 20.3 s,
            // which is 0.3 s more.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Base;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerTestStep;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_13_4_1_B;

            // The horizontal accuracy limit is 101.30 m. Residual checks are off: the minimum
            // count is 0 and both residual bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.30),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.OneSigma, 50.00, 67.00),
                    new SigmaXitem(XSigma.OneSigma, 100.00, 95.00),
                },
                NumberOfIterations = 0,
            };
            // Called last, so it receives LbsSettings only after every GNSS, measurement and
            // location value above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
