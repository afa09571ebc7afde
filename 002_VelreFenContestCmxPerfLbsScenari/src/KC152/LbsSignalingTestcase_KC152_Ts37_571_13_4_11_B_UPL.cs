/*
 * Defines one GNSS signaling test case that runs on a single standalone NR FR1 cell and combines
 * GPS, GLONASS and BeiDou satellites. The constructor fills the metadata, ConfigureTestplanEditor
 * sets which bands, conditions, positioning methods and protocols the test plan may loop over, and
 * InitializeSettings builds the cell, network, LBS and limit settings. InitializeSettings edits
 * two scenario copies, inserts them at indices 0 and 1, and selects index 1. It then derives its
 * start time and time of day from that active scenario, and it passes the finished LbsSettings to
 * the default-container helper last.
 */
using System;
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
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using GnssStandard = VelreFen.Contest.Technologies.Lbs.GnssStandard;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_11_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_11_B_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it here changes both.
            var testcaseId = new Guid("E2C018B1-6851-4C45-B43C-F0D19AE49523");
            Metadata = new TestMetadata
            {
                // Required fields
                TestcaseNumber = "13.4-11_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO & A-BDS Dynamic Range SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                // Optional fields
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId), 
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// The constructor assigns this property, so it is set before any caller reads it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejected before any setup call, so a null configurator leaves the test plan
            // untouched.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Requests a cell scenario sized for one cell, and only NR cell index 0 is configured
            // below.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            // Only FR1 bands remain selectable; the predicate also drops NrBand.None in case the
            // FR1 list holds it.
            cellScenarioConfigurator.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(new Predicate<NrBand>(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None));

            // The extra bandwidth and low/mid/high channel options apply to NR cell 0 only when
            // the R&D availability check returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions stay selectable, and the R&D view enables all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x =>
                    x == EnvironmentalCondition.Nn
                    || x == EnvironmentalCondition.Ll
                    || x == EnvironmentalCondition.Ln
                    || x == EnvironmentalCondition.Lh
                ).Rnd
                .All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x =>
                    x == GnssPositioningMethod.UeAssisted
                    || x == GnssPositioningMethod.UeBased
                )
                .Rnd
                .All();

            // Unlike the two loops above, the R&D side repeats the User/Control filter instead of
            // calling All.
            configurator
            .EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.User || x == SignalingProtocolType.Control)
            .Rnd.Filter(x => x == SignalingProtocolType.User || x == SignalingProtocolType.Control);

        }

        protected override void InitializeSettings()
        {
            // Settings is read once into a local, and every assignment below goes to that one
            // object.
            var settings = Settings;
            // Specific Settings
            settings.CellSettings = new ICellSettingsCommon[] { new NrCellSettings { PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso, NoiseEnabled = false, DownlinkPower = -85d.dBm(), } };

            // NetworkSettings
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            // One subtest with one 60 second time step.
            settings.SubTests = new SubTestContainer[] { new()
            {
                TimeSteps =
                [
                    new TimeStepSettings()
                    {
                        // Cast needs each element of CellSettings to be a TimeStepCellSettings at
                        // runtime; otherwise ToArray throws InvalidCastException.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                ]
            } };

            // This zero reference location is a placeholder, because it is replaced further down
            // by scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation =
                            new LocationSpherical(
                                latitude: new DoubleContest(0), longitude: new DoubleContest(0),
                                altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.NonSeamless,
                AngleFormat = PositionAngleFormat.UnsignedDegreesWithSign
            };

            // Satellite edits act on the object that CreateWriteableCopy returns, which is then
            // inserted at index 0.
            var testScenarioUeAssistedBsGroup000N = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

            var satCollection = testScenarioUeAssistedBsGroup000N.SatellitesCollection;
            // Clearing first leaves only the six satellites set below as simulated in this
            // scenario.
            satCollection.DeactivateAllSatellites();
            var spaceVehicleAGps = new SpaceVehicleId(GnssStandard.Gps, 20);
            // In each system the second satellite is set lower than the first: GPS -128.2 vs
            // -146.0 is 17.8 dB, GLONASS -130.7 vs -146.0 is 15.3 dB, and BeiDou -127.7 vs -144.0
            // is 16.3 dB.
            satCollection.SetSatellitePower(spaceVehicleAGps, new PowerLog(-128.2));
            satCollection[spaceVehicleAGps].IsSimulated = true;
            var spaceVehicleAGpsNoise = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(spaceVehicleAGpsNoise, new PowerLog(-146.0));
            satCollection[spaceVehicleAGpsNoise].IsSimulated = true;
            var spaceVehicleAGlonass = new SpaceVehicleId(GnssStandard.Glonass, 5); // default: +1, Task, but not possible due to hardware limitation (replaced by -1)
            satCollection.SetSatellitePower(spaceVehicleAGlonass, new PowerLog(-130.7));
            satCollection[spaceVehicleAGlonass].IsSimulated = true;
            var spaceVehicleAGlonassNoise = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(spaceVehicleAGlonassNoise, new PowerLog(-146.0));
            satCollection[spaceVehicleAGlonassNoise].IsSimulated = true;
            var spaceVehicleABeidou = new SpaceVehicleId(GnssStandard.Beidou, 01);
            satCollection.SetSatellitePower(spaceVehicleABeidou, new PowerLog(-127.7));
            satCollection[spaceVehicleABeidou].IsSimulated = true;
            var spaceVehicleABeidouNoise = new SpaceVehicleId(GnssStandard.Beidou, 07);
            satCollection.SetSatellitePower(spaceVehicleABeidouNoise, new PowerLog(-144.0));
            satCollection[spaceVehicleABeidouNoise].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioUeAssistedBsGroup000N);

            // UE-assisted scenario with BeiDou (GPS, GLONASS, BeiDou offset (CW) and BeiDou noise)
            var testScenarioUeAssistedBsGroup001N = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

            // satCollection must be reassigned to the second copy before editing, or the calls
            // below would change scenario 0 again.
            satCollection = testScenarioUeAssistedBsGroup001N.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            var spaceVehicleAGps_SatId01 = new SpaceVehicleId(GnssStandard.Gps, 01);
            satCollection.SetSatellitePower(spaceVehicleAGps_SatId01, new PowerLog(-128.2));
            satCollection[spaceVehicleAGps_SatId01].IsSimulated = true;
            var spaceVehicleAGpsNoise_SatId08 = new SpaceVehicleId(GnssStandard.Gps, 08);
            satCollection.SetSatellitePower(spaceVehicleAGpsNoise_SatId08, new PowerLog(-146.0));
            satCollection[spaceVehicleAGpsNoise_SatId08].IsSimulated = true;
            var spaceVehicleAGlonass_FCN10 = new SpaceVehicleId(GnssStandard.Glonass, 10); // default: -2, Task: -6, but not possible due to hardware limitation (replaced by -1)
            satCollection.SetSatellitePower(spaceVehicleAGlonass_FCN10, new PowerLog(-130.7));
            satCollection[spaceVehicleAGlonass_FCN10].IsSimulated = true;
            var spaceVehicleAGlonassNoise_FCN20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(spaceVehicleAGlonassNoise_FCN20, new PowerLog(-146.0));
            satCollection[spaceVehicleAGlonassNoise_FCN20].IsSimulated = true;
            var spaceVehicleABeidou_SatId25 = new SpaceVehicleId(GnssStandard.Beidou, 25); // default: +5, CW, but not possible due to hardware limitation (replaced by -1)
            // The first BeiDou satellite is lower here than in scenario 0, at -133.5 vs -127.7,
            // which leaves a gap of 10.5 dB to the -144.0 satellite.
            satCollection.SetSatellitePower(spaceVehicleABeidou_SatId25, new PowerLog(-133.5));
            satCollection[spaceVehicleABeidou_SatId25].IsSimulated = true;
            var spaceVehicleABeidouNoise_SatId27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection.SetSatellitePower(spaceVehicleABeidouNoise_SatId27, new PowerLog(-144.0));
            satCollection[spaceVehicleABeidouNoise_SatId27].IsSimulated = true;

            // The index must match the insert order, because ActiveScenario refers to scenarios by
            // index.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioUeAssistedBsGroup001N);

            // Index 1 selects the second scenario. ActiveScenario has to be set before
            // GetActiveScenario, because the date and time of day below come from the returned
            // scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            // measurement and scenario related settings
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.ConformanceMfcOnly;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time within the day; a
            // time of week of 100000 s gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location comes from scenario 0, not from the active scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The QoS response time of 20 s sits 0.3 s below the 20.3 s ResponseTimeLimit set in
            // the limits further down.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PositionRequest;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // switching off n-sigma evaluation
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is bounded to 0–500 m, and MaxRandomLocationOffsetToRefPosition allows
            // positions up to 3000 m from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Dynamic;

            // The pass limits are a 20.3 s response time and a 101.3 m horizontal error. No
            // residuals are required and neither residual bound is set, so residuals are not
            // limited.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy =
                [
                    new(XSigma.XEquals0, 50, 67),
                    new(XSigma.XEquals0, 100, 95),
                ],
                NumberOfIterations = 0
            };
            // Called last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
