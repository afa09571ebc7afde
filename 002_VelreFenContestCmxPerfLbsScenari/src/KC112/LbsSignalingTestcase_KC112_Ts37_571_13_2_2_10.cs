/*
 * Defines one GNSS signaling test case for the KC112 product: fine-time-assisted A-GPS and A-BDS
 * sensitivity over an LTE plus FR1 NR EN-DC control-plane connection. The constructor fills the
 * test metadata. ConfigureTestplanEditor declares which cell setups, bands, environmental
 * conditions, positioning methods and protocols the test plan may loop over. InitializeSettings
 * builds the shared Settings object in order: cells, network, one subtest, LBS settings, two GNSS
 * satellite scenarios, measurement parameters and pass/fail limits. The default container
 * initialisation comes last, after every LBS value has been assigned.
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
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case whose behaviour comes entirely from the settings and editor setup below;
    /// the running logic lives in LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_10 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease, so
        /// changing it changes both the identity and the visibility of the test case. The version
        /// is parsed strictly from the build's GitVersionInformation.SemVer. The RuntimeInfo is
        /// built from 40 and 5 minutes.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_10()
        {
            var guid = new Guid("69A19F78-87F6-4004-AA39-A111B0D79BC4");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber          = "13.2.2-10",
                TestcaseVersion         = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription     = "A-GPS & A-BDS Sensitivity Fine time assistance" + " " + "EN-DC Fr1 CPlane",
                TestcaseId              = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation    = Products.KC112,
                SpecificationData       = Specifications.Ts37_571_1,
                IsVisible               = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo             = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Holds the metadata object assigned in the constructor; the setter is public, so callers
        /// can replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Builds the test plan editor options: one LTE cell at index 0 and one NR cell at index 1
        /// under an EN-DC setup, then the enum loops. Extra R&amp;D options are added only when the
        /// product provider reports R&amp;D availability.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early on a null configurator, because every step below dereferences it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            var carrierAggregationEndc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            carrierAggregationEndc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only NR bands listed in EnumValuesFr1, and excludes NrBand.None even if that
            // list contains it.
            carrierAggregationEndc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When GetRnDAvailabilityForTestCase returns false, only the default bandwidth
            // providers set above apply.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                carrierAggregationEndc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                carrierAggregationEndc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Limits the environmental loop to four conditions: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.StandAlone).Rnd.All();
            // Only LppEcid is offered as the signaling protocol, both in the normal filter and in
            // the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppEcid).Rnd.Filter(x => x == SignalingProtocolType.LppEcid);
        }

        /// <summary>
        /// Fills this.Settings in place. Later steps read values set by earlier ones: the time
        /// steps reuse CellSettings, and the measurement times come from the active GNSS scenario.
        /// Keep this order when changing steps.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias for this.Settings; every assignment below writes through it to the base
            // class settings.
            var myScheenId = this.Settings;

            // Two cells: an LTE cell and an NR cell. Both use physical cell ID 0, SISO downlink
            // and uplink, noise off and -85 dBm downlink power.
            myScheenId.CellSettings = new ICellSettingsCommon[]
                                      {
                                          new LteCellSettings
                                          {
                                              PhysicalCellId = 0,
                                              DownlinkAntennaSystem = AntennaSystem.Siso,
                                              UplinkAntennaSystem = AntennaSystem.Siso,
                                              NoiseEnabled = false, DownlinkPower = -85d.dBm()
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
            // Option3 deployment matches the EN-DC cell setup declared in ConfigureTestplanEditor;
            // EPS fallback is turned off.
            myScheenId.NetworkSettings = new NetworkSettingsContainer
                                         {
                                             DeploymentOption = NetworkArchitectureDeployment.Option3,
                                             EpsFallBack = false
                                         };


            myScheenId.SubTests = new[]
                                  {
                                      new SubTestContainer
                                      {
                                          // A single subtest with a single time step and a 60 s
                                          // timeout. Its cells are the CellSettings array above,
                                          // cast element by element to TimeStepCellSettings.
                                          TimeSteps = new[]
                                                      {
                                                          new TimeStepSettings
                                                          {
                                                              Timeout = TimeSpan.FromSeconds(60),
                                                              Cells = myScheenId.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                                          },
                                                      },
                                      },
                                  };

            // ReferenceLocation starts at zero coordinates here. It is replaced later by the
            // default reference position of scenario 0.
            myScheenId.LbsSettings = new LbsSettingsContainer
                                     {
                                         ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                         SignalingTransport = SignalingTransportMethod.ControlPlane,
                                         AngleFormat = PositionAngleFormat.Meters,
                                     };

            // First GNSS scenario. After DeactivateAllSatellites, six satellites are powered and
            // marked simulated. GPS 20, 28 and 32 get -146. BeiDou 1 gets -141, and BeiDou 7 and
            // 21 get -146.
            var scenarioMzp22 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var svCollection = scenarioMzp22.SatellitesCollection;
            svCollection.DeactivateAllSatellites();
            var svic20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            svCollection.SetSatellitePower(svic20, new PowerLog(-146));
            svCollection[svic20].IsSimulated = true;
            var svic28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            svCollection.SetSatellitePower(svic28, new PowerLog(-146));
            svCollection[svic28].IsSimulated = true;
            var svic32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            svCollection.SetSatellitePower(svic32, new PowerLog(-146));
            svCollection[svic32].IsSimulated = true;
            var svic1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            svCollection.SetSatellitePower(svic1, new PowerLog(-141));
            svCollection[svic1].IsSimulated = true;
            var svic7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            svCollection.SetSatellitePower(svic7, new PowerLog(-146));
            svCollection[svic7].IsSimulated = true;
            var svic21 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            svCollection.SetSatellitePower(svic21, new PowerLog(-146));
            svCollection[svic21].IsSimulated = true;

            // Stored at scenario index 0; the reference location is later read from this index.
            myScheenId.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioMzp22);

            // Second GNSS scenario, set up the same way. GPS 1, 8 and 26 and BeiDou 15, 25 and 27
            // each get -146.
            var scenarioMzp23 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var svCollection2 = scenarioMzp23.SatellitesCollection;
            svCollection2.DeactivateAllSatellites();
            var svic1n2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            svCollection2.SetSatellitePower(svic1n2, new PowerLog(-146));
            svCollection2[svic1n2].IsSimulated = true;
            var svic8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            svCollection2.SetSatellitePower(svic8, new PowerLog(-146));
            svCollection2[svic8].IsSimulated = true;
            var svic26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            svCollection2.SetSatellitePower(svic26, new PowerLog(-146));
            svCollection2[svic26].IsSimulated = true;
            var svic15 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            svCollection2.SetSatellitePower(svic15, new PowerLog(-146));
            svCollection2[svic15].IsSimulated = true;
            var svic25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            svCollection2.SetSatellitePower(svic25, new PowerLog(-146));
            svCollection2[svic25].IsSimulated = true;
            var svic27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            svCollection2.SetSatellitePower(svic27, new PowerLog(-146));
            svCollection2[svic27].IsSimulated = true;

            myScheenId.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioMzp23);

            // Index 1 makes the second scenario the active one. The timing below is therefore
            // taken from it, while the reference position still comes from index 0.
            myScheenId.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeGnssScenario = myScheenId.LbsSettings.GnssSettings.GetActiveScenario();

            myScheenId.LbsSettings.GnssSettings.TestEnable = true;
            myScheenId.LbsSettings.GnssSettings.TestType = GnssTestType.ScenarioBased;

            myScheenId.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s. For example, a time of week of
            // 349200 s (four days plus one hour) gives 3600 s, which is 01:00.
            myScheenId.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            myScheenId.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // Replaces the zero location set when LbsSettings was created.
            myScheenId.LbsSettings.ReferenceLocation = myScheenId.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day assistance allows an offset of up to 1800 ms and a time jump of 120 s.
            // The LPP QoS asks for horizontal accuracy 19 and a 20 s response time. Time
            // assistance is fine time only, and the reset is sent only the first time. Reporting
            // is single shot, and sigma evaluation is off.
            myScheenId.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            myScheenId.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            myScheenId.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            myScheenId.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            myScheenId.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTimeOnly;
            myScheenId.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FirstTime;
            myScheenId.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            myScheenId.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude range of 0 to 500 m and the random offset of up to 3000 m from the
            // reference position bound the locations used by the GNSS settings.
            myScheenId.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            myScheenId.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            myScheenId.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Tags the settings with the 3GPP test case identifier that matches TestcaseNumber
            // 13.2.2-10 in the metadata.
            myScheenId.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase13_2_2_10;

            // Pass/fail limits: a response time of 20.3 s and a horizontal accuracy of 101.3 m. No
            // residual bounds are set (minimum count 0, both limits null). Iterations are 0. Two
            // sigma entries are given for LhA, built from the pairs 50, 67 and 100, 95.
            myScheenId.LbsbsLimitsSettings = new LbsLimitsContainer()
                                             {
                                                 ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                 HorizontalAccuracy = Length.FromMeters(101.3),
                                                 MinimumNumberOfResiduals = 0,
                                                 MaximumResidual = null,
                                                 MinimumResidual = null,
                                                 SigmaLimitsHorizontalAccuracy = new()
                                                                                 {
                                                                                     new (XSigma.LhA, 50, 67),
                                                                                     new (XSigma.LhA, 100, 95),
                                                                                 },
                                                 NumberOfIterations = 0,
                                             };

            // Runs last, so the default initialisation sees every LbsSettings value assigned
            // above.
            LbsContainerGnssSupport.InitializeDefaultContianer(myScheenId.LbsSettings);
        }
    }
}
