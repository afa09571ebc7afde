namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using System.Linq;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Testcase 13.7.8 of KDB320.
    /// </summary>
    /// <remarks>PRD_3GPP_FR2_eLCS_C_Plane_Test_Cases</remarks>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_8 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_8()
        {
            // The same GUID is both the test id and the key for release visibility, so changing it
            // affects both.
            Guid testId = new Guid("9B15C79B-95E0-4412-AEF6-C3B7FF09A20E");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-8",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription =
                    "A-GPS & A-GAL Moving scenario and periodic update EN-DC Fr1 CPlane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Reject a null configurator up front, because every step below dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells in EN-DC: index 0 is the LTE anchor and index 1 is the NR cell, matching
            // the setup calls below.
            var cell = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            cell.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR1 NR bands are offered, with NrBand.None excluded so a real band is always
            // chosen.
            cell.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and channel options are added only when R&D availability is
            // reported for this test case.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cell.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only the Nn, Ll, Ln and Lh environmental conditions are offered.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedPositioning || x == GnssPositioningMethod.StandalonePositioning).Rnd.All();
            // Both the normal and R&D loops are limited to UserPlaneLcsLpp.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.UserPlaneLcsLpp).Rnd.Filter(x => x == SignalingProtocolType.UserPlaneLcsLpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The LTE and NR cells both use physical cell id 0 at -85 dBm with noise off.
                    // They are separate cells, so the identical ids are on different RATs.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    DownlinkPower = -85.dBm(),
                    NoiseEnabled = false,
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    DownlinkPower = -85.dBm(),
                    NoiseEnabled = false,
                },
            };

            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // UseCaseSpecific for A-GPS & A-GAL
                            Timeout = TimeSpan.FromSeconds(60),
                            // No operation on BlockSrs on Cmw
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // SMART: $2592716$ LBS UI Re-work
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.DegWgs84(), 0.DegWgs84(), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.ControlPlane, // SPEC -> Ts37_571-1 Sub clause 6.3.3.2.3.1-1
                AngleFormat = PositionAngleFormat.Positive //SPEC 3GPP TS 37.570 V17.5.0 (2022-09)
            };

            // 1.Enable A-GPS service
            // 2.Enable A-GAL service
            // 3.Recommended scenario network lab gnss conformance scenario 5 for the SPEC subclause 7.subtest8
            IGnssTestScenario scenarioGnssFsimBase = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest8.CreateWriteableCopy();
            SatelliteCollection satellites = scenarioGnssFsimBase.SatellitesCollection;
            // Deactivate every satellite first, so that only the six vehicles set below are
            // simulated. Anything the base scenario had active would otherwise stay on.
            satellites.DeactivateAllSatellites();

            // 12.Make sure GPS_G01 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gps_svId01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // GPS vehicles are set to -128.5 and Galileo vehicles to -127, so Galileo runs 1.5 dB
            // stronger. A power only takes effect together with IsSimulated = true.
            satellites.SetSatellitePower(gps_svId01, new PowerLog(-128.5));
            satellites[gps_svId01].IsSimulated = true;

            // 13.Make sure GPS_G08 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gps_svId08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(gps_svId08, new PowerLog(-128.5));
            satellites[gps_svId08].IsSimulated = true;

            // 14.Make sure GPS_G26 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gps_svId26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites.SetSatellitePower(gps_svId26, new PowerLog(-128.5));
            satellites[gps_svId26].IsSimulated = true;

            // 15.Make sure GAL_E15 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gal_svId15 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satellites.SetSatellitePower(gal_svId15, new PowerLog(-127d));
            satellites[gal_svId15].IsSimulated = true;

            // 16.Make sure GAL_E26 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gal_svId26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites.SetSatellitePower(gal_svId26, new PowerLog(-127d));
            satellites[gal_svId26].IsSimulated = true;

            // 17.Make sure GAL_E30 is simulated according to Table 13.1.1.2-6 Gal-SVs and GPS-SVs visibility
            var gal_svId30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites.SetSatellitePower(gal_svId30, new PowerLog(-127d));
            satellites[gal_svId30].IsSimulated = true;

            // The edited scenario is inserted at the front of the list, ahead of any scenarios
            // already present.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(
                index: 0,
                testScenario: scenarioGnssFsimBase);

            // Set the active index only after the insert at position 0, because the insert changes
            // which scenario each index refers to. The scenario is read back on the next line,
            // after the index is set.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Everything that follows takes its start time from the scenario selected here, so
            // this read must stay after the ActiveScenario assignment.
            IGnssTestScenario scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ConformanceScenario;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // GPS time of week counts seconds from the start of the week, so taking it modulo
            // 86400 (seconds per day) leaves the time within the current day. For example, 200000
            // s % 86400 = 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // The scenario start is taken as system time 0, so scenario times count from the test
            // start.
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This overrides the 0°/0°/0 m reference location given in the LbsSettings
            // initializer. It takes the default position of the scenario at position 0, which is
            // the copy inserted above.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Anything according to SPEC Ts37_571-1 Clause 13.1.3.2.3.1
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // Together with MaximumOffset4ToD, this sets how far the time of day may be offset or
            // jump during the test.
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The requested accuracy is 13, while the horizontal accuracy limit below is 51.3 m.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13; // SPEC
            // The requested response time is 2 s, while the pass limit below allows 2.5 s.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2d);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssAndCellular; // case B) A-GPS & A-GAL GNSS and Cellbased time assistance
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AssistDataDelivery; // SPEC
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The 15 min measurement must fit inside the 20 min runtime declared in the metadata.
            this.Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromMinutes(15);
            // 4 * 60 = 240 s allowed for a fix response, far longer than the 2 s QoS response
            // time.
            this.Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(4 * 60);
            // Infinite reports at a 2 s interval over the 15 min measurement give about 450 fixes
            // to evaluate.
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(
                LbsReportingAmountLpp.Infinite,
                LbsReportingIntervalLpp.Seconds2);

            // Common SPEC: $5334689$ [SPEC Changes]
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            // Altitude range is 0 to 500 m, and random locations stay within 3000 m of the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            // Testcase specific values
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase6_2;

            // Limits describes the expected result outcome of a all testcases all measurements that are dependent of the testcase.
            // This is compared at the end to decide SRV or not SRV, here is where to change base line of this testcase and conditions.
            // If the testcase performs better than the thresholds -> SRV -> TC passed
            // If the testcase performs equal or worse than the thresholds -> not SRV -> TC failed
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),

                // According to TS37.571 Ed.8 13.7.7.3 OFF
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() // Values from CRIG25-19 chapter 14.1
                {
                    // for 67% of all tested location fixes it is expected that the calculated horizontal position errors are less than or equal to 50 m
                    new SigmaXitem(XSigma.Dual, 50, 67),
                    new SigmaXitem(XSigma.Dual, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // This runs last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
