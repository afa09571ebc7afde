/*
 * Defines an EN-DC positioning test that combines one LTE cell and one FR2 NR cell with a moving
 * multi-constellation GNSS scenario and periodic LPP position reports. The constructor fills the
 * test metadata. ConfigureTestplanEditor sets which cell bands, bandwidths and parameter loops the
 * test plan editor offers. InitializeSettings then builds the run settings in a fixed order:
 * cells, network, sub-tests, LBS measurement settings, GNSS satellites and pass/fail limits. Later
 * steps read values that earlier steps wrote, so that order must be kept.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using System;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_11 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_11()
        {
            // The same fixed Guid is the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility of this test case.
            Guid id = new Guid("A43D375A-D33E-4335-A8CE-980B5B061A61");

            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.7-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Scenario.TestPackages.Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Overridden so that the constructor can assign the metadata object built there.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Null is rejected up front because every later call in this method dereferences the
            // configurator.
            if (null == configurator)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }


            // Carrier Aggregation - Numer of CC
            var ccConfigurator =
            configurator
                .SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Index 0 is the single LTE cell and index 1 the single NR cell requested by
            // SetupEnDc. They match positions 0 and 1 of the CellSettings array built in
            // InitializeSettings.
            ccConfigurator.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR2 bands are offered for the NR cell. NrBand.None is excluded explicitly in
            // case the FR2 value list contains it.
            ccConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);



            // The extra bandwidth and low/mid/high channel options are added only when R&D
            // availability is reported for this test case. Nop ends each fluent chain without
            // changing anything.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                ccConfigurator
                .SetupLteCell(0)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();

                ccConfigurator
                .SetupNrCell(1)
                .Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
            }


            // Four environmental conditions are offered, and the Rnd branch enables all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn
                                                              || x == EnvironmentalCondition.Ll
                                                              || x == EnvironmentalCondition.Ln
                                                              || x == EnvironmentalCondition.Lh).Rnd.All();

            // Two positioning methods are offered: UE-based and assisted.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeBased ||
                                                          x == GnssPositioningMethod.Assisted).Rnd.All();

            // LPP is the only signaling protocol kept, both in the normal loop and in its Rnd
            // branch.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);

        }

        /// <summary>
        /// CellSettings must be assigned before SubTests, because the time step is built from that
        /// array. The GNSS scenario must be inserted before any setting reads the active scenario.
        /// </summary>
        protected override void InitializeSettings()
        {

            // --------------------------------- //
            // 				LCS                 //
            // --------------------------------- //

            Settings.CellSettings = new ICellSettingsCommon[2]
            {
                                    new LteCellSettings()
                                    {
                                        // Both cells use physical cell ID 0, SISO in both
                                        // directions, no noise and -85 dBm downlink power.
                                        PhysicalCellId = 0,
                                        DownlinkAntennaSystem = AntennaSystem.Siso,
                                        UplinkAntennaSystem = AntennaSystem.Siso,
                                        NoiseEnabled = false,
                                        DownlinkPower = -85.0.dBm()
                                    },
                                    new NrCellSettings()
                                    {
                                        PhysicalCellId = 0,
                                        DownlinkAntennaSystem = AntennaSystem.Siso,
                                        UplinkAntennaSystem = AntennaSystem.Siso,
                                        NoiseEnabled = false,
                                        DownlinkPower = -85.0.dBm()
                                    }
            };

            // Option 3 is the EN-DC deployment: an LTE anchor with an NR secondary cell. EPS
            // fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            Settings.SubTests = new SubTestContainer[]
            {
                    new SubTestContainer()
                    {
                        // There is one sub-test with one time step. Cast<TimeStepCellSettings>
                        // throws at runtime unless each cell settings object is a
                        // TimeStepCellSettings.
                        TimeSteps = new[]
                        {
                            new TimeStepSettings()
                            {
                                // timeout startvalue must be 60s for ENDC KC212
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            }
                        }
                    }
            };

            // --------------------------------- //
            // 			LBS - Settings          //
            // --------------------------------- //

            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                new DoubleContest(0),
                new DoubleContest(0),
                new Length(0)),

                SignalingTransport = SignalingTransportMethod.RandomAccessCarrier,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.Degrees,
            };

            // Satellites are changed on the copy returned by CreateWriteableCopy, not on the
            // PropertyContainer entry itself.
            IGnssTestScenario gnss4ForSubclause7Subtest11 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest11.CreateWriteableCopy();

            var satCollection = gnss4ForSubclause7Subtest11.SatellitesCollection;
            // Every satellite is switched off first, so only the six configured below are
            // simulated. These are GPS 1 and 8 at -128.5, GLONASS 10 and 20 at -131, and BeiDou 25
            // and 27 at -133.
            satCollection.DeactivateAllSatellites();

            // satId is reused for each satellite. Each one needs its power set and IsSimulated
            // turned on.
            SpaceVehicleId satId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection.SetSatellitePower(satId, new PowerLog(-128.5));
            satCollection[satId].IsSimulated = true;

            satId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection.SetSatellitePower(satId, new PowerLog(-128.5));
            satCollection[satId].IsSimulated = true;

            satId = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection.SetSatellitePower(satId, new PowerLog(-131));
            satCollection[satId].IsSimulated = true;

            satId = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(satId, new PowerLog(-131));
            satCollection[satId].IsSimulated = true;

            satId = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection.SetSatellitePower(satId, new PowerLog(-133));
            satCollection[satId].IsSimulated = true;

            satId = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection.SetSatellitePower(satId, new PowerLog(-133));
            satCollection[satId].IsSimulated = true;

            // The prepared scenario is inserted at position 0. GetTestScenario(0) further down
            // reads this position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnss4ForSubclause7Subtest11);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // The start time and time of day below are taken from the active scenario.
            IGnssTestScenario gnss4Config = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;

            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnss4Config.NominalStartTime;
            // Reducing the GPS time of week modulo 86400 gives the seconds into the current day.
            // For example, a time of week of 200000 s gives 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnss4Config.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the zero reference location from the initializer above with the
            // default reference position of scenario 0.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // 1.8E+3 ms is a maximum time-of-day offset of 1.8 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1.8E+3);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            // The response time requested in the LPP QoS is 2 s. The pass limit below allows 2.5
            // s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachPositionCommunication;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving scenario is measured for 900 s, which is 15 minutes. With infinite LPP
            // reports every 2 s, that covers 450 reporting intervals.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);







            // Random test locations are limited to 0 to 500 m altitude and at most 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3_000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.PerformanceA75;

            // A report passes at 2.5 s response time and 51.3 m horizontal accuracy. Zero
            // residuals are required and no residual bounds are set. There are two sigma entries,
            // one at 50/67 and one at 100/95.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>()
                      {
                        new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                        new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
                      },
                NumberOfIterations = 0

            };

            // This runs last, so it receives the fully populated LBS settings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

            


        }

    }

}
