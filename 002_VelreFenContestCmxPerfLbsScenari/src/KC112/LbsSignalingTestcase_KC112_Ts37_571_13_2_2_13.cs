/*
 * Defines a location-based-services GNSS signaling testcase for a two-cell LTE plus NR setup. It
 * covers the testcase metadata, the options offered in the test plan editor, and the full
 * conformance settings. The constructor fills Metadata, and ConfigureTestplanEditor narrows the
 * cell scenario, the bands and the looped enumerations. InitializeSettings builds one LTE and one
 * NR cell, a single subtest with one 60 s time step, two satellite scenarios, the measurement
 * parameters and the pass limits. Order matters there: scenario 0 is inserted before scenario 1,
 * index 1 is made active, and the date and time values are then derived from that active scenario.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112

{
    /// <summary>
    ///  KC112 TS 37.571 1 13.2.2-13 A-GPS & AGAL & A-BDS Sensitivity Fine time assistance EN-DC Fr1 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_13 : LbsGnssSignalingTestcaseBase
    {
        #region Construction

        /// <summary>
        /// Builds the metadata once per instance, and the single Guid below serves as both the
        /// testcase identity and the release visibility key.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_13()
        {
            // Changing this Guid changes TestcaseId and the ReleaseDefinition.IsInRelease lookup
            // together, because both read the same local.
            var id = new Guid("87D4FC28-88EC-451D-AA13-625FBE4B0D9C");
            // TestcaseVersion comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a version string that is not strict semver makes
            // SemVersion.Parse throw during construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Sensitivity Fine time assistance EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        #endregion

        #region TestcaseBase overrides

        /// <summary>
        /// Describes the editor choices: a two-cell EN-DC scenario with FR1-only NR bands, plus
        /// four environmental conditions, two positioning methods and one signaling protocol.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, because every following step dereferences it.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Cell index 0 is set up as LTE and index 1 as NR, which matches the order of
            // CellSettings built in InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only bands listed in NrBandExtensions.EnumValuesFr1, and drops NrBand.None
            // explicitly even if that list contains it.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and channel options are added only when RnDProductsInfoProvider
            // reports R&D availability for the testcase; otherwise the bandwidth providers above
            // are all that apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh().Nop();
            }

            // Limits the environmental-condition loop to Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both MS-assisted and MS-based positioning stay selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // The main filter and the Rnd filter both admit only DedicatedLte, so this loop has a
            // single value either way.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.DedicatedLte)
                .Rnd.Filter(x => x == SignalingProtocolType.DedicatedLte);
        }

        /// <summary>
        /// Replaces Settings with a freshly built container, then fills the GNSS scenarios, the
        /// measurement settings and the limits on top of it.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Conformance test parameter
            this.Settings = new LbsConformanceContainer()
            {
                CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings()
                    {
                        // Both cells share physical cell id 0, SISO antennas, no noise and a
                        // downlink power of -85 dBm; the expression negates the dBm value of 85.
                        PhysicalCellId = 0, 
                        DownlinkAntennaSystem = AntennaSystem.Siso, 
                        UplinkAntennaSystem = AntennaSystem.Siso, 
                        NoiseEnabled = false, 
                        DownlinkPower = -((double)85).dBm(),
                    },
                    
                    new NrCellSettings()
                    {
                        PhysicalCellId = 0, 
                        DownlinkAntennaSystem = AntennaSystem.Siso, 
                        UplinkAntennaSystem = AntennaSystem.Siso, 
                        NoiseEnabled = false, 
                        DownlinkPower = -((double)85).dBm(),
                    }
                },

                NetworkSettings = new NetworkSettingsContainer()
                {
                    DeploymentOption = NetworkArchitectureDeployment.Option3,
                    EpsFallBack = false
                },

                SubTests = new []
                {
                    new SubTestContainer()
                    {
                        // Holds a single time step whose only explicit value is a 60 s timeout.
                        TimeSteps = new TimeStepSettings[]
                        {
                            new TimeStepSettings()
                            {
                              Timeout = TimeSpan.FromSeconds(60),

                            },
                        },
                    }
                },

                LbsSettings = new LbsSettingsContainer()
                {
                    ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                    SignalingTransport = SignalingTransportMethod.Dedicated,
                    AngleFormat = PositionAngleFormat.Spherical
                },
            };
            // Reuses the cell settings objects as the time step's cells; Cast throws
            // InvalidCastException if any entry is not a TimeStepCellSettings, and this line must
            // follow the Settings assignment because it reads CellSettings.
            this.Settings.SubTests[0].TimeSteps[0].Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray();

            // Gnss settings. First Gnss test scenario is always the sib10 scenario.

            ///////////////////////////////////////////////////////////////////////////
            // Subclause 7../A.22.7/Subtest13../A.22.7.1.4 TU-NA/
            // machine generated code:

            {
                // All satellite edits below are made on the object returned by
                // CreateWriteableCopy, and that object is what gets inserted at index 0.
                IGnssTestScenario gnssTestScenario0 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
                SatelliteCollection gnssSatelliteCollection = gnssTestScenario0.SatellitesCollection;

                // Every satellite is deactivated first, so the scenario starts from a known state
                // before six satellites are configured: two GPS, two Galileo and two BeiDou.
                gnssSatelliteCollection.DeactivateAllSatellites();

                {
                    // set settings for GPS SV20 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);

                    // Each block follows the same two steps: set the satellite's power, then mark
                    // it as simulated through the collection indexer.
                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    // set settings for GPS SV32 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 32);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    // set settings for Galileo SV5 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Galileo, 5);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    // set settings for Galileo SV18 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Galileo, 18);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    // set settings for Beidou SV1 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Beidou, 1);

                    // BeiDou SV1 is the one satellite in this scenario set to -141 rather than
                    // -146, which makes it 5 dB stronger than the other five.
                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -141.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    // set settings for Beidou SV7 is the default by PSCT. Furhter parameters are set in TestScenarioGpsSatelliteStates();
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Beidou, 7);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                // Index 0 matters later, because the reference location is read back from
                // GetTestScenario(0).
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario0);
            }

            ///////////////////////////////////////////////////////////////////////////
            // Subclause 7../A.22.7/Subtest13../A.22.7.1.3 TU-NB/
            // machine generated code:

            {
                // Same pattern as scenario 0, built from the second template, with its own six
                // satellites.
                IGnssTestScenario gnssTestScenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
                SatelliteCollection gnssSatelliteCollection = gnssTestScenario1.SatellitesCollection;

                gnssSatelliteCollection.DeactivateAllSatellites();

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);

                    // In this scenario all six satellites use the same power of -146.
                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 8);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Galileo, 26);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Galileo, 30);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Beidou, 25);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                {
                    var spaceVehicleId = new SpaceVehicleId(GnssStandard.Beidou, 27);

                    gnssSatelliteCollection.SetSatellitePower(spaceVehicleId, -146.0.PowerLog());
                    gnssSatelliteCollection[spaceVehicleId].IsSimulated = true;
                }

                // This scenario sits at index 1, the index selected as active just below.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario1);
            }

            ///////////////////////////////////////////////////////////////////////////
            // machine generated code:

            // Gnss is configured to use the second test scenario by default.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;


            // Fetched after ActiveScenario is set to 1, so the nominal start time used below comes
            // from the scenario inserted at index 1.
            IGnssTestScenario actualGnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceUncalibrated;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = actualGnssScenario.NominalStartTime;

            // The time of day is the GPS time of week modulo the day length; for example, with a
            // day length of 86400 s, a time of week of 200000 s gives 200000 - 2×86400 = 27200 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(
                        actualGnssScenario.NominalStartTime.GpsTimeOfWeek % (double)GnssTime.DaySeconds);

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Overwrites the zero location from the container initializer with scenario 0's
            // default position, even though scenario 1 is the active one.
            Settings.LbsSettings.ReferenceLocation =
                Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Setting for the integration of the "4 ToD" measurements
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // Together with the 1800 ms maximum offset above, this configures the 4 ToD
            // measurements.
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            // The requested response time is 20 s, while the limit below is 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance matches the testcase description; the ETC reset is sent only
            // once and reporting is single-shot.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Fine;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EtcResetOnlyOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration =
                                             LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is switched off here, although SigmaLimitsHorizontalAccuracy is
            // still populated in the limits below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The allowed altitude range is 0 m to 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            // Random locations may lie up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // A22_7_1_3 matches the A.22.7.1.3 heading of the scenario at index 1, the active one.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A22_7_1_3;

            // The limits are a 20.3 s response time and a 101.3 m horizontal accuracy, with zero
            // minimum residuals, no residual bounds and zero iterations.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,

                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new SigmaXitem[]
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma2, 100.0, 95.0),

                }.ToList(),

                NumberOfIterations = 0,
            };

            // Called last, so it receives LbsSettings after every explicit assignment above has
            // been made.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion
    }
}
