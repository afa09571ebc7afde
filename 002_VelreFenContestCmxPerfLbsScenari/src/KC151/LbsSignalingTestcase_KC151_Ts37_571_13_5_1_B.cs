/*
 * Defines a single NR FR1 signalling test case that measures A-GPS L1 C/A positioning under
 * multipath with LPP on the control plane. The constructor fills in fixed metadata.
 * ConfigureTestplanEditor declares which bands, conditions and positioning methods the test plan
 * may loop over. InitializeSettings builds the concrete configuration in order: cell, network, one
 * timed sub-test, then two GNSS satellite scenarios with the second one made active, then
 * measurement settings and pass limits. Later steps in InitializeSettings read values written by
 * earlier ones, so the order of its blocks matters.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_5_1_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC151_Ts37_571_13_5_1_B()
        {
            // The same fixed GUID is the TestcaseId and the key for the release visibility lookup,
            // so changing it changes both.
            var testcaseId = new Guid("EBD65386-8B96-408C-8044-0BA9A9BBB0EE");


            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-1_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Multi-Path SA FR1 Cplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        public override ITestMetadata Metadata { get; set; }
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with ArgumentNullException instead of a NullReferenceException on the
            // first configurator call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Only one cell is declared, so cellIndex 0 is the only index valid in the calls
            // below.
            ICellScenarioConfigurator scenario = configurator.SetupCellScenario(numberOfCells: 1);
            // Offers only NR bands listed in the FR1 set, and also drops the None member.
            scenario.SetupNrCell(cellIndex: 0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(bandFilter: x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra options for all bandwidths and low, mid and high channels are added only
            // when R&D availability is reported for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(cellIndex: 0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Limits the environmental-condition loop to four values, Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                 .Filter(x => x == EnvironmentalCondition.Nn ||
                              x == EnvironmentalCondition.Ll ||
                              x == EnvironmentalCondition.Ln ||
                              x == EnvironmentalCondition.Lh).Rnd.All();

            // The positioning-method loop offers both UE-assisted and UE-based.
            configurator.EnumLoop<GnssPositioningMethod>()
                       .Filter(x => x == GnssPositioningMethod.Ue_Asssited || x == GnssPositioningMethod.Ue_Based).Rnd.All();

            // Control-plane LPP is the only signalling protocol allowed in both the normal filter
            // and the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>()
                   .Filter(x => x == SignalingProtocolType.Cplane_Lpp).Rnd
                   .Filter(x => x == SignalingProtocolType.Cplane_Lpp);
        }

        protected override void InitializeSettings()
        {
            // Local alias for Settings; every assignment below writes into this one object.
            var conformance = Settings;
            conformance.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false, // also known as "additive white gaussian noise"
                    DownlinkPower = DoubleExtensions.dBm(85) * -1
                }
            };
            conformance.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            conformance.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // A single time step that lasts up to 60 seconds.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = conformance.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };
            // Replaces the whole LBS container. All later GnssSettings and MeasurementSettings
            // writes go to this new instance, so they must come after it. The zero reference
            // location is only a placeholder until the assignment further down.
            conformance.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Rrlp,
                AngleFormat = PositionAngleFormat.decimal_degrees
            };

            // Edits the writable copy returned here, not the predefined scenario object.
            var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satellites = scenario.SatellitesCollection;
            // Deactivates every satellite first, then switches on the chosen ones one by one.
            // Scenario 1 ends up with GPS 1, 17, 19, 23 and 28, all at -130.
            satellites.DeactivateAllSatellites();

            var gps1 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps1, -1);
            satellites.SetSatellitePower(gps1, new PowerLog(-130));
            satellites[gps1].IsSimulated = true;

            var gps17 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps17, -1);
            satellites.SetSatellitePower(gps17, new PowerLog(-130));
            satellites[gps17].IsSimulated = true;

            var gps19 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps19, -1);
            satellites.SetSatellitePower(gps19, new PowerLog(-130));
            satellites[gps19].IsSimulated = true;
            // GPS 19, 23 and 28 each add a multipath component at -136.2, which is 6.2 below the
            // direct signal, with the same time and Doppler shift. GPS 1 and 17 stay single-path.
            satellites[gps19].MultipathEnabled = true;
            satellites[gps19].MultipathPower = new PowerLog(-136.2);
            satellites[gps19].MultipathTimeShift = 0.5;
            satellites[gps19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gps23 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps23, -1);
            satellites.SetSatellitePower(gps23, new PowerLog(-130));
            satellites[gps23].IsSimulated = true;
            satellites[gps23].MultipathEnabled = true;
            satellites[gps23].MultipathPower = new PowerLog(-136.2);
            satellites[gps23].MultipathTimeShift = 0.5;
            satellites[gps23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gps28 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps28, -1);
            satellites.SetSatellitePower(gps28, new PowerLog(-130));
            satellites[gps28].IsSimulated = true;
            satellites[gps28].MultipathEnabled = true;
            satellites[gps28].MultipathPower = new PowerLog(-136.2);
            satellites[gps28].MultipathTimeShift = 0.5;
            satellites[gps28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 1 goes into slot 0 and scenario 2 into slot 1, so the slot numbers used
            // below refer to these two.
            conformance.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            //  c. Configure the scenario #1 in a way that it contains the satellites:

            var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitescenario2 = scenario2.SatellitesCollection;
            // Scenario 2 is built the same way with GPS 1, 7, 8, 17 and 27 at -130. GPS 8, 17 and
            // 27 carry the same multipath settings as in scenario 1.
            satellitescenario2.DeactivateAllSatellites();

            var gpss1 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps1, -1);
            satellitescenario2.SetSatellitePower(gpss1, new PowerLog(-130));
            satellitescenario2[gpss1].IsSimulated = true;

            var gpss7 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps7, -1);
            satellitescenario2.SetSatellitePower(gpss7, new PowerLog(-130));
            satellitescenario2[gpss7].IsSimulated = true;

            var gpss8 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps8, -1);
            satellitescenario2.SetSatellitePower(gpss8, new PowerLog(-130));
            satellitescenario2[gpss8].IsSimulated = true;
            satellitescenario2[gpss8].MultipathEnabled = true;
            satellitescenario2[gpss8].MultipathPower = new PowerLog(-136.2);
            satellitescenario2[gpss8].MultipathTimeShift = 0.5;
            satellitescenario2[gpss8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpss17 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps17, -1);
            satellitescenario2.SetSatellitePower(gpss17, new PowerLog(-130));
            satellitescenario2[gpss17].IsSimulated = true;
            satellitescenario2[gpss17].MultipathEnabled = true;
            satellitescenario2[gpss17].MultipathPower = new PowerLog(-136.2);
            satellitescenario2[gpss17].MultipathTimeShift = 0.5;
            satellitescenario2[gpss17].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpss27 = new SpaceVehicleId(GnssStandard.Gps, (int)GpsSatellite.Gps27, -1);
            satellitescenario2.SetSatellitePower(gpss27, new PowerLog(-130));
            satellitescenario2[gpss27].IsSimulated = true;
            satellitescenario2[gpss27].MultipathEnabled = true;
            satellitescenario2[gpss27].MultipathPower = new PowerLog(-136.2);
            satellitescenario2[gpss27].MultipathTimeShift = 0.5;
            satellitescenario2[gpss27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            conformance.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            // Selects slot 1 (scenario 2) as active. This must happen before GetActiveScenario is
            // read below.
            conformance.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = conformance.LbsSettings.GnssSettings.GetActiveScenario();
            conformance.LbsSettings.GnssSettings.TestEnable = true;
            conformance.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            // The scenario date and the time of day both come from the active scenario's nominal
            // start.
            conformance.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Folds the GPS time of week into one day of 86400 seconds. For example, a time of
            // week of 100000 s gives 13600 s, which is 03:46:40.
            conformance.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek
                                                                                                                    % (24 * 3600));

            // Local shortcut to the same MeasurementSettings property; the two timing values below
            // are written through it.
            var MeasurementSettings = conformance.LbsSettings.MeasurementSettings;
            conformance.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;

            // Takes the reference position from the scenario in slot 0. This overwrites the zero
            // placeholder set when the container was created.
            conformance.LbsSettings.ReferenceLocation =
                conformance.LbsSettings.GnssSettings.GetTestScenario(index: 0).DefaultReferencePosition;

            MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS request asks for a 20 s response time, and the response-time limit
            // further down is set 0.3 s above it.
            conformance.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            conformance.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            conformance.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.InLppTimeRelativeToFrameStructure;
            conformance.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Every10thMeasurement;
            conformance.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            conformance.LbsSettings.MeasurementSettings.UseSigmaEvaluation =  false;

            //Gnss Settings
            conformance.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            conformance.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            conformance.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            conformance.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ENodeB_RsrpAndRsrq;

            // Pass limits for the run. The response time limit is 20.3 s and the horizontal
            // accuracy limit is 101.3 m. The residual limits are zero or null. The sigma table
            // holds two rows, while UseSigmaEvaluation above is false.
            conformance.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.30),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X50, 50.0, 67.0),
                    new SigmaXitem(XSigma.X95, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };

            // Called last, so it receives the fully populated LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformance.LbsSettings);
        }
    }
}
