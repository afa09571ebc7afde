/*
 * Defines one signaling test case that fixes its metadata in the constructor, narrows the test
 * plan choices in ConfigureTestplanEditor, and builds default settings in InitializeSettings. The
 * editor setup uses the inherited RnDProductsInfoProvider to decide whether the two cells also
 * offer every bandwidth and low/mid/high channels. InitializeSettings fills the inherited Settings
 * object in a fixed order: cells, network, one sub-test, the LBS container with two GNSS
 * scenarios, and then the limits. The second scenario is made active and drives the measurement
 * start time, while the first scenario supplies the reference location.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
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
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    /// A sealed test case on LbsGnssSignalingTestcaseBase whose only state of its own is the
    /// Metadata assigned in the constructor.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_8 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_8()
        {
            // One Guid serves as both the TestcaseId and the ReleaseDefinition.IsInRelease key, so
            // changing it changes the identity and the visibility together.
            var guid = new Guid("C4F6AF92-20D2-47FC-A02B-7C251A28560C");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-8",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Settable override, filled once by the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any configurator call, so a null argument leaves nothing
            // partly configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The EN-DC layout has two cells, with LTE at index 0 and NR at index 1, in the same
            // order as the CellSettings array built in InitializeSettings.
            var csaEndc = configurator.SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            csaEndc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values in EnumValuesFr1 and also excludes NrBand.None, so
            // None stays out even if that list holds it.
            csaEndc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // This branch runs only when the provider reports R&D availability, and it touches the
            // same two cell indices set up above.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                csaEndc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                csaEndc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions are offered (Nn, Ll, Ln, Lh), and the Rnd branch is
            // given All() of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                  .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                  .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                  .Filter(x => x == GnssPositioningMethod.Standalone || x == GnssPositioningMethod.Msa)
                  .Rnd.All();

            // Both the normal filter and the Rnd filter keep only Lpp, so Lpp is the only protocol
            // on either side.
            configurator.EnumLoop<SignalingProtocolType>()
                  .Filter(x => x == SignalingProtocolType.Lpp)
                  .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // The local alias lets the sub-test below read settings.CellSettings after it has been
            // assigned.
            var settings = this.Settings;

            // Initialize parent settings
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use PhysicalCellId 0, SISO in each direction, no noise and -85
                    // dBm downlink power.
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
                },
            };

            // Option3 deployment with EPS fallback switched off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is one sub-test with one 60 s time step, and its Cells come from casting each
            // CellSettings entry to TimeStepCellSettings. Cast throws InvalidCastException if an
            // entry is not of that type, so the cell settings types must stay compatible.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cmw,
                AngleFormat = PositionAngleFormat.Dms,
            };
            // Changes are made on the result of CreateWriteableCopy, taken through the IReadOnly
            // cast of the template scenario.
            var scenario1 = ((IReadOnly<IGnssTestScenario>)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8).CreateWriteableCopy();
            var satCollection = scenario1.SatellitesCollection;
            // All satellites are deactivated first so that only the six set below take part. Each
            // of the six gets a power and then IsSimulated = true. In each GNSS system one
            // satellite is strong and two are at -146.0, which gives GPS a spread of 17.8 (-128.2
            // to -146.0) and Galileo a spread of 19.3 (-126.7 to -146.0).
            satCollection.DeactivateAllSatellites();
            var satGps1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(satGps1, new PowerLog(-128.2));
            satCollection[satGps1].IsSimulated = true;
            var satGps2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(satGps2, new PowerLog(-146.0));
            satCollection[satGps2].IsSimulated = true;
            var satGps3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(satGps3, new PowerLog(-146.0));
            satCollection[satGps3].IsSimulated = true;
            var satGal1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satCollection.SetSatellitePower(satGal1, new PowerLog(-126.7));
            satCollection[satGal1].IsSimulated = true;
            var satGal2 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satCollection.SetSatellitePower(satGal2, new PowerLog(-146.0));
            satCollection[satGal2].IsSimulated = true;
            var satGal3 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satCollection.SetSatellitePower(satGal3, new PowerLog(-146.0));
            satCollection[satGal3].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);
            var scenario2 = ((IReadOnly<IGnssTestScenario>)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8).CreateWriteableCopy();
            // The satCollection variable is reused for scenario2, and the same pattern follows:
            // deactivate all, then three GPS and three Galileo satellites at the same three power
            // levels.
            satCollection = scenario2.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            var satGps4 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection.SetSatellitePower(satGps4, new PowerLog(-128.2));
            satCollection[satGps4].IsSimulated = true;
            var satGps5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection.SetSatellitePower(satGps5, new PowerLog(-146.0));
            satCollection[satGps5].IsSimulated = true;
            var satGps6 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection.SetSatellitePower(satGps6, new PowerLog(-146.0));
            satCollection[satGps6].IsSimulated = true;
            var satGal4 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satCollection.SetSatellitePower(satGal4, new PowerLog(-126.7));
            satCollection[satGal4].IsSimulated = true;
            var satGal5 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satCollection.SetSatellitePower(satGal5, new PowerLog(-146.0));
            satCollection[satGal5].IsSimulated = true;
            var satGal6 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satCollection.SetSatellitePower(satGal6, new PowerLog(-146.0));
            satCollection[satGal6].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            // ActiveScenario is set to 1, the index that scenario2 was inserted at, and
            // GetActiveScenario then supplies the start time used below.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.SignalingTestcaseWithGnss;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s gives
            // 200000 - 2*86400 = 26800 s, which is 07:26:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position comes from scenario 0, not from the active scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, while the limit below allows 20.3 s.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Loose;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithoutAssistance;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // S13_4_8 matches the "13.4-8" TestcaseNumber in the metadata.
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.S13_4_8;
            // The residual checks are effectively off: the minimum count is 0 and both bounds are
            // null. The two sigma items are stored even though UseSigmaEvaluation is false above.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                    {
                        new SigmaXitem(XSigma.Sigma1, 50, 67),
                        new SigmaXitem(XSigma.Sigma1, 100, 95)
                    },
                NumberOfIterations = 0,
            };

            // This call runs last, after every LbsSettings value above has been assigned, so
            // moving it earlier would change the state it receives.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
