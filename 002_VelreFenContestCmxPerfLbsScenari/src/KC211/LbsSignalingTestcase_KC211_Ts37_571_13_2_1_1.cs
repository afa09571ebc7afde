/*
 * Defines a GNSS location test for an EN-DC setup with one LTE cell and one FR2 NR cell. The
 * constructor fills in the test's metadata. ConfigureTestplanEditor lays out the cells, bands and
 * parameter loops the editor offers. InitializeSettings builds the starting settings: cells,
 * network, one sub-test, and two GPS scenarios with eight satellites each, plus measurement values
 * and pass limits. Within InitializeSettings, later steps read values set by earlier ones, so the
 * order of assignments matters.
 */
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;     
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211;

public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_2_1_1 : LbsGnssSignalingTestcaseBase
{
    /// <summary>
    /// The one Guid feeds both TestcaseId and the ReleaseDefinition lookup for IsVisible, so
    /// changing it changes both the identity and whether the test shows up.
    /// </summary>
    public LbsSignalingTestcase_KC211_Ts37_571_13_2_1_1()
    {
        var testCaseId = new Guid("7CD1CA23-BF3D-4C9B-B280-4471CA1BD467"); //this Guid have to match in the testcase.info File!
        // SemVersion.Parse with the Strict style throws if the build's SemVer string is not a full
        // strict semantic version, so a bad version string fails the constructor.
        Metadata = new TestMetadata
        {
            TestcaseNumber = "13.2.1-1",
            TestcaseVersion = SemVersion.Parse(version: GitVersionInformation.SemVer, style: SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
            TestcaseId = testCaseId,
            RadioAccessTechnologies = "Lte,Nr",

            RsProductInformation = Products.KC211,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
            RuntimeInfo = new RuntimeInfo(
                averageRuntime: TimeSpan.FromMinutes(40),
                runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true,
        };
    }

    /// <inheritdoc />
    public override ITestMetadata Metadata { get; set; }

    /// <inheritdoc />
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Rejects a null configurator before any setup call, so a partly built test plan is never
        // left behind.
        if (configurator is null)
        {
            throw new ArgumentNullException(paramName: nameof(configurator), message: $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
        }

        var cellScenario = configurator
            .SetupCellScenario(numberOfCells: 2);

        // The 1 LTE plus 1 NR cell split adds up to the 2 cells created above; index 0 is then set
        // up as LTE and index 1 as NR, following that split.
        var cellScenarioCa = cellScenario.SetupEnDc(
            numberOfLteCells: 1,
            numberOfNrCells: 1);

        cellScenarioCa.SetupLteCell(cellIndex: 0)  //MCC
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

        // Only bands in the FR2 value set are kept, and NrBand.None is removed explicitly even if
        // that set contains it.
        cellScenarioCa.SetupNrCell(cellIndex: 1)   //SCC1
            .SetBandwidthPerBand(bandwidthPerBand: new NrBandwidthPerCellProvider())
            .FilterBands(band => NrBandExtensions.EnumValuesFr2.Contains(band) && band != NrBand.None);

        // The R&D widening runs only when the availability check returns true; it then opens all
        // bandwidths and low, mid and high channels on both cells.
        if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cellScenarioCa.SetupLteCell(0).Rnd
                   .EnableAllBandwidths()
                   .SetChannelTypeLowMidHigh()
                   .Nop();

            cellScenarioCa.SetupNrCell(1).Rnd
                   .EnableAllBandwidths()
                   .SetChannelTypeLowMidHigh()
                   .Nop();
        }

        // Four environmental conditions pass the standard filter; the Rnd path calls All instead
        // of filtering.
        configurator
            .EnumLoop<EnvironmentalCondition>()
            .Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh))
            .Rnd
            .All();

        // Both UE-assisted and UE-based positioning pass the filter, so runs are spread over both
        // methods.
        configurator
            .EnumLoop<GnssPositioningMethod>()
            .Filter(positioningMethod => positioningMethod == GnssPositioningMethod.UeAssisted
                                          || positioningMethod == GnssPositioningMethod.UeBased)
            .Rnd
            .All();

        // The Rnd path applies the same Cplane filter again, so R&D runs also use only
        // control-plane signaling.
        configurator
            .EnumLoop<SignalingProtocolType>()
            .Filter(protocolType => protocolType == SignalingProtocolType.Cplane)
            .Rnd.Filter(protocolType => protocolType == SignalingProtocolType.Cplane);
    }

    /// <inheritdoc />
    protected override void InitializeSettings()
    {
        var settings = Settings;

        // The cells are listed LTE first, then NR, the same order as the editor's cell indices 0
        // and 1. Both use PhysicalCellId 0, SISO in each direction and no noise.
        settings.CellSettings = new ICellSettingsCommon[] {
             new LteCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = AntennaSystem.Siso,
                 UplinkAntennaSystem = AntennaSystem.Siso,

                 NoiseEnabled = false,
                 DownlinkPower = -DoubleExtensions.dBm(85d)
             },

             new NrCellSettings
             {
                 PhysicalCellId = 0,
                 DownlinkAntennaSystem = AntennaSystem.Siso,
                 UplinkAntennaSystem = AntennaSystem.Siso,

                 NoiseEnabled = false,
                 DownlinkPower = -DoubleExtensions.dBm(85d)
             }
         };

        // Option3 with EPS fallback off matches the EN-DC layout of an LTE cell paired with an NR
        // cell.
        settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false
        };
        
        // One sub-test with a single 60-second time step is built here.
        settings.SubTests = new SubTestContainer[]
        {
            new SubTestContainer
            {
                TimeSteps = new[]
                {
                    new TimeStepSettings
                    {
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            }
        };

        settings.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(
                latitude: new DoubleContest(0d),
                longitude: new DoubleContest(0d),
                altitude: new Length(0d)),

            SignalingTransport = SignalingTransportMethod.DataInBand,
            AngleFormat = PositionAngleFormat.DecimalDegrees
        };

        // The explicit cast to IGnssTestScenario throws if the object returned by
        // CreateWriteableCopy does not implement that interface.
        IGnssTestScenario testScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

        // EUTRA Performance Test Scenario 1
        SatelliteCollection satellites = testScenario1.SatellitesCollection;
        // Runs before any satellite below is given a power or an IsSimulated flag, so those
        // per-satellite settings come after it.
        satellites.DeactivateAllSatellites();

        // We only want enough to let us generate a fix. We don't care what type they are for this test.
        // These constellations were copied from the TS 37.571-2 Tables
        // 12.5
        SpaceVehicleId svId = new(GnssStandard.Gps, 1);
        // GPS SV 1 gets -141 and the other seven SVs get -146, so one satellite is 5 above the
        // rest.
        satellites.SetSatellitePower(svId, new PowerLog(-141d));
        // svId is reused for each satellite; its indexer lookup must use the same id passed to
        // SetSatellitePower just before.
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 4);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 11);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 17);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 19);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 20);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 23);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;
        svId = new SpaceVehicleId(GnssStandard.Gps, 28);
        satellites.SetSatellitePower(svId, new PowerLog(-146d));
        satellites[svId].IsSimulated = true;

        //upload test scenario 1
        settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

        // The second scenario follows the same pattern with a different set of eight GPS SVs (1,
        // 7, 8, 15, 17, 26, 27, 28). It shares SVs 1, 17 and 28 with the first scenario, and again
        // SV 1 is 5 higher.
        IGnssTestScenario testScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();

        // EUTRA Performance Test Scenario 2        
        SatelliteCollection satellites2 = testScenario2.SatellitesCollection;
        satellites2.DeactivateAllSatellites();

        // We only want enough to let us generate a fix. We don't care what type they are for this test.
        // These constellations were copied from the TS 37.571-2 Tables
        // 12.5
        SpaceVehicleId svId2 = new(GnssStandard.Gps, 1);
        satellites2.SetSatellitePower(svId2, new PowerLog(-141d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 7);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 8);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 15);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 17);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 26);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 27);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;
        svId2 = new(GnssStandard.Gps, 28);
        satellites2.SetSatellitePower(svId2, new PowerLog(-146d));
        satellites2[svId2].IsSimulated = true;

        //upload test scenario 2
        settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

        //set active scenario
        settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        // Read after ActiveScenario is set to 1, so this model is the scenario stored at index 1,
        // which is testScenario2 inserted above.
        var activeScenarioModel = settings.LbsSettings.GnssSettings.GetActiveScenario();

        settings.LbsSettings.GnssSettings.TestEnable = true;
        settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

        settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenarioModel.NominalStartTime;
        // The modulo keeps only the seconds into the current day. For example, a time of week of
        // 200000 s gives 200000 − 2 × 86400 = 27200 s, which is 07:33:20.
        settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(value: activeScenarioModel.NominalStartTime.GpsTimeOfWeek % 86400d);
        settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;

        // This overwrites the ReferenceLocation given in the container initializer with the
        // default position of the scenario at index 0, even though index 1 is the active one.
        settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(index: 0).DefaultReferencePosition;

        // Time-of-day handling allows an offset of up to 1800 ms and uses a 120-second time jump.
        settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
        settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
        settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        // The 20 s response time asked for in the QoS element sits 0.3 s under the 20.3 s
        // ResponseTimeLimit set below.
        settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
        settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SolicitedTimeAssistanceRequested;
        settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.BeforeRequestForEachSatellite;
        settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

        // The generated altitude must lie between 0 and 500 m, and a random location may lie up to
        // 3000 m from the reference position.
        settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0d);
        settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500d);
        settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000d);
        settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_Performance_A_GPS_L1_CA;

        // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The sigma
        // items are filled in, but UseSigmaEvaluation was set to false above. Iterations and
        // minimum residuals are zero, and both residual bounds are null.
        settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(meters: 101.3),

            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
            {
                new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
            },
            NumberOfIterations = 0,
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
        };
       

        // Called last, so it receives LbsSettings after every field above has been assigned.
        LbsContainerGnssSupport.InitializeDefaultContianer(settings: settings.LbsSettings);
    }
}
