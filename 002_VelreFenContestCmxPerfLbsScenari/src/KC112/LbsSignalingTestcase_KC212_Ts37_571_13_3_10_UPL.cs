/*
 * Defines one GNSS positioning test case that runs over an LTE anchor plus an FR2 NR cell, with
 * the fix delivered over the user plane. The constructor fills Metadata. ConfigureTestplanEditor
 * declares the two-cell layout and the enum values a test plan may loop over. InitializeSettings
 * fills the inherited Settings container with cell, network, subtest, LBS, GNSS scenario and limit
 * values. The cell indices 0 and 1 and the GNSS scenario indices 0 and 1 are shared between these
 * steps, so each index must name the same item everywhere it is used.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;
    using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
    using ReleaseDefinition = VelreFen.Contest.CmxPerf.Lbs.Scenario.ReleaseDefinition;

    /// <summary>
    /// Scenario for LBS A-GPS & A-BDS Nominal Accuracy for Fr2 uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_10_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_10_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for the release visibility lookup,
            // so both stay tied to this one value.
            Guid myGuid = new Guid("4EAF69EA-261D-4459-BACE-115977AC5714");  // TestGroupId must be unique for all packages

            // SemVersion.Parse with Strict throws if the generated version string is not strict
            // semantic versioning, which would make the constructor fail. RuntimeInfo is built
            // from two durations of 40 and 5 minutes.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.3-10_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy EN-DC Fr2 UPlane",
                TestcaseId = myGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(myGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.ITestplanEditorConfigurator configurator)
        {
            // Rejecting null up front keeps the fluent calls below from failing with a less
            // specific exception.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells in an EN-DC setup, with the LTE anchor at index 0 and the NR cell at index
            // 1. The indices used below must match the order of
            // CellSettings in InitializeSettings.
            var setup = configurator
                .SetupCellScenario(2)
                .SetupEnDc(numberOfLteCells:1, numberOfNrCells:1);

            setup.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR2 bands remain selectable for the NR cell, and NrBand.None is rejected
            // explicitly as well.
            setup.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options for both cells are added only
            // when the R&D availability check returns true.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setup.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                setup.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The environmental condition loop is limited to the four listed enum values, both in
            // the normal and in the Rnd branch.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => (x == EnvironmentalCondition.Nn) || (x == EnvironmentalCondition.Ll) || (x == EnvironmentalCondition.Ln) || (x == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Only two positioning methods can be looped: plain A_GNSS and the mode that combines
            // LTE UP Mode1 with A-GNSS.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.A_GNSS || x == GnssPositioningMethod.LTE_UP_Mode1_and_A_GNSS)
                .Rnd.All();

            // Both the normal loop and the Rnd branch accept only CP and UP as the signaling
            // protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.CP || x == SignalingProtocolType.UP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.CP || x == SignalingProtocolType.UP);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            var container = this.Settings;

            // Array position is the cell index that ConfigureTestplanEditor uses: LTE first, NR
            // second. Both cells use SISO in each direction, no noise and -85 dBm downlink power.
            // Each has PhysicalCellId 0, one in the LTE cell and one in the NR cell.
            container.CellSettings = new ICellSettingsCommon[] {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Deployment Option3 matches the EN-DC cell pair above, and EPS fallback is switched
            // off.
            container.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with a single time step that has a 60 second timeout.
            container.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException at run time if either cell settings
                            // object is not a TimeStepCellSettings, so both cell types must derive
                            // from it.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // The zero reference location is only a starting value. It is overwritten further down
            // with the default reference position of the GNSS scenario at index 0.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            #region GnssSettings

            // The collection is cleared with DeactivateAllSatellites first. After that, only the
            // six vehicles listed here are set to simulated: GPS 20, 28 and 32 at -128.5 dBm,
            // BeiDou 1 at -128.0 dBm, and BeiDou 7 and 21 at -133.0 dBm. Each power is set before
            // the vehicle is marked as simulated.
            var eutraPerf1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection satellitesCollection4EutraPerf1 = eutraPerf1.SatellitesCollection;
            satellitesCollection4EutraPerf1.DeactivateAllSatellites();
            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection4EutraPerf1.SetSatellitePower(gps20, (-128.5).dBm());
            satellitesCollection4EutraPerf1[gps20].IsSimulated = true;
            var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection4EutraPerf1.SetSatellitePower(gps28, (-128.5).dBm());
            satellitesCollection4EutraPerf1[gps28].IsSimulated = true;
            var gps32 = new SpaceVehicleId(GnssStandard.Gps, 32);  
            satellitesCollection4EutraPerf1.SetSatellitePower(gps32, (-128.5).dBm());
            satellitesCollection4EutraPerf1[gps32].IsSimulated = true;
            var bds1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satellitesCollection4EutraPerf1.SetSatellitePower(bds1, (-128.0).dBm());
            satellitesCollection4EutraPerf1[bds1].IsSimulated = true;
            var bds7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellitesCollection4EutraPerf1.SetSatellitePower(bds7, (-133.0).dBm());
            satellitesCollection4EutraPerf1[bds7].IsSimulated = true;
            var bds21 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satellitesCollection4EutraPerf1.SetSatellitePower(bds21, (-133.0).dBm());
            satellitesCollection4EutraPerf1[bds21].IsSimulated = true;
           
            // Insertion indices 0 and 1 are the ones that ActiveScenario and GetTestScenario refer
            // to below.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerf1);

            // The same pattern with other vehicles. The gps and bds variables are reused, so the
            // names no longer match the IDs: GPS 1, 8 and 26 get -128.5 dBm, and BeiDou 15, 25 and
            // 27 get -133.0 dBm.
            var eutraPerf2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection satellitesCollection4EutraPerf2 = eutraPerf2.SatellitesCollection;
            satellitesCollection4EutraPerf2.DeactivateAllSatellites();
            gps20 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection4EutraPerf2.SetSatellitePower(gps20, (-128.5).dBm());
            satellitesCollection4EutraPerf2[gps20].IsSimulated = true;
            gps28 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection4EutraPerf2.SetSatellitePower(gps28, (-128.5).dBm());
            satellitesCollection4EutraPerf2[gps28].IsSimulated = true;
            gps32 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesCollection4EutraPerf2.SetSatellitePower(gps32, (-128.5).dBm());
            satellitesCollection4EutraPerf2[gps32].IsSimulated = true;
            bds1 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satellitesCollection4EutraPerf2.SetSatellitePower(bds1, (-133.0).dBm());
            satellitesCollection4EutraPerf2[bds1].IsSimulated = true;
            bds7 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellitesCollection4EutraPerf2.SetSatellitePower(bds7, (-133.0).dBm());
            satellitesCollection4EutraPerf2[bds7].IsSimulated = true;
            bds21 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellitesCollection4EutraPerf2.SetSatellitePower(bds21, (-133.0).dBm());
            satellitesCollection4EutraPerf2[bds21].IsSimulated = true;
            container.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerf2);

            // The scenario at index 1 becomes active. It must be set before GetActiveScenario so
            // that the start time below comes from that scenario.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testEnvironmentScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.TestCase3Gpp;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = testEnvironmentScenario.NominalStartTime;
            // Taking GPS time of week modulo 86400 gives the seconds since midnight of that week
            // day. For example, 200000 s of week minus 2 × 86400 leaves 27200 s, which is
            // 07:33:20.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testEnvironmentScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from the scenario at index 0, not from the active
            // scenario at index 1.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            #endregion

            // The time-of-day settings allow an offset of up to 1800 ms and use a 120 second jump.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The 20 s response time requested in the LPP QoS element sits just below the 20.3 s
            // ResponseTimeLimit set in the limits.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryMeasurement;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test positions lie between 0 and 500 m above sea level and at most 3000 m
            // from the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.NominalAccuracy;
            // A result passes when the response arrives within 20.3 s and the horizontal error is
            // within 16.3 m. No minimum residual count is required, and neither residual bound is
            // set.
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
                                            {
                                                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                                HorizontalAccuracy = Length.FromMeters(16.3),
                                                MinimumNumberOfResiduals = 0,
                                                MaximumResidual = null,
                                                MinimumResidual = null,
                                                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                               {
                                                                                   new SigmaXitem(XSigma.X50, 50.0, 67.0),
                                                                                   new SigmaXitem(XSigma.X50, 100.0, 95.0)
                                                                               },
                                                NumberOfIterations = 0,
                                            };  

            // Called last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
