/*
 * Defines a GNSS positioning testcase on an EN-DC setup with one LTE cell and one FR1 NR cell,
 * with both GPS and GLONASS satellites simulated. The constructor fills the metadata.
 * ConfigureTestplanEditor declares which cells, bands and enum values the testplan editor offers.
 * InitializeSettings builds the cell, network, sub-test, LBS and limit settings in a fixed order,
 * because later steps read what earlier ones set. Sub-tests reuse the cell settings, the active
 * scenario must already be inserted before it is read, and the final default-initialization call
 * runs after every explicit LBS value is set.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Represents the testcase KC112/Ts37_571 13.3-5_UPL.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_5_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_3_5_UPL"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_5_UPL()
        {
            // TestCaseId extracted from Testconditions.Condition.id in testcases.xml
            var guid = new Guid("DFD20328-6A5B-4EC8-ABCD-E415818BEABC");

            // The version is parsed in strict SemVer style from the build-generated
            // GitVersionInformation.SemVer, so a non-strict version string would throw here.
            // Visibility is looked up for this testcase's GUID in the release definition.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-5_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS & A-GLO Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
				SpecificationData = Specifications.Ts37_571_1,
                
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),

                /* Soll tesetcase sichtbar sein? */
                IsVisibleWhenLicenseMissing = true,
                };

        }
    
        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testplan editor.
        /// </summary>
        /// <param name="configurator">The configurator.</param>
        /// <exception cref="System.ArgumentNullException">configurator;configurator is null in ConfigureTestplanEditor</exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any editor setup happens, so no partial
            // configuration is left behind.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Declares two cells in EN-DC mode; the returned scenario object is used below to set
            // up both the LTE cell and the NR cell.
            var scenario = configurator
                .SetupCellScenario(numberOfCells: 2)
                .SetupEnDc();

            scenario
                .SetupLteCell()
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR cell at index 1 gets per-band bandwidths, and its band list keeps only FR1
            // values while dropping the None placeholder.
            scenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The Rnd options are added only when the R&D availability check passes. They enable
            // every bandwidth and low, mid and high channels on LTE cell 0 and NR cell 1.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario
                    .SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                scenario
                    .SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh. The Rnd view
            // offers all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Restricts the positioning methods to UE-based and UE-assisted, and the Rnd view
            // offers both.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted) // for downlink testcase only UeBased and UeAssisted are available
                .Rnd.All();

            // LPP and LCS-AP/LPP are the only protocols. The Rnd view applies the same two-value
            // filter instead of All.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LcsApLpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.LcsApLpp);
        }

        /// <summary>
        /// Initializes the settings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The array order sets the cell indices: LTE at 0 and NR at 1, which matches
            // SetupNrCell(1) in the editor setup. Both cells use PCI 0, SISO in both directions,
            // no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },

                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Option3 is the EN-DC deployment with an LTE anchor and an NR secondary cell. EPS
            // fallback stays off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with a single time step and a 60 s timeout. This must follow the
            // CellSettings assignment, because it casts those same cell objects into the time
            // step's cell list.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The reference location set here (0° latitude, 0° longitude, 0 m altitude) is only a
            // starting value. It is replaced later by the default reference position of scenario
            // 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                // Network settings
                ReferenceLocation = new LocationSpherical(longitude: 0, latitude: 0, altitude: (Length)0),
                SignalingTransport = SignalingTransportMethod.WithGnss,

                AngleFormat = PositionAngleFormat.Degree,


            };

            #region UPL

            // Insert GNSS test scenario
            IGnssTestScenario testScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5).CreateWriteableCopy();
            // The satellites of the writable scenario returned by CreateWriteableCopy are edited
            // below. DeactivateAllSatellites then clears them, so only the six set up explicitly
            // afterwards are present.
            SatelliteCollection satelliteCollection = testScenario.SatellitesCollection;

            // Clear all satellites
            satelliteCollection.DeactivateAllSatellites();

            // Add Gps satellites
            var gpsSat1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Each satellite gets its power first and is then marked as simulated. GPS satellites
            // use -128.5, and the GLONASS satellites below use -131.0, which is 2.5 dB lower.
            satelliteCollection.SetSatellitePower(gpsSat1, new PowerLog(-128.5));
            satelliteCollection[gpsSat1].IsSimulated = true;

            var gpsSat2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection.SetSatellitePower(gpsSat2, new PowerLog(-128.5));
            satelliteCollection[gpsSat2].IsSimulated = true;

            var gpsSat3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(gpsSat3, new PowerLog(-128.5));
            satelliteCollection[gpsSat3].IsSimulated = true;

            // Add Glonass satellites
            var glonassSat1 = new SpaceVehicleId(GnssStandard.Glonass, 5);
            // GLONASS satellites 5, 10 and 20 join GPS 20, 28 and 32, giving three satellites per
            // system in scenario 1.
            satelliteCollection.SetSatellitePower(glonassSat1, new PowerLog(-131.0));
            satelliteCollection[glonassSat1].IsSimulated = true;

            var glonassSat2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection.SetSatellitePower(glonassSat2, new PowerLog(-131.0));
            satelliteCollection[glonassSat2].IsSimulated = true;

            var glonassSat3 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(glonassSat3, new PowerLog(-131.0));
            satelliteCollection[glonassSat3].IsSimulated = true;

            // Append GNSS test scenario
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Insert GNSS test scenario
            testScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5).CreateWriteableCopy();
            // The second scenario repeats the same steps with its own satellite set: GPS 1, 8 and
            // 26, and GLONASS 8, 10 and 20, at the same powers as before.
            satelliteCollection = testScenario.SatellitesCollection;

            // Clear all satellites
            satelliteCollection.DeactivateAllSatellites();

            // Add Gps satellites
            var gpsSat4 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection.SetSatellitePower(gpsSat4, new PowerLog(-128.5));
            satelliteCollection[gpsSat4].IsSimulated = true;

            var gpsSat5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection.SetSatellitePower(gpsSat5, new PowerLog(-128.5));
            satelliteCollection[gpsSat5].IsSimulated = true;

            var gpsSat6 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCollection.SetSatellitePower(gpsSat6, new PowerLog(-128.5));
            satelliteCollection[gpsSat6].IsSimulated = true;

            // Add Glonass satellites
            var glonassSat4 = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satelliteCollection.SetSatellitePower(glonassSat4, new PowerLog(-131.0));
            satelliteCollection[glonassSat4].IsSimulated = true;

            var glonassSat5 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection.SetSatellitePower(glonassSat5, new PowerLog(-131.0));
            satelliteCollection[glonassSat5].IsSimulated = true;

            var glonassSat6 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection.SetSatellitePower(glonassSat6, new PowerLog(-131.0));
            satelliteCollection[glonassSat6].IsSimulated = true;

            // Append GNSS test scenario
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario);

            // The second scenario is used here
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // ActiveScenario = 1 selects the scenario inserted at index 1. Its nominal start time
            // drives the measurement timing below.
            IGnssTestScenario selectedTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // Test case on GNSS simulator
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PositioningMethodTest;

            //Measurement settings
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo GnssTime.DaySeconds. For example, if
            // DaySeconds is 86400, a time of week of 200000 s gives 200000 − 172800 = 27200 s,
            // about 07:33.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedTestScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position is read from scenario index 0 even though index 1 is active.
            // It overwrites the placeholder location set in the container initializer.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; //default
            // The time-of-day assistance may be off by at most 1800 ms.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); //yet not used for TestCase3Gpp != 6
            // The LPP QoS information elements request a horizontal accuracy value of 6 and a 20 s
            // response time. The response-time limit below allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.IExAndTodGsmOrRtd;
            // ETC reset messages are sent with the 50 percent ODM option, and reporting is
            // single-shot per fix.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.With50PercentOdm;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off here, the fixed HorizontalAccuracy and ResponseTimeLimit
            // values are the ones set as limits below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test locations stay within 3000 m of the reference position, at altitudes
            // from 0 m to 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();

            // Selects the 3GPP horizontal-accuracy conformance procedure, which is the value the
            // TimeJump4ToD comment above refers to.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.HorizontalAccuracyConformance;
            #endregion


            #region UPL Limits

            // Pass limits are 16.3 m horizontal accuracy and 20.3 s response time. Two Sigma67
            // entries, (50, 67) and (100, 95), are listed. Residual checks are disabled by a zero
            // minimum count and null bounds, and the iteration count is 0.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                // run a 95% limit with 16.3m and 20.3 seconds. These are the values from the lab tests for the Mmw.
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.Sigma67, 50, 67), new SigmaXitem(XSigma.Sigma67, 100, 95) },
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                NumberOfIterations = 0,

            };
            #endregion

            // Default initializations
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
