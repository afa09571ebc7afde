/*
 * Defines a GNSS positioning signaling test case that runs over an EN-DC setup with one LTE cell
 * and one NR cell, built on LbsGnssSignalingTestcaseBase. The constructor fills in the test
 * metadata. ConfigureTestplanEditor narrows what the test plan editor offers for bands,
 * bandwidths, environmental condition, positioning method and signaling protocol.
 * InitializeSettings writes the cell, network, sub-test, LBS and limit values into the inherited
 * Settings object, including two GNSS scenarios of three GPS and three Galileo satellites each,
 * with the second marked active. Order matters inside InitializeSettings: the cell settings come
 * before the sub-test that reuses them, and both scenarios are inserted before the active one is
 * read.
 */
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.Technologies.Lbs;
using PropertyContainer = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_8_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Apart from the base call, this only assigns Metadata; run settings are written
        /// separately in InitializeSettings and editor choices in ConfigureTestplanEditor.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_8_UPL() : base()
        {
            // The same Guid serves as the TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes the test's identity and its
            // visibility lookup together.
            var metadataTestId = new Guid("E4B47B39-7DC2-4CA1-9328-3AE92B8BC02F");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a bad build version makes construction of this
            // test case fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-8_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Dynamic Range EN-DC Fr1 UPlane",

                TestcaseId = metadataTestId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,

                // Hide Test in Release version
                IsVisible = ReleaseDefinition.IsInRelease(metadataTestId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Override backed by an auto-property; the constructor sets it, and its public setter lets
        /// callers replace it afterwards.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {            
            // Guard that runs before any configurator call; a null configurator raises
            // ArgumentNullException naming the parameter.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            
                        
            // The LTE cell is set up at index 0 and the NR cell at index 1, the same order as the
            // entries of Settings.CellSettings in InitializeSettings.
            var cellScenario1 = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
                            
                            cellScenario1.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

                            // The band filter keeps only bands in NrBandExtensions.EnumValuesFr1
                            // and also drops NrBand.None, so None is excluded even if that list
                            // contains it.
                            cellScenario1.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => Technologies.Nr.NrBandExtensions.EnumValuesFr1.Contains(x) && x != Technologies.Nr.NrBand.None);            
            
                        
            
                        
            // R&D options are added only when the provider reports R&D availability for this test
            // case; otherwise each cell keeps just the bandwidth provider and band filter set
            // above.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {

                cellScenario1.SetupLteCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();

                cellScenario1.SetupNrCell(1).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();

            }
                        
            
                        
            // Only four environmental conditions pass the filter: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>().
                Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).
                Rnd.All();
                            
            
                        
            // Of the positioning methods, only Autonomous and MsAssisted pass the filter.
            configurator.EnumLoop<GnssPositioningMethod>().
                Filter(x => x == GnssPositioningMethod.Autonomous || x == GnssPositioningMethod.MsAssisted).
                Rnd.All();
                            
            
                        
            // The filter is applied both to the normal selection and to the R&D selection, so only
            // LPP and RRC with LPP are offered in either case.
            configurator.EnumLoop<SignalingProtocolType>().
                Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcLpp).
                Rnd.
                Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcLpp)
                ;
                            
            
        }                        

        protected override void InitializeSettings()
        {                        
                        
            // Must be assigned before Settings.SubTests, whose time step copies this array. The
            // LTE entry comes first and the NR entry second; both use SISO in each direction, no
            // noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,

                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    
                    
                    
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,

                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                    
                    
                    
                }
            };
                        
            
                        
            // Option3 is the deployment set for this EN-DC cell scenario, with EPS fallback
            // disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
                            {
                                DeploymentOption = NetworkArchitectureDeployment.Option3,
                                EpsFallBack = false
                            };
                            
            
            // A single sub-test holding a single time step.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {                    
                    
                    
                    // Cells reuses the objects already in Settings.CellSettings. Cast throws
                    // InvalidCastException during ToArray if either cell settings object is not a
                    // TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            
                            Timeout = TimeSpan.FromSeconds(60),
                            
                            
                            
                            Cells = Settings.CellSettings.Cast<PropertyContainer.TimeStepCellSettings>().ToArray(),
                        },
                    },
                }
            };
            
            
            // ReferenceLocation starts as a location built from three zeros and is replaced
            // further down by the default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.RrcAndLppXml,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // If the copy is not an IGnssTestScenario, the as cast yields null and the next line
            // throws NullReferenceException.
            var scenario1 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy() as IGnssTestScenario;
            

            var satellitesScenario1 = scenario1.SatellitesCollection;
            // All satellites are switched off first, so within this method only the six enabled
            // below are simulated in this scenario.
            satellitesScenario1.DeactivateAllSatellites();
                        
            // For GPS, satellite 20 is set to -128.2 and satellites 28 and 32 to -146, which is
            // 17.8 lower; each satellite is given its power and then marked as simulated.
            var sat1 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 20, -1);
            satellitesScenario1.SetSatellitePower(sat1, new PowerLog(-128.2));
            satellitesScenario1[sat1].IsSimulated = true;
            

            var sat2 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 28, -1);
            satellitesScenario1.SetSatellitePower(sat2, new PowerLog(-146));
            satellitesScenario1[sat2].IsSimulated = true;
            

            var sat3 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 32, -1);
            satellitesScenario1.SetSatellitePower(sat3, new PowerLog(-146));
            satellitesScenario1[sat3].IsSimulated = true;
            

            // For Galileo, satellite 5 is set to -126.7 and satellites 11 and 18 to -146, which is
            // 19.3 lower.
            var sat4 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 5, -1);
            satellitesScenario1.SetSatellitePower(sat4, new PowerLog(-126.7));
            satellitesScenario1[sat4].IsSimulated = true;
            

            var sat5 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 11, -1);
            satellitesScenario1.SetSatellitePower(sat5, new PowerLog(-146));
            satellitesScenario1[sat5].IsSimulated = true;
            

            var sat6 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 18, -1);
            satellitesScenario1.SetSatellitePower(sat6, new PowerLog(-146));
            satellitesScenario1[sat6].IsSimulated = true;
            

            // The first scenario goes to index 0; GetTestScenario(0) reads it back later for the
            // reference location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);


            // Built like the first scenario but from its own predefined source, with GPS 1, 8, 26
            // and Galileo 15, 26, 30 at the same power levels.
            var scenario2 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy() as IGnssTestScenario;
            

            var satellitesScenario2 = scenario2.SatellitesCollection;
            satellitesScenario2.DeactivateAllSatellites();
                        
            var sat7 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 1, -1);
            satellitesScenario2.SetSatellitePower(sat7, new PowerLog(-128.2));
            satellitesScenario2[sat7].IsSimulated = true;
            

            var sat8 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 8, -1);
            satellitesScenario2.SetSatellitePower(sat8, new PowerLog(-146));
            satellitesScenario2[sat8].IsSimulated = true;
            

            var sat9 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 26, -1);
            satellitesScenario2.SetSatellitePower(sat9, new PowerLog(-146));
            satellitesScenario2[sat9].IsSimulated = true;
            

            var sat10 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 15, -1);
            satellitesScenario2.SetSatellitePower(sat10, new PowerLog(-126.7));
            satellitesScenario2[sat10].IsSimulated = true;
            

            var sat11 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 26, -1);
            satellitesScenario2.SetSatellitePower(sat11, new PowerLog(-146));
            satellitesScenario2[sat11].IsSimulated = true;
            

            var sat12 = new SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 30, -1);
            satellitesScenario2.SetSatellitePower(sat12, new PowerLog(-146));
            satellitesScenario2[sat12].IsSimulated = true;
            

            // Inserted at index 1, which the next line makes the active scenario.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);


            // Must follow both inserts. GetActiveScenario is read only after this index is set,
            // and the start date and time of day below come from the scenario it returns.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();


            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SingleScenario;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds. For example, a time of
            // week of 200000 gives 200000 - 2 x 86400 = 27200 seconds, so TimeOfDay is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Overwrites the zero location set in the container above with the default reference
            // position of the scenario at index 0, not the active scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;


            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);


            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);


            // The LPP QoS values set here are a horizontal accuracy of 19 and a response time of
            // 20 seconds; the limits further down allow 20.3 seconds and 101.3 meters.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;


            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);


            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utc;


            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtStart;


            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;


            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;


            // The over-sea-level range runs from 0 to 500 meters, and the random location may be
            // offset by at most 3000 meters from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();


            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();


            


            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Aoa4_Ts37_571_1_Y;


            // Response time and horizontal accuracy are checked against 20.3 seconds and 101.3
            // meters with both of their ThanAnyValuePassesLimit flags false. The residual limits
            // are null with their ThanAnyValuePassesLimit flags true, and the minimum number of
            // residuals is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                ResponseTimeLimitLowerThanAnyValuePassesLimit = false,
                ResponseTimeLimitHigherThanAnyValuePassesLimit = false,

                HorizontalAccuracy = Length.FromMeters(101.3),
                HorizontalAccuracyLowerThanAnyValuePassesLimit = false,
                HorizontalAccuracyHigherThanAnyValuePassesLimit = false,

                MinimumNumberOfResiduals = 0,                
                MaximumResidual = null,
                MinimumResidual = null,
                MinimumResidualLowerThanAnyValuePassesLimit = true,
                MaximumResidualHigherThanAnyValuePassesLimit = true,

                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SIGMA_68, 50, 67),
                    new SigmaXitem(XSigma.SIGMA_68, 100, 95)
                },

                NumberOfIterations = 0,
            };            

            // Called last, after every LbsSettings value above has been assigned, and given that
            // same LbsSettings object.
            PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

            }
        }
}
