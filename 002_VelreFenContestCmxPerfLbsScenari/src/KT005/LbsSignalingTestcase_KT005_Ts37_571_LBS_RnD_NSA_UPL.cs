/*
 * Defines a location test case in which LTE and NR cells run together and GNSS position data
 * travels over the user plane. The constructor fills in the metadata. ConfigureTestplanEditor sets
 * which cells, bands and enum values the test-plan editor offers. InitializeSettings builds the
 * default parameter set: two cells, one subtest with one time step, LBS settings holding two GNSS
 * satellite scenarios, and pass/fail limits. The cell indices used in the editor setup line up
 * with the order of the cell array built in InitializeSettings.
 */
using Semver;

using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.Nr;
using System.Linq;
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KT005
{
    /// <summary>
    /// Sealed test case that adds metadata, editor limits and default settings on top of
    /// LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance; the settings themselves are built later in
        /// InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_UPL()
        {
            // The fixed GUID is the test case's identity; it is also the key that
            // ReleaseDefinition uses to decide visibility below.
            var testcaseId = new Guid("A2E94CE8-C7AF-470C-BE61-54D1FD7982C0");

            // The version is parsed with SemVersionStyles.Strict, so a build version string that
            // is not strict semantic versioning makes Parse throw and the constructor fails; both
            // RuntimeInfo durations are zero minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LBS RnD NSA_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "LBS Generic R&D NSA Test Case UPL",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KT005,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The guard runs before any editor call, so a null configurator fails with a named
            // parameter instead of a NullReferenceException partway through setup.
            if (configurator is null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // Sets up a scenario of two cells with EN-DC; the LTE cell is index 0 and the NR cell
            // is index 1, the same order as the CellSettings array in InitializeSettings.
            var nsa = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            nsa.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR1 bands remain selectable for the NR cell, and NrBand.None is removed even if
            // the FR1 set contains it.
            nsa.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // The RnD options are added only when this availability check returns true; otherwise
            // the cells keep the bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Both cells get every bandwidth enabled and the low/mid/high channel choice,
                // through the Rnd branch of each cell.
                nsa.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                nsa.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // General: EnvironmentalCondition
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();

            // LBS: GNSS Positioning Method
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.DlAstroControlPlane || x == GnssPositioningMethod.DlAstroUserPlaneReportingOnly).Rnd.All();

            // LBS: SignalingProtocolType
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppOverLte || x == SignalingProtocolType.LppOverNr).Rnd.Filter(x => x == SignalingProtocolType.LppOverLte || x == SignalingProtocolType.LppOverNr);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // Every later assignment goes through newValue, which is taken from the inherited
            // Settings property.
            var newValue = Settings;

            // There are two cells, LTE first and NR second, both with SISO, no noise and -85 dBm
            // downlink power; the array order matters for the time-step cast below.
            newValue.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option3 selects the EN-DC non-standalone architecture, matching the SetupEnDc call
            // in the editor, and EPS fallback is switched off.
            newValue.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is exactly one subtest with one time step that has a 60 s timeout.
            newValue.SubTests = new[]
                    {
                        new SubTestContainer
                        {
                            TimeSteps = new[]
                            {
                                new TimeStepSettings
                                {
                                    // Enumerable.Cast throws InvalidCastException here unless
                                    // every cell setting object above is also a
                                    // TimeStepCellSettings, so any new cell type added to the
                                    // array must satisfy this.
                                    Timeout = TimeSpan.FromSeconds(60),
                                    Cells = newValue.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                },
                            },
                        },
                    };

            #region LBS
            // The zero latitude/longitude/altitude reference location is only a starting value; it
            // is replaced with the first scenario's default reference position further down.
            newValue.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // Insert Generic Sattelite Default Scenario
            var testScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();

            // GPS
            var satellites = testScenario1.SatellitesCollection;
            // Every satellite in the copied scenario is deactivated first, so only the eight GPS
            // vehicles set below are active: PRN 1 at -132 and the rest alternating -142/-143.
            satellites.DeactivateAllSatellites();
            var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(satellite1, new PowerLog(-132));
            satellites[satellite1].IsSimulated = true;

            var satellite2 = new SpaceVehicleId(GnssStandard.Gps, 4);
            satellites.SetSatellitePower(satellite2, new PowerLog(-142));
            satellites[satellite2].IsSimulated = true;
            var satellite3 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satellites.SetSatellitePower(satellite3, new PowerLog(-143));
            satellites[satellite3].IsSimulated = true;

            var satellite4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(satellite4, new PowerLog(-142));
            satellites[satellite4].IsSimulated = true;
            var satellite5 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites.SetSatellitePower(satellite5, new PowerLog(-143));
            satellites[satellite5].IsSimulated = true;
            var satellite6 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(satellite6, new PowerLog(-142));
            satellites[satellite6].IsSimulated = true;
            var satellite7 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites.SetSatellitePower(satellite7, new PowerLog(-143));
            satellites[satellite7].IsSimulated = true;

            var satellite8 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satellite8, new PowerLog(-142));
            satellites[satellite8].IsSimulated = true;

            // Scenario one goes in at index 0 of the GNSS scenario list.
            newValue.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // The second scenario is a writable copy of a different template and is reset the same
            // way: PRN 1 at -131 and seven more GPS vehicles alternating -144/-145.
            var testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();
            var satellites2 = testScenario2.SatellitesCollection;
            satellites2.DeactivateAllSatellites();
            var satellite9 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites2.SetSatellitePower(satellite9, new PowerLog(-131));
            satellites2[satellite9].IsSimulated = true;
            var satellite10 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satellites2.SetSatellitePower(satellite10, new PowerLog(-144));
            satellites2[satellite10].IsSimulated = true;
            var satellite11 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellites2.SetSatellitePower(satellite11, new PowerLog(-145));
            satellites2[satellite11].IsSimulated = true;

            var satellite12 = new SpaceVehicleId(GnssStandard.Gps, 15);
            satellites2.SetSatellitePower(satellite12, new PowerLog(-144));
            satellites2[satellite12].IsSimulated = true;

            var satellite13 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites2.SetSatellitePower(satellite13, new PowerLog(-145));
            satellites2[satellite13].IsSimulated = true;

            var satellite14 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellites2.SetSatellitePower(satellite14, new PowerLog(-144));
            satellites2[satellite14].IsSimulated = true;

            var satellite15 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satellites2.SetSatellitePower(satellite15, new PowerLog(-145));
            satellites2[satellite15].IsSimulated = true;

            var satellite16 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites2.SetSatellitePower(satellite16, new PowerLog(-144));
            satellites2[satellite16].IsSimulated = true;

            // Scenario two goes in at index 1, the same value then assigned to ActiveScenario.
            newValue.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);
            newValue.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This read has to come after ActiveScenario is set, because its start time feeds
            // ScenarioDateTime and TimeOfDay below.
            var activeScenario = newValue.LbsSettings.GnssSettings.GetActiveScenario();

            newValue.LbsSettings.GnssSettings.TestEnable = true;
            newValue.LbsSettings.GnssSettings.TestType = GnssTestType.AccessNetworkReferenceLocationRequest;

            newValue.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 s to a time within the day; for
            // example, 200000 s gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
            newValue.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);

            // Reference Location testcase requests reference location from FTS
            newValue.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference position is taken from index 0 (scenario one), while the active
            // scenario is index 1.
            newValue.LbsSettings.ReferenceLocation = newValue.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The maximum offset is set to 1.8 s and the time jump to 120 s.
            newValue.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            newValue.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // Differs from 3GPP by intention as 19dBm seems to provide better thoughput -> Intrduced instead of 20
            newValue.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            // The 20 s response time requested from the device sits 0.3 s under the 20.3 s
            // ResponseTimeLimit set in the limits container.
            newValue.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Iono time assistance is used, the ETC reset is sent on every session, and one report
            // is requested per session.
            newValue.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Iono;
            newValue.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AlwaysForEachSession;
            newValue.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off here, even though sigma horizontal-accuracy limits
            // are still filled in below.
            newValue.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitudes range from 0 m to 500 m, and random locations stay within 3000 m of the
            // reference position.
            newValue.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            newValue.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            newValue.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            newValue.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.OnDemand;

            // The pass limits are a 20.3 s response time and a horizontal accuracy of 101.3 m; the
            // residual bounds are null and the minimum residual count and iteration count are both
            // 0.
            newValue.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new()
                {
                    new(XSigma.Sigma50, 50, 67),
                    new(XSigma.Sigma50, 100, 95),
                },
                NumberOfIterations = 0,
            };
            #endregion LBS

            // This call comes last, so it receives LbsSettings with every field above already
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(newValue.LbsSettings);
        }
    }
}
