/*
 * Defines one GNSS positioning signaling testcase for a single FR1 NR cell, which fills the
 * settings the base class consumes. The constructor publishes the testcase metadata.
 * ConfigureTestplanEditor limits which bands, bandwidths, environmental conditions, positioning
 * methods and protocol types the test plan editor offers. InitializeSettings builds the cell,
 * network, sub-test, LBS, GNSS and limit settings in a fixed order. It creates two multipath
 * satellite scenarios from predefined templates, makes the second one active and derives the
 * measurement start time from it.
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
using TS37571Specification = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_10_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_10_B_UPL()
        {
            // The same Guid is used as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so visibility follows the release definition's entry
            // for this id.
            var testcaseId = new Guid("FBADDD84-95F9-4E8F-B051-67BE9A75DF3F");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-10_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Multi-Path SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = TS37571Specification.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with ArgumentNullException instead of a NullReferenceException on the
            // first fluent call below.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The cell scenario configurator is kept in a local because two independent chains
            // below both set up NR cell 0 on it.
            var cellConfigurator = configurator
                .SetupCellScenario(1);
            cellConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The R&D extension runs only when R&D products are available for the testcase. It
            // widens cell 0 to all bandwidths and low, mid and high channels, on top of the normal
            // per-band bandwidths set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions are offered, and the R&D view allows all of them.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Lh || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Nn)
                .Rnd.All();
            // Both MS-assisted and MS-based positioning are offered, so the test plan can loop
            // over the two methods.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => (x == GnssPositioningMethod.MSAssisted) || (x == GnssPositioningMethod.MSBased))
                .Rnd.All();
            // LTE and WCDMA are the only protocol types, and the R&D view applies the same
            // two-value filter instead of All().
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => (x == SignalingProtocolType.Lte) || (x == SignalingProtocolType.Wcdma))
                .Rnd
                .Filter(x => (x == SignalingProtocolType.Lte) || (x == SignalingProtocolType.Wcdma));
        }

        protected override void InitializeSettings()
        {
            // The assignments below must keep their order. SubTests reads CellSettings, the
            // measurement times read the active GNSS scenario, and the default container
            // initialization runs last.
            var lbsSettings = Settings;

            lbsSettings.CellSettings = new ICellSettingsCommon[]
            {
                new PropertyContainer.NrCellSettings
                {
                    // One SISO cell with physical cell id 0, noise disabled and a -85 dBm downlink
                    // power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Standalone deployment (Option 2) without EPS fallback matches the SA NR cell
            // configured above.
            lbsSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            lbsSettings.SubTests = new PropertyContainer.SubTestContainer[]
            {
                new PropertyContainer.SubTestContainer
                {
                    // There is one sub-test with a single time step that has a 60 second timeout.
                    TimeSteps = new[]
                    {
                        new PropertyContainer.TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60D),
                            Cells = lbsSettings.CellSettings.Cast<PropertyContainer.TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is a placeholder. It is replaced further down by the
            // default reference position of GNSS scenario 0.
            lbsSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UICC,
                AngleFormat = PositionAngleFormat.Degrees
            };

            // All satellite edits below go to the object returned by CreateWriteableCopy, not to
            // the static template it was created from.
            var gpsMl5 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var satelliteCollection1 = gpsMl5.SatellitesCollection;
            // Satellites are deactivated before the per-vehicle setup, so the scenario starts from
            // none active. Three GPS and three BeiDou vehicles are then configured.
            satelliteCollection1.DeactivateAllSatellites();
            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 has a direct signal at -128.5 with no multipath. GPS 28 and 32 add a
            // multipath component at -134.7, which is 6.2 below their direct power, with a 0.5
            // time shift and -0.1 Hz Doppler.
            satelliteCollection1.SetSatellitePower(gps20, new PowerLog(-128.5));
            satelliteCollection1[gps20].IsSimulated = true;
            var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection1.SetSatellitePower(gps28, new PowerLog(-128.5));
            satelliteCollection1[gps28].IsSimulated = true;
            satelliteCollection1[gps28].MultipathEnabled = true;
            satelliteCollection1[gps28].MultipathPower = new PowerLog(-134.7);
            satelliteCollection1[gps28].MultipathTimeShift = 0.5;
            satelliteCollection1[gps28].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var gps32 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection1.SetSatellitePower(gps32, new PowerLog(-128.5));
            satelliteCollection1[gps32].IsSimulated = true;
            satelliteCollection1[gps32].MultipathEnabled = true;
            satelliteCollection1[gps32].MultipathPower = new PowerLog(-134.7);
            satelliteCollection1[gps32].MultipathTimeShift = 0.5;
            satelliteCollection1[gps32].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var bds01 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // BeiDou 1 runs 0.5 stronger than the GPS vehicles and has no multipath. BeiDou 7 and
            // 21 run at -133.0 with multipath at -137.7, which is 4.7 below.
            satelliteCollection1.SetSatellitePower(bds01, new PowerLog(-128.0));
            satelliteCollection1[bds01].IsSimulated = true;
            var bds07 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satelliteCollection1.SetSatellitePower(bds07, new PowerLog(-133.0));
            satelliteCollection1[bds07].IsSimulated = true;
            satelliteCollection1[bds07].MultipathEnabled = true;
            satelliteCollection1[bds07].MultipathPower = new PowerLog(-137.7);
            satelliteCollection1[bds07].MultipathTimeShift = 0.5;
            satelliteCollection1[bds07].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var bds21 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satelliteCollection1.SetSatellitePower(bds21, new PowerLog(-133.0));
            satelliteCollection1[bds21].IsSimulated = true;
            satelliteCollection1[bds21].MultipathEnabled = true;
            satelliteCollection1[bds21].MultipathPower = new PowerLog(-137.7);
            satelliteCollection1[bds21].MultipathTimeShift = 0.5;
            satelliteCollection1[bds21].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first scenario is inserted at index 0, and the second at index 1 below. The
            // indexes matter for ActiveScenario and GetTestScenario(0).
            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsMl5);

            var bbreMl5 = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var satelliteCollection2 = bbreMl5.SatellitesCollection;
            // The second scenario follows the same pattern with other vehicles. GPS 1 is
            // direct-only and GPS 8 and 26 have multipath. All three BeiDou vehicles (15, 25, 27)
            // run at -133.0, and only 25 and 27 have multipath.
            satelliteCollection2.DeactivateAllSatellites();
            var gps01 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection2.SetSatellitePower(gps01, new PowerLog(-128.5));
            satelliteCollection2[gps01].IsSimulated = true;
            var gps08 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection2.SetSatellitePower(gps08, new PowerLog(-128.5));
            satelliteCollection2[gps08].IsSimulated = true;
            satelliteCollection2[gps08].MultipathEnabled = true;
            satelliteCollection2[gps08].MultipathPower = new PowerLog(-134.7);
            satelliteCollection2[gps08].MultipathTimeShift = 0.5;
            satelliteCollection2[gps08].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var gps26 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCollection2.SetSatellitePower(gps26, new PowerLog(-128.5));
            satelliteCollection2[gps26].IsSimulated = true;
            satelliteCollection2[gps26].MultipathEnabled = true;
            satelliteCollection2[gps26].MultipathPower = new PowerLog(-134.7);
            satelliteCollection2[gps26].MultipathTimeShift = 0.5;
            satelliteCollection2[gps26].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var bds15 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satelliteCollection2.SetSatellitePower(bds15, new PowerLog(-133.0));
            satelliteCollection2[bds15].IsSimulated = true;
            var bds25 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satelliteCollection2.SetSatellitePower(bds25, new PowerLog(-133.0));
            satelliteCollection2[bds25].IsSimulated = true;
            satelliteCollection2[bds25].MultipathEnabled = true;
            satelliteCollection2[bds25].MultipathPower = new PowerLog(-137.7);
            satelliteCollection2[bds25].MultipathTimeShift = 0.5;
            satelliteCollection2[bds25].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            var bds27 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satelliteCollection2.SetSatellitePower(bds27, new PowerLog(-133.0));
            satelliteCollection2[bds27].IsSimulated = true;
            satelliteCollection2[bds27].MultipathEnabled = true;
            satelliteCollection2[bds27].MultipathPower = new PowerLog(-137.7);
            satelliteCollection2[bds27].MultipathTimeShift = 0.5;
            satelliteCollection2[bds27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, bbreMl5);

            // Index 1 makes the second scenario active, so GetActiveScenario returns bbreMl5 and
            // the start date and time of day below come from it.
            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var selectedScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();
            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.TtffTest;
            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time of day. For example,
            // a time of week of 100000 s gives 13600 s, which is 03:46:40.
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location is taken from scenario 0, not from the active scenario 1.
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance allows a maximum offset of 1800 ms and a time jump of 120 s.
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time requested in the LPP QoS element is 0.3 s tighter than the
            // ResponseTimeLimit in the limits container.
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Aided;
            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerLppMessage;
            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, even though sigma limits for horizontal
            // accuracy are filled in below.
            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // The test altitude stays between 0 and 500 m, and a random location may lie up to
            // 3000 m from the reference position.
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_3_4_17;

            // Pass criteria are a 20.3 s response time and 101.3 m horizontal accuracy. The
            // residual checks are neutralized, with no minimum count and null bounds, and the
            // iteration count is 0.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Sigma100, 50.0, 67), new SigmaXitem(XSigma.Sigma100, 100, 95) },
                NumberOfIterations = 0
            };

            // This runs after every LBS field above has been assigned, so the default container
            // initialization sees the final scenarios and measurement settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
