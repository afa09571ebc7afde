/*
 * Defines one GNSS signalling testcase for an EN-DC setup with one LTE cell and one FR1 NR cell,
 * using GPS plus BeiDou assistance over LPP. The constructor fills the metadata, and the testplan
 * hook limits which bands, environmental conditions, positioning methods and protocols can be
 * chosen. InitializeSettings builds the cells, network, a single time step and two satellite
 * scenarios. It makes the second scenario active and takes the measurement timing from it. A final
 * helper call runs after every field is set.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_10()
        {
            // One GUID feeds both TestcaseId and the release visibility check, so changing it
            // moves both together.
            var id = new Guid("98E7A9D4-DC13-4C42-8F34-D1E1299E8540");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-10",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later step calls into the configurator, so a null argument fails
            // here with a named parameter.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Cell index 0 is set up as LTE and index 1 as NR below, the same order as the
            // CellSettings array in InitializeSettings.
            var scenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            scenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps a band only if it is in the FR1 list and is not None, so the
            // NR cell can never be offered an FR1-external band or the empty value.
            scenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added only when this
            // availability check returns true; otherwise the default band bandwidths above are the
            // only choice.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                scenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Of the EnvironmentalCondition values, only these four pass the filter, and all of
            // them are enabled.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only measurement-and-location-assisted and standalone modes are offered, and both
            // are enabled.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MeasAndLocAssis || x == GnssPositioningMethod.Standalone)
                .Rnd.All();

            // LPP is the only protocol that passes either filter, so it is the single choice in
            // both views.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Local alias; every later assignment writes through it into the shared Settings
            // object.
            var settings = Settings;

            // Both cells use SISO in both directions, have noise off and get the same downlink
            // power.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Option3 deployment matches the EN-DC cell pair set up in the testplan editor; EPS
            // fallback stays off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // One subtest with one time step, which has a 60-second timeout.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location set here is only a starting value; it is replaced from
            // scenario 0 further down.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
                SignalingTransport = SignalingTransportMethod.None,
                AngleFormat = PositionAngleFormat.Deg
            };
            // Changes are made to the copy returned by CreateWriteableCopy, not to the static
            // scenario member itself.
            var gpsScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var satCollection = gpsScenario.SatellitesCollection;
            // Everything is switched off first, so only the satellites added next are simulated:
            // three GPS and three BeiDou, each with its power set.
            satCollection.DeactivateAllSatellites();
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(sv1, new PowerLog(-128.5));
            satCollection[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(sv2, new PowerLog(-128.5));
            satCollection[sv2].IsSimulated = true;
            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(sv3, new PowerLog(-128.5));
            satCollection[sv3].IsSimulated = true;
            //Beidou
            var bSv1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCollection.SetSatellitePower(bSv1, new PowerLog(-128));
            satCollection[bSv1].IsSimulated = true;
            var bSv2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCollection.SetSatellitePower(bSv2, new PowerLog(-133));
            satCollection[bSv2].IsSimulated = true;
            var bSv3 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satCollection.SetSatellitePower(bSv3, new PowerLog(-133));
            satCollection[bSv3].IsSimulated = true;

            // This scenario sits at index 0, and the next one is inserted at index 1; the
            // ActiveScenario value below relies on this order.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsScenario);
            var gpsScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var satCollection2 = gpsScenario2.SatellitesCollection;
            // Same steps as scenario 0: all satellites switched off, then three GPS and three
            // BeiDou satellites enabled with the powers given.
            satCollection2.DeactivateAllSatellites();
            var sv21 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(sv21, new PowerLog(-128.5));
            satCollection2[sv21].IsSimulated = true;
            var sv22 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(sv22, new PowerLog(-128.5));
            satCollection2[sv22].IsSimulated = true;
            var sv23 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(sv23, new PowerLog(-128.5));
            satCollection2[sv23].IsSimulated = true;
            //Beidou
            var bSv21 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satCollection2.SetSatellitePower(bSv21, new PowerLog(-133));
            satCollection2[bSv21].IsSimulated = true;
            var bSv22 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection2.SetSatellitePower(bSv22, new PowerLog(-133));
            satCollection2[bSv22].IsSimulated = true;
            var bSv23 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection2.SetSatellitePower(bSv23, new PowerLog(-133));
            satCollection2[bSv23].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gpsScenario2);


            // Index 1 selects gpsScenario2, so the time settings that follow come from the second
            // scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Scenario;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The remainder modulo 86400 seconds turns the GPS time of week into a time of day;
            // for example, 100000 s of week gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24d * 60 * 60));
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;


            // The reference position is read from the scenario at index 0, not from the active
            // scenario at index 1.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS values sent in the LPP request; the response time of 20 s is slightly below
            // the 20.3 s response-time limit set below.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Immediarte;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is held between 0 and 500 m, and the random location may lie up to 3000 m
            // from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC3Conventional;

            // The pass limits are a 20.3 s response time and 16.3 m horizontal accuracy; no
            // residual minimum or bounds are set.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> 
                {
                    new SigmaXitem(XSigma.Sigma_67, 50.0, 67.0), 
                    new SigmaXitem(XSigma.Sigma_95, 100, 95)
                },
                NumberOfIterations = 0
            };
            // This call comes last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
