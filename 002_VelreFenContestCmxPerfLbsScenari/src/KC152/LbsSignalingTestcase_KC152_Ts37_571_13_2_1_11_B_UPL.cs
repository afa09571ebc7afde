/*
 * Defines one GNSS sensitivity signaling test case for the KC152 product. The constructor fills
 * the metadata. ConfigureTestplanEditor limits which bands and enum values the test plan editor
 * offers. InitializeSettings fills the shared Settings object in order: cells, network, subtests,
 * LBS settings, then the pass limits. The LBS part builds two GNSS scenarios with six simulated
 * satellites each and makes the second one active. The measurement start time comes from that
 * active scenario, while the reference location comes from the first.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152;

[Serializable]
public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_11_B_UPL : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_11_B_UPL()
    {
        // This GUID is used both as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
        // so changing it changes the test's identity and its visibility together.
        var idGuid = new Guid("01337F69-7B48-43DE-84F5-03D545C19D67");
        Metadata = new TestMetadata
        {
            TestcaseNumber = "13.2.1-11_B_UPL",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS & A-GLO & A-BDS Sensitivity Coarse time assistance SA FR1 Uplane",
            TestcaseId = idGuid,
            RadioAccessTechnologies = "Nr",
            RsProductInformation = Products.KC152,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(idGuid),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true
        };
    }

    public override ITestMetadata Metadata { get; set; }

    /// <summary>
    /// Every restriction applies to the cell scenario created here and to its NR cell at index 0.
    /// </summary>
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        if (configurator == null)
        {
            // The guard throws before anything is configured, so a null configurator leaves no
            // partial setup.
            throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
        }

        var cell = configurator.SetupCellScenario(1);

        // The band filter keeps only FR1 bands and also drops NrBand.None, which would otherwise
        // pass if it were in the FR1 list.
        cell.SetupNrCell(0)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

        // The R&D widening (all bandwidths, low/mid/high channels) is applied only when
        // GetRnDAvailabilityForTestCase returns true, and it targets the same cell index 0.
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cell.SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
        }

        // Four environmental conditions are offered: Lh, Nn, Ll and Ln.
        configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x is EnvironmentalCondition.Lh or EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln).Rnd.All();
        // Only mobile-assisted and mobile-based GNSS are offered as positioning methods.
        configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MobileAssistedGnss || x == GnssPositioningMethod.MobileBasedGnss).Rnd.All();
        // The signaling protocol is limited to EUTRA and NR, and the same predicate is applied
        // again on the Rnd branch.
        configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.EUTRA || x == SignalingProtocolType.NR).Rnd.Filter(x => x == SignalingProtocolType.EUTRA || x == SignalingProtocolType.NR);
    }

    protected override void InitializeSettings()
    {
        // #### Cell 1 NR####
        Settings.CellSettings = new ICellSettingsCommon[] { new NrCellSettings
            {
                // A single NR cell with SISO on both directions, noise off and a downlink power of
                // -85 dBm.
                PhysicalCellId = 0,
                DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = DoubleExtensions.dBm(-85)
            } };
      
        // Network settings
        Settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option2,
            EpsFallBack = false
        };

        // SubTest 1
        Settings.SubTests = new[] {
            new SubTestContainer {
                // There is one time step with a 60 s timeout. Its Cells are cast from
                // Settings.CellSettings, so that array must be assigned first. Cast throws
                // InvalidCastException if an element is not a TimeStepCellSettings.
                TimeSteps = new[] { new TimeStepSettings {
                    Timeout = TimeSpan.FromSeconds(60 ),
                    Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                } }
            }
        };

        // LBS settings
        Settings.LbsSettings = new LbsSettingsContainer()
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
            SignalingTransport = SignalingTransportMethod.Udp,
            AngleFormat = PositionAngleFormat.DecimalDegree
        };

        //SubTest 1
        var test1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
        // All satellites are deactivated first. Each listed satellite is then given a power and
        // marked IsSimulated, one at a time.
        var subSatCol1 = test1.SatellitesCollection;
        subSatCol1.DeactivateAllSatellites();

        // Scenario 1 powers: GPS 20 at -141, GPS 32 at -146, GLONASS 5 and 20 at -146, BeiDou 1 at
        // -139 and BeiDou 7 at -144.
        var activeSat1 = new SpaceVehicleId(GnssStandard.Gps, 20);
        subSatCol1.SetSatellitePower(activeSat1, new PowerLog(-141));
        subSatCol1[activeSat1].IsSimulated = true;

        var activeSat2 = new SpaceVehicleId(GnssStandard.Gps, 32);
        subSatCol1.SetSatellitePower(activeSat2, new PowerLog(-146));
        subSatCol1[activeSat2].IsSimulated = true;

        var activeSat3 = new SpaceVehicleId(GnssStandard.Glonass, 5);
        subSatCol1.SetSatellitePower(activeSat3, new PowerLog(-146));
        subSatCol1[activeSat3].IsSimulated = true;

        var activeSat4 = new SpaceVehicleId(GnssStandard.Glonass, 20);
        subSatCol1.SetSatellitePower(activeSat4, new PowerLog(-146));
        subSatCol1[activeSat4].IsSimulated = true;

        var activeSat5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
        subSatCol1.SetSatellitePower(activeSat5, new PowerLog(-139));
        subSatCol1[activeSat5].IsSimulated = true;

        var activeSat6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
        subSatCol1.SetSatellitePower(activeSat6, new PowerLog(-144));
        subSatCol1[activeSat6].IsSimulated = true;

        // Inserted at index 0; the reference location is later read back from this index.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(0, test1);

        //SubTest 2
        var test2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
        var subSatCol2 = test2.SatellitesCollection;
        subSatCol2.DeactivateAllSatellites();

        // Scenario 2 powers: GPS 1 at -141, GPS 8 at -146, GLONASS 10 and 20 at -146, BeiDou 25
        // and 27 at -144.
        var activeSat7 = new SpaceVehicleId(GnssStandard.Gps, 1);
        subSatCol2.SetSatellitePower(activeSat7, new PowerLog(-141));
        subSatCol2[activeSat7].IsSimulated = true;

        var activeSat8 = new SpaceVehicleId(GnssStandard.Gps, 8);
        subSatCol2.SetSatellitePower(activeSat8, new PowerLog(-146));
        subSatCol2[activeSat8].IsSimulated = true;

        var activeSat9 = new SpaceVehicleId(GnssStandard.Glonass, 10);
        subSatCol2.SetSatellitePower(activeSat9, new PowerLog(-146));
        subSatCol2[activeSat9].IsSimulated = true;

        var activeSat10 = new SpaceVehicleId(GnssStandard.Glonass, 20);
        subSatCol2.SetSatellitePower(activeSat10, new PowerLog(-146));
        subSatCol2[activeSat10].IsSimulated = true;

        var activeSat11 = new SpaceVehicleId(GnssStandard.Beidou, 25);
        subSatCol2.SetSatellitePower(activeSat11, new PowerLog(-144));
        subSatCol2[activeSat11].IsSimulated = true;

        var activeSat12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
        subSatCol2.SetSatellitePower(activeSat12, new PowerLog(-144));
        subSatCol2[activeSat12].IsSimulated = true;

        // Inserted at index 1, which is the index made active next.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(1, test2);

        Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        // currentScenario is therefore the scenario-2 object, and it drives the start date and
        // time of day below.
        var currentScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

        Settings.LbsSettings.GnssSettings.TestEnable = true;
        Settings.LbsSettings.GnssSettings.TestType = GnssTestType.MultiSvTcxoOutput;

        Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = currentScenario.NominalStartTime;
        // Time of week modulo 86400 gives the seconds into the current day. For example, 100000 s
        // of week gives 13600 s, which is 03:46:40.
        Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(currentScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
        // This replaces the (0, 0, 0) location set in the container initializer with scenario 0's
        // default position, even though scenario 1 is the active one.
        Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        // The time-of-day offset may be up to 1800 ms, with a 120 s jump.
        Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
        // The LPP QoS values requested here are a horizontal accuracy of 19 and a response time of
        // 20 s.
        Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
        Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.New;
        Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AllTestSteps;
        Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // Random positions are kept between 0 and 500 m above sea level and at most 3000 m from
        // the reference position.
        Settings.LbsSettings.GnssSettings.MinOverSeaLevel = Length.FromMeters(0);
        Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = Length.FromMeters(500);
        Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = Length.FromMeters(3000);
        Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.UserPlane;

		// Component checker
        Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.X1Sigma, 50, 67), new SigmaXitem(XSigma.X2Sigma, 100, 95) },
            NumberOfIterations = 0
        };

        // Called last, after every LbsSettings field above is assigned, so the default container
        // initialization sees the finished settings.
        LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
}
