/*
 * Describes one LBS signaling test case, narrows what a test plan editor may offer for it, and
 * fills its settings with one LTE cell, one NR cell, a single 60-second time step and two GNSS
 * scenarios. The constructor sets the metadata. ConfigureTestplanEditor limits cells, bands,
 * environmental conditions, positioning methods and protocol on the configurator it is given.
 * InitializeSettings writes cell, network, sub-test, LBS and limit settings in a set order. The
 * cell array must exist before the time step copies it, and both scenarios must be inserted before
 * the active index and the reference location are read from them.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112;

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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

/// <summary>
/// Overrides Metadata, ConfigureTestplanEditor and InitializeSettings of
/// LbsGnssSignalingTestcaseBase; Settings, RnDProductsInfoProvider and PropertyContainer are used
/// here but defined elsewhere.
/// </summary>
public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_13 : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KC212_Ts37_571_13_5_13()
    {
        // The id is held in a local because it is used twice: as TestcaseId and as the key
        // ReleaseDefinition.IsInRelease uses to decide visibility.
        var testcaseId = new Guid(@"48B92922-F3AE-42F3-A75D-C2C6C4AE310E");
        // With SemVersionStyles.Strict, SemVersion.Parse throws if GitVersionInformation.SemVer is
        // not a complete semantic version, so constructing the test case fails on a malformed
        // version string.
        this.Metadata = new TestMetadata
        {
            TestcaseNumber = "13.5-13",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS & AGAL & A-BDS Multi Path EN-DC Fr2 CPlane",
            TestcaseId = testcaseId,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KC212,
            SpecificationData = Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
            IsVisibleWhenLicenseMissing = true,
        };
    }

    /// <summary>
    /// Has a public setter, so the metadata built in the constructor can be replaced later.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Fails fast with an ArgumentNullException whose message names both the parameter and this
        // method.
        if (configurator is null)
        {
            throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
        }

        // Two cells are requested here, so the indices 0 and 1 used below stay within that count.
        // Index 0 is set up as LTE and index 1 as NR.
        var scenarioConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
        scenarioConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
        // Keeps only bands listed in NrBandExtensions.EnumValuesFr2 and drops NrBand.None even if
        // that list contains it.
        scenarioConfigurator.SetupNrCell(1)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

        // The Rnd options are added only when the provider reports availability. Both cells then
        // get all bandwidths and the low/mid/high channel type, and Nop ends each chain.
        if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            scenarioConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            scenarioConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
        }

        // The filter keeps exactly four values, Nn, Ll, Ln and Lh; the `or` pattern combined with
        // `||` is equivalent to one pattern listing all four. The Rnd branch is then given All.
        configurator
            .EnumLoop<EnvironmentalCondition>()
            .Filter(
                x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln ||
                    x is EnvironmentalCondition.Lh)
            .Rnd
            .All();

        // Only the two assisted positioning methods pass the filter, and the Rnd branch is then
        // given All.
        configurator
            .EnumLoop<GnssPositioningMethod>()
            .Filter(x => x is GnssPositioningMethod.AssistedGnss or GnssPositioningMethod.AssistedAndSelfContainedGnss)
            .Rnd
            .All();

        // Nrppa is the only protocol allowed, both in the main filter and in the Rnd filter. This
        // matches SignalingTransportMethod.Nrppa set in InitializeSettings.
        configurator
            .EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.Nrppa)
            .Rnd
            .Filter(x => x == SignalingProtocolType.Nrppa);
    }

    protected override void InitializeSettings()
    {
        // Element 0 is LTE and element 1 is NR, matching the cell indices used in
        // ConfigureTestplanEditor. Both cells are SISO, have noise off and transmit at -85 dBm.
        this.Settings.CellSettings = new ICellSettingsCommon[]
        {
            new LteCellSettings
            {
                ////Number of LTE cells
                ////1
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85.0.dBm(),
            },
            new NrCellSettings
            {
                ////Number of NR cells
                ////1
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = -85.0.dBm(),
            },
        };
        // Sets deployment option 3 with EPS fallback off; the other lines here are comments only.
        this.Settings.NetworkSettings = new()
        {
            ////Type of test - Servingcell,
            ////CA = on, only for LTE carrier aggregation is tested
            ////Source NAS - RRC NAS
            ////Deployment Option = Option 3
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            ////Active Cell Router Mode = NSA
            EpsFallBack = false,
            ////NAS State = Registered
        };
        // Holds one sub-test with exactly one time step.
        this.Settings.SubTests = new SubTestContainer[]
        {
            new()
            {
                // This initializer runs after CellSettings is assigned above, so the Cells line
                // reads the two cells just built. Cast<TimeStepCellSettings>() requires each
                // element to be a TimeStepCellSettings at runtime; otherwise ToArray throws
                // InvalidCastException.
                TimeSteps = new[]
                {
                    new TimeStepSettings
                    {
                        ////Number of time steps
                        /// for LTE: 1
                        /// for NR: 1
                        /// The assistance controls (noise, ASN, downlink power, etc.) are varied during the test.
                        /// The configuration and timings of the timesteps are as follows:
                        /// If time step 2 is not used, set the Cell Power for the satellites to a default value of -146,5 dBm.
                        /// If time step 2 is used, modulate the Cell Power upgrade between –146,5 dBm and –147,3 dBm (depending on simulator capabilities)
                        /// for each timestep with a 60 s timeout, with the exception of time step 1 as configured in the parameter set and the last
                        /// time step, if the test case continues to the next used time step. During the switch of the time steps, the Cell Power
                        /// should be ramped with 0,1 dB/s.First time step:  60 seconds
                        /// If time step 2 not used, total test case
                        /// If time step 2 used, time of validity of the message with highest repetition rate
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                    },
                },
            },
        };

        // The zero reference location is temporary; further down it is overwritten with the
        // default reference position of the scenario at index 0.
        this.Settings.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
            SignalingTransport = SignalingTransportMethod.Nrppa,
            AngleFormat = PositionAngleFormat.Degrees,
        };
        ////Enable Multipath for time step 1
        var scenario1 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();
        // The template is cast to IGnssTestScenario. Its satellites are then deactivated, so only
        // those given IsSimulated = true below are simulated.
        var satellites = scenario1.SatellitesCollection;
        satellites.DeactivateAllSatellites();
        {
            // Scenario 1 simulates GPS 20 and 32 at -128.5, Galileo 5 and 18 at -127, and BeiDou 1
            // at -128 and 7 at -133. Multipath is set only on GPS 32, Galileo 18 and BeiDou 7. The
            // direct power is a plain double, while multipath power uses the dBm() extension.
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(sat1, -128.5);
            satellites[sat1].IsSimulated = true;
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites.SetSatellitePower(sat2, -128.5);
            satellites[sat2].IsSimulated = true;
            // The multipath path sits below its direct signal: -134.7 vs -128.5 is 6.2 dB lower.
            // Every multipath satellite in both scenarios uses time shift 0.5 and Doppler -0.1 Hz.
            satellites[sat2].MultipathEnabled = true;
            satellites[sat2].MultipathPower = (-134.7).dBm();
            satellites[sat2].MultipathTimeShift = 0.5;
            satellites[sat2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat3 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites.SetSatellitePower(sat3, -127);
            satellites[sat3].IsSimulated = true;
            var sat4 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites.SetSatellitePower(sat4, -127);
            satellites[sat4].IsSimulated = true;
            satellites[sat4].MultipathEnabled = true;
            // Galileo 18 multipath at -131.7 is 4.7 dB under its -127 direct power.
            satellites[sat4].MultipathPower = (-131.7).dBm();
            satellites[sat4].MultipathTimeShift = 0.5;
            satellites[sat4].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat5 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satellites.SetSatellitePower(sat5, -128);
            satellites[sat5].IsSimulated = true;
            var sat6 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satellites.SetSatellitePower(sat6, -133);
            satellites[sat6].IsSimulated = true;
            satellites[sat6].MultipathEnabled = true;
            // BeiDou 7 multipath at -137.7 is likewise 4.7 dB under its -133 direct power.
            satellites[sat6].MultipathPower = (-137.7).dBm();
            satellites[sat6].MultipathTimeShift = 0.5;
            satellites[sat6].MultipathDopplerShift = Frequency.FromHertz(-0.1);
        }

        // Index 0 holds scenario 1; the reference location is later taken from this index.
        this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

        ////Enable Multipath for the 2nd time step
        var scenario2 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();
        var satellites2 = scenario2.SatellitesCollection;
        satellites2.DeactivateAllSatellites();
        {
            // Scenario 2 uses different satellites: GPS 1 and 8, Galileo 26 and 30, and BeiDou 25
            // and 27. Four of them carry multipath here (GPS 8, both Galileo, and BeiDou 27),
            // versus three in scenario 1, with the same dB offsets below the direct power.
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(sat1, -128.5);
            satellites2[sat1].IsSimulated = true;
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(sat2, -128.5);
            satellites2[sat2].IsSimulated = true;
            satellites2[sat2].MultipathEnabled = true;
            satellites2[sat2].MultipathPower = (-134.7).dBm();
            satellites2[sat2].MultipathTimeShift = 0.5;
            satellites2[sat2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat3 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites2.SetSatellitePower(sat3, -127);
            satellites2[sat3].IsSimulated = true;
            satellites2[sat3].MultipathEnabled = true;
            satellites2[sat3].MultipathPower = (-131.7).dBm();
            satellites2[sat3].MultipathTimeShift = 0.5;
            satellites2[sat3].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites2.SetSatellitePower(sat4, -127);
            satellites2[sat4].IsSimulated = true;
            satellites2[sat4].MultipathEnabled = true;
            satellites2[sat4].MultipathPower = (-131.7).dBm();
            satellites2[sat4].MultipathTimeShift = 0.5;
            satellites2[sat4].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var sat5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satellites2.SetSatellitePower(sat5, -133);
            satellites2[sat5].IsSimulated = true;
            var sat6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satellites2.SetSatellitePower(sat6, -133);
            satellites2[sat6].IsSimulated = true;
            satellites2[sat6].MultipathEnabled = true;
            satellites2[sat6].MultipathPower = (-137.7).dBm();
            satellites2[sat6].MultipathTimeShift = 0.5;
            satellites2[sat6].MultipathDopplerShift = Frequency.FromHertz(-0.1);
        }

        // Index 1 holds scenario 2.
        this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

        // Selecting index 1 makes scenario 2 the active one. This must follow both inserts,
        // because the start time and time of day below are read from the active scenario.
        this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
        this.Settings.LbsSettings.GnssSettings.TestEnable = true;
        this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
        this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
        // 86400 is the number of seconds in a day, so the remainder turns GPS time of week into
        // seconds since midnight. For example, 200000 s of week gives 200000 - 172800 = 27200 s,
        // which is 07:33:20.
        this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
        // The reference location comes from scenario 0 even though scenario 1 is active.
        this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

        // ResponseTimeLppQoSIe is 20 s, and ResponseTimeLimit further down is 20.3 s, leaving a
        // 0.3 s margin between the requested and the accepted response time.
        this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
        this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
        this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
        this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Unknown;
        this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
        this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // The GNSS settings allow altitudes from 0 to 500 m and a random location up to 3000 m
        // from the reference position.
        this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
        this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
        this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
        this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc68;
        // The limits accept a horizontal error up to 101.3 m. The residual checks are left open
        // with zero count and null bounds. Sigma limits are filled even though UseSigmaEvaluation
        // is set to false above.
        this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
            {
                new(XSigma.Sigma68, 50, 67),
                new(XSigma.Sigma95, 100, 95),
            },
            NumberOfIterations = 0,
        };

        // This call comes last, after every LBS value above has been assigned, and receives the
        // fully populated LbsSettings.
        LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
    }
}
