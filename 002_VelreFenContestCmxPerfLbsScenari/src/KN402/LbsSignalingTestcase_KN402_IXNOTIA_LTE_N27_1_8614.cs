/*
 * Defines a GNSS location test case that runs one LTE cell and one NR cell together in an EN-DC
 * setup. The constructor fills the test metadata. ConfigureTestplanEditor limits which bands,
 * bandwidths and named parameter values a test plan may choose. InitializeSettings then builds the
 * cell, network, subtest, GNSS scenario and limit settings on the inherited Settings object. Two
 * GNSS scenarios are inserted at indexes 0 and 1, and index 1 is made active. The measurement date
 * and time of day are derived from the active scenario, while the reference location comes from
 * scenario 0.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402
{
    using System;
    using System.Linq;

    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.LTE;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

    /// <summary>
    /// Sealed test case that adds its own metadata, test plan limits and fixed settings on top of
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8614 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, and it reads the version at run time. Semver's
        /// Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer is not a
        /// strict semantic version, so constructing the test case would fail.
        /// </summary>
        public LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8614()
        {
            // The same id is used as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility of the test case.
            var testcaseId = new Guid("5DB144C4-596B-4822-A99C-70AA5477FD11");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8614",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.271-1-Sec 7 Coarse Time Sensitivity - LTE Band 12 Control Plane & 5G Band n2",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN402,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Overridden with a setter so the constructor can assign the metadata built above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Rejects a null configurator first, then configures the cell scenario and the named
        /// parameter loops.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up: index 0 is configured as the LTE cell and index 1 as the NR
            // cell below. Those indexes must stay in step with the arguments given here.
            var setup = configurator.SetupCellScenario(2)
                    .SetupEnDc(1, 1);
            // The LTE cell takes its bandwidths from LteBandwidthPerCellProvider, and the band
            // choice is narrowed to FDD band 12 only.
            setup.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd12);

            // The NR cell is pinned to 10 MHz both as its bandwidth and as its preferred or
            // maximum bandwidth, and only band N2 passes the filter.
            setup.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz10) // Do not use BandwidthPerBand since missing a reasonable source for the supported bandwidths 
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz10)
                .FilterBands(x => x == NrBand.N2);

            // Cell configuration also needed to have access to RnD properties
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // When R&D availability is reported, both cells are opened again through their Rnd
                // branch. That branch enables all bandwidths and low, mid and high channel types,
                // but it repeats the same band filters, so R&D mode still allows only band 12 and
                // N2.
                var lteRnDCellConfigurator = setup.SetupLteCell(0)
                                                  .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                                                  .FilterBands(x => x == LteBand.Fdd12);

                var nrRndCellConfigurator = setup.SetupNrCell(1)
                                                 .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                                                 .FilterBands(x => x == NrBand.N2);
            }

            // TC depedent named parameters
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            // Like the environmental condition loop, the normal choice is reduced to MS-based
            // positioning, and Rnd.All() opens every value in R&D mode.
            configurator.EnumLoop<GnssPositioningMethod>()
                    .Filter(x => x == GnssPositioningMethod.MSBased)
                    .Rnd.All();

            // Unlike the two loops above, the Rnd branch here is filtered to LPP as well, so LPP
            // is the only protocol in both normal and R&D mode.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Everything is written into this.Settings through the lbsSettings alias. Cell settings
        /// must exist before the subtests, because the time step reads them. Both GNSS scenarios
        /// must be inserted before ActiveScenario and GetActiveScenario are used. The default
        /// container initialization runs last, after all explicit values have been set.
        /// </summary>
        protected override void InitializeSettings()
        {
            // LBS Conformity
            var lbsSettings = this.Settings;
            {
                // The array order, LTE first and NR second, matches cell 0 as LTE and cell 1 as NR
                // in ConfigureTestplanEditor.
                lbsSettings.CellSettings = new ICellSettingsCommon[]
                {
                    new LteCellSettings
                    {
                        // Both cells get physical cell id 0, SISO in both directions, noise off,
                        // and the same -85 dBm downlink power.
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.dBm() // specified for 37.571-1 and not 37.571-5!
                    },
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.dBm() // specified for 37.571-1 and not 37.571-5!
                    }
                };

                // Deployment Option3 matches the EN-DC cell setup, and EPS fallback is turned off.
                lbsSettings.NetworkSettings = new NetworkSettingsContainer
                {
                    DeploymentOption = NetworkArchitectureDeployment.Option3,
                    EpsFallBack = false
                };

                // A single subtest with a single time step of 60 seconds.
                lbsSettings.SubTests = new[] 
                {
                    new SubTestContainer
                    {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings
                            {
                                // Cast<TimeStepCellSettings>() needs each entry in CellSettings to
                                // be a TimeStepCellSettings. If any entry is not, ToArray throws
                                // InvalidCastException while it enumerates.
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            },
                        }
                    }
                };

                // LBS Settings
                lbsSettings.LbsSettings = new LbsSettingsContainer()
                {
                    ReferenceLocation = new LocationSpherical(
                    new DoubleContest(0),
                    new DoubleContest(0),
                    new CommonTypes.Length(0)),

                    SignalingTransport = SignalingTransportMethod.Lcs,
                    AngleFormat = PositionAngleFormat.FromAngularDegrees, // degree 
                };

                // Scenario EUTRA
                {
                    // Scenario EUTRA
                    var scenarioEutra = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                    // Changes are made on the copy returned by CreateWriteableCopy, and that copy
                    // is what gets inserted as scenario 0.
                    var satelliteCollection = scenarioEutra.SatellitesCollection;
                    // Starting from all satellites deactivated, eight GPS satellites are then
                    // given a power and marked as simulated: 1, 4, 11, 17, 19, 20, 23 and 28.
                    satelliteCollection.DeactivateAllSatellites();
                    {
                        // GPS satellite 1 is set to PowerLog -141, which is 5 above the -146 used
                        // for the other seven satellites in this scenario.
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-141));
                        // The indexer looks up the entry with the same id whose power was just
                        // set, so power and the simulated flag stay on one satellite.
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    // Insert Scenario
                    lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, scenarioEutra);
                }

                // Scenario NR
                {
                    // The second scenario follows the same pattern with a different satellite set:
                    // 1, 7, 8, 15, 17, 26, 27 and 28. Only 1, 17 and 28 also appear in scenario 0.
                    // It is inserted at index 1.
                    var scenarioNr = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                    var satelliteCollection = scenarioNr.SatellitesCollection;
                    satelliteCollection.DeactivateAllSatellites();
                    {
                        // As in scenario 0, satellite 1 is at -141 and the remaining seven
                        // satellites are at -146.
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-141));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }

                    {
                        var sv = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                        satelliteCollection.SetSatellitePower(sv, new PowerLog(-146));
                        satelliteCollection[sv].IsSimulated = true;
                    }                    

                    // This needs to be consistant with the start of the LBS Scenario,!
                    lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, scenarioNr);
                }

                // Selects the scenario inserted at index 1. GetActiveScenario on the next line
                // depends on this assignment and on both inserts above.
                lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
                var activeScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario();

                lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
                lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Rf;

                // The date and the time of day below both come from the active scenario's nominal
                // start time, so they change whenever ActiveScenario changes.
                lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
                // The time of week is reduced modulo 86400 seconds to a time within the day. For
                // example, a time of week of 349200 gives 349200 % 86400 = 3600 seconds, which is
                // 01:00.
                lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(
                        activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);

                lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
                // This replaces the (0, 0, 0) location set in the container initializer above. It
                // is read from index 0, not from the active scenario at index 1.
                lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

                lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);           // in eutra this value is larger then other scenarios!

                // The time jump is 120 seconds, next to the 1.8-second maximum offset on the line
                // above.
                lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
                lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
                // The requested response time of 20 s sits 0.3 s below the 20.3 s response time
                // limit set in the limits container.
                lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
                lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.TimeAssistanceEnabled;
                lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EtcResetAllCells;
                lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
                // Sigma evaluation is turned off here, although sigma limits are still filled in
                // the limits container below.
                lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

                // Altitude is bounded to 0–500 m. Random locations may lie up to 3000 m from the
                // reference position.
                lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
                lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
                lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
                lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Fcc; // 37.271-1-Sec 7 Coarse Time Sensitivity - LTE Band 12 Control Plane & 5G Band n2
            }

            // Assigned after the inner block, on the same settings object. Pass limits are a
            // response time of 20.3 s and a horizontal accuracy of 101.3 m. Zero residuals are
            // required, with no maximum or minimum residual. After this assignment,
            // InitializeDefaultContianer fills the remaining properties with their defaults.
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95)
                },

                NumberOfIterations = 0
            };

            // Assign standard defaults to properties required by LBS Remote Control but not handled here.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
