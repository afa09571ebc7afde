/*
 * Defines one GNSS signaling test case for an EN-DC setup with one LTE cell and one NR cell,
 * limited to FR1 NR bands. The constructor fills the test metadata. ConfigureTestplanEditor builds
 * the cell topology and limits the environmental-condition, positioning-method and
 * signaling-protocol loops. InitializeSettings fills this.Settings in a fixed order: cell
 * settings, network, sub-tests, LBS container, two satellite scenarios, measurement parameters and
 * limits. Later steps read values set earlier, such as the cell array and the active scenario, so
 * the order of assignments matters.
 */
using System;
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
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_12_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_12_UPL()
        {
            // The same Guid is used as TestcaseId and as the key for the ReleaseDefinition
            // visibility check, so both stay in step if it ever changes.
            var testId = new Guid("B63B09B0-A531-48DD-B3AF-7CABD0E026A9");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-12_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: everything below dereferences configurator, so a null argument is
            // rejected with a message naming this method.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are requested here, and SetupEnDc below splits them as one LTE plus one NR
            // (1 + 1 = 2). Index 0 is then addressed as the LTE cell and index 1 as the NR cell.
            var cellScenario = configurator.SetupCellScenario(2);

            var cellScenarioWithCa = cellScenario.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            _ = cellScenarioWithCa
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell keeps only bands that appear in the FR1 enum list and are not
            // NrBand.None, so the editor never offers FR2 bands or an empty band.
            _ = cellScenarioWithCa
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // R&D options are added only when the provider reports availability. The same cells 0
            // and 1 are fetched again, and all bandwidths plus low, mid and high channels are
            // enabled on each.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = cellScenarioWithCa.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().Nop();

                _ = cellScenarioWithCa.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().Nop();
            }

            // Of the EnvironmentalCondition values, only Nn, Ll, Ln and Lh pass the filter.
            _ = configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd
                .All();

            // Only the Mobile and Standalone positioning methods remain in the loop.
            _ = configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => (x == GnssPositioningMethod.Mobile) || (x == GnssPositioningMethod.Standalone)).Rnd
                .All();

            // Only Lpp and Lcs remain; the same predicate is applied before and after Rnd.
            _ = configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => (x == SignalingProtocolType.Lpp) || (x == SignalingProtocolType.Lcs)).Rnd
                .Filter(x => (x == SignalingProtocolType.Lpp) || (x == SignalingProtocolType.Lcs));
        }

        protected override void InitializeSettings()
        {
            // Both cells use SISO in both directions, noise off and -85 dBm downlink power. The
            // array must be assigned before SubTests, because the time step below casts these same
            // objects.
            _ = this.Settings.CellSettings = new ICellSettingsCommon[] {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Option3 deployment with EPS fallback off, which matches the one LTE plus one NR
            // EN-DC layout requested in the editor.
            _ = this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with one time step, so the whole run uses a single cell configuration.
            _ = this.Settings.SubTests = new SubTestContainer[] {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The step times out after 60 seconds. Cast<TimeStepCellSettings>
                            // throws InvalidCastException when ToArray enumerates an element that
                            // is not a TimeStepCellSettings, so each cell settings class used
                            // above has to be of that type.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    } }
            };

            // The zero reference location set here is overwritten further down with scenario 0's
            // default reference position.
            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Lcs,
                AngleFormat = PositionAngleFormat.FixedFractions,
            };

            // Edits go to the object returned by CreateWriteableCopy. DeactivateAllSatellites runs
            // first, so only the six vehicles configured next are active in this scenario.
            var firstScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var satCollectionFirstScenario = firstScenario.SatellitesCollection;
            satCollectionFirstScenario.DeactivateAllSatellites();

            // Each vehicle gets a power level and is then marked simulated. One GPS vehicle is at
            // -141 and the other five are at -146, a 5 dB step. The pattern is two GPS, two
            // Galileo and two GLONASS vehicles.
            var gpsSat = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollectionFirstScenario.SetSatellitePower(gpsSat, new PowerLog(-141.0));
            satCollectionFirstScenario[gpsSat].IsSimulated = true;

            var gpsSat2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCollectionFirstScenario.SetSatellitePower(gpsSat2, new PowerLog(-146.0));
            satCollectionFirstScenario[gpsSat2].IsSimulated = true;

            var galSat1 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satCollectionFirstScenario.SetSatellitePower(galSat1, new PowerLog(-146.0));
            satCollectionFirstScenario[galSat1].IsSimulated = true;

            var galSat2 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satCollectionFirstScenario.SetSatellitePower(galSat2, new PowerLog(-146.0));
            satCollectionFirstScenario[galSat2].IsSimulated = true;

            var gluSat1 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            satCollectionFirstScenario.SetSatellitePower(gluSat1, new PowerLog(-146.0));
            satCollectionFirstScenario[gluSat1].IsSimulated = true;

            var gluSat2 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollectionFirstScenario.SetSatellitePower(gluSat2, new PowerLog(-146.0));
            satCollectionFirstScenario[gluSat2].IsSimulated = true;

            // The first scenario is stored at index 0, and index 0 is later read for the reference
            // position.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, firstScenario);

            // Built the same way as the first scenario, with the same power pattern (one GPS at
            // -141, the rest at -146) but a different set of vehicles.
            var secondScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var satCollectionSecondScenario = secondScenario.SatellitesCollection;
            satCollectionSecondScenario.DeactivateAllSatellites();

            var gpsSat3 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satCollectionSecondScenario.SetSatellitePower(gpsSat3, new PowerLog(-141.0));
            satCollectionSecondScenario[gpsSat3].IsSimulated = true;

            var gpsSat4 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollectionSecondScenario.SetSatellitePower(gpsSat4, new PowerLog(-146.0));
            satCollectionSecondScenario[gpsSat4].IsSimulated = true;

            var galSat3 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satCollectionSecondScenario.SetSatellitePower(galSat3, new PowerLog(-146.0));
            satCollectionSecondScenario[galSat3].IsSimulated = true;

            var galSat4 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satCollectionSecondScenario.SetSatellitePower(galSat4, new PowerLog(-146.0));
            satCollectionSecondScenario[galSat4].IsSimulated = true;

            var gluSat3 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satCollectionSecondScenario.SetSatellitePower(gluSat3, new PowerLog(-146.0));
            satCollectionSecondScenario[gluSat3].IsSimulated = true;

            var gluSat4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollectionSecondScenario.SetSatellitePower(gluSat4, new PowerLog(-146.0));
            satCollectionSecondScenario[gluSat4].IsSimulated = true;

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

            // Index 1, the second scenario, becomes active. GetActiveScenario must be called after
            // this assignment so that the start time used below comes from that scenario.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var simulationScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance3Gpp;
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = simulationScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time of day. For example,
            // 90000 s gives 3600 s, which is 01:00:00.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(simulationScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position comes from scenario 0 even though scenario 1 is the active
            // one.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested LPP response time is 20 s, while ResponseTimeLimit below allows 20.3
            // s.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterAllLteCellReselectionSteps;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude is bounded to between 0 and 500 m, and random locations may lie up to 3000
            // m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Eio2_5;
            // Pass/fail limits: a 20.3 s response time and 101.3 m horizontal accuracy. The
            // residual checks are set to zero or null. Sigma items are supplied even though
            // UseSigmaEvaluation is set to false above.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>
                {
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.XSigma50, 50.0, 67),
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.XSigma50, 100.0, 95),
                },
                NumberOfIterations = 0,
            };
            // Runs last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
