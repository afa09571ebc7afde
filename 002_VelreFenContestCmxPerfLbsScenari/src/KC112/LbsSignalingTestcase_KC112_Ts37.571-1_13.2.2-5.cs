/*
 * Defines one GNSS location test case that runs over an EN-DC link with one LTE cell and one FR1
 * NR cell, using control-plane LPP signaling. The constructor only fills in metadata.
 * ConfigureTestplanEditor restricts which cells, bands, environmental conditions, positioning
 * methods and protocols the test plan editor offers. InitializeSettings writes into the Settings
 * container in a fixed order: cells, network, subtests, LBS settings, two edited GNSS scenarios,
 * measurement options and pass limits. It ends by handing the LBS settings to the shared default
 * initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CmxPerf.Lbs.Scenario;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using ConformanceContainer = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.LbsConformanceContainer;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using TimeStepSettings = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.TimeStepSettings;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112

{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_2_5 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata. The same Guid is used both as the test case id and as the key for
        /// the release visibility lookup.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_2_5()
        {
            var testCaseId = new Guid("1587AF67-F732-4E36-822C-E3036EAF7B7B");

            // SemVersion.Parse with Strict style throws if GitVersionInformation.SemVer is not a
            // strict semantic version, so a bad build version fails construction.
            Metadata = new VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.TestMetadata()
            {
                TestcaseNumber = "13.2.2-5",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity Fine time assistance EN-DC Fr1 CPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails.RuntimeInfo(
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

            // A null configurator is rejected before any setup call is made on it.
            if (configurator == null) { throw new System.ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}"); }

            // Sets up a two-cell scenario as EN-DC with one LTE and one NR cell. The LTE cell is
            // index 0 and the NR cell is index 1, and both settings arrays below follow that
            // order.
            var elteSetup = configurator.
                SetupCellScenario(2).
                SetupEnDc(1, 1);
            elteSetup.SetupLteCell(0)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only the bands listed in EnumValuesFr1 and also drops NrBand.None, so the
            // editor never offers an FR2 band or an empty band.
            elteSetup.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x!=NrBand.None);


            // The extra R&D choices, meaning all bandwidths and low, mid and high channels, are
            // added only when the availability check returns true. Otherwise just the per-band
            // bandwidth providers above apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                elteSetup.SetupLteCell(0)
                     .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                elteSetup.SetupNrCell(1)
                    .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

            }

            // Only four environmental conditions are offered, and the R&D mode enables all four.
            configurator.EnumLoop<EnvironmentalCondition>()
                                .Filter(x => x == EnvironmentalCondition.Nn ||
                                            x == EnvironmentalCondition.Ll ||
                                            x == EnvironmentalCondition.Ln ||
                                            x == EnvironmentalCondition.Lh)
                                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                                .Filter(x => x == GnssPositioningMethod.StandAloneDl ||
                                             x == GnssPositioningMethod.SsDl)
                                 .Rnd.All();


            // LPP is the only protocol allowed, both normally and in R&D mode.
            configurator.EnumLoop<SignalingProtocolType>()
                                .Filter(x => x == SignalingProtocolType.Lpp)
                                .Rnd.Filter(x => x== SignalingProtocolType.Lpp);

        }

        /// <summary>
        /// Every later step reads from or writes to the same container, so steps that use
        /// CellSettings or GnssSettings must stay after the steps that fill them.
        /// </summary>
        protected override void InitializeSettings()
        {

                        ConformanceContainer setting = Settings;

            // The order is LTE cell first, then NR cell, matching the cell indexes set in the
            // editor. Both cells use SISO, have noise turned off and transmit at -85 dBm.
            setting.CellSettings = new ICellSettingsCommon[]
           {
                new LteCellSettings()
                {
                    // No noise & increased signal means zero C/N0 degradation
                    PhysicalCellId = 0,   // Had to modify so that master cell id is primary cell is phy cell id 0 as on paper (differs from the 5 initial values in NS 5G LTE).
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
                new NrCellSettings()
                {
                    // No noise & increased signal means zero C/N0 degradation
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
           };

            // Option3 is the EN-DC deployment, with the LTE cell as the anchor. EPS fallback is
            // turned off.
            setting.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Uses a single subtest with a single time step.
            setting.SubTests = new SubTestContainer[]{
                new SubTestContainer()
                {
                    TimeSteps = new TimeStepSettings[]{
                                    new TimeStepSettings()
                                    {
                                        // Cast is run through ToArray here, so it throws
                                        // InvalidCastException at once if either cell settings
                                        // object cannot be cast to TimeStepCellSettings.
                                        Timeout = TimeSpan.FromSeconds(60),  // Updated as per TC section 13.5&13.6, Mapping table & Timeout info (Pending for Update from 3GPP)=60.
                                        Cells = setting.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                    }
                    },
                },
            };

            // The zero reference location is only a starting value. It is replaced further down by
            // scenario 0's default reference position.
            setting.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // Edits the object returned by CreateWriteableCopy. Every satellite is turned off
            // first, so only the six listed below end up active.
            var defaultScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satCollection = defaultScenario.SatellitesCollection;

            satCollection.DeactivateAllSatellites();

            // Each satellite is given -146 power and is then marked as simulated: three GPS and
            // three GLONASS.
            var svId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection.SetSatellitePower(svId, new PowerLog(-146));
            satCollection[svId].IsSimulated = true;


            // This first edited scenario is stored at index 0.
            setting.LbsSettings.GnssSettings.InsertTestScenario(0, defaultScenario);

            // The second scenario is prepared the same way, with a different set of three GPS and
            // three GLONASS satellites, all at -146.
            var defaultSubclause7Subtest5Scenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satCollection2 = defaultSubclause7Subtest5Scenario.SatellitesCollection;

            satCollection2.DeactivateAllSatellites();

            svId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;

            svId = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satCollection2.SetSatellitePower(svId, new PowerLog(-146));
            satCollection2[svId].IsSimulated = true;


            setting.LbsSettings.GnssSettings.InsertTestScenario(1, defaultSubclause7Subtest5Scenario);

            // Index 1 makes the second scenario the active one. GetActiveScenario is called after
            // this assignment so that its start time feeds the measurement settings below.
            setting.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = setting.LbsSettings.GnssSettings.GetActiveScenario();

            setting.LbsSettings.GnssSettings.TestEnable = true;
            setting.LbsSettings.GnssSettings.TestType = GnssTestType.TimeToFirstFix;
            setting.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within the day. For example, 90000 s % 86400
            // gives 3600 s, which is a time of day of 01:00:00.
            setting.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600d));
            setting.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0's default position, even though
            // scenario 1 is active.
            setting.LbsSettings.ReferenceLocation = setting.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

           // Sets the 1800 ms maximum offset and the 120 s time jump used for the time-of-day
           // settings.
           setting.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
           setting.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);


            // Sets the LPP QoS values sent to the device: horizontal accuracy 19 and a 20 s
            // response time. Time assistance is given as a time error, and no ETC reset is sent.
            setting.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            setting.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            setting.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeError;
            setting.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.No;

            // Requests a single-shot report and turns sigma evaluation off.
            setting.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            setting.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            setting.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            setting.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            setting.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            setting.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraRf0settings7_5_2_conformance_fine_time_assistance;


            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residuals
            // are not checked: there is a minimum count of 0 and no bounds. The list holds two
            // percentile sigma entries, and the iteration count is 0.
            setting.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // "20” “2.3” to compensate for Rx antenna delay.
                HorizontalAccuracy = Length.FromMeters(101.3) , //“50” “1.3” to compensate for Rx antenna delay.
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Percentile,50,67),
                    new SigmaXitem(XSigma.Percentile,100,95),
                },
                NumberOfIterations= 0
            };

            // Runs last, after every LbsSettings field above has been set, and passes those
            // settings to the shared default container initializer.
            PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(setting.LbsSettings);
        }

    }
}
