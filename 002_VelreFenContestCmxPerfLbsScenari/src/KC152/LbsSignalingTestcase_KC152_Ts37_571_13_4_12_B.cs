/*
 * Defines one GNSS signaling test case in three parts: the constructor fills Metadata,
 * ConfigureTestplanEditor limits what the test-plan editor offers, and InitializeSettings builds
 * the run settings. The editor setup restricts the NR cell to FR1 bands and narrows the
 * environmental conditions, positioning methods and signaling protocol. InitializeSettings fills
 * the one Settings object: a single NR cell, one 60-second time step, two GNSS satellite
 * scenarios, measurement parameters and pass limits. Its steps run in a fixed order because later
 * ones read values written earlier, such as the cell list copied into the time step and the active
 * scenario's start time.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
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

    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_12_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_12_B()
        {
            // The same id goes into TestcaseId and into the release lookup for IsVisible, so both
            // must stay in step if the id changes.
            Guid id = new Guid("84AD710A-D5E3-40C1-861F-59B3523E17F1");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Dynamic Range SA FR1 Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The check runs before anything is set up, so a null configurator leaves the editor
            // untouched.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // The chain configures NR cell 0 with a bandwidth provider and keeps only FR1 band
            // values; NrBand.None is removed explicitly even if it is an FR1 value.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            cellScenarioConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // The availability flag only adds options for the same cell 0: all bandwidths and the
            // low, mid and high channel types. The FR1 band filter above still applies.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator
                    .SetupNrCell(0)
                    .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental condition values pass the filter, and Rnd.All is applied to those
            // filtered values.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => ((x == EnvironmentalCondition.Nn) || (x == EnvironmentalCondition.Ll) || (x == EnvironmentalCondition.Ln)) || x == EnvironmentalCondition.Lh).Rnd.All();

            // Two positioning methods pass the filter; every other GnssPositioningMethod value is
            // excluded.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssistedDownload || x == GnssPositioningMethod.MsBased).Rnd.All();

            // Both the main filter and the Rnd filter leave LtePositioningProtocol as the only
            // protocol.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LtePositioningProtocol).Rnd
                .Filter(x => x == SignalingProtocolType.LtePositioningProtocol);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            #region Lbs Conformance

            var settings = this.Settings;

            // This array is also the source of the time step's cells further down, so it must be
            // set before SubTests is built.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // One NR cell with physical cell id 0, SISO in both directions, noise off and
                    // a downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,              
            };

            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single time step with a 60-second timeout.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };
            #endregion


            #region LbsSettings
            // ReferenceLocation is overwritten after the scenarios are inserted, with scenario 0's
            // default reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0,
                    Length.FromMeters(0.0)),
                SignalingTransport = SignalingTransportMethod.Unknown,
                AngleFormat = PositionAngleFormat.Decimal
            };
            // Each scenario is built the same way: a writeable copy of a predefined scenario, all
            // satellites deactivated, then six satellites powered and marked simulated. That
            // leaves two per constellation, one strong and one at -146. For example, GPS 20 runs
            // at -128.2 and GPS 32 at -146.
            var scenMinSiOneSv_1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var satColScenMinSiOneSv_1 = scenMinSiOneSv_1.SatellitesCollection;
            satColScenMinSiOneSv_1.DeactivateAllSatellites();
            SpaceVehicleId satelliteGps_01 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satColScenMinSiOneSv_1.SetSatellitePower(satelliteGps_01, new PowerLog(-128.2));
            satColScenMinSiOneSv_1[satelliteGps_01].IsSimulated = true;
            SpaceVehicleId satelliteGps_02 = new SpaceVehicleId(GnssStandard.Gps, 32);
	        satColScenMinSiOneSv_1.SetSatellitePower(satelliteGps_02, new PowerLog(-146));
            satColScenMinSiOneSv_1[satelliteGps_02].IsSimulated = true;
            SpaceVehicleId satelliteGalileo_01 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satColScenMinSiOneSv_1.SetSatellitePower(satelliteGalileo_01, new PowerLog(-126.7));
            satColScenMinSiOneSv_1[satelliteGalileo_01].IsSimulated = true;
            SpaceVehicleId satelliteGalileo_02 = new SpaceVehicleId(GnssStandard.Galileo, 18);
	        satColScenMinSiOneSv_1.SetSatellitePower(satelliteGalileo_02, new PowerLog(-146));
            satColScenMinSiOneSv_1[satelliteGalileo_02].IsSimulated = true;
            SpaceVehicleId satelliteGlonass_01 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satColScenMinSiOneSv_1.SetSatellitePower(satelliteGlonass_01, new PowerLog(-130.7));
            satColScenMinSiOneSv_1[satelliteGlonass_01].IsSimulated = true;
            SpaceVehicleId satelliteGlonass_02 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satColScenMinSiOneSv_1.SetSatellitePower(satelliteGlonass_02, new PowerLog(-146));
            satColScenMinSiOneSv_1[satelliteGlonass_02].IsSimulated = true;
            // The first scenario is inserted at index 0, and that index later supplies the
            // reference location.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenMinSiOneSv_1);

            // Scenario 2 follows the same pattern, except that both Galileo satellites (26 and 30)
            // run at -146 instead of one strong and one weak.
            var scenMinSiOneSv_2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var satColScenMinSiOneSv_2 = scenMinSiOneSv_2.SatellitesCollection;
            satColScenMinSiOneSv_2.DeactivateAllSatellites();
            SpaceVehicleId satelliteGps_03 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satColScenMinSiOneSv_2.SetSatellitePower(satelliteGps_03, new PowerLog(-128.2));
            satColScenMinSiOneSv_2[satelliteGps_03].IsSimulated = true;
            SpaceVehicleId satelliteGps_04 = new SpaceVehicleId(GnssStandard.Gps, 8);
	        satColScenMinSiOneSv_2.SetSatellitePower(satelliteGps_04, new PowerLog(-146));
            satColScenMinSiOneSv_2[satelliteGps_04].IsSimulated = true;
            SpaceVehicleId satelliteGalileo_03 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satColScenMinSiOneSv_2.SetSatellitePower(satelliteGalileo_03, new PowerLog(-146));
            satColScenMinSiOneSv_2[satelliteGalileo_03].IsSimulated = true;
            SpaceVehicleId satelliteGalileo_04 = new SpaceVehicleId(GnssStandard.Galileo, 30);
	        satColScenMinSiOneSv_2.SetSatellitePower(satelliteGalileo_04, new PowerLog(-146));
            satColScenMinSiOneSv_2[satelliteGalileo_04].IsSimulated = true;
            SpaceVehicleId satelliteGlonass_03 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satColScenMinSiOneSv_2.SetSatellitePower(satelliteGlonass_03, new PowerLog(-130.7));
            satColScenMinSiOneSv_2[satelliteGlonass_03].IsSimulated = true;
            SpaceVehicleId satelliteGlonass_04 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satColScenMinSiOneSv_2.SetSatellitePower(satelliteGlonass_04, new PowerLog(-146));
            satColScenMinSiOneSv_2[satelliteGlonass_04].IsSimulated = true;
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenMinSiOneSv_2);

            
            // Index 1 makes the second inserted scenario active, so its nominal start time drives
            // the measurement time settings below.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Only_FTpassive;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time within the day. For
            // example, a time of week of 200000 s gives 200000 % 86400 = 27200 s, which is
            // 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;
            // This takes scenario 0's position even though scenario 1 is active.
            settings.LbsSettings.ReferenceLocation =
                settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            // The LPP QoS request asks for horizontal accuracy 19 and a 20-second response time.
            // The limits block below checks against 20.3 s and 101.3 m.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSecond;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random positions are constrained to 0–500 m above sea level and to at most 3000 m
            // from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Gnss_Anpp_Peformance;
            #endregion

            #region Lbs Limits

            // Pass limits: a response time of at most 20.3 s and a horizontal accuracy of 101.3 m,
            // with no residual bounds (zero minimum residuals, null maximum and minimum residual).
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                                              {
                                                  new SigmaXitem(XSigma.Sigma_68, 50, 67),
                                                  new SigmaXitem(XSigma.Sigma_95, 100, 95)
                                              },
                NumberOfIterations = 0
            };

            // Called last, so it sees the LbsSettings fully populated by the steps above.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
            #endregion
        }
    }
}
