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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

#region automatically generated code. DO NOT EDIT!
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Test case 13.3-13_B.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_13_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor for class LbsSignalingTestcase_KC152_Ts37_571_13_3_13_B.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_13_B()
        {
            Guid guid = new Guid("112E2E35-9424-49B8-8C76-913CB98ED379");

            Metadata = new TestMetadata()
            {
                // mandatory information
                TestcaseNumber = "13.3-13_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Nominal Accuracy SA FR1 Cplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",

                RsProductInformation = Products.KC152,

                // stuff based on other specifications
                SpecificationData = Specifications.Ts37_571_1,

                IsVisible = ReleaseDefinition.IsInRelease(guid),

                // estimated run time
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            ICellScenarioConfigurator configCell0 = configurator.SetupCellScenario(1);

            // BS configuration
            configCell0.SetupNrCell(0).
                SetBandwidthPerBand(new NrBandwidthPerCellProvider()).
                FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                configCell0.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // environmental condition
            configurator.EnumLoop<EnvironmentalCondition>().
                Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).
                Rnd.All();

            // Positioning Method
            configurator.EnumLoop<GnssPositioningMethod>().
                Filter(x => x == GnssPositioningMethod.Ms_Based || x == GnssPositioningMethod.Ms_Assisted).
                Rnd.All();

            // Signaling protocol
            configurator.EnumLoop<SignalingProtocolType>().
                Filter(x => x == SignalingProtocolType.Nr5G).
                Rnd.Filter(x => x == SignalingProtocolType.Nr5G);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // COMMON-BEGIN
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // SUBTEST PARAMETERS-BEGIN
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60.0),

                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // SUBTEST PARAMETERS-END

            // based on used simulation environment. Settings for Lbs simulation infrastructure.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0.0),
                    new DoubleContest(0.0),
                    new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Ets_0102
            };

            var scenario_0 = (IGnssTestScenario) ((IReadOnly) GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();

            var sats_0 = scenario_0.SatellitesCollection;
            sats_0.DeactivateAllSatellites();

            var svid_0_S0 = new SpaceVehicleId(GnssStandard.Gps, 20);
            sats_0.SetSatellitePower(svid_0_S0, new PowerLog(-128.5));
            sats_0[svid_0_S0].IsSimulated = true;
         var svid_0_S1 = new SpaceVehicleId(GnssStandard.Gps, 32);
            sats_0.SetSatellitePower(svid_0_S1, new PowerLog(-128.5));
            sats_0[svid_0_S1].IsSimulated = true;
         var svid_0_S2 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            sats_0.SetSatellitePower(svid_0_S2, new PowerLog(-127.0));
            sats_0[svid_0_S2].IsSimulated = true;
         var svid_0_S3 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            sats_0.SetSatellitePower(svid_0_S3, new PowerLog(-127.0));
            sats_0[svid_0_S3].IsSimulated = true;
         var svid_0_S4 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            sats_0.SetSatellitePower(svid_0_S4, new PowerLog(-128.0));
            sats_0[svid_0_S4].IsSimulated = true;
         var svid_0_S5 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            sats_0.SetSatellitePower(svid_0_S5, new PowerLog(-133.0));
            sats_0[svid_0_S5].IsSimulated = true;
        
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario_0);
            
            var scenario_1 = (IGnssTestScenario) ((IReadOnly) GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();

            var sats_1 = scenario_1.SatellitesCollection;
            sats_1.DeactivateAllSatellites();

            var svid_1_S0 = new SpaceVehicleId(GnssStandard.Gps, 1);
            sats_1.SetSatellitePower(svid_1_S0, new PowerLog(-128.5));
            sats_1[svid_1_S0].IsSimulated = true;
         var svid_1_S1 = new SpaceVehicleId(GnssStandard.Gps, 8);
            sats_1.SetSatellitePower(svid_1_S1, new PowerLog(-128.5));
            sats_1[svid_1_S1].IsSimulated = true;
         var svid_1_S2 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            sats_1.SetSatellitePower(svid_1_S2, new PowerLog(-127.0));
            sats_1[svid_1_S2].IsSimulated = true;
         var svid_1_S3 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            sats_1.SetSatellitePower(svid_1_S3, new PowerLog(-127.0));
            sats_1[svid_1_S3].IsSimulated = true;
         var svid_1_S4 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            sats_1.SetSatellitePower(svid_1_S4, new PowerLog(-133.0));
            sats_1[svid_1_S4].IsSimulated = true;
         var svid_1_S5 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            sats_1.SetSatellitePower(svid_1_S5, new PowerLog(-133.0));
            sats_1[svid_1_S5].IsSimulated = true;
        
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario_1);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;

            //Time
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // Reference location is needed to calculate random offset from it
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);

            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);

            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.OnAndMs;

            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerMeasurement;

            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._3Gpp4_1_1_9;

            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.XBelow, 50.0, 67),
                    new SigmaXitem(XSigma.XBelow, 100.0, 95)
                },
                NumberOfIterations = 0
            };

            // Initialize settings, done after all other settings as it depends on them to already be set up.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
#endregion
