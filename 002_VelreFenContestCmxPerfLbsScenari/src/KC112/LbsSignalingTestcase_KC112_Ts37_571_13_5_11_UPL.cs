/*
 * Builds one LBS signaling testcase in which an LTE cell and an NR FR1 cell form an EN-DC pair and
 * the positioning runs over GPS, GLONASS and BeiDou with multipath. The constructor fixes the
 * testcase metadata. ConfigureTestplanEditor defines which bands, bandwidths, environmental
 * conditions, positioning methods and protocol types the test plan editor offers.
 * InitializeSettings fills the shared Settings container in a set order: cells, network, a single
 * subtest, then LBS settings with two GNSS scenarios, measurement parameters and KPI limits. It
 * finishes with a call to LbsContainerGnssSupport.InitializeDefaultContianer on the finished LBS
 * settings.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    ///     Testcase implementation according to the reference testcase manual.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_11_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_5_11_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_11_UPL()
        {
            // The same GUID serves as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease. Changing it changes the testcase identity and its
            // visibility together.
            var id = new Guid("635BC322-8610-4680-B5D2-355C784D4567");
            // TestcaseVersion is parsed in strict SemVer style from the build's
            // GitVersionInformation.SemVer string. If that string is not strict SemVer, Parse
            // throws while the testcase is being constructed.
            Metadata = new TestMetadata
                           {
                               TestcaseNumber = "13.5-11_UPL",
                               TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                               TestcaseDescription = "A-GPS & AGLO & A-BDS Multi Path EN-DC Fr1 UPlane",
                               TestcaseId = id,
                               RadioAccessTechnologies = "Lte,Nr",
                               RsProductInformation = Products.KC112,
                               SpecificationData = Specifications.Ts37_571_1,
                               IsVisible = ReleaseDefinition.IsInRelease(id),
                               RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                               IsVisibleWhenLicenseMissing = true
                           };
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the testcase metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The setting common settings for the Gnss Testcase.
        /// </summary>
        /// <param name="configurator">configurator.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected up front, because every later call in this method
            // goes through it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested and then paired as EN-DC through SetupEnDc(1, 1). The calls
            // below treat index 0 as the LTE anchor and index 1 as the NR cell.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenario =
                configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth choices per band from LteBandwidthPerCellProvider,
            // with no band filter applied.
            cellScenario.SetupLteCell(0)
                        .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR cell's band list keeps only members of NrBandExtensions.EnumValuesFr1 and
            // drops NrBand.None. The None check keeps that value out even if the FR1 list contains
            // it.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
              .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // This block runs only when R&D availability is reported for the testcase. Otherwise
            // both cells keep just the provider-based bandwidths set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In the R&D view the LTE cell is opened to all bandwidths and to low, mid and
                // high channel positions. The NR cell on the next line gets the same treatment.
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The environmental-condition loop is limited to Lh, Ll, Ln and Nn. Rnd.All() then
            // applies to the R&D side of this loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(
                            x => x == EnvironmentalCondition.Lh || x == EnvironmentalCondition.Ll
                                 || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            // Only GpsVariantLbsConformance and Mixed are offered as positioning methods.
            // Rnd.All() is applied here as well.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(
                            x => x == GnssPositioningMethod.GpsVariantLbsConformance
                                 || x == GnssPositioningMethod.Mixed).Rnd.All();

            // Unlike the two loops above, the R&D side of this loop is given the same Test/Unknown
            // filter through Rnd.Filter instead of Rnd.All().
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(
                            x => x == SignalingProtocolType.Test || x == SignalingProtocolType.Unknown)
                        .Rnd.Filter(
                            x => x == SignalingProtocolType.Test || x == SignalingProtocolType.Unknown);
        }

        /// <summary>
        /// Writes every setting into the Settings container. Later steps read values written
        /// earlier, so the order matters: the time step casts CellSettings, and the measurement
        /// times read the active GNSS scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Settings is read once into a local. Every assignment below goes to this one
            // container object.
            LbsConformanceContainer container = Settings;
            // Array order puts LTE first and NR second, the same order used for cells 0 and 1 in
            // ConfigureTestplanEditor.
            container.CellSettings = new ICellSettingsCommon[]
                                         {
                                             new LteCellSettings()
                                                 {
                                                     // Both cells share physical cell ID 0, SISO in both
                                                     // directions, no noise and -85 dBm downlink power.
                                                     // They differ only in their settings type.
                                                     PhysicalCellId = 0u,
                                                     DownlinkAntennaSystem = AntennaSystem.Siso,
                                                     UplinkAntennaSystem = AntennaSystem.Siso,
                                                     NoiseEnabled = false,
                                                     DownlinkPower = -85d.dBm()
                                                 },
                                             new NrCellSettings()
                                                 {
                                                     PhysicalCellId = 0u,
                                                     DownlinkAntennaSystem = AntennaSystem.Siso,
                                                     UplinkAntennaSystem = AntennaSystem.Siso,
                                                     NoiseEnabled = false,
                                                     DownlinkPower = -85d.dBm()
                                                 }
                                         };
            // The network deployment is fixed to Option3 with EPS fallback off. Per the inline
            // notes, these two values matter only for the UPL variant.
            container.NetworkSettings =
                new NetworkSettingsContainer()
                    {
                        //not relevant for L-Inactive as always Option3 is used (protocol Lte Rrc), only applicable for Upl
                        DeploymentOption =
                            NetworkArchitectureDeployment
                                .Option3,

                        //not relevant for L-Inactive as always Option3 is used (Protocol LteRrc), only applicable for Upl
                        EpsFallBack = false
                    };

            // Exactly one subtest is defined, and it holds exactly one time step.
            container.SubTests = new[]
                                     {
                                         new SubTestContainer
                                             {
                                                 // The time step reuses the cell settings set above
                                                 // instead of defining its own.
                                                 TimeSteps = new[]
                                                                 {
                                                                     new TimeStepSettings
                                                                         {
                                                                             // The Cast requires every element of CellSettings to
                                                                             // be a TimeStepCellSettings. If one is not, ToArray
                                                                             // throws InvalidCastException during
                                                                             // InitializeSettings.
                                                                             Timeout = TimeSpan.FromSeconds(60),
                                                                             Cells =
                                                                                 container.CellSettings
                                                                                  .Cast<TimeStepCellSettings>().ToArray()
                                                                         }
                                                                 }
                                             }
                                     };

            // ReferenceLocation starts at latitude 0, longitude 0 and length 0. It is replaced
            // further down by scenario 0's DefaultReferencePosition.
            container.LbsSettings = new LbsSettingsContainer
                                        {
                                            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                            SignalingTransport = SignalingTransportMethod.Lpp,
                                            AngleFormat = PositionAngleFormat.Coordinate
                                        };

            // Scenario 1: STD1 GPS+AGLO+BDS Multipath with no DVS
            IGnssTestScenario testScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11)
                .CreateWriteableCopy();
            // scenarioLibrarySettings1 is the same reference as testScenario1. Every satellite
            // edit below therefore lands in the writable copy that is inserted at index 0, not in
            // the read-only library scenario.
            var scenarioLibrarySettings1 = testScenario1;
            SatelliteCollection satellitesCollection1 = scenarioLibrarySettings1.SatellitesCollection;
            // All satellites are deactivated before the six below are configured, so none of the
            // library scenario's satellite activation remains in effect.
            satellitesCollection1.DeactivateAllSatellites();
            // Each satellite follows the same pattern: set its power, then mark it IsSimulated.
            // Each second satellite of a constellation also gets multipath.
            var vehicleWithIndex1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex1, new PowerLog(-128.5));
            satellitesCollection1[vehicleWithIndex1].IsSimulated = true;
            var vehicleWithIndex2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex2, new PowerLog(-128.5));
            satellitesCollection1[vehicleWithIndex2].IsSimulated = true;
            // Multipath power is set below the direct power on each multipath satellite. For GPS
            // 32 the gap is 6.2, for GLONASS 20 it is 12.7, and for BeiDou 7 it is 4.7, in
            // PowerLog units.
            satellitesCollection1[vehicleWithIndex2].MultipathEnabled = true;
            satellitesCollection1[vehicleWithIndex2].MultipathPower = new PowerLog(-134.7);
            // Every multipath satellite in both scenarios uses the same time shift of 0.5 and a
            // Doppler shift of -0.1 Hz.
            satellitesCollection1[vehicleWithIndex2].MultipathTimeShift = 0.5;
            satellitesCollection1[vehicleWithIndex2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var vehicleWithIndex3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex3, new PowerLog(-131));
            satellitesCollection1[vehicleWithIndex3].IsSimulated = true;
            var vehicleWithIndex4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex4, new PowerLog(-131));
            satellitesCollection1[vehicleWithIndex4].IsSimulated = true;
            satellitesCollection1[vehicleWithIndex4].MultipathEnabled = true;
            satellitesCollection1[vehicleWithIndex4].MultipathPower = new PowerLog(-143.7);
            satellitesCollection1[vehicleWithIndex4].MultipathTimeShift = 0.5;
            satellitesCollection1[vehicleWithIndex4].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var vehicleWithIndex5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex5, new PowerLog(-128));
            satellitesCollection1[vehicleWithIndex5].IsSimulated = true;
            var vehicleWithIndex6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellitesCollection1.SetSatellitePower(vehicleWithIndex6, new PowerLog(-133));
            satellitesCollection1[vehicleWithIndex6].IsSimulated = true;
            satellitesCollection1[vehicleWithIndex6].MultipathEnabled = true;
            satellitesCollection1[vehicleWithIndex6].MultipathPower = new PowerLog(-137.7);
            satellitesCollection1[vehicleWithIndex6].MultipathTimeShift = 0.5;
            satellitesCollection1[vehicleWithIndex6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 1 goes in at index 0. Index 0 is also where the reference location is read
            // from later.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // Scenario 2: GPS+AGLO+BDS Multipath with no DVS
            IGnssTestScenario testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11)
                .CreateWriteableCopy();
            // Scenario 2 is built the same way as scenario 1 but from the Scenario2 library entry,
            // with different satellite numbers.
            var scenarioLibrarySettings2 = testScenario2;
            SatelliteCollection satellitesCollection2 = scenarioLibrarySettings2.SatellitesCollection;
            satellitesCollection2.DeactivateAllSatellites();
            // GPS and GLONASS powers and multipath levels match scenario 1. Only the BeiDou pair
            // differs: here both BeiDou satellites use -133, where scenario 1 used -128 and -133.
            var vehicleWithIndex7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex7, new PowerLog(-128.5));
            satellitesCollection2[vehicleWithIndex7].IsSimulated = true;
            var vehicleWithIndex8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex8, new PowerLog(-128.5));
            satellitesCollection2[vehicleWithIndex8].IsSimulated = true;
            satellitesCollection2[vehicleWithIndex8].MultipathEnabled = true;
            satellitesCollection2[vehicleWithIndex8].MultipathPower = new PowerLog(-134.7);
            satellitesCollection2[vehicleWithIndex8].MultipathTimeShift = 0.5;
            satellitesCollection2[vehicleWithIndex8].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var vehicleWithIndex9 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex9, new PowerLog(-131));
            satellitesCollection2[vehicleWithIndex9].IsSimulated = true;
            var vehicleWithIndex10 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex10, new PowerLog(-131));
            satellitesCollection2[vehicleWithIndex10].IsSimulated = true;
            satellitesCollection2[vehicleWithIndex10].MultipathEnabled = true;
            satellitesCollection2[vehicleWithIndex10].MultipathPower = new PowerLog(-143.7);
            satellitesCollection2[vehicleWithIndex10].MultipathTimeShift = 0.5;
            satellitesCollection2[vehicleWithIndex10].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var vehicleWithIndex11 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex11, new PowerLog(-133));
            satellitesCollection2[vehicleWithIndex11].IsSimulated = true;
            var vehicleWithIndex12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellitesCollection2.SetSatellitePower(vehicleWithIndex12, new PowerLog(-133));
            satellitesCollection2[vehicleWithIndex12].IsSimulated = true;
            satellitesCollection2[vehicleWithIndex12].MultipathEnabled = true;
            satellitesCollection2[vehicleWithIndex12].MultipathPower = new PowerLog(-137.7);
            satellitesCollection2[vehicleWithIndex12].MultipathTimeShift = 0.5;
            satellitesCollection2[vehicleWithIndex12].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 2 goes in at index 1. Index 1 is the one made active next.
            container.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            //Activate second scenario as default
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario is read back right after ActiveScenario is set to 1. It is the
            // scenario held at index 1, and it supplies the start time and time of day below.
            IGnssTestScenario activeTestScenario = container.LbsSettings.GnssSettings.GetActiveScenario();

            // Activate test scenariofile usage by default
            container.LbsSettings.GnssSettings.TestEnable = true;
            // Scenario file usage is enabled while TestType stays Unknown.
            container.LbsSettings.GnssSettings.TestType = GnssTestType.Unknown;


            // The scenario date is copied from the active scenario's NominalStartTime, so changing
            // ActiveScenario above changes this value.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, a time of week of
            // 176400 s gives 176400 % 86400 = 3600 s, which is 01:00:00.
            container.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            // The instrument system time at scenario start is set to zero.
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;
            // The reference location comes from scenario 0 even though scenario 1 is active. The
            // positions and the times are therefore taken from different scenarios.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day limits are a maximum offset of 1800 ms and a time jump of 120 s.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Subtest11 hAccuracyCodeMax19
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            //LPP ↔ response time for LppQoS.Paramter
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is set to Ussf. Just before this, the horizontal accuracy code is
            // set to 19 and the LPP QoS response time to 20 s.
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Ussf;

            // According to the corrigendum of 37.571-1-Tc under 13.5.11.5 points F) from 36.355-e20, 
            // the tests shall be "run with assistance data delivered in real time (1 Hz) to ensure this,
            // and SendGNSSEtcResetFrequency shall be set to EventTransitionsOnly"
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EventTransitionsOnly;

            // A single LPP "Request Location Information" message shall be transferred to the UE via EN-DC SRB.

            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is switched off, although SigmaLimitsHorizontalAccuracy is still
            // filled in the limits below.
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated positions are bounded to an altitude between 0 m and 500 m above sea
            // level.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // A random location may lie up to 3000 m from the reference position.
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // The 3GPP GNSS test case is set to TestCase3. After this, the KPI limits are set: a
            // 20.3 s response time, which is 0.3 s above the 20 s QoS response time; 101.3 m
            // horizontal accuracy; no residual bounds; and zero iterations.
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase3;

            // LBS KPI
            container.LbsbsLimitsSettings = new LbsLimitsContainer
                                                {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                  {
                                                                      new SigmaXitem(
                                                                          XSigma.X50,
                                                                          50,
                                                                          67),
                                                                      new SigmaXitem(
                                                                          XSigma.X50,
                                                                          100,
                                                                          95)
                                                                  },
                NumberOfIterations = 0
                                            };

            // Runs last, after every LBS, measurement and limit value above has been assigned, and
            // receives the same LbsSettings object the container holds.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }

        #endregion
    }
}
