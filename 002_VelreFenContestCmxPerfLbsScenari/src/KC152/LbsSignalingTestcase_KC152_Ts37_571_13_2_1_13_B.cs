/*
 * Defines one signaling test case in three parts. The constructor fixes its metadata.
 * ConfigureTestplanEditor limits what the test plan editor offers: one NR cell with FR1 bands,
 * four environmental conditions, two GNSS positioning methods and LPP as the only protocol.
 * InitializeSettings then builds the full settings in order: an NR cell, the network, a sub-test
 * whose time step reuses that cell, two GNSS scenarios with six simulated satellites each, and the
 * measurement values and limits. Some measurement values are read from the active scenario, so
 * they can only be set after both scenarios are inserted and one is made active.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_13_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_13_B()
        {
            // The same GUID is used both as TestcaseId and for the release visibility lookup
            // below, so both uses stay tied to one value.
            var testcaseServerId = new Guid("D634B4E3-730E-453D-B46B-D1A4B67A0DFE");
            // TestcaseVersion is parsed with the strict SemVer style, so a build version string
            // that is not strict SemVer makes Parse throw while the constructor runs.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-13_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-BDS Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = testcaseServerId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseServerId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true

            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Only restricts the choices offered for each parameter; the concrete settings values are
        /// built in InitializeSettings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(this.ConfigureTestplanEditor));
            }

            var cellScenarioConfigurator = configurator.SetupCellScenario(1u);

            // Cell 0 is the single NR cell that InitializeSettings creates. A band is offered only
            // if it is an FR1 enum value and is not NrBand.None.
            cellScenarioConfigurator.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            //Configurator settings for RND products
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when GetRnDAvailabilityForTestCase returns true, and then opens all
                // bandwidths and low, mid and high channel types for cell 0.
                cellScenarioConfigurator.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Every term is joined by ||, so the parentheses change nothing. The result keeps
            // exactly Nn, Ll, Ln and Lh and drops every other condition.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x =>
                (
                    x == EnvironmentalCondition.Nn ||
                    x == EnvironmentalCondition.Ll ||
                    x == EnvironmentalCondition.Ln
                )
                ||  x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Only UE-assisted and UE-based GNSS are offered; every other positioning method is
            // filtered out.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ue_AssistedGnss
                    || x == GnssPositioningMethod.Ue_BasedGnss )
                .Rnd.All();
            // The LPP filter is applied both to the main loop and to the Rnd branch, so both offer
            // LPP only.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
                
        }
        protected override void InitializeSettings()
        {
            var lbsSettings = this.Settings;
            // One NR cell with physical cell id 0, SISO in both directions, noise off and a
            // downlink power of -85 dBm.
            lbsSettings.CellSettings = new ICellSettingsCommon[] {
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,

                        DownlinkPower = -DoubleExtensions.dBm(85), 
                    }
                };

            lbsSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // Reads CellSettings, so it must run after the cell array is assigned. Cast throws
            // InvalidCastException when ToArray enumerates if a cell is not a
            // TimeStepCellSettings.
            lbsSettings.SubTests = new SubTestContainer[]
            {
                    new SubTestContainer
                    {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings {
                                Timeout = TimeSpan.FromSeconds(60),

                                Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            }
                        }
                    }
            };

            // The 0/0/0 reference location is overwritten further down by scenario 0's default
            // reference position.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lte_Control_Plane,
                AngleFormat = PositionAngleFormat.DegreeDecimalFraction
            };

            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy();

            var satelliteCollection = testScenario.SatellitesCollection;
            // All satellites are deactivated first, so only the six below are simulated. Each one
            // gets its power set before it is marked as simulated.
            satelliteCollection.DeactivateAllSatellites();

            var gpsG02 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // Powers for scenario 1: GPS -141 and -146, both Galileo -146, BeiDou -139 and -144.
            satelliteCollection.SetSatellitePower(gpsG02, new PowerLog(-141));
            satelliteCollection[gpsG02].IsSimulated = true;

            var gpsG07 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satelliteCollection.SetSatellitePower(gpsG07, new PowerLog(-146));
            satelliteCollection[gpsG07].IsSimulated = true;

            var galileoE05 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satelliteCollection.SetSatellitePower(galileoE05, new PowerLog(-146));
            satelliteCollection[galileoE05].IsSimulated = true;

            var galileoE08 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satelliteCollection.SetSatellitePower(galileoE08, new PowerLog(-146));
            satelliteCollection[galileoE08].IsSimulated = true;

            var beidouB02 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            satelliteCollection.SetSatellitePower(beidouB02, new PowerLog(-139));
            satelliteCollection[beidouB02].IsSimulated = true;

            var beidouB03 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satelliteCollection.SetSatellitePower(beidouB03, new PowerLog(-144));
            satelliteCollection[beidouB03].IsSimulated = true;

            // Scenario 1 goes into slot 0, and its default reference position is used later.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // The second scenario follows the same pattern with other satellites: GPS -141 and
            // -146, both Galileo -146, both BeiDou -144.
            var testScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy();

            var satelliteCollection2 = testScenario2.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();

            var gpsG11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteCollection2.SetSatellitePower(gpsG11, new PowerLog(-141));
            satelliteCollection2[gpsG11].IsSimulated = true;

            var gpsG26 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteCollection2.SetSatellitePower(gpsG26, new PowerLog(-146));
            satelliteCollection2[gpsG26].IsSimulated = true;

            var galileoE07 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satelliteCollection2.SetSatellitePower(galileoE07, new PowerLog(-146));
            satelliteCollection2[galileoE07].IsSimulated = true;

            var galileoE11 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satelliteCollection2.SetSatellitePower(galileoE11, new PowerLog(-146));
            satelliteCollection2[galileoE11].IsSimulated = true;

            var beidouB01 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satelliteCollection2.SetSatellitePower(beidouB01, new PowerLog(-144));
            satelliteCollection2[beidouB01].IsSimulated = true;

            var beidouB03_2 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satelliteCollection2.SetSatellitePower(beidouB03_2, new PowerLog(-144));
            satelliteCollection2[beidouB03_2].IsSimulated = true;

            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            // Slot 1 is made active before GetActiveScenario is called, so the time values below
            // come from the second scenario. The reference location still comes from slot 0.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeTestScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.AGps;
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;
            // The GPS time of week modulo 86400 (seconds per day) gives the time of day. For
            // example, 200000 s gives 200000 - 2*86400 = 26800 s, which is 07:26:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Allows a time-of-day offset of up to 1800 ms and a time jump of 120 s. The LPP QoS
            // asks for horizontal accuracy 19 and a 20 s response time. Only coarse time
            // assistance is sent, ETC reset goes with each A-GNSS assistance data, reporting is
            // single shot, and sigma evaluation is switched off.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseOnly;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtEachAgnssAssistanceData;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is bounded to 0-500 m, and the random location may lie up to 3000 m from
            // the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Test_S7_7_13_SingleShotRequestMsBasedAGnss;

            // The response time limit of 20.3 s sits just above the 20 s QoS response time
            // requested above. Horizontal accuracy is limited to 101.3 m. Residual limits are
            // null, and residual and iteration counts are 0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumResidual = null,
                MaximumResidual = null,
                MinimumNumberOfResiduals = 0,
                NumberOfIterations = 0,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X_50, 50.0, 67.0),
                    new SigmaXitem(XSigma.X_50, 100.0, 95.0)
                },
            };
            // Runs last, so it receives the container with every value set above already in place.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);


        }
    }
}
