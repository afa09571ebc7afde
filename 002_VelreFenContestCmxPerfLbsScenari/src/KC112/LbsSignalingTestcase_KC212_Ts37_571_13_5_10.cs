/*
 * Defines one GNSS positioning signaling test case that runs over an LTE cell plus an FR2 NR cell.
 * The constructor builds the metadata, keyed on one fixed Guid. ConfigureTestplanEditor limits
 * what the test plan editor offers: the cell scenario, the FR2 bands, and the environment,
 * positioning-method and protocol loops. InitializeSettings fills this.Settings in a fixed order:
 * cells, network, one subtest, the LBS container, two GNSS satellite scenarios, the measurement
 * values taken from the active scenario, the limits, and finally the container default
 * initialization.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    /// <summary>
    /// Contains the code for LbsSignalingTestcase_KC212_Ts37_571_13_5_10.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_10 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_5_10" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_10()
        {
            // The Guid is held in a local so that TestcaseId and ReleaseDefinition.IsInRelease use
            // the same value. If the id changes, release visibility follows it.
            Guid testcaseId = new Guid("66277E9A-1B32-4A43-85BE-D608C2ACA30E");

            // TestcaseVersion is parsed from the build's SemVer string with the Strict style, so a
            // version string that is not strict semantic versioning makes the constructor throw.
            // RuntimeInfo receives two durations, 40 and 5 minutes.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-10",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the configurator before any Setup call, so a null argument fails with a named
            // ArgumentNullException instead of a null dereference in the chained calls below.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a two-cell EN-DC scenario. Below, index 0 is configured as the LTE cell and
            // index 1 as the NR cell, the same order used for Settings.CellSettings.
            var scenarioC = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            scenarioC.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only bands in the FR2 enum list are kept, and NrBand.None is excluded explicitly.
            // Both conditions must hold for a band to be offered.
            scenarioC.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // R&D widening of the bandwidths and low/mid/high channel types applies only when the
            // provider reports R&D availability. Otherwise the per-band bandwidth providers set
            // just above stay in effect.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioC.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                scenarioC.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Offers only four environmental conditions: Nn, Ll, Ln and Lh. Rnd.All enables every
            // value that passes this filter.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Restricts the positioning loop to UE-assisted and standalone GNSS.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssistedGnss || x == GnssPositioningMethod.StandaloneGnss)
                .Rnd.All();

            // Both the normal filter and the Rnd filter allow only LPP, so even the R&D path
            // cannot select another signaling protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
          // The cell order is LTE first, NR second. Both cells use PCI 0, SISO in both directions,
          // noise off, and a downlink power of -85 dBm.
          this.Settings.CellSettings = new ICellSettingsCommon[]
          {
            new LteCellSettings
            {
              PhysicalCellId = 0,
              DownlinkAntennaSystem = AntennaSystem.Siso,
              UplinkAntennaSystem = AntennaSystem.Siso,
              NoiseEnabled = false,
              DownlinkPower = -85.dBm(),
            },

            new NrCellSettings
            {
              PhysicalCellId = 0,
              DownlinkAntennaSystem = AntennaSystem.Siso,
              UplinkAntennaSystem = AntennaSystem.Siso,
              NoiseEnabled = false,
              DownlinkPower = -85.dBm(),
            },
          };

          // Selects the Option3 deployment and turns EPS fallback off.
          this.Settings.NetworkSettings = new NetworkSettingsContainer
          {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false,
          };

          // Builds a single subtest with a single time step that has a 60 s timeout.
          this.Settings.SubTests = new SubTestContainer[]
          {
            new SubTestContainer
            {
              TimeSteps = new[]
              {
                new TimeStepSettings
                {
                  // Cells is built by casting each CellSettings entry to TimeStepCellSettings.
                  // Cast throws InvalidCastException during ToArray if any element is not of that
                  // type, so every cell settings type placed above must be castable.
                  Timeout = TimeSpan.FromSeconds(60),
                  Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                },
              },
            },
          };

          // The zero latitude, longitude and height here are only a starting value. Later in this
          // method, ReferenceLocation is reassigned from the default reference position of the
          // scenario at index 0.
          this.Settings.LbsSettings = new LbsSettingsContainer
          {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
            SignalingTransport = SignalingTransportMethod.ViaLte,
            AngleFormat = PositionAngleFormat.Decimal,
          };

          // Scenario 1
          IGnssTestScenario scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
          // Works on a writeable copy of the predefined scenario, and all later changes go to that
          // copy. DeactivateAllSatellites runs first, so the satellites configured below are the
          // ones given power and marked simulated, with nothing left over from the template.
          SatelliteCollection scenario1Satellites = scenario1.SatellitesCollection;
          scenario1Satellites.DeactivateAllSatellites();

          // GPS satellites 20, 28 and 32 are set to -128.5. BeiDou 1 is set to -128, and BeiDou 7
          // and 21 to -133.
          SpaceVehicleId scenario1Satellite20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite20, new PowerLog(-128.5));
          scenario1Satellites[scenario1Satellite20].IsSimulated = true;

          SpaceVehicleId scenario1Satellite28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite28, new PowerLog(-128.5));
          scenario1Satellites[scenario1Satellite28].IsSimulated = true;
          // Multipath is added on the same satellite entry: power -134.7, time shift 0.5, Doppler
          // -0.1 Hz. Here the reflected path is 6.2 below the direct path (-128.5 versus -134.7).
          scenario1Satellites[scenario1Satellite28].MultipathEnabled = true;
          scenario1Satellites[scenario1Satellite28].MultipathPower = new PowerLog(-134.7);
          scenario1Satellites[scenario1Satellite28].MultipathTimeShift = 0.5;
          scenario1Satellites[scenario1Satellite28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario1Satellite32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite32, new PowerLog(-128.5));
          scenario1Satellites[scenario1Satellite32].IsSimulated = true;
          scenario1Satellites[scenario1Satellite32].MultipathEnabled = true;
          scenario1Satellites[scenario1Satellite32].MultipathPower = new PowerLog(-134.7);
          scenario1Satellites[scenario1Satellite32].MultipathTimeShift = 0.5;
          scenario1Satellites[scenario1Satellite32].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario1Satellite1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite1, new PowerLog(-128));
          scenario1Satellites[scenario1Satellite1].IsSimulated = true;

          SpaceVehicleId scenario1Satellite7 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite7, new PowerLog(-133));
          scenario1Satellites[scenario1Satellite7].IsSimulated = true;
          // For BeiDou, the multipath power of -137.7 is 4.7 below the direct -133. The time shift
          // and Doppler values are the same as for GPS.
          scenario1Satellites[scenario1Satellite7].MultipathEnabled = true;
          scenario1Satellites[scenario1Satellite7].MultipathPower = new PowerLog(-137.7);
          scenario1Satellites[scenario1Satellite7].MultipathTimeShift = 0.5;
          scenario1Satellites[scenario1Satellite7].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario1Satellite21 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
          scenario1Satellites.SetSatellitePower(scenario1Satellite21, new PowerLog(-133));
          scenario1Satellites[scenario1Satellite21].IsSimulated = true;
          scenario1Satellites[scenario1Satellite21].MultipathEnabled = true;
          scenario1Satellites[scenario1Satellite21].MultipathPower = new PowerLog(-137.7);
          scenario1Satellites[scenario1Satellite21].MultipathTimeShift = 0.5;
          scenario1Satellites[scenario1Satellite21].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          // Scenario 1 goes in at index 0. That index is also what the reference-location
          // assignment later reads.
          this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

          // Scenario 2
          IGnssTestScenario scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
          SatelliteCollection scenario2Satellites = scenario2.SatellitesCollection;
          // Uses the same pattern as scenario 1. GPS 1, 8 and 26 are set to -128.5, and BeiDou 15,
          // 25 and 27 to -133. Multipath is enabled on GPS 8 and 26 and on BeiDou 25 and 27.
          scenario2Satellites.DeactivateAllSatellites();

          SpaceVehicleId scenario2Satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite1, new PowerLog(-128.5));
          scenario2Satellites[scenario2Satellite1].IsSimulated = true;

          SpaceVehicleId scenario2Satellite8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite8, new PowerLog(-128.5));
          scenario2Satellites[scenario2Satellite8].IsSimulated = true;
          scenario2Satellites[scenario2Satellite8].MultipathEnabled = true;
          scenario2Satellites[scenario2Satellite8].MultipathPower = new PowerLog(-134.7);
          scenario2Satellites[scenario2Satellite8].MultipathTimeShift = 0.5;
          scenario2Satellites[scenario2Satellite8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario2Satellite26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite26, new PowerLog(-128.5));
          scenario2Satellites[scenario2Satellite26].IsSimulated = true;
          scenario2Satellites[scenario2Satellite26].MultipathEnabled = true;
          scenario2Satellites[scenario2Satellite26].MultipathPower = new PowerLog(-134.7);
          scenario2Satellites[scenario2Satellite26].MultipathTimeShift = 0.5;
          scenario2Satellites[scenario2Satellite26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario2Satellite15 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite15, new PowerLog(-133));
          scenario2Satellites[scenario2Satellite15].IsSimulated = true;

          SpaceVehicleId scenario2Satellite25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite25, new PowerLog(-133));
          scenario2Satellites[scenario2Satellite25].IsSimulated = true;
          scenario2Satellites[scenario2Satellite25].MultipathEnabled = true;
          scenario2Satellites[scenario2Satellite25].MultipathPower = new PowerLog(-137.7);
          scenario2Satellites[scenario2Satellite25].MultipathTimeShift = 0.5;
          scenario2Satellites[scenario2Satellite25].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          SpaceVehicleId scenario2Satellite27 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
          scenario2Satellites.SetSatellitePower(scenario2Satellite27, new PowerLog(-133));
          scenario2Satellites[scenario2Satellite27].IsSimulated = true;
          scenario2Satellites[scenario2Satellite27].MultipathEnabled = true;
          scenario2Satellites[scenario2Satellite27].MultipathPower = new PowerLog(-137.7);
          scenario2Satellites[scenario2Satellite27].MultipathTimeShift = 0.5;
          scenario2Satellites[scenario2Satellite27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

          // Scenario 2 goes in at index 1. Both scenarios must be inserted before ActiveScenario
          // is set and read just below.
          this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

          // Post-loading of scenario 1 suggested defaults - main purpose is to rule out person error mistakes such as forgetting to update one of the many links
          this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
          // GetActiveScenario returns the scenario chosen by the ActiveScenario value set above.
          // Its NominalStartTime then feeds the date and time-of-day settings, so those values
          // follow the scenario instead of being entered separately.
          IGnssTestScenario scenario1ForLink = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
          this.Settings.LbsSettings.GnssSettings.TestEnable = true;
          this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.BasicOverLte;

          this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario1ForLink.NominalStartTime;
          // The time of day is the GPS time-of-week reduced modulo 86400 s. For example, a
          // time-of-week of 180000 s gives 180000 − 2·86400 = 7200 s, which is 02:00:00.
          this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario1ForLink.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));

          this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0; // the new scenarios start from the beginning - contrary to the global setting in old CSDM
          // This reads the scenario at index 0 directly, not through ActiveScenario. It replaces
          // the zero reference location set when the container was created.
          this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

          // The time-of-day offset is capped at 1800 ms, and the time jump is 120 s.
          this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
          this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
          // The LPP QoS request asks for a horizontal accuracy of 19 and a 20 s response time.
          this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
          this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
          // Fine time assistance is sent, ETC reset is sent once in the active step, and reporting
          // is single shot. Sigma evaluation is turned off here.
          this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SendFineTimeAssistance; // <SgTimeAssist ValidTimeAndFreq="true" ValidDecipheringKeys="true" ValidTod="false" TimeIsCached="false">
          this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceInActiveStep;
          this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
          this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are limited to 0–500 m above sea level and at most 3000 m from
            // the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3GppViaUserSatDisplacement;

            // The response-time limit of 20.3 s is 0.3 s above the 20 s QoS response time
            // requested above. The horizontal accuracy limit is 101.3 m. MinimumNumberOfResiduals
            // and NumberOfIterations are 0, and the residual bounds are null. The two sigma items
            // both use XsigmaScenario1, with the pairs (50, 67) and (100, 95).
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = 101.3.Meters(),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.XsigmaScenario1, 50.0, 67.0), new SigmaXitem(XSigma.XsigmaScenario1, 100.0, 95.0) },
                NumberOfIterations = 0,
            };

          // Runs last, after every LbsSettings field above has been assigned, so the default
          // initialization works on the fully populated container, including the GNSS scenarios.
          LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings); // includes GNSS configuration  
        }
    }
}
