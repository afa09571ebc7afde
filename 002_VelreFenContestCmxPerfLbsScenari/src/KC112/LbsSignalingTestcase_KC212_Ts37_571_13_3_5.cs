/*
 * Describes one GNSS signaling test case over EN-DC with an FR2 NR cell. The constructor builds
 * its metadata, ConfigureTestplanEditor declares the cell, band, environment, positioning-method
 * and protocol choices offered to the test plan editor, and InitializeSettings fills the inherited
 * Settings object. InitializeSettings first assigns cell, network and subtest settings. It then
 * builds an LbsSettingsContainer, loads two edited GNSS test scenarios into it, selects the second
 * as active and takes measurement timing from that active scenario. Limits come next, and the
 * container is passed to LbsContainerGnssSupport.InitializeDefaultContianer as the final step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Semver;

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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
	public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_5 : LbsGnssSignalingTestcaseBase
	{
        /// <summary>
        /// Builds Metadata once per instance. SemVersion.Parse with the Strict style throws if
        /// GitVersionInformation.SemVer is not a strict semantic version, so a malformed build
        /// version makes construction fail.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_5()
		{
            // The Guid is kept in a local so that TestcaseId and the ReleaseDefinition.IsInRelease
            // lookup use the same value.
            var guid = new Guid("645C9D68-8950-4E02-B4C8-62BF75F01073");

            Metadata =
                new TestMetadata
                {
                    TestcaseNumber = "13.3-5",
                    TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                    TestcaseDescription = @"A-GPS & A-GLO Nominal Accuracy EN-DC Fr2 CPlane",
                    TestcaseId = guid,
                    RadioAccessTechnologies = "Lte,Nr",
                    RsProductInformation = Products.KC212,
                    SpecificationData = Specifications.Ts37_571_1,
                    IsVisible = ReleaseDefinition.IsInRelease(guid),
                    RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                    IsVisibleWhenLicenseMissing = true
                };
        }

        /// <summary>
        /// Auto-property override that the constructor assigns; the setter stays public.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// A null configurator is rejected before any setup call is made.
			if (null == configurator) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // EN-DC Setup
            var setup = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(1, 1);

            // Each cell gets its own provider type: the LTE provider for the LTE cell at index 0,
            // and the NR provider for the NR cell at index 1 of the two cells created above.
            var bw = new LteBandwidthPerCellProvider();
            var bc = new NrBandwidthPerCellProvider();
            setup.SetupLteCell(0).SetBandwidthPerBand(bw);
            // The filter keeps a band only when it is in NrBandExtensions.EnumValuesFr2 and is not
            // NrBand.None, so only FR2 bands remain selectable for the NR cell.
            setup.SetupNrCell(1).SetBandwidthPerBand(bc).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // When RnDProductsInfoProvider reports no availability, these Rnd calls are skipped
            // and the cell setup is left as configured above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The chain result is not kept; the calls act on the cell setups returned by
                // SetupLteCell(0) and SetupNrCell(1).
                setup.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                setup.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Loop through environment conditions
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // --- GNSS Configurator extension
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.AssistedGlonass || x == GnssPositioningMethod.AssistedGps).Rnd.All();
            // Only LPP passes the filter. The Rnd branch is filtered to LPP as well, rather than
            // calling All() as the loops above do.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LPP).Rnd.Filter(x => x == SignalingProtocolType.LPP);

            return;
        }

        /// <summary>
        /// Settings are filled in dependency order. CellSettings must be assigned before SubTests,
        /// because the time step casts those same cell objects. LbsSettings must exist before its
        /// GnssSettings, MeasurementSettings and ReferenceLocation are written.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Cell settings
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use PhysicalCellId 0, SISO in both directions and no noise. Their
                    // downlink power is the value from DoubleExtensions.dBm(85), negated.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
            };

            // Network Settings
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Sub Test Container
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // Declares one subtest with a single 60-second time step. Enumerable.Cast
                    // throws InvalidCastException during ToArray if a cell settings object is not
                    // a TimeStepCellSettings, so any cell type added to CellSettings must derive
                    // from it.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                },
            };

            // ReferenceLocation starts at 0, 0 with zero length. It is later replaced by the
            // default reference position of the scenario at index 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.SSS,
                AngleFormat = PositionAngleFormat.RadiansWGS84,
            };

            // Both scenarios start from presets through CreateWriteableCopy and are cast to
            // IGnssTestScenario. The satellite edits below act on the objects that call returns.
            var tsRef1 = (IGnssTestScenario)GnssTestScenario
                .EutraPerformanceTestScenario1ForSubclause7Subtest5
                .CreateWriteableCopy();

            var satellitesTestScenario1 = tsRef1.SatellitesCollection;
            // All satellites are deactivated first. Afterwards, the only satellites this code sets
            // a power for and marks simulated are GPS 20, 28 and 32 and GLONASS 5, 10 and 20.
            satellitesTestScenario1.DeactivateAllSatellites();

            // add gps satellites
            var sv20Gps = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS satellites are set to -128.5 dBm. Each satellite gets its power before
            // IsSimulated is set through the collection indexer.
            satellitesTestScenario1.SetSatellitePower(sv20Gps, -128.5.dBm());
            satellitesTestScenario1[sv20Gps].IsSimulated = true;

            var sv28Gps = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesTestScenario1.SetSatellitePower(sv28Gps, -128.5.dBm());
            satellitesTestScenario1[sv28Gps].IsSimulated = true;

            var sv32Gps = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesTestScenario1.SetSatellitePower(sv32Gps, -128.5.dBm());
            satellitesTestScenario1[sv32Gps].IsSimulated = true;

            // add glonass satellites
            var sv5Glonass = new SpaceVehicleId(GnssStandard.Glonass, 5);
            // GLONASS satellites use -131.0 dBm, which is 2.5 dB below the GPS satellites of the
            // same scenario.
            satellitesTestScenario1.SetSatellitePower(sv5Glonass, -131.0.dBm());
            satellitesTestScenario1[sv5Glonass].IsSimulated = true;

            var sv10Glonass = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesTestScenario1.SetSatellitePower(sv10Glonass, -131.0.dBm());
            satellitesTestScenario1[sv10Glonass].IsSimulated = true;

            var sv20Glonass = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesTestScenario1.SetSatellitePower(sv20Glonass, -131.0.dBm());
            satellitesTestScenario1[sv20Glonass].IsSimulated = true;

            // Scenario 1 goes in at index 0 and scenario 2 at index 1. These indices are used
            // again below by ActiveScenario and GetTestScenario(0).
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, tsRef1);

            var tsRef2 = (IGnssTestScenario)GnssTestScenario
                .EutraPerformanceTestScenario2ForSubclause7Subtest5
                .CreateWriteableCopy();

            var satellitesTestScenario2 = tsRef2.SatellitesCollection;
            // Scenario 2 uses a different GPS set, 1, 8 and 26, with GLONASS 8, 10 and 20, and the
            // same two power levels as scenario 1.
            satellitesTestScenario2.DeactivateAllSatellites();

            var sv1Gps = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesTestScenario2.SetSatellitePower(sv1Gps, -128.5.dBm());
            satellitesTestScenario2[sv1Gps].IsSimulated = true;

            var sv8Gps = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesTestScenario2.SetSatellitePower(sv8Gps, -128.5.dBm());
            satellitesTestScenario2[sv8Gps].IsSimulated = true;

            var sv26Gps = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesTestScenario2.SetSatellitePower(sv26Gps, -128.5.dBm());
            satellitesTestScenario2[sv26Gps].IsSimulated = true;

            // add Glonass satellites

            var sv8Glonass = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satellitesTestScenario2.SetSatellitePower(sv8Glonass, -131.0.dBm());
            satellitesTestScenario2[sv8Glonass].IsSimulated = true;

            var sv10Glonass2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesTestScenario2.SetSatellitePower(sv10Glonass2, -131.0.dBm());
            satellitesTestScenario2[sv10Glonass2].IsSimulated = true;

            var sv20Glonass2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesTestScenario2.SetSatellitePower(sv20Glonass2, -131.0.dBm());
            satellitesTestScenario2[sv20Glonass2].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, tsRef2);
            // ActiveScenario must be set before GetActiveScenario is called, because tsActive is
            // whatever scenario is active at that moment and it supplies the start time used
            // below. With index 1, tsActive is the edited copy of scenario 2.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var tsActive = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.CmwLocationServer;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = tsActive.NominalStartTime;
            // The modulo keeps only the part of GpsTimeOfWeek that falls within one 86400-second
            // day. For example, a time of week of 349200 s gives 349200 % 86400 = 3600 s, that is
            // 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(tsActive.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from the scenario at index 0, while the start time
            // above comes from the active scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LCS_CSFB;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryScenario;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude bounds of 0 m to 500 m are set from doubles through the Meters() extension.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = ((double)0).Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = ((double)500).Meters();

            // set position uncertainty for all scenarios to 3000 m
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = ((double)3000).Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts3_571_1_5_1;

            // Pass limits are a 20.3 s response time, compared with the 20 s set in
            // ResponseTimeLppQoSIe, and a horizontal accuracy of 16.3 m. The residual limits are
            // left at 0 and null, and NumberOfIterations is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                        new SigmaXitem(XSigma.One, 50.0, 67.0),
                        new SigmaXitem(XSigma.One, 100.0, 95.0),
                    },
                NumberOfIterations = 0,
            };
            // Runs as the last step, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
