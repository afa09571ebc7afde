/*
 * Defines one GNSS location test for an EN-DC setup with an LTE anchor cell and an NR FR1 cell,
 * using two multipath satellite scenarios. The constructor fixes the testcase identity, version
 * and visibility. ConfigureTestplanEditor limits the bands, bandwidths and enum values the
 * testplan editor offers. InitializeSettings fills the Settings container in order: cells, network
 * option, one timed sub-test built from those cells, then the LBS, GNSS, measurement and limit
 * settings. It ends by passing the finished LbsSettings to
 * LbsContainerGnssSupport.InitializeDefaultContianer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    ///     Testcase for TS 37.571-1 section 13.5 test ID: "13.5-12_UPL" [Multi Path].
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_12_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_5_12_UPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_12_UPL()
        {
            // The same GUID serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility lookup.
            var testcaseGuid = new Guid("57651FA4-C424-4D45-8F23-EF6C7A4EA18C");
            // SemVersion.Parse with SemVersionStyles.Strict throws if the build's SemVer string is
            // not a strict semantic version, so a bad version string fails construction.
            Metadata = new TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.5-12_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer,SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Multi Path EN-DC Fr1 UPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any fluent call is made on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
            }

            // Sets up a two-cell scenario as EN-DC; below, the LTE cell is addressed as index 0
            // and the NR cell as index 1, the same order as the cell settings array in
            // InitializeSettings.
            var enDcScenarioSetup = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);
            enDcScenarioSetup
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The band filter keeps only values from EnumValuesFr1 and drops NrBand.None, so the
            // editor never offers an FR2 band or the empty value for the NR cell.
            enDcScenarioSetup
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added only when R&D
            // availability is reported for this testcase; otherwise the cells keep the per-band
            // bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDcScenarioSetup
                    .SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                enDcScenarioSetup
                    .SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Limits the environmental conditions loop to Nn, Ll, Ln and Lh, with the Rnd branch
            // of the same filtered loop given All().
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Only the MS-based and MS-assisted GNSS positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msb || x == GnssPositioningMethod.Msa).Rnd.All();

            // Unlike the two loops above, the Rnd branch here gets a second Filter with the same
            // two protocols (Lpp, RrcDataTransfer) instead of All().
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcDataTransfer).Rnd.Filter(x=> x==SignalingProtocolType.Lpp || x== SignalingProtocolType.RrcDataTransfer);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // The LTE entry must stay first and the NR entry second to match cell indices 0 and 1
            // in the editor setup. Both use PCI 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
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

            // Option 3 is the non-standalone EN-DC architecture, matching the LTE-plus-NR cell
            // pair above, and EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };


            // One sub-test holding a single time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings>() returns the same cell objects, so this
                            // must run after CellSettings is assigned. If either cell settings
                            // object is not a TimeStepCellSettings, ToArray throws
                            // InvalidCastException.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location set here is a placeholder; it is overwritten further
            // down with scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0.Degree(), 0.0.Degree(), 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.DataTransport,
                AngleFormat = PositionAngleFormat.Degree
            };

            // Clearing all satellites of the template leaves exactly the six configured below
            // active: one direct and one multipath satellite each for GPS, Galileo and GLONASS.
            var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            var satellites1 = gnssTestScenario.SatellitesCollection;
            satellites1.DeactivateAllSatellites();

            var spaceVehicleX = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites1.SetSatellitePower(spaceVehicleX, new PowerLog(-128.5));
            satellites1[spaceVehicleX].IsSimulated = true;

            // The multipath satellite has the same direct power as its partner, plus an echo 6.2
            // dB weaker (-128.5 to -134.7 dBm). The echo uses time shift 0.5 and a Doppler shift
            // of -0.1 Hz, the same values used for every echo in both scenarios.
            var spaceVehicleMultipath = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites1.SetSatellitePower(spaceVehicleMultipath, new PowerLog(-128.5));
            satellites1[spaceVehicleMultipath].IsSimulated = true;
            satellites1[spaceVehicleMultipath].MultipathEnabled = true;
            satellites1[spaceVehicleMultipath].MultipathPower = new PowerLog(-134.7);
            satellites1[spaceVehicleMultipath].MultipathTimeShift = 0.5;
            satellites1[spaceVehicleMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleE = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites1.SetSatellitePower(spaceVehicleE, new PowerLog(-127));
            satellites1[spaceVehicleE].IsSimulated = true;

            // The Galileo echo is 4.7 dB below the direct signal (-127 to -131.7).
            var spaceVehicleMultipathE = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites1.SetSatellitePower(spaceVehicleMultipathE, new PowerLog(-127));
            satellites1[spaceVehicleMultipathE].IsSimulated = true;
            satellites1[spaceVehicleMultipathE].MultipathEnabled = true;
            satellites1[spaceVehicleMultipathE].MultipathPower = new PowerLog(-131.7);
            satellites1[spaceVehicleMultipathE].MultipathTimeShift = 0.5;
            satellites1[spaceVehicleMultipathE].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            var spaceVehicleR = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellites1.SetSatellitePower(spaceVehicleR, new PowerLog(-131));
            satellites1[spaceVehicleR].IsSimulated = true;

            // The GLONASS echo is 12.7 dB below the direct signal (-131 to -143.7), the widest gap
            // of the three constellations.
            var spaceVehicleMultipathR = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites1.SetSatellitePower(spaceVehicleMultipathR, new PowerLog(-131));
            satellites1[spaceVehicleMultipathR].IsSimulated = true;
            satellites1[spaceVehicleMultipathR].MultipathEnabled = true;
            satellites1[spaceVehicleMultipathR].MultipathPower = new PowerLog(-143.7);
            satellites1[spaceVehicleMultipathR].MultipathTimeShift = 0.5;
            satellites1[spaceVehicleMultipathR].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Stored at index 0; the reference location below is read back from this index.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            // Same structure and powers as the first scenario, but with other satellite numbers,
            // except GLONASS 20, which is the multipath satellite in both scenarios.
            var gnssTestScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            var satellites = gnssTestScenario2.SatellitesCollection;
            satellites.DeactivateAllSatellites();

            var spaceVehicleX2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(spaceVehicleX2, new PowerLog(-128.5));
            satellites[spaceVehicleX2].IsSimulated = true;

            var spaceVehicleMultipath2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(spaceVehicleMultipath2, new PowerLog(-128.5));
            satellites[spaceVehicleMultipath2].IsSimulated = true;
            satellites[spaceVehicleMultipath2].MultipathEnabled = true;
            satellites[spaceVehicleMultipath2].MultipathPower = new PowerLog(-134.7);
            satellites[spaceVehicleMultipath2].MultipathTimeShift = 0.5;
            satellites[spaceVehicleMultipath2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleE2 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satellites.SetSatellitePower(spaceVehicleE2, new PowerLog(-127));
            satellites[spaceVehicleE2].IsSimulated = true;

            var spaceVehicleMultipathE2 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satellites.SetSatellitePower(spaceVehicleMultipathE2, new PowerLog(-127));
            satellites[spaceVehicleMultipathE2].IsSimulated = true;
            satellites[spaceVehicleMultipathE2].MultipathEnabled = true;
            satellites[spaceVehicleMultipathE2].MultipathPower = new PowerLog(-131.7);
            satellites[spaceVehicleMultipathE2].MultipathTimeShift = 0.5;
            satellites[spaceVehicleMultipathE2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleR2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites.SetSatellitePower(spaceVehicleR2, new PowerLog(-131));
            satellites[spaceVehicleR2].IsSimulated = true;

            var spaceVehicleMultipathR2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites.SetSatellitePower(spaceVehicleMultipathR2, new PowerLog(-131));
            satellites[spaceVehicleMultipathR2].IsSimulated = true;
            satellites[spaceVehicleMultipathR2].MultipathEnabled = true;
            satellites[spaceVehicleMultipathR2].MultipathPower = new PowerLog(-143.7);
            satellites[spaceVehicleMultipathR2].MultipathTimeShift = 0.5;
            satellites[spaceVehicleMultipathR2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);

            // Index 1 makes the second scenario active, so the start time and time of day below
            // come from it, while the reference location comes from scenario 0.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Standard;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Time of day is the GPS time of week reduced modulo one day; a time of week of 262800
            // s gives 262800 % 86400 = 3600 s, i.e. 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400d);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;

            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Sets the maximum time-of-day offset to 1800 ms and the time jump to 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS request asks for accuracy value 19 and a 20 s response time. The pass
            // limits set below are slightly looser: 20.3 s and 101.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ModelAndSatAssisted;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEvery5MinutesTest;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so the sigma limit list in the limits container is
            // configured but not switched on here.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitudes are held between 0 and 500 m, and random test locations may lie up to 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._37571_1_3gpp_Annex_D2_5__ISO_ISE_NOM;
            // Only response time and horizontal accuracy are bounded. Residual checks are disabled
            // by a zero minimum count and null bounds, and NumberOfIterations is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.Minor, 50.0f, 67.0f), new SigmaXitem(XSigma.Major, 100.0f, 95.0f) },
                NumberOfIterations = 0,
            };

            // Called last so that it works on the fully populated LbsSettings, including both
            // inserted scenarios and the measurement values above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
