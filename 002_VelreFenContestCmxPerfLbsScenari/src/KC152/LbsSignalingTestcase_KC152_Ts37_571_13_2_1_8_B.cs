/*
 * Defines one sealed test case that supplies its identity, its test plan editor options and its
 * measurement settings to LbsGnssSignalingTestcaseBase. The constructor fills the metadata.
 * ConfigureTestplanEditor limits the editor to one NR cell in FR1 bands and to fixed sets of
 * environmental conditions, positioning methods and protocol types. InitializeSettings fills the
 * Settings container with one cell, one subtest and the LBS settings, including two six-satellite
 * GNSS scenarios, and then pass/fail limits. The second scenario is made active, and the timing
 * values are then taken from it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using DoubleExtensions = VelreFen.Contest.CommonTypes.DoubleExtensions;
using EnvironmentalCondition = VelreFen.Contest.CommonTypes.EnvironmentalCondition;
using CommonTypesEnumerations = VelreFen.Contest.CommonTypes.Enumerations;
using Length = VelreFen.Contest.CommonTypes.Length;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Overrides three members of LbsGnssSignalingTestcaseBase: Metadata, ConfigureTestplanEditor
    /// and InitializeSettings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_8_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_8_B()
        {
            // The same Guid serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so the identity and the visibility check always refer to the same test case.
            var testCaseId = new Guid("67AB6F10-ADB9-4A72-8C21-28D24714A9A2");
            // TestcaseVersion is parsed from GitVersionInformation.SemVer in strict style, so a
            // build version string that is not strict SemVer makes the constructor throw.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-8_B",
                TestcaseVersion =Semver.SemVersion.Parse(GitVersionInformation.SemVer, style: Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Assigned once in the constructor, but the public setter lets callers replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails at once with a named message rather than with a NullReferenceException on the
            // first configurator call.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            
            // The cell scenario is requested with argument 1, and only the NR cell at index 0 is
            // configured on it below.
            ICellScenarioConfigurator cellConfigurator = configurator.SetupCellScenario(1);

            // A band passes the filter only if it is in NrBandExtensions.EnumValuesFr1 and is not
            // NrBand.None, so None is excluded even if that list contains it.
            cellConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains<NrBand>(x) && x != NrBand.None);

            // The Rnd options for cell 0 are added only when the R&D provider reports availability
            // for this test case; otherwise only the band filter above applies.
            if(this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator.SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The regular loop is limited to the four conditions Nn, Ll, Ln and Lh, while its Rnd
            // branch is configured with All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||x == EnvironmentalCondition.Ll|| x == EnvironmentalCondition.Ln|| x == EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Only RelativeSignal and Mips are offered in the regular loop, and the Rnd branch
            // again uses All().
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.RelativeSignal || x == GnssPositioningMethod.Mips)
                .Rnd
                .All();

            // Both the regular loop and its Rnd branch are filtered to Nr, so the protocol type
            // has a single choice in either view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Nr)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Nr);
        }

        protected override void InitializeSettings()
        {
            // Every assignment below works on the container returned by this.Settings through this
            // local.
            LbsConformanceContainer parameter = this.Settings;

            // One NR cell with SISO in both directions and no noise. DownlinkPower is the negation
            // of DoubleExtensions.dBm(85.0).
            parameter.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypesEnumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypesEnumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85.0),
                },
            };

            // Option2 deployment with EPS fallback off.
            parameter.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One subtest with one 60-second time step that waits for the LBS procedure to
            // complete.
            parameter.SubTests = new[]
            {
                new SubTestContainer
                    {
                        TimeSteps = new []
                        {
                            new TimeStepSettings
                            {
                                // Cast<TimeStepCellSettings> needs each CellSettings element to be
                                // a TimeStepCellSettings, or it throws InvalidCastException when
                                // ToArray runs. So any new cell type added above must meet this.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = parameter.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                WaitForCompletionOfLbsProcedure = true
                            }
                        },
                    },
            };

            // The reference location of zero latitude, longitude and height is replaced further
            // down by the default reference position of scenario 0.
            parameter.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.DecimalDegree,
            };

            // The satellite edits below are made on the object returned by CreateWriteableCopy,
            // not on the static scenario property itself.
            IGnssTestScenario tsAGalAGpsSensiCoarseTiSa1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            SatelliteCollection satellitesCollection = tsAGalAGpsSensiCoarseTiSa1.SatellitesCollection;
            // All satellites are first deactivated, so only the six set below are used. These are
            // GPS 20, 28 and 32 and Galileo 5, 11 and 18. The first is at -141 and the other five
            // at -146, which is 5 dB lower. Each one gets a power value and IsSimulated set to
            // true.
            satellitesCollection.DeactivateAllSatellites();
            SpaceVehicleId sv1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellitesCollection.SetSatellitePower(sv1, new PowerLog(-141));
            satellitesCollection[sv1].IsSimulated = true;
            SpaceVehicleId sv2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection.SetSatellitePower(sv2, new PowerLog(-146));
            satellitesCollection[sv2].IsSimulated = true;
            SpaceVehicleId sv3 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesCollection.SetSatellitePower(sv3, new PowerLog(-146));
            satellitesCollection[sv3].IsSimulated = true;
            SpaceVehicleId sv4 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satellitesCollection.SetSatellitePower(sv4, new PowerLog(-146));
            satellitesCollection[sv4].IsSimulated = true;
            SpaceVehicleId sv5 = new SpaceVehicleId(GnssStandard.Galileo, 11, -1);
            satellitesCollection.SetSatellitePower(sv5, new PowerLog(-146));
            satellitesCollection[sv5].IsSimulated = true;
            SpaceVehicleId sv6 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satellitesCollection.SetSatellitePower(sv6, new PowerLog(-146));
            satellitesCollection[sv6].IsSimulated = true;
            // This scenario goes in at index 0.
            parameter.LbsSettings.GnssSettings.InsertTestScenario(0, tsAGalAGpsSensiCoarseTiSa1);

            // Follows the same pattern as scenario 0 with GPS 1, 8 and 26 and Galileo 15, 26 and
            // 30. The powers are the same, -141 for the first and -146 for the rest.
            IGnssTestScenario tsCoarseTiSaFreqrelRsrpGalGps2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            SatelliteCollection satellitesCollection2 = tsCoarseTiSaFreqrelRsrpGalGps2.SatellitesCollection;
            satellitesCollection2.DeactivateAllSatellites();
            SpaceVehicleId sv1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection2.SetSatellitePower(sv1_2, new PowerLog(-141));
            satellitesCollection2[sv1_2].IsSimulated = true;
            SpaceVehicleId sv2_2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection2.SetSatellitePower(sv2_2, new PowerLog(-146));
            satellitesCollection2[sv2_2].IsSimulated = true;
            SpaceVehicleId sv3_2 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollection2.SetSatellitePower(sv3_2, new PowerLog(-146));
            satellitesCollection2[sv3_2].IsSimulated = true;
            SpaceVehicleId sv4_2 = new SpaceVehicleId(GnssStandard.Galileo, 15, -1);
            satellitesCollection2.SetSatellitePower(sv4_2, new PowerLog(-146));
            satellitesCollection2[sv4_2].IsSimulated = true;
            SpaceVehicleId sv5_2 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satellitesCollection2.SetSatellitePower(sv5_2, new PowerLog(-146));
            satellitesCollection2[sv5_2].IsSimulated = true;
            SpaceVehicleId sv6_2 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satellitesCollection2.SetSatellitePower(sv6_2, new PowerLog(-146));
            satellitesCollection2[sv6_2].IsSimulated = true;
            parameter.LbsSettings.GnssSettings.InsertTestScenario(1, tsCoarseTiSaFreqrelRsrpGalGps2);

            // Index 1 makes the second scenario active, so the start time and time of day below
            // come from it.
            parameter.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeSenario = parameter.LbsSettings.GnssSettings.GetActiveScenario();
            parameter.LbsSettings.GnssSettings.TestEnable = true;
            parameter.LbsSettings.GnssSettings.TestType = GnssTestType.AccuracyMeasurement;
            parameter.LbsSettings.MeasurementSettings.ScenarioDateTime = activeSenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, a time of week of
            // 200000 s gives 200000 % 86400 = 27200 s, which is 07:33:20.
            parameter.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeSenario.NominalStartTime.GpsTimeOfWeek % 86400);
            parameter.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference position is taken from scenario 0, not from the active scenario 1.
            parameter.LbsSettings.ReferenceLocation = parameter.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            parameter.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            parameter.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The response time requested in the LPP QoS IE is 20 s, and ResponseTimeLimit below
            // allows 20.3 s, which is 0.3 s more.
            parameter.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            parameter.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            parameter.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsETodReset;
            parameter.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Periodic4ToD;
            parameter.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            parameter.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes are limited to 0 to 500 m, and the random location may be up to 3000 m
            // from the reference position.
            parameter.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            parameter.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            parameter.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            parameter.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TcPerf1;

            // Limits are a 20.3 s response time and 101.3 m horizontal accuracy, with no residual
            // bounds and a minimum residual count of 0. The sigma list holds two XpercentForY67
            // entries, 50/67 and 100/95.
            parameter.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.XpercentForY67, 50.0, 67.0),
                    new SigmaXitem(XSigma.XpercentForY67, 100.0, 95.0),
                },
                NumberOfIterations = 0,
            };
            // Called last, with the same LbsSettings object after every property above has been
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(parameter.LbsSettings);
        }
    }
}
