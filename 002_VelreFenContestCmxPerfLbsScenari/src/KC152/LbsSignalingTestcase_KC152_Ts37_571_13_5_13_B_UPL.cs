/*
 * Defines one NR signaling test case for the KC152 product that runs a GNSS positioning test with
 * multipath on GPS, Galileo and BeiDou satellites over a single FR1 cell. The constructor fills
 * Metadata. ConfigureTestplanEditor declares what the test plan editor may vary: the cell's bands
 * and bandwidths, environmental condition, positioning method and signaling protocol.
 * InitializeSettings fills the shared Settings object with one cell, one sub-test and two GNSS
 * scenarios, then makes scenario 1 active and takes times from it. It then sets measurement values
 * and pass limits, and calls LbsContainerGnssSupport last on the finished LbsSettings.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// A-GPS &amp; A-GAL &amp; A-BDS Multi-Path SA FR1 Uplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_13_B_UPL : LbsGnssSignalingTestcaseBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_5_13_B_UPL" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_13_B_UPL()
        {
            // The id is held in a local because it is used twice: as TestcaseId and as the key
            // ReleaseDefinition checks to decide IsVisible.
            var testcaseId = new Guid("D752FC00-5824-4774-908F-0FA5E359EFA5");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so such a build value makes this constructor
            // throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-13_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Multi-Path SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any configurator call, so a null argument fails with a named
            // parameter and leaves nothing half configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // The single repetition is the count passed to SetupCellScenario on the next line.
            const uint noOfRepetions = 1U;//one repetition

            // The returned cell scenario is used twice below, for the standard setup of cell 0 and
            // again for its R&D options.
            var cellScenario = configurator.SetupCellScenario(noOfRepetions);

            // Cell 0 is the only cell InitializeSettings creates. The filter keeps a band only if
            // it is in the FR1 list and is not NrBand.None, so None is excluded even if the FR1
            // list holds it.
            cellScenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported does cell 0 also offer every bandwidth and
            // low, mid and high channels. Nop ends the fluent chain without adding a setting.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            //Enum loop for Environmental condition.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x =>
                x == EnvironmentalCondition.Nn ||
                x == EnvironmentalCondition.Ll ||
                x == EnvironmentalCondition.Ln ||
                x == EnvironmentalCondition.Lh).Rnd.All();

            //Enum loop for Gnss positioning method
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x =>
                        x == GnssPositioningMethod.UEAssisted ||
                        x == GnssPositioningMethod.UEBased).Rnd.All();

            //Enum loop for Signaling Protocol
            configurator.EnumLoop<SignalingProtocolType>().Filter(x =>
                                        x == SignalingProtocolType.UDP ||
                                        x == SignalingProtocolType.TCP).Rnd.Filter(x =>
                                        x == SignalingProtocolType.UDP ||
                                        x == SignalingProtocolType.TCP);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            /* -------------------------------------------------------- */
            /* ---------------- Conformance Test Settings ------------- */
            /* -------------------------------------------------------- */
            var conformanceTestSettings = Settings;

            //Cell settings
            conformanceTestSettings.CellSettings = new ICellSettingsCommon[1]
            {
                new NrCellSettings()
                {
                    // The cell array has exactly one element. It is a SISO NR cell with id 0 at
                    // -85 dBm downlink and noise off, and the time step below reuses it.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    DownlinkPower = -85.0.dBm(),
                    NoiseEnabled = false,
                },
            };

            //Network settings
            conformanceTestSettings.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false };

            //lbs ConformanceTest Settings
            conformanceTestSettings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // One sub-test with one time step.
                    TimeSteps = new List<TimeStepSettings>()
                    {
                        new TimeStepSettings
                        {
                            // The time step has a 60 s timeout. Its Cells reuse the conformance
                            // cell objects through Cast, which throws when enumerated if an
                            // element is not a TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),

                            //Inherit cell settings from conformance test cell setup
                            Cells = conformanceTestSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            //Location settings
            conformanceTestSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new Length(0)),
                SignalingTransport = SignalingTransportMethod.Udp,
                AngleFormat = PositionAngleFormat.DdDdDdDd
            };

            //MCS
            #region Set MCS settings
            IGnssTestScenario gnssTestScenario = PropertyContainer.GnssTestScenario.MultiPathForSubclause08Subtest07.CreateWriteableCopy();
            // The satellite set is edited on the object returned by CreateWriteableCopy, and that
            // scenario is later inserted at index 0.
            SatelliteCollection satelliteCollection = gnssTestScenario.SatellitesCollection;
            // Starting with every satellite deactivated means the six set up below are the only
            // ones this code configures in this scenario.
            satelliteCollection.DeactivateAllSatellites();//TS 37.571-1, Annex E, Table E.3-2, Row Index 1 deactivate other satellites

            // The first satellite of each pair gets power and simulation only. The second also
            // gets a multipath echo.
            var gpsSatellite1Id = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Power is set through SetSatellitePower, while the other properties are set through
            // the collection's indexer by the same SpaceVehicleId.
            satelliteCollection.SetSatellitePower(gpsSatellite1Id, new PowerLog(-128.5));
            satelliteCollection[gpsSatellite1Id].IsSimulated = true;

            var gpsSatellite2Id = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection.SetSatellitePower(gpsSatellite2Id, new PowerLog(-128.5));
            satelliteCollection[gpsSatellite2Id].IsSimulated = true;
            // The echo is set relative to the direct signal: -134.7 - (-128.5) = -6.2 dB below it.
            // The same time shift of 0.5 and Doppler shift of -0.1 Hz are used for every echo in
            // both scenarios.
            satelliteCollection[gpsSatellite2Id].MultipathEnabled = true;
            satelliteCollection[gpsSatellite2Id].MultipathPower = new PowerLog(-134.7);
            satelliteCollection[gpsSatellite2Id].MultipathTimeShift = 0.5;
            satelliteCollection[gpsSatellite2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo pair: 5 plain and 18 with multipath, both at -127.
            var galileoSatellite1Id = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollection.SetSatellitePower(galileoSatellite1Id, new PowerLog(-127));
            satelliteCollection[galileoSatellite1Id].IsSimulated = true;

            var galileoSatellite2Id = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollection.SetSatellitePower(galileoSatellite2Id, new PowerLog(-127));
            satelliteCollection[galileoSatellite2Id].IsSimulated = true;
            satelliteCollection[galileoSatellite2Id].MultipathEnabled = true;
            // Echo level -131.7 - (-127) = -4.7 dB relative to the direct signal.
            satelliteCollection[galileoSatellite2Id].MultipathPower = new PowerLog(-131.7);
            satelliteCollection[galileoSatellite2Id].MultipathTimeShift = 0.5;
            satelliteCollection[galileoSatellite2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // BeiDou 1 is set to -128, while its partner 7 is set to -133. Unlike the GPS and
            // Galileo pairs, this pair has unequal power.
            var beidouSatellite1Id = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satelliteCollection.SetSatellitePower(beidouSatellite1Id, new PowerLog(-128));
            satelliteCollection[beidouSatellite1Id].IsSimulated = true;

            var beidouSatellite2Id = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satelliteCollection.SetSatellitePower(beidouSatellite2Id, new PowerLog(-133));
            satelliteCollection[beidouSatellite2Id].IsSimulated = true;
            satelliteCollection[beidouSatellite2Id].MultipathEnabled = true;
            // Echo level -137.7 - (-133) = -4.7 dB, the same offset as Galileo.
            satelliteCollection[beidouSatellite2Id].MultipathPower = new PowerLog(-137.7);
            satelliteCollection[beidouSatellite2Id].MultipathTimeShift = 0.5;
            satelliteCollection[beidouSatellite2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            #endregion

            //SubTest7(13.5) - Multiple satellites(2xGPS + 2xGalileo + 2xBeidou) TS37.571-1 Annex E Table E.3-1
            conformanceTestSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);


            /*Subclause:7.14 (13.5) - TS37.571-1 , Assistance Data: Table 6.6-4, Broadcast Assistance data Table 6.3-1
            * Navigation models available:Yes
            * GPS, Galileo, Beidou data bit content : PRN numbers of SV in MCS Table E.3-2
            */
            IGnssTestScenario assistanceDataTestScenario = PropertyContainer.GnssTestScenario.MultiPathForSubclause08Subtest15.CreateWriteableCopy();

            //TS 37.571-1 Annex E Table E.3-2
            SatelliteCollection satelliteCollection1 = assistanceDataTestScenario.SatellitesCollection;
            // The second scenario follows the same pattern with different satellite numbers: GPS 1
            // and 8, Galileo 26 and 30, BeiDou 25 and 27.
            satelliteCollection1.DeactivateAllSatellites();

            //2x GPS simulated satellites
            var gpsSatelliteSet1Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            // GPS keeps the first scenario's levels: both at -128.5, with an echo only on the
            // second.
            satelliteCollection1.SetSatellitePower(gpsSatelliteSet1Id, new PowerLog(-128.5));
            satelliteCollection1[gpsSatelliteSet1Id].IsSimulated = true;

            var gpsSatelliteSet2Id = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection1.SetSatellitePower(gpsSatelliteSet2Id, new PowerLog(-128.5));
            satelliteCollection1[gpsSatelliteSet2Id].IsSimulated = true;
            satelliteCollection1[gpsSatelliteSet2Id].MultipathEnabled = true;
            satelliteCollection1[gpsSatelliteSet2Id].MultipathPower = new PowerLog(-134.7);
            satelliteCollection1[gpsSatelliteSet2Id].MultipathTimeShift = 0.5;
            satelliteCollection1[gpsSatelliteSet2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //2x Galileo simulated satellites
            var galileoSatelliteSet1Id = new SpaceVehicleId(GnssStandard.Galileo, 26);
            // Here both Galileo satellites carry an echo at -131.7. In the first scenario only one
            // Galileo satellite did.
            satelliteCollection1.SetSatellitePower(galileoSatelliteSet1Id, new PowerLog(-127));
            satelliteCollection1[galileoSatelliteSet1Id].IsSimulated = true;
            satelliteCollection1[galileoSatelliteSet1Id].MultipathEnabled = true;
            satelliteCollection1[galileoSatelliteSet1Id].MultipathPower = new PowerLog(-131.7);
            satelliteCollection1[galileoSatelliteSet1Id].MultipathTimeShift = 0.5;
            satelliteCollection1[galileoSatelliteSet1Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var galileoSatelliteSet2Id = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollection1.SetSatellitePower(galileoSatelliteSet2Id, new PowerLog(-127));
            satelliteCollection1[galileoSatelliteSet2Id].IsSimulated = true;
            satelliteCollection1[galileoSatelliteSet2Id].MultipathEnabled = true;
            satelliteCollection1[galileoSatelliteSet2Id].MultipathPower = new PowerLog(-131.7);
            satelliteCollection1[galileoSatelliteSet2Id].MultipathTimeShift = 0.5;
            satelliteCollection1[galileoSatelliteSet2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //2x Beidou simulated satellites
            var beidouSatelliteSet1Id = new SpaceVehicleId(GnssStandard.Beidou, 25);
            // Both BeiDou satellites are at -133 in this scenario, and only 27 gets an echo.
            satelliteCollection1.SetSatellitePower(beidouSatelliteSet1Id, new PowerLog(-133));
            satelliteCollection1[beidouSatelliteSet1Id].IsSimulated = true;

            var beidouSatelliteSet2Id = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satelliteCollection1.SetSatellitePower(beidouSatelliteSet2Id, new PowerLog(-133));
            satelliteCollection1[beidouSatelliteSet2Id].IsSimulated = true;
            satelliteCollection1[beidouSatelliteSet2Id].MultipathEnabled = true;
            satelliteCollection1[beidouSatelliteSet2Id].MultipathPower = new PowerLog(-137.7);
            satelliteCollection1[beidouSatelliteSet2Id].MultipathTimeShift = 0.5;
            satelliteCollection1[beidouSatelliteSet2Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            //SubTest15(13.5) - Multiple satellites(2xGPS + 2xGalileo + 2xBeidou) TS37.571-1 Annex E Table E.3-2
            conformanceTestSettings.LbsSettings.GnssSettings.InsertTestScenario(1, assistanceDataTestScenario);
            //TS37.571-1 Table 6.5.2.1-1Sub-Test relations, Subclause 13.5 contains 4A and 4B.
            conformanceTestSettings.LbsSettings.GnssSettings.ActiveScenario = 1;//(4B 14.5)

            // Now our settings.
            var gnssScenario = conformanceTestSettings.LbsSettings.GnssSettings.GetActiveScenario();
            // Because ActiveScenario was set to 1 just above, gnssScenario is the second scenario
            // inserted. The scenario date and time of day therefore come from it.
            conformanceTestSettings.LbsSettings.GnssSettings.TestEnable = true;
            conformanceTestSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Autonomous;
            conformanceTestSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds into the current day. For example,
            // 200000 s gives 200000 - 2 * 86400 = 27200 s, which is 07:33:20.
            conformanceTestSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            conformanceTestSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // This replaces the zero latitude, longitude and height set when LbsSettings was
            // created. The position comes from scenario 0, not from the active scenario 1.
            conformanceTestSettings.LbsSettings.ReferenceLocation = conformanceTestSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Both values are fixed here rather than taken from the scenario.
            conformanceTestSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            conformanceTestSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            conformanceTestSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // This requested response time is 20 s. The ResponseTimeLimit below allows 20.3 s, so
            // 0.3 s more than requested.
            conformanceTestSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            conformanceTestSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NotAvailable;
            conformanceTestSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.WithNewLpp; //TS 37.571-1 Clause A.1, TS 36.509 Table 6.4.2.31-1 and Table 6.5.3.10-3
            // A single-shot reporting configuration.
            conformanceTestSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            conformanceTestSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m, and a random location may lie up to 3000 m from
            // the reference position.
            conformanceTestSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            conformanceTestSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            conformanceTestSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            conformanceTestSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4;//TS 37.571-4 Table 5.2.1

            //Limits as per 3GPP TS 37.571-1.
            conformanceTestSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                HorizontalAccuracy = 101.3.Meters(), //TS37.571-4; Table 5.2.1; TC 4
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), //TS37.571-4; Table 5.2.1; TC 4
                MinimumNumberOfResiduals = 0, //TS37.571-4; Table 5.2.1; TC 4
                MaximumResidual = null, //TS37.571-4; Table 5.2.1; TC 4
                MinimumResidual = null, //TS37.571-4; Table 5.2.1; TC 4
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {// Not defined in TS 37.571-4
                    new SigmaXitem( XSigma.SigmaX1, 50, 67 ),
                    new SigmaXitem( XSigma.SigmaX2, 100, 95 )
                }, //TS37.571-4; Sigma 67%; 95%; Table 5.2.1; TC 4
                NumberOfIterations = 0, //TS37.571-4; Table 5.2.1; TC 4
            };

            // This runs as the last step, on the LbsSettings object after every assignment above,
            // including the active scenario index and the limits.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceTestSettings.LbsSettings);
        }
    }
}
