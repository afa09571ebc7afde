/*
 * Builds one signalling test case: its catalogue metadata, the choices a test plan may offer, and
 * the settings for a moving GNSS run over one LTE cell and one NR cell. The constructor fills
 * Metadata once. ConfigureTestplanEditor narrows the cell scenario, bands, environmental
 * conditions, positioning methods and protocol. InitializeSettings writes cells, network,
 * sub-tests, GNSS scenario, measurement values and limits into the shared Settings container.
 * Inside it, CellSettings must be assigned before SubTests, because each time step casts that
 * array, and the final call refreshes the container's lists after every value is set.
 */
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Signalling test of the 3GPP TS 37.571-1 TC(13.7-4). It is executed with 2 carrier aggregation and a periodic update(= moving scenario)
    /// A-GPS & Modernized Gps Moving scenario and periodic update EN-DC Fr2 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_7_4 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_7_4()
        {
            // The same Guid serves as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so the identity and the visibility check always refer
            // to one test case.
            Guid testcaseGuid = new Guid("CE1DF9A4-2902-4684-95D2-AD3E012C13FE");

            // TestcaseVersion is parsed with the Strict style, so a build version string that is
            // not strict semantic versioning makes Parse throw and the constructor fails.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-4",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc cref="LbsGnssSignalingTestcaseBase.Metadata" />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc cref="LbsGnssSignalingTestcaseBase.ConfigureTestplanEditor" />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with the parameter name rather than a NullReferenceException on the
            // first configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The scenario holds two cells: index 0 is set up as the LTE cell and index 1 as the
            // NR cell. This is the same order as the CellSettings array built in
            // InitializeSettings.
            var cellScenario2 = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            cellScenario2.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only bands listed in EnumValuesFr2 remain selectable, and NrBand.None is excluded
            // explicitly even if that list contains it.
            cellScenario2.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);
            // The extra options are added only when the provider reports availability for this
            // test case. They enable all bandwidths and low, mid and high channel types on both
            // cells, so a normal plan keeps the narrower defaults.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario2.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario2.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions remain: Nn, Ll, Ln and Lh. Every other enum value is
            // filtered out.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Ms and Ma are the only positioning methods offered. This matches the
            // GnssPositioningMethod filter and the MsValidation test type set in
            // InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ms || x == GnssPositioningMethod.Ma)
                .Rnd.All();

            // Lpp is kept by both the normal filter and the Rnd filter, so no plan can pick
            // another signalling protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc cref="LbsTestcaseBase.InitializeSettings" />
        protected override void InitializeSettings()
        {
            // Both cells use physical cell id 0, single-antenna links in each direction, no noise
            // and -85 dBm downlink power, so they differ only in radio access technology.
            LbsConformanceContainer lbsconforminceContainer = Settings;
            lbsconforminceContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings(){
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings(){
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
            };

            // Deployment Option3 is paired with EpsFallBack turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            LbsConformanceContainer lbsconformanceContainer = Settings;
            // This creates one sub-test with one 60-second time step whose cells come from
            // CellSettings. Cast throws InvalidCastException if any cell object is not a
            // TimeStepCellSettings, and it fails on null if this runs before CellSettings is
            // assigned.
            lbsconformanceContainer.SubTests = new[] {
                new SubTestContainer { TimeSteps = new [] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = lbsconformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray() }, } },
                };

            // The zero reference location is only an initial value. It is replaced later by the
            // default reference position of scenario index 0.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.V0, // For OTA or Loopback measurement. Value doesn't matter for AMF-less measurements.
                AngleFormat = PositionAngleFormat.DecimalDegrees, // For consistent and reliable results
            };

            // All satellite changes below are made on the object returned by CreateWriteableCopy,
            // and that object is then inserted into the GNSS settings.
            var movingScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest4.CreateWriteableCopy();

            var satelliteCollection = movingScenario.SatellitesCollection;
            // Every satellite is switched off first. Exactly six GPS vehicles (1, 7, 8, 17, 27 and
            // 28) are then given -128.5 power and marked as simulated, so no other satellite takes
            // part.
            satelliteCollection.DeactivateAllSatellites();
            var s01gps = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection.SetSatellitePower(s01gps, new PowerLog(-128.5));
            satelliteCollection[s01gps].IsSimulated = true;
            var s07gps = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satelliteCollection.SetSatellitePower(s07gps, new PowerLog(-128.5));
            satelliteCollection[s07gps].IsSimulated = true;
            var s08gps = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection.SetSatellitePower(s08gps, new PowerLog(-128.5));
            satelliteCollection[s08gps].IsSimulated = true;
            var s17gps = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteCollection.SetSatellitePower(s17gps, new PowerLog(-128.5));
            satelliteCollection[s17gps].IsSimulated = true;
            var s27gps = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satelliteCollection.SetSatellitePower(s27gps, new PowerLog(-128.5));
            satelliteCollection[s27gps].IsSimulated = true;
            var s28gps = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteCollection.SetSatellitePower(s28gps, new PowerLog(-128.5));
            satelliteCollection[s28gps].IsSimulated = true;

            var gnssSettings = Settings.LbsSettings.GnssSettings;
            // The moving scenario goes in at index 0. GetActiveScenario then returns whichever
            // entry ActiveScenario selects, and that entry supplies the start time used below.
            gnssSettings.InsertTestScenario(0, movingScenario);
            gnssSettings.ActiveScenario = 1;

            var gnssTestScenario = gnssSettings.GetActiveScenario();

            gnssSettings.TestEnable = true;
            gnssSettings.TestType = GnssTestType.MsValidation;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s into the
            // week gives 200000 - 2×86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            Settings.LbsSettings.ReferenceLocation = gnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CellularNetwork;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EachTestSubCase;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving scenario is measured for 900 s. With infinite reporting every 2 seconds
            // (set below), that allows about 900 / 2 = 450 periodic reports.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC6_13_7;

            // L1 and L5 go into the shared list, and that same list object becomes the value for
            // Gps in the dictionary. Any later change to the list therefore also shows up under
            // the Gps entry.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // The limits allow a 2.5 s response time and 51.3 m horizontal accuracy, and they
            // carry two sigma entries for horizontal accuracy. This is the last settings block
            // before the container's internal lists are refreshed, so any new setting belongs
            // above that final call.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                    {
                        new SigmaXitem(XSigma.SigmaAtmostX, 50, 67),
                        new SigmaXitem(XSigma.SigmaAtmostX, 100, 95)
                    },
                NumberOfIterations = 0
            };

            //Update internal lists in order to be able to use shortcuts
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
