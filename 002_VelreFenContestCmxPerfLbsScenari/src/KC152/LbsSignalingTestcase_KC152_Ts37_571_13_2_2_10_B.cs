/*
 * Defines one signaling test case for a GNSS positioning measurement over an NR cell. The
 * constructor fills in the test metadata. ConfigureTestplanEditor narrows which bands, bandwidths
 * and enum values the test plan editor offers. InitializeSettings fills Settings with one cell,
 * the network option, one sub-test, two satellite scenarios and the pass limits. Inside
 * InitializeSettings the order matters: the cell settings must exist before the time step copies
 * them, and both scenarios must be inserted before one is chosen as active and read back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case that supplies only metadata, editor rules and settings values to
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_10_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_10_B()
        {
            // The same id is used as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so the visibility lookup follows any change to this value.
            var testId = new Guid("a32e3e3a-42c5-4138-93ab-371026cab82f");
            // Metadata is built once here, so every instance carries the same description, product
            // and specification.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-10_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription =
                    "A-GPS & A-BDS Sensitivity Fine time assistance SA FR1 Cplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Throws before any configuration is applied, so a null configurator leaves the editor
            // untouched.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The returned configurator is kept so that cell 0 can be set up a second time in the
            // R&D branch below.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            // The band filter keeps a band only if it is in the FR1 enum set and is not None, so
            // None is dropped even if that set contains it.
            cellScenarioConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra R&D options for cell 0 (all bandwidths plus low, mid and high channels)
            // are added only when this availability check returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupNrCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions pass the filter, and Rnd.All then allows every one of
            // them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(
                    x => ((
                        x == EnvironmentalCondition.Nn ||
                         x == EnvironmentalCondition.Ll ||
                        x == EnvironmentalCondition.Ln ||
                        x == EnvironmentalCondition.Lh))).
                Rnd.All();
            // Only the Ms and Msa positioning methods pass, and Rnd.All allows both.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => (
             (x == GnssPositioningMethod.Ms ||
            x == GnssPositioningMethod.Msa)))
                .Rnd.All();
            // The protocol list is narrowed to one value, both by the main filter and by the Rnd
            // filter, so no other protocol can be chosen.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => ((x == SignalingProtocolType.KeyExchangeAndUplinkTransmission)))
                .Rnd.Filter(x => (
                    (x == SignalingProtocolType.KeyExchangeAndUplinkTransmission)));
        }

        protected override void InitializeSettings()
        {
            // One NR cell with SISO in both directions, no noise and a downlink power of -85 dBm.
            Settings.CellSettings = new[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            // One sub-test holding a single time step with a 60 second timeout.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };
            {
                // The scenario is edited as a writeable copy. All satellites are switched off
                // first, so only the six set up below are active: three GPS and three BeiDou.
                var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
                var svs = scenario.SatellitesCollection;
                svs.DeactivateAllSatellites();

                var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                svs.SetSatellitePower(sv1, -146.0.dBm());
                svs[sv1].IsSimulated = true;

                var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                svs.SetSatellitePower(sv2, -146.0.dBm());
                svs[sv2].IsSimulated = true;

                var sv26 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
                svs.SetSatellitePower(sv26, -146.0.dBm());
                svs[sv26].IsSimulated = true;

                var sv4 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
                // This BeiDou satellite is set to -141 dBm, 5 dB above the -146 dBm used for the
                // other five satellites in this scenario.
                svs.SetSatellitePower(sv4, -141.0.dBm());
                svs[sv4].IsSimulated = true;

                var sv8 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
                svs.SetSatellitePower(sv8, -146.0.dBm());
                svs[sv8].IsSimulated = true;

                var sv17 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
                svs.SetSatellitePower(sv17, -146.0.dBm());
                svs[sv17].IsSimulated = true;
                // Stored at index 0, which is the index later used for the reference location.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }

            {
                // Second scenario, built the same way: six satellites switched back on, all at
                // -146 dBm.
                var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
                var svs = scenario.SatellitesCollection;
                svs.DeactivateAllSatellites();

                var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                svs.SetSatellitePower(sv1, -146.0.dBm());
                svs[sv1].IsSimulated = true;

                var sv2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                svs.SetSatellitePower(sv2, -146.0.dBm());
                svs[sv2].IsSimulated = true;

                var sv24 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
                svs.SetSatellitePower(sv24, -146.0.dBm());
                svs[sv24].IsSimulated = true;

                var sv6 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
                svs.SetSatellitePower(sv6, -146.0.dBm());
                svs[sv6].IsSimulated = true;

                var sv10 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
                svs.SetSatellitePower(sv10, -146.0.dBm());
                svs[sv10].IsSimulated = true;

                var sv12 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
                svs.SetSatellitePower(sv12, -146.0.dBm());
                svs[sv12].IsSimulated = true;
                // Stored at index 1, the same value that ActiveScenario is set to next.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            }

            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario read back here supplies the start date and time of day for the
            // measurement.
            var scenario1 = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario1.NominalStartTime;
            // Reduces GPS time of week to seconds within a day, for example 100000 s mod 86400
            // gives 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario1.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference position comes from scenario 0 even though scenario 1 is active.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance is selected for the assistance data.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTimeAid;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Periodic2xParsPlotInterval;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.F7_5_MainDS;
            // A new limits container replaces any earlier one. The response time limit of 20.3 s
            // sits just above the 20 s response time given in the QoS setting.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer();
            Settings.LbsbsLimitsSettings.ResponseTimeLimit = TimeSpan.FromSeconds(20.3);
            Settings.LbsbsLimitsSettings.HorizontalAccuracy = Length.FromMeters(101.3);
            Settings.LbsbsLimitsSettings.MinimumNumberOfResiduals = 0;
            Settings.LbsbsLimitsSettings.MaximumResidual = null;
            Settings.LbsbsLimitsSettings.MinimumResidual = null;
            // The two single-sigma entries are kept here even though UseSigmaEvaluation was set to
            // false above.
            Settings.LbsbsLimitsSettings.SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
            {
                 new (XSigma.Singlesigma, 50,67),
                 new (XSigma.Singlesigma, 100,95),
            };
            Settings.LbsbsLimitsSettings.NumberOfIterations = 0;
            // Runs last, after every LbsSettings field above has been assigned, so the helper sees
            // the final values.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
