/*
 * Defines a signaling test case that checks A-GPS and A-BDS sensitivity with coarse time
 * assistance over an LTE anchor cell plus an FR2 NR cell. The constructor fills the metadata,
 * ConfigureTestplanEditor sets the cell layout and parameter loops offered in the plan editor, and
 * InitializeSettings builds the cell, network, subtest, GNSS and limit settings. Within
 * InitializeSettings, two GNSS scenarios are stored at indices 0 and 1, scenario 1 is made active,
 * and its nominal start time drives the measurement clock settings. The limit container and a
 * final default-container call come last.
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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case; the shared GNSS signaling flow comes from LbsGnssSignalingTestcaseBase,
    /// and this class supplies only metadata, editor setup and settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_1_10 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_1_10()
        {
            // The same fixed GUID is used as TestcaseId and for the release check below, so
            // visibility always follows this test case's identity.
            var testcaseId = new Guid("8E4159B6-AAE0-4885-B750-378ED2D6B233");

            // The version is parsed in strict SemVer style, so a build version string that is not
            // strict SemVer makes construction throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-10",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Settable override, assigned once in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Builds a two-cell EN-DC layout: the LTE cell at index 0 and the NR cell at index 1, with
        /// NR bands limited to FR2 members and NrBand.None excluded.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails before any editor state is touched, so a null configurator leaves nothing half
            // configured.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // UEs: SUT LTE, REF 5G
            var enDcDevices = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // LTE
            enDcDevices.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // 5G NR
            enDcDevices.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when R&D products are available are the same two cells opened to every
            // bandwidth and low, mid and high channels.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // configure RnD cells
                enDcDevices.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                enDcDevices.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Offers four environmental conditions (Nn, Ll, Ln, Lh) in both the normal and R&D
            // loops.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Both UE-assisted and UE-based positioning are looped.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd
                .All();

            // The normal loop and the R&D loop are both restricted to LPP, so no other protocol is
            // offered either way.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Fills this.Settings in order; later steps read values set by earlier ones, such as
        /// CellSettings being reused by the subtest.
        /// </summary>
        protected override void InitializeSettings()
        {
            // LTE comes first and NR second, the same order as cell indices 0 and 1 in
            // ConfigureTestplanEditor; both cells use PCI 0, SISO, no noise and -85 dBm downlink.
            this.Settings.CellSettings = new ICellSettingsCommon[]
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

            // Option 3 matches the EN-DC layout, with LTE as anchor and NR added.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with a single time step.
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast is lazy, but ToArray forces it, so every cell settings object
                            // must be a TimeStepCellSettings or an InvalidCastException is thrown
                            // here; CellSettings must already be assigned.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location set here is later replaced by scenario 0's default
            // reference position.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0.Degree(), 0.0.Degree(), 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.InBandRrc,
                AngleFormat = PositionAngleFormat.DegreeMinuteSecond,
            };

            // Scenario 0 is built from the subclause 7 subtest 10 template; only its writeable
            // copy is edited.
            var testscenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var satCollection = testscenario.SatellitesCollection;
            // Every satellite is switched off first, so only the six set below (GPS 20, 28, 32 and
            // BeiDou 1, 7, 21) are simulated. Each gets a power and is marked simulated.
            satCollection.DeactivateAllSatellites();
            var vehicle = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(vehicle, (-141).dB());
            satCollection[vehicle].IsSimulated = true;
            vehicle = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(vehicle, (-146).dB());
            satCollection[vehicle].IsSimulated = true;
            vehicle = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(vehicle, (-146).dB());
            satCollection[vehicle].IsSimulated = true;

            vehicle = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCollection.SetSatellitePower(vehicle, (-139).dB());
            satCollection[vehicle].IsSimulated = true;
            vehicle = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCollection.SetSatellitePower(vehicle, (-144).dB());
            satCollection[vehicle].IsSimulated = true;
            vehicle = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satCollection.SetSatellitePower(vehicle, (-144).dB());
            satCollection[vehicle].IsSimulated = true;
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testscenario);

            // Scenario 1 is built the same way from the plain scenario 2 template.
            var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2 //as 3GPP 36.133
                .CreateWriteableCopy();
            var satCollection2 = scenario2.SatellitesCollection;
            // Again all satellites are cleared, leaving GPS 1 at -141 dB, GPS 8 and 26 at -146 dB,
            // and BeiDou 15, 25 and 27 at -144 dB.
            satCollection2.DeactivateAllSatellites();

            // Use GPS satellites and BeiDou satellites, OTA distribution according to TS36.133
            var vehicle2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(vehicle2, (-141).dB());
            satCollection2[vehicle2].IsSimulated = true;
            vehicle2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(vehicle2, (-146).dB());
            satCollection2[vehicle2].IsSimulated = true;
            vehicle2 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(vehicle2, (-146).dB());
            satCollection2[vehicle2].IsSimulated = true;
            vehicle2 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satCollection2.SetSatellitePower(vehicle2, (-144).dB());
            satCollection2[vehicle2].IsSimulated = true;
            vehicle2 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection2.SetSatellitePower(vehicle2, (-144).dB());
            satCollection2[vehicle2].IsSimulated = true;
            vehicle2 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection2.SetSatellitePower(vehicle2, (-144).dB());
            satCollection2[vehicle2].IsSimulated = true;
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Index 1 selects scenario2, not the one at index 0; this must be set before
            // GetActiveScenario on the next line.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read after ActiveScenario is set, so the start time below comes from scenario2.
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.ShortDistanceTest;

            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced to a time of day by taking it modulo 86400 s; for
            // example, 100000 s of week gives 13600 s, which is 03:46:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position is taken from scenario 0 even though scenario 1 is active.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // These offset and jump values are set along with the coarse time assistance type
            // below.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s requested response time here is what the 20.3 s response limit further down
            // is set against.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so the sigma limit list in the limits container is filled
            // but not used by this setting.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // Together with the 0 to 500 m altitude range above, this sets the bounds for the GNSS
            // location relative to the reference position.
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.LocationRequestForETsiIntegrityTests;

            // The response limit is 0.3 s above the 20 s requested in the LPP QoS; horizontal
            // accuracy is capped at 101.3 m, and residual checks are disabled with a minimum of 0
            // and null bounds.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.OneSigma, 50, 67),
                    new SigmaXitem(XSigma.OneSigma, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Runs last, after every LbsSettings field above is assigned, and receives the
            // finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
