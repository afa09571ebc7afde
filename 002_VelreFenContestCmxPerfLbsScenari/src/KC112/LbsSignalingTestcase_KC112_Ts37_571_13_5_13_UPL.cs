/*
 * Sets up one GNSS positioning signaling test case on a two-cell LTE plus NR EN-DC network. The
 * constructor fills the metadata, and ConfigureTestplanEditor limits the cells, bands,
 * environmental conditions, positioning methods and protocols the test plan editor offers.
 * InitializeSettings builds the cell, network, subtest and LBS settings. For the LBS settings it
 * copies two read-only GNSS scenario templates, switches off every satellite in each copy and
 * re-enables a chosen set with fixed powers and multipath, then makes the second copy active.
 * Limits come last, and the finished LbsSettings container goes to LbsContainerGnssSupport.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_13_UPL : LbsGnssSignalingTestcaseBase
{
    public LbsSignalingTestcase_KC112_Ts37_571_13_5_13_UPL()
    {
        // The same Guid is used as TestcaseId and as the key for ReleaseDefinition.IsInRelease, so
        // changing it changes both the identity and the visibility of the test case.
        Guid guid = new Guid("6CC70C38-4511-46DE-87BA-29456F4F0810");
        // SemVersionStyles.Strict makes SemVersion.Parse throw if GitVersionInformation.SemVer is
        // not a complete semantic version, so a malformed build version fails here when the test
        // case is constructed.
        Metadata = new TestMetadata
        {
            TestcaseNumber = "13.5-13_UPL",
            TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
            TestcaseDescription = "A-GPS & AGAL & A-BDS Multi Path EN-DC Fr1 UPlane",
            TestcaseId = guid,
            RadioAccessTechnologies = "Lte,Nr",
            RsProductInformation = Products.KC112,
            SpecificationData = Specification.Specifications.Ts37_571_1,
            IsVisible = ReleaseDefinition.IsInRelease(guid),
            RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
            IsVisibleWhenLicenseMissing = true
        };
    }

    /// <summary>
    /// Assigned once in the constructor; the public setter lets callers replace the metadata
    /// afterwards.
    /// </summary>
    public override ITestMetadata Metadata { get; set; }

    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
        // Rejects a null configurator up front so the calls below never run on null, and the
        // exception message names both the parameter and this method.
        if (configurator is null)
        {
            throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
        }

        // The configurator returned here addresses cells by index: 0 is set up as LTE and 1 as NR.
        // This matches the order of the CellSettings array built in InitializeSettings.
        var cellConfigurator = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

        cellConfigurator.SetupLteCell(0)
            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

        // Keeps only NR bands listed in EnumValuesFr1 and also drops NrBand.None, so None stays
        // out even if that list contains it.
        cellConfigurator.SetupNrCell(1)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

        // The extra options are added only when R&D availability is reported for this test case.
        // They enable all bandwidths and low, mid and high channel types on the same two cell
        // indexes, and the chain results are discarded.
        if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
        {
            cellConfigurator
                .SetupLteCell(0)
                .Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();

            cellConfigurator
                .SetupNrCell(1)
                .Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
        }

        // Offers exactly four environmental conditions (Nn, Ll, Ln, Lh), and the Rnd branch is
        // given All on that same filtered loop.
        configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
            .Rnd.All();

        // Only the UE-assisted GPS and UE-assisted Galileo methods pass this filter.
        configurator.EnumLoop<GnssPositioningMethod>()
            .Filter(x => x == GnssPositioningMethod.UeAssistedGps || x == GnssPositioningMethod.UeAssistedGalileo)
            .Rnd.All();

        // The Rnd branch applies the same two-value predicate (Lpp or RrcLte) as the main filter.
        configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcLte)
            .Rnd.Filter(x => (x == SignalingProtocolType.Lpp) || (x == SignalingProtocolType.RrcLte));
    }

    protected override void InitializeSettings()
    {
        // Array order matters: LTE at index 0 and NR at index 1 must line up with the cell indexes
        // used in ConfigureTestplanEditor. Both cells use PCI 0, SISO in both directions, no noise
        // and -85 dBm downlink power.
        Settings.CellSettings = new ICellSettingsCommon[2]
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

        // Option3 is the EN-DC architecture, which fits the LTE anchor plus NR secondary cell pair
        // above.
        Settings.NetworkSettings = new NetworkSettingsContainer
        {
            DeploymentOption = NetworkArchitectureDeployment.Option3,
            EpsFallBack = false
        };

        // Defines a single subtest with a single time step.
        Settings.SubTests = new[]
        {
            new SubTestContainer
            {
                TimeSteps = new []
                {
                    new TimeStepSettings
                    {
                        // Cast<TimeStepCellSettings> uses reference conversion only, so ToArray
                        // throws InvalidCastException if either cell settings object is not a
                        // TimeStepCellSettings. The timestep therefore references the same cell
                        // objects that are in CellSettings.
                        Timeout = TimeSpan.FromSeconds(60.0),
                        Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }
                }
            }
        };
        // The reference location starts at 0, 0, 0 here and is overwritten further down with the
        // default reference position of the scenario at index 0.
        Settings.LbsSettings = new LbsSettingsContainer
        {
            ReferenceLocation = new LocationSpherical(
                new DoubleContest(0.0),
                new DoubleContest(0.0),
                new Length(0.0)),
            SignalingTransport = SignalingTransportMethod.Data,
            AngleFormat = PositionAngleFormat.Decimal
        };

        // Changes are made on a writable copy so the shared static template is not altered. The
        // IReadOnly cast exposes CreateWriteableCopy, and the result is cast back to
        // IGnssTestScenario.
        var scenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13).CreateWriteableCopy();
        // After this call the only satellites marked as simulated in this copy are the six set
        // explicitly below.
        scenario.SatellitesCollection.DeactivateAllSatellites();

        var spaceVehicleGps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleGps20, new PowerLog(-128.5));
        scenario.SatellitesCollection[spaceVehicleGps20].IsSimulated = true;

        // Multipath example: the direct signal is -128.5 and the multipath power is -134.7, so the
        // reflected path is 6.2 dB weaker. It also gets a 0.5 time shift and a -0.1 Hz Doppler
        // shift.
        var spaceVehicleGps32 = new SpaceVehicleId(GnssStandard.Gps, 32);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleGps32, new PowerLog(-128.5));
        scenario.SatellitesCollection[spaceVehicleGps32].IsSimulated = true;
        scenario.SatellitesCollection[spaceVehicleGps32].MultipathEnabled = true;
        scenario.SatellitesCollection[spaceVehicleGps32].MultipathPower = new PowerLog(-134.7);
        scenario.SatellitesCollection[spaceVehicleGps32].MultipathTimeShift = 0.5;
        scenario.SatellitesCollection[spaceVehicleGps32].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // Galileo 5 has only a direct signal at -127.0. Galileo 18 below adds multipath at -131.7,
        // which is 4.7 dB under its direct power.
        var spaceVehicleGalileo5 = new SpaceVehicleId(GnssStandard.Galileo, 5);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleGalileo5, new PowerLog(-127.0));
        scenario.SatellitesCollection[spaceVehicleGalileo5].IsSimulated = true;

        var spaceVehicleGalileo18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleGalileo18, new PowerLog(-127.0));
        scenario.SatellitesCollection[spaceVehicleGalileo18].IsSimulated = true;
        scenario.SatellitesCollection[spaceVehicleGalileo18].MultipathEnabled = true;
        scenario.SatellitesCollection[spaceVehicleGalileo18].MultipathPower = new PowerLog(-131.7);
        scenario.SatellitesCollection[spaceVehicleGalileo18].MultipathTimeShift = 0.5;
        scenario.SatellitesCollection[spaceVehicleGalileo18].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // BeiDou 1 is direct only at -128.0. BeiDou 7 is at -133.0 with multipath at -137.7, again
        // 4.7 dB lower.
        var spaceVehicleBeidou1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleBeidou1, new PowerLog(-128.0));
        scenario.SatellitesCollection[spaceVehicleBeidou1].IsSimulated = true;

        var spaceVehicleBeidou7 = new SpaceVehicleId(GnssStandard.Beidou, 7);
        scenario.SatellitesCollection.SetSatellitePower(spaceVehicleBeidou7, new PowerLog(-133.0));
        scenario.SatellitesCollection[spaceVehicleBeidou7].IsSimulated = true;
        scenario.SatellitesCollection[spaceVehicleBeidou7].MultipathEnabled = true;
        scenario.SatellitesCollection[spaceVehicleBeidou7].MultipathPower = new PowerLog(-137.7);
        scenario.SatellitesCollection[spaceVehicleBeidou7].MultipathTimeShift = 0.5;
        scenario.SatellitesCollection[spaceVehicleBeidou7].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // The first configured scenario is stored at index 0.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

        // The same steps are repeated on the second template. It uses GPS 1 and 8, Galileo 26 and
        // 30, and BeiDou 25 and 27, and gives multipath to GPS 8, both Galileo satellites and
        // BeiDou 27 with the same offsets as the first scenario.
        var scenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13).CreateWriteableCopy();
        scenario1.SatellitesCollection.DeactivateAllSatellites();

        var spaceVehicleGpsG1 = new SpaceVehicleId(GnssStandard.Gps, 1);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleGpsG1, new PowerLog(-128.5));
        scenario1.SatellitesCollection[spaceVehicleGpsG1].IsSimulated = true;

        var spaceVehicleGpsG8 = new SpaceVehicleId(GnssStandard.Gps, 8);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleGpsG8, new PowerLog(-128.5));
        scenario1.SatellitesCollection[spaceVehicleGpsG8].IsSimulated = true;
        scenario1.SatellitesCollection[spaceVehicleGpsG8].MultipathEnabled = true;
        scenario1.SatellitesCollection[spaceVehicleGpsG8].MultipathPower = new PowerLog(-134.7);
        scenario1.SatellitesCollection[spaceVehicleGpsG8].MultipathTimeShift = 0.5;
        scenario1.SatellitesCollection[spaceVehicleGpsG8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        var spaceVehicleGalileoG26 = new SpaceVehicleId(GnssStandard.Galileo, 26);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleGalileoG26, new PowerLog(-127.0));
        scenario1.SatellitesCollection[spaceVehicleGalileoG26].IsSimulated = true;
        scenario1.SatellitesCollection[spaceVehicleGalileoG26].MultipathEnabled = true;
        scenario1.SatellitesCollection[spaceVehicleGalileoG26].MultipathPower = new PowerLog(-131.7);
        scenario1.SatellitesCollection[spaceVehicleGalileoG26].MultipathTimeShift = 0.5;
        scenario1.SatellitesCollection[spaceVehicleGalileoG26].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        var spaceVehicleGalileoG30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleGalileoG30, new PowerLog(-127.0));
        scenario1.SatellitesCollection[spaceVehicleGalileoG30].IsSimulated = true;
        scenario1.SatellitesCollection[spaceVehicleGalileoG30].MultipathEnabled = true;
        scenario1.SatellitesCollection[spaceVehicleGalileoG30].MultipathPower = new PowerLog(-131.7);
        scenario1.SatellitesCollection[spaceVehicleGalileoG30].MultipathTimeShift = 0.5;
        scenario1.SatellitesCollection[spaceVehicleGalileoG30].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        var spaceVehicleBeidouC25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleBeidouC25, new PowerLog(-133d));
        scenario1.SatellitesCollection[spaceVehicleBeidouC25].IsSimulated = true;

        var spaceVehicleBeidouC27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
        scenario1.SatellitesCollection.SetSatellitePower(spaceVehicleBeidouC27, new PowerLog(-133d));
        scenario1.SatellitesCollection[spaceVehicleBeidouC27].IsSimulated = true;
        scenario1.SatellitesCollection[spaceVehicleBeidouC27].MultipathEnabled = true;
        scenario1.SatellitesCollection[spaceVehicleBeidouC27].MultipathPower = new PowerLog(-137.7);
        scenario1.SatellitesCollection[spaceVehicleBeidouC27].MultipathTimeShift = 0.5;
        scenario1.SatellitesCollection[spaceVehicleBeidouC27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // Stored at index 1, which is the index made active next.
        Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);

        // Selecting index 1 makes the second scenario the one whose start time drives the
        // measurement timing below.
        Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
        var selectedScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

        Settings.LbsSettings.GnssSettings.TestEnable = true;
        // SingleScenario together with TestEnable runs only the active scenario.
        Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SingleScenario;

        Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedScenario.NominalStartTime;
        // Takes GPS time of week modulo one day in seconds. For example, 200000 s gives 200000 - 2
        // × 86400 = 27200 s, which is 07:33:20.
        Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedScenario.NominalStartTime.GpsTimeOfWeek % 86400);
        Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
        // The reference location is read from index 0, not from the active scenario at index 1.
        Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
        Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
        // The LPP QoS request asks for a 20 s response, while the response time limit set below is
        // 20.3 s, leaving 0.3 s of slack.
        Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
        Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Absolute;
        Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEveryPositionCalculation;
        Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

        // Together these allow altitudes from 0 to 500 m and random location offsets of up to 3000
        // m from the reference position.
        Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
        Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
        Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
        Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause_13_5;

        // A fix passes only within 20.3 s and within 101.3 m horizontal accuracy. Residual checks
        // are relaxed: zero residuals are required and neither bound is set. Two one-sigma
        // horizontal accuracy entries are also listed.
        Settings.LbsbsLimitsSettings = new LbsLimitsContainer
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
            MinimumNumberOfResiduals = 0,
            MaximumResidual = null,
            MinimumResidual = null,
            SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
            {
                new SigmaXitem(XSigma.One, 50.0, 67.0), new SigmaXitem(XSigma.One, 100.0, 95.0),
            },
            NumberOfIterations = 0,
        };

        // Called last, after every explicit LBS value has been assigned, and given the same
        // container that the assignments above filled.
        LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }
}
}
