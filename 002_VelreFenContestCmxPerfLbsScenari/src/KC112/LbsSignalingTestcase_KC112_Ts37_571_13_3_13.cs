/*
 * Defines one GNSS positioning test case run over an EN-DC cell pair, with an LTE cell and an NR
 * cell. The constructor fixes the test metadata. ConfigureTestplanEditor limits which bands,
 * bandwidths, environmental conditions, positioning methods and protocol the test plan editor
 * offers, with wider choices only when R&D availability is reported. InitializeSettings fills the
 * shared Settings container in order: cells, network, a single sub-test, two GNSS scenarios with
 * chosen satellites and powers, measurement parameters and limits. It then ends by passing
 * LbsSettings to LbsContainerGnssSupport.InitializeDefaultContianer.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_13 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_13()
        {
            // One Guid serves both as TestcaseId and as the key for the release visibility check,
            // so both always refer to the same value.
            var id = new Guid("FF35E273-46CF-4780-AD90-22DA8FBC0A0B");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-13",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Nominal Accuracy EN-DC Fr1 CPlane",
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
            // Guard clause: a null configurator stops the method before any editor setup is done.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            var bandwidthFilterLte = new LteBandwidthPerCellProvider();
            var bandwidthFilterNr = new NrBandwidthPerCellProvider();

            // Two cells are requested, and the indices used below tie cell 0 to LTE and cell 1 to
            // NR.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc spec = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            spec.SetupLteCell(0).SetBandwidthPerBand(bandwidthFilterLte);
            // Only FR1 NR bands are offered, and NrBand.None is excluded even if the FR1 list
            // contains it.
            spec.SetupNrCell(1).SetBandwidthPerBand(bandwidthFilterNr).FilterBands((x) => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, both cells additionally get every bandwidth and
            // low, mid and high channel choices in the R&D view.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                spec.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                spec.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are offered as loop values (Nn, Ll, Ln, Lh), and
            // Rnd.All() is applied to the R&D view.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn
                                                                || x == EnvironmentalCondition.Ll
                                                                || x == EnvironmentalCondition.Ln
                                                                || x == EnvironmentalCondition.Lh).Rnd.All();

            // Only A-GPS and A-Galileo are offered as positioning-method loop values, with
            // Rnd.All() applied to the R&D view.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AGps
                                                                       || x == GnssPositioningMethod.AGalileo).Rnd
                                                                     .All();

            // ControlPlane is the only protocol value, and the same filter is applied to the R&D
            // view, so neither view offers user plane.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.ControlPlane)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.ControlPlane);
        }

        protected override void InitializeSettings()
        {
            LbsConformanceContainer settingsContainer = Settings;
            // Array order matters: index 0 is the LTE cell and index 1 the NR cell, matching
            // SetupLteCell(0) and SetupNrCell(1). Both use SISO, noise off and −85 dBm downlink.
            settingsContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };

            // Option 3 is the EN-DC deployment, in which an LTE cell serves as anchor for the NR
            // cell.
            settingsContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            settingsContainer.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single time step with a 60 s timeout.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException if any cell-settings object is not
                            // a TimeStepCellSettings, so each entry in CellSettings must be one.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settingsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is replaced later in this method by scenario 0's
            // DefaultReferencePosition.
            settingsContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.RrcContainer,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // The satellite edits below are made on the object returned by CreateWriteableCopy,
            // not on the static scenario property itself.
            IGnssTestScenario testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13
                                                                                 .CreateWriteableCopy();
            SatelliteCollection satelliteCollection1 = testScenario1.SatellitesCollection;
            // Every satellite is deactivated first, so that only the ones set explicitly below are
            // marked simulated.
            satelliteCollection1.DeactivateAllSatellites();

            // Scenario 1 uses six satellites: GPS 20 and 32 at −128.5, Galileo 5 and 18 at −127,
            // and BeiDou 1 at −128 and 7 at −133.
            var spaceVehicle1Tsc1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle1Tsc1, new PowerLog(-128.5));
            satelliteCollection1[spaceVehicle1Tsc1].IsSimulated = true;
            var spaceVehicle2Tsc1 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle2Tsc1, new PowerLog(-128.5));
            satelliteCollection1[spaceVehicle2Tsc1].IsSimulated = true;
            var spaceVehicle1Tsc2 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle1Tsc2, new PowerLog(-127));
            satelliteCollection1[spaceVehicle1Tsc2].IsSimulated = true;
            var spaceVehicle2Tsc2 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle2Tsc2, new PowerLog(-127));
            satelliteCollection1[spaceVehicle2Tsc2].IsSimulated = true;
            var spaceVehicle2Tsc3 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle2Tsc3, new PowerLog(-128));
            satelliteCollection1[spaceVehicle2Tsc3].IsSimulated = true;
            var spaceVehicle3Tsc3 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satelliteCollection1.SetSatellitePower(spaceVehicle3Tsc3, new PowerLog(-133));
            satelliteCollection1[spaceVehicle3Tsc3].IsSimulated = true;
            // The first scenario goes in at index 0.
            settingsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13
                                                                                 .CreateWriteableCopy();
            SatelliteCollection satelliteCollection2 = testScenario2.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();

            // Scenario 2 uses the same pattern: GPS 1 and 8 at −128.5, Galileo 26 and 30 at −127,
            // and BeiDou 25 and 27 both at −133.
            var spaceVehicle1Tsc1Ts2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle1Tsc1Ts2, new PowerLog(-128.5));
            satelliteCollection2[spaceVehicle1Tsc1Ts2].IsSimulated = true;
            var spaceVehicle2Tsc1Ts2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle2Tsc1Ts2, new PowerLog(-128.5));
            satelliteCollection2[spaceVehicle2Tsc1Ts2].IsSimulated = true;
            var spaceVehicle1Tsc2Ts2 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle1Tsc2Ts2, new PowerLog(-127));
            satelliteCollection2[spaceVehicle1Tsc2Ts2].IsSimulated = true;
            var spaceVehicle2Tsc2Ts2 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle2Tsc2Ts2, new PowerLog(-127));
            satelliteCollection2[spaceVehicle2Tsc2Ts2].IsSimulated = true;
            var spaceVehicle2Tsc3Ts2 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle2Tsc3Ts2, new PowerLog(-133));
            satelliteCollection2[spaceVehicle2Tsc3Ts2].IsSimulated = true;
            var spaceVehicle3Tsc3Ts2 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satelliteCollection2.SetSatellitePower(spaceVehicle3Tsc3Ts2, new PowerLog(-133));
            satelliteCollection2[spaceVehicle3Tsc3Ts2].IsSimulated = true;
            // The second scenario goes in at index 1.
            settingsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // Index 1 makes the second scenario active, so the start time and time of day below
            // come from it, while the reference position further down is still read from index 0.
            settingsContainer.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario activeGnssScenario = settingsContainer.LbsSettings.GnssSettings.GetActiveScenario();

            settingsContainer.LbsSettings.GnssSettings.TestEnable = true;
            settingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Scenario;

            settingsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime =
                activeGnssScenario.NominalStartTime;
            // Time of week modulo one day gives the time of day. For example, 262800 s % 86400 =
            // 3600 s, which is 01:00.
            settingsContainer.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % 86400d);

            settingsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            settingsContainer.LbsSettings.ReferenceLocation = settingsContainer.LbsSettings.GnssSettings
                                                                                .GetTestScenario(0)
                                                                                .DefaultReferencePosition;

            // Time-of-day handling allows an offset of at most 1.8 s and uses a 120 s jump.
            settingsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settingsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS IE requests a horizontal accuracy value of 6 and a 20 s response time.
            settingsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settingsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settingsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType =
                GnssTimeAssistanceType.TimingGlobalNavigationSatelliteSystem;
            settingsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency =
                EtcResetSendingFrequencyType.OncePerScenario;

            settingsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration =
                LbsReportingConfiguration.SingleShot;

            settingsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude range from 0 to 500 m, and a random location offset of up to 3000 m from
            // the reference position.
            settingsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settingsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            settingsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            settingsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CaseA;

            // The response time limit is 20.3 s, 0.3 s above the 20 s requested in the QoS IE. The
            // horizontal accuracy limit is 16.3 m. No residual bounds are set and the residual
            // minimum is zero.
            settingsContainer.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.cep50, 50, 67),
                    new SigmaXitem(XSigma.cep50, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // The default-initialisation helper is called last, after every explicit setting in
            // LbsSettings has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settingsContainer.LbsSettings);
        }
    }
}
