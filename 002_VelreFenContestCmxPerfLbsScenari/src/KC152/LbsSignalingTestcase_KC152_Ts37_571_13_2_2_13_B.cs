/*
 * Builds one NR FR1 signaling test case for assisted-GNSS sensitivity with fine time assistance
 * over the control plane. The constructor fills the metadata, and ConfigureTestplanEditor narrows
 * what the test plan editor offers: FR1 bands, four environmental conditions, two positioning
 * methods and one signaling protocol. InitializeSettings writes everything into the inherited
 * Settings object: one NR cell, the network, a single subtest, the LBS parameters, two GNSS
 * scenarios with the second made active, measurement values derived from that active scenario, and
 * the pass limits. The order inside InitializeSettings matters: both scenarios must be inserted
 * before the active index is set and read, and the default-container call comes last.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using NrBand = VelreFen.Contest.Technologies.Nr.NrBand;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using Semver;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_2_13_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_2_13_B()
        {
            // The same Guid serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility.
            var testcaseId = new Guid("85365B66-89F0-4AE2-8330-560C1FFF48EB");
            // SemVersion.Parse with SemVersionStyles.Strict throws when
            // GitVersionInformation.SemVer is not strict SemVer, so such a value makes
            // construction itself fail.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.2-13_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Sensitivity Fine time assistance SA FR1 Cplane",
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
        /// Settable override that the constructor assigns once with the metadata built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any configurator call, so a null argument leaves no partial
            // editor setup behind.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Only cell 0 is configured: its bandwidths come from NrBandwidthPerCellProvider, and
            // its bands are limited to the FR1 enum values, with NrBand.None excluded even if that
            // list contains it.
            var cellScenarioConfigurator = configurator.SetupCellScenario(1);
            cellScenarioConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When the R&D availability check returns true, cell 0 also gets all bandwidths and
            // low/mid/high channel types; Nop only closes the fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            //EnvironmentalCondition
            configurator.EnumLoop<VelreFen.Contest.CommonTypes.EnvironmentalCondition>()
                .Filter(x => x == VelreFen.Contest.CommonTypes.EnvironmentalCondition.Nn ||
                             x == VelreFen.Contest.CommonTypes.EnvironmentalCondition.Ll ||
                             x == VelreFen.Contest.CommonTypes.EnvironmentalCondition.Ln ||
                             x == VelreFen.Contest.CommonTypes.EnvironmentalCondition.Lh)
                .Rnd.All();

            //GnssPositioningMethods
            configurator.EnumLoop<GnssPositioningMethod>()
                      .Filter(x => x == GnssPositioningMethod.AssGps || x == GnssPositioningMethod.AssGaloo)
                      .Rnd.All();

            //SignalingProtocol
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.UditCPlane)
                        .Rnd.Filter(x => x == SignalingProtocolType.UditCPlane);
        }
        /// <summary>
        /// Fills the inherited Settings in a fixed sequence. Cells must exist before the subtest
        /// copies them, the scenarios must be inserted before the active one is selected and read,
        /// and the defaults call must stay at the end.
        /// </summary>
        protected override void InitializeSettings()
        {
            // The local is just another reference to Settings, so every assignment below changes
            // the inherited object.
            var lbsTs37_571_1_13_2_2_13_B = Settings;

            //Tx Carier settings

            lbsTs37_571_1_13_2_2_13_B.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings()
                {
                    // A single cell with physical cell ID 0, SISO in both directions, noise off
                    // and -85 dBm downlink power.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled=false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            //Network
            lbsTs37_571_1_13_2_2_13_B.NetworkSettings = new NetworkSettingsContainer()
            { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false };

            //SubTest parameters
            lbsTs37_571_1_13_2_2_13_B.SubTests = new SubTestContainer[]
            {
            new SubTestContainer()
                {
                    // One subtest with one time step; its 60 s timeout is the only timing set per
                    // step here.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // Cast throws InvalidCastException while ToArray runs if a cell type
                            // is not a TimeStepCellSettings, so any cell added to CellSettings
                            // above must be castable to that type.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsTs37_571_1_13_2_2_13_B.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            //LBS params
            lbsTs37_571_1_13_2_2_13_B.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0.0000000000.ContestDouble(), 0.0000000000.ContestDouble(), 0.Meters()),
                SignalingTransport = SignalingTransportMethod.S1ApNr,
                AngleFormat = PositionAngleFormat.Degree,
            };

            //GNSS params
            IGnssTestScenario gnssEutraPerformanceTestScenario1ForSubclause7Subtest13 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();

            // Scenario 0 is taken from CreateWriteableCopy, and all satellite edits below are made
            // on that copy.
            var satsCollectionEutraPerformance1Subclause7Subtest13 = gnssEutraPerformanceTestScenario1ForSubclause7Subtest13.SatellitesCollection;
            // Every satellite is switched off first, so only the six vehicles set up below (two
            // GPS, two Galileo, two BeiDou) end up simulated.
            satsCollectionEutraPerformance1Subclause7Subtest13.DeactivateAllSatellites();
            var testSignalSV1GpsEutraPerf = new SpaceVehicleId(GnssStandard.Gps, 20, prn: -1);
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV1GpsEutraPerf, -146.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV1GpsEutraPerf].IsSimulated = true;
            var testSignalSV2GpsEutraPerf = new SpaceVehicleId(GnssStandard.Gps, 32, prn: -1);
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV2GpsEutraPerf, -146.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV2GpsEutraPerf].IsSimulated = true;
            var testSignalSV1GalEutraPerf = new SpaceVehicleId(GnssStandard.Galileo, 5, prn: -1);
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV1GalEutraPerf, -146.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV1GalEutraPerf].IsSimulated = true;
            var testSignalSV2GalEutraPerf = new SpaceVehicleId(GnssStandard.Galileo, 18, prn: -1);
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV2GalEutraPerf, -146.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV2GalEutraPerf].IsSimulated = true;
            var testSignalSV1BdsEutraPerf = new SpaceVehicleId(GnssStandard.Beidou, 1, prn: -1);
            // This one vehicle gets -141 dBW, 5 dB above the -146 dBW used for every other vehicle
            // in both scenarios.
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV1BdsEutraPerf, -141.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV1BdsEutraPerf].IsSimulated = true;
            var testSignalSV2BdsEutraPerf = new SpaceVehicleId(GnssStandard.Beidou, 7, prn: -1);
            satsCollectionEutraPerformance1Subclause7Subtest13.SetSatellitePower(testSignalSV2BdsEutraPerf, -146.dBw());
            satsCollectionEutraPerformance1Subclause7Subtest13[testSignalSV2BdsEutraPerf].IsSimulated = true;


            // Inserted at index 0; later the reference location is read from this index, not from
            // the active scenario.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.InsertTestScenario(0, gnssEutraPerformanceTestScenario1ForSubclause7Subtest13);

            //GnssTestScenario2
            IGnssTestScenario singleSatGnssCP = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();

            // Scenario 1 follows the same pattern as scenario 0 with other vehicle numbers:
            // deactivate all, then power six vehicles at -146 dBW each and mark them simulated.
            var satsCollectionGnssCP = singleSatGnssCP.SatellitesCollection;
            satsCollectionGnssCP.DeactivateAllSatellites();
            var testSignalSV1GpsCP = new SpaceVehicleId(GnssStandard.Gps, 1, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV1GpsCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV1GpsCP].IsSimulated = true;
            var testSignalSV2GpsCP = new SpaceVehicleId(GnssStandard.Gps, 8, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV2GpsCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV2GpsCP].IsSimulated = true;
            var testSignalSV1GalCP = new SpaceVehicleId(GnssStandard.Galileo, 26, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV1GalCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV1GalCP].IsSimulated = true;
            var testSignalSV2GalCP = new SpaceVehicleId(GnssStandard.Galileo, 30, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV2GalCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV2GalCP].IsSimulated = true;
            var testSignalSV1BdsCP = new SpaceVehicleId(GnssStandard.Beidou, 25, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV1BdsCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV1BdsCP].IsSimulated = true;
            var testSignalSV2BdsCP = new SpaceVehicleId(GnssStandard.Beidou, 27, prn: -1);
            satsCollectionGnssCP.SetSatellitePower(testSignalSV2BdsCP, -146.dBw());
            satsCollectionGnssCP[testSignalSV2BdsCP].IsSimulated = true;

            // Index 1 must already exist before ActiveScenario is set to 1 on the next line.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.InsertTestScenario(1, singleSatGnssCP);
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Because of the line above, this returns scenario 1, and its nominal start time
            // drives the date and time-of-day settings below.
            var gnssActiveScenarioCP = lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.GetActiveScenario();


            // Measurement settings:
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.TestEnable = true;
            // Selects the sensitivity conformance test type, matching the sensitivity case in the
            // metadata description.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.TestType = GnssTestType.AssisGnssSensitivityConformanceTest;
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssActiveScenarioCP.NominalStartTime;
            // The time of day is the GPS time of week reduced modulo one day. For example, a time
            // of week of 100000 s gives 100000 - 86400 = 13600 s, which is 03:46:40.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.TimeOfDay =
            TimeSpan.FromSeconds(gnssActiveScenarioCP.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;

            // This replaces the zero latitude and longitude set in the LbsSettingsContainer
            // initializer with scenario 0's default reference position.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.ReferenceLocation =
               lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The maximum time-of-day offset is 1800 ms, and the time jump is 120 s.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // 19 is the raw value used for the LPP QoS horizontal accuracy field.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, while the limits container below allows 20.3 s.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Fine time assistance from the LMF, which is the fine-time variant named in the
            // metadata description.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineFromLmf;
            // An ETC reset is sent on every LCS procedure, and each procedure reports once (single
            // shot).
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryLcsProcedure;
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, even though sigma limits are still filled into the limits
            // container below.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitudes range from 0 m to 500 m above sea level.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            // A random location may lie up to 3000 m from the reference position.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // Selects the 3GPP GNSS test case 2 variant.
            lbsTs37_571_1_13_2_2_13_B.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase2;


            //Limits

            lbsTs37_571_1_13_2_2_13_B.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaLat, 50.0, 67.0),
                    new SigmaXitem(XSigma.SigmaLat, 100.0, 95.0),
                },
                NumberOfIterations = 0
            };

            //Defaults, that cam be over written with ValueLimits

            LbsContainerGnssSupport.InitializeDefaultContianer(lbsTs37_571_1_13_2_2_13_B.LbsSettings);
        }
    }
}
