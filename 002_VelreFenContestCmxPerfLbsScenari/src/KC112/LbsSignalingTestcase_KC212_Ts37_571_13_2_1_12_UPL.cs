/*
 * Defines one GNSS signaling test case for an LTE+NR EN-DC setup with an FR2 NR cell. The
 * constructor fills the metadata once. ConfigureTestplanEditor sets which cell, band, condition,
 * positioning-method and protocol choices the test plan editor offers. InitializeSettings fills
 * the shared Settings container with cell, network, sub-test and LBS values, two six-satellite
 * GNSS scenarios (the second made active), measurement parameters and pass limits. It ends by
 * handing the LBS settings to LbsContainerGnssSupport.InitializeDefaultContianer.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case that relies on LbsGnssSignalingTestcaseBase to call the two overrides below
    /// and to expose Settings.
    /// </summary>
    public sealed class
        LbsSignalingTestcase_KC212_Ts37_571_13_2_1_12_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_12_UPL()
        {
            // The same fixed Guid is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it affects identity and visibility
            // together.
            var id = new Guid("C73D3A48-194B-4A0B-8EF9-C682CD8E5C80");

            // The version is parsed with strict SemVer rules from GitVersionInformation.SemVer, so
            // a build version string that is not strict SemVer makes this constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Assigned once in the constructor; the setter also lets other code replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with ArgumentNullException, because every step below calls into the
            // configurator.
            if (configurator == null) { throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor"); }

            // Declares two cells with EN-DC. Index 0 is set up as LTE and index 1 as NR below,
            // matching the order of the CellSettings array in InitializeSettings.
            var cellScenarios
                = configurator
                    .SetupCellScenario(2)
                    .SetupEnDc(1, 1);

            cellScenarios
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // A band is offered only if it is in the FR2 enum set and is not NrBand.None, so FR1
            // bands never show up for the NR cell.
            cellScenarios
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);
               
            // The R&D options (all bandwidths, low/mid/high channel types) are added for both
            // cells only when the availability check returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarios
                .SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarios
                    .SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions (Nn, Ln, Ll, Lh) are offered, and all of them are
            // enabled under Rnd.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x=> (x == EnvironmentalCondition.Nn) 
                                                                         || (x == EnvironmentalCondition.Ln) 
                                                                         || (x == EnvironmentalCondition.Ll) 
                                                                         || (x == EnvironmentalCondition.Lh)).Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Assisted
                                                                        || x == GnssPositioningMethod.Standalone).Rnd.All();

            // The LPP/RRC filter is applied twice: once to the main loop and again to its Rnd
            // part, so both offer only these two protocols.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x
                    => (x == SignalingProtocolType.Lpp)
                       || (x == SignalingProtocolType.Rrc))
                .Rnd
                .Filter(x
                    => (x == SignalingProtocolType.Lpp)
                       || (x == SignalingProtocolType.Rrc));
        }

        protected override void InitializeSettings()
        {
            var conformanceContainer = this.Settings;

            // Element order matters: element 0 is the LTE cell and element 1 is the NR cell,
            // matching the editor setup. Both use SISO, physical cell id 0, no noise and -85 dBm
            // downlink.
            conformanceContainer.CellSettings = new ICellSettingsCommon[2]
            {
                new LteCellSettings
                {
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
                },
            };

            // Option3 is the deployment that pairs with the EN-DC cell setup above.
            conformanceContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            conformanceContainer.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast runs when ToArray is called, and it needs CellSettings to be
                            // assigned already. It throws InvalidCastException if any cell
                            // settings object is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = conformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // For ECONF testing, The below changes are mandatory
            conformanceContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)), //Don't put any valid location orelse it will take that location in case of AECID=0
                SignalingTransport = SignalingTransportMethod.LteC5,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // All changes below go to the object returned by CreateWriteableCopy, not to the
            // static scenario field itself.
            IGnssTestScenario EutraPerformanceTestScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satellitesCollection = EutraPerformanceTestScenario1.SatellitesCollection;
            // Every satellite is switched off first, so only the six listed below end up
            // simulated. GPS 20 gets -141 and the other five get -146.
            satellitesCollection.DeactivateAllSatellites();
            SpaceVehicleId id1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection.SetSatellitePower(id1, new PowerLog(-141));
            satellitesCollection[id1].IsSimulated = true;
            SpaceVehicleId id2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesCollection.SetSatellitePower(id2, new PowerLog(-146));
            satellitesCollection[id2].IsSimulated = true;
            SpaceVehicleId id3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellitesCollection.SetSatellitePower(id3, new PowerLog(-146));
            satellitesCollection[id3].IsSimulated = true;
            SpaceVehicleId id4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellitesCollection.SetSatellitePower(id4, new PowerLog(-146));
            satellitesCollection[id4].IsSimulated = true;
            SpaceVehicleId id5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellitesCollection.SetSatellitePower(id5, new PowerLog(-146));
            satellitesCollection[id5].IsSimulated = true;
            SpaceVehicleId id6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCollection.SetSatellitePower(id6, new PowerLog(-146));
            satellitesCollection[id6].IsSimulated = true;
            
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, EutraPerformanceTestScenario1);       

            // Same pattern for the second scenario: GPS 1 at -141, then GPS 8, Galileo 26 and 30,
            // and Glonass 10 and 20 at -146.
            IGnssTestScenario EutraPerformanceTestScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection satellitesCollection2 = EutraPerformanceTestScenario2.SatellitesCollection;
            satellitesCollection2.DeactivateAllSatellites();
            SpaceVehicleId id7 = new SpaceVehicleId(GnssStandard.Gps, 01);
            satellitesCollection2.SetSatellitePower(id7, new PowerLog(-141));
            satellitesCollection2[id7].IsSimulated = true;
            SpaceVehicleId id8 = new SpaceVehicleId(GnssStandard.Gps, 08);
            satellitesCollection2.SetSatellitePower(id8, new PowerLog(-146));
            satellitesCollection2[id8].IsSimulated = true;
            SpaceVehicleId id9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellitesCollection2.SetSatellitePower(id9, new PowerLog(-146));
            satellitesCollection2[id9].IsSimulated = true;
            SpaceVehicleId id10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellitesCollection2.SetSatellitePower(id10, new PowerLog(-146));
            satellitesCollection2[id10].IsSimulated = true;
            SpaceVehicleId id11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesCollection2.SetSatellitePower(id11, new PowerLog(-146));
            satellitesCollection2[id11].IsSimulated = true;
            SpaceVehicleId id12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCollection2.SetSatellitePower(id12, new PowerLog(-146));
            satellitesCollection2[id12].IsSimulated = true;

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, EutraPerformanceTestScenario2);
            // Index 1 makes the second scenario active, so the GetActiveScenario call below
            // returns it, not scenario 0.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario gnssTestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Takes the GPS time of week modulo one day in seconds. For example, 176400 % 86400 =
            // 3600, which gives 01:00. This must run after ActiveScenario is set so that it uses
            // scenario 1's start time.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // Zero is written directly as the scenario start value for the CMW system time.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Replaces the zero location set in the LbsSettings initializer with the default
            // position of scenario 0, even though scenario 1 is the active one.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // For precondition check
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // The tolerances are 1800 ms for the time-of-day offset and 120 s for the time jump.
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // LPP QoS requests a horizontal accuracy of 19 and a 20 s response time. Coarse time
            // assistance matches the test description, and every run is a single-shot report with
            // a time-reset message always sent.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Adjusting ReferenceLocation,minOverSeaLevel, maxOverSeaLevel and MaxRandomLocationOffsetToRefPosition to as per TS37.571
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Allows altitudes between 0 and 500 m and random positions up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // These bounds feed the GNSS settings together with the 3GPP Case1 selection on the
            // next line.
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case1;


            // Pass limits: a response within 20.3 s and a horizontal error within 101.3 m.
            // Residual checks are off (count 0, bounds null). The sigma entries are present, but
            // UseSigmaEvaluation was set to false above.
            this.Settings
                .LbsbsLimitsSettings = new LbsLimitsContainer()
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                    HorizontalAccuracy = Length.FromMeters(101.3),//as per table 7.12.2-2 of TS-37.571
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.Sigma0, 50.0,67), new SigmaXitem(XSigma.Sigma0, 100.0,95) },
                    NumberOfIterations = 0,
                };


            // Called last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
