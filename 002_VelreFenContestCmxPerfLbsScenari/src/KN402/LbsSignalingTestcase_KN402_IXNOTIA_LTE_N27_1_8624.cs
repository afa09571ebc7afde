/*
 * Defines one GNSS signalling test case with one LTE cell and one NR cell, combined through EN-DC.
 * The constructor fixes the metadata that identifies the case. ConfigureTestplanEditor narrows
 * which bands, bandwidths and loop values the plan editor offers, and adds R&D-only options when
 * they are available. InitializeSettings fills this.Settings in order: cells, network, sub-tests,
 * LBS options, then two GPS satellite scenarios with the second one active. The LBS measurement
 * options and pass limits come last.
 */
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
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <summary>
    /// Sealed, so this case's settings cannot be changed by subclassing. Any change has to be made
    /// in this class.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8624 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8624()
        {
            // The same id feeds both TestcaseId and ReleaseDefinition.IsInRelease, so visibility
            // follows this exact id. Changing one without the other would unhide or hide the wrong
            // case.
            var id = new Guid("00B87B2A-A82C-4177-B63F-522AA20062ED");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8624",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, style: Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Dynamic Range - LTE Band 12 Control Plane & 5G Band n66",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Assigned once in the constructor. The setter also allows later replacement.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, before any setup call dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // setup scenario and order system under test
            var cellScenarioConfig = configurator
               .SetupCellScenario(numberOfCells: 2)
               .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // setup configs for LTE and NR
            cellScenarioConfig.SetupLteCell(cellIndex: 0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
               .FilterBands(x => x == Technologies.LTE.LteBand.Fdd12);

            // Cell index 1 is the NR cell, which matches position 1 of the CellSettings array
            // built in InitializeSettings. It is fixed to 10 MHz and band N66.
            cellScenarioConfig.SetupNrCell(cellIndex: 1)
               .SetBandwidth(Technologies.Nr.NrChannelBandwidth.MHz10)
               .SetPreferredOrMaximumBandwidth(Technologies.Nr.NrChannelBandwidth.MHz10)
               .FilterBands(x => x == Technologies.Nr.NrBand.N66);

            // The R&D options are added on top of the normal filters only when R&D availability is
            // reported. The bands stay limited to Fdd12 and N66.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // For R&D, all LTE bandwidths and the low/mid/high channel types are enabled, but
                // only for band Fdd12.
                cellScenarioConfig.SetupLteCell(cellIndex: 0).Rnd
                  .EnableAllBandwidths()
                  .SetChannelTypeLowMidHigh()
                  .FilterBands(x => x == Technologies.LTE.LteBand.Fdd12);

                // The NR R&D options mirror the LTE ones and are limited to band N66.
                cellScenarioConfig.SetupNrCell(cellIndex: 1).Rnd
                   .EnableAllBandwidths()
                   .SetChannelTypeLowMidHigh()
                   .FilterBands(x => x == Technologies.Nr.NrBand.N66);
            }

            // Each EnumLoop is filtered to a single value, so the plan runs only environmental
            // condition Nn, UE-assisted positioning and UserPlaneCprosse signalling.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted)
                .Rnd.All();

            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.UserPlaneCprosse).Rnd
                .Filter(x => x == SignalingProtocolType.UserPlaneCprosse);
        }

        protected override void InitializeSettings()
        {
            // Local alias, so every assignment below writes into the same this.Settings object.
            var settings = this.Settings;
            // The array order matters: index 0 is LTE and index 1 is NR, matching the cellIndex
            // values used in ConfigureTestplanEditor. Both cells use SISO, no noise and -85 dBm
            // downlink.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Option3 is the EN-DC deployment, which matches SetupEnDc with one LTE cell and one
            // NR cell.
            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one time step. Its cell list is derived from CellSettings, so
            // CellSettings must already be assigned.
            settings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The single time step ends after 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is a placeholder. It is replaced later from scenario 0's
            // default reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation =
                    new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cs,
                AngleFormat = PositionAngleFormat.Poi
            };

            // Initialize settings for performance test example 1 of: 3GPP TS 37.571 Sec: 7.1.1
            IGnssTestScenario gnssTestScenario = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            // Deactivating every satellite first means the six GPS satellites set below are the
            // only ones given a power and marked simulated. The powers step down by 6 dB each:
            // -128.2, -134, -140, then -146 for the last three.
            var satelliteCollection = gnssTestScenario.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            SpaceVehicleId svId = new SpaceVehicleId(GnssStandard.Gps, 1);

            satelliteCollection.SetSatellitePower(svId, new PowerLog(-128.2));
            satelliteCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 11);
            satelliteCollection.SetSatellitePower(svId, new PowerLog(-134));
            satelliteCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection.SetSatellitePower(svId, new PowerLog(-140));
            satelliteCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 19);
            satelliteCollection.SetSatellitePower(svId, new PowerLog(-146));
            satelliteCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 23);
            satelliteCollection.SetSatellitePower(svId, new PowerLog(-146));
            satelliteCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection.SetSatellitePower(svId, new PowerLog(-146));
            satelliteCollection[svId].IsSimulated = true;

            // Inserted at index 0. The second scenario goes to index 1, and ActiveScenario later
            // selects by that index.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            // Initialize settings for performance test example 2 of: 3GPP TS 37.571 Sec: 7.1.1
            IGnssTestScenario gnssTestScenario2 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            // Scenario 2 follows the same pattern as scenario 1 with a different satellite set (1,
            // 7, 8, 17, 27, 28) and the same power ladder.
            var satelliteCollection2 = gnssTestScenario2.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();
            SpaceVehicleId svId2 = new SpaceVehicleId(GnssStandard.Gps, 1);

            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-128.2));
            satelliteCollection2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-134));
            satelliteCollection2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-140));
            satelliteCollection2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-146));
            satelliteCollection2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-146));
            satelliteCollection2[svId2].IsSimulated = true;

            svId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection2.SetSatellitePower(svId2, new PowerLog(-146));
            satelliteCollection2[svId2].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);

            // Index 1 activates the second scenario. This must come before GetActiveScenario so
            // that the start time is read from it.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.CmuSimulation;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo keeps only the seconds within the current day. For example, a time of
            // week of 200000 s minus two 86400 s days leaves 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance may differ by up to 1.8 s, and the time jump is 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested LPP response time is 20 s. The limit below allows 20.3 s, which leaves
            // a 0.3 s margin.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Present;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnce;
            // Single-shot reporting, with the ETC reset sent only once.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions range in altitude from 0 to 500 m and lie up to 3000 m from
            // the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc7X;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy.
            // NumberOfIterations and MinimumNumberOfResiduals are 0, and there are no residual
            // bounds. The two sigma entries stay in the container even though UseSigmaEvaluation
            // is false.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                NumberOfIterations = 0,
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95)
                }
            };

            // This call comes last, so it receives LbsSettings with every field above already
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
