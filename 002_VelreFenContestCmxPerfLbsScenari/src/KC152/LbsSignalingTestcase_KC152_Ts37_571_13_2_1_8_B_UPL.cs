/*
 * Defines one GNSS signaling test case. The constructor fills its metadata,
 * ConfigureTestplanEditor narrows which cell bands, environmental conditions, positioning methods
 * and protocols a test plan can offer, and InitializeSettings builds the whole Settings object.
 * InitializeSettings assigns its containers in an order that later steps rely on: the subtest
 * reads the finished cell array, and the time fields read whichever GNSS scenario has been made
 * active. Two predefined GNSS scenarios are copied, each cut down to six chosen satellites with
 * fixed powers, inserted at indexes 0 and 1, and index 1 is made active. A limits container and a
 * final call on the LBS settings close the setup.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;

    /// <summary>
    /// Sealed test case that only overrides the base's metadata, test plan configuration and
    /// settings initialisation; everything else comes from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_8_B_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Builds the metadata once per instance; nothing here depends on Settings or on the
        /// configurator.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_8_B_UPL()
        {
            // The same Guid serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility of the test case.
            Guid guid = new Guid("32A5A24A-249A-4A71-821A-D7476FC3439F");

            // TestcaseVersion is parsed with SemVersionStyles.Strict from
            // GitVersionInformation.SemVer, so a version string that is not strict semantic
            // versioning makes Parse throw here, during construction.
            this.Metadata = new Scenario.TestcaseDetails.TestMetadata
                                {
                                    TestcaseNumber =  "13.2.1-8_B_UPL" ,
                                    TestcaseVersion =
                                        Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                                    TestcaseDescription =
                                        @"A-GPS & A-GAL Sensitivity Coarse time assistance SA FR1 Uplane",
                                    TestcaseId = guid,
                                    RadioAccessTechnologies = "Nr",
                                    RsProductInformation = Products.KC152,
                                    SpecificationData = Specification.Specifications.Ts37_571_1,
                                    IsVisible = ReleaseDefinition.IsInRelease(guid),
                                    RuntimeInfo = new Scenario.TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                                    IsVisibleWhenLicenseMissing = true
                                };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Auto-property that holds the object built in the constructor; it has a public setter, so
        /// callers can replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Declares the choices the test plan editor offers: one cell scenario with an NR cell, and
        /// enum loops for conditions, positioning method and protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any setup call, so no partial configuration
            // is ever applied.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // The returned cell scenario is kept so that the base NR setup and the optional Rnd
            // setup both go through the same object.
            var cell = configurator.SetupCellScenario(1);

            // The band filter keeps only values in NrBandExtensions.EnumValuesFr1 and also drops
            // NrBand.None explicitly, so None is excluded even if it appears in that FR1 list.
            cell.SetupNrCell(
                0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The Rnd extensions (all bandwidths, low/mid/high channel types) are added only when
            // the provider reports R&D availability for this test case; otherwise only the
            // filtered FR1 bands above apply.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Keeps four environmental conditions (Nn, Ll, Ln, Lh) and takes all of them in the
            // Rnd view.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Only the two GNSS positioning methods BasedAssistedForGnss and BasedOnlyForGnss stay
            // selectable.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.BasedAssistedForGnss || x == GnssPositioningMethod.BasedOnlyForGnss).Rnd.All();
            // Lte and IRatCdma1XRtt are the only protocol values kept, both on the loop itself and
            // on its Rnd view.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.IRatCdma1XRtt).Rnd
                .Filter(x => x == SignalingProtocolType.Lte || x == SignalingProtocolType.IRatCdma1XRtt);
        }

        /// <summary>
        /// Fills this.Settings in place. The order of assignments matters, because later steps read
        /// values written by earlier ones.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Local alias only; every assignment below writes into this.Settings.
            var conformance = this.Settings;

            // CellSettings must be set before SubTests, because the time step below builds its
            // cell list from this array; if it were null there, Cast would throw
            // ArgumentNullException.
            conformance.CellSettings = new ICellSettingsCommon[]
                                           {
                                               new NrCellSettings
                                                   {
                                                       // Single NR cell: SISO in both directions, noise
                                                       // off, downlink at -85 dBm.
                                                       PhysicalCellId = 0,
                                                       DownlinkAntennaSystem = AntennaSystem.Siso,
                                                       UplinkAntennaSystem = AntennaSystem.Siso,
                                                       NoiseEnabled = false,
                                                       DownlinkPower = -85.dBm()
                                                   }
                                           };

            // The network runs as deployment Option2 with EPS fallback switched off.
            conformance.NetworkSettings = new NetworkSettingsContainer()
                                              {
                                                  DeploymentOption = NetworkArchitectureDeployment.Option2,
                                                  EpsFallBack = false,
                                              };

            // One subtest with a single time step.
            conformance.SubTests = new[]
                                   {
                                       new SubTestContainer()
                                           {
                                               // The time step times out after 60 s.
                                               TimeSteps = new TimeStepSettings[]
                                                               {
                                                                   new TimeStepSettings()
                                                                       {
                                                                           Timeout = 60.Seconds(),
                                                                           Cells = conformance.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                                       }
                                                               }
                                           }
                                   };

            // ReferenceLocation starts at 0°, 0°, 0 m but is overwritten later from scenario 0's
            // default reference position, so the zero value only holds until then.
            conformance.LbsSettings = new LbsSettingsContainer()
                                          {
                                              ReferenceLocation = new LocationSpherical(0.DegreeContest(), 0.DegreeContest(), 0.Meters()),
                                              SignalingTransport = SignalingTransportMethod.Udp,
                                              AngleFormat = PositionAngleFormat.Decimal
                                          };

            // All satellite changes below are made on the object returned by CreateWriteableCopy,
            // not through the static GnssTestScenario member. This copy is later inserted at index
            // 0.
            var gnssScenarioDefinitionEpsFR11Se70104B = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B = gnssScenarioDefinitionEpsFR11Se70104B.SatellitesCollection;
            // Deactivates every satellite first; only the six configured below are then given a
            // power and marked as simulated.
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.DeactivateAllSatellites();

            // GPS 20 gets -141 dBm, 5 dB above the -146 dBm used for the other five satellites in
            // this scenario.
            var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId, -141.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId]
                .IsSimulated = true;
            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 28);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId2, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId2]
                .IsSimulated = true;
            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 32);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId3, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId3]
                .IsSimulated = true;
            var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Galileo, 5);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId4, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId4]
                .IsSimulated = true;
            var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Galileo, 11);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId5, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId5]
                .IsSimulated = true;
            var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Galileo, 18);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B.SetSatellitePower(spaceVehicleId6, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B[spaceVehicleId6]
                .IsSimulated = true;
            // Scenario 1 goes in at index 0, which the reference location step below reads.
            conformance.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenarioDefinitionEpsFR11Se70104B);


            // Second copy, built the same way from scenario 2: GPS 1 at -141 dBm, and GPS 8, GPS
            // 26 and Galileo 15, 26 and 30 at -146 dBm.
            var gnssScenarioDefinitionEpsFR11Se70104B2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2 = gnssScenarioDefinitionEpsFR11Se70104B2.SatellitesCollection;
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.DeactivateAllSatellites();

            var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 1);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId7, -141.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId7]
                .IsSimulated = true;
            var spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 8);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId8, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId8]
                .IsSimulated = true;
            var spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Gps, 26);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId9, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId9]
                .IsSimulated = true;
            var spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Galileo, 15);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId10, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId10]
                .IsSimulated = true;
            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Galileo, 26);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId11, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId11]
                .IsSimulated = true;
            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Galileo, 30);

            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2.SetSatellitePower(spaceVehicleId12, -146.dBm());
            satellitesCollectionGnssScenarioDefinitionEpsFR11Se70104B2[spaceVehicleId12]
                .IsSimulated = true;
            // Inserted at index 1, which is the index made active next.
            conformance.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioDefinitionEpsFR11Se70104B2);

            // ActiveScenario is set after both inserts, so GetActiveScenario returns the index 1
            // scenario, the scenario 2 copy.
            conformance.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Reading the active scenario must follow the ActiveScenario assignment, because its
            // NominalStartTime drives the two time fields below.
            var activeScenario4 = conformance.LbsSettings.GnssSettings.GetActiveScenario();
            conformance.LbsSettings.GnssSettings.TestEnable = true;
            conformance.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTesting;
            conformance.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario4.NominalStartTime;
            // GpsTimeOfWeek is passed to FromSeconds, so it is treated as seconds; taking it
            // modulo 86400 keeps only the seconds into the current day. For example, 200000 %
            // 86400 = 27200 s, which is 07:33:20.
            conformance.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario4.NominalStartTime.GpsTimeOfWeek % 86400);
            conformance.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Takes the default reference position of the scenario at index 0, even though index 1
            // is the active one, and replaces the zero location set earlier.
            conformance.LbsSettings.ReferenceLocation = conformance.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day handling allows a maximum offset of 1800 ms and a time jump of 120 s.
            conformance.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            conformance.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            conformance.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested through the LPP QoS element is 20 s, while
            // ResponseTimeLimit below is 20.3 s, 0.3 s above it.
            conformance.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe =
                TimeSpan.FromSeconds(
                    20);
            // Coarse time assistance is used, an ETC reset is sent every session, and each fix is
            // reported as a single shot.
            conformance.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            conformance.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EverySession;
            conformance.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, although the limits container below still
            // fills SigmaLimitsHorizontalAccuracy.
            conformance.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude stays within 0 m to 500 m, and the random location is offset at most 3000 m
            // from the reference position.
            conformance.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            conformance.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            conformance.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            conformance.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc9x;

            // Limits: 20.3 s response time and 101.3 m horizontal accuracy. The minimum number of
            // residuals is 0, both residual bounds are null, and NumberOfIterations is 0.
            conformance.LbsbsLimitsSettings = new LbsLimitsContainer()
                                                  {
                                                      ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                      HorizontalAccuracy = Length.FromMeters(101.3),
                                                      MinimumNumberOfResiduals = 0,
                                                      MaximumResidual = null,
                                                      MinimumResidual = null,
                                                      SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                                                                                          {
                                                                                              new SigmaXitem(
                                                                                                  XSigma.Sigma50,
                                                                                                  50,
                                                                                                  67),
                                                                                              new SigmaXitem(
                                                                                                  XSigma.Sigma50,
                                                                                                  100,
                                                                                                  95)
                                                                                          },
                                                      NumberOfIterations = 0
                                                  };

            // Called last, after every LBS field above has been assigned, so that it works on the
            // fully populated LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformance.LbsSettings);
        }

        #endregion
    }
}
