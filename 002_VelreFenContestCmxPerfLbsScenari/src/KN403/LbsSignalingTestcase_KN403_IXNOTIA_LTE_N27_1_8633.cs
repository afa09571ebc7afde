/*
 * Defines a GNSS location test in which a device on a 5G standalone Option 2 network makes an
 * emergency call and falls back from NR band N5 to LTE band 12. The constructor fills in the test
 * metadata. ConfigureTestplanEditor limits the cells, bands and loop values the test plan editor
 * offers. InitializeSettings writes the defaults into the inherited Settings object: one NR and
 * one LTE cell, EPS fallback, a single settling step, two edited GNSS scenarios, measurement
 * values and pass limits. The order of the cell settings must match the cell indices used in the
 * editor setup.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN403
{
    /// <summary>
    /// This is the implementation of LTE-N27-1-8633 for IXNOTIA. 
    /// </summary>
    public sealed class LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8633 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Defines a new instance of LTE-N27-1-8633 for IXNOTIA
        /// </summary>
        public LbsSignalingTestcase_KN403_IXNOTIA_LTE_N27_1_8633()
        {
            // This fixed GUID is the test case id and is also passed to
            // ReleaseDefinition.IsInRelease to decide visibility, so changing it affects both.
            var id = new Guid("6A207F0B-BE50-48E2-AF44-644EC6CB5583");

            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a version string that is not strict semantic versioning
            // makes construction throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8633",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "911 Call, Device attached to 5G SA Option 2 network and follows EPS "
                                      + "fallback proceedure from N5 to B12",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN403,
                SpecificationData = Specifications.IXNOTIA_10776,

                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }
        #region Interface implementations

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />                
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fail early, before any part of the editor setup has been applied.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cell slots are created: index 0 is the NR cell and index 1 the LTE cell.
            // InitializeSettings lists its cell settings in the same order.
            var setupCellScenario = configurator.SetupCellScenario(2);

            // NR Cell 1
            setupCellScenario
                .SetupNrCell(0)
                .SetBandwidth(NrChannelBandwidth.MHz10)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N5);
                                                                                                      
            // The LTE cell takes its bandwidth per band from LteBandwidthPerCellProvider instead
            // of a fixed value. Its band filter keeps only FDD band 12, the fallback target.
            setupCellScenario
                .SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);
                 
            // This branch runs only when the availability check returns true. It enables every
            // bandwidth and the low, mid and high channel types for both cells, but keeps the same
            // N5 and band 12 filters.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setupCellScenario.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);

                setupCellScenario.SetupLteCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd12);
            }

            // Environmental condition is limited to Nn in the normal view, while the Rnd view
            // calls All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x is GnssPositioningMethod.GpsCa or GnssPositioningMethod.Qzss)
                .Rnd.All();
                                         
            // Both the normal and the Rnd view allow only the User signaling protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.User)
                .Rnd
                .Filter(x => x == SignalingProtocolType.User);
        }

        #endregion

        #region Protected methods

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Settings is read once into a local, and every assignment below goes into that same
            // object.
            var settings = Settings;

            // Order settings to match cell providers in setup cell scenario
            // NR will respect the channel num and LTE band from the LTE cell, therefore no settings necessary
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0, // EPS reference cell physical cell id is 0
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new LteCellSettings
                {
                    PhysicalCellId = 0, // EPS reference cell physical cell id is 0
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Deployment Option 2 with EpsFallBack set is the network setup named in the test
            // description.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true
            };

            // There is one sub-test with one 60-second time step. Cast<TimeStepCellSettings>()
            // throws InvalidCastException if either cell settings object is not a
            // TimeStepCellSettings. ToArray evaluates the cast here, against the array assigned
            // above.
            settings.SubTests = new[] { new SubTestContainer
            {
                TimeSteps = new[] { new TimeStepSettings
                    {
                        // Settling time
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            }};

            // The zero latitude, longitude and altitude set here do not last: ReferenceLocation is
            // replaced further down by the default reference position of GNSS scenario 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),      // Latitude
                    new DoubleContest(0), // Longitude
                    new Length(0)),// Altitude above WGS-84 ellipsoid

                SignalingTransport = SignalingTransportMethod.PollProcedure,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            {
                // This is what you get in case you set the Testcase 3GPP to Clause 7.3 Sub-test 1
                var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                
                // Change the satellites for a more EPS specific scenario 
                var satColl = gnssTestScenario.SatellitesCollection;
                // All satellites are deactivated first. GPS satellites 1, 4, 11, 17, 19, 20, 23
                // and 28 are then each given -130 power and marked as simulated.
                satColl.DeactivateAllSatellites();
                var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satColl.SetSatellitePower(sv1, new PowerLog(-130));
                satColl[sv1].IsSimulated = true;
                var sv2 = new SpaceVehicleId(GnssStandard.Gps, 4);
                satColl.SetSatellitePower(sv2, new PowerLog(-130));
                satColl[sv2].IsSimulated = true;
                var sv3 = new SpaceVehicleId(GnssStandard.Gps, 11);
                satColl.SetSatellitePower(sv3, new PowerLog(-130));
                satColl[sv3].IsSimulated = true;
                var sv4 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satColl.SetSatellitePower(sv4, new PowerLog(-130));
                satColl[sv4].IsSimulated = true;
                var sv5 = new SpaceVehicleId(GnssStandard.Gps, 19);
                satColl.SetSatellitePower(sv5, new PowerLog(-130));
                satColl[sv5].IsSimulated = true;
                var sv6 = new SpaceVehicleId(GnssStandard.Gps, 20);
                satColl.SetSatellitePower(sv6, new PowerLog(-130));
                satColl[sv6].IsSimulated = true;
                var sv7 = new SpaceVehicleId(GnssStandard.Gps, 23);
                satColl.SetSatellitePower(sv7, new PowerLog(-130));
                satColl[sv7].IsSimulated = true;
                var sv8 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satColl.SetSatellitePower(sv8, new PowerLog(-130));
                satColl[sv8].IsSimulated = true;

                // The edited copy is inserted at index 0, and the ReferenceLocation assignment
                // below reads from that index.
                settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
            }
            
            {
                // This is what you get in case you set the Testcase 3GPP to Clause 7.3 Sub-test 2 , this is for emergency
                var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                
                // Change the satellites for a more EPS specific scenario 
                var satColl = gnssTestScenario.SatellitesCollection;
                // Same pattern as the first scenario, with GPS satellites 1, 7, 8, 15, 17, 26, 27
                // and 28. Satellites 1, 17 and 28 appear in both sets.
                satColl.DeactivateAllSatellites();
                var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satColl.SetSatellitePower(sv1, new PowerLog(-130));
                satColl[sv1].IsSimulated = true;
                var sv2 = new SpaceVehicleId(GnssStandard.Gps, 7);
                satColl.SetSatellitePower(sv2, new PowerLog(-130));
                satColl[sv2].IsSimulated = true;
                var sv3 = new SpaceVehicleId(GnssStandard.Gps, 8);
                satColl.SetSatellitePower(sv3, new PowerLog(-130));
                satColl[sv3].IsSimulated = true;
                var sv4 = new SpaceVehicleId(GnssStandard.Gps, 15);
                satColl.SetSatellitePower(sv4, new PowerLog(-130));
                satColl[sv4].IsSimulated = true;
                var sv5 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satColl.SetSatellitePower(sv5, new PowerLog(-130));
                satColl[sv5].IsSimulated = true;
                var sv6 = new SpaceVehicleId(GnssStandard.Gps, 26);
                satColl.SetSatellitePower(sv6, new PowerLog(-130));
                satColl[sv6].IsSimulated = true;
                var sv7 = new SpaceVehicleId(GnssStandard.Gps, 27);
                satColl.SetSatellitePower(sv7, new PowerLog(-130));
                satColl[sv7].IsSimulated = true;
                var sv8 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satColl.SetSatellitePower(sv8, new PowerLog(-130));
                satColl[sv8].IsSimulated = true;

                // This copy goes to index 1, which the ActiveScenario assignment below selects.
                settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario);
            }

            // The emergency call is both enabled and marked mandatory.
            settings.Common.UseEmergencyCall = true;
            settings.Common.IsEmergencyCallMandatory = true;
            // Index 1 makes the second inserted scenario active, so currentScenario and the timing
            // values derived from it come from that scenario.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var currentScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test3GppUeAssistedShort;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 172900 s minus 2 ×
            // 86400 s leaves 100 s, so the time of day is 00:01:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position is taken from scenario 0, not from the active scenario 1.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; 
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS requests ask for a horizontal accuracy of 10 and a 20-second response time.
            // The response time limit set below is 20.3 s.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance uses the weekly predicted type, ETC reset is sent seldom, and
            // reporting is single shot.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WeeklyPredicted;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Seldom;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude window is 0 to 500 m. The random location may be offset by up to 3000 m
            // from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Clause7Point3;

            // The pass limits are a response time of 20.3 s and a horizontal accuracy of 31.3 m,
            // with the residual checks set to zero or null. Two sigma entries are given, and the
            // run uses 100 iterations.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new()
                {
                    new(XSigma.SigmaX, 50, 67),
                    new(XSigma.SigmaX, 100, 95)
                },
                NumberOfIterations = 100
            };

            // This is called only after every LbsSettings value above has been assigned, so it
            // receives the fully filled container.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
        #endregion
    }
}
