/*
 * Defines one location-based-services signaling test case that runs an LTE band 12 cell and an NR
 * n66 cell together and checks GNSS position reports made with coarse time assistance. The
 * constructor fills Metadata, so identity, version, visibility and runtime exist before any other
 * member runs. ConfigureTestplanEditor narrows every choice the test plan editor offers to a
 * single band per cell and a single value per enumeration loop. InitializeSettings fills the
 * inherited Settings object in dependency order: cells, network, sub-tests that reuse the cells,
 * then LBS settings with two edited GNSS scenarios, measurement parameters and pass/fail limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    /// <inheritdoc />
    /// <summary>
    /// This class implements the test case
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8622 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8622()
        {
            // The same GUID feeds both TestcaseId and the release lookup, so changing it changes
            // visibility as well as identity.
            var tcId = new Guid("A8CF06F1-49EA-4531-9CC7-F1E00417C8EC");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8622",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "37.271-1-Sec 7 Coarse Time Sensitivity - LTE Band 12 Control Plane & 5G Band n66",
                TestcaseId = tcId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation =  Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(tcId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front so the failure names the parameter instead of
            // surfacing as a null dereference in the first setup call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " +
                                                                      nameof(ConfigureTestplanEditor));
            }

	            // Two cells are requested; indices 0 and 1 below refer to the LTE and NR cell of
	            // this setup.
	            var setup = configurator.SetupCellScenario(2);

            // Runs before the per-cell setup so the cell builders below act on the already paired
            // setup.
            setup.SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth from a per-band provider, and the band filter
            // leaves only FDD band 12 selectable.
            setup.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);

            // Both the bandwidth and the preferred or maximum bandwidth are pinned to 10 MHz, and
            // only band n66 passes the filter.
            setup.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N66);

            // The R&D branch opens all bandwidths and low/mid/high channels, but repeats the band
            // filters so the cells still stay on band 12 and n66.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setup.SetupLteCell(0).Rnd
                     .EnableAllBandwidths()
                     .SetChannelTypeLowMidHigh()
                     .FilterBands(x => x == LteBand.Fdd12);

                setup.SetupNrCell(1).Rnd
                     .EnableAllBandwidths()
                     .SetChannelTypeLowMidHigh()
                     .FilterBands(x => x == NrBand.N66);
            }

            // Each enumeration loop is filtered down to one value, so the test plan yields one
            // combination: Nn condition, Eutra positioning, LocationService protocol.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd
                        .All();

            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Eutra)
                        .Rnd
                        .All();

            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.LocationService)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.LocationService);
        }

        /// <summary>
        /// Reads and writes only the inherited Settings object; later steps read values written by
        /// earlier ones, so the order of blocks matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            var settings = Settings;
            // CellSettings must be assigned before SubTests, because the time step below builds
            // its cell list from this array.
            settings.CellSettings = new ICellSettingsCommon[]
                                    {
                                        new LteCellSettings
                                        {
                                            // Both cells use physical cell ID 0, single antenna in
                                            // each direction, no noise and -85 dBm downlink power.
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            NoiseEnabled = false,
                                            DownlinkPower = -85.dBm()
                                        },
                                        new NrCellSettings
                                        {
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            NoiseEnabled = false,
                                            DownlinkPower = -85.dBm()
                                        }
                                    };

            // Option 3 deployment with EPS fallback off is the network layout both cells run
            // under.
            settings.NetworkSettings = new NetworkSettingsContainer()
                                       {
                                           DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false
                                       };

            // One sub-test with one time step, so the whole measurement runs inside a single 60
            // second step.
            settings.SubTests = new SubTestContainer[]
                                {
                                    new SubTestContainer()
                                    {
                                        TimeSteps = new TimeStepSettings[]
                                                    {
                                                        new TimeStepSettings()
                                                        {
                                                            Timeout = TimeSpan.FromSeconds(60.0),
                                                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                        }
                                                    }
                                    }
                                };

        // This reference location at latitude 0, longitude 0 and 0 m height holds only until the
        // GNSS scenario overrides it further down.
        settings.LbsSettings = new LbsSettingsContainer
                {
                  ReferenceLocation = new LocationSpherical(0.0.ContestDeg(), 0.0.ContestDeg(), 0.m()),
                  SignalingTransport = SignalingTransportMethod.Nas,
                  AngleFormat = PositionAngleFormat.WGS84
                };

	            // The explicit cast throws if the returned copy is not an IGnssTestScenario; all
	            // satellite edits below are made on that returned object.
	            var gnssScenario = ((IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy());
	            var satellitesCollection1 = gnssScenario.SatellitesCollection;

	            // All satellites are switched off first, so exactly the eight GPS satellites set
	            // below are active: PRN 1 at -141 dBm and PRNs 4, 11, 17, 19, 20, 23 and 28 at
	            // -146 dBm.
	            satellitesCollection1.DeactivateAllSatellites();

	            var satId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
	            satellitesCollection1.SetSatellitePower(satId1, -141.dBm());
	            satellitesCollection1[satId1].IsSimulated = true;

	            var satId2 = new SpaceVehicleId(GnssStandard.Gps, 4);
	            satellitesCollection1.SetSatellitePower(satId2, -146.dBm());
	            satellitesCollection1[satId2].IsSimulated = true;

	            var satId3 = new SpaceVehicleId(GnssStandard.Gps, 11);
	            satellitesCollection1.SetSatellitePower(satId3, -146.dBm());
	            satellitesCollection1[satId3].IsSimulated = true;

	            var satId4 = new SpaceVehicleId(GnssStandard.Gps, 17);
	            satellitesCollection1.SetSatellitePower(satId4, -146.dBm());
	            satellitesCollection1[satId4].IsSimulated = true;

	            var satId5 = new SpaceVehicleId(GnssStandard.Gps, 19);
	            satellitesCollection1.SetSatellitePower(satId5, -146.dBm());
	            satellitesCollection1[satId5].IsSimulated = true;

	            var satId6 = new SpaceVehicleId(GnssStandard.Gps, 20);
	            satellitesCollection1.SetSatellitePower(satId6, -146.dBm());
	            satellitesCollection1[satId6].IsSimulated = true;

	            var satId7 = new SpaceVehicleId(GnssStandard.Gps, 23);
	            satellitesCollection1.SetSatellitePower(satId7, -146.dBm());
	            satellitesCollection1[satId7].IsSimulated = true;

	            var satId8 = new SpaceVehicleId(GnssStandard.Gps, 28);
	            satellitesCollection1.SetSatellitePower(satId8, -146.dBm());
	            satellitesCollection1[satId8].IsSimulated = true;

	            // Inserted at index 0, which must exist before the second scenario is inserted at
	            // index 1.
	            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);

	            // Same pattern as the first scenario: PRN 1 at -141 dBm, PRNs 7, 8, 15, 17, 26, 27
	            // and 28 at -146 dBm, everything else off.
	            var gnssScenario2 = ((IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy());
	            var satellitesCollection2 = gnssScenario2.SatellitesCollection;

	            satellitesCollection2.DeactivateAllSatellites();

	            var satId9 = new SpaceVehicleId(GnssStandard.Gps, 1);
	            satellitesCollection2.SetSatellitePower(satId9, -141.dBm());
	            satellitesCollection2[satId9].IsSimulated = true;

	            var satId10 = new SpaceVehicleId(GnssStandard.Gps, 7);
	            satellitesCollection2.SetSatellitePower(satId10, -146.dBm());
	            satellitesCollection2[satId10].IsSimulated = true;

	            var satId11 = new SpaceVehicleId(GnssStandard.Gps, 8);
	            satellitesCollection2.SetSatellitePower(satId11, -146.dBm());
	            satellitesCollection2[satId11].IsSimulated = true;

	            var satId12 = new SpaceVehicleId(GnssStandard.Gps, 15);
	            satellitesCollection2.SetSatellitePower(satId12, -146.dBm());
	            satellitesCollection2[satId12].IsSimulated = true;

	            var satId13 = new SpaceVehicleId(GnssStandard.Gps, 17);
	            satellitesCollection2.SetSatellitePower(satId13, -146.dBm());
	            satellitesCollection2[satId13].IsSimulated = true;

	            var satId14 = new SpaceVehicleId(GnssStandard.Gps, 26);
	            satellitesCollection2.SetSatellitePower(satId14, -146.dBm());
	            satellitesCollection2[satId14].IsSimulated = true;

	            var satId15 = new SpaceVehicleId(GnssStandard.Gps, 27);
	            satellitesCollection2.SetSatellitePower(satId15, -146.dBm());
	            satellitesCollection2[satId15].IsSimulated = true;

	            var satId16 = new SpaceVehicleId(GnssStandard.Gps, 28);
	            satellitesCollection2.SetSatellitePower(satId16, -146.dBm());
	            satellitesCollection2[satId16].IsSimulated = true;

	            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

	            // Selects the scenario inserted at index 1; GetActiveScenario is read after this
	            // line, so the start time comes from that selection.
	            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
	            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

	            settings.LbsSettings.GnssSettings.TestEnable = true;
	            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Gnss3Gpp;
	            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
	            // Time of day is the GPS time of week modulo 86400 seconds; for example, a time of
	            // week of 200000 s gives 200000 % 86400 = 27200 s, so TimeOfDay is 07:33:20.
	            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
	            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
	            // The reference location comes from scenario 0, not from the active scenario 1,
	            // and replaces the zero location set earlier.
	            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Tolerances for the time-of-day handling: offsets up to 1800 ms, with a time jump of
            // 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time of 20 s sits 0.3 s below the 20.3 s ResponseTimeLimit
            // checked later.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is the case the metadata description names, and ETC reset is
            // sent once per measurement session.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerMeasurementSession;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are limited to 0 to 500 m height and to at most 3000 m from
            // the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.m();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.m();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.m();

            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SingleShotSynchronized;
            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy; residual
            // checks stay open with zero minimum residuals and null bounds. The two sigma entries
            // are kept even though UseSigmaEvaluation is set to false above.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                    new List<SigmaXitem> {new SigmaXitem(XSigma.Sigma67, 50, 67), new SigmaXitem(XSigma.Sigma95, 100, 95)},
                NumberOfIterations = 0
            };

            // Runs last so it sees the fully filled LBS container, including both scenarios and
            // all measurement values.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
