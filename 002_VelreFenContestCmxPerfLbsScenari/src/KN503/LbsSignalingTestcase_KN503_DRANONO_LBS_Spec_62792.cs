/*
 * Defines one GNSS signaling test case on top of a shared base class. The constructor fills fixed
 * metadata, ConfigureTestplanEditor narrows the cells and enum loops a test plan may run, and
 * InitializeSettings fills the inherited Settings object. Cell index 0 is the NR cell and index 1
 * the LTE cell, both in the editor setup and in the CellSettings array. InitializeSettings runs in
 * a set order: the edited GNSS scenario is inserted before the active scenario is chosen, and the
 * measurement times are then read from that active scenario.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Contest.Technologies.Lbs;
    using Semver;

    //sonar: To be independant of System.Attributes
#pragma warning disable CA1716
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62792 : LbsGnssSignalingTestcaseBase
#pragma warning restore CA1716
    {
        /// <summary>
        /// Becomes TestcaseNumber in the metadata built by the constructor.
        /// </summary>
        private const string TestNumber = "62792";

        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62792()
        {
            // The same id sets TestcaseId and is passed to ReleaseDefinition.IsInRelease, so
            // visibility follows this exact value.
            var testcaseId = new Guid("A22A7144-BAE7-4CDD-A875-720A7C411392");

            // SemVersion.Parse with SemVersionStyles.Strict throws if the generated SemVer string
            // is not a strict semantic version, so construction fails rather than carrying a bad
            // version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = TestNumber,
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_Sensitivity Coarse Time Assistance (N41 - B2)",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                //sonar: Constant numeric values
#pragma warning disable SA1300
                //sonar: Should not make distinction for methods of struct type
#pragma warning disable S2012
                RuntimeInfo= new RuntimeInfo(TimeSpan.FromMinutes(24.0), TimeSpan.FromMinutes(3.0)),
#pragma warning restore S2012
#pragma warning restore SA1300
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Settable so the constructor can assign the metadata object built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front; the message names both the parameter and this
            // method.
            if (configurator == null)
            {
                throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Sets up two cell slots; the indexes used below must stay within them and match the
            // order of Settings.CellSettings.
            var testplan = configurator.SetupCellScenario(2u);
            // The predicate keeps only N41 from the bands the bandwidth provider offers.
            testplan.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41); //Band

            // The LTE cell in slot 1 is limited to Fdd2 in the same way.
            testplan.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2); //Band

            // The R&D path is set up only when the provider reports it available. It enables all
            // bandwidths and low, mid and high channels but keeps the same single band per cell.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                testplan.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41); //Band 

                testplan.SetupLteCell(1).Rnd.
                    EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2); //Band
            }

            // The standard loop keeps only Nn; the Rnd side then calls All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x =>  x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // The standard loop keeps only MsBased, matching TestCase3Gpp set in
            // InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x =>  x == GnssPositioningMethod.MsBased)
                .Rnd.All();

            // Unlike the two loops above, the Rnd side is filtered to FromEps as well instead of
            // calling All().
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.FromEps)
                .Rnd
                .Filter(x => x == SignalingProtocolType.FromEps);
        }

        /// <summary>
        /// Fills Settings step by step. Later steps read values set by earlier ones (the active
        /// scenario and the scenario's reference position), so the order matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            //Cell
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                    {
                        // Both cells use physical cell id 0, SISO in both directions, no noise and
                        // -85 dBm downlink power.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm()
                    },
                new LteCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm()
                    }
            };

            //Network
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true
            };

            //LbsSettings
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    //Timestep 1
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // One sub-test with one time step and a 60 s timeout. LINQ Cast throws
                            // InvalidCastException if any cell settings object is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location set here is replaced further down by the default
            // reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),

                SignalingTransport = SignalingTransportMethod.SS7Transport,
                AngleFormat = PositionAngleFormat.Sexadecimal
            };

            // A writable copy of the predefined scenario is taken so its satellites can be edited
            // before it is inserted.
            var scenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1
                .CreateWriteableCopy();

            var svs = scenario1.SatellitesCollection;
            // Deactivating every satellite first leaves only the eight GPS satellites set below:
            // number 1 at -141 and numbers 4, 11, 17, 19, 20, 23 and 28 at -146.
            svs.DeactivateAllSatellites();

            // For each satellite the same id sets the power and then marks it simulated; sat is
            // reused for each one.
            var sat = new SpaceVehicleId(GnssStandard.Gps, 1);
            svs.SetSatellitePower(sat, new PowerLog(-141));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 4);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 11);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 17);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 19);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 20);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 23);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            sat = new SpaceVehicleId(GnssStandard.Gps, 28);
            svs.SetSatellitePower(sat, new PowerLog(-146));
            svs[sat].IsSimulated = true;

            //Add a custom test scenario at index 0.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            //use emergency call here
            Settings.Common.UseEmergencyCall = true;

            // The emergency call is both switched on and made mandatory.
            Settings.Common.IsEmergencyCallMandatory = true;

            // Set after the insertion at index 0, so which entry index 1 names depends on that
            // insertion having happened.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read once; its NominalStartTime supplies both ScenarioDateTime and TimeOfDay below.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;

            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestScenario;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week modulo 86400 s gives the time within the day. For example,
            // 200000 s becomes 200000 - 2·86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);

            // The scenario start is placed at system time 0.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            //use test lat/lon
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time-of-day offset allowance of 1800 ms, set next to the 120 s time jump below.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);

            //Time jump: 2 min
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);

            // Passed as a raw integer, unlike the Length used for the horizontal accuracy limit.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            // Requested response time of 20 s; the ResponseTimeLimit below is 20.30 s, 0.3 s more.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);

            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RequestFromUeBased;

            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerSubTest;

            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is off, although sigma limit items are still filled in the limits
            // container.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //satellite/gpsScenario parameters
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            // Together with the minimum of 0 m, this gives a height range of 0 to 500 m.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // A random location may lie up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // MsBased here matches the single GnssPositioningMethod the editor allows.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MsBased;

            //Limits
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.30),
                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X0, 50, 67),
                    new SigmaXitem(XSigma.X0, 100, 95)
                },
                NumberOfIterations = 30
            };

            // Called last, once every LBS settings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
