/*
 * Defines one GNSS positioning test case that runs over a two-cell LTE and NR EN-DC setup with NR
 * restricted to FR2 bands. The constructor fills the metadata. ConfigureTestplanEditor states
 * which cells, bands, environmental conditions, positioning methods and protocols the test plan
 * editor offers. InitializeSettings builds the default settings in a fixed order: the cells, the
 * network, a subtest whose time step copies those cells, then the LBS part. That LBS part holds
 * two edited scenario copies, with measurement times taken from the active one, the pass/fail
 * limits, and a final call to InitializeDefaultContianer.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_12 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_12()
        {
            // The same Guid is used for TestcaseId and for the ReleaseDefinition.IsInRelease
            // lookup, so the visibility check and the test case identity always refer to the same
            // value.
            var guid = new Guid("BBB581B5-1091-434B-A436-AB3F6F5B336C");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so construction throws if
            // GitVersionInformation.SemVer is not a strict semantic version string.
            this.Metadata = new TestMetadata
            {
            
            	TestcaseNumber = "13.2.2-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            	TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Fine time assistance EN-DC Fr2 CPlane",
            	TestcaseId = guid,
            	RadioAccessTechnologies = "Lte,Nr",
            	RsProductInformation = Products.KC212,
            	SpecificationData = Specifications.Ts37_571_1,
            	IsVisible = ReleaseDefinition.IsInRelease(guid),
            	RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            	IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with the method name in the message, before any configurator call is
            // made.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Declares a two-cell scenario and configures EN-DC on it with SetupEnDc(1, 1); the
            // indices 0 and 1 used below refer to these two cells.
            var cellScenario = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            // Cell 0 is the LTE cell, which matches the first entry of the CellSettings array
            // built in InitializeSettings.
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Cell 1 is the NR cell; its bands are limited to those in EnumValuesFr2, and
            // NrBand.None is excluded explicitly even if it appears in that set.
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when GetRnDAvailabilityForTestCase returns true are all bandwidths and the
            // low/mid/high channel types enabled on the Rnd views of both cells; otherwise the
            // provider-based bandwidth setup above is all that applies.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Keeps four environmental conditions (Nn, Ll, Ln, Lh) and enables all of them on the
            // Rnd view as well.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Keeps only the MsAssisted and MsBased positioning methods, so the loop runs at most
            // twice per condition.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // Lpp is the only protocol left, both in the normal loop and in its Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Order matters: the LTE entry comes first and the NR entry second, matching cells 0
            // and 1. Both use physical cell id 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            this.Settings.CellSettings = new ICellSettingsCommon[]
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

            // Option3 is the network deployment chosen for this EN-DC test, with EPS fallback
            // turned off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Must run after CellSettings is assigned. Cast<TimeStepCellSettings> is enumerated at
            // once by ToArray, so any cell settings object that is not a TimeStepCellSettings
            // throws an InvalidCastException here.
            this.Settings.SubTests = new SubTestContainer[] { 
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[] {
                        new TimeStepSettings                    
                        {
                        // A single time step with a 60 second timeout makes up the only subtest.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                     }
                 }
            };

            // Specific LBS gnss test settings 
            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.WGS84Geocentric
            };

            // Specific LBS gnss test settings : add custom Scenario #0
            IGnssTestScenario cbsEutra2ForScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12).CreateWriteableCopy();

            // Sats and defaultSatId are reused for the second scenario further down.
            SatelliteCollection Sats = cbsEutra2ForScenario2.SatellitesCollection;

            // Clears the writable copy's satellite set before the six satellites below are given
            // power and marked as simulated.
            Sats.DeactivateAllSatellites();

            // Each block sets one satellite to PowerLog(-146) and marks it simulated. Scenario 0
            // uses GPS 20 and 32, Galileo 5 and 18, and Glonass 5 and 20, all with -1 as the third
            // id argument.
            SpaceVehicleId defaultSatId = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            // insert the custom scenario #0
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, cbsEutra2ForScenario2);

            // Specific LBS gnss test settings : add custom Scenario #1
            // gps: 1, 8 galileo: 26, 30 glonass: 10, 20
            IGnssTestScenario cbsEutra3ForScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12).CreateWriteableCopy();

            // The same pattern is applied to a writable copy of the second predefined scenario,
            // which is inserted at index 1.
            Sats = cbsEutra3ForScenario2.SatellitesCollection;

            Sats.DeactivateAllSatellites();

            // GPS 1 and 8, Galileo 26 and 30, and Glonass 10 and 20, all at the same -146 power as
            // scenario 0.
            defaultSatId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            defaultSatId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            Sats.SetSatellitePower(defaultSatId, new PowerLog(-146));
            Sats[defaultSatId].IsSimulated = true;

            // insert the custom scenario #1
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, cbsEutra3ForScenario2);

            // By default set the second scenario as active
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This is read after ActiveScenario is set to 1, so the measurement times below come
            // from the index 1 scenario, not from scenario 0.
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Enable the U2E subtest
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;

            // setting for subtest
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

            // test-case-parameters
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces the GPS time of week to seconds within the day. For example, 176400 s %
            // 86400 = 3600 s, giving a TimeOfDay of 01:00:00.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Zero is the system time at which the scenario starts.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // This setting The default index consideration is 0 will always be taken to set this setting
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Bounds the time-of-day offset to 1800 ms, with a time jump of 120 s set on the next
            // setting.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // These LPP QoS values request a horizontal accuracy of 19 and a 20 s response time.
            // The ResponseTimeLimit of 20.3 s set below sits just above that requested time.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTime;

            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoResetEtc;

            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is kept between 0 and 500 m, and a random location may be up to 3000 m from
            // the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Selects the Gnss3GppTestCase value this test evaluates against.
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A5p2eCandA5p3e;

            // Initialize PASS FAIL when change scenario  
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                new SigmaXitem(XSigma.Sigma95, 50, 67),
                new SigmaXitem(XSigma.Sigma95, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Called last, so it receives an LbsSettings container in which every field above has
            // already been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
