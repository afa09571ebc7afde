/*
 * Sets up one positioning test case for a single standalone FR1 NR cell, with location signalling
 * carried over the user plane. The constructor fills the metadata once. ConfigureTestplanEditor
 * limits which bands, bandwidths and enumeration values the test plan editor offers.
 * InitializeSettings fills Settings in a fixed order: cells first, because the time step reuses
 * them; then network, subtests and LBS options. Next it builds two GPS-plus-BeiDou satellite
 * scenarios, makes the second one active and derives the measurement date and time from it. It
 * sets limits last, then passes the populated LBS container to LbsContainerGnssSupport.
 */
using System.Linq;

using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;

using System;

using VelreFen.Contest.Technologies.Nr;
using System.Collections.Generic;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// A sealed test case whose behaviour comes from the metadata set here and the overrides below,
    /// on top of LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_10_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_10_B_UPL()
        {
            // The same GUID is both the test case identity and the key that ReleaseDefinition uses
            // to decide visibility, so the two always agree.
            var testcaseId = new Guid("E1ADE69E-C4B5-4BCC-AC4C-966E03753E9A");

            // The version is parsed in strict SemVer style from GitVersionInformation.SemVer, so a
            // version string that does not parse throws while the test case is being constructed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-10_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Settable override; the constructor assigns it, and a later set replaces the whole
        /// metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any editor setup happens, so no partial cell
            // scenario is created.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");
            }

            // Exactly one cell is set up, so index 0 below refers to that cell and no other cell
            // index is valid.
            var cellConfigurator = configurator.SetupCellScenario(numberOfCells: 1);

            // Limits cell 0 to bands in the FR1 enumeration list, and explicitly excludes
            // NrBand.None in case that list contains it.
            cellConfigurator
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Extra options are added to the same cell only when GetRnDAvailabilityForTestCase
            // returns true; otherwise the band filtering above is the whole cell setup.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator
                    .SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Offers four of the environmental conditions and enables all of those four in the Rnd
            // part.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Offers both the assisted and the standalone positioning method and enables both in
            // the Rnd part.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Assisted || x == GnssPositioningMethod.StandAlone)
                .Rnd.All();

            // The Rnd filter repeats the same two-value predicate as the outer filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Umts || x == SignalingProtocolType.Lte)
                .Rnd.Filter(x => x == SignalingProtocolType.Umts || x == SignalingProtocolType.Lte);
        }

        /// <summary>
        /// The order of steps matters: CellSettings must exist before the time step casts it, and
        /// the scenarios must be inserted before ActiveScenario and GetActiveScenario use them.
        /// </summary>
        protected override void InitializeSettings()
        {
            Settings.CellSettings = new ICellSettingsCommon[] {

                new NrCellSettings
                {
                    // A single NR cell with physical cell id 0, SISO in both directions, noise off
                    // and downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                };

            // Option2 deployment with EPS fallback disabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One subtest with one time step. Its 60 s timeout bounds that step.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException if any entry in CellSettings is not
                            // a TimeStepCellSettings, so the cell settings type must stay
                            // compatible.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                   },
                },
            };

            // The zero reference location here is a placeholder. It is overwritten later with the
            // default reference position of the scenario at index 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Works on the object returned by CreateWriteableCopy. It deactivates every satellite
            // and then powers and simulates three GPS and three BeiDou vehicles, so only those six
            // are set active here.
            var tempGnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var sats = tempGnssTestScenario.SatellitesCollection;
            sats.DeactivateAllSatellites();
            var svid = new SpaceVehicleId(GnssStandard.Gps, 20);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Gps, 28);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Gps, 32);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;

            // Beidou
            svid = new SpaceVehicleId(GnssStandard.Beidou, 1);
            // This BeiDou vehicle gets -128, while the other BeiDou vehicles in both scenarios get
            // -133 and the GPS vehicles get -128.5.
            sats.SetSatellitePower(svid, new PowerLog(-128));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Beidou, 7);
            sats.SetSatellitePower(svid, new PowerLog(-133));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Beidou, 21);
            sats.SetSatellitePower(svid, new PowerLog(-133));
            sats[svid].IsSimulated = true;
			
            // Inserted at index 0, so the second scenario can go in at index 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, tempGnssTestScenario);

            // Builds the second scenario in the same way, with different GPS and BeiDou vehicles
            // and the same power pattern apart from the first BeiDou entry.
            tempGnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            sats = tempGnssTestScenario.SatellitesCollection;
            sats.DeactivateAllSatellites();
            svid = new SpaceVehicleId(GnssStandard.Gps, 1);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Gps, 8);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Gps, 26);
            sats.SetSatellitePower(svid, new PowerLog(-128.5));
            sats[svid].IsSimulated = true;

            // Beidou
            svid = new SpaceVehicleId(GnssStandard.Beidou, 15);
            sats.SetSatellitePower(svid, new PowerLog(-133));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Beidou, 25);
            sats.SetSatellitePower(svid, new PowerLog(-133));
            sats[svid].IsSimulated = true;
			
            svid = new SpaceVehicleId(GnssStandard.Beidou, 27);
            sats.SetSatellitePower(svid, new PowerLog(-133));
            sats[svid].IsSimulated = true;
			
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, tempGnssTestScenario);
            // (Select scenario 2)
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario was just set to 1, so this returns the second inserted scenario,
            // whose NominalStartTime drives the date and time settings below.
            var usedScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            // TestType
            // Indoor & Outdoor
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.OutdoorAndIndoorRadioConditions;

            // Date and Time
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = usedScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo the 86400 seconds in a day. For example,
            // a time of week of 172830 s gives 30 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(usedScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // Reference position
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Time of Day 
            // MaximumOffset4ToD
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            // "Time Jump"
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Horizontal Accuracy
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;

            // Response Time
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Time Assistance
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeDifferenceUtc;

            ////  Send Ephemeris and Clock Time Reset Messages
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetEtcOnAllSatellitesForAniRequestOnly;

            // Reporting Configuration
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Success Criterium
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Global Settings
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();

            // Together with the minimum above, this gives an altitude range of 0 m to 500 m.
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            // Caps the random offset from the reference position at 3000 m.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Tags the GNSS settings with the PerformanceEutra 3GPP test case value.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.PerformanceEutra;

            // The pass limits are 20.3 s for response time and 16.3 m for horizontal accuracy. The
            // QoS values requested above are 20 s and 6.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.LocationResultAccuracy, 50, 67),
                    new SigmaXitem(XSigma.LocationResultAccuracy, 100, 95),
                },
                NumberOfIterations = 0,
            };

            // The final step, called only after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
