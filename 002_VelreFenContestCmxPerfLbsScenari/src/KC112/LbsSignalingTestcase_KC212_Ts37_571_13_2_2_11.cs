/*
 * Sets up a GNSS positioning signaling test case over EN-DC, with an LTE anchor cell and an NR FR2
 * cell. The constructor fills fixed metadata. ConfigureTestplanEditor narrows what the testplan
 * editor offers: cells, bands, environmental conditions, positioning methods and protocol.
 * InitializeSettings builds the cell, network, sub-test and LBS settings, then loads two GNSS
 * scenarios with six selected satellites each and makes the second one active. Its measurement
 * time settings are derived from the active scenario's nominal start time, and everything is
 * assigned before the container is passed to the final default-initialization helper.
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
    /// KC212 Ts37.571-1 3GPP TS 37.571-1 - 13.2.2-11 to Generate TC: LbsSignalingTestcase_KC212_Ts37_571_13_2_2_11
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_11 : LbsGnssSignalingTestcaseBase
    {
        // construct  *******************************************************
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_11()
        {
            // The same Guid serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it affects both.
            var id = new Guid("95FF5870-7682-44D5-846A-558DB1047EF2");
            // The version is parsed from the build's SemVer string with the Strict style, so a
            // non-conforming string makes construction throw.
            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.2.2-11",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGLO & A-BDS Sensitivity Fine time assistance EN-DC Fr2 CPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        /// <summary>
        /// The constructor assigns this property, so a fresh instance always has metadata.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// (Partial) Insite Gui Template 
        /// </summary>
        /// <param name="configurator"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejecting null first ensures no part of the editor setup is applied before a
            // failure.
            if (configurator is null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // Two cells are requested; the EN-DC view below exposes index 0 as the LTE cell and
            // index 1 as the NR cell.
            var cscCellsInUse = configurator.SetupCellScenario(2);

            var cscCellsInUseWithEnDc = cscCellsInUse.SetupEnDc(1, 1);
            cscCellsInUseWithEnDc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only FR2 members and explicitly drops NrBand.None, so only
            // real FR2 bands can be chosen for the NR cell.
            cscCellsInUseWithEnDc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The R&D options, all bandwidths and low/mid/high channel types for both cells, are
            // added only when this availability check returns true; otherwise only the providers
            // set above apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cscCellsInUseWithEnDc.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
                
                cscCellsInUseWithEnDc.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Only the four listed environmental conditions remain selectable, and All enables
            // each of them in the R&D view.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh)
                .Rnd
                .All();

            // Both assisted and UE-based GNSS methods are kept and enabled.
            configurator.EnumLoop<Technologies.Lbs.GnssPositioningMethod>()
                .Filter(x => x is Technologies.Lbs.GnssPositioningMethod.GnssAssisted or Technologies.Lbs.GnssPositioningMethod.GnssBased)
                .Rnd.All();
            
            // Celltraffic is the only protocol left, filtered on both the normal and the R&D view.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x is SignalingProtocolType.Celltraffic)
                .Rnd
                .Filter(x => x is SignalingProtocolType.Celltraffic);
        }

        protected override void InitializeSettings()
        {
            // The array order matters: element 0 is the LTE cell and element 1 the NR cell,
            // matching the editor's cell indices. Both use PCI 0, SISO, no noise and −85 dBm
            // downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.000.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.000.dBm()
                }
            };

            // Option3 is the network deployment used for this EN-DC setup, with EPS fallback off.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // One 60 s time step reuses the cell settings; each element must be a
                    // TimeStepCellSettings, or Cast throws when ToArray enumerates it.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings {Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()},
                    },
                },
            };

            /**************************
             * LBS settings
             ***************************/

            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.ForceHiddenControlPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };
            
            // The explicit cast throws if the copy does not implement IGnssTestScenario; satellite
            // edits go to this copy, which is then inserted below.
            var gnssTestScenario = (IGnssTestScenario) GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();
            var satellites = gnssTestScenario.SatellitesCollection;

            // Deactivating everything first means only the six satellites configured next take
            // part in scenario 0.
            satellites.DeactivateAllSatellites();
            var sat1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satellites.SetSatellitePower(sat1, new PowerLog(-146.0));
            satellites[sat1].IsSimulated = true;
            var sat2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satellites.SetSatellitePower(sat2, new PowerLog(-146.0));
            satellites[sat2].IsSimulated = true;
            var sat3 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            satellites.SetSatellitePower(sat3, new PowerLog(-146.0));
            satellites[sat3].IsSimulated = true;
            var sat4 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellites.SetSatellitePower(sat4, new PowerLog(-146.0));
            satellites[sat4].IsSimulated = true;
            var sat5 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
            // This BeiDou satellite is set 5 dB higher than the others (−141 vs −146 dBm scale
            // units); the remaining five in this scenario share −146.
            satellites.SetSatellitePower(sat5, new PowerLog(-141.0));
            satellites[sat5].IsSimulated = true;
            var sat6 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
            satellites.SetSatellitePower(sat6, new PowerLog(-146.0));
            satellites[sat6].IsSimulated = true;

            // Scenario 0 is inserted before scenario 1 so that the index used by ActiveScenario
            // and GetTestScenario(0) refers to the intended entries.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);
            var gnssTestScenario2 = (IGnssTestScenario) GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();
            var satellites2 = gnssTestScenario2.SatellitesCollection;

            // Same pattern as scenario 0: clear all, then enable six satellites (two each of GPS,
            // GLONASS and BeiDou), here all at −146.
            satellites2.DeactivateAllSatellites();
            var sat21 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellites2.SetSatellitePower(sat21, new PowerLog(-146.0));
            satellites2[sat21].IsSimulated = true;
            var sat22 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellites2.SetSatellitePower(sat22, new PowerLog(-146.0));
            satellites2[sat22].IsSimulated = true;
            var sat23 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellites2.SetSatellitePower(sat23, new PowerLog(-146.0));
            satellites2[sat23].IsSimulated = true;
            var sat24 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellites2.SetSatellitePower(sat24, new PowerLog(-146.0));
            satellites2[sat24].IsSimulated = true;
            var sat25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellites2.SetSatellitePower(sat25, new PowerLog(-146.0));
            satellites2[sat25].IsSimulated = true;
            var sat26 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellites2.SetSatellitePower(sat26, new PowerLog(-146.0));
            satellites2[sat26].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);
            // Index 1 selects the second scenario, so GetActiveScenario returns gnssTestScenario2
            // and the time settings below come from it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeGnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.SignalingOperation;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssTestScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 seconds yields the time within the day;
            // e.g. 200000 s gives 200000 − 172800 = 27200 s, i.e. 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // This replaces the zero reference location set in the container initializer, using
            // scenario 0's default position rather than the active scenario's.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The maximum offset is 1.8 s and the time jump is 120 s; both are given in
            // milliseconds.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromMilliseconds(120000);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, just under the 20.3 s ResponseTimeLimit checked
            // in the limits container.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromMilliseconds(20000);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Etc;
            // ETC is the time assistance type, with its reset sent once at the beginning, and a
            // single-shot report is requested.
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtBeginning;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions lie between 0 m and 500 m above sea level and at most 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.ErrorModel;
            // A result passes against a 20.3 s response limit and a 101.3 m horizontal accuracy
            // limit; the residual checks are set to zero or null, and sigma items are still filled
            // although sigma evaluation is switched off above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> {new SigmaXitem(XSigma.Fixed, 50.0, 67.0), new SigmaXitem(XSigma.Fixed, 100.0, 95.0),},
                NumberOfIterations = 0,
            };
            // This call comes last so that it receives the fully populated LBS settings container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
