/*
 * Configures one signaling test case for a GNSS positioning measurement on a single NR cell: fixed
 * metadata, the options a test plan editor offers, and the concrete cell, network, GNSS and limit
 * settings. The constructor builds the metadata once. ConfigureTestplanEditor limits the loops an
 * operator can choose from. InitializeSettings fills the shared Settings object in a set order:
 * cells first, because the sub-test time step is built from them, then two GNSS scenarios, then
 * the measurement fields that read from the active scenario, and finally the pass limits.
 */
using System;
using System.Collections.Generic;

using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case that relies on LbsGnssSignalingTestcaseBase to call the overrides below and
    /// to own the Settings object they write into.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_12_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_12_B_UPL()
        {
            // The same GUID is both the test case's identity and the key that ReleaseDefinition
            // uses to decide visibility, so changing it changes both.
            var uniqueGuid = new Guid("016DEAB5-C00E-45B7-8C15-41DEA9A50066");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-12_B_UPL", // Need to match the corresponding TS specifiation
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict), // TestPackage Version shall be invalidated with each new release
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Multi-Path SA FR1 Uplane",
                TestcaseId = uniqueGuid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(uniqueGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #region IProvidePackageInformation

        /// <summary>
        /// Overrides the base metadata with an auto-property, which the constructor fills.
        /// </summary>
        public override ITestMetadata Metadata
        {
            get;
            set;
        }

        #endregion

        #region ITestScenarioConfiguration
        /// <summary>
        /// Narrows the test plan editor to a single NR cell, the allowed environmental conditions,
        /// the allowed positioning methods and the allowed protocols.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once on a null configurator, before any part of the editor setup is
            // applied.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

                // The explicit cast throws InvalidCastException if the configurator returns a cell
                // scenario that does not implement the per-cell interface.
                var cellScenario = (ICellScenarioConfiguratorPerCellSetup)configurator.SetupCellScenario(1);

                cellScenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x =>
                {
                    // Keeps a band only if it is in the FR1 set and is not NrBand.None, so None is
                    // dropped even if the FR1 set contains it.
                    return NrBandExtensions.EnumValuesFr1
                        .Contains(x) && // For all supported (FR1) Bands
                        x != NrBand.None; // Filter None Band
                });

            // The extra options (all bandwidths, low/mid/high channels) are added only when R&D
            // availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

                // Allows exactly four environmental conditions: Nn, Ll, Ln and Lh.
                configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

                configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Assisted|| x == GnssPositioningMethod.Autonomous).Rnd.All();

                // The main filter and the Rnd filter admit the same two LPP protocols, control
                // plane and user plane.
                configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.CpProtocolLPP || x == SignalingProtocolType.UpProtocolLPP).Rnd.Filter(delegate (SignalingProtocolType x)
                {
                    return (x == SignalingProtocolType.CpProtocolLPP || x == SignalingProtocolType.UpProtocolLPP);
                });
        }
        #endregion

        #region ILbsSignalingTestcase
        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            var settings = Settings;

            // One NR cell, SISO in both directions, noise off, downlink at -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[] { new NrCellSettings
            {
                PhysicalCellId = 0,
                DownlinkAntennaSystem = AntennaSystem.Siso,
                UplinkAntennaSystem = AntennaSystem.Siso,
                NoiseEnabled = false,
                DownlinkPower = DoubleExtensions.dBm(-85)
            } };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            // Must follow the CellSettings assignment. Cast throws InvalidCastException if a cell
            // setting is not a TimeStepCellSettings. The result is one sub-test with one 60 s time
            // step that uses those cells.
            settings.SubTests = new SubTestContainer[] { new SubTestContainer { TimeSteps = new TimeStepSettings[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } } } };

            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.PlainRRC,
                AngleFormat = PositionAngleFormat.Decimal_Format
            };

            // The satellites are edited on the object returned by CreateWriteableCopy, not on the
            // static scenario property itself.
            IGnssTestScenario gnssTestScenario4 = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection sats4 = gnssTestScenario4.SatellitesCollection;

            // After every satellite is deactivated, only the six set below are marked as
            // simulated, two each for GPS, Galileo and GLONASS.
            sats4.DeactivateAllSatellites();
            var sv15 = new SpaceVehicleId(GnssStandard.Gps, 20);
            sats4.SetSatellitePower(sv15, new PowerLog(-128.5));
            sats4[sv15].IsSimulated = true;
            var sv16 = new SpaceVehicleId(GnssStandard.Gps, 32);
            sats4.SetSatellitePower(sv16, new PowerLog(-128.5));
            sats4[sv16].IsSimulated = true;
            sats4[sv16].MultipathEnabled = true;
            // Within each pair, one satellite has no multipath and the other gets a multipath copy
            // below its own power. Here that is -128.5 - 6.2 = -134.7 dB, with a 0.5 time shift
            // and -0.1 Hz Doppler. Galileo uses a 4.7 offset and GLONASS uses 12.7.
            sats4[sv16].MultipathPower = new PowerLog(-128.5 - 6.2);
            sats4[sv16].MultipathTimeShift = 0.5;
            sats4[sv16].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv17 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            sats4.SetSatellitePower(sv17, new PowerLog(-127.0));
            sats4[sv17].IsSimulated = true;
            var sv18 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            sats4.SetSatellitePower(sv18, new PowerLog(-127.0));
            sats4[sv18].IsSimulated = true;
            sats4[sv18].MultipathEnabled = true;
            sats4[sv18].MultipathPower = new PowerLog(-127.0 - 4.7);
            sats4[sv18].MultipathTimeShift = 0.5;
            sats4[sv18].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv19 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            sats4.SetSatellitePower(sv19, new PowerLog(-131.0));
            sats4[sv19].IsSimulated = true;
            var sv20 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            sats4.SetSatellitePower(sv20, new PowerLog(-131.0));
            sats4[sv20].IsSimulated = true;
            sats4[sv20].MultipathEnabled = true;
            sats4[sv20].MultipathPower = new PowerLog(-131.0 - 12.7);
            sats4[sv20].MultipathTimeShift = 0.5;
            sats4[sv20].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario4);

            // Second scenario, built the same way but with different satellite IDs. Here both
            // Galileo satellites carry multipath, not just one.
            IGnssTestScenario gnssTestScenario5 = VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection sats = gnssTestScenario5.SatellitesCollection;
            sats.DeactivateAllSatellites();
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            sats.SetSatellitePower(sv1, new PowerLog(-128.5));
            sats[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            sats.SetSatellitePower(sv2, new PowerLog(-128.5));
            sats[sv2].IsSimulated = true;
            sats[sv2].MultipathEnabled = true;
            sats[sv2].MultipathPower = new PowerLog(-128.5 - 6.2);
            sats[sv2].MultipathTimeShift = 0.5;
            sats[sv2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv3 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            sats.SetSatellitePower(sv3, new PowerLog(-127.0));
            sats[sv3].IsSimulated = true;
            sats[sv3].MultipathEnabled = true;
            sats[sv3].MultipathPower = new PowerLog(-127.0 - 4.7);
            sats[sv3].MultipathTimeShift = 0.5;
            sats[sv3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv4 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            sats.SetSatellitePower(sv4, new PowerLog(-127.0));
            sats[sv4].IsSimulated = true;
            sats[sv4].MultipathEnabled = true;
            sats[sv4].MultipathPower = new PowerLog(-127.0 - 4.7);
            sats[sv4].MultipathTimeShift = 0.5;
            sats[sv4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            sats.SetSatellitePower(sv5, new PowerLog(-131.0));
            sats[sv5].IsSimulated = true;
            var sv6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            sats.SetSatellitePower(sv6, new PowerLog(-131.0));
            sats[sv6].IsSimulated = true;
            sats[sv6].MultipathEnabled = true;
            sats[sv6].MultipathPower = new PowerLog(-131.0 - 12.7);
            sats[sv6].MultipathTimeShift = 0.5;
            sats[sv6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Stored at index 1. ActiveScenario = 1 then selects this second scenario, not the
            // first.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario5);

            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read after ActiveScenario is set, so the start time used below comes from the
            // scenario at index 1.
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.ReferenceFixedPositionTestPhase12;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces GPS time of week to seconds of the day. For example, 200000 s % 86400 =
            // 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location is taken from scenario 0 even though scenario 1 is active.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The horizontal accuracy and 20 s response time set here are the QoS values sent in
            // LPP. The pass limits that judge the result are set separately further down.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeModel;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryFixRequest;

            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Bounds for the altitude range (0 to 500 m) and for the random location offset from
            // the reference position (up to 3000 m).
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0.0);
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500.0);
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case5;

            // Response time limit 20.3 s is 0.3 s above the 20 s requested in LPP. A fix passes
            // only within 101.3 m horizontally.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma67pct          ,50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma95pct          ,100.0, 95.0),

                },
                NumberOfIterations = 0
            };

            // Called last, once every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
        #endregion
    }
}
