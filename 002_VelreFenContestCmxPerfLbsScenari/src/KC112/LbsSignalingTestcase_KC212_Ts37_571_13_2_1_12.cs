/*
 * Defines one GNSS signaling test case on an EN-DC setup with one LTE cell and one NR cell
 * restricted to FR2 bands. The constructor fills the metadata, and ConfigureTestplanEditor limits
 * which cells, bands, environmental conditions, positioning methods and protocols the test plan
 * editor offers. InitializeSettings builds the cell, network, subtest, LBS and limit settings,
 * then copies two GNSS scenarios, cuts each down to six powered satellites, inserts them at
 * indices 0 and 1 and makes the second one active. Measurement times are then derived from the
 * active scenario, and the filled LBS settings are passed to LbsContainerGnssSupport last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using GnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;
using LbsConformanceContainer = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.LbsConformanceContainer;
using NetworkArchitectureDeployment = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.NetworkArchitectureDeployment;
using NetworkSettingsContainer = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.NetworkSettingsContainer;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_12 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_12()
        {
            // The same Guid feeds both TestcaseId and the ReleaseDefinition.IsInRelease lookup, so
            // changing it changes both the test's identity and whether it is visible.
            var testId = new Guid("63F2EE89-DC9E-442B-BD96-E5B521E9B040");
            // Semver's Strict style makes the version parse throw if GitVersionInformation.SemVer
            // is not a strictly formed semantic version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            // Cell indices follow this setup: LTE is index 0 and NR is index 1, which matches the
            // order of Settings.CellSettings in InitializeSettings.
            var cellConfigurators = configurator.SetupCellScenario(numberOfCells: 2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cellConfigurators.SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR2 enum values are offered for the NR cell, and NrBand.None is removed even if
            // it appears in that set.
            cellConfigurators.SetupNrCell(cellIndex: 1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);
            
            // These extra bandwidth and low/mid/high channel options are added to the Rnd view
            // only when the availability check returns true; the normal view keeps the per-band
            // bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurators
                    .SetupLteCell(cellIndex: 0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellConfigurators
                    .SetupNrCell(cellIndex: 1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            // The normal view allows only Nn, Ll, Ln and Lh, while the Rnd view allows every
            // EnvironmentalCondition value.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // The normal view offers only Agll and Agnss, while the Rnd view offers every
            // positioning method.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x =>
                    x == GnssPositioningMethod.Agll ||
                    x == GnssPositioningMethod.Agnss)
                .Rnd.All();

            // Both the normal and the Rnd filters allow only LPP. That matches the control-plane
            // signaling named in the description.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // The array order must stay LTE first and NR second so that it lines up with cell
            // indices 0 and 1 in ConfigureTestplanEditor. Both cells use PCI 0, SISO in both
            // directions, no noise and -85 dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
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
                }
            };
            // Option3 deployment, consistent with the EN-DC cell setup above, with EPS fallback
            // turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // One subtest with a single 60 s time step. Its Cells come from Settings.CellSettings,
            // so this block must run after that array is assigned.
            Settings.SubTests = new SubTestContainer[]
            {
                new ()
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Enumerable.Cast permits only reference and boxing conversions, and
                            // ToArray enumerates at once, so an element that is not a
                            // TimeStepCellSettings throws InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero latitude, longitude and height location set here is replaced later by
            // scenario 0's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0.0000000000000),
                    new DoubleContest(0.0000000000000),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.SibPosition,
                AngleFormat = PositionAngleFormat.WGS84DecimalDegree,
            };


            // The satellite edits below are applied to the object returned by CreateWriteableCopy,
            // not to the static scenario member.
            var scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();

            var satelliteCollection = scenario1.SatellitesCollection;
            // Every satellite is deactivated first, so only the six configured below take part.
            // GPS 20 gets -141 and the other five get -146; each one is powered and then marked as
            // simulated.
            satelliteCollection.DeactivateAllSatellites();
            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection.SetSatellitePower(gps20, new PowerLog(-141.0)); 
            satelliteCollection[gps20].IsSimulated = true;

            var gps32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(gps32, new PowerLog(-146.0)); 
            satelliteCollection[gps32].IsSimulated = true;

            var galileo5 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollection.SetSatellitePower(galileo5, new PowerLog(-146.0)); 
            satelliteCollection[galileo5].IsSimulated = true;

            var galileo18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollection.SetSatellitePower(galileo18, new PowerLog(-146.0)); 
            satelliteCollection[galileo18].IsSimulated = true;

            var glonass5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satelliteCollection.SetSatellitePower(glonass5, new PowerLog(-146.0)); 
            satelliteCollection[glonass5].IsSimulated = true;

            var glonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(glonass20, new PowerLog(-146.0)); 
            satelliteCollection[glonass20].IsSimulated = true;

            // Scenario 1 takes index 0, the index that the reference location is read from later.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

        // The second scenario follows the same pattern with a different six satellites. Here GPS 1
        // is the one at -141, and the rest are at -146.
        var scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();

        var satelliteCollection2 = scenario2.SatellitesCollection;
        satelliteCollection2.DeactivateAllSatellites();
        var gps1 = new SpaceVehicleId(GnssStandard.Gps, 1);
        satelliteCollection2.SetSatellitePower(gps1, new PowerLog(-141.0)); 
        satelliteCollection2[gps1].IsSimulated = true;

        var gps8 = new SpaceVehicleId(GnssStandard.Gps, 8);
        satelliteCollection2.SetSatellitePower(gps8, new PowerLog(-146.0)); 
        satelliteCollection2[gps8].IsSimulated = true;

        var galileo26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
        satelliteCollection2.SetSatellitePower(galileo26, new PowerLog(-146.0)); 
        satelliteCollection2[galileo26].IsSimulated = true;

        var galileo30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
        satelliteCollection2.SetSatellitePower(galileo30, new PowerLog(-146.0)); 
        satelliteCollection2[galileo30].IsSimulated = true;

        var glonass10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
        satelliteCollection2.SetSatellitePower(glonass10, new PowerLog(-146.0)); 
        satelliteCollection2[glonass10].IsSimulated = true;

        // The suffix is there because a glonass20 local already exists in this method's scope, and
        // C# does not allow it to be declared again.
        var glonass20_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
        satelliteCollection2.SetSatellitePower(glonass20_2, new PowerLog(-146.0)); 
        satelliteCollection2[glonass20_2].IsSimulated = true;

            // Index 1 holds scenario 2, and making it active means the timing below comes from
            // scenario 2.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This must come after ActiveScenario is set; read earlier, it could return a
            // different scenario.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ConformTestScenario;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced modulo one day. For example, 200000 s
            // minus 2 × 86400 leaves 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position is read from index 0 (scenario 1), while the start time and
            // time of day above come from the active scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance is allowed up to 1.8 s of offset and uses a 120 s time jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These are the QoS values sent in LPP: 19 for horizontal accuracy and 20 s for
            // response time. The pass limit below is slightly looser, at 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance, which matches the "Coarse time assistance" in the test
            // description.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnEachStart;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions are limited to 0–500 m above sea level and to at most 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SFN7_4_3;
            // A location passes if it arrives within 20.3 s and lies within 101.3 m horizontally.
            // The zero and null residual settings turn residual checks off, and the sigma list is
            // not applied because UseSigmaEvaluation is false.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>{ new SigmaXitem(XSigma.SigmaX50Percent, 50, 67), new SigmaXitem(XSigma.SigmaX50Percent, 100, 95) },
                NumberOfIterations = 0,
            };
            // This runs last, so it receives the LBS settings with all the values set above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
