/*
 * Defines one assisted-GNSS nominal-accuracy test case over an EN-DC cell pair (one LTE cell and
 * one NR FR1 cell) that carries positioning signaling on the control plane. The constructor fills
 * fixed metadata. ConfigureTestplanEditor declares the cell layout and the parameter loops offered
 * in the test plan editor. InitializeSettings fills the inherited Settings object with cell,
 * network, sub-test, LBS, GNSS and limit values. Two GNSS scenarios are built from writeable
 * copies of predefined scenarios, each reduced to six chosen satellites. They are inserted at
 * indices 0 and 1, and index 1 is made active.
 */
using System;
using System.Collections.Generic;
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

    /// <inheritdoc />
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_12 : LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc />
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_12()
        {
            // The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility of this test case.
            var id = new Guid("1373C692-BB48-4C40-AFD5-C02C6160A5B7");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a build version string that is not strict semantic
            // versioning makes the constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Nominal Accuracy EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Overrides the base property with a public setter; the constructor is where it gets its
        /// value.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every step below calls into the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Sets up two cells as EN-DC with one LTE and one NR cell; the calls below address the
            // LTE cell as index 0 and the NR cell as index 1.
            var cells = configurator.SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cells.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell offers only bands listed in NrBandExtensions.EnumValuesFr1, and
            // NrBand.None is excluded explicitly even if that list contains it.
            cells.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Randomized selection is configured only when the RnD availability check returns
            // true; otherwise the cells keep only the bandwidth providers and band filter above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // No rnd for FR2 for EndC (TS 37.571-1)
                cells.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // The NR cell gets the same RnD options as the LTE cell: all bandwidths with low,
                // mid and high channel types.
                cells.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Multitest
            // Test environment: Nominal / Low - Low / Low - Nominal (see Table F.3.2-1)
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn
                        || x == EnvironmentalCondition.Ll
                        || x == EnvironmentalCondition.Ln
                        || x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // A-GNSS & A-GLO (Subclause 7.2.1.58 , Subclause 7.2.1.61 and Subclause 7.2.1.64 , Subclause 7.2.1.67 )
            // Applicable assistance data type (Sec 7.2.1.64b and Sec 7.2.1.67c)
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AgnssGlonass || x == GnssPositioningMethod.AgnssGps).Rnd.All();
            // Signaling protocol
            configurator.EnumLoop<SignalingProtocolType>()
                 .Filter(x => x == SignalingProtocolType.Lpp)
                 .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // The cell array below puts the LTE settings first and the NR settings second,
            // matching cell indices 0 and 1 from ConfigureTestplanEditor.
            var Settings = this.Settings;
            /// LTE
            Settings.CellSettings = new ICellSettingsCommon[]
                                    {
                new LteCellSettings
                    {
                        // Both cells share physical cell ID 0, SISO in both directions, noise
                        // disabled and a downlink power of -85 dBm.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = DoubleExtensions.dBm(-85)
                    },
                new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = DoubleExtensions.dBm(-85)
                    }
                                    };

            // Selects deployment option 3 with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Builds a single sub-test that holds a single time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                // The time step lasts at most 60 s. Its Cells array reuses the
                                // cell settings through LINQ Cast, which throws
                                // InvalidCastException if any element cannot be converted to
                                // TimeStepCellSettings by a reference conversion.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            }
                        }
                }
            };

            // The zero latitude, longitude and height set here are later replaced by the default
            // reference position of the scenario at index 0.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // The braces below keep scenarioCopy, satellites and satellite local to this scenario,
            // so the second block can reuse those names.
            IGnssTestScenario A_GPS_GLONASS;
            // A-GPS & A-GLONASS AS
            {
                // Every edit below goes to the object returned by CreateWriteableCopy, and the
                // explicit cast throws if that object does not implement IGnssTestScenario.
                var scenarioCopy = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy(); ;
                var satellites = scenarioCopy.SatellitesCollection;
                // All satellites are deactivated first. Then exactly two GPS vehicles (20, 32),
                // two Galileo vehicles (5, 18) and two GLONASS vehicles (5, 20) each get a power
                // and IsSimulated = true.
                satellites.DeactivateAllSatellites();
                // GPS
                var satellite = new SpaceVehicleId(GnssStandard.Gps, 20);
                // Each satellite gets its power set and is then marked as simulated through the
                // collection's SpaceVehicleId indexer; GPS uses -128.5, Galileo -127 and GLONASS
                // -131.
                satellites.SetSatellitePower(satellite, new PowerLog(-128.5));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Gps, 32);
                satellites.SetSatellitePower(satellite, new PowerLog(-128.5));
                satellites[satellite].IsSimulated = true;

                // GALILEO
                satellite = new SpaceVehicleId(GnssStandard.Galileo, 5);
                satellites.SetSatellitePower(satellite, new PowerLog(-127));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Galileo, 18);
                satellites.SetSatellitePower(satellite, new PowerLog(-127));
                satellites[satellite].IsSimulated = true;

                // GLONASS
                satellite = new SpaceVehicleId(GnssStandard.Glonass, 5);
                satellites.SetSatellitePower(satellite, new PowerLog(-131));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Glonass, 20);
                satellites.SetSatellitePower(satellite, new PowerLog(-131));
                satellites[satellite].IsSimulated = true;

                // The edited copy is kept in the outer variable so that it survives the end of the
                // block.
                A_GPS_GLONASS = scenarioCopy;
            }

            // Scenario 0 is also the source of the reference location set further down.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, A_GPS_GLONASS);

            IGnssTestScenario A_GPS_GALILEO;
            // A-GPS & A-GALILEO AS
            {
                // Starts from a different predefined scenario and follows the same steps,
                // simulating GPS 1 and 8, Galileo 26 and 30 and GLONASS 10 and 20 at the same
                // powers as the first scenario.
                var scenarioCopy = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy(); ;
                var satellites = scenarioCopy.SatellitesCollection;
                satellites.DeactivateAllSatellites();
                // GPS
                var satellite = new SpaceVehicleId(GnssStandard.Gps, 1);
                satellites.SetSatellitePower(satellite, new PowerLog(-128.5));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Gps, 8);
                satellites.SetSatellitePower(satellite, new PowerLog(-128.5));
                satellites[satellite].IsSimulated = true;

                // GALILEO
                satellite = new SpaceVehicleId(GnssStandard.Galileo, 26);
                satellites.SetSatellitePower(satellite, new PowerLog(-127));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Galileo, 30);
                satellites.SetSatellitePower(satellite, new PowerLog(-127));
                satellites[satellite].IsSimulated = true;

                // GLONASS
                satellite = new SpaceVehicleId(GnssStandard.Glonass, 10);
                satellites.SetSatellitePower(satellite, new PowerLog(-131));
                satellites[satellite].IsSimulated = true;
                satellite = new SpaceVehicleId(GnssStandard.Glonass, 20);
                satellites.SetSatellitePower(satellite, new PowerLog(-131));
                satellites[satellite].IsSimulated = true;

                A_GPS_GALILEO = scenarioCopy;
            }

            // Inserted at index 1, after scenario 0, so the indices used below match the insertion
            // order.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, A_GPS_GALILEO);

            // Scenario 1 becomes active, so the trigger epoch below uses its start time while the
            // reference location is still read from scenario 0.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Reads the scenario that was just made active, which depends on ActiveScenario being
            // set on the line before.
            var activeGnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Enable GNSS
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            // Test type "Standalone"
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Standalone;

            // Trigger Epoch
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssTestScenario.NominalStartTime;
            // The modulo keeps only the seconds into the current day. For example, a GPS time of
            // week of 349200 s gives 349200 % 86400 = 3600, so TimeOfDay is one hour.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400); // Truncate to multiple of 24h = 1 day
            // Sets the system time at scenario start to 0.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Reference Location
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Offset
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            // Time Jump
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            //Horizontal accuracy difference to QoS
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6; //Meters

            //Response time QoS
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); // Sec

            // Selects precise timing as the GNSS time assistance type.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.PreciseTiming;

            //Send ETC Reset
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FirstOperationOnly;

            // Reporting Configuration
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma Evaluation
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // max oversea level Spherical
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            // Together with the minimum of 0 m set just above, this allows generated heights from
            // 0 to 500 m.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500); // relative to ellipsoid

            // max random offset Spherical
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000); // Account for potential velocity difference and trigger epoch

            // GNSS Test case for validation
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case3;

            //Limits
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67), new SigmaXitem(XSigma.Sigma1, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Runs last, after every LBS, GNSS and measurement value above has been assigned. The
            // limits set just above allow a response time of 20.3 s against the 20 s QoS response
            // time, and a horizontal accuracy of 16.3 m against the 6 m QoS value.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        } // InitializeSettings()
    } // LbsSignalingTestcase_KC112_Ts37_571_13_3_12
} // VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
