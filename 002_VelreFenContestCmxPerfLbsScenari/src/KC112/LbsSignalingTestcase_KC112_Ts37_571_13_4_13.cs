/*
 * Defines one GNSS dynamic-range signaling test case as data. The constructor fills its catalog
 * metadata, and ConfigureTestplanEditor narrows what the test plan editor offers: a two-cell EN-DC
 * layout with one LTE and one NR cell, plus loops over environmental condition, positioning method
 * and signaling protocol. InitializeSettings builds the cell settings first and wraps them into a
 * single sub-test time step. It then prepares two GNSS scenarios with six simulated satellites
 * each, selects the second one and derives measurement timing from it. Last, it sets pass limits
 * and hands the LBS settings to a shared default initializer.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{

    using CommonTypes;

    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so an instance
    /// that is referenced more than once is written once and then referred to, not duplicated.
    /// </summary>
    [DataContract(IsReference = true)]
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_13 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same GUID is used both as TestcaseId and as the key passed to
        /// ReleaseDefinition.IsInRelease, so visibility is always looked up for this test case's
        /// own id. SemVersion.Parse with SemVersionStyles.Strict throws if
        /// GitVersionInformation.SemVer is not a strict semantic version, which makes construction
        /// fail.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_13()
        {
            var testcaseId = new Guid("89FCD271-8C18-4862-B6E1-9085ED125DFB");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-13",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & A-BDS Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// With EmitDefaultValue = false, a null Metadata is left out of the serialized form
        /// instead of being written as null; Order = 1 fixes its position among the serialized
        /// members.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Works in a fixed order: the cell layout comes first, then per-cell bandwidth and band
        /// choices, then the optional R&amp;D options, then the three enumeration loops.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // SetupCellScenario declares two cells and SetupEnDc splits them into one LTE and one
            // NR cell. The explicit cast throws InvalidCastException if the returned configurator
            // does not implement ICellScenarioConfiguratorPerCellSetup.
            var cellScenarioConfigurator = (ICellScenarioConfiguratorPerCellSetup)
                configurator
                    .SetupCellScenario(numberOfCells: 2)
                    .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // The LTE cell is addressed as index 0 and the NR cell as index 1, and the R&D block
            // below uses the same indices.
            cellScenarioConfigurator
                .SetupLteCell(0)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            cellScenarioConfigurator
                .SetupNrCell(1)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when GetRnDAvailabilityForTestCase returns true;
            // otherwise both cells keep just the bandwidth providers and band filter set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator
                    .SetupLteCell(0)
                        .Rnd.EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh().Nop();

                cellScenarioConfigurator
                    .SetupNrCell(1)
                        .Rnd.EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh().Nop();
            }

            // Only the four listed conditions stay in the loop, and Rnd.All() then applies All to
            // the loop's R&D part.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x is EnvironmentalCondition.Nn || x is EnvironmentalCondition.Ll || x is EnvironmentalCondition.Ln || x is EnvironmentalCondition.Lh)
                .Rnd.All();

            // The positioning-method loop is narrowed to AssistedGnss and AssistedGalileo, and
            // every other GnssPositioningMethod value is filtered out.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AssistedGnss || x == GnssPositioningMethod.AssistedGalileo)
                .Rnd.All();

            // Leaves LppControlPlane as the single protocol value, both in the normal loop and in
            // its R&D part; it lines up with the ControlPlane signaling transport set in
            // InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppControlPlane)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LppControlPlane);
        }

        /// <summary>
        /// Fills Settings step by step. The cell settings must exist before the sub-test reads
        /// them, and both scenarios must be inserted before ActiveScenario is set and read back.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Both cells use SISO in both directions, noise off and a downlink power of -85 dBm.
            // The array puts the LTE cell first and the NR cell second.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            var containerSettings = this.Settings;

            // The single sub-test has one time step that reuses the CellSettings assigned above.
            // Cast throws InvalidCastException during ToArray if either cell settings object is
            // not a TimeStepCellSettings, so the cell settings types must stay assignable to it.
            this.Settings.SubTests = new[]
            {
                // --------------------------------------------------------------------
                // Dynamic range subclause 7.3 specific
                // --------------------------------------------------------------------
                new SubTestContainer
                {
                    // convert the CellSettings to a TimeStepCellSettings
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = containerSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The all-zero reference location set here does not last: ReferenceLocation is
            // overwritten further down with the DefaultReferencePosition of the scenario at index
            // 0.
            this.Settings.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
            {
                ReferenceLocation = new Technologies.Lbs.LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = Technologies.Lbs.SignalingTransportMethod.ControlPlane,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.DecimalDegrees
            };

            // Every change below goes to the object returned by CreateWriteableCopy; the
            // GnssTestScenario member itself is only read.
            var measurementScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();

            var visibleSatelitesNr1 = measurementScenario.SatellitesCollection;
            // Deactivating first means the copied scenario's own satellite selection does not
            // carry over. Each of the six space vehicles below, two per constellation (GPS,
            // Galileo, BeiDou), is then given its own power and marked as simulated.
            visibleSatelitesNr1.DeactivateAllSatellites();

            var svId1 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 20, -1);
            visibleSatelitesNr1.SetSatellitePower(svId1, new PowerLog(-128.2));
            visibleSatelitesNr1[svId1].IsSimulated = true;

            var svId2 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 32, -1);
            visibleSatelitesNr1.SetSatellitePower(svId2, new PowerLog(-146.0));
            visibleSatelitesNr1[svId2].IsSimulated = true;

            var svId3 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 5, -1);
            visibleSatelitesNr1.SetSatellitePower(svId3, new PowerLog(-126.7));
            visibleSatelitesNr1[svId3].IsSimulated = true;

            var svId4 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 18, -1);
            visibleSatelitesNr1.SetSatellitePower(svId4, new PowerLog(-146.0));
            visibleSatelitesNr1[svId4].IsSimulated = true;

            var svId5 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 1, -1);
            visibleSatelitesNr1.SetSatellitePower(svId5, new PowerLog(-127.7));
            visibleSatelitesNr1[svId5].IsSimulated = true;

            var svId6 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 7, -1);
            visibleSatelitesNr1.SetSatellitePower(svId6, new PowerLog(-144.0));
            visibleSatelitesNr1[svId6].IsSimulated = true;

            // Scenario 1
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, measurementScenario);

            // The second scenario is prepared the same way from a different base scenario, again
            // with two GPS, two Galileo and two BeiDou satellites, but with different ids and
            // powers.
            var measurementScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();

            var visibleSatelitesNr2 = measurementScenario2.SatellitesCollection;

            visibleSatelitesNr2.DeactivateAllSatellites();

            var sv2Id1 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 1, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id1, new PowerLog(-128.2));
            visibleSatelitesNr2[sv2Id1].IsSimulated = true;

            var sv2Id2 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 8, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id2, new PowerLog(-146.0));
            visibleSatelitesNr2[sv2Id2].IsSimulated = true;

            var sv2Id3 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 26, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id3, new PowerLog(-146.0));
            visibleSatelitesNr2[sv2Id3].IsSimulated = true;

            var sv2Id4 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Galileo, 30, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id4, new PowerLog(-146.0));
            visibleSatelitesNr2[sv2Id4].IsSimulated = true;

            var sv2Id5 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 25, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id5, new PowerLog(-133.5));
            visibleSatelitesNr2[sv2Id5].IsSimulated = true;

            var sv2Id6 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 27, -1);
            visibleSatelitesNr2.SetSatellitePower(sv2Id6, new PowerLog(-144.0));
            visibleSatelitesNr2[sv2Id6].IsSimulated = true;

            // Scenario 2
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, measurementScenario2);

            // Index 1 refers to the second scenario inserted above. activeScenario is fetched only
            // after that index is set, and it supplies the start time and time of day used below.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.Scenario;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week reduced modulo the 86400 seconds of a day.
            // For example, a time of week of 302400 s gives 302400 % 86400 = 43200 s, which is
            // 12:00:00.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Sets the measurement parameters: a maximum time-of-day offset of 1800 ms and a 120 s
            // time jump, a horizontal accuracy value of 19 and a 20 s response time in the QoS
            // element, time assistance on, ETC reset at 100 percent frequency, single-shot
            // reporting and no sigma evaluation.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = Technologies.Lbs.GnssTimeAssistanceType.Enabled;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = Technologies.Lbs.EtcResetSendingFrequencyType.FrequencyOf100Percent;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = Technologies.Lbs.LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The GNSS settings allow heights from 0 m to 500 m above sea level and a random
            // location offset of up to 3000 m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Technologies.Lbs.Gnss3GppTestCase.A1F;

            // ResponseTimeLimit is 20.3 s, while the QoS response time above is 20 s, so the two
            // differ by 0.3 s. MinimumNumberOfResiduals is 0, both residual bounds are null, and
            // NumberOfIterations is 0.
            this.Settings.LbsbsLimitsSettings = new Interfaces.ContestServices.LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>()
                    {
                        new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.SX50, 50, 67),
                        new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.SX50, 100, 95)
                    },
                NumberOfIterations = 0
            };

            // Called last, so the shared initializer receives LbsSettings with every value above
            // already in place.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
