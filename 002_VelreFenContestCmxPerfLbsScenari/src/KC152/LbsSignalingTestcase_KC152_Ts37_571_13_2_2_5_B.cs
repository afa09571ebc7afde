/*
 * Sets up a GNSS sensitivity test case that runs over one NR standalone FR1 cell, with
 * control-plane signalling and fine time assistance. The constructor fills the metadata once.
 * ConfigureTestplanEditor narrows the bands, environmental conditions, positioning methods and
 * protocols the test plan editor offers. InitializeSettings fills the inherited Settings object
 * with cell, network, subtest, location and limit settings. It builds two GNSS scenarios from
 * predefined templates, each cut down to six satellites at equal power, inserts them at positions
 * 0 and 1, makes the second one active and takes the start time from it.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case built on LbsGnssSignalingTestcaseBase; only the metadata, editor
    /// configuration and settings are supplied here.
    /// </summary>
    public sealed class
        LbsSignalingTestcase_KC152_Ts37_571_13_2_2_5_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The same globalId value feeds both TestcaseId and the release visibility lookup, so
        /// changing the GUID changes both together.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_5_B()
        {
            //provide unique guid in class constructor. Do not use inherited guid from testcase base.
            var globalId = new Guid("BE92C431-B8F2-4AA1-A71C-F6EC4E7D2D48");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so construction fails on a malformed build
            // version.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-5_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity " +
                                      "Fine time assistance SA FR1 Cplane",
                TestcaseId = globalId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(globalId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40),
                                              TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Settable override of the base metadata property; the constructor is the only place in
        /// this class that assigns it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard throws before any scenario is set up, so a null configurator leaves
            // nothing half configured.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // A single cell scenario is requested, and NR cell index 0 is the only cell configured
            // below.
            var scenario = configurator.SetupCellScenario(1);

            // Only bands in the FR1 enumeration are offered, and NrBand.None is excluded
            // explicitly even if it appears in that list.
            scenario.SetupNrCell(0)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => (NrBandExtensions.EnumValuesFr1
                                        .Contains(x)) && (x != NrBand.None));

            //No conditional parameters

            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when R&D availability is reported; it configures the same cell 0
                // again, adding all bandwidths and low, mid and high channel types before ending
                // the chain with Nop.
                scenario.SetupNrCell(0)
                        .Rnd.EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }

            // Four environmental conditions are kept: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn ||
                                     x == EnvironmentalCondition.Ll ||
                                     x == EnvironmentalCondition.Ln ||
                                     x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Only the AGps and Glonass positioning methods are offered, which matches the GPS and
            // GLONASS satellites enabled in InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.AGps ||
                                     x == GnssPositioningMethod.Glonass)
                        .Rnd.All();

            // CPlane is the only protocol, in both the normal filter and the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.CPlane)
                        .Rnd.Filter(x => x == SignalingProtocolType.CPlane);
        }

        protected override void InitializeSettings()

        {
            // prop is the same object as Settings; later steps write through Settings directly.
            var prop = Settings;
            // One NR cell with physical cell ID 0, SISO in both directions, no noise and a
            // downlink power of -85 dBm.
            prop.CellSettings = new ICellSettingsCommon[]
                                                              {
                                                                  new NrCellSettings
                                                                  {
                                                                      PhysicalCellId = 0,
                                                                      DownlinkAntennaSystem = AntennaSystem.Siso,
                                                                      UplinkAntennaSystem = AntennaSystem.Siso,
                                                                      NoiseEnabled = false,
                                                                      DownlinkPower = -85d.dBm()
                                                                  }
                                           };

            // Deployment Option2 without EPS fallback keeps the test in NR standalone mode.
            prop.NetworkSettings = new NetworkSettingsContainer
                                   {
                                       DeploymentOption = NetworkArchitectureDeployment.Option2,
                                       EpsFallBack = false
                                   };

            // CellSettings must be assigned before this point, because the time step copies it.
            // Cast throws InvalidCastException if any cell object is not a TimeStepCellSettings.
            prop.SubTests = new SubTestContainer[]
                                                    {
                                                        new SubTestContainer
                                                        {
                                                            // One subtest with one time step that times out
                                                            // after 60 seconds.
                                                            TimeSteps = new[]
                                                                        {
                                                                            new TimeStepSettings
                                                                            {
                                                                                Timeout = TimeSpan.FromSeconds(60),
                                                                                Cells = prop.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                                            }
                                                                        }
                                                        }
                                                    };

            // The zero reference location is temporary: it is replaced further down by the first
            // scenario's default reference position.
            prop.LbsSettings = new LbsSettingsContainer
                               {
                                   ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                   SignalingTransport = SignalingTransportMethod.Udp,
                                   AngleFormat = PositionAngleFormat.DecimalDegrees
                               };

            // Scenario 1 starts from a predefined template and is edited through the copy returned
            // here.
            var scenarioWriteableCopy = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();

            // Every satellite is deactivated first, so only the six enabled below take part.
            var satScenScenario1 = scenarioWriteableCopy.SatellitesCollection;

            //Deactivate all SV, then activate the specific/required SV
            satScenScenario1.DeactivateAllSatellites();

            // GPS satellites 20, 28 and 32 and GLONASS 5, 10 and 20 are each given -146 power and
            // marked as simulated.
            var vIdGps20 = new SpaceVehicleId(GnssStandard.Gps, 20);

            // The power is set first, then the same satellite is marked as simulated through the
            // collection indexer.
            satScenScenario1.SetSatellitePower(vIdGps20, new PowerLog(-146));
            satScenScenario1[vIdGps20].IsSimulated = true;

            var vIdGps28 = new SpaceVehicleId(GnssStandard.Gps, 28);

            satScenScenario1.SetSatellitePower(vIdGps28, new PowerLog(-146));
            satScenScenario1[vIdGps28].IsSimulated = true;

            var vIdGps32 = new SpaceVehicleId(GnssStandard.Gps, 32);

            satScenScenario1.SetSatellitePower(vIdGps32, new PowerLog(-146));
            satScenScenario1[vIdGps32].IsSimulated = true;

            var vIdGlonass5 = new SpaceVehicleId(GnssStandard.Glonass, 5);

            satScenScenario1.SetSatellitePower(vIdGlonass5, new PowerLog(-146));
            satScenScenario1[vIdGlonass5].IsSimulated = true;

            var vIdGlonass10 = new SpaceVehicleId(GnssStandard.Glonass, 10);

            satScenScenario1.SetSatellitePower(vIdGlonass10, new PowerLog(-146));
            satScenScenario1[vIdGlonass10].IsSimulated = true;

            var vIdGlonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20);

            satScenScenario1.SetSatellitePower(vIdGlonass20, new PowerLog(-146));
            satScenScenario1[vIdGlonass20].IsSimulated = true;

            //add scenario at first position
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioWriteableCopy);

            // Scenario 2 comes from the second template and is cut down in the same way, to GPS 1,
            // 8 and 26 and GLONASS 8, 10 and 20.
            var scenarioWriteableCopy_1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();

            var satScenScenario2 = scenarioWriteableCopy_1.SatellitesCollection;

            //Deactivate all SV, then activate the specific/required SV
            satScenScenario2.DeactivateAllSatellites();

            var vIdGps1 = new SpaceVehicleId(GnssStandard.Gps, 1);

            satScenScenario2.SetSatellitePower(vIdGps1, new PowerLog(-146));
            satScenScenario2[vIdGps1].IsSimulated = true;

            var vIdGps8 = new SpaceVehicleId(GnssStandard.Gps, 8);

            satScenScenario2.SetSatellitePower(vIdGps8, new PowerLog(-146));
            satScenScenario2[vIdGps8].IsSimulated = true;

            var vIdGps26 = new SpaceVehicleId(GnssStandard.Gps, 26);

            satScenScenario2.SetSatellitePower(vIdGps26, new PowerLog(-146));
            satScenScenario2[vIdGps26].IsSimulated = true;

            var vIdGlonass8 = new SpaceVehicleId(GnssStandard.Glonass, 8);

            satScenScenario2.SetSatellitePower(vIdGlonass8, new PowerLog(-146));
            satScenScenario2[vIdGlonass8].IsSimulated = true;

            // The _2 suffix exists only because vIdGlonass10 and vIdGlonass20 are already declared
            // for scenario 1; the satellite IDs are the same.
            var vIdGlonass10_2 = new SpaceVehicleId(GnssStandard.Glonass, 10);

            satScenScenario2.SetSatellitePower(vIdGlonass10_2, new PowerLog(-146));
            satScenScenario2[vIdGlonass10_2].IsSimulated = true;

            var vIdGlonass20_2 = new SpaceVehicleId(GnssStandard.Glonass, 20);

            satScenScenario2.SetSatellitePower(vIdGlonass20_2, new PowerLog(-146));
            satScenScenario2[vIdGlonass20_2].IsSimulated = true;

            //add scenario at second position
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioWriteableCopy_1);

            // 1 is the position used to insert scenario 2, so that scenario is made active.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This must follow the ActiveScenario assignment, because the start times below are
            // read from the scenario it returns.
            var activeTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            //activate testCaseEmulationForFixedPositionFix
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestCaseEmulationForFixedPositionFix;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // GPS time of week is reduced modulo 86400 seconds to get the time of day; for
            // example, 176400 s gives 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            //Set measurement offset for Cmw System time at start of the scenario
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference position comes from scenario 0, the first inserted, while the active
            // scenario is 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day handling allows a maximum offset of 1.8 s and a time jump of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS sent to the device asks for horizontal accuracy 19 and a 20 second
            // response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            // Fine time assistance is used, ETC reset is sent on every second fix request, each
            // fix is a single shot, and sigma evaluation is off.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EverySecondFixRequestInSeries;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude stays between 0 and 500 m, and random locations lie at most 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37571_Sa;

            // The response time limit of 20.3 s sits just above the 20 s requested in the QoS, and
            // the horizontal accuracy limit is 101.3 m.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
                                           {
                                               ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                               HorizontalAccuracy = Length.FromMeters(101.3),
                                               MinimumNumberOfResiduals = 0,
                                               MaximumResidual = null,
                                               MinimumResidual = null,
                                               SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                                                                               {
                                                                                   new SigmaXitem(XSigma.Sigma, 50, 67),
                                                                                   new SigmaXitem(XSigma.Sigma, 100, 95)
                                                                               },
                                               NumberOfIterations = 0
                                           };

            // Called last, after every LbsSettings field above has been set, so the helper sees
            // the finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
