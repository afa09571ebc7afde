/*
 * Builds a location-based-services signaling test case on one LTE cell plus one NR cell in EN-DC,
 * with assisted GPS and BeiDou satellites, some carrying a multipath copy. The constructor fills
 * the metadata. ConfigureTestplanEditor limits which bands, bandwidths, conditions, positioning
 * methods and protocols the test plan may loop over. InitializeSettings writes everything into the
 * inherited Settings object: cells, network, one subtest, LBS measurement values, two satellite
 * scenarios and pass limits. Within InitializeSettings the order of steps matters, because later
 * assignments read values set by earlier ones.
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
    /// <summary>
    /// Sealed test case that overrides Metadata, ConfigureTestplanEditor and InitializeSettings of
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_10_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors

        /// <summary>
        /// Sets Metadata once at construction; nothing else in the class assigns it.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_10_UPL()
        {
            // The GUID is kept in a local so that TestcaseId and the ReleaseDefinition.IsInRelease
            // visibility lookup always use the same value.
            Guid testcaseGuid = new Guid("0D6B4B0C-F197-47AB-A4F1-B4D2D2814C30");
            // TestcaseVersion is parsed with SemVersionStyles.Strict, so construction throws if
            // GitVersionInformation.SemVer is not a strict semantic version string.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.5-10_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Multi Path EN-DC Fr1 UPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #endregion

        #region ITestScenario


        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }


        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later step dereferences configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells in total, split as one LTE and one NR cell. This matches the indices 0 and
            // 1 used below and the LTE-then-NR order of CellSettings in InitializeSettings.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc scenario =
                        configurator.SetupCellScenario(2)
                        .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);


            scenario
                .SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // A band is offered for the NR cell only if it is in NrBandExtensions.EnumValuesFr1
            // and is not NrBand.None.
            scenario
                .SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The Rnd extensions (all bandwidths and low/mid/high channel types) are added only
            // when R&D availability is reported. Otherwise each cell keeps just the bandwidth
            // provider set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                scenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only the four listed environmental conditions can be chosen, and Rnd.All is applied
            // to that filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedGpsAndGlonass || x == GnssPositioningMethod.AssistedGpsAndGalileo).Rnd.All();
            // Protocol choice is limited to Lpp and Rrc. The Rnd branch gets the same two-value
            // filter rather than All.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc).Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Rrc);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Alias for the inherited Settings object; every assignment below writes into that
            // same instance.
            var destination = Settings;
            // Array order is LTE then NR, matching cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in both directions,
            // no noise and -85 dBm downlink power.
            destination.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Deployment Option3 without EPS fallback, consistent with the EN-DC cell setup in
            // ConfigureTestplanEditor.
            destination.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with a single 60 s time step. It must come after CellSettings is
            // assigned, since it reads that array.
            destination.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast is evaluated by ToArray. It throws if CellSettings is null, or
                            // if an element cannot be cast to TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = destination.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // The zero latitude, longitude and height given here are replaced further down by
            // scenario 0's default reference position.
            destination.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
                SignalingTransport = SignalingTransportMethod.Ip,
                AngleFormat = PositionAngleFormat.Angle2D
            };

            // Scenario 1 starts with every satellite deactivated. Six satellites are then given
            // power and marked simulated: GPS 20, 28 and 32, and BeiDou 1, 7 and 21.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection satellitesScenario1 = scenario1.SatellitesCollection;
            satellitesScenario1.DeactivateAllSatellites();
            var sat20viaGpsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // GPS satellites use -128.5 in PowerLog. Their multipath copies, where enabled, use
            // -134.7, which is 6.2 lower.
            satellitesScenario1.SetSatellitePower(sat20viaGpsAti1Scenario1, new PowerLog(-128.5));
            satellitesScenario1[sat20viaGpsAti1Scenario1].IsSimulated = true;
            var sat28viaGpsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesScenario1.SetSatellitePower(sat28viaGpsAti1Scenario1, new PowerLog(-128.5));
            satellitesScenario1[sat28viaGpsAti1Scenario1].IsSimulated = true;
            // Multipath is enabled on four of the six satellites: GPS 28 and 32, and BeiDou 7 and
            // 21. Each gets time shift 0.5 and a -0.1 Hz Doppler shift.
            satellitesScenario1[sat28viaGpsAti1Scenario1].MultipathEnabled = true;
            satellitesScenario1[sat28viaGpsAti1Scenario1].MultipathPower = new PowerLog(-134.7);
            satellitesScenario1[sat28viaGpsAti1Scenario1].MultipathTimeShift = 0.5;
            satellitesScenario1[sat28viaGpsAti1Scenario1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat32viaGpsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesScenario1.SetSatellitePower(sat32viaGpsAti1Scenario1, new PowerLog(-128.5));
            satellitesScenario1[sat32viaGpsAti1Scenario1].IsSimulated = true;
            satellitesScenario1[sat32viaGpsAti1Scenario1].MultipathEnabled = true;
            satellitesScenario1[sat32viaGpsAti1Scenario1].MultipathPower = new PowerLog(-134.7);
            satellitesScenario1[sat32viaGpsAti1Scenario1].MultipathTimeShift = 0.5;
            satellitesScenario1[sat32viaGpsAti1Scenario1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat1viaBdsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            // BeiDou 1 runs at -128 without multipath. BeiDou 7 and 21 run at -133 with multipath
            // at -137.7, which is 4.7 lower.
            satellitesScenario1.SetSatellitePower(sat1viaBdsAti1Scenario1, new PowerLog(-128d));
            satellitesScenario1[sat1viaBdsAti1Scenario1].IsSimulated = true;
            var sat7viaBdsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satellitesScenario1.SetSatellitePower(sat7viaBdsAti1Scenario1, new PowerLog(-133d));
            satellitesScenario1[sat7viaBdsAti1Scenario1].IsSimulated = true;
            satellitesScenario1[sat7viaBdsAti1Scenario1].MultipathEnabled = true;
            satellitesScenario1[sat7viaBdsAti1Scenario1].MultipathPower = new PowerLog(-137.7);
            satellitesScenario1[sat7viaBdsAti1Scenario1].MultipathTimeShift = 0.5;
            satellitesScenario1[sat7viaBdsAti1Scenario1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat21viaBdsAti1Scenario1 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
            satellitesScenario1.SetSatellitePower(sat21viaBdsAti1Scenario1, new PowerLog(-133d));
            satellitesScenario1[sat21viaBdsAti1Scenario1].IsSimulated = true;
            satellitesScenario1[sat21viaBdsAti1Scenario1].MultipathEnabled = true;
            satellitesScenario1[sat21viaBdsAti1Scenario1].MultipathPower = new PowerLog(-137.7);
            satellitesScenario1[sat21viaBdsAti1Scenario1].MultipathTimeShift = 0.5;
            satellitesScenario1[sat21viaBdsAti1Scenario1].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Scenario 1 goes into slot 0, which is later used as the source of the reference
            // location.
            destination.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // Scenario 2 follows the same pattern. GPS 1, 8 and 26 run at -128.5, and BeiDou 15,
            // 25 and 27 run at -133. Multipath is enabled on GPS 8 and 26 (-134.7) and on BeiDou
            // 25 and 27 (-137.7).
            var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection satellitesScenario2 = scenario2.SatellitesCollection;
            satellitesScenario2.DeactivateAllSatellites();
            var sat1viaGpsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesScenario2.SetSatellitePower(sat1viaGpsAti2Scenario2, new PowerLog(-128.5));
            satellitesScenario2[sat1viaGpsAti2Scenario2].IsSimulated = true;
            var sat8viaGpsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesScenario2.SetSatellitePower(sat8viaGpsAti2Scenario2, new PowerLog(-128.5));
            satellitesScenario2[sat8viaGpsAti2Scenario2].IsSimulated = true;
            satellitesScenario2[sat8viaGpsAti2Scenario2].MultipathEnabled = true;
            satellitesScenario2[sat8viaGpsAti2Scenario2].MultipathPower = new PowerLog(-134.7);
            satellitesScenario2[sat8viaGpsAti2Scenario2].MultipathTimeShift = 0.5;
            satellitesScenario2[sat8viaGpsAti2Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat26viaGpsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesScenario2.SetSatellitePower(sat26viaGpsAti2Scenario2, new PowerLog(-128.5));
            satellitesScenario2[sat26viaGpsAti2Scenario2].IsSimulated = true;
            satellitesScenario2[sat26viaGpsAti2Scenario2].MultipathEnabled = true;
            satellitesScenario2[sat26viaGpsAti2Scenario2].MultipathPower = new PowerLog(-134.7);
            satellitesScenario2[sat26viaGpsAti2Scenario2].MultipathTimeShift = 0.5;
            satellitesScenario2[sat26viaGpsAti2Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat15viaBdsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            satellitesScenario2.SetSatellitePower(sat15viaBdsAti2Scenario2, new PowerLog(-133d));
            satellitesScenario2[sat15viaBdsAti2Scenario2].IsSimulated = true;
            var sat25viaBdsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellitesScenario2.SetSatellitePower(sat25viaBdsAti2Scenario2, new PowerLog(-133d));
            satellitesScenario2[sat25viaBdsAti2Scenario2].IsSimulated = true;
            satellitesScenario2[sat25viaBdsAti2Scenario2].MultipathEnabled = true;
            satellitesScenario2[sat25viaBdsAti2Scenario2].MultipathPower = new PowerLog(-137.7);
            satellitesScenario2[sat25viaBdsAti2Scenario2].MultipathTimeShift = 0.5;
            satellitesScenario2[sat25viaBdsAti2Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat27viaBdsAti2Scenario2 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellitesScenario2.SetSatellitePower(sat27viaBdsAti2Scenario2, new PowerLog(-133d));
            satellitesScenario2[sat27viaBdsAti2Scenario2].IsSimulated = true;
            satellitesScenario2[sat27viaBdsAti2Scenario2].MultipathEnabled = true;
            satellitesScenario2[sat27viaBdsAti2Scenario2].MultipathPower = new PowerLog(-137.7);
            satellitesScenario2[sat27viaBdsAti2Scenario2].MultipathTimeShift = 0.5;
            satellitesScenario2[sat27viaBdsAti2Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Scenario 2 goes into slot 1.
            destination.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // The value 1 matches the slot scenario2 was inserted into. It must be set before
            // GetActiveScenario is called on the next line.
            destination.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Timing values below come from this active scenario, whereas the reference location
            // comes explicitly from slot 0.
            var thisScenario = destination.LbsSettings.GnssSettings.GetActiveScenario();
            destination.LbsSettings.GnssSettings.TestEnable = true;
            destination.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            destination.LbsSettings.MeasurementSettings.ScenarioDateTime = thisScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within the day. For example, a time of week of
            // 200000 s gives 200000 - 2 × 86400 = 27200 s, which is 07:33:20.
            destination.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(thisScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            destination.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Overwrites the zero location set in the LbsSettingsContainer initializer.
            destination.LbsSettings.ReferenceLocation = destination.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Maximum offset of 1800 ms and time jump of 120 s for the time-of-day handling.
            destination.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            destination.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            destination.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s LPP response time sits 0.3 s below the 20.3 s ResponseTimeLimit set in the
            // limits container.
            destination.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            destination.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AssistanceDataCoarseTimeToDConstant;
            destination.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtFirstImDvcAnwser;
            // Single-shot reporting with sigma evaluation switched off for this measurement.
            destination.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            destination.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude range 0 to 500 m, and up to 3000 m of random horizontal offset from the
            // reference position.
            destination.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            destination.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            destination.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // Ties the GNSS settings to the 13.5-10 UPL case, matching Metadata.TestcaseNumber.
            destination.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Num_13_5_10_UPL;

            // Limits: 20.3 s response time and 101.3 m horizontal accuracy. The residual checks
            // are disabled through zero and null values. Two sigma entries at X1 pair 50 with 67
            // and 100 with 95.
            destination.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.X1,  50, 67),
                    new SigmaXitem(XSigma.X1, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Called last, so it sees LbsSettings with both scenarios, the active scenario and all
            // measurement values already set.
            LbsContainerGnssSupport.InitializeDefaultContianer(destination.LbsSettings);
        }

        #endregion
    }
}
