/*
 * Defines a GNSS positioning signaling test case that runs over a two-cell EN-DC setup, with an
 * LTE cell at index 0 and an FR1 NR cell at index 1. The constructor fixes the metadata.
 * ConfigureTestplanEditor limits which cells, bands, environmental conditions, positioning methods
 * and protocol types a test plan can loop over. InitializeSettings fills the inherited Settings
 * object with cell powers, an option 3 deployment, one sub-test with one time step, and a GPS
 * scenario with six satellites on L1 and L5. It also sets LPP reporting and measurement values and
 * accuracy limits, then passes the LBS settings to LbsContainerGnssSupport.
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
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case that builds on LbsGnssSignalingTestcaseBase and overrides metadata, test
    /// plan editor setup and settings initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_4 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_4()
        {
            // The same GUID is both TestcaseId and the key for ReleaseDefinition.IsInRelease, so
            // changing it changes the test's identity and its visibility together.
            Guid guid = new Guid("34D66B5D-C1E6-4EDC-852C-A98C50EF15AE");

            // TestcaseVersion is parsed from the build's semantic version with strict style, so a
            // string that isn't a strict semantic version makes Parse throw while the object is
            // being built.
            this.Metadata = new TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.7-4",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Moving scenario and periodic update EN-DC Fr1 CPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }
        
        /// <summary>
        /// Auto-property holding the metadata object that the constructor assigns.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Without this guard the first call on configurator would fail with a less specific
            // NullReferenceException.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // define 2cell EN-DC scenario & setup the cells
            var setupCell = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);
            // Cell indexes 0 and 1 here must match the order of CellSettings in
            // InitializeSettings, where the LTE cell comes first and the NR cell second.
            setupCell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values in EnumValuesFr1 and always drops NrBand.None,
            // even if the FR1 list contains it.
            setupCell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            
            // The extra bandwidths and low, mid and high channel types are enabled for both cells
            // only when R&D availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setupCell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                setupCell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions stay in the loop: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Positioning methods are limited to the MS-assisted and MS-based A-GPS variants.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AgpsMStandalone || x == GnssPositioningMethod.AgpsMBased).Rnd.All();
            // Position is the only protocol type allowed, and it is filtered in both the normal
            // view and the Rnd view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Position).Rnd
                .Filter(x => x == SignalingProtocolType.Position);
        }

        protected override void InitializeSettings()
        {
            // signaling refers to the inherited Settings object, so every assignment below changes
            // the test's settings directly.
            var signaling = this.Settings;
            
            // Both cells are SISO in both directions, have noise off and use -85 dBm downlink
            // power. The array order gives the LTE cell index 0 and the NR cell index 1.
            signaling.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = (-85d.dBm()),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = (-85d.dBm()),
                }
            };
            // Option 3 is the EN-DC deployment that uses an LTE anchor, which matches the LTE plus
            // NR cell pair above.
            signaling.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,           
            };

            // Builds one sub-test with a single 60 s time step.
            signaling.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Cast throws InvalidCastException if any element of CellSettings is not a
                    // TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = signaling.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };
            // This all-zero reference location is replaced later by the default reference position
            // of test scenario 0.
            signaling.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Deg,
            };

            // The scenario starts with every satellite deactivated, and then six GPS vehicles (1,
            // 7, 8, 17, 27, 28) are switched back on one by one.
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest4.CreateWriteableCopy();
            var satCollection = testScenario.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            
            var gpsSv01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each vehicle gets -128.5 and IsSimulated = true, so adding a satellite means
            // repeating both steps with its own id.
            satCollection.SetSatellitePower(gpsSv01, new PowerLog(-128.5));
            satCollection[gpsSv01].IsSimulated = true;
            
            var gpsSv07 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCollection.SetSatellitePower(gpsSv07, new PowerLog(-128.5));
            satCollection[gpsSv07].IsSimulated = true;
            
            var gpsSv08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection.SetSatellitePower(gpsSv08, new PowerLog(-128.5));
            satCollection[gpsSv08].IsSimulated = true;
            
            var gpsSv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection.SetSatellitePower(gpsSv17, new PowerLog(-128.5));
            satCollection[gpsSv17].IsSimulated = true;
            
            var gpsSv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCollection.SetSatellitePower(gpsSv27, new PowerLog(-128.5));
            satCollection[gpsSv27].IsSimulated = true;
            
            var gpsSv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(gpsSv28, new PowerLog(-128.5));
            satCollection[gpsSv28].IsSimulated = true;
            
            // Add test scenario
            signaling.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            signaling.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Get current test scenario
            var currentTestScenario = signaling.LbsSettings.GnssSettings.GetActiveScenario();

            // Settings for GNSS Tests
            signaling.LbsSettings.GnssSettings.TestEnable = true;
            signaling.LbsSettings.GnssSettings.TestType = GnssTestType.OnlineTest;

            // Apply settings for scenario selected
            signaling.LbsSettings.MeasurementSettings.ScenarioDateTime = currentTestScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced to one 86400 s day. For example, a time
            // of week of 200000 s gives 200000 % 86400 = 27200 s, which is 07:33:20.
            signaling.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            signaling.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Replaces the placeholder location set earlier with the default position of the
            // scenario at index 0.
            signaling.LbsSettings.ReferenceLocation = signaling.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // GNSS measurement
            signaling.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            signaling.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            signaling.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            signaling.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            signaling.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.PrTime;
            signaling.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerTestscenario;
            signaling.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving scenario is measured for 900 s. With LPP reports every 2 s and an
            // infinite amount, that span covers 450 reporting intervals.
            signaling.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            // Waits up to 240 s for a fix response.
            signaling.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            signaling.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            // GNSS Minimum offset above sea level for random location
            signaling.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // GNSS Maximum offset above sea level for random location
            signaling.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // GNSS Maximum offset for random location from reference location 
            signaling.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // GNSS Select 3GPP Generic AGNSS Test Case
            signaling.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Agnss6;

            // GNSS multifrequency L1 + L5
            signaling.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // After these two calls the list holds L1 and L5, and that list is stored as the GPS
            // entry of the multi-frequency dictionary.
            signaling.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            signaling.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, signaling.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            signaling.LbsSettings.GnssSettings.IsMultiFrequency = true;
            signaling.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // Limits
            signaling.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma01, 50, 67),
                    new SigmaXitem(XSigma.Sigma01, 100, 95)
                },
                NumberOfIterations = 0,
            };



            // Called last, after all LBS settings are assigned. Only LbsSettings is passed; the
            // limits just assigned live on LbsbsLimitsSettings. They are a 2.5 s response time,
            // 51.3 m horizontal accuracy, no residual bounds and two sigma items.
            LbsContainerGnssSupport.InitializeDefaultContianer(signaling.LbsSettings);
        }
    }
}
