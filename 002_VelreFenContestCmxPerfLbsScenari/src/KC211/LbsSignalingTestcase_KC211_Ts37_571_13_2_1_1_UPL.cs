/*
 * Defines one registered positioning test case on a two-cell LTE plus NR setup, in three parts:
 * the constructor fixes the metadata, ConfigureTestplanEditor limits what the test plan editor
 * offers, and InitializeSettings fills the inherited Settings object. ConfigureTestplanEditor
 * restricts the cell scenario to an LTE cell at index 0 and an NR cell at index 1 whose bands are
 * limited to the FR2 set. It also narrows the loops over environmental condition, positioning
 * method and signaling protocol. InitializeSettings then builds the matching cell settings, one
 * timed sub-test, two GPS scenarios of eight satellites each, the measurement settings and the
 * pass limits. Inside it, the cell array has to exist before the sub-test copies it, and the
 * scenarios must be inserted before one is made active and read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Semver;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.EnvironmentVerificationLib;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    /// <summary>
    /// <C>LbsSignalingTestcase_KC211_Ts37_571_13_2_1_1_UPL</C> Class <br></br>
    /// GUID = 042184C9-5EFC-4E0F-87A1-ADE8743FCCA7 <br></br>
    /// Testcase Id = KC211_TS37_571_13_2_1_1_UPL <br></br>
    /// Testcase Number = "13.2.1-1_UPL" <br></br>
    /// Testcase Description = "A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr2 UPlane" <br></br>
    /// Testclass = Lbs, Testsuite = KC211, Devices = CMW <br></br> <br></br>
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_2_1_1_UPL :
        LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The constructor only assigns Metadata, so the test case's identity, version and
        /// visibility are fixed as soon as it is created.
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_2_1_1_UPL()
            : base()
        {
            // The same GUID serves as TestcaseId and as the key for the release check, so the two
            // always agree.
            Guid _TestcaseGuid = new Guid("042184C9-5EFC-4E0F-87A1-ADE8743FCCA7");
            // The version comes from GitVersionInformation.SemVer, parsed with the Strict style,
            // so a version string that is not strict semantic versioning makes construction throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.1-1_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr2 UPlane",
                TestcaseId = _TestcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(_TestcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Nothing on the configurator is touched before this guard, so a null argument fails
            // at once with a clear parameter name.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up, with the LTE cell at index 0 and the NR cell at index 1, the
            // same order as the LTE and NR entries of Settings.CellSettings in InitializeSettings.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR band filter keeps only members of EnumValuesFr2 and also excludes NrBand.None
            // explicitly, so None is never offered even if that set contains it.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands((NrBand x) => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low/mid/high channel options are added only when the R&D
            // availability check returns true; otherwise the two providers above decide alone.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions (Nn, Ll, Ln, Lh) pass the filter, and Rnd.All
            // applies to that reduced set.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Positioning is limited to the Msa and Msb methods.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msa || x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // The Rnd branch repeats the same Rrc/Lpp predicate as the main filter, so both offer
            // the same two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Rrc || x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // This array must be assigned before SubTests is built, because the time step copies
            // it. Both cells use PCI 0, SISO in each direction and no noise.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // DownlinkPower is the negation of the value dBm(85) returns, and the NR cell
                    // below uses the same setting.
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

            // Deployment Option3 is set with EPS fallback turned off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is a single sub-test with a single time step, limited by a 60 second timeout.
            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    // Enumerable.Cast throws InvalidCastException when ToArray meets an element
                    // that is not a TimeStepCellSettings, so any cell type added to CellSettings
                    // must convert to it.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude, longitude and height set here is only a starting value, because
            // it is replaced later from scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.WGS84,
            };

            {
                // The predefined scenario is not edited directly; all satellite changes below go
                // to the object that CreateWriteableCopy returns.
                IGnssTestScenario testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                // Like TS37.571-1, subclause 7, test case 1
                SatelliteCollection satellites = testScenario.SatellitesCollection;
                // Every satellite is deactivated first, so only the eight GPS vehicles configured
                // below take part.
                satellites.DeactivateAllSatellites();

                SpaceVehicleId id1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                // PRN 1 is set to -141 and the other seven to -146, so it is 5 dB stronger than
                // the rest. For each vehicle the power is set first and then IsSimulated is
                // switched on.
                satellites.SetSatellitePower(id1, new PowerLog(-141));
                satellites[id1].IsSimulated = true;

                SpaceVehicleId id4 = new SpaceVehicleId(GnssStandard.Gps, 4);
                satellites.SetSatellitePower(id4, new PowerLog(-146));
                satellites[id4].IsSimulated = true;

                SpaceVehicleId id11 = new SpaceVehicleId(GnssStandard.Gps, 11);
                satellites.SetSatellitePower(id11, new PowerLog(-146));
                satellites[id11].IsSimulated = true;

                SpaceVehicleId id17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satellites.SetSatellitePower(id17, new PowerLog(-146));
                satellites[id17].IsSimulated = true;

                SpaceVehicleId id19 = new SpaceVehicleId(GnssStandard.Gps, 19);
                satellites.SetSatellitePower(id19, new PowerLog(-146));
                satellites[id19].IsSimulated = true;

                SpaceVehicleId id20 = new SpaceVehicleId(GnssStandard.Gps, 20);
                satellites.SetSatellitePower(id20, new PowerLog(-146));
                satellites[id20].IsSimulated = true;

                SpaceVehicleId id23 = new SpaceVehicleId(GnssStandard.Gps, 23);
                satellites.SetSatellitePower(id23, new PowerLog(-146));
                satellites[id23].IsSimulated = true;

                SpaceVehicleId id28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satellites.SetSatellitePower(id28, new PowerLog(-146));
                satellites[id28].IsSimulated = true;

                // The first scenario goes in at index 0, which the reference position lookup below
                // reads from.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            }

            {
                // The second scenario is built the same way. Its set of PRNs 1, 7, 8, 15, 17, 26,
                // 27 and 28 shares only 1, 17 and 28 with the first.
                IGnssTestScenario testScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                // Like TS37.571-1, subclause 7, test case 2
                SatelliteCollection satellites = testScenario.SatellitesCollection;
                satellites.DeactivateAllSatellites();

                SpaceVehicleId id1 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satellites.SetSatellitePower(id1, new PowerLog(-141));
                satellites[id1].IsSimulated = true;

                SpaceVehicleId id7 = new SpaceVehicleId(GnssStandard.Gps, 7);
                satellites.SetSatellitePower(id7, new PowerLog(-146));
                satellites[id7].IsSimulated = true;

                SpaceVehicleId id8 = new SpaceVehicleId(GnssStandard.Gps, 8);
                satellites.SetSatellitePower(id8, new PowerLog(-146));
                satellites[id8].IsSimulated = true;

                SpaceVehicleId id15 = new SpaceVehicleId(GnssStandard.Gps, 15);
                satellites.SetSatellitePower(id15, new PowerLog(-146));
                satellites[id15].IsSimulated = true;

                SpaceVehicleId id17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satellites.SetSatellitePower(id17, new PowerLog(-146));
                satellites[id17].IsSimulated = true;

                SpaceVehicleId id26 = new SpaceVehicleId(GnssStandard.Gps, 26);
                satellites.SetSatellitePower(id26, new PowerLog(-146));
                satellites[id26].IsSimulated = true;

                SpaceVehicleId id27 = new SpaceVehicleId(GnssStandard.Gps, 27);
                satellites.SetSatellitePower(id27, new PowerLog(-146));
                satellites[id27].IsSimulated = true;

                SpaceVehicleId id28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satellites.SetSatellitePower(id28, new PowerLog(-146));
                satellites[id28].IsSimulated = true;

                // The second scenario goes in at index 1, so the active index set below refers to
                // it.
                Settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario);
            }

            // The active index is set to 1, so the scenario read back here, and its nominal start
            // time, belong to the second inserted scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario scenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // selected EUTRA TestCase combination: TS37.571-1, subclause 7, test case 1 and 2
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Eutra;

            // Both time values come from the active scenario, not from scenario 0.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds into the current day; for example,
            // 200000 s of week gives 200000 − 2×86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // selected EUTRA TestCase combination: TS37.571-1, subclause 7, test case 1 and 2
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the zero location set earlier, taking it from scenario 0 even though
            // scenario 1 is active.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The offset is given as 1800 milliseconds and the time jump as 120 seconds.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested in the LPP QoS is 20 s, and ResponseTimeLimit below
            // allows 20.3 s, which is 0.3 s more.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Only coarse time assistance is sent, and the ETC reset is sent after every
            // measurement.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEachMeasurement;

            // Reporting is single shot, and UseSigmaEvaluation is set to false here.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes range from 0 to 500 m, and random locations may lie up to 3000 m from the
            // reference location.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // That the reference location is used as a center location for random location offsets generated by x%Locations
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TS37_571_1_TestCase1;

            // The residual checks are switched off by a minimum count of 0 and null bounds, and
            // the sigma list has two SigmaXitem entries.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                // No evaluation by limits settings, sigma evaluation must be performed
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                // Percentpoint for horizontal accuracy in percent
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Percentage50, 50, 67),
                    new SigmaXitem(XSigma.Percentage50, 100, 95)
                },
                NumberOfIterations = 0
            };

            // This call comes last, so it receives LbsSettings with every field above already
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

    }
}
