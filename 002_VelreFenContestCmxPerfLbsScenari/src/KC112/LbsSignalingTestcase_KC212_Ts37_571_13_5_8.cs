/*
 * Defines one positioning test case that runs over a two-cell EN-DC setup: one LTE anchor cell and
 * one NR cell restricted to FR2 bands. The constructor fixes the test metadata, and
 * ConfigureTestplanEditor declares the cells and the parameter loops the user can pick from.
 * InitializeSettings fills base.Settings in order: cells, network, one subtest, LBS transport, two
 * edited GNSS satellite scenarios, measurement and quality-of-service values, and pass/fail
 * limits. The subtest's time step reuses the cell array. The measurement start time is read from
 * whichever scenario is made active.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Test Case 13.5-8 - A-GPS & A-GAL Multi Path EN-DC Fr2 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_8 : LbsGnssSignalingTestcaseBase      
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_8()
        {
            // The same GUID serves as the TestcaseId and as the key for the release visibility
            // lookup, so changing it changes both.
            var testMetadataId = new Guid("E9A94EB2-2EA5-483E-91B2-07FBC044E245");
            // SemVersion.Parse with SemVersionStyles.Strict throws when the build's version string
            // is not strict semantic versioning, so constructing the test case fails rather than
            // carrying a bad version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-8",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testMetadataId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testMetadataId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// The setter is public, so code outside this class can replace the metadata built in the
        /// constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any editor setup, so a null configurator leaves nothing
            // half-configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Create Scenario Object 
            var testplanEditor = configurator.SetupCellScenario(2);

            // Configure LTE & NR Cell SA and CA / EN-DC filter
            var endcConfigurator = testplanEditor.SetupEnDc(1, 1);
            // Cell index 0 is the LTE cell and index 1 is the NR cell, within the two-cell
            // scenario and the one-LTE/one-NR EN-DC set up just above.
            endcConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values listed in EnumValuesFr2. The explicit NrBand.None
            // check keeps None out even if that list contains it.
            endcConfigurator.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // RnD Settings
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The R&D options are added only when the product info provider reports R&D
                // availability. They target the same cell indices 0 and 1 as the regular setup.
                endcConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                endcConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Loop and Filter configuration

            //Environmental condition      
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // 4ToD Methods
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Realtime4ToDGps || x == GnssPositioningMethod.Realtime4ToDGpsGal).Rnd.All();

            // SI Protocol Type for 4ToD
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp4ToDNavigationModel).Rnd.Filter(x=>x==SignalingProtocolType.Lpp4ToDNavigationModel);
        }


        /// <summary>
        /// Order matters here. CellSettings must exist before the subtest casts them. Both
        /// scenarios must be inserted before ActiveScenario is set and read back. ReferenceLocation
        /// set in the LBS initializer is later overwritten from scenario 0. The method ends by
        /// passing LbsSettings to the default-container initializer.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The array lists LTE first and NR second, the same order as cells 0 and 1 in
            // ConfigureTestplanEditor.
            base.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions and no noise.
                    // DoubleExtensions.dBm(85) is negated to give a downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                }
            };

            // Deployment Option3 is the EN-DC architecture with LTE as anchor, matching the cell
            // pair above. EPS fallback is off.
            base.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false

            };

            // Only one subtest exists, so index 0 below is the only slot to fill.
            base.Settings.SubTests = new SubTestContainer[1];

            base.Settings.SubTests[0] = new SubTestContainer
            {
                TimeSteps = new[]
                {
                    new TimeStepSettings()
                    {
                        // Cast<TimeStepCellSettings>() needs every cell settings object to convert
                        // to TimeStepCellSettings. Otherwise ToArray throws InvalidCastException
                        // when it enumerates them.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = base.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            };

            //Defines Components for LPP-Processor
            base.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Configure Scenario1
            var ScenarioL = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            // The edits below act on a writable copy of the library scenario. The copy only takes
            // effect once it is inserted at index 0.
            var Satellites = ScenarioL.SatellitesCollection;

            // Standard satellite configuration: 
            // Deactivate all satellites
            Satellites.DeactivateAllSatellites();

            // Setup all
            // GPS SV ID 20
            var sVIdGnss20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite first gets its direct-signal power, then is marked as simulated.
            // After DeactivateAllSatellites, only satellites set up this way take part. GPS direct
            // power is -128.5.
            Satellites.SetSatellitePower(sVIdGnss20, new PowerLog(-128.5));
            Satellites[sVIdGnss20].IsSimulated = true;

            // GPS SV ID 28
            var sVIdGnss28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            Satellites.SetSatellitePower(sVIdGnss28, new PowerLog(-128.5));
            Satellites[sVIdGnss28].IsSimulated = true;
            // In the multipath GPS satellites, the reflected path is at -134.7, which is 6.2 dB
            // below the -128.5 direct signal.
            Satellites[sVIdGnss28].MultipathEnabled = true;
            Satellites[sVIdGnss28].MultipathPower = new PowerLog(-134.7);
            // The time shift of 0.5 and the Doppler shift of -0.1 Hz are the same for every
            // multipath satellite in both scenarios.
            Satellites[sVIdGnss28].MultipathTimeShift = 0.5;
            Satellites[sVIdGnss28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GPS SV ID 32
            var sVIdGnss32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            // GPS 32 repeats the GPS 28 settings, so two of the three GPS satellites carry
            // multipath.
            Satellites.SetSatellitePower(sVIdGnss32, new PowerLog(-128.5));
            Satellites[sVIdGnss32].IsSimulated = true;
            Satellites[sVIdGnss32].MultipathEnabled = true;
            Satellites[sVIdGnss32].MultipathPower = new PowerLog(-134.7);
            Satellites[sVIdGnss32].MultipathTimeShift = 0.5;
            Satellites[sVIdGnss32].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo SV ID 5
            var sVIdGal5 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            // Galileo direct power is -127, which is 1.5 dB above the GPS direct power.
            Satellites.SetSatellitePower(sVIdGal5, new PowerLog(-127));
            Satellites[sVIdGal5].IsSimulated = true;

            // Galileo SV ID 11
            var sVIdGal11 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            Satellites.SetSatellitePower(sVIdGal11, new PowerLog(-127));
            Satellites[sVIdGal11].IsSimulated = true;
            // The Galileo reflected path is at -131.7, which is 4.7 dB below the -127 direct
            // signal. The smaller gap than GPS's 6.2 dB is deliberate data, not a copy slip.
            Satellites[sVIdGal11].MultipathEnabled = true;
            Satellites[sVIdGal11].MultipathPower = new PowerLog(-131.7);
            Satellites[sVIdGal11].MultipathTimeShift = 0.5;
            Satellites[sVIdGal11].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo SV ID 18
            var sVIdGal18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            Satellites.SetSatellitePower(sVIdGal18, new PowerLog(-127));
            Satellites[sVIdGal18].IsSimulated = true;
            Satellites[sVIdGal18].MultipathEnabled = true;
            Satellites[sVIdGal18].MultipathPower = new PowerLog(-131.7);
            Satellites[sVIdGal18].MultipathTimeShift = 0.5;
            Satellites[sVIdGal18].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Insert configured scenario at index 0, overwriting an existing scenario from the LBS library
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, ScenarioL);

            // Insert Scenario2
            var ScenarioH = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            // The second scenario follows the same pattern as the first: three GPS and three
            // Galileo satellites, two of each with multipath, at the same power levels.
            var SatellitesH = ScenarioH.SatellitesCollection;

            // Standard satellite configuration: 
            // Deactivate all satellites
            SatellitesH.DeactivateAllSatellites();

            // Setup all
            // GPS SV ID 1
            var sVIdGnssH1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // GPS 1 is the only GPS satellite in this scenario without multipath, like GPS 20 in
            // the first scenario.
            SatellitesH.SetSatellitePower(sVIdGnssH1, new PowerLog(-128.5));
            SatellitesH[sVIdGnssH1].IsSimulated = true;

            // GPS SV ID 8
            var sVIdGnssH8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            SatellitesH.SetSatellitePower(sVIdGnssH8, new PowerLog(-128.5));
            SatellitesH[sVIdGnssH8].IsSimulated = true;
            SatellitesH[sVIdGnssH8].MultipathEnabled = true;
            SatellitesH[sVIdGnssH8].MultipathPower = new PowerLog(-134.7);
            SatellitesH[sVIdGnssH8].MultipathTimeShift = 0.5;
            SatellitesH[sVIdGnssH8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GPS SV ID 26
            var sVIdGnssH26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            SatellitesH.SetSatellitePower(sVIdGnssH26, new PowerLog(-128.5));
            SatellitesH[sVIdGnssH26].IsSimulated = true;
            SatellitesH[sVIdGnssH26].MultipathEnabled = true;
            SatellitesH[sVIdGnssH26].MultipathPower = new PowerLog(-134.7);
            SatellitesH[sVIdGnssH26].MultipathTimeShift = 0.5;
            SatellitesH[sVIdGnssH26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo SV ID 15
            var sVIdGalH15 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            // Galileo 15 is the only Galileo satellite here without multipath, like Galileo 5 in
            // the first scenario.
            SatellitesH.SetSatellitePower(sVIdGalH15, new PowerLog(-127));
            SatellitesH[sVIdGalH15].IsSimulated = true;

            // Galileo SV ID 26
            var sVIdGalH26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            SatellitesH.SetSatellitePower(sVIdGalH26, new PowerLog(-127));
            SatellitesH[sVIdGalH26].IsSimulated = true;
            SatellitesH[sVIdGalH26].MultipathEnabled = true;
            SatellitesH[sVIdGalH26].MultipathPower = new PowerLog(-131.7);
            SatellitesH[sVIdGalH26].MultipathTimeShift = 0.5;
            SatellitesH[sVIdGalH26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo SV ID 30
            var sVIdGalH30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            SatellitesH.SetSatellitePower(sVIdGalH30, new PowerLog(-127));
            SatellitesH[sVIdGalH30].IsSimulated = true;
            SatellitesH[sVIdGalH30].MultipathEnabled = true;
            SatellitesH[sVIdGalH30].MultipathPower = new PowerLog(-131.7);
            SatellitesH[sVIdGalH30].MultipathTimeShift = 0.5;
            SatellitesH[sVIdGalH30].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Insert configured scenario at index 1, overwriting an existing scenario from the LBS library
            base.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, ScenarioH);

            // Define active scenario
            base.Settings.LbsSettings.GnssSettings.ActiveScenario = 1; //--> Begins at Index 0

            //Define Scenario for Test Params
            var ScenParams = base.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Enabling the test with type Multipath is what puts the multipath settings on the
            // satellites above into use.
            base.Settings.LbsSettings.GnssSettings.TestEnable = true;
            base.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Multipath;

            // Test settings
            base.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = ScenParams.NominalStartTime;
            // The time of day is the GPS time-of-week modulo one day. For example, 190800 s gives
            // 190800 − 172800 = 18000 s, which is 05:00:00. ScenParams is the active scenario at
            // index 1, so both times come from the second scenario.
            base.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(ScenParams.NominalStartTime.GpsTimeOfWeek % 86400);
            // A value of 0 sets the tester's system time at scenario start to zero.
            base.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;
            // This replaces the (0, 0, 0) location set in the LBS initializer. It reads scenario
            // index 0, not the active scenario 1 that supplied the times above.
            base.Settings.LbsSettings.ReferenceLocation = base.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Quality of Service Settings
            //4ToD settings
            base.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // 2 * 60 gives a 4ToD time jump of 120 seconds. The maximum 4ToD offset just above is
            // 1.8 s.
            base.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(2 * 60);

            //Horizontal accuracy
            base.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            //Response time
            base.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Others
            base.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;

            //Send ETC Reset
            base.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.TwiceDuringGeolocation;

            // The location is requested once per geolocation rather than repeatedly.
            base.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is off, yet the limits container still defines two Sigma1
            // horizontal-accuracy entries. Only the direct limits of 20.3 s response time and
            // 101.3 m horizontal accuracy are set next to them.
            base.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;         

            // Sea-level bounds run from 0 m to 500 m, so any generated location's altitude falls
            // in that 500 m band.
            base.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0d);
            base.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500d);
            // Random locations may be placed up to 3000 m from the reference position taken from
            // scenario 0.
            base.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000d);
            // Corresponding 3GPP conformance identifier
            base.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1_6_3_LocationServerAssistanceTransferType_B;

            //Limits Settings
            base.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = default,
                MinimumResidual = default,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95),
                },
                NumberOfIterations = 0,
            };

            //Initialize the Default values for GNSS modules
            VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(base.Settings.LbsSettings);
        }
    }
}
