/*
 * Defines a GNSS multipath positioning testcase that runs over an EN-DC pair made of an LTE cell
 * and an NR FR1 cell. The constructor fills the metadata. ConfigureTestplanEditor narrows the
 * cell, band and enum loops offered in the test plan. InitializeSettings fills the shared Settings
 * object: two cells, one subtest, and two GPS scenarios with five satellites each, three of them
 * with multipath. It then selects the second scenario as active, takes the time of day from it and
 * sets the pass limits. The defaulting helper is called last, once every value has been assigned.
 */
using System;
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

#pragma warning disable SA1649 // File name should match first type name
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
#pragma warning restore SA1649 // File name should match first type name
{
    public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_5_1 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC111_Ts37_571_13_5_1()
        {
            // The same Guid is both the TestcaseId and the key passed to the release check, so the
            // two always refer to the same testcase.
            var id = new Guid("AB4DC9F0-7FF9-4861-8270-0BEC5DA81369");
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.5-1",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Multi Path EN-DC Fr1 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC111,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Overridden with a public setter so the constructor can assign the metadata object.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guards the configurator before any setup call is made on it.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Sets up two cells in EN-DC mode. Index 0 becomes the LTE cell and index 1 the NR
            // cell, the same order as the LTE and NR entries in CellSettings below.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc();

            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only FR1 values and also drops NrBand.None, so the NR cell can
            // never be offered without a band.
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the R&D availability check passes do both cells get every bandwidth and
            // the low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario
                    .SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop()
                    .SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            configurator.AddAggregationLevelFilterSCellsInSameDuplexMode();

            // Keeps four environmental conditions (Nn, Ll, Ln, Lh), and the Rnd chain enables all
            // of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();
            // Both assisted and autonomous GNSS positioning stay selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AGnss || x == GnssPositioningMethod.Autonomous)
                .Rnd.All();
            // LPP is the only protocol kept, both in the regular filter and in the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp)
                ;
        }

        protected override void InitializeSettings()
        {
            // Local alias for Settings, so every assignment below writes into the same settings
            // object.
            var settings = Settings;
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    // Both cells use physical cell id 0, SISO in both directions, no noise and a
                    // downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm(),
                },
            };
            // Option3 is the non-standalone deployment, which matches the EN-DC cell setup made in
            // the test plan editor.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // A single subtest with a single 60-second time step.
                    // Cast<TimeStepCellSettings> throws InvalidCastException if any cell settings
                    // entry is not of that type.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };
            // The reference location starts at 0,0,0. It is replaced further down by the default
            // reference position of the first inserted scenario.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.DecimalDegree,
            };
            {
                // Edits go to a writeable copy of the predefined scenario, and that copy is
                // inserted at index 0.
                var testScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
                var satellites = testScenario.SatellitesCollection;

                // Deactivating every satellite first means only the five configured below take
                // part in the scenario.
                satellites.DeactivateAllSatellites();

                // Satellites 1 and 17 in this scenario send only a direct signal at -130 dBm.
                var sat_01 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satellites.SetSatellitePower(sat_01, (-130).dBm());
                satellites[sat_01].IsSimulated = true;

                var sat_17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satellites.SetSatellitePower(sat_17, (-130).dBm());
                satellites[sat_17].IsSimulated = true;

                var sat_19 = new SpaceVehicleId(GnssStandard.Gps, 19);
                satellites.SetSatellitePower(sat_19, (-130).dBm());
                satellites[sat_19].IsSimulated = true;
                // Adds a multipath echo at -136.2 dBm, which is 6.2 dB below the direct signal at
                // -130 dBm. The echo has a time shift of 0.5 and a Doppler offset of -0.1 Hz, and
                // satellites 23 and 28 repeat these settings.
                satellites[sat_19].MultipathEnabled = true;
                satellites[sat_19].MultipathPower = (-136.2).dBm();
                satellites[sat_19].MultipathTimeShift = 0.5;
                satellites[sat_19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var sat_23 = new SpaceVehicleId(GnssStandard.Gps, 23);
                satellites.SetSatellitePower(sat_23, (-130).dBm());
                satellites[sat_23].IsSimulated = true;
                satellites[sat_23].MultipathEnabled = true;
                satellites[sat_23].MultipathPower = (-136.2).dBm();
                satellites[sat_23].MultipathTimeShift = 0.5;
                satellites[sat_23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var sat_28 = new SpaceVehicleId(GnssStandard.Gps, 28);
                satellites.SetSatellitePower(sat_28, (-130).dBm());
                satellites[sat_28].IsSimulated = true;
                satellites[sat_28].MultipathEnabled = true;
                satellites[sat_28].MultipathPower = (-136.2).dBm();
                satellites[sat_28].MultipathTimeShift = 0.5;
                satellites[sat_28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                // Scenario 1 is stored at index 0.
                settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            }
            {
                // The second scenario uses a different satellite set: 1, 7, 8, 17 and 27.
                // Multipath is enabled on 8, 17 and 27 with the same echo values as the first
                // scenario.
                var testScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
                var satellites = testScenario.SatellitesCollection;

                satellites.DeactivateAllSatellites();

                var sv_01 = new SpaceVehicleId(GnssStandard.Gps, 1);
                satellites.SetSatellitePower(sv_01, (-130).dBm());
                satellites[sv_01].IsSimulated = true;

                var sat_07 = new SpaceVehicleId(GnssStandard.Gps, 7);
                satellites.SetSatellitePower(sat_07, (-130).dBm());
                satellites[sat_07].IsSimulated = true;

                var sat_08 = new SpaceVehicleId(GnssStandard.Gps, 8);
                satellites.SetSatellitePower(sat_08, (-130).dBm());
                satellites[sat_08].IsSimulated = true;
                satellites[sat_08].MultipathEnabled = true;
                satellites[sat_08].MultipathPower = (-136.2).dBm();
                satellites[sat_08].MultipathTimeShift = 0.5;
                satellites[sat_08].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var sat_17 = new SpaceVehicleId(GnssStandard.Gps, 17);
                satellites.SetSatellitePower(sat_17, (-130).dBm());
                satellites[sat_17].IsSimulated = true;
                satellites[sat_17].MultipathEnabled = true;
                satellites[sat_17].MultipathPower = (-136.2).dBm();
                satellites[sat_17].MultipathTimeShift = 0.5;
                satellites[sat_17].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                var sat_27 = new SpaceVehicleId(GnssStandard.Gps, 27);
                satellites.SetSatellitePower(sat_27, (-130).dBm());
                satellites[sat_27].IsSimulated = true;
                satellites[sat_27].MultipathEnabled = true;
                satellites[sat_27].MultipathPower = (-136.2).dBm();
                satellites[sat_27].MultipathTimeShift = 0.5;
                satellites[sat_27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

                // Scenario 2 is stored at index 1, so both scenarios must be inserted before the
                // active index is chosen.
                settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario);
            }

            // Index 1 selects the second scenario, so the start time and time of day below come
            // from it.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var scenario4Tod = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.CustomScenario;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario4Tod.NominalStartTime;
            // The modulo turns GPS time of week into seconds into the day. For example, 200000 s
            // of week minus 2×86400 leaves 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario4Tod.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location is taken from scenario index 0 even though index 1 is the
            // active one.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance allows an offset of up to 1.8 s and a time jump of 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS asks for a horizontal accuracy value of 19 and a 20 s response time. The
            // response time limit below is 20.3 s, which leaves 0.3 s on top of the requested
            // time.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FullTod;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendNoReset;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off, so the sigma limit entries further down are set
            // but not enabled by this flag.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            // Altitudes range from 0 to 500 m, and the random location can lie up to 3000 m from
            // the reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case5;

            // The pass limits are a response time of 20.3 s and a horizontal accuracy of 101.3 m.
            // The iteration and residual-count values are zero, and the residual bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                NumberOfIterations = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new SigmaXitem[]
                {
                    new(XSigma.Sigma1, 50, 67),
                    new(XSigma.Sigma1, 100, 95),
                }.ToList(),
                MinimumNumberOfResiduals = 0,
            };
            // Runs after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
