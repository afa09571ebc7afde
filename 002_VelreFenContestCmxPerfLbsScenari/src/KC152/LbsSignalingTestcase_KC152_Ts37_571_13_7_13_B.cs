/*
 * Builds a positioning test case on one NR FR1 cell in which a moving GNSS receiver is simulated
 * with GPS, Galileo and BeiDou satellites, and position requests use LPP over the control plane.
 * The constructor sets the metadata. ConfigureTestplanEditor limits what the test plan may loop
 * over: cell bands, environmental conditions, positioning methods and protocol. InitializeSettings
 * then fills the shared Settings object with the cell, the network, one subtest, the GNSS
 * scenario, the measurement parameters and the pass limits. Its steps depend on order, because
 * later lines read values that earlier lines wrote, such as the cell array and the active
 * scenario.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed  class LbsSignalingTestcase_KC152_Ts37_571_13_7_13_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_13_B()
        {
            // The same Guid is used as TestcaseId and for the release visibility check, so both
            // always refer to one identity.
            Guid id = new Guid("D4484EBF-F4D7-44C9-9F3F-32C052A1C97A");
            // TestcaseVersion uses strict SemVer parsing of the build's version string, so a
            // malformed version string makes construction throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-13_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };

        }

        public override ITestMetadata Metadata { get; set; }

        public override   
        void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Without this guard, the first configurator call would fail with a less descriptive
            // exception.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }
            #region Scenario

            var scenario = configurator.SetupCellScenario();

            // Only bands that are in the FR1 enumeration and are not NrBand.None remain selectable
            // for cell 0.
            scenario.SetupNrCell(0)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);


            #endregion

            #region RunandroidJForTestSuite

            // These extra options are added only when RnD availability is reported for the test
            // case; they address the same cell index 0 as above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd.
                EnableAllBandwidths().
                SetChannelTypeLowMidHigh().
                Nop();
            }
            #endregion

            // Of the environmental conditions, only Nn, Ll, Ln and Lh are offered, and Rnd.All
            // selects all four.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Both Agps and Agnss stay in the loop, so the plan can run each positioning method.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Agps || x == GnssPositioningMethod.Agnss)
                        .Rnd.All();

            // LppOverControlPlane is the only protocol left in both the normal and the Rnd views,
            // which matches the ControlPlane transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.LppOverControlPlane)
            .Rnd
            .Filter(x => x == SignalingProtocolType.LppOverControlPlane);
        }

        protected override void InitializeSettings()
        {
            var settings = Settings;
            #region Cell Settings
            // Exactly one cell is defined. The time step below is built from this array, so every
            // entry must also be a TimeStepCellSettings, or the Cast throws InvalidCastException.
            settings.CellSettings = new ICellSettingsCommon[1]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false, 
                    DownlinkPower = -85.dBm()
                }
            };
            #endregion
            #region Network settings

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false                
            };


            #endregion

            #region Subtest and Timestep settings
            settings.SubTests = new SubTestContainer[1]
            {
                new SubTestContainer
                {
                    // There is a single time step. Its Cells field reuses the cell settings
                    // defined above rather than a separate list.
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
            #endregion
            #region LBS settings

            // The zero reference location is only an initial value. It is replaced further down by
            // the inserted GNSS scenario's DefaultReferencePosition.
            settings.LbsSettings = new LbsSettingsContainer
            {                
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.d,               
            };

            #region receiver settings

            // All satellites are switched off first, so only the six space vehicles listed below
            // take part. Power is set before each one is marked simulated: GPS 1 and 8 at -128.5,
            // Galileo 15 and 30 at -127, and BeiDou 25 and 27 at -133.
            var satelliteTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest13.CreateWriteableCopy();
            var satellites = satelliteTestScenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 1),new PowerLog(-128.5));
            satellites[new SpaceVehicleId(GnssStandard.Gps, 1)].IsSimulated = true;

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 8), new PowerLog(-128.5));
            satellites[new SpaceVehicleId(GnssStandard.Gps, 8)].IsSimulated = true;

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Galileo, 15), new PowerLog(-127));
            satellites[new SpaceVehicleId(GnssStandard.Galileo, 15)].IsSimulated = true;

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Galileo, 30), new PowerLog(-127));
            satellites[new SpaceVehicleId(GnssStandard.Galileo, 30)].IsSimulated = true;

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 25), new PowerLog(-133));
            satellites[new SpaceVehicleId(GnssStandard.Beidou, 25)].IsSimulated = true;

            satellites.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 27), new PowerLog(-133));
            satellites[new SpaceVehicleId(GnssStandard.Beidou, 27)].IsSimulated = true;

            // The scenario is inserted at index 0. ActiveScenario 1 then points to it, so
            // GetActiveScenario returns the scenario that was just configured.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, satelliteTestScenario);
            settings.LbsSettings.GnssSettings.ActiveScenario = 1; //index = scenario Id -1, starting at 0
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Moving;

            #endregion            

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo one day. For example, a time of week of
            // 100000 s gives 100000 % 86400 = 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Reading test scenario 0 gives the default reference position of the inserted
            // scenario, which overrides the zero location set earlier.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SendTimeAssistance;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetOnce;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving measurement lasts 900 s, and a fix response may take up to 240 s before
            // it times out.
            settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            // Reports are requested without an end, every 2 seconds. Over the 900 s measurement
            // this gives 900 / 2 = 450 reporting intervals.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
            // These values bound the altitude (0 to 500 m) and the random offset from the
            // reference position (up to 3000 m).
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ETsi1261047_6_3GppTestCase06;

            #endregion

            #region Limits

            // The pass criteria are a 2.5 s response time and 51.3 m horizontal accuracy. The
            // residual checks are zeroed or null. The two sigma items pair 50.0 with 67 and 100
            // with 95.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                NumberOfIterations = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                    {new SigmaXitem(XSigma.X68_27, 50.0, 67), new SigmaXitem(XSigma.X68_27, 100, 95) }
            };

            #endregion

            #region InitalizationAcquisition SIB3 & SIB8

            // This runs last, after LbsSettings is fully populated, so the default GNSS support
            // container works from the final settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
            #endregion

        }
    }

}
