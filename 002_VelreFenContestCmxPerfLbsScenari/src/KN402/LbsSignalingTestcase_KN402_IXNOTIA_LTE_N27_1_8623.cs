/*
 * Defines one GNSS positioning signaling test case that runs on an LTE cell paired with an NR
 * cell. The constructor fills in the catalogue metadata. ConfigureTestplanEditor narrows the test
 * plan editor to LTE band FDD 12 and NR n66 at 10 MHz, and pins the environment,
 * positioning-method and protocol loops to one value each. It widens bandwidths and channel types
 * only when R&D availability is reported. InitializeSettings then builds the cell, network,
 * sub-test, LBS and limit settings, inserts two GNSS scenarios of eight GPS satellites each, makes
 * the second one active and ends by handing LbsSettings to LbsContainerGnssSupport.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// Sealed. Only the metadata, the editor setup and the settings come from this class;
    /// everything else is inherited from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8623 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8623()
        {
            // The same GUID is used as TestcaseId and as the key for the release-visibility lookup
            // below, so changing it changes both.
            var testId = new Guid("4A4EBDBE-BEC1-4A3C-9B43-3479A5FC5158");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8623",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Nominal Accuracy - LTE Band 12 Control Plane & 5G Band n66",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard runs before any setup, so a null configurator leaves nothing half-configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // These three locals feed the band and bandwidth filters below, including the R&D
            // branch, so changing a band here changes every place it is filtered.
            LteBand lteBand = LteBand.Fdd12;
            NrBand nrBand = NrBand.N66;
            NrChannelBandwidth nrBandwidth = NrChannelBandwidth.MHz10;

            // Two cells: index 0 is set up as the LTE cell and index 1 as the NR cell. The indices
            // in SetupLteCell(0) and SetupNrCell(1) must match this layout.
            var endc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // LTE bandwidth choices come from the per-band provider, and the filter keeps only FDD
            // 12.
            endc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(b => b == lteBand);

            // The NR cell is fixed at 10 MHz, both as the bandwidth and as the preferred or
            // maximum bandwidth, and is restricted to n66.
            endc.SetupNrCell(1)
                .SetBandwidth(nrBandwidth)
                .SetPreferredOrMaximumBandwidth(nrBandwidth)
                .FilterBands(b => b == nrBand);
            
            // Only when R&D availability is reported are both cells opened to all bandwidths and
            // to low, mid and high channels. The band filters are the same as in the standard
            // setup.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(b => b == lteBand);
                endc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(b => b == nrBand);
            }
            
            // Each enum loop is filtered to a single value. For the environment and
            // positioning-method loops the Rnd side uses All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();
            
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(m => m == GnssPositioningMethod.EcidPressureGnss)
                .Rnd.All();
            
            // Unlike the two loops above, the protocol loop applies the C_Plane filter on its Rnd
            // side as well.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(t => t == SignalingProtocolType.C_Plane)
                .Rnd.Filter(t => t == SignalingProtocolType.C_Plane);
        }

        /// <summary>
        /// Order matters here. CellSettings must exist before SubTests casts them, and the GNSS
        /// scenarios must be inserted before the active one is selected and its start time read.
        /// </summary>
        protected override void InitializeSettings()
        {
            Settings.CellSettings = new ICellSettingsCommon[] {
                new LteCellSettings
                {
                    // Both cells use physical cell id 0, SISO in each direction, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };
            
            // Option3 deployment goes with the EN-DC cell setup configured in the editor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One sub-test with one 60 s time step. Cells reuses CellSettings through LINQ
                    // Cast, which throws InvalidCastException on enumeration if any element is not
                    // a TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                },
            };
            
            // The zero reference location is only a starting value; it is replaced from scenario 0
            // further down.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.C_Plane,
                AngleFormat = PositionAngleFormat.Dms,
            };

            // perSvLevel is the power given to every satellite enabled below.
            const double perSvLevel = -130.0;
            const double refAltitudeMeters = 0.0;  //IXNOTIA_10776
            const double maximumRelocation_Meters = 3000;
            const double maxOverSeaLevel = 500.0;
            // The margins are added to the LPP QoS and nominal values to form the limits: 20 + 0.3
            // gives a 20.3 s response time, and 30 + 1.3 gives a 31.3 m horizontal accuracy.
            const double hAccurarayLimitMargin = 1.3;
            const double responseTimeLimitMargin = 0.3;
            const int responseTimeLppQoSIe = 20;
            const int hAccuracyLppQoSie = 10;
            const double nominalHorizontalAccuracy = 30.0;
            const int timeJump4ToDSeconds = 120;
            const double maximumOffset4ToD = 1.8;
            const int minimumNumberSigma = 100;
            const int sigmaLevelMeters = 67;

            {
                // The scenario-1 template is taken through CreateWriteableCopy and all of its
                // satellites are deactivated first. That way only the satellites enabled in the
                // blocks below stay in the set.
                var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

                var satellites = gnssTestScenario.SatellitesCollection;
                satellites.DeactivateAllSatellites();

                {
                    // Each block sets one GPS satellite to perSvLevel and marks it simulated. This
                    // scenario uses PRNs 1, 4, 11, 17, 19, 20, 23 and 28. The braces scope
                    // spaceVehicle so the same name can be reused.
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 1);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 4);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 11);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 17);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 19);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 20);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 23);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 28);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }

                // Scenario 1 goes in at index 0.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
            }

            {
                // Scenario 2 uses GPS PRNs 1, 7, 8, 15, 17, 26, 27 and 28. It shares 1, 17 and 28
                // with scenario 1.
                var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

                var satellites = gnssTestScenario.SatellitesCollection;
                satellites.DeactivateAllSatellites();
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 1);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 7);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 8);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 15);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 17);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 26);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 27);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }
                {
                    var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 28);
                    satellites.SetSatellitePower(spaceVehicle, new PowerLog(perSvLevel));
                    satellites[spaceVehicle].IsSimulated = true;
                }

                // Scenario 2 goes in at index 1, which is the index made active just below.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);
            }
            
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario is read after the index is set, so scenario holds scenario 2 and
            // its nominal start time drives the measurement timing.
            var scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s. For example, a time of week of
            // 100000 s gives 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(
                scenario.NominalStartTime.GpsTimeOfWeek % (int) TimeSpan.FromDays(1).TotalSeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is taken from scenario 0, even though scenario 1 is the
            // active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // 1.8 × 1000 gives a maximum offset of 1800 ms, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(maximumOffset4ToD * 1000);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(timeJump4ToDSeconds);

            // LPP QoS values: a horizontal accuracy of 10 and a response time of 20 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = hAccuracyLppQoSie;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(responseTimeLppQoSIe);

            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.None;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AlternateFixes;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off, although sigma limits are still filled in below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is bounded to 0–500 m above sea level, and random relocation may move up to
            // 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = refAltitudeMeters.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = maxOverSeaLevel.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = maximumRelocation_Meters.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AmbiguousUncertaintyCall;


            // Response-time and horizontal-accuracy limits use the derived values of 20.3 s and
            // 31.3 m. The residual checks get a count of 0 and null bounds. The sigma items carry
            // (50, 67) and (100, 95.0), both with XSigma.X1_10.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(responseTimeLppQoSIe + responseTimeLimitMargin),
                HorizontalAccuracy = Length.FromMeters(nominalHorizontalAccuracy + hAccurarayLimitMargin),
                MinimumNumberOfResiduals = 0,
                MinimumResidual = null,
                MaximumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X1_10,50,sigmaLevelMeters),
                    new SigmaXitem(XSigma.X1_10,minimumNumberSigma,95.0)
                },
                NumberOfIterations = 0,
            };

            // Called last, once every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
