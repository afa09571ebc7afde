/*
 * Defines one LBS GNSS signaling testcase that runs over an LTE-plus-NR EN-DC cell setup. The
 * constructor fills in the metadata. ConfigureTestplanEditor limits which bands, bandwidths and
 * enum values the test plan editor offers. InitializeSettings builds the full Settings object: two
 * cells, an option 3 network, one sub-test, two edited GNSS scenarios, measurement parameters and
 * pass limits. Inside InitializeSettings, the cell array must exist before the sub-test casts it,
 * and both scenarios must be inserted before the active index is set and read back.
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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8616 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8616()
        {
            // The same GUID becomes the TestcaseId and is the key for the release visibility
            // lookup, so changing it affects both.
            Guid guid = new Guid("00A508E9-BC3C-44B4-8038-F058C5AA195A");
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "LTE-N27-1-8616",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Dynamic Range - LTE Band 12 Control Plane & 5G Band n2",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Throws on a null configurator so the builder chain below can call it without checks.
            if (configurator == null) { throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor"); }
            // Sets up two cells in an EN-DC arrangement; the chain below configures index 0 as the
            // LTE cell and index 1 as the NR cell.
            var carrierAggregationLte = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            // LTE bandwidths come per band from LteBandwidthPerCellProvider, and only FDD band 12
            // can be chosen.
            carrierAggregationLte.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);
            // The NR cell is pinned to 10 MHz for both the normal and the preferred-or-maximum
            // bandwidth, and only band n2 can be chosen.
            carrierAggregationLte.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N2);
            // The Rnd options are added only when the R&D availability check returns true;
            // otherwise the editor shows just the restricted choices above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The Rnd view enables all bandwidths and low, mid and high channels, but repeats
                // the same band filters, so R&D users still cannot leave band 12 and n2.
                carrierAggregationLte.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd12);
                carrierAggregationLte.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N2);
            }
            // In the normal view each of these loops offers one value (Nn conditions, MS-based
            // positioning); Rnd.All() makes every enum value available in the R&D view.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => GnssPositioningMethod.MeBased == x).Rnd.All();
            // Unlike the two loops above, the R&D view here keeps the LPP-only filter instead of
            // offering every value.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => SignalingProtocolType.Lpp == x).Rnd.Filter(x => SignalingProtocolType.Lpp == x);
        }

        protected override void InitializeSettings()
        {
            // The array order must match the editor's cell indices, with LTE first and NR second.
            // Both cells use SISO, no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };

            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with a single 60 s time step. Cast<TimeStepCellSettings> throws
            // InvalidCastException at run time if any cell settings object is not of that type.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This reference location of latitude 0, longitude 0, height 0 is a placeholder; it is
            // replaced later by the default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.MatchSignalingProtocol,
                AngleFormat = PositionAngleFormat.Degrees,
            };
            {
                // The predefined scenario is edited only through the copy returned by
                // CreateWriteableCopy. All satellites are turned off, then six GPS SVs are given
                // powers and marked simulated.
                var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                var satellites = scenario.SatellitesCollection;
                satellites.DeactivateAllSatellites();

                // The power ladder is one SV at -128.2, one at -134, one at -140 and three at
                // -146.
                var satellite1GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 1); satellites.SetSatellitePower(satellite1GpsL1Ca, new PowerLog(-128.2)); satellites[satellite1GpsL1Ca].IsSimulated = true;
                var satellite11GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 11); satellites.SetSatellitePower(satellite11GpsL1Ca, new PowerLog(-134)); satellites[satellite11GpsL1Ca].IsSimulated = true;
                var satellite17GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 17); satellites.SetSatellitePower(satellite17GpsL1Ca, new PowerLog(-140)); satellites[satellite17GpsL1Ca].IsSimulated = true;
                var satellite19GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 19); satellites.SetSatellitePower(satellite19GpsL1Ca, new PowerLog(-146)); satellites[satellite19GpsL1Ca].IsSimulated = true;
                var satellite23GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 23); satellites.SetSatellitePower(satellite23GpsL1Ca, new PowerLog(-146)); satellites[satellite23GpsL1Ca].IsSimulated = true;
                var satellite28GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 28); satellites.SetSatellitePower(satellite28GpsL1Ca, new PowerLog(-146)); satellites[satellite28GpsL1Ca].IsSimulated = true;
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }
            {
                // The second scenario repeats the same six-step power ladder on SVs 1, 7, 8, 17,
                // 27 and 28, and is inserted at index 1.
                var scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                var satellites2 = scenario2.SatellitesCollection;
                satellites2.DeactivateAllSatellites();

                var satellite1GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 1); satellites2.SetSatellitePower(satellite1GpsL1Ca, new PowerLog(-128.2)); satellites2[satellite1GpsL1Ca].IsSimulated = true;
                var satellite7GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 7); satellites2.SetSatellitePower(satellite7GpsL1Ca, new PowerLog(-134)); satellites2[satellite7GpsL1Ca].IsSimulated = true;
                var satellite8GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 8); satellites2.SetSatellitePower(satellite8GpsL1Ca, new PowerLog(-140)); satellites2[satellite8GpsL1Ca].IsSimulated = true;
                var satellite17GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 17); satellites2.SetSatellitePower(satellite17GpsL1Ca, new PowerLog(-146)); satellites2[satellite17GpsL1Ca].IsSimulated = true;
                var satellite27GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 27); satellites2.SetSatellitePower(satellite27GpsL1Ca, new PowerLog(-146)); satellites2[satellite27GpsL1Ca].IsSimulated = true;
                var satellite28GpsL1Ca = new SpaceVehicleId(GnssStandard.Gps, sv: 28); satellites2.SetSatellitePower(satellite28GpsL1Ca, new PowerLog(-146)); satellites2[satellite28GpsL1Ca].IsSimulated = true;
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            }
            // Index 1 selects scenario2, so the start date and time of day below come from
            // scenario2, while the reference position comes from scenario 0.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestCase3Gpp;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is GPS time of week modulo 86400 seconds. For example, a TOW of 176400 s
            // gives 176400 - 2·86400 = 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Sets the allowed time-of-day offset to 1800 ms and the time jump to 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // These are the QoS values sent with the LPP request: horizontal accuracy field 19 and
            // a 20 s response time. The response-time limit below adds 0.3 s to that 20 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTimeTow;
            // An ETC reset is sent once before the position fix, and each measurement is reported
            // as a single shot. Sigma evaluation is switched off here.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceBeforePositionFix;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Height over sea level may range from 0 to 500 m. Random locations may lie up to 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3_000.Meters();
            // Sets the 3GPP test case variant to D, which goes with TestType TestCase3Gpp above.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_D;
            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The minimum
            // number of residuals is 0, and the residual bounds are left null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95)
                },
                NumberOfIterations = 0
            };
            // Runs last, after every LbsSettings value in this method has been assigned, and
            // receives that same container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
