/*
 * Defines one GNSS multipath signaling test case that pairs an LTE cell with an NR cell, set up
 * through SetupEnDc. The constructor builds fixed metadata, and ConfigureTestplanEditor narrows
 * the bands, bandwidths and enumerated parameters the test plan editor offers. InitializeSettings
 * fills the shared Settings container in a set order. Cell settings come first because the single
 * time step reuses them. Then two writeable GNSS scenarios, each with five GPS satellites (three
 * of them with a multipath echo), are inserted at indices 0 and 1, and one is made active.
 * Measurement and limit values follow, and the LBS settings are finally passed to
 * LbsContainerGnssSupport.InitializeDefaultContianer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    using System;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using Semver;
    using System.Collections.Generic;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;

    /// <summary>
    /// GNSS multipath signaling test case with an LTE band 2 cell and a 5G band n5 cell.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8607 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8607"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8607()
        {
            // The same Guid is both the TestcaseId and the key given to
            // ReleaseDefinition.IsInRelease, so changing it changes the identity and the
            // visibility of the test case together.
            var id = new Guid("27144063-60C7-4ADE-9428-2B548CCA10C8");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so a
            // GitVersionInformation.SemVer string that is not a strict semantic version makes the
            // constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8607",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Multi-Path scenario - LTE Band 2 User Plane (SUPL 2.0) & 5G Band n5",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is used for every call below, so a null argument is rejected up
            // front with a named exception instead of a NullReferenceException later.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // The two cells are addressed by index afterwards: 0 is the LTE cell and 1 is the NR
            // cell, the same order as the CellSettings array in InitializeSettings.
            var models = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth choices from LteBandwidthPerCellProvider and is
            // limited to FDD band 2 only.
            models.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider()).FilterBands(x => x == LteBand.Fdd2);

            // Configure the secondary cell.
            models.SetupNrCell(1).SetBandwidth(NrChannelBandwidth.MHz5).SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5).FilterBands(x => x == NrBand.N5);

            // ConfigureRnDForBand
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The R&D branch widens bandwidths and channel positions, but it repeats the band
                // filters so the extra options stay on band 2 and n5.
                models.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd2);
                models.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N5);
            }

            // Each enum loop is reduced to a single value, so the plan varies only over cell
            // bandwidth and channel choices.
            configurator.EnumLoop<EnvironmentalCondition>().Filter((x) => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UserPlane).Rnd.All();
            // Unlike the two loops above, the R&D side here is filtered to Lpp instead of calling
            // All, so both sides still offer only Lpp.
            configurator.EnumLoop<SignalingProtocolType>().Filter((x) => x == SignalingProtocolType.Lpp).Rnd.Filter((x) => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // container refers to the base class Settings object, so every assignment below
            // changes what the base class later reads.
            var container = Settings;
            #region ConformanceSettings

            // Array order matters: entry 0 must be the LTE cell and entry 1 the NR cell to match
            // the cell indices set in ConfigureTestplanEditor.
            container.CellSettings = new ICellSettingsCommon[]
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

            // EN-DC option 3 with EPS fallback switched off.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                // No values has beem mentioned in specification or test case, therefore keeping as 4G
                DeploymentOption = NetworkArchitectureDeployment.Option3,

                // No values has beem mentioned in specification or test case, therefore keeping as 4G
                EpsFallBack = false
            };

            // One subtest with one 60 second time step. Its Cells are built by casting each
            // CellSettings entry to TimeStepCellSettings, so an entry of any other type throws
            // InvalidCastException when ToArray enumerates.
            container.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            #endregion ConformanceSettings

            #region Base Class Accessed LBS settings
            // The zero reference location here is a placeholder. It is overwritten later with the
            // default reference position of the scenario at index 0.
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal
            };
            #endregion Base Class Accessed LBS settings

            #region Scenario#1
            // All edits below go to the object returned by CreateWriteableCopy. The cast throws if
            // that object does not implement IGnssTestScenario.
            IGnssTestScenario GnssScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            SatelliteCollection satellites1 = GnssScenario1.SatellitesCollection;
            // Every satellite is deactivated first, so only the five GPS satellites set below are
            // simulated in this scenario.
            satellites1.DeactivateAllSatellites();

            SpaceVehicleId SV_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites1.SetSatellitePower(SV_1, new PowerLog(-130));
            satellites1[SV_1].IsSimulated = true;

            SpaceVehicleId SV_17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites1.SetSatellitePower(SV_17, new PowerLog(-130));
            satellites1[SV_17].IsSimulated = true;

            SpaceVehicleId SV_19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites1.SetSatellitePower(SV_19, new PowerLog(-130));
            satellites1[SV_19].IsSimulated = true;
            // The multipath echo is set to -136.2, which is 6.2 dB below the -130 direct signal.
            // It has a time shift of 0.5 and a Doppler shift of -0.1 Hz. The same values are used
            // for satellites 23 and 28.
            satellites1[SV_19].MultipathEnabled = true;
            satellites1[SV_19].MultipathPower = new PowerLog(-136.2);
            satellites1[SV_19].MultipathTimeShift = 0.5;
            satellites1[SV_19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId SV_23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites1.SetSatellitePower(SV_23, new PowerLog(-130));
            satellites1[SV_23].IsSimulated = true;
            satellites1[SV_23].MultipathEnabled = true;
            satellites1[SV_23].MultipathPower = new PowerLog(-136.2);
            satellites1[SV_23].MultipathTimeShift = 0.5;
            satellites1[SV_23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId SV_28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites1.SetSatellitePower(SV_28, new PowerLog(-130));
            satellites1[SV_28].IsSimulated = true;
            satellites1[SV_28].MultipathEnabled = true;
            satellites1[SV_28].MultipathPower = new PowerLog(-136.2);
            satellites1[SV_28].MultipathTimeShift = 0.5;
            satellites1[SV_28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 1 goes to index 0, which is also the index the reference position is later
            // read from.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, GnssScenario1);
            #endregion Scenario#1

            #region Scenario#2
            // Built the same way as scenario 1, but with GPS satellites 1, 7, 8, 17 and 27.
            // Satellites 8, 17 and 27 carry the same multipath echo settings.
            IGnssTestScenario GnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            SatelliteCollection satellites2 = GnssScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();

            SpaceVehicleId SV2_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(SV2_1, new PowerLog(-130));
            satellites2[SV2_1].IsSimulated = true;

            SpaceVehicleId SV2_7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites2.SetSatellitePower(SV2_7, new PowerLog(-130));
            satellites2[SV2_7].IsSimulated = true;

            SpaceVehicleId SV2_8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(SV2_8, new PowerLog(-130));
            satellites2[SV2_8].IsSimulated = true;
            satellites2[SV2_8].MultipathEnabled = true;
            satellites2[SV2_8].MultipathPower = new PowerLog(-136.2);
            satellites2[SV2_8].MultipathTimeShift = 0.5;
            satellites2[SV2_8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId SV2_17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites2.SetSatellitePower(SV2_17, new PowerLog(-130));
            satellites2[SV2_17].IsSimulated = true;
            satellites2[SV2_17].MultipathEnabled = true;
            satellites2[SV2_17].MultipathPower = new PowerLog(-136.2);
            satellites2[SV2_17].MultipathTimeShift = 0.5;
            satellites2[SV2_17].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId SV2_27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites2.SetSatellitePower(SV2_27, new PowerLog(-130));
            satellites2[SV2_27].IsSimulated = true;
            satellites2[SV2_27].MultipathEnabled = true;
            satellites2[SV2_27].MultipathPower = new PowerLog(-136.2);
            satellites2[SV2_27].MultipathTimeShift = 0.5;
            satellites2[SV2_27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 2 goes to index 1, so this order of insertion must be kept for the
            // index-based lookups below.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, GnssScenario2);
            #endregion Scenario#2

            #region Scenario#1 Specific Settings
            // ActiveScenario chooses what GetActiveScenario returns, so the start date and time of
            // day below follow this index. The reference location, however, is always read from
            // index 0.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;

            var gnssScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.Signaling;
            // The scenario start time must be read after ActiveScenario is set; reading it earlier
            // would use whichever scenario was active before.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced to one day. For example, 200000 s of
            // week gives 200000 % 86400 = 27200 s, which is 07:33:20.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time requested in the LPP QoS element sits 0.3 s below the 20.3 s
            // ResponseTimeLimit set in the limits container.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Cdma;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EverySession;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random test locations are bounded to 0 to 500 m altitude and to at most 3000 m from
            // the reference position.
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._2Dot6_9_4_0_4;
            #endregion Scenario#1

            #region LbsContainer Accessed LBS settings
            // These pass and fail limits are kept separate from the measurement settings above.
            // MaximumResidual and MinimumResidual are left null.
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.None,50.0,67.0),
                    new SigmaXitem(XSigma.None,100.0,95.0)
                },
                NumberOfIterations = 0
            };
            #endregion LbsContainer Accessed LBS settings

            // This call runs last, so it receives the LBS settings only after every scenario,
            // measurement and GNSS value above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
