/*
 * Declares one testcase whose metadata and settings describe a VoLTE emergency-call, MS-assisted
 * GNSS accuracy test on an LTE Band 66 cell plus an NR n5 cell. The constructor fills the metadata
 * once. ConfigureTestplanEditor limits which cells, bands, bandwidths and loop values a test plan
 * may pick. InitializeSettings fills the inherited Settings object: cells, network, one timed
 * subtest, two GNSS scenarios with eight GPS satellites each, measurement parameters and pass
 * limits. The cell indices used in the editor (LTE at 0, NR at 1) match the order of the
 * CellSettings array, so the two parts must be kept in step.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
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
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>Testcase KN401 IXNOTIA LTE-N27-1-8608.</summary> 
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8608 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>Initializes a new instance of the <see cref="LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8608"/> class.</summary>
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8608()
        {
            // The same Guid is both the TestcaseId and the key that ReleaseDefinition.IsInRelease
            // checks, so changing it changes visibility as well as identity.
            var id = new Guid("B13F4494-851D-430F-BE1C-87720C8DC728");

            // With SemVersionStyles.Strict, SemVersion.Parse throws if the build's SemVer string
            // is not strictly valid semantic versioning, so a bad version string fails
            // construction of the testcase.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8608",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "VoLTE E911 MS-Assisted Nominal Accuracy with valid UICC - Band 66 & 5G Band n5",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    TimeSpan.FromMinutes(40.0),
                    TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The null check runs before any call on the configurator, so nothing is set up when
            // it fails.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested. The EN-DC setup is chained on them, and the returned
            // scenario is then used to address cell 0 as LTE and cell 1 as NR.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The LTE cell takes its bandwidths from a per-band provider, and the band filter
            // keeps only FDD Band 66.
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd66);

            // The NR cell is fixed to 5 MHz for both the bandwidth and the preferred or maximum
            // bandwidth, and only band n5 is allowed.
            cellScenario.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz5)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);

            // This applies only when R&D products are available. It selects the same two cells
            // again through their Rnd views, enables every bandwidth and low/mid/high channel
            // positions, and keeps the same band filters, so R&D runs widen bandwidth and channel
            // choices but never the bands.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd66);

                cellScenario.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N5);
            }

            // Each enum loop is filtered down to one value: environmental condition Nn,
            // positioning method MS-assisted and protocol LPP. A test plan therefore always
            // iterates over exactly one value of each.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();
            // For the protocol loop, the Rnd part repeats the LPP filter instead of calling All,
            // so R&D runs are also held to LPP.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            var resolved = Settings;
            // Index 0 is the LTE cell and index 1 the NR cell, which matches SetupLteCell(0) and
            // SetupNrCell(1) in ConfigureTestplanEditor.
            resolved.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell id 0, SISO in both directions, no noise and -85
                    // dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option3 deployment, with EPS fallback switched off.
            resolved.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is one subtest holding a single time step.
            resolved.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The step times out after 60 s. Its cells are the cell settings array
                            // cast element by element to TimeStepCellSettings, so an entry of
                            // another type would throw InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = resolved.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // ReferenceLocation starts at latitude 0, longitude 0 and length 0, and is replaced
            // further down by scenario 0's default reference position.
            resolved.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Emc,
                AngleFormat = PositionAngleFormat.Format180Deg,
            };

            // All satellite edits below act on the object returned by CreateWriteableCopy, not on
            // the static scenario property. The cast throws if that copy does not implement
            // IGnssTestScenario.
            var scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var scenario1SatellitesCollection = scenario1.SatellitesCollection;
            // Every satellite is deactivated first, so afterwards only the eight GPS satellites
            // listed next are simulated. Each one gets -130 power and IsSimulated set to true.
            scenario1SatellitesCollection.DeactivateAllSatellites();
            // Each SpaceVehicleId is built from GPS, the satellite number and -1.
            var spaceVehicleGPS1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS1, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS1].IsSimulated = true;
            var spaceVehicleGPS4 = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS4, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS4].IsSimulated = true;
            var spaceVehicleGPS11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS11, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS11].IsSimulated = true;
            var spaceVehicleGPS17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS17, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS17].IsSimulated = true;
            var spaceVehicleGPS19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS19, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS19].IsSimulated = true;
            var spaceVehicleGPS20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS20, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS20].IsSimulated = true;
            var spaceVehicleGPS23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS23, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS23].IsSimulated = true;
            var spaceVehicleGPS28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            scenario1SatellitesCollection.SetSatellitePower(spaceVehicleGPS28, new PowerLog(-130d));
            scenario1SatellitesCollection[spaceVehicleGPS28].IsSimulated = true;

            // Set default scenario
            resolved.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // Add extra scenario
            var scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

            // The second scenario follows the same pattern as the first: deactivate all, then
            // enable eight GPS satellites at -130. Its set is 1, 7, 8, 15, 17, 26, 27 and 28, and
            // it shares satellites 1, 17 and 28 with scenario 1.
            var scenario2SatellitesCollection = scenario2.SatellitesCollection;
            scenario2SatellitesCollection.DeactivateAllSatellites();
            // Despite the variable name, this id uses satellite number 1.
            var spaceVehicleGPS2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS2, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS2].IsSimulated = true;
            var spaceVehicleGPS7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS7, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS7].IsSimulated = true;
            var spaceVehicleGPS8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS8, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS8].IsSimulated = true;
            var spaceVehicleGPS15 = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS15, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS15].IsSimulated = true;
            var spaceVehicleGPS17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS17_2, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS17_2].IsSimulated = true;
            var spaceVehicleGPS26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS26, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS26].IsSimulated = true;
            var spaceVehicleGPS27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS27, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS27].IsSimulated = true;
            var spaceVehicleGPS28_2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            scenario2SatellitesCollection.SetSatellitePower(spaceVehicleGPS28_2, new PowerLog(-130d));
            scenario2SatellitesCollection[spaceVehicleGPS28_2].IsSimulated = true;

            // This insert goes to index 1, after scenario 1 has been placed at index 0.
            resolved.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // The emergency call is both used and marked as mandatory.
            resolved.Common.UseEmergencyCall = true;
            resolved.Common.IsEmergencyCallMandatory = true;

            // Index 1 makes scenario 2 the active one. GetActiveScenario is read after this
            // assignment, so the measurement times below come from scenario 2's nominal start
            // time. Swapping these two lines would take the times from whichever scenario was
            // active before.
            resolved.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = resolved.LbsSettings.GnssSettings.GetActiveScenario();

            resolved.LbsSettings.GnssSettings.TestEnable = true;
            resolved.LbsSettings.GnssSettings.TestType = GnssTestType.LTETestProcedureAccuracyTest7521;

            // The scenario date-time and the time of day both come from the active scenario's
            // nominal start. The CMW system time at scenario start is set to 0.
            resolved.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds into the current day. For example,
            // 100000 s into the week gives 13600 s, which is 03:46:40.
            resolved.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            resolved.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // This reads index 0, which is scenario 1, even though scenario 2 is active. It
            // overwrites the zero location set above.
            resolved.LbsSettings.ReferenceLocation = resolved.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day handling allows a maximum offset of 1800 ms and jumps of 120 s.
            resolved.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            resolved.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS values requested from the device are a horizontal accuracy of 10 and a
            // response time of 20 s. The pass limits further down are 31.3 m and 20.3 s.
            resolved.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            resolved.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            resolved.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Accurate;
            resolved.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every3_5_0_5;
            resolved.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, even though sigma limits are filled in below.
            resolved.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations are kept between 0 m and 500 m above sea level and at most
            // 3000 m from the reference position.
            resolved.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            resolved.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            resolved.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            resolved.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3gpp3_5521;

            // Pass limits: a 20.3 s response time and 31.3 m horizontal accuracy. The residual
            // minimum and maximum are null, and both the residual count and the iteration count
            // are 0. Two Sigma1 entries are given, with the values 50/67 and 100/95.
            resolved.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // This runs last, so it receives the LBS settings container only after every field
            // above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(resolved.LbsSettings);
        }
    }
}
