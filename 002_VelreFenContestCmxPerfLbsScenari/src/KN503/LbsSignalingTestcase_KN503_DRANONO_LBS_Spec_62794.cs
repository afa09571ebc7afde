/*
 * Defines one LBS positioning test case that runs a GNSS test with an NR cell on band N41 and an
 * LTE cell on band 4, with EPS fallback enabled. The constructor fixes the metadata.
 * ConfigureTestplanEditor limits which bands, bandwidths and enum values the test plan editor
 * offers, and widens the bandwidth and channel choices when R&D products are available.
 * InitializeSettings fills Settings in order: cells, network, one sub-test, a modified GNSS
 * scenario with six GPS satellites, measurement values and pass limits. It then passes the LBS
 * settings to a default-container initializer.
 */
using System;
using System.Collections.Generic;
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
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62794 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62794()
        {
            // One Guid serves both as TestcaseId and as the key for the release-visibility lookup,
            // so both refer to the same test case.
            Guid testcaseId = new Guid("750E0256-ED55-4587-948A-8A88F826DF91");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "62794",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_Dynamic Range (N41 - B4)",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call runs, with a message naming this
            // method.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cell slots are used: index 0 is set up as NR and index 1 as LTE. This matches
            // the order of Settings.CellSettings in InitializeSettings, where the NR cell comes
            // first.
            var cellScenario = configurator.SetupCellScenario(2);

            cellScenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N41);

            cellScenario.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd4);

            // The R&D branch reconfigures the same two cells with all bandwidths and low/mid/high
            // channel types. It keeps the same single-band filter, so R&D users get more channel
            // variants but no other bands.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41);

                cellScenario.SetupLteCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd4);
            }

            // The normal loop offers only the Nn environmental condition. Its Rnd branch calls
            // All() instead of filtering, unlike the protocol loop below.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd
                .All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Enhanced)
                .Rnd
                .All();

            // Protocol is fixed to LPP in both the normal and the RnD loop, so neither loop offers
            // any other value.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Both cells use SISO in each direction, have noise disabled and transmit at -85 dBm
            // downlink. The order of this array matters for the time-step cast further down.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                },
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            // Deployment Option2 is combined with EpsFallBack = true, which matches the paired NR
            // and LTE cells set up above.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true,
            };

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new()
                        {
                            // The single time step has a 60 s timeout and reuses the cell settings
                            // objects by casting each one. Enumerable.Cast throws
                            // InvalidCastException at run time if any element is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This ReferenceLocation of 0/0/0 only holds until it is replaced later in this method
            // by the default reference position of scenario 0.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),

                SignalingTransport = SignalingTransportMethod.Auto,

                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            // All satellites in the scenario are deactivated first. Only the six GPS satellites
            // that are powered and marked simulated below take part.
            var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satellitesCollection = gnssTestScenario.SatellitesCollection;
            satellitesCollection.DeactivateAllSatellites();

            // The powers step down from -128.2 dBm through -134 and -140 to -146 dBm, and the last
            // three satellites share -146 dBm. This gives a 17.8 dB spread between the strongest
            // and weakest signals (-128.2 - -146 = 17.8).
            var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCollection.SetSatellitePower(satellite1, new PowerLog(-128.2));
            satellitesCollection[satellite1].IsSimulated = true;

            var satellite2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellitesCollection.SetSatellitePower(satellite2, new PowerLog(-134));
            satellitesCollection[satellite2].IsSimulated = true;

            var satellite3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellitesCollection.SetSatellitePower(satellite3, new PowerLog(-140));
            satellitesCollection[satellite3].IsSimulated = true;

            var satellite4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellitesCollection.SetSatellitePower(satellite4, new PowerLog(-146));
            satellitesCollection[satellite4].IsSimulated = true;

            var satellite5 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellitesCollection.SetSatellitePower(satellite5, new PowerLog(-146));
            satellitesCollection[satellite5].IsSimulated = true;

            var satellite6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCollection.SetSatellitePower(satellite6, new PowerLog(-146));
            satellitesCollection[satellite6].IsSimulated = true;

            // The edited scenario is inserted at index 0. Index 0 is later read back for the
            // reference position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;

            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This is read after ActiveScenario is assigned, so it reflects that selection. Its
            // NominalStartTime drives the date and time-of-day fields below.
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Test;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The modulo turns GPS time of week into seconds since the start of the current day.
            // For example, 100000 s of week gives 100000 % 86400 = 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Overwrites the zero reference location set earlier with the default position of the
            // inserted scenario.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is sent without MSB, a single ETC reset is sent once, and reporting
            // is single-shot.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WithoutMsb;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnlyOnce;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Generated locations stay between 0 and 500 m above sea level and within 3000 m of
            // the reference position.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Scenario4;

            // Each of the 30 iterations must answer within 20.3 s with horizontal error no larger
            // than 101.3 m. A residual minimum count of 0 and null residual bounds leave residual
            // checks without thresholds. The sigma items are configured while UseSigmaEvaluation
            // is false.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma50, 50, 67),
                    new SigmaXitem(XSigma.Sigma50, 100, 95)
                },
                NumberOfIterations = 30
            };

            // Called only after every LBS field above has been assigned, so it receives the
            // completed settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
