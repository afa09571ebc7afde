/*
 * Defines a location-based signaling test case where GPS and GLONASS positioning runs over an
 * EN-DC pair of one LTE and one FR2 NR cell, using LPP. The constructor fills the metadata.
 * ConfigureTestplanEditor declares the cell scenario and the loop dimensions a test plan may vary:
 * environmental condition, positioning method and protocol. InitializeSettings builds the cell,
 * network, subtest, GNSS scenario, measurement and limit settings, and hands the finished LBS
 * settings to LbsContainerGnssSupport as its last step.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// The testcase 3gpp 37.571-1 13.7.5
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_5 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC212_Ts37_571_13_7_5"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_5()
        {
            // A-GPS & A-GLO Moving scenario and periodic update EN-DC Fr2 CPlane
            var id = new Guid("00AFA88A-2BF5-40D8-8312-104D47B5EB39");
            // TestcaseVersion uses SemVersionStyles.Strict, so a version string that is not strict
            // SemVer makes the constructor throw. The same Guid sets both TestcaseId and the
            // visibility check through ReleaseDefinition.IsInRelease, so changing it affects both.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.7-5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// The Metadata of the testcase.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// This method defines a testplan for the given test case.
        /// </summary>
        /// <param name="configurator">The testplan editor.</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with ArgumentNullException, before any part of the test plan is
            // configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // One LTE cell and one NR cell form the EN-DC pair, which matches the total of 2
            // passed to SetupCellScenario.
            const uint cellNumberLte = 1;
            const uint cellNumberNr = 1;

            var cellSetup = configurator
                .SetupCellScenario(2)
                .SetupEnDc(cellNumberLte, cellNumberNr);

            // Index 0 is the LTE cell and index 1 the NR cell. This matches the order of
            // CellSettings in InitializeSettings, where the LTE settings come first.
            cellSetup
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Keeps only bands that are in the FR2 enumeration, and also drops NrBand.None even if
            // that set contains it.
            cellSetup
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported do both cells open up all bandwidths and low,
            // mid and high channels. Nop ends each fluent chain without changing anything.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellSetup
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                
                cellSetup
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Limits the loop to four conditions: NN, LL, LN and LH. The Rnd branch keeps all four
            // of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();         // Normal Condition (NN) and Extreme condition (LL), Loss of caches (LN) and Oscillator ageing (LH)

            // Both positioning methods stay in the loop, so a plan can cover MS-based and
            // MS-assisted runs.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();         // MS Based or MS Assisted   

            // The R&D filter repeats the same LPP-only restriction, so R&D plans cannot add other
            // protocols either.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);    // LPP
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            base.Settings.CellSettings = new ICellSettingsCommon[]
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
            // Option3 is the EN-DC non-standalone deployment, which matches the SetupEnDc call in
            // ConfigureTestplanEditor. EPS fallback is switched off.
            base.Settings.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };
            // A single subtest holds a single time step that has a 60 s timeout.
            base.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                     TimeSteps = new []
                     {
                         new TimeStepSettings()
                         {
                             // Cast is lazy, so ToArray is where each cell settings object must
                             // turn out to be a TimeStepCellSettings. If one is not, an
                             // InvalidCastException is thrown at that point.
                             Timeout = TimeSpan.FromSeconds(60),
                             Cells = base.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(), //<-- array of Cells valid for all cells
                         },
                     }
                }
            };

            // By default use the prepared location from SBAS Web.
            // Alternativly you can set here e.g: 40°44'56.4"N 74°15'11.6"W
            base.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation =
                    new LocationSpherical(
                        new DoubleContest(0),
                        new DoubleContest(0),
                        new Length(0)),
                SignalingTransport = SignalingTransportMethod.Rrc,

                // If set to MS-Based with MS-Assisted this must set to SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Hdms
            };

            // The cast to IGnssTestScenario gives access to SatellitesCollection, which the
            // satellite edits below go through.
            var gnssScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest5.CreateWriteableCopy();
            var satCollection = gnssScenario.SatellitesCollection;

            // Deactivating every satellite first means only the six satellites configured below
            // take part.
            satCollection.DeactivateAllSatellites();

            // GPS
            SpaceVehicleId vehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // Each satellite is given a power and then marked as simulated. The three GPS
            // satellites use -128.5, while the GLONASS ones below use -131.
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-128.5));
            satCollection[vehicleId].IsSimulated = true;

            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-128.5));
            satCollection[vehicleId].IsSimulated = true;

            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-128.5));
            satCollection[vehicleId].IsSimulated = true;

            // GLONASS
            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
            // GLONASS satellites run at a lower power, -131, than the GPS ones.
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-131));
            satCollection[vehicleId].IsSimulated = true;

            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-131));
            satCollection[vehicleId].IsSimulated = true;

            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollection.SetSatellitePower(vehicleId, new PowerLog(-131));
            satCollection[vehicleId].IsSimulated = true;

            // Insert the scenario to the beginning of the list
            var lbsGnssScenarios = base.Settings.LbsSettings.GnssSettings;
            // The edited scenario goes to position 0 of the GNSS scenario list. The scenario
            // selected by ActiveScenario then supplies the nominal start time used for the
            // measurement timing below.
            lbsGnssScenarios.InsertTestScenario(0, gnssScenario);
            lbsGnssScenarios.ActiveScenario = 1;
            var activeScenario = lbsGnssScenarios.GetActiveScenario();

            // Activate GNSS Testing
            lbsGnssScenarios.TestEnable = true;
            // Test type is set to Unassisted even though TimeAssistanceType later in this method
            // is ToDAssisted.
            lbsGnssScenarios.TestType = GnssTestType.Unassisted;

            // Provide the parameter to setup the AGNSS assistance data provided by sbasweb
            base.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s, the number of seconds in a day.
            // For example, a time of week of 200000 s gives 200000 - 2 × 86400 = 27200 s, which is
            // 07:33:20.
            base.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            base.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Replaces the zero placeholder location set above with the default reference position
            // of the scenario at index 0, which is the one inserted earlier.
            base.Settings.LbsSettings.ReferenceLocation = base.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            
            // Time-of-day assistance may be off by up to 1.8 s, and a jump of 120 s is configured.
            base.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            base.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            base.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13; // Choose sigma correspondent to Horizontal Accuracy 51.3m.
            // The requested response time is 2 s, while the response-time limit set in
            // LbsLimitsContainer below is 2.5 s.
            base.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            base.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToDAssisted;
            base.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Random;
            base.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // A 900 s moving-scenario measurement with reports every 2 s gives up to 450 periodic
            // reports. Each fix response may take up to 240 s before it times out.
            base.Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900); // 15 Mins
            base.Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240); // Time Out
            // An infinite reporting amount makes reports periodic, so the reporting stops only
            // when the measurement duration ends.
            base.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
            
            // Random positions lie between 0 and 500 m above sea level and within 3000 m of the
            // reference position.
            base.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            base.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            base.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            // Selects the 3GPP test case variant that the GNSS settings apply for this scenario.
            base.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TS37_171_Sub7_5_3_1_1___7_1_4_2_1;

            // Specifying LBS Limit for Maximum Response Time, Maximum Time to First Fix and KpiLimit with Sigma
            base.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Set proprietary Gps and Glonass scenario(s) and reference location
            LbsContainerGnssSupport.InitializeDefaultContianer(base.Settings.LbsSettings);
        }
    }
}
