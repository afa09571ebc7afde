/*
 * Defines an LBS signaling test case with number 61411 that runs over one LTE cell and one NR cell
 * and checks GNSS position reports against fixed limits. The constructor fills the metadata,
 * ConfigureTestplanEditor narrows the bands, bandwidths and enum values the test plan editor may
 * offer, and InitializeSettings builds the cell, network, subtest, GNSS and limit settings. Within
 * InitializeSettings the order matters: the cell array must exist before the time step copies it,
 * and both GNSS scenarios must be inserted before one is made active and its start time is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// Name: EUTRA Performance Requirements
    /// Spec. Version: 1
    /// Testcase Nr.: 7.1.1 Mandatory Requirements for A-GNSS Capable UE
    /// Testcase Title: EUTRA Performance, Sensitivity, Dynamic range, Cold start sensitivity, Typical TTFF.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61411 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only sets Metadata; whether the case is shown comes from ReleaseDefinition for this
        /// GUID, and it stays hidden when its license is missing.
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61411()
        {
            // when changing this guid you also have to change the guid in the testcase-catalog (MMchemeTestcaseCatalog)
            Guid testcaseId = new Guid("9907A21C-F10D-45AD-AAD2-0890DCC74C54");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "61411",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.4-1 Dynamic Range",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }
        /// <summary>
        /// Narrows the editor's permutations to band 66 LTE on cell 0 and band n71 NR on cell 1,
        /// each at 20 MHz. It also fixes the environment to Nn, the positioning methods to UE-based
        /// and UE-assisted GNSS, and the protocol to LPP.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is used on every following line, so a null one is rejected up front
            // with the method's name in the message.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells are requested and EN-DC is set up on them; index 0 is then set up as LTE
            // and index 1 as NR, so these indices must stay in step with SetupCellScenario.
            var cellScenarioConfigurator = configurator.SetupCellScenario(2u).SetupEnDc(1, 1);

            cellScenarioConfigurator
                .SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd66);

            cellScenarioConfigurator
                .SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20)
                .FilterBands(x => x == NrBand.N71);

            //testplan editor - cell and band permutation
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Only when R&D availability is reported, the same two cells are opened to all
                // bandwidths and to low, mid and high channels, while the band filters stay the
                // same as in the standard setup.
                cellScenarioConfigurator
                .SetupLteCell(0)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd66);

                cellScenarioConfigurator
                .SetupNrCell(1)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N71);
            }

            // Nn is the only environmental condition left after the filter, so the R&D loop over
            // all values yields just that one.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd
                .All();

            //override settings in active RF scenario configurator
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.GnssUeBased || x == GnssPositioningMethod.GnssUeAssisted)
                .Rnd
                .All();

            //override settings in active RF scenario configurator
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => SignalingProtocolType.Lpp == x)
                .Rnd
                .Filter(x => SignalingProtocolType.Lpp == x);
        }


        /// <summary>
        /// Builds the complete settings for a single run. Later steps read values set earlier, for
        /// example the time step's cells and the active scenario's start time, so the order of
        /// statements should be kept.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Array order, LTE first and NR second, mirrors the editor's cell indices 0 and 1.
            // Both cells use SISO, have noise off and transmit at -85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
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
                    DownlinkPower = -85d.dBm()
                }
            };

            // Option 3 deployment goes with the EN-DC setup made in the editor, and EPS fallback
            // is switched off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with one time step; the step's cells are taken from the array assigned
            // just above, so CellSettings must be set first.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // A timeout of 60000 ms gives 60 s for the step. Cast throws
                            // InvalidCastException if either cell object is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromMilliseconds(60000),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // Transport is SMS and angles are in radians; the reference location given here is
            // replaced further down.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0), // will be overwritten by any GNSS test scenario
                SignalingTransport = SignalingTransportMethod.Sms,
                AngleFormat = PositionAngleFormat.Radian
            };

            // The predefined scenario is fetched with CreateWriteableCopy and cast to
            // IGnssTestScenario; the cast throws if the returned object does not implement that
            // interface.
            IGnssTestScenario testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satelliteCollection = testScenario1.SatellitesCollection;

            // Six GPS vehicles are given by number: 1, 11, 17, 19, 23 and 28.
            SpaceVehicleId sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            SpaceVehicleId sv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            SpaceVehicleId sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            SpaceVehicleId sv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            SpaceVehicleId sv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            SpaceVehicleId sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);

            // Existing activation is cleared before the six vehicles below each get a power and
            // are marked simulated.
            satelliteCollection.DeactivateAllSatellites();

            // Powers step down from -128.2 through -134 and -140, and the last three vehicles
            // share -146.
            satelliteCollection.SetSatellitePower(sv1, new PowerLog(-128.2));
            satelliteCollection[sv1].IsSimulated = true;

            satelliteCollection.SetSatellitePower(sv11, new PowerLog(-134));
            satelliteCollection[sv11].IsSimulated = true;

            satelliteCollection.SetSatellitePower(sv17, new PowerLog(-140));
            satelliteCollection[sv17].IsSimulated = true;

            satelliteCollection.SetSatellitePower(sv19, new PowerLog(-146));
            satelliteCollection[sv19].IsSimulated = true;

            satelliteCollection.SetSatellitePower(sv23, new PowerLog(-146));
            satelliteCollection[sv23].IsSimulated = true;

            satelliteCollection.SetSatellitePower(sv28, new PowerLog(-146));
            satelliteCollection[sv28].IsSimulated = true;

            // Scenario 1 goes in at index 0, and this insert must come before the one at index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // add test scenario 2.1 Default coordinates (scenario 2)
            IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // Scenario 2 repeats the same power ladder on vehicles 1, 7, 8, 17, 27 and 28.
            SatelliteCollection satelliteCollection2 = testScenario2.SatellitesCollection;

            SpaceVehicleId sat1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            SpaceVehicleId sat7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            SpaceVehicleId sat8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            SpaceVehicleId sat17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            SpaceVehicleId sat27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            SpaceVehicleId sat28 = new SpaceVehicleId(GnssStandard.Gps, 28);

            satelliteCollection2.DeactivateAllSatellites();

            satelliteCollection2.SetSatellitePower(sat1, new PowerLog(-128.2));
            satelliteCollection2[sat1].IsSimulated = true;

            satelliteCollection2.SetSatellitePower(sat7, new PowerLog(-134));
            satelliteCollection2[sat7].IsSimulated = true;

            satelliteCollection2.SetSatellitePower(sat8, new PowerLog(-140));
            satelliteCollection2[sat8].IsSimulated = true;

            satelliteCollection2.SetSatellitePower(sat17, new PowerLog(-146));
            satelliteCollection2[sat17].IsSimulated = true;

            satelliteCollection2.SetSatellitePower(sat27, new PowerLog(-146));
            satelliteCollection2[sat27].IsSimulated = true;

            satelliteCollection2.SetSatellitePower(sat28, new PowerLog(-146));
            satelliteCollection2[sat28].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // Index 1 selects the second scenario inserted above, so GetActiveScenario returns it
            // and its start time drives the measurement clock.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // GpsTimeOfWeek is read as seconds and reduced modulo 86400 to the time within its
            // day; for example 435600 s gives 435600 - 5 × 86400 = 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position is read from the scenario at index 0, not from the active
            // scenario, which replaces the (0,0,0) placeholder.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The maximum offset is set to 1800 ms and the time jump to 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested through the LPP QoS element is 20 s; the limit below
            // allows 20.3 s, which is 0.3 s more.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Absolute;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FullEtcReset;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes may range from 0 to 500 m, and a random location may lie up to 3000 m from
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Gps02;

            // Pass limits are 20.3 s for response time and 101.3 m for horizontal accuracy.
            // Residual checks need zero residuals and have no bounds, and the iteration count is
            // 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma63, 50, 67),
                    new SigmaXitem(XSigma.Sigma63, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // Runs after every LbsSettings field above has been assigned, so it sees the final
            // values.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

        }
    }
}
