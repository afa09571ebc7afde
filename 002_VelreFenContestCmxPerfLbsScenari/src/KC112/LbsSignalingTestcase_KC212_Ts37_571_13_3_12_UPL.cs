/*
 * Defines one LBS GNSS signaling test case that runs on an LTE plus NR EN-DC setup, with the NR
 * cell limited to FR2 bands. The constructor fixes the test case metadata. ConfigureTestplanEditor
 * declares which cells, bands, environmental conditions, positioning methods and protocols the
 * test plan editor may offer. InitializeSettings fills the inherited Settings object with two
 * cells, the network option, one sub-test with a single time step, limits, and an LBS container
 * holding two GNSS scenarios of six simulated satellites each, then hands that container to
 * LbsContainerGnssSupport.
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
using static VelreFen.Contest.CommonTypes.DoubleExtensions;
using Length=VelreFen.Contest.CommonTypes.Length;
using PowerLog=VelreFen.Contest.CommonTypes.PowerLog;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;

/// <summary>
/// Sealed leaf test case: all behaviour beyond the overrides below comes from
/// LbsGnssSignalingTestcaseBase.
/// </summary>
public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_12_UPL : LbsGnssSignalingTestcaseBase
{
    /// <summary>
    /// Builds the metadata once per instance; the same id feeds both TestcaseId and the release
    /// visibility check, so changing it changes both.
    /// </summary>
    public LbsSignalingTestcase_KC212_Ts37_571_13_3_12_UPL()
    {
        // Fixed GUID; ReleaseDefinition.IsInRelease is queried with this exact value below.
        var id = new Guid("A915F06E-1298-470B-9119-B851BD98A93C");
        // Strict SemVer parsing throws if GitVersionInformation.SemVer is not a strictly valid
        // version string, so construction fails rather than producing a partial metadata object.
        Metadata = new TestMetadata
                   {
                       TestcaseNumber = "13.3-12_UPL",
                       TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                       TestcaseDescription = "A-GPS & AGAL & AGLO Nominal Accuracy EN-DC Fr2 UPlane",
                       TestcaseId = id,
                       RadioAccessTechnologies = "Lte,Nr",
                       RsProductInformation = Products.KC212,
                       SpecificationData = Specifications.Ts37_571_1,
                       IsVisible = ReleaseDefinition.IsInRelease(id),
                       RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                       IsVisibleWhenLicenseMissing = true,
                   };
    }

    /// <summary>
    /// Holds the TestMetadata built in the constructor; the setter lets other code replace it.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// Declares the editor choices only; the actual default values are set separately in
    /// InitializeSettings.
    /// </summary>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Rejects a null configurator up front, before any configurator method is called.
        if (configurator == null!)
        {
            // The message names both the parameter and this method.
            throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
        }

        // Downlink and Uplink settings
        var filterScenario = configurator.SetupCellScenario(2)
                                         .SetupEnDc(1, 1);

        // Cell index 0 is set up as LTE, in the same order as the LTE entry that comes first in
        // the CellSettings array built in InitializeSettings.
        filterScenario.SetupLteCell(0)
                      .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
        // Index 1 is the NR cell; the filter keeps a band only if it is in the FR2 list and is not
        // NrBand.None, so None is dropped even if the list holds it.
        filterScenario.SetupNrCell(1)
                      .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                      .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

        // RnD configurations
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            // Extra LTE options, applied only when RnD availability is reported for this test
            // case; Nop ends the fluent chain.
            filterScenario.SetupLteCell(0)
                          .Rnd.EnableAllBandwidths()
                          .SetChannelTypeLowMidHigh()
                          .Nop();
            // Same RnD widening for the NR cell; without the availability flag only the band
            // filtering above applies.
            filterScenario.SetupNrCell(1)
                          .Rnd.EnableAllBandwidths()
                          .SetChannelTypeLowMidHigh()
                          .Nop();
        }

        // Environmental Condition
        configurator.EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                    .Rnd.All();

        // Positioning Method
        configurator.EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                    .Rnd.All();

        // LPP Protocol
        configurator.EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lppe)
                    .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lppe);
    }

    /// <summary>
    /// Runs in a fixed order: cells first, because the time step copies them; then the LBS
    /// container, the GNSS scenarios, the active index and the values read from the active
    /// scenario; and the default container call last.
    /// </summary>
    protected override void InitializeSettings()
    {
        //Starting point for all Testcases
        var config = Settings;

        //Cell Settings
        config.CellSettings = new ICellSettingsCommon[]
                              {

                                  new LteCellSettings{PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso,UplinkAntennaSystem = AntennaSystem.Siso,
                                      NoiseEnabled = false,DownlinkPower = -85.dBm()
                                  },

                                  new NrCellSettings{PhysicalCellId = 0, DownlinkAntennaSystem = AntennaSystem.Siso,UplinkAntennaSystem = AntennaSystem.Siso,
                                      NoiseEnabled = false,DownlinkPower = -85.dBm()
                                  }
                              };

        // EN-DC option 3 with EPS fallback off, matching the LTE-plus-NR cell pair above.
        config.NetworkSettings = new NetworkSettingsContainer
                                 {
                                     DeploymentOption = NetworkArchitectureDeployment.Option3,
                                     EpsFallBack      = false
                                 };

        // Single sub-test with one 60 s time step.
        config.SubTests = new[]
                          {
                              new SubTestContainer
                              {
                                  TimeSteps = new[]
                                              {
                                                  new TimeStepSettings
                                                  {
                                                      // Cast requires each cell object to be a
                                                      // TimeStepCellSettings; otherwise ToArray throws
                                                      // InvalidCastException at this point.
                                                      Timeout = TimeSpan.FromSeconds(60), Cells  = config.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                  }
                                              }
                              },
                          };

        // ReferenceLocation starts at 0, 0, 0 here and is overwritten further down with scenario
        // 0's default reference position.
        config.LbsSettings = new LbsSettingsContainer
                             {
                                 ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                 SignalingTransport = SignalingTransportMethod.LpppOverSl,
                                 AngleFormat = PositionAngleFormat.Wgs84

                             };

        //Get the matching Satellite setting from the GNSS Signaling tables and add six simulated satellites
        var gnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
        // All satellite edits below go through this collection of the copy returned by
        // CreateWriteableCopy.
        var satColl1 = gnssTestScenario1.SatellitesCollection;

        //Disable all satellites
        satColl1.DeactivateAllSatellites();

        //Add new GPS satellites to first scenario. They are simulated
        var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20);
        // Each satellite gets a power and then IsSimulated; the indexer lookup comes after
        // SetSatellitePower for the same id.
        satColl1.SetSatellitePower(sv1, new PowerLog(-128.5));
        satColl1[sv1].IsSimulated = true;

        // Per constellation the powers are fixed: GPS at -128.5, Galileo at -127, GLONASS at -131,
        // in both scenarios.
        var sv2 = new SpaceVehicleId(GnssStandard.Gps, 32);
        satColl1.SetSatellitePower(sv2, new PowerLog(-128.5));
        satColl1[sv2].IsSimulated = true;

        //Add new GALILEO satellites to first scenario. They are simulated
        var sv3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
        satColl1.SetSatellitePower(sv3, new PowerLog(-127));
        satColl1[sv3].IsSimulated = true;

        var sv4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
        satColl1.SetSatellitePower(sv4, new PowerLog(-127));
        satColl1[sv4].IsSimulated = true;

        // Add new GLONASS satellites to first scenario. They are simulated
        var sv5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
        satColl1.SetSatellitePower(sv5, new PowerLog(-131));
        satColl1[sv5].IsSimulated = true;

        // GLONASS 20 is also used in the second scenario.
        var sv6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
        satColl1.SetSatellitePower(sv6, new PowerLog(-131));
        satColl1[sv6].IsSimulated = true;

        //Add first scenario to the GNSS test scenarios container
        config.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario1);

        //Get the matching Satellite setting from the GNSS Signaling tables and add six simulated satellites
        var gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
        // The second scenario follows the same steps as the first, with a different satellite set.
        var satColl2 = gnssTestScenario2.SatellitesCollection;

        //Disable all satellites
        satColl2.DeactivateAllSatellites();

        //Add new GPS satellites to second scenario. They are simulated
        var sv7 = new SpaceVehicleId(GnssStandard.Gps, 01);
        satColl2.SetSatellitePower(sv7, new PowerLog(-128.5));
        satColl2[sv7].IsSimulated = true;

        var sv8 = new SpaceVehicleId(GnssStandard.Gps, 08);
        satColl2.SetSatellitePower(sv8, new PowerLog(-128.5));
        satColl2[sv8].IsSimulated = true;

        //Add new GALILEO satellites to second scenario. They are simulated
        var sv9 = new SpaceVehicleId(GnssStandard.Galileo, 26);
        satColl2.SetSatellitePower(sv9, new PowerLog(-127));
        satColl2[sv9].IsSimulated = true;

        var sv10 = new SpaceVehicleId(GnssStandard.Galileo, 30);
        satColl2.SetSatellitePower(sv10, new PowerLog(-127));
        satColl2[sv10].IsSimulated = true;

        // Add new GLONASS satellites to second scenario. They are simulated
        var sv11 = new SpaceVehicleId(GnssStandard.Glonass, 10);
        satColl2.SetSatellitePower(sv11, new PowerLog(-131));
        satColl2[sv11].IsSimulated = true;

        var sv12 = new SpaceVehicleId(GnssStandard.Glonass, 20);
        satColl2.SetSatellitePower(sv12, new PowerLog(-131));
        satColl2[sv12].IsSimulated = true;

        // Inserted at index 1 after the first at index 0, so index 1 points at this scenario.
        config.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
        // Must be set before GetActiveScenario below, which is called after this assignment.
        config.LbsSettings.GnssSettings.ActiveScenario = 1;

        // Get the active GNSS test scenario
        var activeScenario = config.LbsSettings.GnssSettings.GetActiveScenario();
        // GNSS testing is switched on as a performance test.
        config.LbsSettings.GnssSettings.TestEnable = true;
        config.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

        // Time settings
        config.LbsSettings.MeasurementSettings.ScenarioDateTime    = activeScenario.NominalStartTime;
        // GPS time of week modulo 86400 gives seconds into the current day, e.g. 90000 % 86400 =
        // 3600, so TimeOfDay is 01:00:00.
        config.LbsSettings.MeasurementSettings.TimeOfDay            = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        // Scenario start is tied to system time zero.
        config.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

        // Happy Path/3GPP Conformance settings
        config.LbsSettings.ReferenceLocation              = config.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        // Reference position comes from scenario 0 via GetTestScenario(0), while the time values
        // above come from the active scenario at index 1.
        config.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        config.LbsSettings.MeasurementSettings.TimeJump4ToD      = TimeSpan.FromSeconds(120);

        // Happy Path/3GPP Conformance and Performance settings
        config.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
        // Requested response time of 20 s; the limit further down allows 20.3 s, a 0.3 s margin.
        config.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe       = TimeSpan.FromSeconds(20);
        config.LbsSettings.MeasurementSettings.TimeAssistanceType         = GnssTimeAssistanceType.Required;
        config.LbsSettings.MeasurementSettings.SendEtcResetFrequency      = EtcResetSendingFrequencyType.AfterEachVerificationStep;
        config.LbsSettings.MeasurementSettings.ReportingConfiguration     = LbsReportingConfiguration.SingleShot;
        config.LbsSettings.MeasurementSettings.UseSigmaEvaluation         = false;

        // Altitude/Random location offset
        config.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
        // Altitude range 0 to 500 m above sea level.
        config.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
        // Random location offset of up to 3000 m from the reference position.
        config.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
        config.LbsSettings.GnssSettings.TestCase3Gpp                         = Gnss3GppTestCase.Outdoor;

        // Pass limits: response time 20.3 s and horizontal accuracy 16.3 m, with residual checks
        // disabled by a zero minimum and null bounds.
        config.LbsbsLimitsSettings = new LbsLimitsContainer
                                     {
                                         ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                                         HorizontalAccuracy = Length.FromMeters(16.3),

                                         // No limits for number of results and residuals in the nominal accuracy test
                                         MinimumNumberOfResiduals = 0,
                                         MaximumResidual          = null,
                                         MinimumResidual          = null,

                                         SigmaLimitsHorizontalAccuracy = new()
                                                                         {
                                                                             new(XSigma.Sigma67Percent, distanceInMeters: 50),
                                                                             new(XSigma.Sigma95Percent, 100),
                                                                         },
                                         NumberOfIterations = 0,
                                     };

        // Called only after every LbsSettings value above has been assigned, so it receives the
        // finished container.
        LbsContainerGnssSupport.InitializeDefaultContianer(config.LbsSettings);
    }
}
