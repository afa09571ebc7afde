/*
 * Defines one location-based signaling test case: the constructor fills its metadata,
 * ConfigureTestplanEditor limits what the test plan editor offers, and InitializeSettings fills
 * the shared Settings object. The editor is given two cells, an LTE cell at index 0 and an FR2 NR
 * cell at index 1, and InitializeSettings lists its cell settings in that same order.
 * InitializeSettings then sets up a single one-step subtest and two GNSS scenarios, each with six
 * GPS satellites at graded power levels. It selects the second scenario as active, fills the
 * measurement settings and pass limits, and finally passes the LBS settings to the default
 * container initialisation.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    /// <summary>
    /// Supplies only its metadata and the two overrides below; everything else comes from the GNSS
    /// signaling base class.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_4_1 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC211_Ts37_571_13_4_1()
        {
            // The same Guid serves as the TestcaseId and as the key for the release visibility
            // lookup, so changing it changes both.
            var testcaseId = new Guid(@"04FD4189-0606-4BC5-807D-AED037CCB0F5");
            Metadata = new TestMetadata
            {
                TestcaseNumber             = @"13.4-1",
                TestcaseVersion            = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription        = @"A-GPS L1 C/A Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId                 = testcaseId,
                RadioAccessTechnologies    = @"Lte,Nr",
                RsProductInformation       = Products.KC211,
                SpecificationData          = Specifications.Ts37_571_1,
                IsVisible                  = ReleaseDefinition.IsInRelease( testcaseId ),
                RuntimeInfo                = new RuntimeInfo( TimeSpan.FromMinutes( 40.0 ), TimeSpan.FromMinutes( 5.0 ) ),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor( ITestplanEditorConfigurator configurator )
        {
            // Fails fast on a null configurator, before any cell or loop setup is attempted.
            if (( configurator == null ) )
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }
        
            //MainCellConfigurator
            var cellEndc = configurator.SetupCellScenario( 2 )
                .SetupEnDc( 1, 1 );

            cellEndc.SetupLteCell( 0 )
                .SetBandwidthPerBand( new LteBandwidthPerCellProvider() );

            cellEndc.SetupNrCell( 1 )
                .SetBandwidthPerBand( new NrBandwidthPerCellProvider() )
                .FilterBands( x => NrBandExtensions.EnumValuesFr2.Contains( x ) && x != NrBand.None );

            var rndFilter = RnDProductsInfoProvider.GetRnDAvailabilityForTestCase();

            // When no R&D availability is reported, the R&D view gets no extra bandwidth or
            // channel options.
            if( rndFilter ) // do not setup filter if we run on universal without any product
            {
                cellEndc.SetupLteCell( 0 ).Rnd
                    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellEndc.SetupNrCell( 1 ).Rnd
                    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }
        
            //ParameterLoops -> Define as many parameter loops as possible
            configurator.EnumLoop<EnvironmentalCondition>().Filter( x=> x == EnvironmentalCondition.Nn || 
                                                                        x == EnvironmentalCondition.Ll || 
                                                                        x == EnvironmentalCondition.Ln || 
                                                                        x == EnvironmentalCondition.Lh).Rnd.All();
            // The environmental loop above allows Nn, Ll, Ln and Lh, and this loop allows UE-based
            // and UE-assisted positioning; each loop then calls All on its R&D branch.
            configurator.EnumLoop<GnssPositioningMethod>().Filter( x=> x == GnssPositioningMethod.Ue_Based || 
                                                                        x == GnssPositioningMethod.Ue_Assisted).Rnd.All();

            // The same filter is applied to both the normal and the R&D branch, so LPP is the only
            // protocol offered in either view.
            configurator.EnumLoop<SignalingProtocolType>().Filter( x => x == SignalingProtocolType.Lpp).Rnd
                .Filter( x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // The order is LTE then NR, matching cell indices 0 and 1 in the editor setup.
            // dBm(85.0) is negated, so each downlink is set to -85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId             = 0,
                    DownlinkAntennaSystem      = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem        = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled               = false,
                    DownlinkPower              = -DoubleExtensions.dBm(85.0)
                },
                new NrCellSettings
                {
                    PhysicalCellId             = 0,
                    DownlinkAntennaSystem      = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem        = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled               = false,
                    DownlinkPower              = -DoubleExtensions.dBm(85.0)
                }
            };

            // Option 3 is the EN-DC deployment, with an LTE anchor and an NR secondary cell, and
            // EPS fallback is disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption           = NetworkArchitectureDeployment.Option3,
                EpsFallBack                = false,
            };

            // One subtest with one 60 s time step. Its Cells array is built by casting the cell
            // settings assigned above, so that assignment must come first. Cast throws
            // InvalidCastException if any entry is not a TimeStepCellSettings.
            Settings.SubTests           = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps    = new TimeStepSettings[] 
                    {   new TimeStepSettings
                        {
                            Timeout                 = TimeSpan.FromSeconds(60.0),
                            Cells                   = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // The origin reference location set here is replaced later by the default reference
            // position of scenario 0.
            Settings.LbsSettings                    = new LbsSettingsContainer()
            {
                ReferenceLocation                = new LocationSpherical( 0.0.Degrees(),  0.0.Degrees(),  0.0.Meters() ),
                SignalingTransport               = SignalingTransportMethod.Direct,
                AngleFormat                      = PositionAngleFormat.FormatDegree
            };

            // A writeable copy of the predefined scenario is taken and edited here, rather than
            // the predefined definition itself.
            var lbsScenarioShortTerm = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy() as IGnssTestScenario;
            SatelliteCollection satCollectionShortTerm = lbsScenarioShortTerm.SatellitesCollection;
            // All satellites are switched off first, so only the six GPS vehicles set below are
            // simulated.
            satCollectionShortTerm.DeactivateAllSatellites();
            var gpsIndex1 = new SpaceVehicleId( GnssStandard.Gps, 1 );
            // Powers step from -128.2 down to -146.0 (three satellites at -146.0), which gives a
            // spread of 17.8 dB between the strongest and the weakest satellite.
            satCollectionShortTerm.SetSatellitePower( gpsIndex1, new PowerLog(  -128.2 ) );
            // Each vehicle is marked as simulated after its power is set, so that it takes part in
            // the scenario.
            satCollectionShortTerm[gpsIndex1].IsSimulated = true;
            var gpsIndex11 = new SpaceVehicleId( GnssStandard.Gps, 11 );
            satCollectionShortTerm.SetSatellitePower( gpsIndex11, new PowerLog(  -134.0 ) );
            satCollectionShortTerm[gpsIndex11].IsSimulated = true;
            var gpsIndex17 = new SpaceVehicleId( GnssStandard.Gps, 17 );
            satCollectionShortTerm.SetSatellitePower( gpsIndex17, new PowerLog(  -140.0 ) );
            satCollectionShortTerm[gpsIndex17].IsSimulated = true;
            var gpsIndex19 = new SpaceVehicleId( GnssStandard.Gps, 19 );
            satCollectionShortTerm.SetSatellitePower( gpsIndex19, new PowerLog(  -146.0 ) );
            satCollectionShortTerm[gpsIndex19].IsSimulated = true;
            var gpsIndex23 = new SpaceVehicleId( GnssStandard.Gps, 23 );
            satCollectionShortTerm.SetSatellitePower( gpsIndex23, new PowerLog(  -146.0 ) );
            satCollectionShortTerm[gpsIndex23].IsSimulated = true;
            var gpsIndex28 = new SpaceVehicleId( GnssStandard.Gps, 28 );
            satCollectionShortTerm.SetSatellitePower( gpsIndex28, new PowerLog(  -146.0 ) );
            satCollectionShortTerm[gpsIndex28].IsSimulated = true;
            // Stored as scenario index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario( 0, lbsScenarioShortTerm );

            // The second scenario uses the same power ladder on vehicles 1, 7, 8, 17, 27 and 28.
            // The b-suffixed variables reuse IDs 1, 17 and 28 for this second collection.
            var lbsScenario2ShortTerm = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy() as IGnssTestScenario;
            SatelliteCollection satCollection = lbsScenario2ShortTerm.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            var gpsIndex1b = new SpaceVehicleId( GnssStandard.Gps, 1 );
            satCollection.SetSatellitePower( gpsIndex1b, new PowerLog(  -128.2 ) );
            satCollection[gpsIndex1b].IsSimulated = true;
            var gpsIndex7 = new SpaceVehicleId( GnssStandard.Gps, 7 );
            satCollection.SetSatellitePower( gpsIndex7, new PowerLog(  -134.0 ) );
            satCollection[gpsIndex7].IsSimulated = true;
            var gpsIndex8 = new SpaceVehicleId( GnssStandard.Gps, 8 );
            satCollection.SetSatellitePower( gpsIndex8, new PowerLog(  -140.0 ) );
            satCollection[gpsIndex8].IsSimulated = true;
            var gpsIndex17b = new SpaceVehicleId( GnssStandard.Gps, 17 );
            satCollection.SetSatellitePower( gpsIndex17b, new PowerLog(  -146.0 ) );
            satCollection[gpsIndex17b].IsSimulated = true;
            var gpsIndex27 = new SpaceVehicleId( GnssStandard.Gps, 27 );
            satCollection.SetSatellitePower( gpsIndex27, new PowerLog(  -146.0 ) );
            satCollection[gpsIndex27].IsSimulated = true;
            var gpsIndex28b = new SpaceVehicleId( GnssStandard.Gps, 28 );
            satCollection.SetSatellitePower( gpsIndex28b, new PowerLog(  -146.0 ) );
            satCollection[gpsIndex28b].IsSimulated = true;

            // Stored as scenario index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario( 1, lbsScenario2ShortTerm );

            // Index 1 selects the second scenario. The scenarios must be inserted before this
            // line, so that GetActiveScenario on the next line returns that scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
                var gnssTestScenario                             = Settings.LbsSettings.GnssSettings.GetActiveScenario();
                Settings.LbsSettings.GnssSettings.TestEnable     = true;
                Settings.LbsSettings.GnssSettings.TestType       = GnssTestType.SingleShot;

                Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
                // The time of day is the GPS time of week taken modulo one day. For example, with
                // 100000 s into the week and a 86400 s day, this gives 13600 s, which is 03:46:40.
                Settings.LbsSettings.MeasurementSettings.TimeOfDay        = TimeSpan.FromSeconds( gnssTestScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds );
                // The start of the scenario is aligned to CMW system time 0.
                Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // The reference location is taken from scenario 0, not from the active scenario 1.
            Settings.LbsSettings.ReferenceLocation       = Settings.LbsSettings.GnssSettings.GetTestScenario( 0 ).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD                = TimeSpan.FromMilliseconds( 1800 );
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD                     = TimeSpan.FromSeconds( 120 );
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie       = 19;
            // The requested response time of 20 s sits 0.3 s below the 20.3 s ResponseTimeLimit
            // set in the limits container further down.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe             = TimeSpan.FromSeconds( 20 );
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType               = GnssTimeAssistanceType.GnssTimeAssistanceBased;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency            = EtcResetSendingFrequencyType.RandomResetPerTimeStepAndPerSvId;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration           = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation               = false;

            // Positions are drawn between 0 m and 500 m above sea level, and up to 3000 m away
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel                        = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel                        = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition   = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp                           = Gnss3GppTestCase.SimOnly4Cn0;

            // A result passes on a response within 20.3 s and a horizontal error within 101.3 m.
            // The residual checks are disabled with a minimum count of 0 and null bounds, and
            // NumberOfIterations is 0.
            Settings.LbsbsLimitsSettings                                              = new LbsLimitsContainer
            {
                ResponseTimeLimit                                = TimeSpan.FromSeconds( 20.3 ),
                HorizontalAccuracy                               = Length.FromMeters( 101.3 ),
                MinimumNumberOfResiduals                         = 0,
                MaximumResidual                                  = null,
                MinimumResidual                                  = null,
                SigmaLimitsHorizontalAccuracy                    = new System.Collections.Generic.List<SigmaXitem>()
                                                                   {
                                                                      new SigmaXitem(XSigma.One, 50, 67),
                                                                      new SigmaXitem(XSigma.One, 100, 95)
                                                                   },
                NumberOfIterations                               = 0
            };

            // This call runs last and receives the fully populated LBS settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }       
    }
}
