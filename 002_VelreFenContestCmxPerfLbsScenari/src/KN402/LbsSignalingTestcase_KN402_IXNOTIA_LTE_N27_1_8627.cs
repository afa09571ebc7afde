/*
 * Defines one location test: an emergency voice call over a linked LTE and NR cell pair, with the
 * phone computing its own position from simulated GPS satellites. The constructor fills the
 * metadata, ConfigureTestplanEditor limits the cell, band and loop choices the test plan editor
 * offers, and InitializeSettings builds the default settings. InitializeSettings creates the cell
 * settings first and reuses those same objects as the cells of its single time step. It then
 * builds two satellite scenarios and makes the second active, so time values come from scenario 1
 * while the reference position comes from scenario 0. It ends by passing the finished LBS settings
 * to a shared initialization helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Semver;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8627 : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8627()
        : base()
    {
        // The same GUID is both the TestcaseId and the key passed to
        // ReleaseDefinition.IsInRelease, so changing it changes identity and visibility together.
        var testcaseId = Guid.Parse("763BAF84-EDDF-490E-8E95-D3B117D866E3");

        this.Metadata = new TestMetadata
        {
            TestcaseNumber = "LTE-N27-1-8627",
            TestcaseDescription = "VoLTE E911 MS-Based Nominal Accuracy with valid UICC - Band 12 & 5G Band n66",
            TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseId = testcaseId,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KN402,
            SpecificationData = Specifications.IXNOTIA_10776,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = false
        };
    }

   /// <summary>
   /// Assigned once in the constructor.
   /// </summary>
   public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Fails before any cell or loop setup is touched.
        if (configurator == null)
        {
            throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
        }

        // The two cells split into one LTE and one NR cell; index 0 below addresses the LTE cell
        // and index 1 the NR cell.
        var cellScenario = configurator.SetupCellScenario(2)
            .SetupEnDc(numberOfLteCells: 1u, numberOfNrCells: 1u);

        // Bandwidths come from the per-band provider, then the band list is narrowed to FDD band
        // 12 alone.
        cellScenario.SetupLteCell(cellIndex: 0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
            .FilterBands(x => x == LteBand.Fdd12);

        // Bandwidth and preferred or maximum bandwidth are both pinned to 10 MHz, and only band
        // n66 is allowed.
        cellScenario.SetupNrCell(cellIndex: 1)
            .SetBandwidth(NrChannelBandwidth.MHz10)
            .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
            .FilterBands(x => x == NrBand.N66);

        // Only when R&D use is available for this test case: the R&D view opens all bandwidths and
        // low, mid and high channels but keeps the same band filters, so R&D variants still stay
        // on band 12 and n66.
        if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cellScenario.SetupLteCell(cellIndex: 0).Rnd
                .EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd12);
            cellScenario.SetupNrCell(cellIndex: 1).Rnd
                .EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N66);
        }

        // Each loop is filtered to a single value; the Rnd branch calls All() here, while the
        // protocol loop instead repeats the Rrc_LPP filter for Rnd, so the protocol stays fixed in
        // both modes.
        configurator
            .EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
        configurator
            .EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsBasedPeriodicNominal).Rnd.All();
        configurator
            .EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Rrc_LPP).Rnd.Filter(x => x == SignalingProtocolType.Rrc_LPP);
    }

     /// <summary>
     /// The order of steps matters: cells before time steps, scenarios before ActiveScenario, and
     /// the helper call last.
     /// </summary>
     protected override void InitializeSettings()
    {
        // LTE comes first and NR second, matching cell indexes 0 and 1 in ConfigureTestplanEditor.
        this.Settings.CellSettings = new ICellSettingsCommon[]
         {
             new LteCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = AntennaSystem.Siso,
                 UplinkAntennaSystem = AntennaSystem.Siso,
                 NoiseEnabled = false,
                 DownlinkPower = -85.0.dBm()
             },
             new NrCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = AntennaSystem.Siso,
                 UplinkAntennaSystem = AntennaSystem.Siso,
                 NoiseEnabled = false,
                 DownlinkPower = -85.0.dBm()
             }
         };

        // Option3 is the non-standalone deployment where NR is added to an LTE anchor, matching
        // the one LTE plus one NR cell layout.
        this.Settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false
        };

        // One sub test with one time step that times out after 60 seconds.
        this.Settings.SubTests = new[]
        {
         new SubTestContainer
        {
            TimeSteps = new[]
            {
                new TimeStepSettings
                {
                  Timeout = TimeSpan.FromSeconds(60),
                  Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                }
             }
         },
        };

        this.Settings.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
            SignalingTransport = SignalingTransportMethod.Tc,
            AngleFormat = PositionAngleFormat.HddDdddddd
        };

        // Satellite edits below go to the object returned by CreateWriteableCopy, not to the
        // static scenario member.
        var scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

        SatelliteCollection satellitesForTestScenario1 = scenario1.SatellitesCollection;
        // After all satellites are deactivated, only GPS 1, 4, 11, 17, 19, 20, 23 and 28 get a
        // power of -130 and IsSimulated set.
        satellitesForTestScenario1.DeactivateAllSatellites();
        var id1 = new SpaceVehicleId(GnssStandard.Gps, 1);
        satellitesForTestScenario1.SetSatellitePower(id1, new PowerLog(-130));
        satellitesForTestScenario1[id1].IsSimulated = true;
        var id4 = new SpaceVehicleId(GnssStandard.Gps, 4);
        satellitesForTestScenario1.SetSatellitePower(id4, new PowerLog(-130));
        satellitesForTestScenario1[id4].IsSimulated = true;
        var id11 = new SpaceVehicleId(GnssStandard.Gps, 11);
        satellitesForTestScenario1.SetSatellitePower(id11, new PowerLog(-130));
        satellitesForTestScenario1[id11].IsSimulated = true;
        var id17 = new SpaceVehicleId(GnssStandard.Gps, 17);
        satellitesForTestScenario1.SetSatellitePower(id17, new PowerLog(-130));
        satellitesForTestScenario1[id17].IsSimulated = true;
        var id19 = new SpaceVehicleId(GnssStandard.Gps, 19);
        satellitesForTestScenario1.SetSatellitePower(id19, new PowerLog(-130));
        satellitesForTestScenario1[id19].IsSimulated = true;
        var id20 = new SpaceVehicleId(GnssStandard.Gps, 20);
        satellitesForTestScenario1.SetSatellitePower(id20, new PowerLog(-130));
        satellitesForTestScenario1[id20].IsSimulated = true;
        var id23 = new SpaceVehicleId(GnssStandard.Gps, 23);
        satellitesForTestScenario1.SetSatellitePower(id23, new PowerLog(-130));
        satellitesForTestScenario1[id23].IsSimulated = true;
        var id28 = new SpaceVehicleId(GnssStandard.Gps, 28);
        satellitesForTestScenario1.SetSatellitePower(id28, new PowerLog(-130));
        satellitesForTestScenario1[id28].IsSimulated = true;
        // Stored at index 0; the reference location is read back from this index.
        this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);


        var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

        SatelliteCollection satellitesForTestScenario2 = scenario2.SatellitesCollection;
        // The second scenario uses GPS 1, 7, 8, 15, 17, 26, 27 and 28, all at -130; 1, 17 and 28
        // also appear in scenario 0, which is why those variables carry suffixes.
        satellitesForTestScenario2.DeactivateAllSatellites();
        var id1_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
        satellitesForTestScenario2.SetSatellitePower(id1_1, new PowerLog(-130));
        satellitesForTestScenario2[id1_1].IsSimulated = true;
        var id7 = new SpaceVehicleId(GnssStandard.Gps, 7);
        satellitesForTestScenario2.SetSatellitePower(id7, new PowerLog(-130));
        satellitesForTestScenario2[id7].IsSimulated = true;
        var id8 = new SpaceVehicleId(GnssStandard.Gps, 8);
        satellitesForTestScenario2.SetSatellitePower(id8, new PowerLog(-130));
        satellitesForTestScenario2[id8].IsSimulated = true;
        var id15 = new SpaceVehicleId(GnssStandard.Gps, 15);
        satellitesForTestScenario2.SetSatellitePower(id15, new PowerLog(-130));
        satellitesForTestScenario2[id15].IsSimulated = true;
        var id17_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
        satellitesForTestScenario2.SetSatellitePower(id17_2, new PowerLog(-130));
        satellitesForTestScenario2[id17_2].IsSimulated = true;
        var id26 = new SpaceVehicleId(GnssStandard.Gps, 26);
        satellitesForTestScenario2.SetSatellitePower(id26, new PowerLog(-130));
        satellitesForTestScenario2[id26].IsSimulated = true;
        var id27 = new SpaceVehicleId(GnssStandard.Gps, 27);
        satellitesForTestScenario2.SetSatellitePower(id27, new PowerLog(-130));
        satellitesForTestScenario2[id27].IsSimulated = true;
        var id28_2 = new SpaceVehicleId(GnssStandard.Gps, 28);
        satellitesForTestScenario2.SetSatellitePower(id28_2, new PowerLog(-130));
        satellitesForTestScenario2[id28_2].IsSimulated = true;
        this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

        // The emergency call is both used and required.
        Settings.Common.UseEmergencyCall = true;
        this.Settings.Common.IsEmergencyCallMandatory = true;
        // Index 1 selects scenario2; this must come after both insertions, because
        // GetActiveScenario reads it on the next line.
        this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        var scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
        this.Settings.LbsSettings.GnssSettings.TestEnable = true;
        this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sps;
        this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
        // The GPS time of week modulo 86400 seconds gives the time into the current day; for
        // example 435600 s gives 3600 s, which is 01:00.
        this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
        this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;
        // The position comes from scenario 0 although timing comes from the active scenario 1.
        this.Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
        // The QoS response time of 20 s sits just under the 20.3 s ResponseTimeLimit set in the
        // limits below.
        this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
        this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
        this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Periodic;
        this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.On1280EpheremeridesSet;
        this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // Random test positions stay between 0 and 500 m altitude and within 3000 m of the
        // reference position.
        this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
        this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
        this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3_000d.Meters();
        this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SubClause7;

        // The pass limits are a 20.3 s response and 31.3 m horizontal error; the sigma items are
        // still set even though UseSigmaEvaluation is false above.
        this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(31.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
            {
                new SigmaXitem(XSigma._50, 50.0, 67.0),
                new SigmaXitem(XSigma._50, 100.0, 95.0)
            },
            NumberOfIterations = 0
        };

        // Runs only after every LBS field above has been assigned.
        LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);

    }
}
}
