/*
 * Defines one test case for a moving GNSS positioning scenario on an LTE plus NR dual-connectivity
 * cell setup, with periodic location reporting. The constructor fills Metadata.
 * ConfigureTestplanEditor shapes the cell and band choices and the enumerated test loops offered
 * to the test plan editor. InitializeSettings fills the shared Settings object in a fixed order:
 * cells, network, one sub-test, LBS settings, a copied GNSS scenario with its own satellites,
 * measurement parameters and limits, then a final defaults call. Later steps read values that
 * earlier steps wrote, so the order inside InitializeSettings matters.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

using IGnssTestScenario = VelreFen.Contest.Technologies.Lbs.IGnssTestScenario;
using GnssTestScenario = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <inheritdoc /> 
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_12 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_12()
        {
            // The id is kept in a local so that the same Guid is used both as TestcaseId and for
            // the ReleaseDefinition visibility lookup below.
            var testcaseId = new Guid("C5C37EE4-3B8B-4F41-9481-52814576538D");
            // TestcaseVersion is parsed from the build's GitVersionInformation with the strict
            // style, so a version string that is not strict semantic versioning makes the
            // constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = @"13.7-12",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Moving scenario and periodic update EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc /> 
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc /> 
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Without this guard the first SetupCellScenario call would fail on the null
            // configurator with a less specific exception.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // configure cell scenario
            var cellScenario = configurator.SetupCellScenario(numberOfCells: 2)
                                .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);
            // Cell index 0 is set up as the LTE cell and index 1 as the NR cell, which matches the
            // order of the CellSettings array built in InitializeSettings.
            cellScenario.SetupLteCell(0)
                                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band filter keeps only bands listed in NrBandExtensions.EnumValuesFr1 and
            // also drops NrBand.None.
            cellScenario.SetupNrCell(1)
                                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D options are added only when the provider reports R&D availability. They
            // enable all bandwidths and low, mid and high channel types on both cells, and Nop
            // ends each fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // R&D : LTE PCell and NR PCell
                cellScenario.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                cellScenario.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // configure test loops
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // reduce the executed test loops if you need specific ones e.g. for R&D
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AgnssMsAssisted || x == GnssPositioningMethod.Autonomous).Rnd.All();
            // Unlike the other loops, which open every filtered value to R&D through Rnd.All, the
            // protocol loop is limited to Lpp in both the normal and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc /> 
        protected override void InitializeSettings()
        {
            // The array holds the LTE cell first and the NR cell second, the same order as the
            // indices used in ConfigureTestplanEditor. Both cells use physical cell id 0, SISO in
            // both directions, no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };
            // Option3 is the EN-DC deployment set up in the test plan editor, and EPS fallback is
            // switched off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            { 
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // A single sub-test with a single time step is defined here. This must come after
            // CellSettings is assigned, because the time step reads that array.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException when ToArray runs if a cell
                            // settings object is not also a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero reference location set here does not last, because it is overwritten
            // further down with the scenario's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // Setup GNSS satellites
            var defaultScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest12).CreateWriteableCopy();
            // Only the copy made by CreateWriteableCopy is edited. Deactivating every satellite
            // first means that only the six satellites enabled below remain active.
            var satCollection = defaultScenario.SatellitesCollection;

            // Deactivate all satellites as a preparation for own configuration
            satCollection.DeactivateAllSatellites();
            
            // configure own set of visible satellites 
            var satGps01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each satellite gets the same two steps, a power level and then IsSimulated. The set
            // is two GPS, two Galileo and two GLONASS vehicles, and each system uses one shared
            // power value.
            satCollection.SetSatellitePower(satGps01, power: new PowerLog(-128.5));
            satCollection[satGps01].IsSimulated = true;

            var satGps08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection.SetSatellitePower(satGps08, power: new PowerLog(-128.5));
            satCollection[satGps08].IsSimulated = true;

            var satGalileo15 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satCollection.SetSatellitePower(satGalileo15, power: new PowerLog(-127));
            satCollection[satGalileo15].IsSimulated = true;

            var satGalileo30 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satCollection.SetSatellitePower(satGalileo30, power: new PowerLog(-127));
            satCollection[satGalileo30].IsSimulated = true;

            var satGlonass10 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection.SetSatellitePower(satGlonass10, power: new PowerLog(-131));
            satCollection[satGlonass10].IsSimulated = true;

            var satGlonass20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(satGlonass20, power: new PowerLog(-131));
            satCollection[satGlonass20].IsSimulated = true;

            // The edited copy is inserted at index 0 of the GNSS settings, and the scenario
            // returned by GetActiveScenario is then read for its nominal start time.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, defaultScenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Activate GNSS simulation
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            // With TestEnable set, GNSS simulation is switched on, and the test type is set to
            // automatic.
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Autotest;

            // Setup time and position
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time within the day. For
            // example, a time of week of 200000 s gives 200000 - 2 × 86400 = 27200 s, which is
            // 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location is taken from the scenario at index 0, which is the copy
            // inserted above, and replaces the zero location set earlier.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // 3GPP UE xACT "a-GPS A-GAL A-GLO Moving scenario 900 s + 30 s movement at max. velocity - a-GNSS only from common access (A2.13.7-12)"
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            // The 2 s response time requested in the LPP QoS element is lower than the 2.5 s
            // ResponseTimeLimit that is checked later.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AttachTimeAssistanceRequested;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendIfAssistanceRequestedAfterTimeResetOtherwiseEvery4Hours;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving measurement runs for 900 s, while a single fix response may take up to
            // 240 s before it times out.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            // An infinite reporting amount combined with a 2-second interval asks the UE for
            // periodic reports for as long as the measurement runs.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration =
                            new LbsReportingConfiguration(
                                amount: LbsReportingAmountLpp.Infinite,
                                interval: LbsReportingIntervalLpp.Seconds2);
            // Altitudes are kept between 0 m and 500 m above sea level, and random locations may
            // lie up to 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case6;

            // Setup GNSS limits
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.OneSigma, 50.0, 67.0),
                    new SigmaXitem(XSigma.OneSigma, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // This call runs last so that it gets the fully filled LbsSettings. The limits
            // container assigned just above leaves both residual bounds null and sets
            // MinimumNumberOfResiduals and NumberOfIterations to 0. Its two sigma entries both use
            // OneSigma.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
