/*
 * Defines a GNSS signalling test case for one standalone NR FR1 cell that checks assisted
 * positioning with GPS, Galileo and BeiDou satellites at strongly differing power levels. The
 * constructor fills the test metadata. ConfigureTestplanEditor limits which bands, environmental
 * conditions, positioning methods and protocols the plan editor offers. InitializeSettings builds
 * the cell, network, subtest, LBS, GNSS scenario and limit settings in order, because later
 * entries read values set earlier. The active GNSS scenario supplies the start time and time of
 * day. Scenario 0 supplies the reference position.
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_13_B_UPL: LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_13_B_UPL()
        {
            // The same Guid is both the test case id and the key for the release check, so both
            // must change together.
            Guid test_id = new Guid("7FB33D85-2BFD-4FB0-A61E-3AC3D96F5A4B");
            // SemVersion.Parse with the Strict style throws if the build's version string is not a
            // strict semantic version, so a bad version makes construction fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-13_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Dynamic Range SA FR1 Uplane",
                TestcaseId = test_id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(test_id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Overridden with a setter so that the constructor can assign the whole metadata object in
        /// one step.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the editor setup, because every later step calls members of the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
            }

            // A single cell scenario whose only cell, index 0, is NR. Its bands are limited to the
            // FR1 set, and NrBand.None is removed from it.
            ICellScenarioConfigurator conf = configurator.SetupCellScenario(1);
            conf.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // Only when R&D availability is reported does the Rnd part of cell 0 open all
            // bandwidths and the low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                conf.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The regular loop keeps only the Nn, Ll, Ln and Lh conditions. The Rnd part then
            // enables all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x==EnvironmentalCondition.Lh)).Rnd.All();
            // Offers only the MsBased and Both positioning methods, although InitializeSettings
            // fixes the test type to MsBased.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsBased ||x == GnssPositioningMethod.Both ).Rnd.All();
            // The same Lpp / LppPlusRrc filter is applied to both the regular loop and its Rnd
            // part, so neither offers any other protocol.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppPlusRrc).Rnd
              .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LppPlusRrc);
        }

        /// <summary>
        /// Order matters: the subtest built below reads Settings.CellSettings, and the GNSS
        /// scenarios are inserted into the LbsSettings container created just before them.
        /// </summary>
        protected override void InitializeSettings()
        {
            //Cell settings
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
            };

            //Network settings 
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            //Subtests
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                }
            };

            //LBS settings
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.Degrees(), 0.Degrees(), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.WGS84Ellipsoid,
            };

            // The first scenario starts with all satellites deactivated. Six are then turned back
            // on, two each of GPS, Galileo and BeiDou. Each gets its own power and is marked
            // simulated, so only these six take part.
            var gnssScenario4ToDClause = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
            var sattellitesCollection = gnssScenario4ToDClause.SatellitesCollection;
            sattellitesCollection.DeactivateAllSatellites();
            var spaceVehicleId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            sattellitesCollection.SetSatellitePower(spaceVehicleId1, new PowerLog(-128.2));
            sattellitesCollection[spaceVehicleId1].IsSimulated = true;

            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            sattellitesCollection.SetSatellitePower(spaceVehicleId2, new PowerLog(-146));
            sattellitesCollection[spaceVehicleId2].IsSimulated = true;

            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            sattellitesCollection.SetSatellitePower(spaceVehicleId3, new PowerLog(-126.7));
            sattellitesCollection[spaceVehicleId3].IsSimulated = true;

            var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            sattellitesCollection.SetSatellitePower(spaceVehicleId4, new PowerLog(-146));
            sattellitesCollection[spaceVehicleId4].IsSimulated = true;

            var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            sattellitesCollection.SetSatellitePower(spaceVehicleId5, new PowerLog(-127.7));
            sattellitesCollection[spaceVehicleId5].IsSimulated = true;

            var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            sattellitesCollection.SetSatellitePower(spaceVehicleId6, new PowerLog(-144));
            sattellitesCollection[spaceVehicleId6].IsSimulated = true;

            // Stored at index 0. The reference position further down is read from this index.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario4ToDClause);

            // The second scenario is built the same way, with a different set of six satellites
            // and its own power levels.
            var gnssScenarioDynamicRangeEst = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
            var dynamicRangeEstCollection = gnssScenarioDynamicRangeEst.SatellitesCollection;
            dynamicRangeEstCollection.DeactivateAllSatellites();

            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 1);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId11, new PowerLog(-128.2));
            dynamicRangeEstCollection[spaceVehicleId11].IsSimulated = true;

            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Gps, 8);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId12, new PowerLog(-146));
            dynamicRangeEstCollection[spaceVehicleId12].IsSimulated = true;

            var spaceVehicleId13 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId13, new PowerLog(-146));
            dynamicRangeEstCollection[spaceVehicleId13].IsSimulated = true;

            var spaceVehicleId15 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId15, new PowerLog(-146));
            dynamicRangeEstCollection[spaceVehicleId15].IsSimulated = true;

            var spaceVehicleId16 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId16, new PowerLog(-133.5));
            dynamicRangeEstCollection[spaceVehicleId16].IsSimulated = true;

            var spaceVehicleId17 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            dynamicRangeEstCollection.SetSatellitePower(spaceVehicleId17, new PowerLog(-144));
            dynamicRangeEstCollection[spaceVehicleId17].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioDynamicRangeEst);
            // Index 1 selects the second scenario inserted above, so GetActiveScenario returns
            // that one and the timing values below come from it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.MsBased;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time of day. For example,
            // 200000 s becomes 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Replaces the zero location set when the container was created. It is taken from
            // scenario 0 even though scenario 1 is the active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerIteration;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // The sigma limit items defined below are only used when this flag is true, so with
            // false they are not applied.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4; 
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>() { new SigmaXitem(XSigma.Sigma, 50.0, 67.0), new SigmaXitem(XSigma.Sigma, 100.0, 95.0) },
                NumberOfIterations = 0
            };

            // Runs last, after every LbsSettings value above is in place, so it receives the fully
            // built container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
