/*
 * Defines one A-GPS plus BeiDou moving-scenario location test, run over LTE and NR (FR1) cells
 * together using the LPP protocol, with periodic position updates. The constructor fixes the
 * test's identity and metadata. ConfigureTestplanEditor decides which bands, environmental
 * conditions and positioning methods the test plan offers. InitializeSettings fills the shared
 * Settings object in order: cells, network, one subtest, the LBS container, a GNSS scenario with
 * six active satellites, measurement parameters and pass limits. The satellite scenario must be
 * inserted before the active scenario is read, because the measurement start time is taken from
 * it.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CommonTypes;
    using CommonTypes.Enumerations;

    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    /// Testclass for LBS A-GNSS (A-GPS) signaling group for Capture and evaluate KC112.
    /// </summary>
    /// Ts37.571-1 tdoc - S5-193659r1
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_10 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_7_10"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_10()
        {
            // The same Guid serves as the test case ID and as the key for the release-visibility
            // lookup, so changing it affects both.
            Guid testcaseId = new Guid("D7017C00-CFC7-4AC9-9C3F-FC6AEA8CBDA7");
            // With SemVersionStyles.Strict, SemVersion.Parse throws if the GitVersionInformation
            // string is not a strict semantic version, so a bad version string fails in the
            // constructor.
            Metadata = new TestMetadata
                       {
                           TestcaseNumber = "13.7-10",
                           TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                           TestcaseDescription = "A-GPS & A-BDS Moving scenario and periodic update EN-DC Fr1 CPlane",
                           TestcaseId = testcaseId,
                           RadioAccessTechnologies = "Lte,Nr",
                           RsProductInformation = Products.KC112,
                           SpecificationData = Specifications.Ts37_571_1,
                           IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                           RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20.0), TimeSpan.FromMinutes(5.0)),
                           IsVisibleWhenLicenseMissing = true
                       };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once, before any scenario setup calls run.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up: LTE at index 0 and NR at index 1. InitializeSettings lists the
            // cell settings in the same LTE-then-NR order, so keep both in step when changing
            // either.
            var scenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            
            scenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
           
            // The NR band list keeps only FR1 bands and drops NrBand.None, which matches the FR1
            // scope given in the test description.
            scenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, both cells also offer every bandwidth and low,
            // mid and high channel types on top of the standard setup.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                scenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both MS-assisted and MS-based positioning are offered, so the test can run in either
            // mode.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ms_Assisted || x == GnssPositioningMethod.Ms_Based)
                .Rnd.All();

            // LPP is the only protocol offered, which matches the Lpp transport and LPP reporting
            // configuration set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP)
                .Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            Settings.CellSettings = new CmxPerf.Lbs.PropertyContainer.ICellSettingsCommon[]
            {
                new CmxPerf.Lbs.PropertyContainer.LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new CmxPerf.Lbs.PropertyContainer.NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 is the deployment that matches the EN-DC cell setup built in
            // ConfigureTestplanEditor.
            Settings.NetworkSettings = new CmxPerf.Lbs.PropertyContainer.NetworkSettingsContainer
            {
                DeploymentOption = CmxPerf.Lbs.PropertyContainer.NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is a single subtest with a single time step.
            Settings.SubTests = new CmxPerf.Lbs.PropertyContainer.SubTestContainer[]
            {
                new CmxPerf.Lbs.PropertyContainer.SubTestContainer
                {
                    TimeSteps = new CmxPerf.Lbs.PropertyContainer.TimeStepSettings[]
                    {
                        new CmxPerf.Lbs.PropertyContainer.TimeStepSettings
                        {
                            // Cast runs and ToArray copies the cell settings at this point, so the
                            // time step holds the same cell objects assigned above. Replacing
                            // Settings.CellSettings later would not reach it. Any element that
                            // cannot be cast to TimeStepCellSettings throws InvalidCastException
                            // here.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = Settings.CellSettings.Cast<CmxPerf.Lbs.PropertyContainer.TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This zero reference location is only a starting value. Later in this method it is
            // overwritten with the default reference position of GNSS scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
                                   {
                                       ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                                       SignalingTransport = SignalingTransportMethod.Lpp,
                                       AngleFormat = PositionAngleFormat.Seconds
                                   };

            //// g) Configure the LBS signal source using ILbsGnssSatSignalSource.SetSatelliteType() to generate the signals as follows, subset of GPS satellites in Table 13.3-3 and subset of all BDS satellites in Table 13.3-4 as shown in Table 13.7-14.
            IGnssTestScenario scenario = CmxPerf.Lbs.PropertyContainer.GnssTestScenario
                                                .EutraPerformanceTestScenario5ForSubclause7Subtest10.CreateWriteableCopy();
            
            // All satellites are switched off first, so only the six enabled below are simulated:
            // GPS 1, 8 and 26 at -128.5 dBm, and BeiDou 15, 25 and 27 at -133.0 dBm. For each one,
            // the power is set and then the satellite is marked as simulated.
            SatelliteCollection satellites = scenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();

            var gpsSat01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(gpsSat01, (-128.5).dBm());
            satellites[gpsSat01].IsSimulated = true;

            var gpsSat08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(gpsSat08, (-128.5).dBm());
            satellites[gpsSat08].IsSimulated = true;

            var gpsSat26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites.SetSatellitePower(gpsSat26, (-128.5).dBm());
            satellites[gpsSat26].IsSimulated = true;

            var bdsSat15 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satellites.SetSatellitePower(bdsSat15, (-133.0).dBm());
            satellites[bdsSat15].IsSimulated = true;

            var bdsSat25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellites.SetSatellitePower(bdsSat25, (-133.0).dBm());
            satellites[bdsSat25].IsSimulated = true;

            var bdsSat27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellites.SetSatellitePower(bdsSat27, (-133.0).dBm());
            satellites[bdsSat27].IsSimulated = true;

            // The writable copy with the edited satellites is inserted at index 0. The reference
            // location below is read back from index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // GetActiveScenario resolves through the ActiveScenario value assigned just above, so
            // these two lines must stay in this order. The nominal start time of the resolved
            // scenario sets the measurement date and time of day below.
            var scn = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Perfomance;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scn.NominalStartTime;
            // Dividing the GPS time of week by 86400 seconds per day keeps only the time of day.
            // For example, a time of week of 100000 s gives 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scn.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            //// public ES 28-29: Maximum absolute difference between time comparison A and time comparison B shall be reset to 1800 ms
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);

            // The time-of-day jump is set to 120 s, alongside the 1800 ms maximum offset above.
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);

            //// security structure 5.4.3.2-33
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            // The LPP QoS response time of 2 s is deliberately below the 2.5 s response time limit
            // set in LbsbsLimitsSettings below.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2.0);

            //4.3.1-27 ES 12
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TM; //time mark
            
            //4.3.1-28 ES 13
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once; //also not 'Optional', AGPS session start only

            //4.3.1-32 ES 18
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true; //Y (default is false)

            //4.3.1-48
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900.0);

            //4.3.1-43 ES 24
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240.0);

            //ES 42
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration =
                         new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            //4.3.1-20 ES 7 
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Altitude is kept between 0 m and 500 m above sea level. The random location offset
            // on the next line can place the position up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            //4.3.1-30
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            //TS 37.571-1  Clause 4.3.1-46
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4;

            // Sigma evaluation was switched on with UseSigmaEvaluation above, so the two
            // SigmaLimitsHorizontalAccuracy entries apply. Residual checking is left open: the
            // minimum count is 0 and both residual bounds are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                  {
                                      //4.3.1-41 
                                      ResponseTimeLimit = TimeSpan.FromSeconds(2.5),

                                      //4.3.1-36
                                      HorizontalAccuracy = Length.FromMeters(51.3),

                                      //4.3.1-34, 35, 37* (application specific, 0 used by default  for evaluation of residuals)
                                      MinimumNumberOfResiduals = 0,
                                      MaximumResidual = null,
                                      MinimumResidual = null,

                                      //[0034]/[0035] Sigma evaluation applied for horizontal accuracy
                                      SigmaLimitsHorizontalAccuracy =
                                          new List<SigmaXitem>
                                              {
                                              new SigmaXitem(XSigma.Smaller, 50.0, 67.0),
                                              new SigmaXitem(XSigma.Smaller, 100.0, 95.0)
                                              },
                                      NumberOfIterations = 0,
                          };

            // InitializeDefaultContianer receives the fully populated LbsSettings container, so
            // this call stays last, after every field above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
