/*
 * Defines one SIMless emergency-call positioning test case on a single LTE band 12 cell, built on
 * LbsGnssSignalingTestcaseBase. The constructor fills the test metadata and turns off statistical
 * evaluation. ConfigureTestplanEditor narrows what the test plan editor offers to that one cell
 * and to a single value each for environment, positioning method and signaling protocol.
 * InitializeSettings builds the run settings in order: the cell, the network, one sub-test, the
 * LBS container with two GPS scenarios of eight satellites each, the measurement parameters, the
 * pass limits, and finally a shared container helper.
 */
using System;
using System.Linq;
using System.Threading;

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
using VelreFen.Contest.Technologies.LTE;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403
{
    /// <summary>
    /// 5G SA SIMless 911 call, selects VoLTE and places E911 Call with positioning N5 & B12.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8639 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Default constructor of the <see cref="LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8639"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8639()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes the test's identity and its
            // visibility together.
            var testCaseId = new Guid("F49D5FC3-D2D7-40BA-A8A3-C55275016B15");
            // TestcaseVersion is parsed strictly from GitVersionInformation.SemVer, so a build
            // version string that is not strict SemVer makes this constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8639",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "5G SA SIMless 911 call, selects VoLTE and places E911 Call\u00A0with positioning N5 & B12.",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte",
                RsProductInformation = Products.KN403,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(1)),
                IsVisibleWhenLicenseMissing = false,
            };

            // Set in the constructor, so it is false before any settings are built; the property
            // name is used as spelled in the base class.
            StatisticalEvaluationReqiured = false;
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // >>>>>>>>>>>>>
            // >>>> General checks
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // >>>>>>>>>>>>>
            // >>>> Define cells

            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            // The cell scenario has exactly one cell, index 0, and the band filter leaves only FDD
            // band 12; bandwidth choices come from LteBandwidthPerCellProvider.
            cellScenarioConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider()).FilterBands(x => x == LteBand.Fdd12);

            // >>>>>>>>>>>>>
            // >>>> Setup R&D
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // When R&D products are available, the R&D sub-configuration of the same cell
                // opens all bandwidths and low/mid/high channels but repeats the band 12 filter,
                // so R&D runs cannot leave band 12 either.
                cellScenarioConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd12);
            }

            // >>>>>>>>>>>>>
            // >>>> Getting stuff to build the test plan editor design
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            // Each enum loop is filtered down to one value; calling Rnd.All afterwards still only
            // has that single filtered value to offer.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Control).Rnd.All();
            // Unlike the two loops above, the R&D side here applies the same Lpp filter again
            // rather than All, so LPP is the only protocol in both views.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // One LTE cell: SISO in both directions, no noise, downlink at -85 dBm. Later steps
            // read this array, so it must be assigned first.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Physical cell ID 0 matches the single cell index 0 set up in the test plan
                    // editor.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Deployment Option1 with EPS fallback disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option1,
                EpsFallBack = false,
            };

            // One sub-test containing one time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step reuses Settings.CellSettings through Enumerable.Cast, which
                    // throws InvalidCastException when enumerated if an element is not a
                    // TimeStepCellSettings; any new cell settings type placed in the array must
                    // convert to it.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The single time step ends after 60 s.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // SIMless mode goes together with the mandatory emergency call enabled further down.
            Settings.IsSimless = true;
            // The zero latitude, longitude and altitude here only fill the container;
            // ReferenceLocation is reassigned from scenario 0's default reference position after
            // both scenarios are inserted.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)), // is overriden by scenario config
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.DegreeDecimalMinuteSecond
            };

            // Scenario 1 is built on the object returned by CreateWriteableCopy, not on the static
            // GnssTestScenario member, and is cast to IGnssTestScenario to reach its satellite
            // collection.
            VelreFen.Contest.Technologies.Lbs.IGnssTestScenario gpstestScenario1 = (VelreFen.Contest.Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            VelreFen.Contest.Technologies.Lbs.SatelliteCollection satelliteCollectionScen1 = gpstestScenario1.SatellitesCollection;
            // All satellites are deactivated first; afterwards IsSimulated is set only for GPS
            // vehicles 1, 4, 11, 17, 19, 20, 23 and 28, eight in total.
            satelliteCollectionScen1.DeactivateAllSatellites();
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_1_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 1);
            // Every enabled vehicle gets the same -130.0 power; changing the level means editing
            // each SetSatellitePower call, since there is no shared constant.
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_1_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_1_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_4_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 4);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_4_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_4_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_11_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 11);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_11_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_11_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_17_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 17);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_17_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_17_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_19_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 19);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_19_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_19_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_20_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 20);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_20_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_20_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_23_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 23);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_23_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_23_Scen1].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_28_Scen1 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 28);
            satelliteCollectionScen1.SetSatellitePower(gpsSpaceVehicleId_28_Scen1, new PowerLog(-130.0));
            satelliteCollectionScen1[gpsSpaceVehicleId_28_Scen1].IsSimulated = true;
            // Scenario 1 goes into GnssSettings at index 0; the later GetTestScenario(0) call
            // reads this position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gpstestScenario1);
            // Scenario 2 follows the same steps with GPS vehicles 1, 7, 8, 15, 17, 26, 27 and 28;
            // vehicles 1, 17 and 28 appear in both scenarios.
            VelreFen.Contest.Technologies.Lbs.IGnssTestScenario gpstestScenario2 = (VelreFen.Contest.Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            VelreFen.Contest.Technologies.Lbs.SatelliteCollection satelliteCollectionScen2 = gpstestScenario2.SatellitesCollection;
            satelliteCollectionScen2.DeactivateAllSatellites();
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_1_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 1);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_1_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_1_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_7_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 7);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_7_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_7_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_8_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 8);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_8_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_8_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_15_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 15);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_15_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_15_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_17_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 17);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_17_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_17_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_26_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 26);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_26_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_26_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_27_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 27);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_27_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_27_Scen2].IsSimulated = true;
            VelreFen.Contest.Technologies.Lbs.SpaceVehicleId gpsSpaceVehicleId_28_Scen2 = new VelreFen.Contest.Technologies.Lbs.SpaceVehicleId(VelreFen.Contest.Technologies.Lbs.GnssStandard.Gps, 28);
            satelliteCollectionScen2.SetSatellitePower(gpsSpaceVehicleId_28_Scen2, new PowerLog(-130.0));
            satelliteCollectionScen2[gpsSpaceVehicleId_28_Scen2].IsSimulated = true;
            // Scenario 2 goes in at index 1, the index made active below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gpstestScenario2);
            // The emergency call is both enabled and mandatory, matching TestType EmergencyCall
            // set a few lines further down.
            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;
            // ActiveScenario must be set before GetActiveScenario is called, because the start
            // time and time of day below are taken from the scenario that call returns.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            VelreFen.Contest.Technologies.Lbs.IGnssTestScenario gpstestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.EmergencyCall;
            // ScenarioDateTime is the active scenario's nominal start time.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gpstestScenario.NominalStartTime;
            // GPS time of week in seconds modulo 86400 (seconds per day) gives the time of day;
            // for example 216000 s % 86400 = 43200 s, so TimeOfDay becomes 12:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gpstestScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            // The scenario start is placed at instrument system time 0.0.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from scenario index 0 even though index 1 is active,
            // replacing the zero location set when the container was created.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allowed time-of-day offset is 1800 ms and the time jump 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The LPP QoS request asks for horizontal accuracy 10 and a 20 s response time; the
            // pass limits below allow 20.3 s and 31.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.OriginalNist;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ShortSession;
            // Single-shot reporting, paired with NumberOfIterations = 1 in the limits.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off here while the limits container below still lists two sigma
            // entries.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude range is 0 m to 500 m.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Random location offsets may reach 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // Selects the Gnss3GppTestCase value Rs4ATestCaseForFireFighter.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Rs4ATestCaseForFireFighter;
            // Pass limits: response time 20.3 s, horizontal accuracy 31.3 m, no residual bounds
            // with a minimum residual count of 0, two Sigma1 entries and one iteration. The
            // property name LbsbsLimitsSettings is used as declared.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<VelreFen.Contest.Technologies.Lbs.SigmaXitem>()
                {
                    new VelreFen.Contest.Technologies.Lbs.SigmaXitem(XSigma.Sigma1, 50, 67),
                    new VelreFen.Contest.Technologies.Lbs.SigmaXitem(XSigma.Sigma1, 100, 95),
                },
                NumberOfIterations = 1,
            };
            // Runs last, after every LbsSettings value above is assigned; moving any assignment
            // below this call changes what the helper sees.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
