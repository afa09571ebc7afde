/*
 * Defines one location test: A-GPS L1 C/A sensitivity with coarse time assistance, run over an LTE
 * plus NR EN-DC connection with control-plane signaling. The constructor fills the metadata that
 * identifies the test and sets its visibility. ConfigureTestplanEditor declares which cells,
 * bands, environmental conditions, positioning methods and protocols the test plan editor offers.
 * InitializeSettings fills the Settings object in one pass: two cells, the network option, one
 * subtest, two GNSS satellite scenarios with the second made active, the measurement parameters,
 * and the pass limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    /// <summary>
    /// Sealed test case that overrides Metadata, ConfigureTestplanEditor and InitializeSettings
    /// from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1 : LbsGnssSignalingTestcaseBase
    {
        #region Constructors
        public LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1()
        {
            // The same GUID is used as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes both the test's identity and
            // its visibility.
            var id = new Guid("EBF5FB4A-3341-4276-9EF5-6AD8278E2D0B");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a malformed build version fails when the class
            // is constructed. IsVisibleWhenLicenseMissing keeps the test listed even without a
            // license.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.1-1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id), 
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        #endregion // Constructors

        #region Overridden Methods from Base
        /// <summary>
        /// Auto-property that the constructor assigns. The setter stays public because the base
        /// declares it with get and set.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early, before any scenario setup, when no configurator is passed.
            if(configurator == null)
                throw new ArgumentNullException(nameof(configurator),"configurator is null in ConfigureTestplanEditor");       
   
            // The scenario has two cells. Index 0 is set up as LTE and index 1 as NR, the same
            // order as the CellSettings array built in InitializeSettings.
            var endc = configurator.SetupCellScenario(2) //setup EN-DC scenario on CMW
                .SetupEnDc(1, 1);
            endc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps a band only if it is in EnumValuesFr1 and is not NrBand.None.
            // This leaves FR1 bands only for the NR cell.
            endc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands((x) => NrBandExtensions.EnumValuesFr1.Contains(x)&&x!=NrBand.None);
            //filter for modem DUT RnDProduct (Fr1 only)
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())   
            {
                // Runs only when RnD availability is reported. Each cell then gets all bandwidths
                // and low, mid and high channels. Nop ends the fluent chain without changing
                // anything.
                endc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop(); 
                endc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            
            // Offers four environmental conditions: Nn, Ll, Ln and Lh. Rnd.All opens all of them
            // on the RnD path as well.
            configurator.EnumLoop<EnvironmentalCondition>() //loop over the environmental conditions
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)  // define valid test conditions
                .Rnd.All();
            // Only MS-assisted and MS-based GNSS positioning are offered.
            configurator.EnumLoop<GnssPositioningMethod>() //loop over the Ue positioning methods
                .Filter(x=>x==GnssPositioningMethod.MsA|| x==GnssPositioningMethod.MsB)
                .Rnd.All();

            // Both the normal filter and the Rnd filter allow CPlane only, so control-plane
            // signaling is the only protocol on either path.
            configurator.EnumLoop<SignalingProtocolType>() // Loop over the lcs protocols
                .Filter(x=>x==SignalingProtocolType.CPlane)
                .Rnd
                .Filter(x=>x==SignalingProtocolType.CPlane);
        }
        protected override void InitializeSettings()
        {
            // Local alias, so every assignment below writes into the same Settings object.
            var config = Settings;

            #region define mapping

            // Both cells use physical cell ID 0, SISO in both directions, and no noise.
            // DownlinkPower negates dBm(85), giving -85 dBm for each cell.
            config.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                }};

            // Option3 is the non-standalone LTE-anchored NR deployment, which matches the EN-DC
            // cell pair above. EPS fallback is off.
            config.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            #endregion

            #region define subtests
            // A single subtest with a single time step that times out after 60 s.
            config.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new []{
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException if any entry
                            // of CellSettings is not of that type, so any cell settings class put
                            // in that array must convert to it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = config.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            #endregion


            #region specify Lbs settings

            
            // This zero latitude, longitude and altitude is only a starting value. It is replaced
            // later by the default reference position of scenario 0.
            config.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Auto,
                AngleFormat = PositionAngleFormat.Decimal
            };
            #region Gnss Scenario
            // Edits are made on a writable copy of the predefined scenario, not on the shared
            // GnssTestScenario instance.
            IGnssTestScenario gnssScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satellitesCollection1 = gnssScenario1.SatellitesCollection;
            // Every satellite is switched off first. Only the eight listed below are then powered
            // and simulated.
            satellitesCollection1.DeactivateAllSatellites();

            // The second argument is the GPS satellite number. GPS 1 is set to -141 and the other
            // seven to -146, so one satellite is 5 dB stronger than the rest.
            var sp1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection1.SetSatellitePower(sp1, new PowerLog(-141));
            satellitesCollection1[sp1].IsSimulated = true;

            var sp4 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            satellitesCollection1.SetSatellitePower(sp4, new PowerLog(-146));
            satellitesCollection1[sp4].IsSimulated = true;

            var sp11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satellitesCollection1.SetSatellitePower(sp11, new PowerLog(-146));
            satellitesCollection1[sp11].IsSimulated = true;

            var sp17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection1.SetSatellitePower(sp17, new PowerLog(-146));
            satellitesCollection1[sp17].IsSimulated = true;

            var sp19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellitesCollection1.SetSatellitePower(sp19, new PowerLog(-146));
            satellitesCollection1[sp19].IsSimulated = true;

            var sp20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesCollection1.SetSatellitePower(sp20, new PowerLog(-146));
            satellitesCollection1[sp20].IsSimulated = true;

            var sp23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellitesCollection1.SetSatellitePower(sp23, new PowerLog(-146));
            satellitesCollection1[sp23].IsSimulated = true;

            var sp28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection1.SetSatellitePower(sp28, new PowerLog(-146));
            satellitesCollection1[sp28].IsSimulated = true;

            // Scenario 1 goes into slot 0.
            config.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

            // The second scenario follows the same pattern: GPS 1 at -141, and GPS 7, 8, 15, 17,
            // 26, 27 and 28 at -146.
            IGnssTestScenario gnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitesCollection2 = gnssScenario2.SatellitesCollection;
            satellitesCollection2.DeactivateAllSatellites();

            var sp21 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection2.SetSatellitePower(sp21, new PowerLog(-141));
            satellitesCollection2[sp21].IsSimulated = true;

            var sp25 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesCollection2.SetSatellitePower(sp25, new PowerLog(-146));
            satellitesCollection2[sp25].IsSimulated = true;

            var sp26 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection2.SetSatellitePower(sp26, new PowerLog(-146));
            satellitesCollection2[sp26].IsSimulated = true;

            var sp29 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            satellitesCollection2.SetSatellitePower(sp29, new PowerLog(-146));
            satellitesCollection2[sp29].IsSimulated = true;

            var sp30 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesCollection2.SetSatellitePower(sp30, new PowerLog(-146));
            satellitesCollection2[sp30].IsSimulated = true;

            var sp32r = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollection2.SetSatellitePower(sp32r, new PowerLog(-146));
            satellitesCollection2[sp32r].IsSimulated = true;

            var sp32 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesCollection2.SetSatellitePower(sp32, new PowerLog(-146));
            satellitesCollection2[sp32].IsSimulated = true;

            var sp30r = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection2.SetSatellitePower(sp30r, new PowerLog(-146));
            satellitesCollection2[sp30r].IsSimulated = true;
            // Scenario 2 goes into slot 1. The next line makes slot 1 active.
            config.LbsSettings.GnssSettings.InsertTestScenario(1,gnssScenario2);
            config.LbsSettings.GnssSettings.ActiveScenario=1;

            #endregion

            // Returns the scenario in slot 1, because ActiveScenario was just set to 1. Its
            // nominal start time drives the timing fields below.
            var gnssScenario = config.LbsSettings.GnssSettings.GetActiveScenario();
            // Settings

            config.LbsSettings.GnssSettings.TestEnable=true;
            config.LbsSettings.GnssSettings.TestType=GnssTestType.Performance3Gpp;
            config.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // The modulo by 86400, the number of seconds in a day, turns time of week into time of
            // day. Example: a GpsTimeOfWeek of 216000 s gives 216000 % 86400 = 43200 s, which is
            // 12:00:00.
            config.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            config.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is read from slot 0 by index, not from the active scenario.
            config.LbsSettings.ReferenceLocation = config.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            config.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromSeconds(1.8);

            config.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS request asks for 19 as horizontal accuracy and 20 s as response time. The
            // response time limit set below is 20.3 s, which leaves 0.3 s over the requested time.
            config.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            config.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Coarse time assistance matches the test description. The ETC reset is sent once per
            // test case, and each position request is reported as a single shot.
            config.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            config.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerTestcase;
            config.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            config.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude window runs from 0 to 500 m, and the random location may lie up to 3000
            // m from the reference position.
            config.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            config.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            config.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // The limits below pass a fix if it arrives within 20.3 s with horizontal error up to
            // 101.3 m. They require no minimum number of residuals, set no residual bounds, and
            // set NumberOfIterations to 0.
            config.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case1;
            
            // Limits

            config.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma0, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma0, 100.0, 95.0),
                },
                NumberOfIterations = 0
            };


            #endregion

            
            // Receives LbsSettings only after every field above has been assigned, as the final
            // step of InitializeSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(config.LbsSettings);
        }
        #endregion // Overridden Methods from Base
    }
}
