/*
 * Defines a GNSS positioning test case for an EN-DC setup with one LTE carrier in band 66 and one
 * NR carrier in band n71, running one moving scenario. The constructor fills the metadata,
 * ConfigureTestplanEditor narrows the test plan combinations, and InitializeSettings builds the
 * network, cell, sub-test, LBS and limit settings. Inside InitializeSettings the order matters:
 * the time step reuses the cell settings built just before it, and the measurement timing reads
 * the active GNSS scenario only after that scenario has been inserted and selected.
 */
#nullable enable

using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61413 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61413()
        {
            // The same id is stored as TestcaseId and passed to the release check, so both always
            // refer to this test case.
            Guid myTestcaseId = new("4FD3BC3D-7433-49FE-B73A-71941189B96D");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "61413",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.7-1 Moving scenario",
                TestcaseId = myTestcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(myTestcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with a named argument instead of a NullReferenceException on the first
            // configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two aggregated carriers, matching the one LTE plus one NR carrier requested below.
            const uint numberOfMaximumAggregatedCarriers = 2u;
            const ushort numberOfLteCarriers = 1;
            const ushort numberOfNrCarriers = 1;

            var testplanCellSetupner = configurator.SetupCellScenario(numberOfMaximumAggregatedCarriers);
            var cell = testplanCellSetupner.SetupEnDc(numberOfLteCarriers, numberOfNrCarriers);

            // Index 0 is the LTE carrier and index 1 the NR carrier; each is fixed to 20 MHz and
            // one band.
            cell.SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd66);

            cell.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20)
                .FilterBands(x => x == NrBand.N71);

            // The R&D extension applies only when availability is reported. It repeats the same
            // band filters, so its sweep over all bandwidths and low, mid and high channels stays
            // in band 66 and n71.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd66);

                cell.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N71);
            }

            // Only the Nn environmental condition is looped, in the R&D set as well.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd
                .All(); // do not set "Nl.All()" to avoid confusing report generator

            // Both UE-based and UE-assisted GNSS positioning are run as separate loop entries.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.GnssUeBased || x == GnssPositioningMethod.GnssUeAssisted)
                .Rnd
                .All();

            // Epb is the only signaling protocol, both in the standard set and in the R&D set.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x is SignalingProtocolType.Epb)
                .Rnd
                // don't do full combi for OTA modes 
                .Filter(x => x is SignalingProtocolType.Epb); // All others already fully covered by OTA
        }

        protected override void InitializeSettings()
        {
            // Option3 deployment with EPS fallback turned off.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // Two cells in LTE-then-NR order, both SISO, noise off, at -85 dBm downlink power.
            Settings.CellSettings =
            [
                new LteCellSettings
                {
                    // Both cells use physical cell id 0.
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
            ];

            // One sub-test with a single 60-second time step that reuses both cell settings.
            Settings.SubTests =
            [
                new SubTestContainer
                {
                    TimeSteps =
                    [
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    ],
                },
            ];

            // The zero reference location here is only a placeholder. It is replaced further down
            // by the scenario's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    latitude: new DoubleContest(0),
                    longitude: new DoubleContest(0),
                    altitude: Length.FromMeters(0)),
                SignalingTransport = SignalingTransportMethod.ViaTestbench,
                AngleFormat = PositionAngleFormat.Angle180,
            };
            // All satellite edits below are made on the copy returned by CreateWriteableCopy, and
            // that copy is then inserted.
            var myScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1.CreateWriteableCopy();
            var collection = myScenario.SatellitesCollection;
            // Every satellite is turned off first, so only the five GPS satellites below (7, 8,
            // 17, 27, 28) are simulated, each at -130 power.
            collection.DeactivateAllSatellites();
            var svIdMissingPreference = new SpaceVehicleId(GnssStandard.Gps, 7);
            collection.SetSatellitePower(svIdMissingPreference, new PowerLog(-130));
            collection[svIdMissingPreference].IsSimulated = true;
            var svIdMissingPreference8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            collection.SetSatellitePower(svIdMissingPreference8, new PowerLog(-130));
            collection[svIdMissingPreference8].IsSimulated = true;
            var svIdMissingPreference17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            collection.SetSatellitePower(svIdMissingPreference17, new PowerLog(-130));
            collection[svIdMissingPreference17].IsSimulated = true;
            var svIdMissingPreference27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            collection.SetSatellitePower(svIdMissingPreference27, new PowerLog(-130));
            collection[svIdMissingPreference27].IsSimulated = true;
            var svIdMissingPreference28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            collection.SetSatellitePower(svIdMissingPreference28, new PowerLog(-130));
            collection[svIdMissingPreference28].IsSimulated = true;
            // The edited scenario goes in at index 0. ActiveScenario is then set to 1, and
            // GetActiveScenario is called only after that.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, myScenario);
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Positioning;
            // The scenario date and time are taken from the active scenario's nominal start, so
            // the measurement clock matches the simulated sky.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds per day; for example, a
            // time of week of 100000 s gives 13600 s, which is 03:46:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Index 0 is where the edited scenario was inserted above, so the reference location
            // comes from that scenario.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2.0);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UaTime;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EtcReset;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // A moving-scenario measurement lasts 900 s, while each fix response may take up to
            // 240 s.
            this.Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            this.Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            // LPP reporting is requested with an infinite amount at 2-second intervals.
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration
            (
                LbsReportingAmountLpp.Infinite,
                LbsReportingIntervalLpp.Seconds2
            );

            // Altitude is kept between 0 m and 500 m, and random locations stay within 3000 m of
            // the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp =
                Gnss3GppTestCase.ConformanceTestCase5_1_3GppTables77_7_8_1_andTable79_7_8_2;

            // Pass limits are a 2.5 s response time and 101.3 m horizontal accuracy. Residual
            // checks are effectively disabled: the minimum count is zero and both bounds are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                [
                    new SigmaXitem(XSigma.x1, 50.0, 67),
                    new SigmaXitem(XSigma.x1, 100.0, 95),
                ],
                NumberOfIterations = 0,
            };

            // Initialize the container. This can be used to customize the default constellations or the
            // default reporting durations for each supportedGnss constellation as it provides access to the
            // container. If no changes are desired, this method does nothing.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
