/*
 * Defines a location-based-service test case that runs on a single NR FR1 cell and checks GNSS
 * position reports from GPS, Galileo and BeiDou satellites with coarse time assistance. The
 * constructor fills Metadata once. ConfigureTestplanEditor declares which bands, bandwidths,
 * environmental conditions, positioning methods and signaling protocols the test plan may loop
 * over. InitializeSettings fills the inherited Settings container with one cell, network options,
 * one subtest, two edited satellite scenarios (the second made active), measurement parameters and
 * pass limits. It then hands the LBS part to a shared default-initialization helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using MeasurementSettings = VelreFen.Contest.Technologies.Lbs.MeasurementSettings;
using CommonCellSettings = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.CommonCellSettings;
using NrCellSettings = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.NrCellSettings;
using TimeStepCellSettings = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.TimeStepCellSettings;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_13_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_13_B_UPL()
        {
            // The same id feeds TestcaseId and the release-visibility lookup, so the two cannot
            // disagree.
            var testcaseId = new Guid("4C96199A-2786-4ECC-B9CE-1B566939E15A");
            // The version is parsed strictly from the build's semantic version string, so a
            // malformed build version makes construction throw. The runtime info pairs 40 and 5
            // minutes.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.1-13_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Sensitivity Coarse time assistance SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        /// <summary>
        /// Overridden with a setter so the constructor can assign the metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // SetupNrCell(0) below addresses the cell at index 0 of this scenario, matching the
            // single cell that InitializeSettings places in CellSettings.
            ICellScenarioConfigurator cellseupbandwithloop = configurator.SetupCellScenario(1);

            // Bands are limited to FR1 enumeration values, and NrBand.None is excluded explicitly
            // in case the FR1 list contains it.
            cellseupbandwithloop
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the availability check returns true does the Rnd view enable every
            // bandwidth and the low, mid and high channel positions.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellseupbandwithloop.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions pass the filter, and All is then applied on the Rnd
            // view.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x is EnvironmentalCondition.Nn ||
                             x is EnvironmentalCondition.Ll ||
                             x is EnvironmentalCondition.Ln ||
                             x is EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only two positioning methods are offered: standalone GPS, and standalone GPS with
            // Galileo.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x is GnssPositioningMethod.StandAloneGps ||
                             x is GnssPositioningMethod.StandAloneGpsGalileo)
                 .Rnd.All();

            // The same two control-plane protocols are filtered twice, once on the loop and once
            // on its Rnd view, so both views offer the same pair.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x is SignalingProtocolType.ControlPlaneRrc ||
                             x is SignalingProtocolType.ControlPlaneEpcc)
                .Rnd
                .Filter(x => x is SignalingProtocolType.ControlPlaneRrc ||
                             x is SignalingProtocolType.ControlPlaneEpcc);
        }

        protected override void InitializeSettings()
        {
            // Every assignment below writes into the inherited Settings object through this alias.
            var container = Settings;

            container.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings()
                {
                    // Physical cell id 0, SISO in both directions, noise off and -85 dBm downlink
                    // power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
            };
            // Option 2 deployment without EPS fallback.
            container.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            container.SubTests = new[]
            {
                new SubTestContainer()
                {
                    // The time step's Cells must be built after CellSettings above; Cast throws
                    // InvalidCastException if the cell object does not implement
                    // TimeStepCellSettings.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings()
                        {
                            // Sixty seconds is the only time step's timeout.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                },
            };

            // This zero reference location is only a placeholder, because it is replaced with
            // scenario 0's default reference position further down.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.InDeviceMessage,
                AngleFormat = PositionAngleFormat.DegLatLonAndMeterAltitude,
            };

            // The predefined scenario is cast to its read-only interface, and a writable copy is
            // created; the satellite edits below are made on that copy, which is then inserted at
            // index 0.
            var scenario = ((IReadOnly<IGnssTestScenario>)VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();
            var scenarioSats = scenario.SatellitesCollection;

            // Clearing activation first means that only the six satellites configured next get a
            // power and the simulated flag.
            scenarioSats.DeactivateAllSatellites();

            // Each satellite gets a power first and is then marked simulated through the
            // collection indexer. Here two GPS satellites get -141 and -146, two Galileo
            // satellites -146, and two BeiDou satellites -139 and -144.
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            scenarioSats.SetSatellitePower(sat1,
                new PowerLog(-141.0));
            scenarioSats[sat1].IsSimulated = true;
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            scenarioSats.SetSatellitePower(sat2,
                new PowerLog(-146.0));
            scenarioSats[sat2].IsSimulated = true;
            var sat3 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            scenarioSats.SetSatellitePower(sat3, new PowerLog(-146.0));
            scenarioSats[sat3].IsSimulated = true;
            var sat4 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            scenarioSats.SetSatellitePower(sat4, new PowerLog(-146.0));
            scenarioSats[sat4].IsSimulated = true;
            var sat5 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            scenarioSats.SetSatellitePower(sat5,
                new PowerLog(-139.0));
            scenarioSats[sat5].IsSimulated = true;
            var sat6 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            scenarioSats.SetSatellitePower(sat6, new PowerLog(-144.0));
            scenarioSats[sat6].IsSimulated = true;
            // Update the scenario in the 'writable' type
            container.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            // The second scenario is built the same way, with GPS 1 and 8, Galileo 26 and 30, and
            // BeiDou 25 and 27. Their powers are -141, -146, -146, -146, -144 and -144.
            var scenario1 = ((IReadOnly<IGnssTestScenario>)VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();
            var scenarios1Sats = scenario1.SatellitesCollection;

            scenarios1Sats.DeactivateAllSatellites();

            var sat7 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            scenarios1Sats.SetSatellitePower(sat7,
                new PowerLog(-141.0));
            scenarios1Sats[sat7].IsSimulated = true;
            var sat8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            scenarios1Sats.SetSatellitePower(sat8,
                new PowerLog(-146.0));
            scenarios1Sats[sat8].IsSimulated = true;
            var sat9 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            scenarios1Sats.SetSatellitePower(sat9, new PowerLog(-146.0));
            scenarios1Sats[sat9].IsSimulated = true;
            var sat10 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            scenarios1Sats.SetSatellitePower(sat10, new PowerLog(-146.0));
            scenarios1Sats[sat10].IsSimulated = true;
            var sat11 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            scenarios1Sats.SetSatellitePower(sat11,
                new PowerLog(-144.0));
            scenarios1Sats[sat11].IsSimulated = true;
            var sat12 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            scenarios1Sats.SetSatellitePower(sat12,
                new PowerLog(-144.0));
            scenarios1Sats[sat12].IsSimulated = true;
            // Update the scenario in the 'writable' type
            container.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);
            // Index 1 selects the second scenario, so this must follow its insertion;
            // GetActiveScenario then returns it.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;

            var measurementEnvironment = container.LbsSettings.GnssSettings.GetActiveScenario();

            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.ConformanceTests3;
            // Start time and time of day come from the active scenario, while the reference
            // location below comes from scenario 0.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = measurementEnvironment.NominalStartTime;
            // Time of day is the GPS time of week folded into one day, for example 200000 s %
            // 86400 = 27200 s, which is 07:33:20.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(measurementEnvironment.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            container.LbsSettings.ReferenceLocation =
                container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day handling allows a maximum offset of 1800 ms and a 120 s jump.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS request asks for horizontal accuracy 19 and a 20 s response time; the
            // response limit below is 20.3 s.
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is selected, together with the reset-sending schedule
            // described by the enum value on the next line.
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency =
                EtcResetSendingFrequencyType.OnceBeforeAcquisitionAssistanceSendingAndOnceInParallelToThat;
            // A single-shot report is requested, and sigma evaluation is turned off.
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude spans 0 to 500 m, and the random location may lie up to 3000 m from the
            // reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.UeConformanceTestCaseScenario1DiagenoseTimeOffSet;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // bounds are null, residual and iteration counts are zero, and two sigma entries are
            // given.
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MaximumResidual = null,
                MinimumResidual = null,
                MinimumNumberOfResiduals = 0,
                NumberOfIterations = 0,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                    {(new SigmaXitem(XSigma.x67, 50, 67)), (new SigmaXitem(XSigma.x67, 100, 95))}
            };

            // Runs last, after every LBS field above has been set, so the helper sees the final
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
