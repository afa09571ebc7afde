/*
 * Defines one signaling test case that the contest framework discovers and runs. It describes
 * itself through metadata, tells the test plan editor which parameter values it may offer, and
 * fills the shared Settings object with an NR cell, a network deployment, one timed subtest, and
 * LBS/GNSS configuration and pass limits. Settings are built in dependency order: cells before
 * subtests, GNSS scenarios before the active-scenario lookup, and that lookup before the
 * measurement timing that reads from it. The test case number, guid and description are fixed,
 * while the version comes from build-time version information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_3_1_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC151_Ts37_571_13_3_1_B()
        {
            // The same guid is the test id and also decides visibility through the release lookup
            // below, so changing it changes whether the case is shown.
            var testId = new Guid("4B36D133-F044-41EA-A030-519671954CBB");

            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.3-1_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy SA FR1 Cplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr", 
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,   
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fail fast with the parameter name rather than failing later on the first
            // configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            var cellScenario = configurator.SetupCellScenario(1);
            // Band choices are limited to the FR1 set with the None entry removed, and bandwidths
            // come from the NR per-cell provider.
            cellScenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D branch only widens the same cell 0, adding all bandwidths and low/mid/high
            // channels, when the availability check allows it.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }


            // The loops below restrict the enum values that the editor offers; the trailing Rnd
            // calls set the R&D choice for each loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MSASSISTED || x == GnssPositioningMethod.MSBASED).Rnd.All();

            // Only LPP is allowed, in both the normal and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LPP).Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        protected override void InitializeSettings()
        {
            var settings = Settings;

            // CellSettings must be assigned before SubTests, because the time step below reads
            // this array.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[] {new TimeStepSettings()
                    {
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }}
                }

            };

            // This reference location at the origin is only a starting value; it is replaced
            // further down with scenario 0's default position.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = VelreFen.Contest.Technologies.Lbs.SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Format1DegreeLsb
            };


            // Scenario 1 starts from its template with every satellite deactivated. Then exactly
            // eight GPS vehicles (1, 4, 11, 17, 19, 20, 23, 28) are each set to -130 and marked
            // simulated, one pair of calls per vehicle.
            var tmpGnssScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satcol1 = tmpGnssScenario1.SatellitesCollection;
            satcol1.DeactivateAllSatellites();
            var svid71 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satcol1.SetSatellitePower(svid71, new PowerLog(-130));
            satcol1[svid71].IsSimulated = true;
            var svid121 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satcol1.SetSatellitePower(svid121, new PowerLog(-130));
            satcol1[svid121].IsSimulated = true;
            var svid161 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satcol1.SetSatellitePower(svid161, new PowerLog(-130));
            satcol1[svid161].IsSimulated = true;
            var svid251 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satcol1.SetSatellitePower(svid251, new PowerLog(-130));
            satcol1[svid251].IsSimulated = true;
            var svid291 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satcol1.SetSatellitePower(svid291, new PowerLog(-130));
            satcol1[svid291].IsSimulated = true;
            var svid301 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satcol1.SetSatellitePower(svid301, new PowerLog(-130));
            satcol1[svid301].IsSimulated = true;
            var svid331 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satcol1.SetSatellitePower(svid331, new PowerLog(-130));
            satcol1[svid331].IsSimulated = true;
            var svid361 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satcol1.SetSatellitePower(svid361, new PowerLog(-130));
            satcol1[svid361].IsSimulated = true;
            // Index 0 holds this first scenario; GetTestScenario(0) depends on it further down.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, tmpGnssScenario1);

            // Scenario 2 follows the same pattern with its own eight GPS vehicles (1, 7, 8, 15,
            // 17, 26, 27, 28), each at -130.
            var tmpGnssScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satcol2 = tmpGnssScenario2.SatellitesCollection;
            satcol2.DeactivateAllSatellites();
            var sat_svid71 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satcol2.SetSatellitePower(sat_svid71, new PowerLog(-130));
            satcol2[sat_svid71].IsSimulated = true;
            var sat_svid161 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satcol2.SetSatellitePower(sat_svid161, new PowerLog(-130));
            satcol2[sat_svid161].IsSimulated = true;
            var sat_svid171 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satcol2.SetSatellitePower(sat_svid171, new PowerLog(-130));
            satcol2[sat_svid171].IsSimulated = true;
            var sat_svid291 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satcol2.SetSatellitePower(sat_svid291, new PowerLog(-130));
            satcol2[sat_svid291].IsSimulated = true;
            var sat_svid301 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satcol2.SetSatellitePower(sat_svid301, new PowerLog(-130));
            satcol2[sat_svid301].IsSimulated = true;
            var sat_svid351 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satcol2.SetSatellitePower(sat_svid351, new PowerLog(-130));
            satcol2[sat_svid351].IsSimulated = true;
            var sat_svid361 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satcol2.SetSatellitePower(sat_svid361, new PowerLog(-130));
            satcol2[sat_svid361].IsSimulated = true;
            var sat_svid381 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satcol2.SetSatellitePower(sat_svid381, new PowerLog(-130));
            satcol2[sat_svid381].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, tmpGnssScenario2);
            
            // ActiveScenario must be set after both inserts, so that index 1 refers to the second
            // scenario when it is read on the next line.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The nominal start time of this active scenario drives the measurement date and
            // time-of-day settings below.
            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.ComplianceTest;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week taken modulo the 86400 seconds in a day; for
            // example, 90000 s of the week gives 3600 s, which is 01:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference position comes from scenario 0, not from the active scenario 1, and it
            // overwrites the placeholder set earlier.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for horizontal accuracy 10 and a 20 s response time; the
            // limits container below checks against 31.3 m and 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = Technologies.Lbs.GnssTimeAssistanceType.Timing;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Beginning1;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the sigma limit items defined below are still stored.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Altitude is kept within 0 to 500 m, and the random location offset from the
            // reference position is capped at 3000 m.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = VelreFen.Contest.Technologies.Lbs.Gnss3GppTestCase.SIA;
            

            // The property is spelled LbsbsLimitsSettings; it holds the pass/fail limits, with no
            // residual bounds and zero required residuals.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Le50, 50, 67),
                    new SigmaXitem(XSigma.Le50, 100, 95)
                },
                NumberOfIterations = 0
            };
            // Called last, after LbsSettings has been fully populated.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);

        }
    }
}
