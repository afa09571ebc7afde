/*
 * Builds one GNSS signaling test case that runs over an EN-DC setup with an LTE anchor cell and an
 * FR2 NR cell. The constructor fixes the test metadata. ConfigureTestplanEditor declares which
 * cells, bands and loop values the test plan editor offers. InitializeSettings fills the shared
 * Settings container in a fixed order: cells, network, one subtest, LBS options, two multipath GPS
 * scenarios, and limits. It then passes the LBS part to a default initializer. Later steps read
 * values set by earlier ones, so the order inside InitializeSettings matters.
 */
using System;
using System.Collections.Generic;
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    /// <summary>
    /// Sealed leaf of LbsGnssSignalingTestcaseBase; all of its behaviour comes from the three
    /// overrides below plus the constructor.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_5_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Creates Metadata once per instance. The same Guid serves as TestcaseId and as the key
        /// for ReleaseDefinition.IsInRelease, so changing it changes both identity and visibility.
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_5_1()
        {
            Guid testcaseId = new Guid("C6BD1F50-9127-4BAC-8858-33E7476026AE");

            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.5-1",
                TestcaseVersion        = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription    = "A-GPS L1 C/A Multi Path EN-DC Fr2 CPlane",
                TestcaseId             = testcaseId,
                RadioAccessTechnologies= "Lte,Nr",
                RsProductInformation   = Products.KC211,
                SpecificationData      = Specifications.Ts37_571_1,
                IsVisible              = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned by the constructor; the setter stays public because the overridden property
        /// declares one.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {

            // Rejects a null configurator before any editor setup happens, so the editor is never
            // left half configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator),"configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are requested; the calls below address the result by index, 0 as the LTE
            // cell and 1 as the NR cell.
            var cellconfigurator = configurator.SetupCellScenario(2).
                SetupEnDc(1, 1);
            cellconfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only bands listed in NrBandExtensions.EnumValuesFr2 remain selectable for the NR
            // cell, and NrBand.None is excluded explicitly even if that list contains it.
            cellconfigurator.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            //RnD
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when GetRnDAvailabilityForTestCase returns true; it widens the LTE
                // cell's Rnd options to all bandwidths and low/mid/high channels, and Nop() closes
                // the chain.
                cellconfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths()  // RND only LBs; for release0 and release1
                                                                             .SetChannelTypeLowMidHigh()
                                                                             .Nop();
                // Same Rnd widening for the NR cell at index 1; the FR2 band filter above still
                // applies to it.
                cellconfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths()   // RND only LBs; for release0 and release1
                                                                             .SetChannelTypeLowMidHigh()
                                                                             .Nop();

            }

            // Limits the environmental loop to four values (Nn, Ll, Ln, Lh) and then calls
            // Rnd.All() on the filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Only the UE-assisted and UE-based positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased).Rnd.All();
            // PureSignaling is the only protocol type, and the same filter is applied again on the
            // Rnd side so that side offers nothing else either.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.PureSignaling).Rnd.Filter(x => x == SignalingProtocolType.PureSignaling);
        }


        /// <summary>
        /// Populates Settings step by step. The subtest reads CellSettings, and the measurement
        /// times read the active scenario, so those assignments must stay after the ones they
        /// depend on.
        /// </summary>
        protected override void InitializeSettings()
        {
            var container = Settings;

            // The array order, LTE then NR, matches cell indices 0 and 1 used in
            // ConfigureTestplanEditor. Both cells are SISO, noise-free, at -85 dBm, and use
            // physical cell id 0.
            container.CellSettings = new ICellSettingsCommon[]
                                     {
                                         new LteCellSettings
                                         {
                                             PhysicalCellId = 0,
                                             DownlinkAntennaSystem = AntennaSystem.Siso,
                                             UplinkAntennaSystem = AntennaSystem.Siso,
                                             NoiseEnabled = false,
                                             DownlinkPower = (-85.0).dBm()
                                         },
                                         new NrCellSettings
                                         {
                                             PhysicalCellId = 0,
                                             DownlinkAntennaSystem = AntennaSystem.Siso,
                                             UplinkAntennaSystem = AntennaSystem.Siso,
                                             NoiseEnabled = false,
                                             DownlinkPower = (-85.0).dBm()
                                         }
                                     };
            // Option3 deployment matches the EN-DC cell setup, with EPS fallback switched off.
            container.NetworkSettings = new NetworkSettingsContainer
                                        {
                                            DeploymentOption = NetworkArchitectureDeployment.Option3,
                                            EpsFallBack = false
                                        };

            // A single subtest with one time step whose per-cell settings are the cell objects
            // above. Cast<TimeStepCellSettings>() throws InvalidCastException unless both cell
            // settings types derive from TimeStepCellSettings.
            container.SubTests = new[] {
                new SubTestContainer {
                    TimeSteps =  new[] { new TimeStepSettings {
                        Timeout = TimeSpan.FromSeconds(60), // TS37.571-1 F.4.2.4 "After GNSS calibration in step 5.18, the next eCID measurement should not be performed before ~60 s"
                        Cells=container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                    }},

            } };

            // LBS settings
            container.LbsSettings = new LbsSettingsContainer
                                    {
                                        ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                        SignalingTransport = SignalingTransportMethod.Dsd,
                                        AngleFormat = PositionAngleFormat.Decimal,

                                    };


            // TestCase0Scenario1Low
            var GnssTestScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            //to prevent not set active satellite warnings, deactivate all satellites
            //and then activate only the ones, which are needed
            SatelliteCollection satellites1 = GnssTestScenario1.SatellitesCollection;
            // After this call only satellites set explicitly below take part. Each one gets a
            // power of -130, is marked as simulated, and for multipath satellites also gets its
            // multipath values.
            satellites1.DeactivateAllSatellites();
            // Only GPS satellite numbers 1, 17, 19, 23 and 28 are active in this scenario.
            SpaceVehicleId vehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellites1.SetSatellitePower(vehicleId11, new PowerLog(-130.0));
            satellites1[vehicleId11].IsSimulated = true;
            SpaceVehicleId vehicleId17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellites1.SetSatellitePower(vehicleId17, new PowerLog(-130.0));
            satellites1[vehicleId17].IsSimulated = true;
            SpaceVehicleId vehicleId19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellites1.SetSatellitePower(vehicleId19, new PowerLog(-130.0));
            satellites1[vehicleId19].IsSimulated = true;
            // Satellites 19, 23 and 28 carry a multipath copy at -136.2, which is 6.2 below their
            // -130 direct power, with time shift 0.5.
            satellites1[vehicleId19].MultipathEnabled = true;
            satellites1[vehicleId19].MultipathPower = new PowerLog( -136.2);
            satellites1[vehicleId19].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites1[vehicleId19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId  vehicleId23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellites1.SetSatellitePower(vehicleId23, new PowerLog(-130.0));
            satellites1[vehicleId23].IsSimulated = true;
            satellites1[vehicleId23].MultipathEnabled = true;
            satellites1[vehicleId23].MultipathPower = new PowerLog( -136.2);
            satellites1[vehicleId23].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites1[vehicleId23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId vehicleId28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellites1.SetSatellitePower(vehicleId28, new PowerLog(-130.0));
            satellites1[vehicleId28].IsSimulated = true;
            satellites1[vehicleId28].MultipathEnabled = true;
            satellites1[vehicleId28].MultipathPower = new PowerLog( -136.2);
            satellites1[vehicleId28].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites1[vehicleId28].MultipathDopplerShift = Frequency.FromHertz(-0.1);



            // TestCase0Scenario2High
            var GnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // Second scenario, built from its own writable copy so that it does not share
            // satellite objects with the first. The same deactivate-then-activate pattern is used
            // here.
            SatelliteCollection satellites2 = GnssTestScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();
            // The variable names vehicleId31 to vehicleId35 are not satellite numbers. The active
            // satellites here are GPS 1, 7, 8, 17 and 27.
            SpaceVehicleId vehicleId31 = new SpaceVehicleId (GnssStandard.Gps, 1, -1);
            satellites2.SetSatellitePower(vehicleId31, new PowerLog(-130.0));
            satellites2[vehicleId31].IsSimulated = true;
            SpaceVehicleId vehicleId32 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellites2.SetSatellitePower(vehicleId32, new PowerLog(-130.0));
            satellites2[vehicleId32].IsSimulated = true;
            SpaceVehicleId vehicleId33 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellites2.SetSatellitePower(vehicleId33, new PowerLog(-130.0));
            satellites2[vehicleId33].IsSimulated = true;
            // Satellites 8, 17 and 27 carry multipath with the same -136.2 power, 0.5 shift and
            // -0.1 Hz Doppler as in the first scenario.
            satellites2[vehicleId33].MultipathEnabled = true;
            satellites2[vehicleId33].MultipathPower = new PowerLog(-136.2);
            satellites2[vehicleId33].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites2[vehicleId33].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            SpaceVehicleId vehicleId34 = new SpaceVehicleId ( GnssStandard.Gps, 17, -1);
            satellites2.SetSatellitePower(vehicleId34, new PowerLog(-130.0));
            satellites2[vehicleId34].IsSimulated = true;
            satellites2[vehicleId34].MultipathEnabled = true;
            satellites2[vehicleId34].MultipathPower = new PowerLog(-136.2);
            satellites2[vehicleId34].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites2[vehicleId34].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            SpaceVehicleId vehicleId35 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellites2.SetSatellitePower(vehicleId35, new PowerLog(-130.0));
            satellites2[vehicleId35].IsSimulated = true;
            satellites2[vehicleId35].MultipathEnabled = true;
            satellites2[vehicleId35].MultipathPower = new PowerLog(-136.2);
            satellites2[vehicleId35].MultipathTimeShift = 0.5;
            //SInce we do not know a default frequency for the Multipath Doppler shift, the frequencies value must be given
            satellites2[vehicleId35].MultipathDopplerShift = Frequency.FromHertz(-0.1);






            // TestCase0Scenario1
            container.LbsSettings.GnssSettings.InsertTestScenario(0, GnssTestScenario1);

            // TestCase0Scenario2
            container.LbsSettings.GnssSettings.InsertTestScenario(1, GnssTestScenario2);

            // The scenarios were inserted at indices 0 and 1, so ActiveScenario = 1 selects
            // GnssTestScenario2. GetActiveScenario is called only after this assignment, so
            // activeScenario is that second scenario.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.TestScenario;
            // Both the scenario date and the time of day come from the active scenario's nominal
            // start.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is GPS time of week modulo 86400 seconds. For example, a time of week of
            // 100000 s gives 13600 s, which is 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (60 * 60 * 24));
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Overwrites the all-zero ReferenceLocation set earlier. It uses scenario 0's default
            // position, not the active scenario's.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); //we have a ToD accuray of +-500ms + 3099 (32 bit) right shifted -> 1.5 s + 500ms; This is the TOD-ERROR + TOD-UNCERTAINTY
            //Set time jump so, that the jump is greater than MaxOffset4ToD
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); // test 85, step 18
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; // test 85, step 2 param. QoS for gnss
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); // test 85, step 2 param. QoS for ecid
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NetRef;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtWorkflowsEnd;
            // Each run requests a single position report rather than periodic reporting.
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated locations stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.f_4_2_4_Test_of_gNB_aided_GPS_positioning_accuracy_for_Commercial; // test 85

            // The response time limit of 20.3 s sits 0.3 s above the 20 s requested in the QoS
            // element, and the horizontal accuracy limit is 101.3 m. Residual checks are disabled
            // through null bounds and zero counts. Two X1 sigma entries are supplied, with values
            // 50/67 and 100/95.
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumResidual = null,
                MaximumResidual = null,
                MinimumNumberOfResiduals = 0,
                NumberOfIterations = 0,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                                                new SigmaXitem(XSigma.X1, 50, 67),
                                                new SigmaXitem(XSigma.X1, 100, 95),
                                               }
            };


            // Runs last, so it receives LbsSettings with every value assigned above already in
            // place.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);

        }
    }
}
