/*
 * Sets up a GNSS dynamic-range signaling testcase on a single NR FR1 cell. The constructor fills
 * in the testcase metadata. ConfigureTestplanEditor limits which bands, environmental conditions,
 * positioning methods and protocols a test plan may loop over. InitializeSettings builds the
 * settings in a fixed order: the cell, the network, one subtest built from the cell list, two
 * modified GNSS scenarios, measurement timing read from the active scenario, then limits. It
 * finishes with a default-container initialization once every field has been set.
 */
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using System.Collections.Generic;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_4_B_UPL : LbsGnssSignalingTestcaseBase
    {
         public LbsSignalingTestcase_KC152_Ts37_571_13_4_4_B_UPL()
        {
            // The same Guid is used as TestcaseId and as the key for the release-visibility
            // lookup, so the two stay tied together.
            var id = new Guid("64B7EE6C-30A5-4FAA-B19F-B3DD50F728E1");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-4_B_UPL",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before anything else, so a null configurator fails with a message
            // that names both the parameter and this method.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }
            // The returned scenario configurator is kept so that the RnD branch below can
            // reconfigure the same cell 0.
            var scenarioConfigurator = configurator.SetupCellScenario(1u);

            // The filter keeps only FR1 bands and also drops NrBand.None, so None is excluded even
            // if the FR1 list contains it.
            _ = scenarioConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The RnD options for cell 0 (all bandwidths, plus low/mid/high channel types) are
            // enabled only when the availability provider returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioConfigurator.SetupNrCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions stay selectable here: Nn, Ll, Ln and Lh.
            _ = configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(_ => (_ == EnvironmentalCondition.Nn
                || _ == EnvironmentalCondition.Ll
                || _ == EnvironmentalCondition.Ln) || (_ == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Positioning is restricted to the UE-assisted and standalone satellite methods.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.SatelliteBasedUeAssisted || x == GnssPositioningMethod.SatelliteOnly)
                .Rnd.All();
            // The same two-value protocol filter is applied both to the main loop and to its Rnd
            // branch.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            var settings = Settings;

            // The single NR cell uses PCI 0 and SISO in both directions, with noise off and a
            // downlink power of -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[]
                                            {
                                                new NrCellSettings()
                                                    {
                                                        PhysicalCellId = 0,
                                                        DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                                                        UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                                                        NoiseEnabled = false,
                                                        DownlinkPower = -85.0.dBm()
                                                    },
                                    };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // There is one subtest with a single 60 s time step. Its cell list is cast from
            // CellSettings, so CellSettings must already be assigned at this point.
            settings.SubTests =
                [
                    new SubTestContainer
                    {
                        TimeSteps = new[] {
                        new TimeStepSettings {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                },
            ];

            // The reference location set here is zero and is replaced further down with scenario
            // 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.User,
                AngleFormat = PositionAngleFormat.Dms
            };

            // All satellite changes below go to the writeable object returned here, and that
            // object is what gets inserted as scenario 0.
            var modGpsA = ((IReadOnly<IGnssTestScenario>)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4).CreateWriteableCopy();
            var scenarioSatellites = modGpsA.SatellitesCollection;
            // Every satellite is switched off first, so only the six GPS vehicles re-enabled below
            // are simulated. SVs 1 and 11 run at -128.2 and SVs 17, 19, 23 and 28 at -146, which
            // is a 17.8 dB spread between strong and weak.
            scenarioSatellites.DeactivateAllSatellites();
            var spv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            scenarioSatellites.SetSatellitePower(spv1, new PowerLog(-128.2));
            scenarioSatellites[spv1].IsSimulated = true;
            var spv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            scenarioSatellites.SetSatellitePower(spv11, new PowerLog(-128.2));
            scenarioSatellites[spv11].IsSimulated = true;
            var spv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            scenarioSatellites.SetSatellitePower(spv17, new PowerLog(-146));
            scenarioSatellites[spv17].IsSimulated = true;
            var spv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            scenarioSatellites.SetSatellitePower(spv19, new PowerLog(-146));
            scenarioSatellites[spv19].IsSimulated = true;
            var spv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            scenarioSatellites.SetSatellitePower(spv23, new PowerLog(-146));
            scenarioSatellites[spv23].IsSimulated = true;
            var spv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            scenarioSatellites.SetSatellitePower(spv28, new PowerLog(-146));
            scenarioSatellites[spv28].IsSimulated = true;

            // Scenario A goes in at index 0, and the reference position below is read from this
            // index.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, modGpsA);

            // Scenario B has the same strong/weak power pattern on a different set of GPS
            // vehicles: 1 and 7 are strong, while 8, 17, 27 and 28 are weak.
            var modGpsB = ((IReadOnly<IGnssTestScenario>)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4).CreateWriteableCopy();
            var scenarioSatellitesB = modGpsB.SatellitesCollection;
            scenarioSatellitesB.DeactivateAllSatellites();
            var spv1B = new SpaceVehicleId(GnssStandard.Gps, 1);
            scenarioSatellitesB.SetSatellitePower(spv1B, new PowerLog(-128.2));
            scenarioSatellitesB[spv1B].IsSimulated = true;
            var spv7B = new SpaceVehicleId(GnssStandard.Gps, 7);
            scenarioSatellitesB.SetSatellitePower(spv7B, new PowerLog(-128.2));
            scenarioSatellitesB[spv7B].IsSimulated = true;
            var spv8B = new SpaceVehicleId(GnssStandard.Gps, 8);
            scenarioSatellitesB.SetSatellitePower(spv8B, new PowerLog(-146));
            scenarioSatellitesB[spv8B].IsSimulated = true;
            var spv17B = new SpaceVehicleId(GnssStandard.Gps, 17);
            scenarioSatellitesB.SetSatellitePower(spv17B, new PowerLog(-146));
            scenarioSatellitesB[spv17B].IsSimulated = true;
            var spv27B = new SpaceVehicleId(GnssStandard.Gps, 27);
            scenarioSatellitesB.SetSatellitePower(spv27B, new PowerLog(-146));
            scenarioSatellitesB[spv27B].IsSimulated = true;
            var spv28B = new SpaceVehicleId(GnssStandard.Gps, 28);
            scenarioSatellitesB.SetSatellitePower(spv28B, new PowerLog(-146));
            scenarioSatellitesB[spv28B].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, modGpsB);
            // Setting index 1 makes scenario B the active one, so GetActiveScenario just below
            // returns B and the timing values follow B, not A.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var selectedGnssTestScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.AGps;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedGnssTestScenario.NominalStartTime;
            // The GPS time of week is reduced modulo one day to a time of day. For example, 190000
            // s becomes 190000 - 2*86400 = 17200 s, which is 04:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            
            // This takes the reference position from scenario 0 (A), while the timing above comes
            // from the active scenario 1 (B).
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS values sent are a horizontal accuracy of 19 and a response time of 20 s. The
            // limits further down allow 20.3 s and 101.3 m.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UserExternal;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterPalForScenario;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random positions are drawn between 0 and 500 m altitude and up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Custom;
            // The L1 and L5 entries are added to the list first, and that list is then registered
            // for GPS in the per-standard dictionary.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks are effectively unset, with a minimum count of zero and no minimum or maximum
            // bound. The two sigma entries both use Metric50.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Metric50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Metric50, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };
            // This runs last so the default-container step sees every LBS field assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
