/*
 * Defines one NR FR1 GNSS positioning accuracy testcase with three parts: a constructor that fills
 * its metadata, an editor setup that limits which bands, environmental conditions, positioning
 * methods and signaling protocols can be chosen, and InitializeSettings, which builds the cell,
 * network, subtest, LBS, GNSS and limit settings. Inside InitializeSettings the order of steps
 * matters. The cell settings must exist before the subtest casts them into time-step cells, and
 * both GNSS scenarios must be inserted before the active one is selected and read back to derive
 * the scenario time. The finished LbsSettings are then handed to a container initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Semver;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages;
using VelreFen.Contest.CmxPerf.Lbs.Scenario;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_5_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_5_B_UPL()
        {
            // The same GUID is used for both TestcaseId and the release visibility lookup, so
            // changing it changes whether the testcase is visible.
            var testcaseId = new Guid("232DA415-8D4B-49D6-A7CD-DAE52D8C5AE5");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-5_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Nominal Accuracy SA FR1 Uplane",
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
        /// This is a settable override. The constructor assigns it, so each instance starts with
        /// the metadata built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #region TestplanEditor

        /// <summary>
        /// The testplan editor configuration for this testcase
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Only one cell is set up. The band filter keeps FR1 values only and also drops the
            // NrBand.None placeholder, which would otherwise pass the first condition if it were
            // part of that set.
            var paramCellSetup = configurator.SetupCellScenario(numberOfCells: 1);
            paramCellSetup.SetupNrCell()
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);              
                            
            // The extra options are layered onto the same NR cell only when
            // GetRnDAvailabilityForTestCase returns true: all bandwidths, plus low, mid and high
            // channel types. Otherwise only the filtered FR1 bands and per-band bandwidths apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                paramCellSetup.SetupNrCell().Rnd
                            .EnableAllBandwidths()
                            .SetChannelTypeLowMidHigh()
                            .Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh. The Rnd branch
            // then takes All() of them.
            configurator
            .EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn ||
                         x == EnvironmentalCondition.Ll ||
                         x == EnvironmentalCondition.Ln ||
                         x == EnvironmentalCondition.Lh)
            .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssistedGnssFr1 ||
                x == GnssPositioningMethod.UeAssistedAgloFr1)
                .Rnd.All();

            // Offers only LPP over LTE and LPP over NR. Unlike the two loops above, the Rnd branch
            // repeats the same filter instead of calling All().
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppOverLte ||
                             x == SignalingProtocolType.LppOverNr)
                .Rnd.Filter(x => x == SignalingProtocolType.LppOverLte ||
                                     x == SignalingProtocolType.LppOverNr);
        }

        #endregion TestplanEditor

        #region Initalization Settings

        /// <summary>
        /// Fills Settings block by block, and later blocks read earlier ones. SubTests reuses
        /// CellSettings, and the measurement time and reference location are taken from the
        /// inserted GNSS scenarios. Keep this order when moving code.
        /// </summary>
        protected override void InitializeSettings()
        {            
            #region Cell Settings
            // Exactly one NR cell: PCI 0, SISO in both directions, noise off, -85 dBm downlink.
            // Because the array has one element, the single time step below gets one cell.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                   PhysicalCellId = 0,

                   DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                   UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,

                   NoiseEnabled = false,
                   DownlinkPower = -85.dBm(),
                },
            };
            #endregion Cell Settings

            #region Lbs Settings
            // Sets deployment Option2 with EPS fallback disabled for the whole testcase.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = (false),
            };
            #region SubTest settings 
            // One subtest with a single 60 s time step. Cast<TimeStepCellSettings> is evaluated
            // immediately by ToArray, so if any cell object is not a TimeStepCellSettings, an
            // InvalidCastException is thrown here rather than later.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
            #endregion SubTest settings 

            // This zero reference location is only a starting value. It is overwritten below with
            // scenario 0's DefaultReferencePosition.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0.DegreesToContest(), 0.0.DegreesToContest(), Length.FromMeters(0.0)),

                SignalingTransport = SignalingTransportMethod.GnssOverFtp,
                AngleFormat = PositionAngleFormat.LlaDecimalDegree,
            };
            #endregion Lbs Settings

            #region GNSS Settings            

            //loading the default settings from Container...
            IGnssTestScenario firstScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();

            SatelliteCollection satellites = firstScenario.SatellitesCollection;
            // All satellites are deactivated first, so only the ones configured next get a power
            // level and the simulated flag. For the first scenario these are GPS 20, 28 and 32 at
            // -128.5 dBm and GLONASS 5, 10 and 20 at -131.0 dBm.
            satellites.DeactivateAllSatellites();

            SpaceVehicleId id = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            // The first scenario goes in at index 0, which the reference-location lookup below
            // reads back.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, firstScenario);

            // The second scenario follows the same pattern with different satellites: GPS 1, 8 and
            // 26 at -128.5 dBm, and GLONASS 8, 10 and 20 at -131.0 dBm.
            IGnssTestScenario secondScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();

            satellites = secondScenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();

            id = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites.SetSatellitePower(id, -128.5.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellites.SetSatellitePower(id, -131.0.dBm());
            satellites[id].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

            // Index 1 selects the second scenario, so its nominal start time drives
            // ScenarioDateTime and TimeOfDay. The reference location, however, comes from scenario
            // 0. Changing the active index changes only the time source, not the location.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario nav_Scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceSimulated;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = nav_Scenario.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 seconds, one day. For example, a
            // time of week of 100000 s gives 100000 % 86400 = 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = (TimeSpan.FromSeconds(nav_Scenario.NominalStartTime.GpsTimeOfWeek % (60 * 60 * 24)));

            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // These LPP QoS values are what the UE is asked for. The limits below allow 20.3 s
            // against this 20 s response time, a 0.3 s margin.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToeTf;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtBegining;

            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The altitude window is 0 to 500 m, and the random location offset from the reference
            // position can be at most 3000 m.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();

            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // This selects the 3GPP case 7.8.5, which matches the subclause 7 subtest 5 scenario
            // templates loaded above.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_7_8_5;
            #endregion GNSS Settings

            #region Lbsbs Limits

            // Pass criteria are a response within 20.3 s and horizontal error within 16.3 m. The
            // residual checks are left open, with a minimum count of 0 and both bounds null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),

                MinimumNumberOfResiduals = 0,

                MaximumResidual = null,
                MinimumResidual = null,

                // Not Used
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    { new SigmaXitem(XSigma.Sigma1 , 50, 67) },
                    { new SigmaXitem(XSigma.Sigma1 , 100, 95) },
                },

                NumberOfIterations = (0),
            };

            #endregion Lbsbs Limits

            //Checking for Licnse related issues and supress lbs specific testcases if needed
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);            
        }       
        #endregion Initalization Settings
    }
}
