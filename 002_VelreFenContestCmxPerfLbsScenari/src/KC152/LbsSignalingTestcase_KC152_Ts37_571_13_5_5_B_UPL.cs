/*
 * Sets up one GNSS positioning test case that runs over a single NR FR1 cell with the location
 * protocol sent over the user plane. The constructor fills the metadata, and
 * ConfigureTestplanEditor limits what the test plan editor offers: bands, bandwidths,
 * environmental conditions, positioning methods and protocols. InitializeSettings fills the
 * inherited Settings object in order: the cell, the network, the sub-test timing, the LBS
 * container, and two GNSS satellite scenarios with multipath. It then derives the scenario time
 * from the active scenario, sets the pass limits, and finally hands LbsSettings to
 * LbsContainerGnssSupport.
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed test case whose behaviour comes from LbsGnssSignalingTestcaseBase; only the metadata,
    /// the editor rules and the default settings are defined here.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_5_B_UPL : LbsGnssSignalingTestcaseBase
    {
        #region Constructor

        public LbsSignalingTestcase_KC152_Ts37_571_13_5_5_B_UPL()
        {
            // The same GUID is both the TestcaseId and the key for the release visibility lookup,
            // so the two cannot drift apart; changing it changes both the identity and whether the
            // case is shown.
            var id = new Guid("17DDBF67-8790-453E-BA09-0AB73E43A85E");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a malformed build version makes construction
            // fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-5_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Multi-Path SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }
        #endregion

        #region Overrides of TestcaseBase

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator? configurator)
        {
            // The editor configuration cannot proceed without a configurator, so null is rejected
            // before any call on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Requests exactly one cell; every SetupNrCell call below addresses it by index 0.
            var cellScenario = configurator.SetupCellScenario(1); // Number of required cells

            // The band filter keeps only values in NrBandExtensions.EnumValuesFr1 and also drops
            // NrBand.None, so None is excluded even if it is listed among the FR1 values.
            cellScenario
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Extra options are added to cell 0 only when R&D availability is reported. They
            // enable all bandwidths and low, mid and high channel types. Without it the cell keeps
            // the standard bandwidth provider set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.
                    EnableAllBandwidths().
                    SetChannelTypeLowMidHigh().
                    Nop();
            }

            // Only the Nn, Ll, Ln and Lh environmental conditions are offered; the Rnd branch of
            // the loop is then given All().
            configurator.EnumLoop<EnvironmentalCondition>().
                Filter(x => x == EnvironmentalCondition.Nn ||
                            x == EnvironmentalCondition.Ll || 
                            x == EnvironmentalCondition.Ln ||
                            x == EnvironmentalCondition.Lh).
                Rnd.All();
            
            // Limits the positioning methods to the two enum members named here, spelled as the
            // enum spells them.
            configurator.EnumLoop<GnssPositioningMethod>().
                Filter(x => x == GnssPositioningMethod.MobileAssitedUeBasedLocalization ||
                            x == GnssPositioningMethod.MobileAssitedUeAssisteddLocalization).
                Rnd.All();
            
            // The same LPP and SUPL LPP filter is applied to the normal loop and again to its Rnd
            // branch, so both offer the same two protocols.
            configurator.EnumLoop<SignalingProtocolType>().
                Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.SupLpp).
                Rnd.
                Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.SupLpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Local alias for the inherited Settings; every assignment below writes into that
            // shared object.
            var settings = Settings;

            // A single SISO NR cell with physical cell id 0 and noise disabled; the downlink power
            // is the negated value of dBm(85), that is -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85),
                },
            };

            // Standalone deployment Option2 with EPS fallback switched off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test containing one time step, which times out after 60 seconds.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException if an element
                            // of CellSettings is not a TimeStepCellSettings. This line also
                            // depends on CellSettings having been assigned above.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // The zero reference location is only a placeholder; it is replaced by the first
            // scenario's default reference position further down.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degrees,
            };

            // The predefined scenario is copied into a writeable instance, and all satellite edits
            // below go to that copy.
            var agpsScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var agpsSatellites = agpsScenario.SatellitesCollection;
            // Every satellite is switched off first, so only the six set below are simulated:
            // three GPS at -128.5 dBm and three GLONASS at -131 dBm.
            agpsSatellites.DeactivateAllSatellites();

            // Add non multipath ideal white noise
            var prn20GpsNonMultipath = new SpaceVehicleId(GnssStandard.Gps, 20);
            agpsSatellites.SetSatellitePower(prn20GpsNonMultipath, PowerLog.FromDbm(-128.5));
            agpsSatellites[prn20GpsNonMultipath].IsSimulated = true;
            
            // Add max multipath white noise
            var prn28GpsMaxMultipath = new SpaceVehicleId(GnssStandard.Gps, 28);
            agpsSatellites.SetSatellitePower(prn28GpsMaxMultipath, PowerLog.FromDbm(-128.5));
            agpsSatellites[prn28GpsMaxMultipath].IsSimulated = true;
            // For GPS multipath satellites the echo is at -134.7 dB, with a time shift of 0.5 and
            // a Doppler shift of -0.1 Hz. PRN 32 below uses the same values.
            agpsSatellites[prn28GpsMaxMultipath].MultipathEnabled = true;
            agpsSatellites[prn28GpsMaxMultipath].MultipathPower = PowerLog.FromDb(-134.7);
            agpsSatellites[prn28GpsMaxMultipath].MultipathTimeShift = 0.5;
            agpsSatellites[prn28GpsMaxMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            // Add mid multipath white noise
            var prn32GpsMidMultipath = new SpaceVehicleId(GnssStandard.Gps, 32);
            agpsSatellites.SetSatellitePower(prn32GpsMidMultipath, PowerLog.FromDbm(-128.5));
            agpsSatellites[prn32GpsMidMultipath].IsSimulated = true;
            agpsSatellites[prn32GpsMidMultipath].MultipathEnabled = true;
            agpsSatellites[prn32GpsMidMultipath].MultipathPower = PowerLog.FromDb(-134.7);
            agpsSatellites[prn32GpsMidMultipath].MultipathTimeShift = 0.5;
            agpsSatellites[prn32GpsMidMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            //Add Glonass non multipath satellite
            var prn5GlonassNonMultipath = new SpaceVehicleId(GnssStandard.Glonass, 5);
            // The GLONASS non-multipath satellite only gets a power level and simulation; it has
            // no multipath settings.
            agpsSatellites.SetSatellitePower(prn5GlonassNonMultipath, PowerLog.FromDbm(-131));

            agpsSatellites[prn5GlonassNonMultipath].IsSimulated = true;

            //Add Glonass default weak multipath satellite
            var prn10GlonassDefaultMultipath = new SpaceVehicleId(GnssStandard.Glonass, 10);
            agpsSatellites.SetSatellitePower(prn10GlonassDefaultMultipath, PowerLog.FromDbm(-131));
            agpsSatellites[prn10GlonassDefaultMultipath].IsSimulated = true;
            agpsSatellites[prn10GlonassDefaultMultipath].MultipathEnabled = true;
            // GLONASS multipath echoes use -143.7 dB, 9 dB below the GPS multipath level of -134.7
            // dB; the time and Doppler shifts match the GPS ones.
            agpsSatellites[prn10GlonassDefaultMultipath].MultipathPower = PowerLog.FromDb(-143.7);
            agpsSatellites[prn10GlonassDefaultMultipath].MultipathTimeShift = 0.5;
            agpsSatellites[prn10GlonassDefaultMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            //Add Glonass mid multipath satellite
            var prn20GlonassMidMultipath = new SpaceVehicleId(GnssStandard.Glonass, 20);
            agpsSatellites.SetSatellitePower(prn20GlonassMidMultipath, PowerLog.FromDbm(-131));
            agpsSatellites[prn20GlonassMidMultipath].IsSimulated = true;
            agpsSatellites[prn20GlonassMidMultipath].MultipathEnabled = true;
            agpsSatellites[prn20GlonassMidMultipath].MultipathPower = PowerLog.FromDb(-143.7);
            agpsSatellites[prn20GlonassMidMultipath].MultipathTimeShift = 0.5;
            agpsSatellites[prn20GlonassMidMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first scenario goes into slot 0, which is later read back for the reference
            // location.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, agpsScenario);

            // The second scenario repeats the same pattern of powers and multipath with other
            // satellites: GPS PRNs 1, 8 and 26 and GLONASS 8, 10 and 20.
            var agpsSupScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var agpsSES = agpsSupScenario.SatellitesCollection; //SatelliteEnvironmentSettings
            agpsSES.DeactivateAllSatellites();

            // Add non multipath ideal white noise
            var prn1GpsNonMultipath = new SpaceVehicleId(GnssStandard.Gps, 1);
            agpsSES.SetSatellitePower(prn1GpsNonMultipath, PowerLog.FromDbm(-128.5));
            agpsSES[prn1GpsNonMultipath].IsSimulated = true;

            // Add max multipath white noise
            var prn8GpsMaxMultipath = new SpaceVehicleId(GnssStandard.Gps, 8);
            agpsSES.SetSatellitePower(prn8GpsMaxMultipath, PowerLog.FromDbm(-128.5));
            agpsSES[prn8GpsMaxMultipath].IsSimulated = true;
            agpsSES[prn8GpsMaxMultipath].MultipathEnabled = true;
            agpsSES[prn8GpsMaxMultipath].MultipathPower = PowerLog.FromDb(-134.7);
            agpsSES[prn8GpsMaxMultipath].MultipathTimeShift = 0.5;
            agpsSES[prn8GpsMaxMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var prn26GpsMidMultipath = new SpaceVehicleId(GnssStandard.Gps, 26);
            agpsSES.SetSatellitePower(prn26GpsMidMultipath, PowerLog.FromDbm(-128.5));
            agpsSES[prn26GpsMidMultipath].IsSimulated = true;
            agpsSES[prn26GpsMidMultipath].MultipathEnabled = true;
            agpsSES[prn26GpsMidMultipath].MultipathPower = PowerLog.FromDb(-134.7);
            agpsSES[prn26GpsMidMultipath].MultipathTimeShift = 0.5;
            agpsSES[prn26GpsMidMultipath].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //Add Glonass non multipath satellite
            var prn8GlonassNonMultipath = new SpaceVehicleId(GnssStandard.Glonass, 8);
            agpsSES.SetSatellitePower(prn8GlonassNonMultipath, PowerLog.FromDbm(-131));
            agpsSES[prn8GlonassNonMultipath].IsSimulated = true;

            //Add Glonass default weak multipath satellite
            var prn10GlonassDefaultMultipath1 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            agpsSES.SetSatellitePower(prn10GlonassDefaultMultipath1, PowerLog.FromDbm(-131));
            agpsSES[prn10GlonassDefaultMultipath1].IsSimulated = true;
            agpsSES[prn10GlonassDefaultMultipath1].MultipathEnabled = true;
            agpsSES[prn10GlonassDefaultMultipath1].MultipathPower = PowerLog.FromDb(-143.7);
            agpsSES[prn10GlonassDefaultMultipath1].MultipathTimeShift = 0.5;
            agpsSES[prn10GlonassDefaultMultipath1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //Add Glonass mid multipath satellite
            var prn20GlonassMidMultipath1 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            agpsSES.SetSatellitePower(prn20GlonassMidMultipath1, PowerLog.FromDbm(-131));
            agpsSES[prn20GlonassMidMultipath1].IsSimulated = true;
            agpsSES[prn20GlonassMidMultipath1].MultipathEnabled = true;
            agpsSES[prn20GlonassMidMultipath1].MultipathPower = PowerLog.FromDb(-143.7);
            agpsSES[prn20GlonassMidMultipath1].MultipathTimeShift = 0.5;
            agpsSES[prn20GlonassMidMultipath1].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The second scenario goes into slot 1 after slot 0 is filled, so both indices exist
            // when the active scenario is chosen.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, agpsSupScenario);
            
            // Index 1 makes the second scenario the active one, so the scenario times below come
            // from it.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read after ActiveScenario is set, so this is the scenario stored at index 1.
            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day, 86400 s. For example, 200000 s
            // of the week gives 200000 - 172800 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0 even though scenario 1 is active.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance may be off by up to 1800 ms, and the time jump is 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS fields ask for a horizontal accuracy value of 19 and a response time of
            // zero.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(0);

            // Time assistance is sent on demand, and the report is a single shot; sigma evaluation
            // is off, so the sigma limits below are set but not used for evaluation here.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.OnDemand;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.VeryOften;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // A random position is drawn between 0 and 500 m above sea level and within 3000 m of
            // the reference position, under the 3GPP test case named here.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);                              // MinOverSeaLevel
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);                            // MaxOverSeaLevel 
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);      // SectorRadius 
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts_37_571_1_ch_7_6;                        // Subtest == 5

            // Pass limits: a response within 20.3 s and a horizontal error of at most 101.3 m.
            // There is no residual limit, and the iteration count is zero. The two sigma items
            // pair 1 sigma with 50 and 67, and 3 sigma with 100 and 95.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0U,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem( XSigma.Sigma1, 50, 67 ),
                    new SigmaXitem( XSigma.Sigma3, 100, 95 ),
                },
                NumberOfIterations = 0,
            };

            // Runs last, so the helper receives LbsSettings with every value above already set.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }

        #endregion
    }
}
