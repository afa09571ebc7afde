/*
 * Defines one positioning test case that pairs an NR N41 cell with an LTE band 2 cell and runs
 * UE-assisted GNSS positioning over LPP. The constructor sets the metadata.
 * ConfigureTestplanEditor limits the plan to these bands and to one value in each enum dimension.
 * InitializeSettings fills the shared Settings object in order: cells, network, one timed subtest,
 * LBS settings, a GNSS scenario with eight GPS satellites, and pass limits. It ends with a
 * default-container call that may overwrite earlier values.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62788 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62788()
        {
            // The same GUID becomes TestcaseId and is the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility together.
            var testcaseId = new Guid("404D2A61-312B-4902-A1D6-2567E150F922");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "62788",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_LPP_CP (N41 - B2)",
                TestcaseId = testcaseId,

                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId), // mandatory to extend release!
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// A description for this testcase
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configuration of the test plan (combinations)
        /// </summary>
        /// <param name="configurator">"The configurator configures the test as it 'exists' in the ASW builder."</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast here, before any cell or loop setup is made on the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in " + nameof(ConfigureTestplanEditor));
            }

            // Asks for a two-cell scenario; index 0 is set up as the NR cell and index 1 as the
            // LTE cell below.
            var cell = configurator.SetupCellScenario(2);

            // Keeps only band N41 for the NR cell, with bandwidths taken from the NR per-band
            // provider.
            cell.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            cell.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);

            // In R&D mode all bandwidths and low/mid/high channels are opened, but each band
            // filter is repeated, so the bands stay N41 and Fdd2.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41);

                cell.SetupLteCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);
            }

            // Each enum loop is filtered to one value, so the standard plan adds no extra
            // combinations; Rnd.All opens every value of the first two loops in R&D mode.
            configurator.EnumLoop<EnvironmentalCondition>()
                   .Filter(x => x == EnvironmentalCondition.Nn)
                   .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted)
                .Rnd.All();

            // Here the R&D branch is filtered to LPP too, so the protocol never varies.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP)
                .Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        protected override void InitializeSettings()
        {
            // A local alias; every assignment below writes into the same Settings object.
            var settings = Settings;

            // NR comes first and LTE second, in the same order as cell indices 0 and 1 in the
            // plan. Both cells use physical cell ID 0, SISO, no noise, and the 85 dBm value
            // negated as downlink power.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem =  AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -DoubleExtensions.dBm(85)
                    },
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem =  AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                }
            };

            // Option2 with EpsFallBack set gives the EPS fallback path named in the test
            // description.
            settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true,
            };

            // The time step's Cells array is cast from CellSettings, so CellSettings must be
            // assigned first. LINQ Cast throws InvalidCastException if an element is not a
            // TimeStepCellSettings.
            settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    }
                },
            };

            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.CpOnly,
                AngleFormat = PositionAngleFormat.Degrees_65536,
            }; 

            // Changes go to the object returned by CreateWriteableCopy, and that object is
            // inserted into the GNSS settings further down.
            var gnssScen = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            var satellites = gnssScen.SatellitesCollection;
            // All satellites are deactivated first, so only the eight GPS vehicles enabled below
            // (IDs 1, 4, 11, 17, 19, 20, 23, 28) are active. Each gets power -130 and IsSimulated
            // set.
            satellites.DeactivateAllSatellites();

            // GPS Satellites
            var svid_C = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(svid_C, new PowerLog(-130));
            satellites[svid_C].IsSimulated = true;

            var svid_E = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellites.SetSatellitePower(svid_E, new PowerLog(-130));
            satellites[svid_E].IsSimulated = true;

            var svid_G = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites.SetSatellitePower(svid_G, new PowerLog(-130));
            satellites[svid_G].IsSimulated = true;

            var svid_I = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(svid_I, new PowerLog(-130));
            satellites[svid_I].IsSimulated = true;

            var svid_K = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites.SetSatellitePower(svid_K, new PowerLog(-130));
            satellites[svid_K].IsSimulated = true;

            var svid_M = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(svid_M, new PowerLog(-130));
            satellites[svid_M].IsSimulated = true;

            var svid_O = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites.SetSatellitePower(svid_O, new PowerLog(-130));
            satellites[svid_O].IsSimulated = true;

            var svid_Q = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(svid_Q, new PowerLog(-130));
            satellites[svid_Q].IsSimulated = true;

            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScen); // insert the modified GNSS scenario

            settings.Common.UseEmergencyCall = true;
            settings.Common.IsEmergencyCallMandatory = true;  // TC43843

            settings.LbsSettings.GnssSettings.ActiveScenario = 1; // MS2: BB AGPS 1V Subclause 7.1 Subtest 1

            var scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Functional;
            
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Reduces GPS time-of-week to time of day with modulo 86400 s; for example, a week
            // time of 100000 s gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));

            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance is allowed up to 1.8 s of offset, and a time jump of 120 s is
            // configured.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToD;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;  
            // Random positions are drawn between 0 and 500 m altitude and up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);   
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500); 
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraTestCase7B;

            // Pass limits: 30 iterations, 20.3 s response time and 31.3 m horizontal accuracy,
            // with no residual bounds and two sigma entries.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(31.3), /* TS 37.571-1 v17.4.0 */
                NumberOfIterations = 30,
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma1, 50, 67),
                    new SigmaXitem(XSigma.Sigma1, 100, 95)
                }
            };

            // Any assignment placed after this call would win over the defaults it writes, so
            // moving lines below it changes the effective settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings); // must be last and can overwrite parts of settings
        }
    }
}
