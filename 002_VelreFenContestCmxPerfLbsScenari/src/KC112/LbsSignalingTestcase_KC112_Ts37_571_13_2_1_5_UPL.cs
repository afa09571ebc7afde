/*
 * Defines a GNSS sensitivity testcase with GPS and GLONASS satellites, coarse time assistance and
 * user-plane signaling over a two-cell LTE plus NR setup. The constructor publishes the testcase
 * identity, version and visibility through Metadata. ConfigureTestplanEditor declares the cells,
 * bands and looped conditions that a test plan may vary. InitializeSettings fills the inherited
 * Settings object with cell, network, subtest, GNSS scenario, measurement and limit values. It
 * inserts two satellite scenarios at indices 0 and 1 and makes index 1 the active one, so the
 * timing values later read from the active scenario come from the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed testcase whose behavior beyond these three members comes from
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_5_UPL : LbsGnssSignalingTestcaseBase
    {
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Builds the metadata once per instance.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_5_UPL()
        {
            // The same GUID serves as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
            var guid = new Guid("E917B816-5611-4CD4-A5AC-633B0AED3153");
            // The version is parsed from GitVersionInformation.SemVer with
            // SemVersionStyles.Strict, which throws if that string is not a strict semantic
            // version. RuntimeInfo receives two durations of 40 and 5 minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-5_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(new TimeSpan(0, 40, 0), new TimeSpan(0, 5, 0)),
                IsVisibleWhenLicenseMissing=true
            };
        }

        /// <summary>
        /// Declares the editable scenario: two cells with EN-DC, then loops over environment,
        /// positioning method and SUPL version.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before anything is set up.
            if (configurator == null) { throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");}

            // Configuration of default Scenario.

            var cellConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // Cell index 0 of the two-cell scenario is configured as the LTE cell.
            cellConfigurator.SetupLteCell(0)
                            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Cell index 1 is the NR cell, and its band list keeps only FR1 values, with
            // NrBand.None explicitly excluded.
            cellConfigurator.SetupNrCell(1)
                            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options below are added only when this availability check returns true.
            // Otherwise the cells keep just the per-band bandwidth providers set above.
            if(RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {

                // Both cells get all bandwidths and low, mid and high channel choices, each chain
                // ending with Nop.
                cellConfigurator.SetupLteCell(0).Rnd
                                                .EnableAllBandwidths()
                                                .SetChannelTypeLowMidHigh()
                                                .Nop();

                cellConfigurator.SetupNrCell(1).Rnd
                                                .EnableAllBandwidths()
                                                .SetChannelTypeLowMidHigh()
                                                .Nop();
            }


            // Restricts the environmental condition loop to four values: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => (x == EnvironmentalCondition.Nn ||
                                     x == EnvironmentalCondition.Ll ||
                                     x == EnvironmentalCondition.Ln ||
                                     x == EnvironmentalCondition.Lh))
                        .Rnd
                        .All();

            // Both UE-assisted and UE-based positioning are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Ue_Assisted ||
                                     x == GnssPositioningMethod.Ue_Based)
                        .Rnd
                        .All();

            // The SUPL version loop is limited to V1 and V2, with the same filter applied before
            // and after Rnd.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(y => y == SignalingProtocolType.SuplV1 || y == SignalingProtocolType.SuplV2)
                        .Rnd
                        .Filter(y => y == SignalingProtocolType.SuplV1 || y == SignalingProtocolType.SuplV2);
        }

        /// <summary>
        /// Fills Settings in order: cells, network, subtests, GNSS scenarios, measurement
        /// parameters, limits, and finally the container initialization.
        /// </summary>
        protected override void InitializeSettings()
        {
            // lbsSettings refers to Settings, so every assignment below writes into the testcase's
            // settings.
            var lbsSettings = Settings;

            // One LTE and one NR cell, matching cell indices 0 and 1 above. Both use SISO, no
            // noise and a downlink power of -85 dBm.
            lbsSettings.CellSettings = new ICellSettingsCommon[] {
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

            // Option3 deployment without EPS fallback, consistent with the EN-DC cell setup.
            lbsSettings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };

            // Subtest container definition
            lbsSettings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // A single subtest with a single time step.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The step times out after 60 seconds. Its Cells reuse the cell
                            // settings objects through Cast, which throws InvalidCastException
                            // unless each one is a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                },
            };


            // Test Plan Definition - independent of ToD in this testcase
            lbsSettings.LbsSettings = new LbsSettingsContainer { ReferenceLocation = new LocationSpherical(0, 0, 0), SignalingTransport = SignalingTransportMethod.UserPlane, AngleFormat = PositionAngleFormat.dms };

            // Edits go to the object returned by CreateWriteableCopy.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy<IGnssTestScenario>();

            var satCol1 = scenario1.SatellitesCollection;
            // Every satellite is deactivated first, so only the six configured below take part in
            // scenario 1.
            satCol1.DeactivateAllSatellites();

            var satIdOne = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 is set to -141, which is 5 dB stronger than the other five satellites at
            // -146.
            satCol1.SetSatellitePower(satIdOne, new PowerLog(-141));
            // Each satellite gets both a power and IsSimulated set to true.
            satCol1[satIdOne].IsSimulated = true;

            var satIdTwo = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCol1.SetSatellitePower(satIdTwo, new PowerLog(-146));
            satCol1[satIdTwo].IsSimulated = true;

            var satIdThree = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCol1.SetSatellitePower(satIdThree, new PowerLog(-146));
            satCol1[satIdThree].IsSimulated = true;

            var satidFour = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCol1.SetSatellitePower(satidFour, new PowerLog(-146));
            satCol1[satidFour].IsSimulated = true;

            var satidFive = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol1.SetSatellitePower(satidFive, new PowerLog(-146));
            satCol1[satidFive].IsSimulated = true;

            var satidSix = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol1.SetSatellitePower(satidSix, new PowerLog(-146));
            satCol1[satidSix].IsSimulated = true;

            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // Scenario 2 follows the same pattern as scenario 1: deactivate all satellites, then
            // enable six, with one GPS satellite at -141 and the rest at -146.
            var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy<IGnssTestScenario>();
            var satCol2 = scenario2.SatellitesCollection;
            satCol2.DeactivateAllSatellites();

            var satIdSeven = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCol2.SetSatellitePower(satIdSeven, new PowerLog(-141));
            satCol2[satIdSeven].IsSimulated = true;

            var satIdEight = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCol2.SetSatellitePower(satIdEight, new PowerLog(-146));
            satCol2[satIdEight].IsSimulated = true;

            var satIdNine = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCol2.SetSatellitePower(satIdNine, new PowerLog(-146));
            satCol2[satIdNine].IsSimulated = true;

            var satIdEleven = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satCol2.SetSatellitePower(satIdEleven, new PowerLog(-146));
            satCol2[satIdEleven].IsSimulated = true;

            var satIdTwelve = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCol2.SetSatellitePower(satIdTwelve, new PowerLog(-146));
            satCol2[satIdTwelve].IsSimulated = true;

            var satIdThirteen = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCol2.SetSatellitePower(satIdThirteen, new PowerLog(-146));
            satCol2[satIdThirteen].IsSimulated = true;

            // Scenario 2 goes to index 1, the index chosen as active just below.
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // choose second scenario since measurement time interval shorter than measurement time interval in first scenario
            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Because ActiveScenario is 1, actScenario is scenario2.
            var actScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();

            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            // The scenario date is the active scenario's nominal start time.
            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = actScenario.NominalStartTime;

            // The time of day is the GPS time of week modulo one day. For example, 200000 s gives
            // 200000 - 2*86400 = 27200 s, which is 07:33:20.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(actScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            //3GPP TS 36.171 7.4.2.5 / TS 38.171 4.3.5, 3GPP 37.571-1 subclause 13.2.1.5
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day settings allow a maximum offset of 1.8 s and a time jump of 120 s.
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // QoS assumption after 9.1.5.3 - see 3GPP 37.571-1 subclause 6.2.1 "As an example, the values specified as part of ..."
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Coarse time assistance is used, and the ETC reset is sent for all SUPL sessions.
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AllSuplSessions;

            // Each fix is a single-shot report.
            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 m and 500 m altitude.
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = Length.FromMeters(0);
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = Length.FromMeters(500);
            // Positions may be offset up to 3000 m from the reference position.
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = Length.FromMeters(3000);
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CommonEnvironmentAndAssitance;

            // Pass limits are a response time of 20.3 s and a horizontal accuracy of 101.3 m.
            // Residual checks are zeroed or null. The sigma items pair 50 with 67.0 and 100 with
            // 95.0 as percentages.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> {
                    new SigmaXitem(XSigma.Percentage, 50, 67.0),
                    new SigmaXitem(XSigma.Percentage, 100, 95.0)
                },
                NumberOfIterations = 0
            };

            // Runs last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
