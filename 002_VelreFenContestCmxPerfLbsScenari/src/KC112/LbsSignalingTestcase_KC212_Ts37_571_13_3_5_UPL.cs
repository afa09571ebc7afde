/*
 * Defines one LBS GNSS signaling testcase for nominal A-GPS and A-GLO accuracy over an EN-DC pair
 * made of one LTE cell and one FR2 NR cell. The constructor fills fixed metadata.
 * ConfigureTestplanEditor declares the bands, bandwidths, environmental conditions, positioning
 * methods and protocols that the test plan may loop over. InitializeSettings builds the default
 * settings: two cells, an Option3 network, one sub-test with one time step, two six-satellite GNSS
 * scenarios with the second one active, measurement values and pass limits. Both methods rely on
 * the same cell order, LTE at index 0 and NR at index 1.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Testcase "13.3-5_UPL" from LBS Test Specification
    /// </summary>
    /// <remarks>
    /// A-GPS&amp;A-GLO Nominal Accuracy EN-DC Fr2 UPlane
    /// </remarks>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_5_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only assigns Metadata, so every instance reports the same fixed testcase number,
        /// description, id and runtime values.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_5_UPL()
        {
            // The same Guid serves as the testcase id and as the key for the release visibility
            // check, so changing it changes both.
            var testCaseId = new Guid("72D39DD6-EB39-49AA-A563-7B2B081A59FE");

            // The version is parsed strictly from the build's semantic version string.
            // IsVisibleWhenLicenseMissing set to true keeps the testcase listed even without a
            // license.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-5_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Nominal Accuracy EN-DC Fr2 UPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// The override has a setter so the constructor can assign the metadata object built there.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with ArgumentNullException before any cell or loop setup is attempted, so
            // the configurator is never left half configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two active cells, one LTE and one NR cell, describe the EN-DC pair that the LTE and
            // NR cell setup below refers to.
            var cellScenario = configurator.SetupCellScenario(numberOfCells: 2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Index 0 is the LTE cell, matching the first entry of CellSettings in
            // InitializeSettings.
            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Index 1 is the NR cell. The filter keeps only FR2 bands and drops NrBand.None in
            // case it appears in that set.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The Rnd setup runs only when R&D availability is reported. It then enables all
            // bandwidths and low, mid and high channels on both cells.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Restricts the environmental loop to four conditions: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh).Rnd.All();

            // Only the UIP and MSA positioning methods are offered for looping.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UIP || x == GnssPositioningMethod.MSA).Rnd.All();

            // Only LPP and RrcEpcNas signaling protocols are offered.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcEpcNas).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcEpcNas);
        }

        protected override void InitializeSettings()
        {
            // Every setting below is written through this container, and the GNSS scenario values
            // later read back what was written here.
            var contentContainer = Settings;

            // The array order fixes the cell indices: LTE at 0, NR at 1. Both cells use SISO in
            // each direction, have noise disabled and use physical cell id 0.
            contentContainer.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // The downlink power below is the negated result of dBm(85), the same for both
                    // cells.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                }
            };

            // Option3 deployment is the EN-DC architecture matching the LTE plus NR cell pair. EPS
            // fallback is off.
            contentContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // A single sub-test with a single time step.
            contentContainer.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // The time step copies the cells assigned above. Cast is lazy, and ToArray
                    // forces it. This requires CellSettings to be set first and each entry to be
                    // castable to TimeStepCellSettings, otherwise the cast throws.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // The time step is limited to 60 seconds.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location here is replaced further down by the default reference
            // position of scenario 0. Signaling runs over the dedicated LTE cell.
            contentContainer.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.DedicatedLteCell,
                AngleFormat = PositionAngleFormat.Degreesignlatlon
            };

            {
                // Each scenario block works on a writeable copy of a predefined scenario. The
                // braces scope the variables so the second block can reuse the same names.
                var contentContainerTestScenario = ((IGnssTestScenario)GnssTestScenario
                    .EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy());
                // All satellites are switched off first, so only the six listed below end up
                // simulated, whatever the preset contained.
                var satellitesCollection = contentContainerTestScenario.SatellitesCollection;

                // deactivate all satellites
                satellitesCollection.DeactivateAllSatellites();

                // set satellite row number 0
                var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 20);
                // Each satellite gets its power and is then marked as simulated. The three GPS
                // satellites use -128.5 and the three GLONASS satellites use -131.
                satellitesCollection.SetSatellitePower(spaceVehicleId2, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId2].IsSimulated = true;

                // set satellite row number 1
                var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satellitesCollection.SetSatellitePower(spaceVehicleId3, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId3].IsSimulated = true;

                // set satellite row number 2
                var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 32);
                satellitesCollection.SetSatellitePower(spaceVehicleId4, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId4].IsSimulated = true;

                // set satellite row number 3
                var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Glonass, 5);
                // The GLONASS rows use a lower power, -131 instead of -128.5.
                satellitesCollection.SetSatellitePower(spaceVehicleId5, new PowerLog(-131));
                satellitesCollection[spaceVehicleId5].IsSimulated = true;

                // set satellite row number 4
                var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Glonass, 10);
                satellitesCollection.SetSatellitePower(spaceVehicleId6, new PowerLog(-131));
                satellitesCollection[spaceVehicleId6].IsSimulated = true;

                // set satellite row number 5
                var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Glonass, 20);
                satellitesCollection.SetSatellitePower(spaceVehicleId7, new PowerLog(-131));
                satellitesCollection[spaceVehicleId7].IsSimulated = true;

                // Stored at index 0. This scenario also supplies the reference location set below.
                contentContainer.LbsSettings.GnssSettings.InsertTestScenario(0, contentContainerTestScenario);
            }

            {
                // Same pattern built from the second preset, with different satellite numbers but
                // the same power levels.
                var contentContainerTestScenario = ((IGnssTestScenario)GnssTestScenario
                    .EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy());
                var satellitesCollection = contentContainerTestScenario.SatellitesCollection;

                // deactivate all satellites
                satellitesCollection.DeactivateAllSatellites();

                // set satellite row number 0
                var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, sv: 1);
                satellitesCollection.SetSatellitePower(spaceVehicleId2, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId2].IsSimulated = true;

                // set satellite row number 1
                var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, sv: 8);
                satellitesCollection.SetSatellitePower(spaceVehicleId3, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId3].IsSimulated = true;

                // set satellite row number 2
                var spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, sv: 26);
                satellitesCollection.SetSatellitePower(spaceVehicleId4, new PowerLog(-128.5));
                satellitesCollection[spaceVehicleId4].IsSimulated = true;

                // set satellite row number 3
                var spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Glonass, sv: 8);
                satellitesCollection.SetSatellitePower(spaceVehicleId5, new PowerLog(-131));
                satellitesCollection[spaceVehicleId5].IsSimulated = true;

                // set satellite row number 4
                var spaceVehicleId6 = new SpaceVehicleId(GnssStandard.Glonass, sv: 10);
                satellitesCollection.SetSatellitePower(spaceVehicleId6, new PowerLog(-131));
                satellitesCollection[spaceVehicleId6].IsSimulated = true;

                // set satellite row number 5
                var spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Glonass, sv: 20);
                satellitesCollection.SetSatellitePower(spaceVehicleId7, new PowerLog(-131));
                satellitesCollection[spaceVehicleId7].IsSimulated = true;

                // Stored at index 1, which is the index ActiveScenario selects below.
                contentContainer.LbsSettings.GnssSettings.InsertTestScenario(1, contentContainerTestScenario);
            }

            // Makes the second inserted scenario active. Both InsertTestScenario calls must come
            // before this and before GetActiveScenario.
            contentContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Holds the active scenario, index 1, whose nominal start time drives the measurement
            // date and time of day.
            var testScenario = contentContainer.LbsSettings.GnssSettings.GetActiveScenario();
            contentContainer.LbsSettings.GnssSettings.TestEnable = true;
            contentContainer.LbsSettings.GnssSettings.TestType = GnssTestType.TTFF;
            contentContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Takes the GPS time of week modulo 86400 seconds per day to get the time of day. For
            // example, 200000 s of week gives 200000 % 86400 = 27200 s, which is 07:33:20.
            contentContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            contentContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0, not from the active scenario 1.
            contentContainer.LbsSettings.ReferenceLocation =
                contentContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time of day offset limit of 1.8 s and time jump of 120 s.
            contentContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            contentContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Requests horizontal accuracy 6 and a 20 s response time in the LPP QoS IE. The
            // response time limit below allows 0.3 s beyond this 20 s.
            contentContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            contentContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            contentContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Legacy;
            contentContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.mode4;
            // Single shot reporting, and sigma evaluation is disabled.
            contentContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            contentContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The altitude range is 0 to 500 m. Random locations stay within 3000 m of the
            // reference position.
            contentContainer.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            contentContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            contentContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            contentContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.t71351_3_5_48;

            // Pass limits: a response time under 20.3 s and horizontal accuracy under 16.3 m. No
            // residual checks, with zero minimum residual count and no residual bounds.
            contentContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                // Maximum allowed response time < 20.3 [s]
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                // R2a Sat Test, Horizontal Accuracy < 16.3 [m].
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    // 67% of all estimates must be below 50 meters
                    new SigmaXitem(XSigma.Sigma67Percent, 50, 67),

                    // 95% of all estimates must be below 100 meters
                    new SigmaXitem(XSigma.Sigma67Percent, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Runs last, after every LbsSettings value above is set, and receives the same
            // LbsSettings instance.
            LbsContainerGnssSupport.InitializeDefaultContianer(contentContainer.LbsSettings);
        }
    }
}
