/*
 * Defines one location test case in which a phone, on an LTE cell plus an FR1 NR cell joined by
 * EN-DC, must report a position from GPS, Galileo and BeiDou signals with multipath over
 * control-plane LPP. The constructor fills in the metadata used to list and identify the test.
 * ConfigureTestplanEditor declares the two cells, their allowed bands and bandwidths, and the
 * parameter loops over environment, positioning method and protocol. InitializeSettings then fills
 * the shared Settings object in dependent order: cells, network, one subtest, then LBS settings
 * holding two edited satellite presets, of which the second is made active and supplies the time
 * settings. Pass limits come last, before the container is finished with
 * InitializeDefaultContianer.
 */
#region

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies;

using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

using Semver;

#endregion



namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Only the constructor, the Metadata property and the two overrides are declared here, so
    /// everything else about how the test runs comes from LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_13 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Public constructor of TestcaseClass.
        ///     Description of testcase can be made here as a comment.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_13()
        {

            // Each TestcaseID should be unique in this testpackage.
            // It is a good practice to create a new GUID for every new version of the testcase via the menu Tools -> "Create GUID".

            var testcaseId = new Guid("DD0961EF-4A5A-49F3-A3C1-B3043F1924A6");

            // IsVisible is looked up by the GUID above, so giving the test a new GUID also changes
            // whether ReleaseDefinition reports it as released. The version is parsed in Strict
            // style, so a build version string that is not strict semantic versioning makes
            // SemVersion.Parse throw here, during construction. The number, description and RAT
            // string are plain text shown to users and have no effect on the steps below.
            Metadata = new TestMetadata
                       {
                           TestcaseNumber = "13.5-13",
                           TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
                           TestcaseDescription = "A-GPS & AGAL & A-BDS Multi Path EN-DC Fr1 CPlane",
                           TestcaseId = testcaseId,
                           RadioAccessTechnologies = "Lte,Nr",
                           RsProductInformation = Products.KC112,
                           SpecificationData = Specifications.Ts37_571_1,
                           IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                           RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                           IsVisibleWhenLicenseMissing = true
                       };
        }

        /// <summary>
        /// Holds the metadata built in the constructor. The public setter lets other code replace
        /// it after construction.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        ///     Public method for setup the testcase parameters and steps of the testcase
        /// </summary>
        /// <param name="configurator"></param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Checked first because every line below dereferences the configurator.
            if (configurator == null)
            {
                // nameof keeps the parameter name in the exception correct if the parameter is
                // renamed.
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // Configure the scenario

            var scenarioConfigurator = configurator
                                       .SetupCellScenario(2).SetupEnDc(1, 1);

            // Cell index 0 is the LTE cell and index 1 the NR cell, matching the two cells
            // requested from SetupCellScenario(2) and the SetupEnDc(1, 1) pairing just above.
            scenarioConfigurator.SetupLteCell(0)
                                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The filter keeps a band only if it is in the FR1 list and is not NrBand.None. So
            // None is excluded even if the FR1 list contains it, and FR2 bands never appear for
            // this test.
            scenarioConfigurator.SetupNrCell(1)
                                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when this availability check returns true. Otherwise
            // both cells keep only the bandwidths from their providers.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // On the LTE cell this chain enables every bandwidth and the low, mid and high
                // channel choice, and Nop ends it. The same chain is repeated for the NR cell
                // below.
                scenarioConfigurator.SetupLteCell(0).Rnd
                                    .EnableAllBandwidths()
                                    .SetChannelTypeLowMidHigh()
                                    .Nop();

                scenarioConfigurator.SetupNrCell(1).Rnd
                                    .EnableAllBandwidths()
                                    .SetChannelTypeLowMidHigh()
                                    .Nop();
            }

            // Only the four listed environmental conditions stay in the loop, and Rnd.All() is
            // then called on it. A condition added to the enum later is not picked up unless it is
            // added to this filter.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn
                                     || x == EnvironmentalCondition.Ll
                                     || x == EnvironmentalCondition.Ln
                                     || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Limits the loop to the two named GNSS positioning methods, both of which take part
            // in a run.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased)
                        .Rnd.All();

            // The same LPP-only filter is applied both to the loop and to its Rnd member, so LPP
            // is the only protocol this test offers.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        ///     Public method to initialize the settings within the testcase-class
        /// </summary>
        protected override void InitializeSettings()
        {
            // LTE is listed first and NR second, the same order as the cell indices used in
            // ConfigureTestplanEditor. Both cells use SISO in each direction, no noise and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
                                    {
                                        new LteCellSettings
                                        {
                                            // Both cells use physical cell id 0. They are set
                                            // separately, one on LTE and one on NR.
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            NoiseEnabled = false,
                                            DownlinkPower = -85.0.dBm()
                                        },
                                        new NrCellSettings()
                                        {
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            NoiseEnabled = false,
                                            DownlinkPower = -85.0.dBm(),
                                          }
                                    };

            // Option3 is the EN-DC deployment, which matches the EN-DC cell pairing set up in
            // ConfigureTestplanEditor. EPS fallback is turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
                                       {
                                           DeploymentOption = NetworkArchitectureDeployment.Option3,
                                           EpsFallBack = false
                                       };

            // Builds one subtest with one 60-second time step. It must run after
            // Settings.CellSettings is assigned, because it reads that array.
            // Cast<TimeStepCellSettings>() passes the same cell objects through rather than
            // copying them, and ToArray throws InvalidCastException if either cell settings type
            // cannot be cast to TimeStepCellSettings.
            Settings.SubTests = new[] { new SubTestContainer { TimeSteps = new[] { new TimeStepSettings {Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()} } } };

            // The zero reference location set here is overwritten further down with the first
            // preset's default reference position. The block must still run first, because the
            // lines below write into LbsSettings.GnssSettings and LbsSettings.MeasurementSettings.
            Settings.LbsSettings = new LbsSettingsContainer
                                  {
                                      ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                                      SignalingTransport = SignalingTransportMethod.Cplane,
                                      AngleFormat = PositionAngleFormat.Dms
                                  };

            
            // ****************************** Signal Paths ******************************
            IGnssTestScenario perfTestScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();
            // Signal inputs
            SatelliteCollection satellitesPerfScenario1 = perfTestScenario1.SatellitesCollection;
            // Deactivate all GNSS signals first
            satellitesPerfScenario1.DeactivateAllSatellites();
            // G20 LOS
            SpaceVehicleId idPathGpsLos = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // DeactivateAllSatellites runs first, so only the vehicles given power and IsSimulated
            // = true below take part in the first preset. Each vehicle needs both settings.
            satellitesPerfScenario1.SetSatellitePower(idPathGpsLos, new PowerLog(-128.5));
            satellitesPerfScenario1[idPathGpsLos].IsSimulated = true;
            // G32 Tail + MP
            SpaceVehicleId idPathGpsTailMp = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesPerfScenario1.SetSatellitePower(idPathGpsTailMp, new PowerLog(-128.5));
            satellitesPerfScenario1[idPathGpsTailMp].IsSimulated = true;
            // The multipath copy of GPS 32 is 6.2 dB below its direct signal (-128.5 vs -134.7
            // dBm-scale PowerLog values), with the time shift and a -0.1 Hz Doppler offset.
            satellitesPerfScenario1[idPathGpsTailMp].MultipathEnabled = true;
            satellitesPerfScenario1[idPathGpsTailMp].MultipathPower = new PowerLog(-134.7);
            satellitesPerfScenario1[idPathGpsTailMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario1[idPathGpsTailMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // E5 LOS
            SpaceVehicleId idPathGalLos = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satellitesPerfScenario1.SetSatellitePower(idPathGalLos, new PowerLog(-127.0));
            satellitesPerfScenario1[idPathGalLos].IsSimulated = true;
            // E18 Tail + MP
            SpaceVehicleId idPathGalTailMp = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satellitesPerfScenario1.SetSatellitePower(idPathGalTailMp, new PowerLog(-127.0));
            satellitesPerfScenario1[idPathGalTailMp].IsSimulated = true;
            // For Galileo 18, the multipath copy sits 4.7 dB below the direct path (-127.0 vs
            // -131.7).
            satellitesPerfScenario1[idPathGalTailMp].MultipathEnabled = true;
            satellitesPerfScenario1[idPathGalTailMp].MultipathPower = new PowerLog(-131.7);
            satellitesPerfScenario1[idPathGalTailMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario1[idPathGalTailMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // C1 LOS
            SpaceVehicleId idPathBDSLos = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satellitesPerfScenario1.SetSatellitePower(idPathBDSLos, new PowerLog(-128.0));
            satellitesPerfScenario1[idPathBDSLos].IsSimulated = true;
            // C7 Tail + MP
            SpaceVehicleId idPathBDSMp = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            // This BeiDou vehicle is set 5 dB below the line-of-sight vehicle C1 (-133.0 vs
            // -128.0). Its multipath copy is another 4.7 dB lower, at -137.7.
            satellitesPerfScenario1.SetSatellitePower(idPathBDSMp, new PowerLog(-133.0));
            satellitesPerfScenario1[idPathBDSMp].IsSimulated = true;
            satellitesPerfScenario1[idPathBDSMp].MultipathEnabled = true;
            satellitesPerfScenario1[idPathBDSMp].MultipathPower = new PowerLog(-137.7);
            satellitesPerfScenario1[idPathBDSMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario1[idPathBDSMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first preset is stored at index 0. Index 0 is also where the reference location
            // is read from later, even though the active preset ends up being index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, perfTestScenario1);


            // ******************** Second signal path preset ********************
            IGnssTestScenario perfTestScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();
            // Signal inputs
            SatelliteCollection satellitesPerfScenario2 = perfTestScenario2.SatellitesCollection;
            // Deactivate all GNSS signals first
            satellitesPerfScenario2.DeactivateAllSatellites();
            // G1 LOS
            SpaceVehicleId idPath2GpsLos = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // The second preset starts from its own preset object and is edited the same way as
            // the first, after DeactivateAllSatellites. It uses a different set of vehicles: two
            // GPS, two Galileo with multipath and no Galileo line-of-sight vehicle, and two
            // BeiDou.
            satellitesPerfScenario2.SetSatellitePower(idPath2GpsLos, new PowerLog(-128.5));
            satellitesPerfScenario2[idPath2GpsLos].IsSimulated = true;
            // G8 Tail + MP
            SpaceVehicleId idPath2GpsTailMp = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesPerfScenario2.SetSatellitePower(idPath2GpsTailMp, new PowerLog(-128.5));
            satellitesPerfScenario2[idPath2GpsTailMp].IsSimulated = true;
            satellitesPerfScenario2[idPath2GpsTailMp].MultipathEnabled = true;
            satellitesPerfScenario2[idPath2GpsTailMp].MultipathPower = new PowerLog(-134.7);
            satellitesPerfScenario2[idPath2GpsTailMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario2[idPath2GpsTailMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // E26 Tail + MP
            SpaceVehicleId idPath2GalTailMp = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            // Galileo 26 and Galileo 30, set just below, both get the same direct and multipath
            // powers and the same shifts.
            satellitesPerfScenario2.SetSatellitePower(idPath2GalTailMp, new PowerLog(-127.0));
            satellitesPerfScenario2[idPath2GalTailMp].IsSimulated = true;
            satellitesPerfScenario2[idPath2GalTailMp].MultipathEnabled = true;
            satellitesPerfScenario2[idPath2GalTailMp].MultipathPower = new PowerLog(-131.7);
            satellitesPerfScenario2[idPath2GalTailMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario2[idPath2GalTailMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // E30 Tail + MP
            SpaceVehicleId idPath2GalTail = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satellitesPerfScenario2.SetSatellitePower(idPath2GalTail, new PowerLog(-127.0));
            satellitesPerfScenario2[idPath2GalTail].IsSimulated = true;
            satellitesPerfScenario2[idPath2GalTail].MultipathEnabled = true;
            satellitesPerfScenario2[idPath2GalTail].MultipathPower = new PowerLog(-131.7);
            satellitesPerfScenario2[idPath2GalTail].MultipathTimeShift = 0.5;
            satellitesPerfScenario2[idPath2GalTail].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // C25 LOS
            SpaceVehicleId idPath2BDSLos = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            // BeiDou 25 is the line-of-sight vehicle here at -133.0, equal to the direct power of
            // BeiDou 27 below.
            satellitesPerfScenario2.SetSatellitePower(idPath2BDSLos, new PowerLog(-133.0));
            satellitesPerfScenario2[idPath2BDSLos].IsSimulated = true;
            // C27 Tail + MP
            SpaceVehicleId idPath2BDSMp = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellitesPerfScenario2.SetSatellitePower(idPath2BDSMp, new PowerLog(-133.0));
            satellitesPerfScenario2[idPath2BDSMp].IsSimulated = true;
            satellitesPerfScenario2[idPath2BDSMp].MultipathEnabled = true;
            satellitesPerfScenario2[idPath2BDSMp].MultipathPower = new PowerLog(-137.7);
            satellitesPerfScenario2[idPath2BDSMp].MultipathTimeShift = 0.5;
            satellitesPerfScenario2[idPath2BDSMp].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Inserted at index 1, so the ActiveScenario = 1 line just below selects this second
            // preset.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, perfTestScenario2);
            // ******************************************************************
            // Use ActiveScenario to activate the desired preset
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Must come after ActiveScenario is set. With the index at 1, this returns the second
            // preset, whose NominalStartTime drives the time settings below.
            IGnssTestScenario perfTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();


            // Turns the GNSS test on as a performance test. The scenario date and time are still
            // copied below even though the note says they are only used for TTFF.
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            // TTFF Time Settings of Simulation (only used for testcase of TestType == Ttff)
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = perfTestScenario.NominalStartTime;
            // Takes the GPS time of week modulo 86400 seconds, the length of one day, to get the
            // time within the day. For example, a time of week of 100000 s gives 100000 % 86400 =
            // 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(perfTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            // Sets the CMW system time at scenario start to zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            //load the reference location from the performance scenario preset 
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Allows a time-of-day offset of up to 1800 ms, with a time jump setting of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // These LPP QoS values are what the request sends to the phone. The response time of
            // 20 s sits 0.3 s below the 20.3 s ResponseTimeLimit set in the limits container
            // further down.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance uses the A-GNSS time type, the ETC reset is sent with each
            // assistance request, and each request gets a single-shot report. Sigma evaluation is
            // turned off.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.A_GnssTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtAssistanceRequest;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are kept between 0 m and 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Random test locations are also kept within 3000 m of the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // Selects the urban 5 km 3GPP GNSS test case enumeration value for the GNSS settings.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestcaseF_Urban_5km;
            
            // *** LbsLimits ***

            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                          {
                                              ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                              HorizontalAccuracy = Length.FromMeters(101.3),
                                              MinimumNumberOfResiduals = 0,
                                              MaximumResidual = null,
                                              MinimumResidual = null,
                                              SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                              {
                                                new SigmaXitem(XSigma.MtWithFdd, 50, 67),
                                                new SigmaXitem(XSigma.MtWithFdd, 100, 95)
                                              },
                                              NumberOfIterations = 0
                                          };

            // -------------------------------------------------------------------------
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
