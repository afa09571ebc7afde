/*
 * Defines one GNSS signaling test case for an LTE plus NR (EN-DC) setup, and its constructor fixes
 * the test's identity and metadata. ConfigureTestplanEditor narrows what a test plan may pick: one
 * LTE cell, one NR FR1 cell, four environmental conditions, two GNSS positioning methods and the
 * LbsSlp protocol, with R&D options added only when they are available. InitializeSettings then
 * fills this.Settings in a fixed order: cells and network first, then one sub-test with one time
 * step and two GPS scenarios of six satellites each. After that it sets measurement values read
 * from the active scenario and the evaluation limits, and it ends by handing the finished LBS
 * settings to LbsContainerGnssSupport.InitializeDefaultContianer.
 */
#region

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
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using Products = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products;
using Specifications = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

#endregion

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Settings and RnDProductsInfoProvider are inherited rather than declared here; the class
    /// overrides the metadata, the test plan editor setup and the settings initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_4 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_4()
        {
            // The same Guid is both TestcaseId and the key for ReleaseDefinition.IsInRelease, so
            // changing it alters the stored identity and also whether the test is visible.
            Guid newGuid = new Guid("D3F08766-D73B-4F9C-A96A-BA9BFC8041A3");

            // TestcaseVersion is GitVersionInformation.SemVer parsed with SemVersionStyles.Strict,
            // so a version string that is not strict semantic versioning makes the constructor
            // throw. RadioAccessTechnologies lists both technologies in one comma-separated
            // string, to match the EN-DC cell setup.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-4", // of TS 37.571-1 Version 3.14.0 Release 17
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy EN-DC Fr1 CPlane", // of TS 37.571-1 Version 3.14.0 Release 17 Chapter 13.3.1.4
                TestcaseId = newGuid, /* DO NOT MODIFY! persistent, self-created ids. */
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(newGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Overridden auto-property that the constructor fills; its public setter also lets callers
        /// replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// The cell scenario is created first because the LTE and NR cell setups are reached
        /// through it. Each later EnumLoop call filters an enumeration down to the values this test
        /// allows and then sets the R&amp;D selection through Rnd.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any scenario is created, so the editor is
            // never left half-configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator),
                    $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // We need a carrier aggregation to enforce that the time is sent on LTE and without timing advance by the IUT
            var cellScenarioEndc =
                configurator.SetupCellScenario(2).SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Setup LTE bandwidths per Band as described in TS37.571-1 Table 13.3.2.4-1
            cellScenarioEndc.SetupLteCell(0)
                            .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Setup NR bandwidths per Band as described in TS37.571-4 Table 13.3.2.4-1
            cellScenarioEndc.SetupNrCell(1)
                            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) &&
                                              x != NrBand.None);

            //Setup RND
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Runs only when GetRnDAvailabilityForTestCase returns true. Each chain enables
                // every bandwidth and the low, mid and high channel types on one cell: the LTE
                // cell at index 0 here and the NR cell at index 1 below, matching the one-plus-one
                // EN-DC layout.
                cellScenarioEndc.SetupLteCell(0)
                                .Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();
                cellScenarioEndc.SetupNrCell(1)
                                .Rnd
                                .EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();
            }

            // Environmental Conditions need to be configured by the testcase
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                                     x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // KC112 configures 'Stand Alone-Assisted' and 'Stand Alone-Autonomous' positioning methods only, not 'Stand Alone'
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.GnssStandAloneAssisted
                                     || x == GnssPositioningMethod.GnssStandAloneAutonomous)
                        .Rnd.All();

            // Both filters keep only LbsSlp, the first for the normal selection and the second for
            // the R&D selection reached through Rnd. The statement ends after the second Filter,
            // with no All call.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.LbsSlp)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.LbsSlp)
            ; // Second filter makes it '.All()'
        }

        /// <summary>
        /// Later blocks read values set by earlier ones: the time step copies the cell list, and
        /// the measurement times read the active scenario. Reordering the blocks would change what
        /// those reads see.
        /// </summary>
        protected override void InitializeSettings()
        {
            var testFrameworkSettings = this.Settings;

            // Two cells in the same LTE-then-NR order as the cells set up in
            // ConfigureTestplanEditor. Both use physical cell id 0, a single antenna in each
            // direction, no noise and a downlink power of -85 dBm.
            testFrameworkSettings.CellSettings = new ICellSettingsCommon[]
                                                 {
                                                     new LteCellSettings
                                                     {
                                                         PhysicalCellId = 0,
                                                         DownlinkAntennaSystem = AntennaSystem.Siso,
                                                         UplinkAntennaSystem = AntennaSystem.Siso,
                                                         NoiseEnabled = false,
                                                         DownlinkPower = -85.0.dBm()
                                                     },
                                                     new NrCellSettings
                                                     {
                                                         PhysicalCellId = 0,
                                                         DownlinkAntennaSystem = AntennaSystem.Siso,
                                                         UplinkAntennaSystem = AntennaSystem.Siso,
                                                         NoiseEnabled = false,
                                                         DownlinkPower = -85.0.dBm()
                                                     }
                                                 };

            // Option3 deployment with EPS fallback switched off.
            testFrameworkSettings.NetworkSettings = new NetworkSettingsContainer() { 
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };


            // One sub-test that holds one time step; its timeout is 60 seconds.
            testFrameworkSettings.SubTests = new[]
                                             {
                                                 new SubTestContainer()
                                                 {
                                                     TimeSteps = new[]
                                                                 {
                                                                     new TimeStepSettings
                                                                     {
                                                                         // Enumerable.Cast throws InvalidCastException during
                                                                         // ToArray if any entry of CellSettings is not a
                                                                         // TimeStepCellSettings. Any cell type added to the
                                                                         // array above must therefore derive from it.
                                                                         Timeout = TimeSpan.FromSeconds(60),
                                                                         Cells = testFrameworkSettings.CellSettings
                                                                                                      .Cast<TimeStepCellSettings>()
                                                                                                      .ToArray()
                                                                     }
                                                                 }
                                                 }
                                             };

            // The zero location set here is replaced further down by the default reference
            // position of the scenario at index 0. Signaling via RRC and the decimal angle format
            // stay as set.
            testFrameworkSettings.LbsSettings = new LbsSettingsContainer
                                                {
                                                    ReferenceLocation =
                                                        new LocationSpherical
                                                        (
                                                            new DoubleContest(0),
                                                            new DoubleContest(0),
                                                            new Length(0)
                                                        ),
                                                    SignalingTransport = SignalingTransportMethod.ViaRrc,
                                                    AngleFormat = PositionAngleFormat.Decimal,
                                                };

            // Index used to store the first scenario; the second scenario is inserted at index 1
            // directly.
            const uint singleScenarioIndex = 0;

            #region Scenario 1

            // The object returned by CreateWriteableCopy is cast explicitly to IGnssTestScenario,
            // which throws InvalidCastException if it has another type. All satellite changes
            // below are made through testScenario1.
            var testScenario1 =
               (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4
                                                   .CreateWriteableCopy();

            // DeactivateAllSatellites runs before the explicit setup. The explicit setup touches
            // GPS satellites 1, 11, 17, 19, 23 and 28, and gives each a power of -128.5 and
            // IsSimulated true.
            var satelliteCollection1 = testScenario1.SatellitesCollection;

            // deactivate all default Standalong Satellites
            satelliteCollection1.DeactivateAllSatellites();

            // Configure satellites
            var satelliteIdGps01 = new SpaceVehicleId(GnssStandard.Gps, 01);
            // Each satellite block sets the power first and then flags the satellite as simulated
            // through the collection indexer. The same pair repeats for every satellite with the
            // same value.
            satelliteCollection1.SetSatellitePower(satelliteIdGps01, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps01].IsSimulated = true;

            var satelliteIdGps11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satelliteCollection1.SetSatellitePower(satelliteIdGps11, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps11].IsSimulated = true;

            var satelliteIdGps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection1.SetSatellitePower(satelliteIdGps17, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps17].IsSimulated = true;

            var satelliteIdGps19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satelliteCollection1.SetSatellitePower(satelliteIdGps19, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps19].IsSimulated = true;

            var satelliteIdGps23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satelliteCollection1.SetSatellitePower(satelliteIdGps23, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps23].IsSimulated = true;

            var satelliteIdGps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection1.SetSatellitePower(satelliteIdGps28, new PowerLog(-128.5));
            satelliteCollection1[satelliteIdGps28].IsSimulated = true;

            // Scenario 1 is stored at index 0; its default reference position later becomes
            // ReferenceLocation.
            testFrameworkSettings.LbsSettings.GnssSettings.InsertTestScenario(singleScenarioIndex, testScenario1);

            #endregion

            #region Scenario 2

            var testScenario2 =
               (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4
                                                   .CreateWriteableCopy();

            // Follows the scenario 1 pattern with GPS satellites 1, 7, 8, 17, 27 and 28. The Basic
            // suffix only keeps these local names apart from the scenario 1 variables.
            var satelliteCollection2 = testScenario2.SatellitesCollection;

            // deactivate all default Standalong Satellites
            satelliteCollection2.DeactivateAllSatellites();

            // Configure satellites
            var satelliteIdGps01Basic = new SpaceVehicleId(GnssStandard.Gps, 01);
            satelliteCollection2.SetSatellitePower(satelliteIdGps01Basic, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps01Basic].IsSimulated = true;

            var satelliteIdGps07 = new SpaceVehicleId(GnssStandard.Gps, 07);
            satelliteCollection2.SetSatellitePower(satelliteIdGps07, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps07].IsSimulated = true;

            var satelliteIdGps08 = new SpaceVehicleId(GnssStandard.Gps, 08);
            satelliteCollection2.SetSatellitePower(satelliteIdGps08, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps08].IsSimulated = true;

            var satelliteIdGps17Basic = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection2.SetSatellitePower(satelliteIdGps17Basic, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps17Basic].IsSimulated = true;            

            var satelliteIdGps27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satelliteCollection2.SetSatellitePower(satelliteIdGps27, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps27].IsSimulated = true;

            var satelliteIdGps28Basic = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection2.SetSatellitePower(satelliteIdGps28Basic, new PowerLog(-128.5));
            satelliteCollection2[satelliteIdGps28Basic].IsSimulated = true;

            // Scenario 2 goes to index 1, next to scenario 1 at index 0.
            testFrameworkSettings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // Makes the scenario at index 1, which is scenario 2, the active one; the scenario
            // start values below are read from it.
            testFrameworkSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            #endregion

            // This is fetched after ActiveScenario is set, so it returns the scenario stored at
            // index 1.
            var testScenario =
                testFrameworkSettings.LbsSettings.GnssSettings.GetActiveScenario();

            // Enable Test Mode 1
            testFrameworkSettings.LbsSettings.GnssSettings.TestEnable = true;
            // TestEnable and TestType together switch on test mode 1.
            testFrameworkSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Mode1;

            // Update contained settings referring to scenario data.
            testFrameworkSettings.LbsSettings.MeasurementSettings.ScenarioDateTime =
                testScenario.NominalStartTime;
            // TimeOfDay keeps only the seconds elapsed within the current day, computed as the GPS
            // time of week modulo GnssTime.DaySeconds. For example, with an 86,400-second day, a
            // time of week of 200,000 s gives 200,000 − 2 × 86,400 = 27,200 s, which is about 7 h
            // 33 min.
            testFrameworkSettings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);

            // The scenario start is pinned to system time 0.
            testFrameworkSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Reads the default reference position of the scenario at index 0 (scenario 1) and
            // replaces the zero location assigned when LbsSettings was created.
            testFrameworkSettings.LbsSettings.ReferenceLocation = testFrameworkSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Allowed time-of-day offset of 1.8 seconds and time jump of 120 seconds.
            testFrameworkSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testFrameworkSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The device is asked for a horizontal accuracy of 6 and a response time of 20 s. The
            // evaluation limits set at the end allow 16.3 m and 20.3 s, which leaves a margin
            // above the requested values.
            testFrameworkSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6; // or less
            testFrameworkSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); // or less
            testFrameworkSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Precise; // and not GnssTimeAssistanceType.Coarse
            testFrameworkSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetGuidedAssistancesOnly;

            // the SAN return within 6 seconds only a part of requested assistance data a second request is necessary
            // the Kestrel will skip reporting the first positon response and wait for the second postion response
            testFrameworkSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // the sigmax sigmay sigmaz test should be skips
            testFrameworkSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The IUT must not use barometric sensors for positioning, so set altitude range to allow only Multipath Emulator altitude
            testFrameworkSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            // Together with MinOverSeaLevel, this bounds the altitude to 0 to 500 m.
            // MaxRandomLocationOffsetToRefPosition allows the location to lie up to 3000 m from
            // the reference position.
            testFrameworkSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            testFrameworkSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            // Selects the EutraIeChecking variant among the Gnss3GppTestCase values.
            testFrameworkSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraIeChecking;

            // L1 and L5 are added to the link list, and that same list object becomes the GPS
            // entry of MultiFrequencyLinkDict. Any later change to MultiFrequencyLinksList
            // therefore also appears under the GPS key.
            testFrameworkSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            testFrameworkSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            testFrameworkSettings.LbsSettings.GnssSettings.MultiFrequencyLinkDict
                                 .Add(GnssStandard.Gps,
                                      testFrameworkSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            testFrameworkSettings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            testFrameworkSettings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            #region Expected Results

            // measurement evaluation
            testFrameworkSettings.LbsbsLimitsSettings =
                new LbsLimitsContainer
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                    HorizontalAccuracy = Length.FromMeters(16.3),
                    MinimumNumberOfResiduals = 0,
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy =
                        new List<SigmaXitem>()
                        {
                            new SigmaXitem(XSigma.m50, 50, 67),
                            new SigmaXitem(XSigma.m50, 100, 95)
                        },
                    NumberOfIterations = 0,
                };

            #endregion

            // Runs last, after the limits (20.3 s response time, 16.3 m horizontal accuracy, zero
            // residual count and iterations, null residual bounds) and every LBS setting above are
            // assigned, and receives the completed LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(testFrameworkSettings.LbsSettings);
        }
    }
}
