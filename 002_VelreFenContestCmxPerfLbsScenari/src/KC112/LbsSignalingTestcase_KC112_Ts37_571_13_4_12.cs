/*
 * Defines one LBS GNSS signaling testcase that runs on a two-cell EN-DC setup: an LTE cell plus an
 * NR cell limited to FR1 bands. The constructor fills the testcase metadata.
 * ConfigureTestplanEditor declares which cell bands, environmental conditions, positioning methods
 * and signaling protocol the test plan editor may loop over. The InitializeSettings override fills
 * the shared Settings object with cell, network, subtest, LBS/GNSS and limit values. It builds two
 * GNSS scenarios from writable copies of predefined ones, makes the second active, and derives the
 * timing and reference position from them.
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
using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Class for testcase 13.4-12 for KC112
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_12 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_4_12"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_12() : base()
        {
            // Initialize the MetaData for the testcase
            var id = new Guid("5BD6B6F9-30E4-4C7E-ACB2-E09CA5CF5098");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a version string that is not strict semver makes the
            // constructor throw. IsVisible is looked up with the same GUID used as TestcaseId, so
            // changing the id changes both identity and release visibility.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Dynamic Range EN-DC Fr1 CPlane", // Testcase description
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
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
            // Fails fast with ArgumentNullException; every step below dereferences configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Both per-cell setups below go through this one scenarioConfig, so index 0 is the LTE
            // cell and index 1 is the NR cell of the same two-cell scenario; this matches the
            // LTE-then-NR order of Settings.CellSettings.
            var scenarioConfig = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            scenarioConfig.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The filter keeps only values in NrBandExtensions.EnumValuesFr1 and also rejects
            // NrBand.None explicitly, so None is excluded even if that list contains it.
            scenarioConfig.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != Technologies.Nr.NrBand.None);

            // The R&D extras (all bandwidths, low/mid/high channels) are added to the same two
            // cells only when this flag is true; otherwise each cell keeps just its bandwidth
            // provider and band filter.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenarioConfig.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                scenarioConfig.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the four conditions Nn, Ll, Ln and Lh are offered to the loop; the Rnd branch
            // then calls All().
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Restricts the positioning-method loop to MS-assisted and MS-based GNSS positioning.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssistedGnssPositioning ||
                             x == GnssPositioningMethod.MsBasedGnssPositioning)
                .Rnd
                .All();

            // Unlike the two loops above, the Rnd branch repeats the LPP filter instead of calling
            // All(), so LPP stays the only protocol in both paths; it matches SignalingTransport =
            // Lpp in InitializeSettings.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Array order matters: element 0 is LTE and element 1 is NR, matching the cell indices
            // in ConfigureTestplanEditor. Both cells are SISO in both directions, noise-free, at
            // -85 dBm downlink, and both use physical cell id 0.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },

                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 is the EN-DC non-standalone deployment that matches the LTE plus NR cell
            // pair; EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one subtest with a single 60 s time step. Its cells come from
            // Settings.CellSettings through Cast<TimeStepCellSettings>, so this must run after
            // CellSettings is assigned, and every cell settings object must be castable to
            // TimeStepCellSettings or ToArray throws InvalidCastException.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                    {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            }
                        }
                    }
            };
            // The zero reference location is only a placeholder; it is overwritten with scenario
            // 0's DefaultReferencePosition further down.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),

                SignalingTransport = SignalingTransportMethod.Lpp,

                AngleFormat = PositionAngleFormat.Roku,
            };

            // The edits below are made on the copy returned by CreateWriteableCopy, not on the
            // static scenario object. All satellites are deactivated first, then exactly six are
            // configured by hand.
            var enhancedPositioningScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var enhancedPositioningScenario1_satcoll = enhancedPositioningScenario1.SatellitesCollection;
            enhancedPositioningScenario1_satcoll.DeactivateAllSatellites();

            // Each satellite needs both a SetSatellitePower call and IsSimulated = true. Scenario
            // 1 uses two satellites per system: GPS 20 and 32, Galileo 5 and 18, GLONASS 5 and 20.
            // The first of each pair is strong (-128.2, -126.7, -130.7) and the second is at
            // -146.0.
            var enhancedPositioningScenario1_satcol_svGpsId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGpsId1, new PowerLog(-128.2));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGpsId1].IsSimulated = true;
            var enhancedPositioningScenario1_satcol_svGpsId2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGpsId2, new PowerLog(-146.0));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGpsId2].IsSimulated = true;
            var enhancedPositioningScenario1_satcol_svGalId1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGalId1, new PowerLog(-126.7));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGalId1].IsSimulated = true;
            var enhancedPositioningScenario1_satcol_svGalId2 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGalId2, new PowerLog(-146.0));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGalId2].IsSimulated = true;
            var enhancedPositioningScenario1_satcol_svGloId1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGloId1, new PowerLog(-130.7));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGloId1].IsSimulated = true;
            var enhancedPositioningScenario1_satcol_svGloId2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            enhancedPositioningScenario1_satcoll.SetSatellitePower(enhancedPositioningScenario1_satcol_svGloId2, new PowerLog(-146.0));
            enhancedPositioningScenario1_satcoll[enhancedPositioningScenario1_satcol_svGloId2].IsSimulated = true;

            // Stored at index 0; the reference position is later read from this slot.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, enhancedPositioningScenario1);

            // This is built the same way as scenario 1 from the second predefined scenario, with
            // GPS 1 (-128.2) and 8 (-146.0), Galileo 26 and 30 (both -146.0), and GLONASS 10
            // (-130.7) and 20 (-146.0).
            var enhancedPositioningScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var enhancedPositioningScenario2_satcoll = enhancedPositioningScenario2.SatellitesCollection;
            enhancedPositioningScenario2_satcoll.DeactivateAllSatellites();

            var enhancedPositioningScenario2_satcol_svGpsId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGpsId1, new PowerLog(-128.2));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGpsId1].IsSimulated = true;
            var enhancedPositioningScenario2_satcol_svGpsId2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGpsId2, new PowerLog(-146.0));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGpsId2].IsSimulated = true;
            var enhancedPositioningScenario2_satcol_svGalId1 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGalId1, new PowerLog(-146.0));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGalId1].IsSimulated = true;
            var enhancedPositioningScenario2_satcol_svGalId2 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGalId2, new PowerLog(-146.0));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGalId2].IsSimulated = true;
            var enhancedPositioningScenario2_satcol_svGloId1 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGloId1, new PowerLog(-130.7));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGloId1].IsSimulated = true;
            var enhancedPositioningScenario2_satcol_svGloId2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            enhancedPositioningScenario2_satcoll.SetSatellitePower(enhancedPositioningScenario2_satcol_svGloId2, new PowerLog(-146.0));
            enhancedPositioningScenario2_satcoll[enhancedPositioningScenario2_satcol_svGloId2].IsSimulated = true;

            // Stored at index 1, which is the index made active right below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, enhancedPositioningScenario2);

            // Must follow both insertions; GetActiveScenario then returns the scenario 2 copy,
            // whose NominalStartTime drives the date and time-of-day settings.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Location;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced modulo one day (86400 s). For example,
            // 200000 s of week gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Taken from scenario 0, the first inserted one, even though scenario 1 is the active
            // scenario; it replaces the zero placeholder set earlier.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance allows up to 1800 ms offset, with a 120 s time jump, used
            // together with the FiveToDStates assistance type set below.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS requests horizontal accuracy 19 and a 20 s response time; the pass limit
            // further down allows 20.3 s, slightly above the requested response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FiveToDStates;
            // Sets single-shot reporting and turns sigma evaluation off; the sigma list in the
            // limits container is still filled.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.VeryOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 m and 500 m above sea level and at most 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3Gpp_4;



            // Pass criteria are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks are neutral here: zero minimum residuals and null maximum/minimum residuals.
            // The two sigma items pair 50/67 with the initial position and 100/95 with the
            // repositioned one, as their inline comments state.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>(){new SigmaXitem(XSigma.PointOnePercentile, 50, 67), //initialPosition
                                                                        new SigmaXitem(XSigma.PointOnePercentile, 100, 95) //repositionedPosition
                },
                NumberOfIterations = 0
            };

            // This runs last, so the container helper sees the LbsSettings object only after every
            // field above has been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
