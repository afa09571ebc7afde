/*
 * Defines one location test case that pairs an LTE cell with an NR cell and checks GNSS position
 * fixes made during an emergency call. The constructor fixes the test case metadata.
 * ConfigureTestplanEditor narrows what a test plan may pick: band 12 for LTE, n2 for NR,
 * environmental condition Nn, MS-based positioning and LPP only, with wider choices when the R&D
 * check passes. InitializeSettings fills the shared Settings object in a set order. Cells come
 * first because the sub-test copies them, both GNSS scenarios are inserted before one is made
 * active and read back, and the default container step runs last.
 */
using System;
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
#region Class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8619
    /// <summary>
    ///  E911 test cases are derived from the 3GPP™ TS 36.355 v15.0.0 specification.The generic Performance IOT test case as per 3GPP™ TS 36.509 requires the capabilities to validate the GPS ± cellular network assisted position estimation of a UE supporting Location Services (LCS). The test case environment shall consist of a radio environment simulator (RF), and the LBS Component Test System. Refer IMT_LOC_Incremental_Report_v21.docx Section 6.2 and 3GPP™ TS 36.355 v15.0.0 Appendix E.1.1 for Network Configuration Table.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8619 
        : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Create a new instance of <see cref="LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8619" />.
        /// </summary>
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8619()
        {
            // One GUID serves as both TestcaseId and the key for the release visibility check, so
            // a change here changes both.
            var testcaseId = new Guid("0F0BF375-1995-4537-AC2F-0DF96D7CE70F");

            // SemVersion.Parse with the Strict style throws if the build's SemVer string is not
            // strict semantic-version syntax, so a bad version string fails in the constructor.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8619",
                TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "VoLTE E911 MS-Based Nominal Accuracy with valid UICC - Band 12 & 5G Band n2",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc cref="IContestTestcase.Metadata" />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc cref="IContestTestcaseWithTestplanEditorWizard.ConfigureTestplanEditor" />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any cell or loop setup runs on the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a two-cell scenario in EN-DC form; the returned object is then used to set
            // up cell 0 as LTE and cell 1 as NR.
            var cell = configurator.SetupCellScenario(2)  
                        
                        .SetupEnDc(1,1);
                        // The normal LTE choice takes bandwidths from the per-band provider and
                        // allows only FDD band 12.
                        cell.SetupLteCell(0)
                            .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                            .FilterBands(x => x == LteBand.Fdd12);
                        // The normal NR choice is pinned to 10 MHz as both the bandwidth and the
                        // preferred or maximum bandwidth, and allows only band n2.
                        cell.SetupNrCell(1)
                            .SetBandwidth(NrChannelBandwidth.MHz10)
                            .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                            .FilterBands(x => x == NrBand.N2);
                      
            // Only when R&D availability is reported for this test case does the Rnd layer open
            // every bandwidth and the low, mid and high channels; the bands stay the same as in
            // the normal setup.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupLteCell(0).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .FilterBands(x => x == LteBand.Fdd12);
                
                cell.SetupNrCell(1).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .FilterBands(x => x == NrBand.N2);

            }
            
            // Normal plans get only the Nn condition, while Rnd.All() leaves every
            // EnvironmentalCondition value open to R&D.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            // Same pattern: normal plans run MS-based only, and R&D may pick any
            // GnssPositioningMethod.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.MsBased)
                        .Rnd.All();

            // Both the normal and the Rnd filter allow only LPP.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc cref="LbsSignalingTestcaseBase.InitializeSettings" />
        protected override void InitializeSettings()
        {
            // The array lists LTE first and NR second, the same order as cell indices 0 and 1 in
            // ConfigureTestplanEditor. Both cells run SISO on both links, with noise off and a
            // downlink power of -85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0x00000000u,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0x00000000u,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };
            
            #region Setting Network Settings

            // Option3 is the LTE-anchored NR deployment that matches the EN-DC cell pair, and EPS
            // fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {    
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            #endregion

            #region Setting SubTest Settings

            // One sub-test with one time step. It must be built after CellSettings is assigned,
            // because it reads that array.
            Settings.SubTests = new SubTestContainer[]
                {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                        // Cast throws InvalidCastException unless each cell settings object is
                        // also a TimeStepCellSettings. ToArray then takes the cells as they are at
                        // this point.
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            #endregion 

            #region Setting Gnss Settings

            // This reference location is a placeholder; it is replaced further down with the
            // default position of GNSS scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.Decimal
            };
            
            // The satellite edits below are made on the copy returned by CreateWriteableCopy, not
            // on the static scenario object.
            var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            
            var satellites1 = gnssTestScenario.SatellitesCollection;
            // Every satellite is cleared first, so the set that is powered and simulated is
            // exactly GPS 1, 4, 11, 17, 19, 20, 23 and 28.
            satellites1.DeactivateAllSatellites();

            // Each block follows the same steps: build the GPS ID, set its power to -130, then
            // look up the same ID and mark it simulated.
            var spaceVehicleIdGps1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites1.SetSatellitePower(spaceVehicleIdGps1, new PowerLog(-130));
            satellites1[spaceVehicleIdGps1].IsSimulated = true;
            
            var spaceVehicleIdGps4 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellites1.SetSatellitePower(spaceVehicleIdGps4, new PowerLog(-130));
            satellites1[spaceVehicleIdGps4].IsSimulated = true;
            
            var spaceVehicleIdGps11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites1.SetSatellitePower(spaceVehicleIdGps11, new PowerLog(-130));
            satellites1[spaceVehicleIdGps11].IsSimulated = true;
            
            var spaceVehicleIdGps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites1.SetSatellitePower(spaceVehicleIdGps17, new PowerLog(-130));
            satellites1[spaceVehicleIdGps17].IsSimulated = true;
            
            var spaceVehicleIdGps19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites1.SetSatellitePower(spaceVehicleIdGps19, new PowerLog(-130));
            satellites1[spaceVehicleIdGps19].IsSimulated = true;
            
            var spaceVehicleIdGps20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites1.SetSatellitePower(spaceVehicleIdGps20, new PowerLog(-130));
            satellites1[spaceVehicleIdGps20].IsSimulated = true;
            
            var spaceVehicleIdGps23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites1.SetSatellitePower(spaceVehicleIdGps23, new PowerLog(-130));
            satellites1[spaceVehicleIdGps23].IsSimulated = true;
            
            var spaceVehicleIdGps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites1.SetSatellitePower(spaceVehicleIdGps28, new PowerLog(-130));
            satellites1[spaceVehicleIdGps28].IsSimulated = true;
            
            // The scenario goes in at index 0; that index is what GetTestScenario(0) reads later
            // for the reference position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
            
            
            // The second scenario follows the same steps with another set of eight GPS satellites
            // (1, 7, 8, 15, 17, 26, 27, 28). It shares 1, 17 and 28 with the first.
            var gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            
            var satellites2 = gnssTestScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();

            // The letter suffixes A to H only number the blocks; the second argument holds the
            // satellite numbers.
            var spaceVehicleIdGpsA = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(spaceVehicleIdGpsA, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsA].IsSimulated = true;
            
            var spaceVehicleIdGpsB = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites2.SetSatellitePower(spaceVehicleIdGpsB, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsB].IsSimulated = true;
            
            var spaceVehicleIdGpsC = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(spaceVehicleIdGpsC, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsC].IsSimulated = true;
            
            var spaceVehicleIdGpsD = new SpaceVehicleId(GnssStandard.Gps, 15);
            satellites2.SetSatellitePower(spaceVehicleIdGpsD, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsD].IsSimulated = true;
            
            var spaceVehicleIdGpsE = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites2.SetSatellitePower(spaceVehicleIdGpsE, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsE].IsSimulated = true;
            
            var spaceVehicleIdGpsF = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites2.SetSatellitePower(spaceVehicleIdGpsF, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsF].IsSimulated = true;
            
            var spaceVehicleIdGpsG = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites2.SetSatellitePower(spaceVehicleIdGpsG, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsG].IsSimulated = true;
            
            var spaceVehicleIdGpsH = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites2.SetSatellitePower(spaceVehicleIdGpsH, new PowerLog(-130));
            satellites2[spaceVehicleIdGpsH].IsSimulated = true;
            
            // Inserted at index 1, the index that ActiveScenario selects below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
            
            // With the flag at 241, an emergency call is both used and required in this test.
            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;
            
            #endregion

            #region Setting Active Gnss and Lbs Settings

            // Must follow both inserts: index 1 selects the second scenario, and GetActiveScenario
            // returns that scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.E911;
            
            // Both the scenario date-time and the time of day come from the active scenario's
            // nominal start time.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo by the 86400 seconds in a day turns a time of week into seconds into the
            // current day. For example, a time of week of 100000 s gives 100000 % 86400 = 13600 s,
            // which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            
            // Overwrites the zero location set above with scenario 0's default position. Scenario
            // 0 is used even though scenario 1 is active.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day assistance may be off by at most 1800 ms, and the time jump is 120
            // s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            // The LPP QoS asks for a 20 s response time; the response-time limit below allows 20.3
            // s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GsmTime;
            // The ETC reset is sent after one fix in each measurement set, and each request is a
            // single-shot report.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterOneFixPerMeasurementSet;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, but the limits below still carry sigma
            // entries.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The allowed altitude runs from 0 to 500 m, and the random location offset from the
            // reference position is at most 3000 m.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTest3;
            #endregion
            
            #region Setting Limits
            
            // The pass limits are a 20.3 s response time and 31.3 m horizontal accuracy. With a
            // minimum of 0 and no upper or lower bound, residuals are not limited. The two sigma
            // entries are passed exactly as given.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                    {new SigmaXitem(XSigma.TwoDimensionalDistance,50, 67),new SigmaXitem(XSigma.TwoDimensionalDistance,100, 95)},
                NumberOfIterations = 0
            };
            
            #endregion
            
            // Called last, once every LbsSettings field above has been set, so the
            // default-container step works on the finished settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
#endregion
}
