/*
 * Defines one positioning test case that pairs one LTE cell with one NR cell restricted to FR2
 * bands and runs a moving GNSS scenario with periodic location reports. The constructor fills the
 * metadata. ConfigureTestplanEditor sets which cell bands, bandwidths and enum combinations the
 * testplan editor offers. InitializeSettings fills Settings with cell, network, subtest, LBS and
 * limit values. Within it, a GNSS scenario with three GPS and three Galileo satellites is built,
 * inserted and made active before the time fields are read from it.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_8 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_8()
        {
            // The same Guid feeds both TestcaseId and the ReleaseDefinition lookup, so changing
            // one without the other would split identity from visibility.
            var id = new Guid("13CA502C-D2D2-4538-A8F6-2CC02459BC32");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-8",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription  = "A-GPS & A-GAL Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    averageRuntime: TimeSpan.FromMinutes(20),
                    runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // Two cells in total, split below into one LTE and one NR cell; the indices 0 and 1
            // used afterwards depend on this split.
            var cellScenario = configurator
            .SetupCellScenario(numberOfCells: 2);

            var cellScenarioWithCa = cellScenario.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);


            cellScenarioWithCa
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            cellScenarioWithCa
               .SetupNrCell(1)
               .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
               .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Runs only when the R&D availability check returns true; both cells then get every
            // bandwidth and low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioWithCa.SetupLteCell(0).Rnd
                .EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .Nop();
                cellScenarioWithCa.SetupNrCell(1).Rnd
                .EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .Nop();
            }

            // Four environmental conditions are enabled in the Rnd set, and All selects every one
            // of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            configurator
               .EnumLoop<GnssPositioningMethod>()
               .Filter(x=> x == GnssPositioningMethod.Standalone || x == GnssPositioningMethod.Assisted)
               .Rnd
               .All();

            // LPP is the only protocol here, and the Rnd set repeats the same filter instead of
            // calling All as the loops above do.
            configurator
               .EnumLoop<SignalingProtocolType>()
               .Filter(x => x == SignalingProtocolType.Lpp)
               .Rnd
               .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            #region LbsConformanceSettings

            // The array order, LTE first and NR second, matches cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells use PCI 0, SISO, no noise and −85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85.0).dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85.0).dBm()
                }
            };

            Settings.NetworkSettings = new NetworkSettingsContainer 
            {
                 DeploymentOption = NetworkArchitectureDeployment.Option3,
                 EpsFallBack = false
            };

            // One subtest with one 60 s time step. It must run after CellSettings is assigned.
            // Cast throws when ToArray enumerates if any cell object is not a
            // TimeStepCellSettings.
            Settings.SubTests = new[]
            {
                 new SubTestContainer()
                 {
                     TimeSteps = new[]
                     {
                         new TimeStepSettings()
                         {
                             Timeout = TimeSpan.FromSeconds(60),
                             Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                         }
                    }
                }
            };

            // This zero reference location is replaced at the end of the GNSS setup by the
            // scenario's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer 
            {
                ReferenceLocation = new LocationSpherical(latitude : new DoubleContest(0.0), longitude: new DoubleContest(0.0), altitude: new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.RrcCPlane,
                AngleFormat = PositionAngleFormat.SignedDecimal
            };

            // The explicit cast throws InvalidCastException if the copy does not implement
            // IGnssTestScenario.
            IGnssTestScenario testScenarioLbsGnss = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest8.CreateWriteableCopy();
            var allSatellitesSimulatedList = testScenarioLbsGnss.SatellitesCollection;
            // Every satellite is switched off first, so that only the six enabled below are
            // simulated.
            allSatellitesSimulatedList.DeactivateAllSatellites();

            // Each satellite gets a power and is then flagged as simulated. The three GPS vehicles
            // use −128.5 and the three Galileo vehicles −127.0.
            var spaceVehicle1_GPS= new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle1_GPS, new PowerLog(-128.5));
            allSatellitesSimulatedList[spaceVehicle1_GPS].IsSimulated = true;

            var spaceVehicle8_GPS = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle8_GPS, new PowerLog(-128.5));
            allSatellitesSimulatedList[spaceVehicle8_GPS].IsSimulated = true;

            var spaceVehicle26_GPS = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle26_GPS, new PowerLog(-128.5));
            allSatellitesSimulatedList[spaceVehicle26_GPS].IsSimulated = true;

            var spaceVehicle15_Galileo = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle15_Galileo, new PowerLog(-127.0));
            allSatellitesSimulatedList[spaceVehicle15_Galileo].IsSimulated = true;

            var spaceVehicle26_Galileo = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle26_Galileo, new PowerLog(-127.0));
            allSatellitesSimulatedList[spaceVehicle26_Galileo].IsSimulated = true;

            var spaceVehicle30_Galileo = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            allSatellitesSimulatedList.SetSatellitePower(spaceVehicle30_Galileo, new PowerLog(-127.0));
            allSatellitesSimulatedList[spaceVehicle30_Galileo].IsSimulated = true;

            // The scenario must be inserted and made active before GetActiveScenario, whose start
            // time drives the measurement time fields below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioLbsGnss);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PeriodicSingleLocation;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 s, one day. For example, a time of week
            // of 302400 s gives 302400 % 86400 = 43200 s, which is 12:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from the scenario inserted at index 0 and replaces the
            // zero location set earlier.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            // The 2 s response time requested in the LPP QoS is below the 2.5 s ResponseTimeLimit
            // checked in the limits container.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utc;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PeriodicSessionResponseOnlyNoTextExtension;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The 900 s moving-scenario duration, combined with the infinite 2 s reporting
            // interval set below, allows up to about 450 periodic reports.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(
                amount: LbsReportingAmountLpp.Infinite,
                interval: LbsReportingIntervalLpp.Seconds2);

            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // Altitude is kept between 0 and 500 m, and random locations stay within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase7_11;

            // Since UseSigmaEvaluation is true, the sigma items are evaluated as 67 % of fixes
            // within 50 m and 95 % within 100 m. Residual checks are left empty: a zero minimum
            // and null bounds.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(xSigma : XSigma.One, distanceInMeters : 50, probabilityInPercent : 67),
                    new SigmaXitem(xSigma : XSigma.One, distanceInMeters : 100, probabilityInPercent : 95),
                },
                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

            #endregion
        }
    }
}
