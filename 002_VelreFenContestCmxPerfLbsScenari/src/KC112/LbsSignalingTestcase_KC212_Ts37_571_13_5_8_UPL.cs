/*
 * Sets up one location test case in which a mobile gets an A-GPS and A-Galileo fix with multipath
 * over EN-DC, with one LTE cell and one FR2 NR cell. The constructor fills in the metadata.
 * ConfigureTestplanEditor limits what a test plan may vary: the bands of the two cells, the
 * environmental conditions, the positioning methods and the signalling protocols.
 * InitializeSettings builds the cell, network, subtest, LBS and GNSS settings, with two satellite
 * scenarios, and then the pass limits. Its last step hands the finished LbsSettings to
 * LbsContainerGnssSupport.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Implements the LBS TS 37.571-1 test case
    ///
    /// TS 37.571 | A-GPS & A-GAL Multi Path EN-DC FR2 U-Plane | Loc Time
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_8_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance; SemVersion.Parse with Strict style throws on a
        /// version string that is not strict SemVer, so a malformed build version makes
        /// construction fail.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_8_UPL()
        {
            // One variable feeds both TestcaseId and the ReleaseDefinition.IsInRelease lookup, so
            // changing this GUID changes both the identity and the visibility of the test case.
            var testcaseId = new Guid("1D4D7B24-24F0-4A41-BA0C-CD72BA5B9A3F");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-8_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Multi Path EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Builds the choices offered in the test plan editor from the cell layout, band filters
        /// and enum loops below; it writes nothing to Settings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The configurator is used on every following line, so a null one is rejected before
            // any setup starts.
            if(configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells: the LTE cell is index 0 and the NR cell is index 1, which matches the
            // order of Settings.CellSettings in InitializeSettings (LTE first, then NR).
            var cellConfigurator = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            cellConfigurator.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only bands that are in EnumValuesFr2 and are not None, so an FR1 band is never
            // offered for the NR cell.
            cellConfigurator.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);


            // Only when GetRnDAvailabilityForTestCase returns true do both cells offer all
            // bandwidths and the low, mid and high channel choice.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The loop offers only these four of the EnvironmentalCondition values.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.MsAssisted || x == GnssPositioningMethod.MsBased).Rnd.All();
            // Unlike the two loops above, the Rnd branch here gets the same two-value filter as
            // the main branch instead of All.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppUecap || x == SignalingProtocolType.LppDcTaug).Rnd.Filter(x => x == SignalingProtocolType.LppUecap || x == SignalingProtocolType.LppDcTaug);
        }

        /// <summary>
        /// Fills every part of Settings in order. The GNSS block has to come before the measurement
        /// settings, because they read the active scenario, and the cell settings have to come
        /// before the subtests, which reuse them.
        /// </summary>
        protected override void InitializeSettings()
        {
            Settings.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings()
                    {
                        // Both cells use physical cell ID 0, SISO in both directions, no noise and
                        // a downlink power of -85 dBm.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -(85d.dBm())
                    },
                    new NrCellSettings()
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -(85d.dBm())
                    }
                };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with a single time step that runs for at most 60 s.
            Settings.SubTests = new[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings()
                        {
                            // Cast is checked when ToArray enumerates, so every cell settings
                            // object must also be a TimeStepCellSettings, or an
                            // InvalidCastException is thrown here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    }
                },
            };

            // LBS specific Settings
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            // GNSS base settings
            {
                // Scenario 0 is built on the object that CreateWriteableCopy returns, and its
                // satellite collection is edited in place.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
                var satCollection = scenario.SatellitesCollection;

                // All satellites are switched off first, so only the six listed below are
                // simulated: three GPS and three Galileo.
                satCollection.DeactivateAllSatellites();

                var space1 = new SpaceVehicleId(GnssStandard.Gps, 20);
                // GPS satellites get -127 - 1.5 = -128.5 dBm, and Galileo satellites get -127 dBm.
                satCollection.SetSatellitePower(space1, new PowerLog(-127 - 1.5));
                satCollection[space1].IsSimulated = true;

                var space2 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satCollection.SetSatellitePower(space2, new PowerLog(-127 - 1.5));
                satCollection[space2].IsSimulated = true;
                // Multipath is on for two GPS and two Galileo satellites. Each gets a 0.5 time
                // shift and a -0.1 Hz Doppler shift; the GPS ones get -134.7 of multipath power.
                satCollection[space2].MultipathEnabled = true;
                satCollection[space2].MultipathPower = new PowerLog(-134.7);
                satCollection[space2].MultipathTimeShift = 0.5;
                satCollection[space2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space3 = new SpaceVehicleId(GnssStandard.Gps, 32);
                satCollection.SetSatellitePower(space3, new PowerLog(-127 - 1.5));
                satCollection[space3].IsSimulated = true;
                satCollection[space3].MultipathEnabled = true;
                satCollection[space3].MultipathPower = new PowerLog(-134.7);
                satCollection[space3].MultipathTimeShift = 0.5;
                satCollection[space3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space4 = new SpaceVehicleId(GnssStandard.Galileo, 5);
                satCollection.SetSatellitePower(space4, new PowerLog(-127));
                satCollection[space4].IsSimulated = true;

                var space5 = new SpaceVehicleId(GnssStandard.Galileo, 11);
                satCollection.SetSatellitePower(space5, new PowerLog(-127));
                satCollection[space5].IsSimulated = true;
                satCollection[space5].MultipathEnabled = true;
                // The Galileo multipath power works out to -131 - 0.7 = -131.7.
                satCollection[space5].MultipathPower = new PowerLog(-131 - 0.7);
                satCollection[space5].MultipathTimeShift = 0.5;
                satCollection[space5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space6 = new SpaceVehicleId(GnssStandard.Galileo, 18);
                satCollection.SetSatellitePower(space6, new PowerLog(-127));
                satCollection[space6].IsSimulated = true;
                satCollection[space6].MultipathEnabled = true;
                satCollection[space6].MultipathPower = new PowerLog(-131 - 0.7);
                satCollection[space6].MultipathTimeShift = 0.5;
                satCollection[space6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                // Inserts the finished scenario at index 0 of the GNSS settings.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            }

            // GNSS Test Scenario 1
            {
                // Scenario 1 uses the same power and multipath pattern as scenario 0, but a
                // different base scenario and different satellite numbers.
                var scenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
                var satCollection = scenario.SatellitesCollection;

                satCollection.DeactivateAllSatellites();

                var space1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satCollection.SetSatellitePower(space1, new PowerLog(-127 - 1.5));
                satCollection[space1].IsSimulated = true;

                var space2 = new SpaceVehicleId(GnssStandard.Gps, 8);
                satCollection.SetSatellitePower(space2, new PowerLog(-127 - 1.5));
                satCollection[space2].IsSimulated = true;
                satCollection[space2].MultipathEnabled = true;
                satCollection[space2].MultipathPower = new PowerLog(-134.7);
                satCollection[space2].MultipathTimeShift = 0.5;
                satCollection[space2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space3 = new SpaceVehicleId(GnssStandard.Gps, 26);
                satCollection.SetSatellitePower(space3, new PowerLog(-127 - 1.5));
                satCollection[space3].IsSimulated = true;
                satCollection[space3].MultipathEnabled = true;
                satCollection[space3].MultipathPower = new PowerLog(-134.7);
                satCollection[space3].MultipathTimeShift = 0.5;
                satCollection[space3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space4 = new SpaceVehicleId(GnssStandard.Galileo, 15);
                satCollection.SetSatellitePower(space4, new PowerLog(-127));
                satCollection[space4].IsSimulated = true;

                var space5 = new SpaceVehicleId(GnssStandard.Galileo, 26);
                satCollection.SetSatellitePower(space5, new PowerLog(-127));
                satCollection[space5].IsSimulated = true;
                satCollection[space5].MultipathEnabled = true;
                satCollection[space5].MultipathPower = new PowerLog(-131 - 0.7);
                satCollection[space5].MultipathTimeShift = 0.5;
                satCollection[space5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var space6 = new SpaceVehicleId(GnssStandard.Galileo, 30);
                satCollection.SetSatellitePower(space6, new PowerLog(-127));
                satCollection[space6].IsSimulated = true;
                satCollection[space6].MultipathEnabled = true;
                satCollection[space6].MultipathPower = new PowerLog(-131 - 0.7);
                satCollection[space6].MultipathTimeShift = 0.5;
                satCollection[space6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario);
            }

            // Set to 1, the index used when the second scenario was inserted, and set before
            // GetActiveScenario is called below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Its NominalStartTime feeds the scenario date and the time of day.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.GenuineAPosition;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo DaySeconds. For example, if
            // DaySeconds is 86400, a time of week of 90000 s gives 3600 s.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // Replaces the (0, 0, 0) placeholder set earlier with the default reference position
            // of scenario 0, not the active scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LocalTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so only the plain limits below decide the result, even
            // though sigma limits are still filled in.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes are kept between 0 m and 500 m, and random positions stay within 3000 m of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC37571_1_6_1_2;

            // A fix passes with a response within 20.3 s and a horizontal error within 101.3 m.
            // Residual checks are off, with a minimum count of 0 and no residual bounds.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>() { new SigmaXitem(XSigma.XSigma, 50.0, 67.0), new SigmaXitem(XSigma.XSigma, 100.0, 95.0) },
                NumberOfIterations = 0
            };

            // Called last, once every LbsSettings field above is set, so it receives the finished
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

        }
    }
}
