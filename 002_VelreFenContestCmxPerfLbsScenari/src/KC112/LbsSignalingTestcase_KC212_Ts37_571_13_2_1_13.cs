/*
 * Defines one GNSS signaling test case that runs on an EN-DC setup with one LTE cell and one FR2
 * NR cell, using coarse time assistance and control-plane signaling. The constructor fixes the
 * metadata, keyed by one GUID. ConfigureTestplanEditor limits which cells, bands, environmental
 * conditions, positioning methods and protocols the plan editor offers. InitializeSettings fills
 * the inherited Settings in order: cells, network, one sub-test, then two GNSS scenarios,
 * measurement parameters and pass/fail limits. The second scenario is made active and supplies the
 * start time, while the first supplies the reference location.
 */
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using System;
using System.Linq;
using Semver;
using static VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_13 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_13()
        {
            // The same GUID is used as the TestcaseId and as the key for the release visibility
            // check, so both must change together.
            var id = new Guid("69D91BE0-3A65-46C9-8DC5-C5BB94E9366E");
            Metadata = new VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.2.1-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is checked first because every later step calls members on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(paramName: nameof(configurator), message: "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up as an EN-DC pair, so index 0 is the LTE cell and index 1 is the
            // NR cell; InitializeSettings lists its cell settings in the same order.
            var setupEutraSaCsOnlyCell = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            setupEutraSaCsOnlyCell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 NR bands are offered. NrBand.None is excluded explicitly, so it is dropped
            // even if the FR2 value list contains it.
            setupEutraSaCsOnlyCell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Extra bandwidth and low/mid/high channel choices are enabled on both cells only when
            // the R&D availability check returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setupEutraSaCsOnlyCell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                setupEutraSaCsOnlyCell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Of the environmental conditions, only Nn, Ll, Ln and Lh are offered, and all of them
            // are selected for the R&D loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Only the GPS single-frequency and multi-frequency positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                       .Filter(x => x == GnssPositioningMethod.GpsSingleFrequency || x == GnssPositioningMethod.GpsMultiFrequency)
                       .Rnd.All();

            // ControlPlane is the only protocol left, both in the normal and in the R&D selection.
            // This matches the ControlPlane transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.ControlPlane)
                        .Rnd.Filter(x => x == SignalingProtocolType.ControlPlane);
        }

        protected override void InitializeSettings()
        {
            var td = Settings;
            // The LTE entry comes first and the NR entry second, matching cell indexes 0 and 1
            // from ConfigureTestplanEditor. Both cells use SISO with noise off at -85 dBm.
            td.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings
                        {
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                            UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85d.dBm(),
                        },
                    new NrCellSettings
                        {
                            PhysicalCellId = 0,
                            DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                            UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                            NoiseEnabled = false,
                            DownlinkPower = -85d.dBm(),
                        },
                };
            // Option3 with EpsFallBack off puts the NR cell in the non-standalone EN-DC role that
            // the two-cell setup expects.
            td.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            td.SubTests = new[]
            {
                    new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast requires each cell settings object to be a
                            // TimeStepCellSettings; otherwise ToArray throws InvalidCastException
                            // while building this single time step.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = td.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This zero reference location is only a starting value; it is replaced later by the
            // first GNSS scenario's default reference position.
            td.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.DegreeMinuteSecond,
            };

            // Changes are made on the writeable copy returned by CreateWriteableCopy, not on the
            // predefined static scenario.
            var gnssTestScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();
            var satellitesColl1 = gnssTestScenario.SatellitesCollection;
            // All satellites are switched off first, so only the six re-enabled below are
            // simulated: GPS 20 and 32, Galileo 5 and 18, and BeiDou 1 and 7, each at its own
            // power.
            satellitesColl1.DeactivateAllSatellites();
            var svid7 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesColl1.SetSatellitePower(svid7, new PowerLog(-141));
            satellitesColl1[svid7].IsSimulated = true;
            var svid0 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesColl1.SetSatellitePower(svid0, new PowerLog(-146));
            satellitesColl1[svid0].IsSimulated = true;
            var gaSvid1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesColl1.SetSatellitePower(gaSvid1, new PowerLog(-146));
            satellitesColl1[gaSvid1].IsSimulated = true;
            var gaSvid5 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesColl1.SetSatellitePower(gaSvid5, new PowerLog(-146));
            satellitesColl1[gaSvid5].IsSimulated = true;
            var bdSvid13 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satellitesColl1.SetSatellitePower(bdSvid13, new PowerLog(-139));
            satellitesColl1[bdSvid13].IsSimulated = true;
            var bdSvid7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellitesColl1.SetSatellitePower(bdSvid7, new PowerLog(-144));
            satellitesColl1[bdSvid7].IsSimulated = true;

            // Scenario 1 goes into slot 0. Its DefaultReferencePosition is read back from slot 0
            // further down.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            var gnssTestScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();
            var satellitesColl2 = gnssTestScenario2.SatellitesCollection;
            // As in the first scenario, everything is deactivated before six satellites are
            // enabled: GPS 1 and 8, Galileo 26 and 30, and BeiDou 25 and 27.
            satellitesColl2.DeactivateAllSatellites();
            var svId12 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesColl2.SetSatellitePower(svId12, new PowerLog(-141));
            satellitesColl2[svId12].IsSimulated = true;
            var svId20 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesColl2.SetSatellitePower(svId20, new PowerLog(-146));
            satellitesColl2[svId20].IsSimulated = true;
            var gaSvid24 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesColl2.SetSatellitePower(gaSvid24, new PowerLog(-146));
            satellitesColl2[gaSvid24].IsSimulated = true;
            var gaSvid26 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesColl2.SetSatellitePower(gaSvid26, new PowerLog(-146));
            satellitesColl2[gaSvid26].IsSimulated = true;
            var bdSvid29 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellitesColl2.SetSatellitePower(bdSvid29, new PowerLog(-144));
            satellitesColl2[bdSvid29].IsSimulated = true;
            var bdSvid30 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellitesColl2.SetSatellitePower(bdSvid30, new PowerLog(-144));
            satellitesColl2[bdSvid30].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
            // Slot 1, the second scenario, becomes active. This must happen before
            // GetActiveScenario below, which takes its start time from the active slot.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var initialScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sensitivity;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = initialScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day. For example, if DaySeconds
            // is 86400, a time of week of 90000 s gives 3600 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(initialScenario.NominalStartTime.GpsTimeOfWeek % (double)GnssTime.DaySeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from slot 0 even though slot 1 is active, so the two
            // settings can come from different scenarios.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance here matches the "Coarse time assistance" named in the
            // metadata description.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are kept between 0 m and 500 m above sea level and within 3000
            // m of the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ExperimentalAllReferenceSignals;

            // The response time limit of 20.3 s is slightly above the 20 s requested in the QoS
            // IE. The horizontal accuracy limit is 101.3 m.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.HorizontalAccuracy, 50.0, 67.0),
                    new SigmaXitem(XSigma.HorizontalAccuracy, 100.0, 95.0)
                },
                NumberOfIterations = 0,
            };

            // This runs last, so it works on the fully populated LbsSettings, including both
            // inserted scenarios and the active slot.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
