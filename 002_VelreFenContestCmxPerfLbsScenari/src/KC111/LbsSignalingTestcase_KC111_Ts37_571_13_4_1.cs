/*
 * Builds a location-based GNSS signaling conformance test on a two-cell EN-DC setup, with an LTE
 * cell plus an FR1 NR cell. The constructor fills in the test metadata. ConfigureTestplanEditor
 * limits the cell, band, environment, positioning-method and protocol choices offered to the test
 * plan editor, and adds wider R&D choices only when the provider reports R&D availability.
 * InitializeSettings fills the inherited settings container in this order: two cells, network
 * option 3, one timed step, and two GNSS scenarios that each simulate six GPS satellites at
 * stepped powers. It then sets the measurement parameters and pass limits, and last of all the
 * container defaults.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    /// <summary>
    /// Settings and RnDProductsInfoProvider are not declared here, so they come from
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_4_1 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC111_Ts37_571_13_4_1()
        {
            // The same GUID is both the test case identity and the key for the release-visibility
            // lookup, so changing it affects both.
            var testcaseId = new Guid("6BE42251-1484-4F93-B28C-C57631110DEC");

            // The version comes from the build's semantic version string, parsed in strict style,
            // so a version that does not conform throws while this object is being constructed.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.4-1",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any configurator call is made.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The cell indices used below must match the order of CellSettings in
            // InitializeSettings: LTE at 0 and NR at 1.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc endcConfigurator = 
                configurator.SetupCellScenario( 2 ).SetupEnDc( 1, 1 );

            // Bandwidths offered for the LTE cell come from the per-band LTE provider.
            endcConfigurator.SetupLteCell( 0 ).SetBandwidthPerBand( new LteBandwidthPerCellProvider() );
            // Keeps only FR1 bands and drops the NrBand.None entry, so an FR2 band or an empty
            // band cannot be chosen for the NR cell.
            endcConfigurator.SetupNrCell( 1 ).SetBandwidthPerBand( new NrBandwidthPerCellProvider() ).FilterBands( x => NrBandExtensions.EnumValuesFr1.Contains( x ) && x != NrBand.None );

            // The explicit comparison with true runs the R&D widening only when the call returns
            // true.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase() == true)
            {
                // For R&D, each cell is opened to all bandwidths and to low, mid and high
                // channels; Nop only ends the fluent chain.
                endcConfigurator
                                .SetupLteCell(0).Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                    .Nop();
                endcConfigurator
                                .SetupNrCell(1).Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The normal list offers four environmental conditions, while the R&D list is given
            // every value.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // The normal list offers only UE-based and UE-assisted GNSS positioning, and the R&D
            // list again gets every value.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
                .Rnd.All();

            // The signaling protocol is limited to LPP both in the normal list and in the R&D
            // list.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Every assignment below writes into the inherited Settings object through this local
            // reference.
            LbsConformanceContainer container = this.Settings;

            // Both cells use SISO, no noise and -85 dBm downlink. The array order (LTE first, NR
            // second) is the index mapping used by the test plan editor setup.
            container.CellSettings = new CommonCellSettings[2]
            {
                new LteCellSettings
                {
                        // Both cells have physical cell ID 0, which is allowed because they are on
                        // different radio technologies.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = (-85).dBm()
                },

                new NrCellSettings
                {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = (-85).dBm()
                },
            };

            // Option 3 is the EN-DC deployment, with LTE as anchor and NR as the secondary cell
            // group, and this matches the SetupEnDc call above.
            container.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with one time step that reuses the cell settings, with a timeout of 60
            // seconds.
            container.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast only changes the static type of the existing cell objects, so
                            // the step refers to the same cell settings; a cell that is not a
                            // TimeStepCellSettings would throw InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                }
            };

            // The 0/0/0 m reference location here is only a starting value and is replaced later
            // by the position from scenario 0.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // Scenario 1: EUTRA Performance Test Scenario #1 for Subclause 7.4.3.
            IGnssTestScenario testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // The predefined scenario is copied before it is edited. Deactivating all satellites
            // first means that only the six enabled below are simulated.
            SatelliteCollection satelliteCollection1 = testScenario1.SatellitesCollection;
            satelliteCollection1.DeactivateAllSatellites();

            // The powers step down from -128.2 dBm to -134, -140 and then three satellites at
            // -146. The strongest is therefore 17.8 dB above the weakest.
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // The power is set before IsSimulated, and the indexer is used with the same ID on the
            // next line.
            satelliteCollection1.SetSatellitePower(sv1, new PowerLog(-128.2));
            satelliteCollection1[sv1].IsSimulated = true;

            var sv11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satelliteCollection1.SetSatellitePower(sv11, new PowerLog(-134.0));
            satelliteCollection1[sv11].IsSimulated = true;

            var sv17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteCollection1.SetSatellitePower(sv17, new PowerLog(-140.0));
            satelliteCollection1[sv17].IsSimulated = true;

            var sv19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satelliteCollection1.SetSatellitePower(sv19, new PowerLog(-146.0));
            satelliteCollection1[sv19].IsSimulated = true;

            var sv23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satelliteCollection1.SetSatellitePower(sv23, new PowerLog(-146.0));
            satelliteCollection1[sv23].IsSimulated = true;

            var sv28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollection1.SetSatellitePower(sv28, new PowerLog(-146.0));
            satelliteCollection1[sv28].IsSimulated = true;

            // Scenario 1 goes into slot 0, which is also where the reference position is read from
            // later.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // Scenario 2: EUTRA Performance Test Scenario #2 for Subclause 7.4.3.
            IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // The second scenario uses the same six-step power pattern. Satellites 1, 17 and 28
            // appear again, and 7, 8 and 27 replace 11, 19 and 23.
            SatelliteCollection satelliteCollection2 = testScenario2.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();

            var sv1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection2.SetSatellitePower(sv1_2, new PowerLog(-128.2));
            satelliteCollection2[sv1_2].IsSimulated = true;

            var sv7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satelliteCollection2.SetSatellitePower(sv7, new PowerLog(-134.0));
            satelliteCollection2[sv7].IsSimulated = true;

            var sv8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection2.SetSatellitePower(sv8, new PowerLog(-140.0));
            satelliteCollection2[sv8].IsSimulated = true;

            var sv17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteCollection2.SetSatellitePower(sv17_2, new PowerLog(-146.0));
            satelliteCollection2[sv17_2].IsSimulated = true;

            var sv27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satelliteCollection2.SetSatellitePower(sv27, new PowerLog(-146.0));
            satelliteCollection2[sv27].IsSimulated = true;

            var sv28_2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollection2.SetSatellitePower(sv28_2, new PowerLog(-146.0));
            satelliteCollection2[sv28_2].IsSimulated = true;

            // Scenario 2 goes into slot 1.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            // Index 1 selects the second inserted scenario, so the start time and time of day
            // below come from scenario 2.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeTestScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.UeBasedPerformance;

            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // The modulo keeps only the seconds within the current day. For example, a time of
            // week of 100000 s gives 13600 s, which is 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // Test uses time of start events which is at system time 0
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position is read from scenario 0, not from the active scenario 1, and
            // it replaces the placeholder set above.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // These are the time-of-day assistance limits: at most 1800 ms offset and a 120 s
            // jump.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = 1800.Milliseconds();
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = 120.Seconds();
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The UE is asked to respond within 20 s, while the limit further down accepts up to
            // 20.3 s.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = 20.Seconds();
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTime;
            // A reset is sent for each scenario, and a single-shot report is used per position
            // request.
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendEtcResetForEachScenario;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off, so the sigma limits further down are set but this
            // flag disables their use.
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is kept within 0 to 500 m, and the random location stays within 3000 m of
            // the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = (0).Meters();            
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = (500).Meters();            
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = (3000).Meters();

            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Eutra;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks are off, with zero required residuals and no residual bounds.
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0u,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.There, 50, 67),
                    new SigmaXitem(XSigma.There, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // must be a the end to use the defaults
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
