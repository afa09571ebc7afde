/*
 * Defines one location-test case over a two-cell LTE plus NR setup. The constructor fills fixed
 * metadata. ConfigureTestplanEditor narrows which bands, conditions, methods and protocols the
 * editor loops offer. InitializeSettings writes into the shared Settings object in order: cells,
 * network, one subtest that reuses the cell array, LBS settings, and two GNSS satellite scenarios.
 * It then selects scenario index 1 and takes timing from it, sets pass limits, and finally hands
 * the LBS container to LbsContainerGnssSupport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_12_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_12_UPL()
        {
            // One GUID serves both as TestcaseId and as the key for the release-visibility lookup,
            // so changing it changes both together.
            Guid testcaseId = new Guid("329DE09C-B078-4A7D-85A4-B43C0295BA97");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Dynamic Range EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(40),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)
                ),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Null check runs before any configurator call, so a null argument fails with the
            // parameter name rather than deeper in the setup.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells in one EN-DC scenario; index 0 is set up as LTE and index 1 as NR on the
            // following lines.
            var scenarioEndc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            scenarioEndc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // A band stays only if it is in the FR1 value list and is not NrBand.None, so None is
            // dropped even if the FR1 list contains it.
            scenarioEndc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D-only options (all bandwidths, low/mid/high channels) are added only when the
            // availability provider returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioEndc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                scenarioEndc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions pass the filter, and Rnd.All applies to that
            // filtered set.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedGnssMsA || x == GnssPositioningMethod.AgaloMsA).Rnd.All();
            // The Rnd filter repeats the same LPP/RRC condition as the main filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc);
        }

        protected override void InitializeSettings()
        {
            // Local alias; every assignment below writes into the same Settings object.
            var settings = Settings;

            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells share PhysicalCellId 0, SISO antennas, no noise and −85 dBm
                    // downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Must come after CellSettings is assigned, since the time step reads it. Cast throws
            // InvalidCastException if a cell setting is not a TimeStepCellSettings.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This zero reference location is overwritten further down by scenario 0's
            // DefaultReferencePosition.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.RrcCont,
                AngleFormat = PositionAngleFormat.DegreesDecimal
            };

            {
                // Edits go to the object returned by CreateWriteableCopy, and that object is what
                // gets inserted at index 0.
                var scenarioTime1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
                var satellites = scenarioTime1.SatellitesCollection;
                // Deactivating everything first means only the six satellites set below get power
                // and simulation settings.
                satellites.DeactivateAllSatellites();

                var satelliteGps20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                // Each constellation gets one stronger and one −146 satellite. For GPS here the
                // gap is −128.2 − (−146) = 17.8 dB, for Galileo 19.3 dB and for GLONASS 15.3 dB.
                satellites.SetSatellitePower(satelliteGps20, new PowerLog(-128.2));
                satellites[satelliteGps20].IsSimulated = true;

                var satelliteGps32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
                satellites.SetSatellitePower(satelliteGps32, new PowerLog(-146));
                satellites[satelliteGps32].IsSimulated = true;

                var satelliteGalileo5 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
                satellites.SetSatellitePower(satelliteGalileo5, new PowerLog(-126.7));
                satellites[satelliteGalileo5].IsSimulated = true;

                var satelliteGalileo18 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
                satellites.SetSatellitePower(satelliteGalileo18, new PowerLog(-146));
                satellites[satelliteGalileo18].IsSimulated = true;

                var satelliteGlonass5 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
                satellites.SetSatellitePower(satelliteGlonass5, new PowerLog(-130.7));
                satellites[satelliteGlonass5].IsSimulated = true;

                var satelliteGlonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
                satellites.SetSatellitePower(satelliteGlonass20, new PowerLog(-146));
                satellites[satelliteGlonass20].IsSimulated = true;

                settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioTime1);
            }

            {
                // Same pattern as the first scenario, except both Galileo satellites are set to
                // −146, so only GPS and GLONASS carry a power gap.
                var scenarioTime2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
                var satellites = scenarioTime2.SatellitesCollection;
                satellites.DeactivateAllSatellites();

                var satelliteGps1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                satellites.SetSatellitePower(satelliteGps1, new PowerLog(-128.2));
                satellites[satelliteGps1].IsSimulated = true;

                var satelliteGps8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                satellites.SetSatellitePower(satelliteGps8, new PowerLog(-146));
                satellites[satelliteGps8].IsSimulated = true;

                var satelliteGalileo26 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
                satellites.SetSatellitePower(satelliteGalileo26, new PowerLog(-146));
                satellites[satelliteGalileo26].IsSimulated = true;

                var satelliteGalileo30 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
                satellites.SetSatellitePower(satelliteGalileo30, new PowerLog(-146));
                satellites[satelliteGalileo30].IsSimulated = true;

                var satelliteGlonass10 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
                satellites.SetSatellitePower(satelliteGlonass10, new PowerLog(-130.7));
                satellites[satelliteGlonass10].IsSimulated = true;

                var satelliteGlonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
                satellites.SetSatellitePower(satelliteGlonass20, new PowerLog(-146));
                satellites[satelliteGlonass20].IsSimulated = true;

                // Index 1 is the value later assigned to ActiveScenario.
                settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioTime2);
            }

            // Selecting index 1 makes GetActiveScenario return the second scenario, so the
            // scenario times below come from it.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.GnssSim;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is GPS time of week modulo one day. For example, 200000 s gives 200000 −
            // 2·86400 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position is taken from scenario 0, while the times above come from the
            // active scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // This value and the 20 s response time go into the LPP QoS IE. The response-time
            // limit below is 20.3 s, 0.3 s above the requested time.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Mode2;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyAtFirstDownload;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // The sigma list in the limits is still filled in even though sigma evaluation is
            // switched off here.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // The random location offset may reach 3000 m from the reference position, with
            // altitude between 0 and 500 m.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts371234;

            // A result passes on a 20.3 s response time and 101.3 m horizontal accuracy. No
            // residual checks are set, since the minimum count is 0 and both bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Fix, 50.0, 67.0),
                    new SigmaXitem(XSigma.Fix, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Called last, so it receives the LBS container with every field above already set.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
