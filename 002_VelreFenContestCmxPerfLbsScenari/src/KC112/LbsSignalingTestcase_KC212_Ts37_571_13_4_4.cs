/*
 * Defines one GNSS signaling testcase on an EN-DC cell pair with one LTE cell and one FR2 NR cell.
 * The constructor fixes the testcase identity and metadata. ConfigureTestplanEditor limits which
 * bands, bandwidths, environmental conditions, positioning methods and protocols the testplan can
 * offer, with extra choices only when R&D availability is reported. InitializeSettings fills the
 * shared Settings object in a fixed order: cells, network, sub-test timing, two GPS satellite
 * scenarios with L1/L5 multi-frequency, measurement parameters and pass limits. It then hands the
 * LBS container to LbsContainerGnssSupport for default completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_4 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_4()
        {
            // The same GUID is both the TestcaseId and the key for the release visibility lookup,
            // so changing it changes the testcase identity and whether it is shown.
            var uuid = new Guid("6759AD73-F3C4-4881-9A74-7D8E5FA3C23C");
            Metadata = new Scenario.TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.4-4",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, style: Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId = uuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products.KC212,
                SpecificationData = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications.Ts37_571_1,
                
                IsVisible = VelreFen.Contest.CmxPerf.Lbs.Scenario.ReleaseDefinition.IsInRelease(uuid),
                RuntimeInfo = new Scenario.TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true // you may see that the testcase is invisible, this is suppressing the visualisation of the ToolTip after the testcase was excluded by PSS due to license
            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// ConfigureTestplanEditor
        /// - Usually the test chamber configurations of the 3GPP specification are realized by "per band"-configuration of the testplan.
        /// - for CLTE, CPlane, and HiRes 'per band' defines the UARFCN for the band
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call, naming the parameter and the
            // method in the message.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }
            // The LTE cell is configured at index 0 and the NR cell at index 1, the same order as
            // the CellSettings array built in InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(2);
            var cA = cellScenario.SetupEnDc(1, 1);
            cA.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 NR bands remain selectable, and NrBand.None is removed even if the FR2 set
            // contains it.
            cA.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                                        .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // R&D users additionally get every bandwidth and low, mid and high channel types on
            // both cells; without R&D availability the bandwidth-per-band providers above are all
            // that apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cA.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cA.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            // Restricts the loop to the four conditions Nn, Ll, Ln and Lh; R&D users may select
            // all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Nn || 
                                 x == EnvironmentalCondition.Ll ||
                                 x == EnvironmentalCondition.Ln ||
                                 x == EnvironmentalCondition.Lh)
                    .Rnd
                    .All();
            // Only the UE-assisted and UE-based positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.UEassisted || x == GnssPositioningMethod.UEbased)
                   .Rnd
                   .All();
            // LTE positioning protocol is the only signaling protocol, for both normal and R&D
            // users.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Ltelpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Ltelpp);

        }

        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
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
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            // This must run after CellSettings is assigned, since the single time step takes its
            // cells from that array. Each entry must be a TimeStepCellSettings, or the cast throws
            // InvalidCastException when ToArray enumerates it.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // The one time step of the one sub-test ends after 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = ((IEnumerable<ICellSettingsCommon>)Settings.CellSettings).Cast<TimeStepCellSettings>().ToArray()
                         }
                    }
                }
            };
            // The zero reference location set here is replaced further down by the default
            // reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Di,
                AngleFormat = PositionAngleFormat.GeographicalCoordinateSystem
            };

            // Scenario 1
            var gnssScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            var satellitesCollection1 = gnssScenario1.SatellitesCollection;
            // All satellites are switched off first, so only the six GPS satellites set below are
            // active in this scenario.
            satellitesCollection1.DeactivateAllSatellites();
            var spaceVehicle1_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Satellites 1 and 11 get -128.2 and satellites 17, 19, 23 and 28 get -146, so the
            // weak group lies 17.8 below the strong pair. Each satellite's power is set before it
            // is marked as simulated.
            satellitesCollection1.SetSatellitePower(spaceVehicle1_1, new PowerLog(-128.2));
            satellitesCollection1[spaceVehicle1_1].IsSimulated = true;
            var spaceVehicle1_2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection1.SetSatellitePower(spaceVehicle1_2, new PowerLog(-128.2));
            satellitesCollection1[spaceVehicle1_2].IsSimulated = true;
            var spaceVehicle1_3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection1.SetSatellitePower(spaceVehicle1_3, new PowerLog(-146));
            satellitesCollection1[spaceVehicle1_3].IsSimulated = true;
            var spaceVehicle1_4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesCollection1.SetSatellitePower(spaceVehicle1_4, new PowerLog(-146));
            satellitesCollection1[spaceVehicle1_4].IsSimulated = true;
            var spaceVehicle1_5 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesCollection1.SetSatellitePower(spaceVehicle1_5, new PowerLog(-146));
            satellitesCollection1[spaceVehicle1_5].IsSimulated = true;
            var spaceVehicle1_6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection1.SetSatellitePower(spaceVehicle1_6, new PowerLog(-146));
            satellitesCollection1[spaceVehicle1_6].IsSimulated = true;
            // Scenario 1 goes to index 0; its default reference position is later used as the test
            // reference location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

            // Scenario 2
            var gnssScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            var satellitesCollection2 = gnssScenario2.SatellitesCollection;
            // Same pattern as scenario 1: two strong satellites (1 and 7) at -128.2 and four weak
            // ones (8, 17, 27 and 28) at -146.
            satellitesCollection2.DeactivateAllSatellites();
            var spaceVehicle2_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_1, new PowerLog(-128.2));
            satellitesCollection2[spaceVehicle2_1].IsSimulated = true;
            var spaceVehicle2_2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_2, new PowerLog(-128.2));
            satellitesCollection2[spaceVehicle2_2].IsSimulated = true;
            var spaceVehicle2_3 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_3, new PowerLog(-146));
            satellitesCollection2[spaceVehicle2_3].IsSimulated = true;
            var spaceVehicle2_4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_4, new PowerLog(-146));
            satellitesCollection2[spaceVehicle2_4].IsSimulated = true;
            var spaceVehicle2_5 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_5, new PowerLog(-146));
            satellitesCollection2[spaceVehicle2_5].IsSimulated = true;
            var spaceVehicle2_6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection2.SetSatellitePower(spaceVehicle2_6, new PowerLog(-146));
            satellitesCollection2[spaceVehicle2_6].IsSimulated = true;
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 selects the second scenario inserted above, and its nominal start time
            // drives the date and time-of-day settings.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenarioToUse = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.GnssFuncTest;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenarioToUse.NominalStartTime;
            // The time of day is the start time's GPS time of week modulo one day. If DaySeconds
            // holds 86400, a time of week of 200000 seconds gives 27200 seconds, which is
            // 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = System.TimeSpan.FromSeconds(testScenarioToUse.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Reads scenario 0 rather than the active scenario, so position and timing come from
            // different scenarios.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time of day may be off by at most 1800 ms, and a 120-second time jump is
            // configured.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // QoS requested in LPP: horizontal accuracy value 19 and a 20-second response time,
            // 0.3 seconds below the 20.3-second limit set further down.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssTat;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // needed for the correct LABS limit estimation 
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random UE positions are drawn between 0 and 500 m altitude and at most 3000 m from
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC4;
            // GPS is registered with the L1 and L5 links, and multi-frequency mode is switched on
            // with a 3.5 power offset.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // The pass limits are a 20.3-second response time and 101.3 m horizontal accuracy. No
            // residual count is required and neither residual bound is set.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                // enumeration values for TS 37.571-1 & 3GPP TS25.171
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Eighty, 50.0, 67.0),
                    new SigmaXitem(XSigma.Eighty, 100.0, 95.0),
                },
                NumberOfIterations = 0
            };
            // Runs last, after every LBS setting above has been filled, so the default completion
            // sees the final scenario and measurement values.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
