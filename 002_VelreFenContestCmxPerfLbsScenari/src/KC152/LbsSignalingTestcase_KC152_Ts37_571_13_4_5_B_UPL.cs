/*
 * Defines one 3GPP TS 37.571-1 test case for location-based services: assisted GPS and GLONASS
 * dynamic range over user-plane signaling on a standalone NR FR1 cell. The constructor fixes the
 * metadata, and ConfigureTestplanEditor limits the test-plan editor to FR1 bands and a small set
 * of environmental, positioning and protocol choices. InitializeSettings then fills the inherited
 * Settings in order: cell, network, sub-test, LBS, the two GNSS satellite scenarios, the
 * measurement parameters and the pass limits. The last step passes the completed LbsSettings to
 * LbsContainerGnssSupport.InitializeDefaultContianer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    #region ReSharper settings

    // ReSharper disable RedundantNameQualifier
    // ReSharper disable UnusedMember.Global
    // ReSharper disable InconsistentNaming
    // ReSharper disable InvertIf
    #endregion
    using System;
    using System.Linq;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_5_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_5_B_UPL()
        {
            // The fixed GUID is both the stored TestcaseId and the key for
            // ReleaseDefinition.IsInRelease, so changing it changes identity and visibility
            // together.
            var id = new Guid("9A55ADFE-3755-464A-AF06-49F101B462F8");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, which makes the constructor fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-5_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Dynamic Range SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Set once in the constructor; the base class reads it through ITestMetadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs first, so a null configurator fails before any editor setup takes
            // place.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Exactly one cell, index 0, is set up on this scenario, matching the single
            // NrCellSettings entry in InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(1);

            // Only bands in the FR1 enum list are offered. NrBand.None is excluded explicitly in
            // case that list contains it.
            cellScenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D products are available, the same cell also offers every bandwidth and low,
            // mid and high channels. Nop ends the fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0)
                    .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions stay selectable. The Rnd branch here calls All, unlike
            // the protocol loop below.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
                                                                        x == EnvironmentalCondition.Ll ||
                                                                        x == EnvironmentalCondition.Ln ||
                                                                        x == EnvironmentalCondition.Lh)
                .Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Ue ||
                                                                       x == GnssPositioningMethod.UeDefault)
                .Rnd.All();
            // The same two-value filter is applied to the normal list and again on its Rnd branch,
            // so both offer only LppNrMinimal and LppNrFull.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppNrMinimal ||
                                                                       x == SignalingProtocolType.LppNrFull)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LppNrMinimal ||
                             x == SignalingProtocolType.LppNrFull);
        }

        /// <summary>
        /// Runs through the base class and builds every setting from scratch, in the order the
        /// later steps need.
        /// </summary>
        protected override void InitializeSettings()
        {
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // One SISO NR cell at -85 dBm with noise off; it is the only entry in the
                    // CellSettings array.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };
            Settings.NetworkSettings =
                new NetworkSettingsContainer
                {
                    DeploymentOption = NetworkArchitectureDeployment.Option2,
                    EpsFallBack = false
                };
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException during ToArray unless every cell
                            // settings object is also a TimeStepCellSettings. The single time step
                            // reuses those same cell objects and has a 60-second timeout.
                            Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0),
                    new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            // CreateWriteableCopy gives an editable copy of the shared scenario, so the satellite
            // edits below do not touch the template.
            var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satellitesColl = scenario.SatellitesCollection;

            // Deactivating every satellite first means only the six satellites set below are
            // simulated. For each constellation, one satellite gets a higher power (-128.2 dBm for
            // GPS, -130.7 dBm for GLONASS) and the other two get -146 dBm.
            satellitesColl.DeactivateAllSatellites();
            var GPSSatStc1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesColl.SetSatellitePower(GPSSatStc1, new PowerLog(-128.2));
            satellitesColl[GPSSatStc1].IsSimulated = true;
            var GPSSatStc2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesColl.SetSatellitePower(GPSSatStc2, new PowerLog(-146));
            satellitesColl[GPSSatStc2].IsSimulated = true;
            var GPSSatStc3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesColl.SetSatellitePower(GPSSatStc3, new PowerLog(-146));
            satellitesColl[GPSSatStc3].IsSimulated = true;
            var GLOSatStc1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellitesColl.SetSatellitePower(GLOSatStc1, new PowerLog(-130.7));
            satellitesColl[GLOSatStc1].IsSimulated = true;
            var GLOSatStc2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesColl.SetSatellitePower(GLOSatStc2, new PowerLog(-146));
            satellitesColl[GLOSatStc2].IsSimulated = true;
            var GLOSatStc3 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesColl.SetSatellitePower(GLOSatStc3, new PowerLog(-146));
            satellitesColl[GLOSatStc3].IsSimulated = true;

            // Stored at index 0. The index matters because the reference location is later read
            // from index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            // The second scenario follows the same pattern as the first, with GPS 1, 8, 26 and
            // GLONASS 8, 10, 20.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satColl = scenario1.SatellitesCollection;

            // Deactivate all sats
            satColl.DeactivateAllSatellites();

            // GPS PRN 1
            var gpsSatStc1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColl.SetSatellitePower(gpsSatStc1, new PowerLog(-128.2));
            satColl[gpsSatStc1].IsSimulated = true;

            // GPS PRN 8
            var gpsSatStc2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satColl.SetSatellitePower(gpsSatStc2, new PowerLog(-146));
            satColl[gpsSatStc2].IsSimulated = true;

            // GPS PRN 26
            var gpsSatStc3 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satColl.SetSatellitePower(gpsSatStc3, new PowerLog(-146));
            satColl[gpsSatStc3].IsSimulated = true;

            // GLO PRN 8
            var gloSatStc1 = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satColl.SetSatellitePower(gloSatStc1, new PowerLog(-130.7));
            satColl[gloSatStc1].IsSimulated = true;

            // GLO PRN 10
            var gloSatStc2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satColl.SetSatellitePower(gloSatStc2, new PowerLog(-146));
            satColl[gloSatStc2].IsSimulated = true;

            // GLO PRN 20
            var gloSatStc3 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satColl.SetSatellitePower(gloSatStc3, new PowerLog(-146));
            satColl[gloSatStc3].IsSimulated = true;

            // Index 1 is made active right after insertion, so GetActiveScenario returns this
            // scenario1 copy.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Automatic3GppConformanceTest;
            // The measurement start date comes from the active scenario's nominal start time, so
            // it must be set after ActiveScenario.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // The modulo by 86400 keeps only the seconds into the current day. For example, a GPS
            // time of week of 200000 s gives 200000 - 172800 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location comes from the scenario at index 0 and replaces the value set
            // when LbsSettings was created.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day assistance may be offset by at most 1.8 s, with jumps of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These two values are the LPP QoS fields sent to the UE: horizontal accuracy 19 and
            // response time 20 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TaiFollowingSupportTest;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendAtLeastOncePerScenario;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Randomised test locations lie between 0 and 500 m above sea level and up to 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.DynamicRange;

            /*The response time limit of 20.3 s is equal to the response time limit 20s plus
              0.3s time slot which is used to collect the 'gpsPositionSolutions_status_is_response_time'
              status values
             */
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.One, 50.0, 67.0),
                    new SigmaXitem(XSigma.One, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Called last so that it receives the fully populated LbsSettings, including both
            // scenarios and the measurement settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
