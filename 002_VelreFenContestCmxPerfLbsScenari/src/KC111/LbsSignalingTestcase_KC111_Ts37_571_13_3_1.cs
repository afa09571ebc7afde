/*
 * A positioning signaling test case that runs GPS accuracy measurements over an EN-DC pair of one
 * LTE cell and one FR1 NR cell. The constructor fixes the test's identity and visibility in
 * Metadata. ConfigureTestplanEditor limits which bands, bandwidths and loop values a user can
 * pick. InitializeSettings fills this.Settings in a dependent order: cells, network, a sub-test
 * built from those cells, then two GNSS satellite scenarios, measurement values read from the
 * active scenario, and pass limits. The base class controls when the two overrides run.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;


namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
{
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_3_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once. The same Guid is both TestcaseId and the key passed to
        /// ReleaseDefinition.IsInRelease, so visibility always follows the id. The version comes
        /// from GitVersionInformation.SemVer parsed with SemVersionStyles.Strict, which throws if
        /// that string is not strict semantic versioning.
        /// </summary>
        public LbsSignalingTestcase_KC111_Ts37_571_13_3_1()
        {
            var testcaseId = new Guid(@"59A11D7A-3909-43C0-802B-0ED9D334CEB3");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Nominal Accuracy EN-DC Fr1 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any configurator call, so a null configurator never leaves the
            // editor half set up.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), @"configurator is null in @ConfigureTestplanEditor".Replace("@", nameof(this.ConfigureTestplanEditor)));
            }
            // Two cells in EN-DC. Index 0 is set up as LTE and index 1 as NR, which matches the
            // order of CellSettings in InitializeSettings.
            var caEndc = configurator.SetupCellScenario(2u)
                .SetupEnDc(1, 1);
            caEndc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Keeps only bands in the FR1 list and also drops NrBand.None, so None cannot be
            // chosen even if that list contains it.
            caEndc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra options are added only when the provider reports availability. They enable
            // every bandwidth and low/mid/high channel types on both cells.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                caEndc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                caEndc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Restricts the condition loop to Nn, Ll, Ln and Lh. The Rnd side takes All() here and
            // in the next loop, while the protocol loop filters its Rnd side instead.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only the Ag and Al positioning methods are offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ag || x == GnssPositioningMethod.Al)
                .Rnd.All();

            // Both the normal and the Rnd side are filtered to LppV15, so the protocol has a
            // single value in either view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppV15)
                .Rnd.Filter(x => x == SignalingProtocolType.LppV15);
        }

        protected override void InitializeSettings()
        {
            var settings = this.Settings;
            // Array order matters: element 0 is the LTE cell and element 1 the NR cell, matching
            // SetupLteCell(0) and SetupNrCell(1). Both use SISO, no noise and -85 dBm downlink.
            settings.CellSettings = new ICellSettingsCommon[]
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
                },
            };

            // Option3 is consistent with the EN-DC cell setup above, and EPS fallback is off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one 60 s time step. It reads settings.CellSettings, so the cells
            // must be assigned first. Cast<TimeStepCellSettings> throws InvalidCastException at
            // ToArray if either cell object is not a TimeStepCellSettings.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                },
            };

            // ReferenceLocation at 0/0/0 is replaced further down by scenario 0's
            // DefaultReferencePosition. SignalingTransport Lpp matches the LppV15 protocol offered
            // in the editor.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude:0.0,longitude:0.0,altitude:Length.Zero),
                SignalingTransport = SignalingTransportMethod.Lpp,

                AngleFormat = PositionAngleFormat.Milliarcseconds,
            };

            // Casts the predefined scenario to IReadOnly to call CreateWriteableCopy, then casts
            // the result back to IGnssTestScenario. That second cast throws if the returned object
            // does not implement it.
            var gnssTestScenarioEutraPerformanceTestScenario1ForSubclause7Subtest1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            var satColl1 = gnssTestScenarioEutraPerformanceTestScenario1ForSubclause7Subtest1.SatellitesCollection;
            // Runs before the per-satellite blocks, so those blocks rather than the template
            // decide which satellites are used.
            satColl1.DeactivateAllSatellites();
            {
                // Each brace block scopes its own svId. It sets one GPS satellite to -130.0 and
                // marks it simulated. This scenario uses IDs 1, 4, 11, 17, 19, 20, 23 and 28.
                var svId = new SpaceVehicleId(GnssStandard.Gps, 1);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 4);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 11);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 19);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 20);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 23);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satColl1.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl1[svId].IsSimulated = true;
            }

            // Scenario 1 is inserted at index 0 and scenario 2 at index 1. ActiveScenario and
            // GetTestScenario(0) below depend on these indices.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenarioEutraPerformanceTestScenario1ForSubclause7Subtest1);

            var gnssTestScenarioEutraPerformanceTestScenario2ForSubclause7Subtest1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
            var satColl2 = gnssTestScenarioEutraPerformanceTestScenario2ForSubclause7Subtest1.SatellitesCollection;
            // Same pattern for the second scenario with IDs 1, 7, 8, 15, 17, 26, 27 and 28.
            // Satellites 1, 17 and 28 appear in both scenarios.
            satColl2.DeactivateAllSatellites();
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 1);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 7);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 8);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 15);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 17);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 26);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 27);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }
            {
                var svId = new SpaceVehicleId(GnssStandard.Gps, 28);
                satColl2.SetSatellitePower(svId, new PowerLog(-130.0));
                satColl2[svId].IsSimulated = true;
            }

            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenarioEutraPerformanceTestScenario2ForSubclause7Subtest1);
            // Index 1 makes the second scenario active. GetActiveScenario must come after this
            // assignment, or it returns whatever was active before.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            IGnssTestScenario activeGnssconfig = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            // Start date and time of day come from the active scenario (index 1), while
            // ReferenceLocation below comes from scenario 0.
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssconfig.NominalStartTime;
            // Keeps only the seconds into the current day. For example, a GpsTimeOfWeek of 100000
            // gives 100000 % 86400 = 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssconfig.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day offset allows 1800 ms, that is 1.8 s, and the jump is 120 s.
            // HorizontalAccuracyLppQoSie is a bare 10 with no unit in this code.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            // The 20 s response time requested here is 0.3 s shorter than the 20.3 s
            // ResponseTimeLimit used for pass/fail below.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ReferenceTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.InitialMsa;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, although SigmaLimitsHorizontalAccuracy is still filled in
            // below.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is kept within 0–500 m, and a random location may lie up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7X1;

            // Pass limits are 20.3 s response time and 31.3 m horizontal accuracy. Residual checks
            // are disabled: zero residuals are required and both bounds are null. Both sigma
            // entries use XSigma.Sigma1 with different value pairs.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Runs last, after every LbsSettings field above is assigned, so whatever it reads or
            // fills in sees the final values.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
