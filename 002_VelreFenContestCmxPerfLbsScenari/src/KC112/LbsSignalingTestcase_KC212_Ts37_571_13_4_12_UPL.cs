/*
 * Defines one location-based-service signaling test case with one LTE cell and one NR cell. Its
 * description string reads "A-GPS & AGAL & AGLO Dynamic Range EN-DC Fr2 UPlane". The constructor
 * fills Metadata. ConfigureTestplanEditor declares the two-cell EN-DC layout and the parameter
 * loops the test plan editor offers. InitializeSettings fills the inherited Settings with cell,
 * network, sub-test, GNSS scenario, measurement and limit values, then passes the LBS container to
 * LbsContainerGnssSupport. Within InitializeSettings, the active scenario must be chosen before
 * its start time is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

using LbsConformanceContainer = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.LbsConformanceContainer;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;
using Semver;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// LbsSignalingTestcase_KC212_Ts37_571_13_4_12_UPL test case class
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_12_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_12_UPL()
        {
            // This GUID is both the test case identity and the key ReleaseDefinition.IsInRelease
            // uses to set IsVisible, so changing it affects both.
            var testCaseId = new Guid("D9DA3F83-1CED-4E42-905C-7C9A171FA415");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, which makes construction fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned once by the constructor, but the setter stays public to satisfy the override.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with a message that names this method, before any editor configuration
            // happens.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells in an EN-DC pairing: index 0 becomes the LTE cell and index 1 the NR cell,
            // matching the order of the CellSettings array built in InitializeSettings.
            var cellScenario = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cellScenario.SetupLteCell(cellIndex: 0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps a band only if it is in EnumValuesFr2 and is not NrBand.None,
            // so None is excluded even if that list contains it.
            cellScenario.SetupNrCell(cellIndex: 1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Add additional LTE and NR cell bandwidth combinations for R&D products
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when GetRnDAvailabilityForTestCase returns true, and then widens both
                // cells to all bandwidths with low, mid and high channel types.
                cellScenario.SetupLteCell(cellIndex: 0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(cellIndex: 1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The main loop offers four environmental conditions: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Restricts the positioning method loop to Agps and GpsOnly.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => ((x == GnssPositioningMethod.Agps) || (x == GnssPositioningMethod.GpsOnly))).Rnd.All();
            // The same LPP-or-NAS predicate is applied to both the main loop and its Rnd view, so
            // neither offers any other protocol.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => ((x == SignalingProtocolType.LPP) || (x == SignalingProtocolType.NAS))).Rnd.Filter(x => ((x == SignalingProtocolType.LPP) || (x == SignalingProtocolType.NAS)));
        }

        protected override void InitializeSettings()
        {
            // Local alias, so every assignment below writes into the same inherited Settings
            // object.
            var settings = Settings;

            #region Cell Settings
            // Element 0 is LTE and element 1 is NR, matching the cell indices used in
            // ConfigureTestplanEditor. Both cells are SISO, have no noise and use -85 dBm downlink
            // power.
            settings.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings()
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.dBm(),
                    },
                    new NrCellSettings()
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.dBm(),
                    }
                };
            #endregion

            // Deployment Option3 with EPS fallback off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // A single sub-test with a single time step and a 60 s timeout. LINQ Cast throws
            // InvalidCastException during ToArray if any cell settings object is not a
            // TimeStepCellSettings.
            settings.SubTests = new SubTestContainer[]
               {
                         new SubTestContainer()
                         {
                             TimeSteps = new []
                             {
                                 new TimeStepSettings()
                                 {
                                     Timeout = TimeSpan.FromSeconds(60.0),
                                     Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                 }
                             }
                         }
               };

            #region LBS Settings
            // ReferenceLocation starts at latitude 0, longitude 0 and 0 m, and is replaced below
            // by the default reference position of the scenario at index 0.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.DegreeReal(), 0.DegreeReal(), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.DecimalDegrees
            };


            // Edits the object returned by CreateWriteableCopy. The explicit cast throws if that
            // object does not implement IGnssTestScenario.
            var profile1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();

            var satsCollection = profile1.SatellitesCollection;
            // Deactivating everything first means that afterwards only the six satellites set
            // below, two each for GPS, Galileo and GLONASS, are simulated. Each system has one
            // strong and one weak satellite; for GPS, SV 20 at -128.2 dBm and SV 32 at -146.0 dBm
            // differ by 17.8 dB.
            satsCollection.DeactivateAllSatellites();

            //Satellite to be simulated.
            var sv0 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satsCollection.SetSatellitePower(sv0, -128.2.dBmAbsolute());
            satsCollection[sv0].IsSimulated = true;
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satsCollection.SetSatellitePower(sv1, -146.0.dBmAbsolute());
            satsCollection[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satsCollection.SetSatellitePower(sv2, -126.7.dBmAbsolute());
            satsCollection[sv2].IsSimulated = true;
            var sv3 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satsCollection.SetSatellitePower(sv3, -146.0.dBmAbsolute());
            satsCollection[sv3].IsSimulated = true;
            var sv4 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satsCollection.SetSatellitePower(sv4, -130.7.dBmAbsolute());
            satsCollection[sv4].IsSimulated = true;
            var sv5 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satsCollection.SetSatellitePower(sv5, -146.0.dBmAbsolute());
            satsCollection[sv5].IsSimulated = true;

            // The first scenario goes to index 0, which later supplies the reference location.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, profile1);

            // Same pattern as the first scenario, but here both Galileo satellites are at -146.0
            // dBm, so only GPS and GLONASS get a stronger satellite.
            var profile2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();

            var satsCollection2 = profile2.SatellitesCollection;
            satsCollection2.DeactivateAllSatellites();

            //Satellite to be simulated.
            var sv6 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satsCollection2.SetSatellitePower(sv6, -128.2.dBmAbsolute());
            satsCollection2[sv6].IsSimulated = true;
            var sv7 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satsCollection2.SetSatellitePower(sv7, -146.0.dBmAbsolute());
            satsCollection2[sv7].IsSimulated = true;
            var sv8 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satsCollection2.SetSatellitePower(sv8, -146.0.dBmAbsolute());
            satsCollection2[sv8].IsSimulated = true;
            var sv9 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satsCollection2.SetSatellitePower(sv9, -146.0.dBmAbsolute());
            satsCollection2[sv9].IsSimulated = true;
            var sv10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satsCollection2.SetSatellitePower(sv10, -130.7.dBmAbsolute());
            satsCollection2[sv10].IsSimulated = true;
            var sv11 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satsCollection2.SetSatellitePower(sv11, -146.0.dBmAbsolute());
            satsCollection2[sv11].IsSimulated = true;

            // The second scenario goes to index 1.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, profile2);
            // default option after insert operation
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read after ActiveScenario is set to 1, so currentScenario is the second scenario.
            // Moving this call above that assignment would pick up a different scenario's start
            // time.
            var currentScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            // Simulation TestType [Either TestScenario or Trickle Feed or Random]
            settings.LbsSettings.GnssSettings.TestEnable = true;
            // TestEnable and TestType together select scenario playback rather than trickle feed
            // or random mode.
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestScenario;

            // Simulated Test Scenario Reference Position, 
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
            // The modulo turns seconds of the GPS week into seconds of the day. For example, a
            // time of week of 100000 s gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Sets the scenario start to system time 0.
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Taken from the scenario at index 0, not from currentScenario.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            //ETC Parameter
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // 1800 ms and 120 s are the two time-of-day parameters from the ETC group above.
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            //QoS parameter
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // Set to 20 s, which matches the 20.3 s ResponseTimeLimit below only after adding 0.3
            // s.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeAssistance;
            // ETC reset sending is disabled, and reporting is configured as a single shot.
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.DisableEtcReset;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            //Sigma Analysis
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated positions stay between 0 m and 500 m altitude and within 3000 m of the
            // reference position, under FixedPositionDistributionA.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.FixedPositionDistributionA;

            // Residual checks are neutral here: zero minimum residuals and null bounds.
            // NumberOfIterations is 0.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3), // only used by opControl
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                {
                                            new SigmaXitem(XSigma.X50, 50, 67), //only used by server for decision
                                            new SigmaXitem(XSigma.X50, 100, 95), //only used by server for decision
                                },
                NumberOfIterations = 0,
            };

            #endregion //LBS Settings

            // Called last, so it receives LbsSettings with every value above already assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
