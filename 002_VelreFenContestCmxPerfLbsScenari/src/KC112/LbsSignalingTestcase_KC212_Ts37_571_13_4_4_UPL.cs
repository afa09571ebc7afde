/*
 * Defines one GNSS signaling testcase across three steps: the constructor fills the metadata,
 * ConfigureTestplanEditor limits the cell, band, environment, positioning-method and protocol
 * choices the plan editor offers, and InitializeSettings builds the run settings.
 * InitializeSettings creates an LTE cell and then an NR cell, one sub-test with one time step, and
 * two GPS scenarios that each get six simulated satellites. It makes the second scenario active
 * and takes the measurement start time from it, then sets the result limits. The editor's cell
 * indices (LTE 0, NR 1) match the order of the CellSettings array built in InitializeSettings.
 */
using System;
using System.Linq;
using Semver;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_4_UPL : LbsGnssSignalingTestcaseBase
    {
        #region constructors

        /// <summary>
        /// Builds the metadata once per instance. The same Guid is used as TestcaseId and as the
        /// key for the release-visibility lookup, so both always refer to the same testcase.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_4_UPL()
        {
            var testcaseId = new Guid("77800F60-FB5C-41C3-8518-660FC709227E");

            Metadata =
                new TestMetadata
                    {
                        TestcaseNumber = "13.4-4_UPL",
                        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                        TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range EN-DC Fr2 UPlane",
                        TestcaseId = testcaseId,
                        RadioAccessTechnologies = "Lte,Nr",
                        RsProductInformation = Products.KC212,
                        SpecificationData = Specifications.Ts37_571_1,
                        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                        IsVisibleWhenLicenseMissing = true
                    };
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// Overrides the base metadata as a plain auto-property; it holds whatever the constructor
        /// assigned unless a caller replaces it later.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        #endregion public properties

        #region methods

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every later step calls through the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in ConfigureTestplanEditor");
            }

            // Declares two cells and an EN-DC pairing of one LTE cell with one NR cell; the LTE
            // and NR setups below address the cells by index 0 and 1.
            var cellScenarioConfigurator =
                configurator
                    .SetupCellScenario(2)
                    .SetupEnDc(1, 1);

            cellScenarioConfigurator
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // The NR band filter keeps a band only if it is in EnumValuesFr2 and is not None. This
            // stops the None placeholder from appearing even if the FR2 list contains it.
            cellScenarioConfigurator
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => Technologies.Nr.NrBandExtensions.EnumValuesFr2.Contains(x) && x != Technologies.Nr.NrBand.None);

            // The extra bandwidth and channel-type options for both cells are added only when the
            // availability check returns true; otherwise the cells keep the per-band bandwidth
            // providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfigurator
                    .SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarioConfigurator
                    .SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four of the environmental-condition values are offered in the loop (Nn, Ll, Ln, Lh);
            // every other enum value is filtered out.
            configurator
                 .EnumLoop<CommonTypes.EnvironmentalCondition>()
                 .Filter(x => x == CommonTypes.EnvironmentalCondition.Nn ||
                              x == CommonTypes.EnvironmentalCondition.Ll ||
                              x == CommonTypes.EnvironmentalCondition.Ln ||
                              x == CommonTypes.EnvironmentalCondition.Lh
                 )
                 .Rnd.All();

            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // The protocol loop offers Rrc and Lpp, and the second filter applies the same two
            // values to the Rnd branch.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => (x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp))
                .Rnd.Filter(x => (x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp));
        }

        #endregion methods

        protected override void InitializeSettings()
        {
            // The array order matters: index 0 is LTE and index 1 is NR, matching SetupLteCell(0)
            // and SetupNrCell(1) in the editor configuration. Both cells use SISO in each
            // direction, no noise and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]{
                new LteCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85d.dBm()
                    },
                new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85d.dBm()
                    },
            };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // Sets up a single sub-test with a single 60-second time step. Its cells come from
            // CellSettings, so CellSettings must be assigned before this point.
            Settings.SubTests = new[]
                {
                    new SubTestContainer
                    {
                        TimeSteps = new[]
                            {
                                new TimeStepSettings
                                {
                                    // Cast<TimeStepCellSettings>() throws InvalidCastException
                                    // when ToArray enumerates an element that is not that type.
                                    // Both LteCellSettings and NrCellSettings must therefore
                                    // convert to it.
                                    Timeout = TimeSpan.FromSeconds(60),
                                    Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                }
                            }
                    }
                };
            // The zero latitude, longitude and altitude here are only initial values;
            // ReferenceLocation is overwritten further down with scenario 0's default reference
            // position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: new CommonTypes.DoubleContest(0d),
                                                          longitude: new CommonTypes.DoubleContest(0d),
                                                          altitude: new CommonTypes.Length(0d)),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.Decimal
            };

            // Works on a writeable copy of the predefined scenario so that the changes below stay
            // with this test. All satellites are switched off first, and then six GPS satellites
            // (1, 11, 17, 19, 23, 28) are turned back on.
            var multiGnsRx9 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            var gnssScen9Satellites = multiGnsRx9.SatellitesCollection;

            gnssScen9Satellites.DeactivateAllSatellites();

            var satMultiGnsRx9Active1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Two satellites get -128.2 dBm and four get -146 dBm, a spread of 17.8 dB between the
            // strong and weak groups.
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active1, (-128.2).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active1].IsSimulated = true;

            var satMultiGnsRx9Active2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active2, (-128.2).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active2].IsSimulated = true;

            var satMultiGnsRx9Active4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active4, (-146d).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active4].IsSimulated = true;

            var satMultiGnsRx9Active5 = new SpaceVehicleId(GnssStandard.Gps, 19);
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active5, (-146d).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active5].IsSimulated = true;

            var satMultiGnsRx9Active6 = new SpaceVehicleId(GnssStandard.Gps, 23);
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active6, (-146d).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active6].IsSimulated = true;

            var satMultiGnsRx9Active7 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssScen9Satellites.SetSatellitePower(satMultiGnsRx9Active7, (-146d).dBm());
            gnssScen9Satellites[satMultiGnsRx9Active7].IsSimulated = true;

            // Stored at scenario index 0. Both the reference position lookup and the
            // ActiveScenario index below depend on this slot.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, multiGnsRx9);

            // The second scenario follows the same pattern with GPS satellites 1, 7, 8, 17, 27 and
            // 28. Again two get -128.2 dBm and four get -146 dBm, and it is stored at index 1.
            var multiGnsRx7 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            var gnssScen7Satellites = multiGnsRx7.SatellitesCollection;

            gnssScen7Satellites.DeactivateAllSatellites();

            var satMultiGnsRx7Active1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active1, (-128.2).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active1].IsSimulated = true;

            var satMultiGnsRx7Active2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active2, (-128.2).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active2].IsSimulated = true;

            var satMultiGnsRx7Active3 = new SpaceVehicleId(GnssStandard.Gps, 8);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active3, (-146d).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active3].IsSimulated = true;

            var satMultiGnsRx7Active4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active4, (-146d).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active4].IsSimulated = true;

            var satMultiGnsRx7Active5 = new SpaceVehicleId(GnssStandard.Gps, 27);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active5, (-146d).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active5].IsSimulated = true;

            var satMultiGnsRx7Active6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            gnssScen7Satellites.SetSatellitePower(satMultiGnsRx7Active6, (-146d).dBm());
            gnssScen7Satellites[satMultiGnsRx7Active6].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, multiGnsRx7);

            // Makes the scenario inserted at index 1 active. GetActiveScenario must be called
            // after this assignment, because its result supplies the start time used below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScen = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test3Gpp;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScen.NominalStartTime;
            // Reduces the GPS time of week to seconds within the day. For example, 176400 % 86400
            // = 3600, which gives a TimeOfDay of 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScen.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Position comes from scenario 0 even though scenario 1 is active, so the two settings
            // are taken from different scenarios.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Requests 19 as the horizontal accuracy and 20 s as the response time. The limits
            // below allow 20.30 s and 101.30 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SendTimeAssistance;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtBeginning;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // Turns on multi-frequency for GPS with links L1 and L5. The same links list object is
            // registered under GnssStandard.Gps, and a 3.5 power offset is applied.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_A_GPS_Dynamic_Range;
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict
                .Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);

            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // Response time must stay within 20.30 s and horizontal accuracy within 101.30 m. The
            // residual checks use zero as the minimum count and null bounds, and the iteration
            // count is zero. UseSigmaEvaluation was set to false above, while the sigma items
            // still carry their pairs of values (50 with 67, 100 with 95).
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.30),
                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.30),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma68,      50.00, 67.00),
                    new SigmaXitem(XSigma.Sigma95,      100.00, 95.00)
                },
                NumberOfIterations = 0
            };

            // Called last so that it receives the LBS settings after all the assignments above are
            // complete.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
