/*
 * Defines a KC152 NR FR1 control-plane LBS test case that runs a moving A-GPS plus modernized GPS
 * scenario with periodic position updates. The constructor publishes the metadata.
 * ConfigureTestplanEditor limits the bands, environmental conditions, positioning methods and
 * protocol that the plan editor can choose. InitializeSettings fills the shared Settings container
 * in a fixed order: cell, network and sub-test settings, then a GNSS scenario with six GPS
 * satellites, measurement timing, multi-frequency links and pass/fail limits. Later steps read
 * values written by earlier ones, such as the cell array and the active scenario's start time.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using static VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.GnssTestScenario;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Test case class that inherits its execution flow from LbsGnssSignalingTestcaseBase and
    /// supplies only metadata, plan-editor limits and settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_4_B:LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_4_B()
        {
            // The same GUID serves as the test case's identity and as the key for the
            // release-visibility lookup below.
            var guid = new Guid("{77CF44B7-C7D2-436C-9403-4847EECDC68C}");

            // DO NOT SET THE VALUE OF THE ATTRIBUTE TestcaseVersion TO LOWER VALUE !!!!!
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-4_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20),TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every following step dereferences the configurator.
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            // One cell scenario whose only NR cell is index 0. Its bands are restricted to the FR1
            // enumeration, with NrBand.None excluded.
            var builder = configurator.SetupCellScenario(1);
            builder.SetupNrCell(0)
                   .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                   .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // The R&D extras are added only when the availability provider reports R&D access.
            // They unlock all bandwidths and low, mid and high channel types for the same cell.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                builder.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            // Only the Nn, Ll, Ln and Lh environmental conditions are offered, and R&D mode loops
            // over all four.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln|| x==EnvironmentalCondition.Lh)
                .Rnd.All();

            // Both positioning methods, Mopup and AssistedGnss, are iterated.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Mopup || x == GnssPositioningMethod.AssistedGnss)
                .Rnd.All();

            // LPP is the only signaling protocol in both the normal and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            var settingsContainer = this.Settings;

            // A single SISO NR cell with PCI 0, noise disabled and a downlink power of -85 dBm.
            // This array must be assigned before SubTests, because the time step casts it.
            settingsContainer.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(), // < -110 dBm/15 kHz
                },
            };

            settingsContainer.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            settingsContainer.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The single time step of the single sub-test allows 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settingsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                },
            };

            settingsContainer.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = default(PositionAngleFormat),
            };

            IGnssTestScenario scenario;
            // The static scenario is cast to IReadOnly. Only the object returned by
            // CreateWriteableCopy is edited and inserted below.
            scenario = (IGnssTestScenario)((IReadOnly)EutraPerformanceTestScenario5ForSubclause7Subtest4).CreateWriteableCopy();
            SatelliteCollection satellites = scenario.SatellitesCollection;
            // After all satellites are deactivated, six GPS vehicles (IDs 1, 7, 8, 17, 27 and 28)
            // each receive a power of -128.5 and are marked as simulated. Each ID must be set in
            // both places.
            satellites.DeactivateAllSatellites();
            SpaceVehicleId SatId;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;
            SatId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(SatId, new PowerLog(-128.5));
            satellites[SatId].IsSimulated = true;

            // The edited scenario is inserted at index 0. GetTestScenario(0) later reads its
            // reference position from there.
            settingsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            //Set required test scenario to active
            settingsContainer.LbsSettings.GnssSettings.ActiveScenario = 1; //Set EUTRA performance test scenario 5 for subclauses 7.3, 7.4.1 and 7.4.2

            //Activate the scenario.
            var activeScenario = settingsContainer.LbsSettings.GnssSettings.GetActiveScenario();
            settingsContainer.LbsSettings.GnssSettings.TestEnable = true;
            settingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

            //Set measurement setting
            settingsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces the GPS time of week to seconds within the day. For example, 100000 s of
            // week with a DaySeconds of 86400 gives a TimeOfDay of 13600 s.
            settingsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds((activeScenario.NominalStartTime.GpsTimeOfWeek) % GnssTime.DaySeconds);
            settingsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            settingsContainer.LbsSettings.ReferenceLocation = settingsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; //use the default reference position of the test scenario

            // Tolerance and jump values for the time-of-day assistance, followed by the LPP QoS
            // horizontal accuracy value of 13.
            settingsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settingsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settingsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;

            //Set paramter in case time out
            settingsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            // GNSS plus base-station time assistance, with the ETC reset sent once, and
            // sigma-based evaluation of the horizontal accuracy.
            settingsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssAndBts;
            settingsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OneTime;
            settingsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // The moving scenario is measured for 900 s, with a 240 s timeout for a fix response.
            // LPP reports are requested in unlimited number at 2 s intervals.
            settingsContainer.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            settingsContainer.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            settingsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            //Set parameter for Auto LOS
            settingsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settingsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            settingsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Specifying the default test-case, mainly required when we run in 3GPP RTS files mode.
            settingsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase6;

            //Set parameters for Multi frequency - L1 + L5 
            settingsContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // GPS is mapped to the L1/L5 link list built just above. Multi-frequency mode is
            // enabled with a 3.5 dB power offset.
            settingsContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settingsContainer.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settingsContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            settingsContainer.LbsSettings.GnssSettings.IsMultiFrequency = true;
            settingsContainer.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5); // in dB

            // Limits: a 2.5 s response time and 51.3 m horizontal accuracy, no residual bounds or
            // iteration count, and two sigma entries, both of type Sigma67, with the value pairs
            // 50/67 and 100/95.
            settingsContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                            new System.Collections.Generic.List<SigmaXitem>
                            {
                              new SigmaXitem(XSigma.Sigma67, 50, 67),
                              new SigmaXitem(XSigma.Sigma67, 100, 95),
                            },
                NumberOfIterations = 0
            };

            // Runs last, after every LbsSettings field above has been assigned.
            settingsContainer.LbsSettings.InitializeDefaultContianer();
        }
    }
}
