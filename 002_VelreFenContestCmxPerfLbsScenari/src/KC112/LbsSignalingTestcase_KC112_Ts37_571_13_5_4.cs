using VelreFen.Contest.CommonTypes;
using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_4 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_4()
        {
            // This GUID is both the test case ID and the key for the release check, so changing it
            // changes the test case's identity and can hide it from the release.
            var guid = new Guid("C14FD3D0-68E4-4A87-BA81-2A3DD77C17A8");

            // The version comes from the build's semantic version string and is parsed in relaxed
            // mode, so every test case built together shares one version.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Multi Path EN-DC Fr1 CPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                // Fail early so that a missing configurator does not turn into a null dereference
                // deep inside the fluent setup calls.
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Two cells are set up as one EN-DC pair: the LTE cell at index 0 and the NR cell at
            // index 1. This order must match the order of Settings.CellSettings in
            // InitializeSettings.
            var setupEnDc = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth options per band from the provider, with no band
            // filter.
            setupEnDc
                .SetupLteCell(0)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR1 bands are offered for the NR cell. NrBand.None is excluded explicitly, in
            // case the FR1 list contains it.
            setupEnDc
                .SetupNrCell(1)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None)
                ;

            // The R&D build only adds more bandwidths and low, mid and high channels on top of the
            // base setup above. Without R&D availability, the provider defaults are all that is
            // offered.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Enable all bandwidths with low, middle and high channels.
                setupEnDc
                    .SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                // The NR cell gets the same R&D widening as the LTE cell, so both cells of the
                // pair offer matching options.
                setupEnDc
                    .SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions can be selected: Nn, Ll, Ln and Lh. In R&D mode
            // all four are offered.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only the Network and UeBased positioning methods are allowed. Any other method is
            // removed from the loop.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Network || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // LTE is the only signaling protocol in both the normal and the R&D filter, so the LPP
            // messages travel over the LTE leg of the EN-DC connection.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LTE)
                .Rnd.Filter(x => x == SignalingProtocolType.LTE);
        }

        // ----------------------------------------------
        // Testcase initialization part
        // ----------------------------------------------

        protected override void InitializeSettings()
        {
            // Everything below writes into this one settings object. The default loader at the end
            // runs only after all values are set.
            var settings = this.Settings;

            // LTE comes first and NR second, which matches cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells run SISO without noise at -85 dBm, so radio
            // conditions do not limit the positioning result.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The same physical cell ID 0 is used for both cells because they are on
                    // different RATs.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };
            // Option3 is EN-DC with an LTE anchor, which matches the LTE cell at index 0 and the
            // NR cell at index 1. EPS fallback is off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is one sub-test with one time step. The 60 s timeout covers the 20 s response
            // time requested from the UE.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step reuses the cell array. Each element must be castable to
                    // TimeStepCellSettings, otherwise Cast throws InvalidCastException at runtime.
                    TimeSteps = new[]
                    {
                      new TimeStepSettings  { Timeout = TimeSpan.FromSeconds(60), Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(), },
                     },
                },
            };

            // The zero reference location is only a placeholder. It is replaced further down by
            // the reference position of the scenario at index 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Nas,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Test Case Group 2: Multi-path - EPS (5-1-2.1) for TC 7.x, UE-based and UE-assisted:
            var tc2Group2 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4
                .CreateWriteableCopy();
            // This is the scenario's own satellite collection, so every change below applies to
            // tc2Group2 before it is inserted.
            var multiPathsSatellitesC5Tc2 = tc2Group2.SatellitesCollection;

            // All  Satellites need to set DeactivateAllSatellites otherwise need to check other satellite is set under any MP configuration.
            multiPathsSatellitesC5Tc2.DeactivateAllSatellites();

            // Satellite Ids to be set
            // (G01,G11,G17,G19,G23,G28)
            // Active for benediction: (G01,G11,G17,G19,G23,G28))
            // MP: Power / Shift
            // -134.7 / -0.1Hz
            //
            // Satellite1(G01) signal is setup for benediction.
            var spaceVehicleId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Deactivation came first. Only the satellites set up here are active in this
            // scenario, each at -128.5.
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId1, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId1].IsSimulated = true;

            // Satellite3(G11) signal is setup for benediction.
            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId2, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId2].IsSimulated = true;

            // Satellite8(G17) signal with -134.7dB and -0.1Hz doppler Shift is setup for benediction as well as Multipath.
            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId3, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId3].IsSimulated = true;
            // On the multipath satellites, the extra path is 6.2 dB weaker than the direct signal
            // (-134.7 vs -128.5), shifted by 0.5 in time and by -0.1 Hz in Doppler.
            multiPathsSatellitesC5Tc2[spaceVehicleId3].MultipathEnabled = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId3].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc2[spaceVehicleId3].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc2[spaceVehicleId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite13(G19) setup as benediction and multipath with -134.7dB and -0.1 Hz
            var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId4, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId4].IsSimulated = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId4].MultipathEnabled = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId4].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc2[spaceVehicleId4].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc2[spaceVehicleId4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite 16(G23) setup as benediction and multipath with -134.7dB and -0.1 Hz
            var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Gps, 23);
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId5, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId5].IsSimulated = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId5].MultipathEnabled = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId5].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc2[spaceVehicleId5].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc2[spaceVehicleId5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite17(G28) signal with -134.7dB and -0.1Hz doppler Shift is setup for benediction as well as Multipath.
            var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            multiPathsSatellitesC5Tc2.SetSatellitePower(spaceVehicleId6, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc2[spaceVehicleId6].IsSimulated = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId6].MultipathEnabled = true;
            multiPathsSatellitesC5Tc2[spaceVehicleId6].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc2[spaceVehicleId6].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc2[spaceVehicleId6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Insert into main LBS setting at 1st position
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, tc2Group2);

            // Test Case Group 2: Multi-path - EPS (5-1-2.1) for TC 7.x, UE-based and UE-assisted:
            // Insert into LBS setting at 2nd position
            var tc2Group3 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4
                .CreateWriteableCopy();
            // The second scenario gets its own deactivation, because it is a separate writeable
            // copy with its own satellite collection.
            var multiPathsSatellitesC5Tc3 = tc2Group3.SatellitesCollection;

            // all  Satellites need to be  set as DeactivateAllSatellites otherwise need to check other satellite is set under any MP configuration.
            multiPathsSatellitesC5Tc3.DeactivateAllSatellites();

            // Satellite Ids to send signal
            // (G1,G7,G8,G17,G27,G28)

            // Satellite1(G01) signal is setup for benediction.
            var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // This uses the same direct power and the same multipath values as the first scenario,
            // but a different set of satellites: G01, G07, G08, G17, G27 and G28.
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId7, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId7].IsSimulated = true;

            // Satellite7(G07) signal is setup for benediction.
            var spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 7);
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId8, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId8].IsSimulated = true;

            // Satellite11(G08) signal is setup for benediction and MP enabled, MP Origin M.Path1.
            var spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Gps, 8);
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId9, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId9].IsSimulated = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId9].MultipathEnabled = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId9].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc3[spaceVehicleId9].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc3[spaceVehicleId9].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite14(G17) is setup for benediction and MP enabled, MP Origin M.Path1.
            var spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Gps, 17);
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId10, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId10].IsSimulated = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId10].MultipathEnabled = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId10].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc3[spaceVehicleId10].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc3[spaceVehicleId10].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite28(G27) signal with -134.7dB and -0.1Hz doppler Shift is setup for benediction as well as Multipath.
            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 27);
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId11, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId11].IsSimulated = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId11].MultipathEnabled = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId11].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc3[spaceVehicleId11].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc3[spaceVehicleId11].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Satellite17(G28) signal with -134.7dB and -0.1Hz doppler Shift is setup for benediction as well as Multipath.
            var spaceVehicleId12 = new SpaceVehicleId(GnssStandard.Gps, 28);
            multiPathsSatellitesC5Tc3.SetSatellitePower(spaceVehicleId12, new PowerLog(-128.5));
            multiPathsSatellitesC5Tc3[spaceVehicleId12].IsSimulated = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId12].MultipathEnabled = true;
            multiPathsSatellitesC5Tc3[spaceVehicleId12].MultipathPower = new PowerLog(-134.7);
            multiPathsSatellitesC5Tc3[spaceVehicleId12].MultipathTimeShift = 0.5;
            multiPathsSatellitesC5Tc3[spaceVehicleId12].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Insert into main LBS setting at 2nd position
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, tc2Group3);

            // Configure second test case
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This reads the scenario at index 1, which is tc2Group3, because ActiveScenario was
            // just set to 1. The inserts at 0 and 1 above therefore fix which scenario runs.
            var testScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Activate obtaining GNSS measurements.
            settings.LbsSettings.GnssSettings.TestEnable = true;

            // Defines type of GNSS test setup (emulation or recording)
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Generate;

            // Must be set, otherwise not defined
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;

            // Fine Time: = GPS Time Of Week  [s] modulo 24 *60*60 s gives the time of day of the test scenario start.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            // A scenario start of 0 lines the tester's system time up with the scenario's nominal
            // start time set above.
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Refer to the TS37.571-1, Chapter 7.2.1. SV constellation depends on the center of the 1 kmx1km box that is used for the Monte-Carlo position searching. The "Expected Reference location"  shall be used to get the correct SV constellation.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day assistance may be off by at most 1.8 s, and the tester applies a 120
            // s time jump.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS requests 19 for horizontal accuracy and 20 s for response time. The pass
            // limits further down are set apart from these values.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Undefined;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendEternalResetMsg;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation as defined in 5-1-1 GNSS Specs V1.4.0. (3GPP TS37.571 V14.1.0, Chapter 6.5) is not used.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The random test positions are limited to 0 to 500 m altitude and to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();   // TS37.571-1
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // 3GPP: TS 37.571-1 Ch. 4.2 and Ch. 4.5
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MultiPath;

            // GPS is linked to L1 and L5. The dictionary holds this same list object, so anything
            // added to the list later also appears under GPS.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);

            // General Settings - Set to true in case of L5(GPS L5) test
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;

            // Power Offset to the pre-set SV power
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // The pass limits are a response time of 20.3 s (the 20 s QoS plus 0.3 s) and a
            // horizontal error of 101.3 m.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),

                // no positioning assistance data
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                // from 4.11.2 of TS 37.571-1
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new (XSigma.SigmaX, 50.0, 67),
                    new (XSigma.SigmaX, 100, 95),
                },

                NumberOfIterations = 0 /* do not set it to NULL  NULL we doesn't check 67% and 95 % accurate boundaries.*/
            };

            // Load default settings for conformance and RegressionTests
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
