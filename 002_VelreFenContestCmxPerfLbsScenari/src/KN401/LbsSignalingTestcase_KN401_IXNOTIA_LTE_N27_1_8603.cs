/*
 * Defines one test case that pairs an LTE cell restricted to band Fdd66 with an NR cell restricted
 * to band N5 in an EN-DC cell scenario, and runs a GNSS positioning measurement in which several
 * GPS satellites also carry a multipath copy of their signal. The constructor fills Metadata.
 * ConfigureTestplanEditor narrows the bands, bandwidths and enum values a test plan may choose.
 * InitializeSettings builds this.Settings in order: cells, network, one sub-test, two GNSS
 * scenarios with the second made active, measurement parameters and limits. It ends by passing
 * LbsSettings to LbsContainerGnssSupport, so anything that call reads must be set before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// Sealed, so no other test case can derive from it. The base class
    /// LbsGnssSignalingTestcaseBase supplies Settings and calls the overrides below.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8603 : LbsGnssSignalingTestcaseBase
    {
        #region Constructor

        /// <summary>
        /// Builds the metadata once per instance. TestcaseVersion is parsed with the Strict style,
        /// so a build version string that is not strict semantic versioning makes this constructor
        /// throw.
        /// </summary>
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8603()
        {
            // The GUID is parsed once and reused for both TestcaseId and the IsInRelease check, so
            // the two always agree.
            Guid currentGuid = System.Guid.Parse( "914BD930-1655-4F48-8FA1-4910C6519D81" );
            Metadata = new Scenario.TestcaseDetails.TestMetadata
            {
                // metadata information as displayed in user interface
                TestcaseNumber = "LTE-N27-1-8603",
                TestcaseVersion = Semver.SemVersion.Parse( GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict ),
                TestcaseDescription = @"37.571-1-Sec 7 Multi-Path scenario - LTE Band 66 Control Plane & 5G Band n5",

                TestcaseId = currentGuid,
                RadioAccessTechnologies = "Lte,Nr",

                // product information
                RsProductInformation = Products.KN401,
                SpecificationData = Specification.Specifications.IXNOTIA_10776,

                IsVisible = ReleaseDefinition.IsInRelease( currentGuid ),
                RuntimeInfo = new TestcaseDetails.RuntimeInfo( TimeSpan.FromMinutes( 40 ), TimeSpan.FromMinutes( 5 ) ),
                IsVisibleWhenLicenseMissing = false
            };
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// An auto-property with a public setter that overrides the base member. The constructor
        /// sets it, but callers may replace it afterwards.
        /// </summary>
        public override Interfaces.TestcaseInformation.ITestMetadata Metadata
        {
            get;
            set;
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Fails fast with ArgumentNullException before any configurator call, so a null argument
        /// never leaves a half-configured editor.
        /// </summary>
        public override void ConfigureTestplanEditor( ITestplanEditorConfigurator configurator )
        {
            // Check parameter
            if( configurator is null )
            { throw new ArgumentNullException( nameof(configurator), "configurator is null in ConfigureTestplanEditor" ); }

            // Creates two cells. The indices 0 and 1 used with SetupLteCell and SetupNrCell below
            // must stay inside this count of 2.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The LTE cell takes its bandwidths per band from LteBandwidthPerCellProvider, and the
            // filter leaves Fdd66 as the only selectable band.
            cellScenario.SetupLteCell( 0 )
                .SetBandwidthPerBand( new LteBandwidthPerCellProvider() )
                .FilterBands( x => x == LteBand.Fdd66 );

            // The NR cell is pinned to 5 MHz both as its bandwidth and as its preferred or maximum
            // bandwidth, and only band N5 passes the filter.
            cellScenario.SetupNrCell( 1 )
                .SetBandwidth( NrChannelBandwidth.MHz5 )
                .SetPreferredOrMaximumBandwidth( NrChannelBandwidth.MHz5 )
                .FilterBands( x => x == NrBand.N5 );

            // Runs only when R&D availability is reported. It revisits the same cells 0 and 1 to
            // add the Rnd options (all bandwidths, low/mid/high channels) and repeats each band
            // filter, so the R&D choices stay on Fdd66 and N5.
            if( RnDProductsInfoProvider.GetRnDAvailabilityForTestCase() )
            {
                cellScenario.SetupLteCell( 0 )
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                    .FilterBands( x => x == LteBand.Fdd66 );

                cellScenario.SetupNrCell( 1 )
                    .Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                    .FilterBands( x => x == NrBand.N5 );
            }
            // Parameter optimization
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter( x => x == EnvironmentalCondition.Nn )
                        .Rnd
                        .All();

            // Each EnumLoop filters down to exactly one value, so each of these loops offers a
            // single choice. The SignalingProtocolType loop below applies its LppRrc filter a
            // second time on Rnd, where the other loops call All.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter( x => x == GnssPositioningMethod.Ms )
                        .Rnd
                        .All();

            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter( x => x == SignalingProtocolType.LppRrc )
                        .Rnd
                        .Filter( x => x == SignalingProtocolType.LppRrc );
        }



        /// <summary>
        /// Order matters here: CellSettings must be assigned before SubTests, because the time
        /// step's cells are derived from it.
        /// </summary>
        protected override void InitializeSettings()
        {
            // A local alias for this.Settings, so every assignment below writes into the same
            // container the base class uses.
            LbsConformanceContainer testSettings = this.Settings;

            // The array lists LTE first, then NR. Both use SISO in each direction, noise off and a
            // downlink power of -85 dBm.
            testSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, one on the LTE cell and one on the NR
                    // cell.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                 new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
             };

            // Option3 deployment with EPS fallback disabled, which matches the EN-DC cell scenario
            // set up in the editor.
            testSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };


            // One sub-test holding one time step with a 60-second timeout.
            testSettings.SubTests = new SubTestContainer[1]
            {
                new SubTestContainer
                {
                    // Cast<TimeStepCellSettings>() runs lazily while ToArray enumerates, so any
                    // entry in CellSettings that is not a TimeStepCellSettings throws
                    // InvalidCastException here.
                    TimeSteps = new TimeStepSettings[1]
                    {
                        new TimeStepSettings
                        {
                            // tS1 sending meassurement request
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = testSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // ReferenceLocation starts at latitude 0, longitude 0 and height 0. It is overwritten
            // further down with the default reference position of scenario 0.
            testSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.Degrees
            };


            //GnssTestScenario for 7.2.2.4.2.1

            IGnssTestScenario gnnsTestScenario1 = (IGnssTestScenario)VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
                .GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // The edits below go to the object returned by CreateWriteableCopy, and that object is
            // what gets inserted into GnssSettings.
            SatelliteCollection satelliteCollection1 = gnnsTestScenario1.SatellitesCollection;

            // Deactivating everything first means the active set is only the five satellites
            // configured below.
            satelliteCollection1.DeactivateAllSatellites();


            // Each satellite is identified as GPS with an sv number and prn -1, is given -130
            // power, and is then marked IsSimulated. The first scenario uses sv 1, 17, 19, 23 and
            // 28.
            var svId1 = new SpaceVehicleId(GnssStandard.Gps, sv:1, prn:-1);
            satelliteCollection1.SetSatellitePower(svId1, new PowerLog(-130));
            satelliteCollection1[svId1].IsSimulated = true;

            var svId2 = new SpaceVehicleId(GnssStandard.Gps, sv:17, prn:-1);
            satelliteCollection1.SetSatellitePower(svId2, new PowerLog(-130));
            satelliteCollection1[svId2].IsSimulated = true;

            var svId3 = new SpaceVehicleId(GnssStandard.Gps, sv:19, prn:-1);
            satelliteCollection1.SetSatellitePower(svId3, new PowerLog(-130));
            satelliteCollection1[svId3].IsSimulated = true;
            // sv 19, 23 and 28 add a multipath component at -136.2, which is 6.2 below the -130
            // direct signal (-130 - (-136.2) = 6.2). Each also gets a time shift of 0.5 and a
            // Doppler shift of -0.1 Hz.
            satelliteCollection1[svId3].MultipathEnabled = true;
            satelliteCollection1[svId3].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection1[svId3].MultipathTimeShift = 0.5;
            satelliteCollection1[svId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var svId4 = new SpaceVehicleId(GnssStandard.Gps, sv:23, prn:-1);
            satelliteCollection1.SetSatellitePower(svId4, new PowerLog(-130));
            satelliteCollection1[svId4].IsSimulated = true;
            satelliteCollection1[svId4].MultipathEnabled = true;
            satelliteCollection1[svId4].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection1[svId4].MultipathTimeShift = 0.5;
            satelliteCollection1[svId4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var svId5 = new SpaceVehicleId(GnssStandard.Gps, sv:28, prn:-1);
            satelliteCollection1.SetSatellitePower(svId5, new PowerLog(-130));
            satelliteCollection1[svId5].IsSimulated = true;
            satelliteCollection1[svId5].MultipathEnabled = true;
            satelliteCollection1[svId5].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection1[svId5].MultipathTimeShift = 0.5;
            satelliteCollection1[svId5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //load the GnnssTestScenarios to LBS:
            testSettings.LbsSettings.GnssSettings.InsertTestScenario( 0, gnnsTestScenario1 );


            // GnssTestScenario for 7.2.2.4.2.x
            IGnssTestScenario gnnsTestScenario2 = (IGnssTestScenario)VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
                .GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // The second scenario follows the same pattern on its own collection: sv 1 and 7 are
            // plain, and sv 8, 17 and 27 have the same multipath values as above. sv 1 and 17 also
            // appear in scenario 1, but as separate entries.
            SatelliteCollection satelliteCollection2 = gnnsTestScenario2.SatellitesCollection;

            satelliteCollection2.DeactivateAllSatellites();

            var svId6 = new SpaceVehicleId(GnssStandard.Gps, sv:1, prn:-1);
            satelliteCollection2.SetSatellitePower(svId6, new PowerLog(-130));
            satelliteCollection2[svId6].IsSimulated = true;

            var svId7 = new SpaceVehicleId(GnssStandard.Gps, sv:7, prn:-1);
            satelliteCollection2.SetSatellitePower(svId7, new PowerLog(-130));
            satelliteCollection2[svId7].IsSimulated = true;

            var svId8 = new SpaceVehicleId(GnssStandard.Gps, sv:8, prn:-1);
            satelliteCollection2.SetSatellitePower(svId8, new PowerLog(-130));
            satelliteCollection2[svId8].IsSimulated = true;
            satelliteCollection2[svId8].MultipathEnabled = true;
            satelliteCollection2[svId8].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection2[svId8].MultipathTimeShift = 0.5;
            satelliteCollection2[svId8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var svId9 = new SpaceVehicleId(GnssStandard.Gps, sv:17, prn:-1);
            satelliteCollection2.SetSatellitePower(svId9, new PowerLog(-130));
            satelliteCollection2[svId9].IsSimulated = true;
            satelliteCollection2[svId9].MultipathEnabled = true;
            satelliteCollection2[svId9].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection2[svId9].MultipathTimeShift = 0.5;
            satelliteCollection2[svId9].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var svId10 = new SpaceVehicleId(GnssStandard.Gps, sv:27, prn:-1);
            satelliteCollection2.SetSatellitePower(svId10, new PowerLog(-130));
            satelliteCollection2[svId10].IsSimulated = true;
            satelliteCollection2[svId10].MultipathEnabled = true;
            satelliteCollection2[svId10].MultipathPower = new PowerLog( -136.2 );
            satelliteCollection2[svId10].MultipathTimeShift = 0.5;
            satelliteCollection2[svId10].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            // The insert indices 0 and 1 are the numbers that ActiveScenario and
            // GetTestScenario(0) refer to below, so changing an index here changes which scenario
            // those calls select.
            testSettings.LbsSettings.GnssSettings.InsertTestScenario( 1, gnnsTestScenario2 );

            //GnssTestScenario to use
            testSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            //Active GnssTestScenario component
            var scenario = testSettings.LbsSettings.GnssSettings.GetActiveScenario();

            //activate gnss test scenario
            testSettings.LbsSettings.GnssSettings.TestEnable = true;
            // GetActiveScenario is read above only after ActiveScenario is set to 1, so scenario
            // holds the second scenario. Changing that order would take the start time from
            // whichever scenario was active before.
            testSettings.LbsSettings.GnssSettings.TestType = GnssTestType.RxTimingLogNormalFading;

            //Parameters form the active scenario
            testSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Reduces GPS time of week to seconds within the day. Example: 200000 s of week %
            // 86400 = 27200 s, giving a TimeOfDay of 07:33:20.
            testSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            testSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            //Use reference Position from scenario[0]
            testSettings.LbsSettings.ReferenceLocation = testSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            ////// Other parameters from Table A.2.8.1-3- Test parameters
            testSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            //Command: SendTimeJump4ToD
            testSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            //HACC-19 --> see LppaRpKey_1 15 in 3GPP TS 37.571-2 Table A.2.8.1-3
            testSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            //RespT-20 --> see LppaRpKey_1 14 in 3GPP TS 37.571-2 Table A.2.8.1-3
            testSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // No GNSS time assistance is provided, and the ETC reset is sent once per scenario
            // rather than more often.
            testSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.None;

            testSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerScenario;

            //FSPL
            testSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            //use SigmaEvaluation
            testSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The allowed height range is 0 to 500 m, and a random location may be offset up to
            // 3000 m from the reference position.
            testSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            testSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            testSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // Set Conformance Tests to TS 37.571-5-2
            testSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.User_Plane_Test_Cases_Reference_Fixed;

            ////// LBS Range/Norm values form Table 7.1.3.3-3: GNSS reference measurement accuracies
            testSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem( XSigma.X68, 50, 67 ),
                    new SigmaXitem( XSigma.X68, 100, 95 )
                },
                NumberOfIterations = 0
            };

            // Called last so it sees every LbsSettings field set above, including the reference
            // position from scenario 0 while scenario 1 is active. The limits include a
            // response-time limit of 20.3 s, which is 0.3 s over the 20 s QoS response time
            // requested, and a horizontal accuracy of 101.3 m.
            LbsContainerGnssSupport.InitializeDefaultContianer( testSettings.LbsSettings );
        }
        #endregion Methods
    }
}
