/*
 * Defines one location-based-services test case that measures nominal GNSS positioning accuracy
 * over an EN-DC link (one LTE cell plus one FR1 NR cell), with positioning carried on the user
 * plane. The constructor fills the metadata. ConfigureTestplanEditor limits which cells, bands,
 * environmental conditions, positioning methods and protocols a test plan may pick.
 * InitializeSettings builds the radio, network, GNSS and limit settings that the base class works
 * from. Within InitializeSettings, later steps read values set by earlier ones, so the order of
 * its blocks matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using Config = VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class
        LbsSignalingTestcase_KC112_Ts37_571_13_3_8_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_8_UPL()
        {
            // The same Guid serves as the test case id and as the key that ReleaseDefinition
            // checks to decide visibility.
            var testcaseId = new Guid("D63ADBBB-6F5F-4576-9C8C-30FEF3FFD795");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-8_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once with a clear message rather than on the first configurator call below.
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator),
                    "configurator is null in ConfigureTestplanEditor");

            // Setup EN-DC with LTE and Nr cells
            var enDc = configurator.SetupCellScenario(2u)
                .SetupEnDc(1u, 1u);

            // Cell index 0 is the LTE cell and index 1 is the NR cell, matching the order of the
            // two entries in CellSettings in InitializeSettings.
            enDc.SetupLteCell(0)
                .SetBandwidthPerBand(new Config.LteBandwidthPerCellProvider());

            // The band filter keeps only FR1 NR bands and drops NrBand.None, so the plan can never
            // offer an FR2 or empty band.
            enDc.SetupNrCell(1)
                .SetBandwidthPerBand(new Config.NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
          
            // Setup RnD Products.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                enDc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x =>
                x == EnvironmentalCondition.Nn ||
                x == EnvironmentalCondition.Ll ||
                x == EnvironmentalCondition.Ln ||
                x == EnvironmentalCondition.Lh
            ).Rnd.All();

            // Both offered methods combine E-UTRA with A-GNSS, one of them also with Galileo,
            // which matches the three GPS and three Galileo satellites set up below.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x =>
                x == GnssPositioningMethod.EutraPlusAgnss ||
                x == GnssPositioningMethod.EutraPlusAgnssPlusAgalileo
            ).Rnd.All();

            // The same Lpp/Goo filter is applied twice, once to the loop and once to its Rnd part,
            // so neither view offers any other protocol.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x =>
                  x == SignalingProtocolType.Lpp ||
                  x == SignalingProtocolType.Goo).Rnd
                .Filter(x =>
                    x == SignalingProtocolType.Lpp ||
                    x == SignalingProtocolType.Goo);
        }

        protected override void InitializeSettings()
        {
            // Both cells use physical cell id 0, SISO in both directions, no noise and -85 dBm
            // downlink power; their order must stay LTE first, then NR.
            Settings.CellSettings = new ICellSettingsCommon[]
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

            // Option3 deployment is the EN-DC architecture, and EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with one time step, which reuses the cell settings set just above.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException if any entry of CellSettings is not
                            // a TimeStepCellSettings, and CellSettings must already be assigned at
                            // this point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is a starting value only; it is replaced later by the
            // default reference position of GNSS scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.DecimalDegrees
            };
            // The satellite edits are made on the object returned by CreateWriteableCopy, not on
            // the static scenario itself.
            var tempScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8
                .CreateWriteableCopy();
            SatelliteCollection satDb = tempScenario.SatellitesCollection;
            // After DeactivateAllSatellites, exactly six satellites are given power and marked
            // simulated: GPS 20, 28 and 32 at -128.5, and Galileo 5, 11 and 18 at -127.
            satDb.DeactivateAllSatellites();
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satDb.SetSatellitePower(sv1, new PowerLog(-128.5));
            satDb[sv1].IsSimulated = true;

            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satDb.SetSatellitePower(sv2, new PowerLog(-128.5));
            satDb[sv2].IsSimulated = true;

            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satDb.SetSatellitePower(sv3, new PowerLog(-128.5));
            satDb[sv3].IsSimulated = true;

            var sv4 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satDb.SetSatellitePower(sv4, new PowerLog(-127d));
            satDb[sv4].IsSimulated = true;

            var sv5 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            satDb.SetSatellitePower(sv5, new PowerLog(-127d));
            satDb[sv5].IsSimulated = true;

            var sv6 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satDb.SetSatellitePower(sv6, new PowerLog(-127d));
            satDb[sv6].IsSimulated = true;


            // Inserted at index 0; the reference location below is read from this index.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, tempScenario);

            // Second scenario, set up the same way with GPS 1, 8 and 26 at -128.5 and Galileo 15,
            // 26 and 30 at -127.
            var tempScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8
                .CreateWriteableCopy();
            SatelliteCollection satDb2 = tempScenario2.SatellitesCollection;
            satDb2.DeactivateAllSatellites();
            var sv01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satDb2.SetSatellitePower(sv01, new PowerLog(-128.5));
            satDb2[sv01].IsSimulated = true;

            var sv02 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satDb2.SetSatellitePower(sv02, new PowerLog(-128.5));
            satDb2[sv02].IsSimulated = true;

            var sv03 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satDb2.SetSatellitePower(sv03, new PowerLog(-128.5));
            satDb2[sv03].IsSimulated = true;

            var sv04 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            satDb2.SetSatellitePower(sv04, new PowerLog(-127d));
            satDb2[sv04].IsSimulated = true;

            var sv05 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satDb2.SetSatellitePower(sv05, new PowerLog(-127d));
            satDb2[sv05].IsSimulated = true;

            var sv06 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satDb2.SetSatellitePower(sv06, new PowerLog(-127d));
            satDb2[sv06].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, tempScenario2);
            // Index 1 selects the scenario inserted just above.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Holds whatever GetActiveScenario returns after ActiveScenario was set to 1; its
            // start time drives the measurement clock below.
            var firstScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Observation;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = firstScenario.NominalStartTime;
            // The time of day is the GPS time of week reduced modulo one day; for example, a time
            // of week of 200000 s gives 200000 - 2 * 86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(firstScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;


            // This must come after both scenarios are inserted, and it overwrites the zero
            // location set earlier with the default position of scenario 0, not of the active
            // scenario.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0)
                .DefaultReferencePosition;


            // Time-of-day handling allows a 1800 ms offset and a 120 s time jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS request asks for horizontal accuracy 6 and a 20 s response time; the
            // limits below allow slightly more time, 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Absolute;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Performance;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations lie between 0 and 500 m above sea level and within 3000 m of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Performance;

            // The pass limits are a 20.3 s response time and 16.3 m horizontal accuracy. With zero
            // required residuals and both residual bounds null, no residual bound is set.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma2, 50, 67),
                    new SigmaXitem(XSigma.Sigma2, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Called last, so it receives LbsSettings after every field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
