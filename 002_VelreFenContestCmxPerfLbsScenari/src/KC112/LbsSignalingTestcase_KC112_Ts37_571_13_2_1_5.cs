/*
 * Sets up one positioning sensitivity test case on a two-cell EN-DC setup: an LTE cell plus an NR
 * cell restricted to FR1 bands, with the positioning signalling on the control plane. The
 * constructor fills the test case metadata. ConfigureTestplanEditor narrows what the test plan
 * editor offers: cell bands and bandwidths, environmental conditions, positioning methods and
 * protocol type. InitializeSettings writes the run settings in order: cells, network, one subtest,
 * two satellite scenarios with six satellites each, then measurement values and limits, and last
 * the shared KC112 defaults. The base class decides when these overrides are called.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

using System;
using System.Collections.Generic;
using VelreFen.Contest;
using VelreFen.Contest.Technologies.Lbs;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case that derives from LbsGnssSignalingTestcaseBase and adds only metadata,
    /// editor filters and settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_2_1_5: LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_2_1_5() : base()
        {
            // A single GUID is used both as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so the identity and the visibility check always refer
            // to the same case.
            Guid testCaseId = new Guid("6DD4FB72-EA5F-4104-B618-66E4CA80D436");
            // The version comes from GitVersionInformation.SemVer parsed with
            // SemVersionStyles.Strict, so a build version that is not strict semantic versioning
            // makes the constructor throw.
            Metadata =  new TestMetadata
            {
                TestcaseNumber = "13.2.1-5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Sensitivity Coarse time assistance EN-DC Fr1 CPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        #region Overrides of TestplanBase

        /// <summary>
        /// Auto-property override that holds the metadata object assigned in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Restricts the editor's choices for this case; the cell indices set up here match the
        /// order of the cell settings array in InitializeSettings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every later step dereferences configurator, so a null argument fails
            // here with a named exception instead of further down.
            if(configurator == null)
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");

            // Enable all possible bands
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellSetup = configurator.SetupCellScenario(2)
            .SetupEnDc(1, 1);
            // Cell 0 is Lte
            cellSetup.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Cell 1 is Nr
            cellSetup.SetupNrCell(1)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);


            // When R&D availability is reported, both cells additionally get all bandwidths and
            // low, mid and high channel types; Nop only ends each fluent chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellSetup.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellSetup.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions stay selectable: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll
                     || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Only the Standalone and SbasWaas positioning methods stay selectable.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Standalone || x == GnssPositioningMethod.SbasWaas).Rnd.All();

            // All test cases are checked for ASN1 only.
            configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.Asn1)
            .Rnd.Filter(x => x == SignalingProtocolType.Asn1);

            // This return has no effect, because it is the last statement of a void method.
            return;
        }

        #endregion

        #region Overrides of LbsGnssSignalingTestcaseBase

        /// <summary>
        /// Fills Settings in place; later steps read earlier ones, so the order of the assignments
        /// matters.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Index 0 is LTE and index 1 is NR, matching SetupLteCell(0) and SetupNrCell(1) in the
            // editor setup. Both cells use physical cell ID 0, SISO in both directions, no noise
            // and -85 dBm downlink power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85.0.dBm()),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85.0.dBm()),
                },
            };
            // Option3 is the EN-DC deployment with an LTE anchor and an NR secondary cell; EPS
            // fallback stays off.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One subtest with one 60-second time step that reuses the cell settings above. This
            // step must follow the CellSettings assignment, and Cast throws InvalidCastException
            // if an element is not a TimeStepCellSettings.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            // The zero reference location is only a placeholder; it is replaced with scenario 0's
            // default position further down.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.NorthEastDown,
            };
            // The satellite changes below are applied to the object returned by
            // CreateWriteableCopy, and that object is then inserted at index 0.
            IGnssTestScenario  scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();

            SatelliteCollection satellitesCollection1 = scenario1.SatellitesCollection;

            // All satellites are deactivated first, so only the six set up below take part: three
            // GPS and three GLONASS.
            satellitesCollection1.DeactivateAllSatellites();

            var gps1Id = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // The first GPS satellite is set to -141, 5 dB above the -146 used for the other five.
            satellitesCollection1.SetSatellitePower(gps1Id, new PowerLog(-141.0));
            satellitesCollection1[gps1Id].IsSimulated = true;

            var gps2Id = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesCollection1.SetSatellitePower(gps2Id, new PowerLog(-146.0));
            satellitesCollection1[gps2Id].IsSimulated = true;

            var gps3Id = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellitesCollection1.SetSatellitePower(gps3Id, new PowerLog(-146.0));
            satellitesCollection1[gps3Id].IsSimulated = true;

            var  glo1Id = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            satellitesCollection1.SetSatellitePower(glo1Id, new PowerLog(-146.0));
            satellitesCollection1[glo1Id].IsSimulated = true;

            var  glo2Id = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellitesCollection1.SetSatellitePower(glo2Id, new PowerLog(-146.0));
            satellitesCollection1[glo2Id].IsSimulated = true;

            var glo3Id = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellitesCollection1.SetSatellitePower(glo3Id, new PowerLog(-146.0));
            satellitesCollection1[glo3Id].IsSimulated = true;

            // Insert Test Scenario (Mandatory Approach).
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // The second scenario follows the same pattern with other satellites. Again GPS 1 is
            // at -141 and the other five at -146.
            IGnssTestScenario scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();

            SatelliteCollection satellitesCollection2 = scenario2.SatellitesCollection;

            satellitesCollection2.DeactivateAllSatellites();

            var gps11Id = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesCollection2.SetSatellitePower(gps11Id, new PowerLog(-141.0));
            satellitesCollection2[gps11Id].IsSimulated = true;

            var gps12Id = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection2.SetSatellitePower(gps12Id, new PowerLog(-146.0));
            satellitesCollection2[gps12Id].IsSimulated = true;

            var gps13Id = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellitesCollection2.SetSatellitePower(gps13Id, new PowerLog(-146.0));
            satellitesCollection2[gps13Id].IsSimulated = true;

            var  glo11Id = new SpaceVehicleId(GnssStandard.Glonass, 8, -1);
            satellitesCollection2.SetSatellitePower(glo11Id, new PowerLog(-146.0));
            satellitesCollection2[glo11Id].IsSimulated = true;

            var  glo12Id = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellitesCollection2.SetSatellitePower(glo12Id, new PowerLog(-146.0));
            satellitesCollection2[glo12Id].IsSimulated = true;

            var  glo13Id = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellitesCollection2.SetSatellitePower(glo13Id, new PowerLog(-146.0));
            satellitesCollection2[glo13Id].IsSimulated = true;

            // Insert Test Scenario (Mandatory Approach).
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Index 1 selects scenario2. The active scenario is read only after this, so the times
            // below come from scenario2.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;

            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s modulo
            // 86400 gives 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // CmwSystemTimeOfScenarioStart: Recommended value 0 and not null. This should match the clock in the DUT during the test.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference location comes from the scenario at index 0, not from the active
            // scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Locations are limited to 0 to 500 m above sea level and to at most 3000 m from the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();

            // The maximum offset is 1800 ms and the time jump is two minutes.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromMinutes(2);
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CoreTestSet;
            // The response time requested in the QoS element is 20 s, which is 0.3 s below the
            // 20.3 s pass/fail limit set further down.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CoarseHf;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceDuringTestCase;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is off, so only the plain limits set next are applied: 20.3 s
            // response time and 101.3 m horizontal accuracy. Then InitializeDefaultContianer adds
            // the common GNSS defaults to LbsSettings, after all the values above have been set.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            //Description:  
            //  LbsLimitsContainer
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                //Table 13.1.5.3-1-16 Factory Settings Column "Pass/Fail limits as used for protocol conformance validation"
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    //Table 13.1.5.3-1-16 Factory Settings Column "Pass/Fail limits as used for protocol conformance validation"
                    new SigmaXitem(XSigma.ByPercentage, 50, 67),
                    new SigmaXitem(XSigma.ByPercentage, 100, 95),
                },
                NumberOfIterations = 0,/* Only used for Verification Tests */
            };

            //  Description:
            //  Set general settings to common used configuration for KC112     
            // Note: Add GNSS settings
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion
    }
}
