/*
 * Defines one GNSS location test case for a two-cell LTE/NR EN-DC setup: fixed metadata in the
 * constructor, the test-plan editor's choices in ConfigureTestplanEditor, and default run settings
 * in InitializeSettings. ConfigureTestplanEditor narrows which bands, environmental conditions,
 * positioning methods and signaling protocols the editor offers, and widens bandwidth and channel
 * choices when R&D availability is reported. InitializeSettings replaces the cell, network,
 * subtest, LBS and limit containers on Settings. It builds two edited GNSS scenarios with GPS and
 * BeiDou satellites, some carrying a multipath echo, and makes the second one active. Both methods
 * use index 0 for the LTE cell and index 1 for the NR cell.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Contest.CmxPerf.Interfaces.ContestServices;
    using Contest.CmxPerf.Interfaces.TestcaseInformation;
    using Contest.CmxPerf.Lbs.Common;
    using Contest.CmxPerf.Lbs.Common.Config;
    using Contest.CmxPerf.Lbs.PropertyContainer;
    using Contest.CmxPerf.Lbs.Scenario.Specification;
    using Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using Contest.CommonTypes;
    using Contest.CommonTypes.Enumerations;
    using Contest.Technologies;
    using Contest.Technologies.Lbs;
    using Contest.Technologies.Nr;

    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_10_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_10_UPL()
        {
            // The same Guid serves as TestcaseId and as the key for the release check, so
            // visibility follows whether this id is listed in ReleaseDefinition. Changing it
            // changes both at once.
            var id = new Guid("8516B943-C355-4704-8E04-B165BCBF090F");
            // The version is parsed in strict SemVer style from the build's version string, so a
            // version string that doesn't follow strict semantic versioning makes construction
            // throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-10_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Multi Path EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Filled in once by the constructor. The setter stays public because the base class
        /// declares it that way.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Declares the choices the test-plan editor offers for this case. It only configures the
        /// editor and writes nothing into Settings.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with a named argument rather than a NullReferenceException on the first
            // configurator call.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The cell indices set up here must match the order of CellSettings in
            // InitializeSettings: LTE first, NR second.
            var carrierAggregationEndc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);  // 2 cells EN-DC
            // The LTE cell offers the bandwidths supplied by the per-band provider, with no band
            // filter of its own.
            carrierAggregationEndc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only FR2 bands are allowed for the NR cell. NrBand.None is excluded explicitly in
            // case the FR2 value list contains it.
            carrierAggregationEndc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            ////Rnd settings
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In R&D mode each cell also gets every bandwidth and low/mid/high channel
                // choices. The trailing Nop ends the fluent chain.
                carrierAggregationEndc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // Same R&D widening for the NR cell at index 1.
                carrierAggregationEndc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Parameter set:
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x.Equals(EnvironmentalCondition.Nn) || x.Equals(EnvironmentalCondition.Ll) || x.Equals(EnvironmentalCondition.Ln) || x.Equals(EnvironmentalCondition.Lh))
                .Rnd.All();

            // Only the two positioning methods Ms and Mb are offered. The R&D branch takes all of
            // the values left after the filter.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ms || x == GnssPositioningMethod.Mb)
                .Rnd.All();

            // The R&D filter repeats the main filter, so R&D mode offers the same two LPP
            // transports as the normal mode.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppOverUtran || x == SignalingProtocolType.LppOverLte)
                .Rnd.Filter(x => x == SignalingProtocolType.LppOverUtran || x == SignalingProtocolType.LppOverLte);
        }

        /// <summary>
        /// Builds the default settings from scratch on each call, replacing every container it
        /// assigns. The order matters: cells must exist before the subtest copies them, and the
        /// GNSS scenarios must be inserted before the active one is read.
        /// </summary>
        protected override void InitializeSettings()
        {
            ////Set LTE/NR main and neighbor cells
            var settings = Settings;
            // The array order (LTE, then NR) is what the editor indices 0 and 1 refer to.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell id 0, SISO in both directions, no noise and -85
                    // dBm downlink, so the two are configured alike.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.dBm()
                }
            };

            // Option3 is the EN-DC deployment, matching the LTE-plus-NR cell pair above. EPS
            // fallback stays off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with a single time step.
            settings.SubTests = new []
            {
                new SubTestContainer
                {
                    // The time step reuses the same cell objects through a reference cast, so it
                    // follows the CellSettings entries rather than holding separate values.
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Cast is lazy, and ToArray forces it here. Any cell entry that isn't
                            // a TimeStepCellSettings would throw an InvalidCastException at this
                            // point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    },
                }
            };

            // This zero reference location is only a placeholder, because it is overwritten
            // further down with scenario 0's default reference position.
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree,
            };
            // All edits below are made on the object returned by CreateWriteableCopy, and that
            // object is then inserted as scenario 0.
            var gnssScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var scenarioVisibleSatellites = gnssScenario.SatellitesCollection;
            // Deactivating everything first means only the satellites configured below take part.
            // Reversing the order would switch them off again.
            scenarioVisibleSatellites.DeactivateAllSatellites();
            var spaceVehicleId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS 20 is the one GPS satellite in this scenario with no multipath component.
            scenarioVisibleSatellites.SetSatellitePower(spaceVehicleId1, -128.5.dBmi());
            scenarioVisibleSatellites[spaceVehicleId1].IsSimulated = true;

            var spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            scenarioVisibleSatellites.SetSatellitePower(spaceVehicleId2, -128.5.dBmi());
            scenarioVisibleSatellites[spaceVehicleId2].IsSimulated = true;
            // The multipath echo is set 6.2 dB below the direct signal: -128.5 minus -134.7 gives
            // 6.2 dB. It has a 0.5 time shift and a -0.1 Hz Doppler offset. GPS 32 below uses the
            // same values.
            scenarioVisibleSatellites[spaceVehicleId2].MultipathEnabled = true;
            scenarioVisibleSatellites[spaceVehicleId2].MultipathPower = -134.7.dBmi();
            scenarioVisibleSatellites[spaceVehicleId2].MultipathTimeShift = 0.5;
            scenarioVisibleSatellites[spaceVehicleId2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            scenarioVisibleSatellites.SetSatellitePower(spaceVehicleId3, -128.5.dBmi());
            scenarioVisibleSatellites[spaceVehicleId3].IsSimulated = true;
            scenarioVisibleSatellites[spaceVehicleId3].MultipathEnabled = true;
            scenarioVisibleSatellites[spaceVehicleId3].MultipathPower = -134.7.dBmi();
            scenarioVisibleSatellites[spaceVehicleId3].MultipathTimeShift = 0.5;
            scenarioVisibleSatellites[spaceVehicleId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // BeiDou 1 runs at -128 dBm, 0.5 dB above the GPS satellites, and has no multipath.
            var beiDou1 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            scenarioVisibleSatellites.SetSatellitePower(beiDou1, -128.dBmi());
            scenarioVisibleSatellites[beiDou1].IsSimulated = true;

            // The multipath BeiDou satellites (7 and 21) run at -133 dBm with an echo at -137.7
            // dBm, which is 4.7 dB weaker.
            var beiDou2 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            scenarioVisibleSatellites.SetSatellitePower(beiDou2, -133.dBmi());
            scenarioVisibleSatellites[beiDou2].IsSimulated = true;
            scenarioVisibleSatellites[beiDou2].MultipathEnabled = true;
            scenarioVisibleSatellites[beiDou2].MultipathPower = -137.7.dBmi();
            scenarioVisibleSatellites[beiDou2].MultipathTimeShift = 0.5;
            scenarioVisibleSatellites[beiDou2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var beiDou3 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            scenarioVisibleSatellites.SetSatellitePower(beiDou3, -133.dBmi());
            scenarioVisibleSatellites[beiDou3].IsSimulated = true;
            scenarioVisibleSatellites[beiDou3].MultipathEnabled = true;
            scenarioVisibleSatellites[beiDou3].MultipathPower = -137.7.dBmi();
            scenarioVisibleSatellites[beiDou3].MultipathTimeShift = 0.5;
            scenarioVisibleSatellites[beiDou3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 0 is the source of the reference location read later.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);

            // The second scenario follows the same pattern: every satellite is deactivated first,
            // then three GPS and three BeiDou satellites are set up.
            var extGnssScenario = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();

            var extScenarioVisibleSatellites = extGnssScenario.SatellitesCollection;
            extScenarioVisibleSatellites.DeactivateAllSatellites();
            // As in scenario 0, the first GPS satellite (here number 1) has no multipath, and
            // numbers 8 and 26 carry the -134.7 dBm echo.
            var extSpaceVehicleId1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            extScenarioVisibleSatellites.SetSatellitePower(extSpaceVehicleId1, -128.5.dBmi());
            extScenarioVisibleSatellites[extSpaceVehicleId1].IsSimulated = true;

            var extSpaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            extScenarioVisibleSatellites.SetSatellitePower(extSpaceVehicleId2, -128.5.dBmi());
            extScenarioVisibleSatellites[extSpaceVehicleId2].IsSimulated = true;
            extScenarioVisibleSatellites[extSpaceVehicleId2].MultipathEnabled = true;
            extScenarioVisibleSatellites[extSpaceVehicleId2].MultipathPower = -134.7.dBmi();
            extScenarioVisibleSatellites[extSpaceVehicleId2].MultipathTimeShift = 0.5;
            extScenarioVisibleSatellites[extSpaceVehicleId2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var extSpaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 26);
            extScenarioVisibleSatellites.SetSatellitePower(extSpaceVehicleId3, -128.5.dBmi());
            extScenarioVisibleSatellites[extSpaceVehicleId3].IsSimulated = true;
            extScenarioVisibleSatellites[extSpaceVehicleId3].MultipathEnabled = true;
            extScenarioVisibleSatellites[extSpaceVehicleId3].MultipathPower = -134.7.dBmi();
            extScenarioVisibleSatellites[extSpaceVehicleId3].MultipathTimeShift = 0.5;
            extScenarioVisibleSatellites[extSpaceVehicleId3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // BeiDou 15 has no multipath. Numbers 25 and 27 get the -137.7 dBm echo, matching the
            // BeiDou pattern of scenario 0.
            var extBeiDou4 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            extScenarioVisibleSatellites.SetSatellitePower(extBeiDou4, -133.dBmi());
            extScenarioVisibleSatellites[extBeiDou4].IsSimulated = true;

            var extBeiDou5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            extScenarioVisibleSatellites.SetSatellitePower(extBeiDou5, -133.dBmi());
            extScenarioVisibleSatellites[extBeiDou5].IsSimulated = true;
            extScenarioVisibleSatellites[extBeiDou5].MultipathEnabled = true;
            extScenarioVisibleSatellites[extBeiDou5].MultipathPower = -137.7.dBmi();
            extScenarioVisibleSatellites[extBeiDou5].MultipathTimeShift = 0.5;
            extScenarioVisibleSatellites[extBeiDou5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var extBeiDou6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            extScenarioVisibleSatellites.SetSatellitePower(extBeiDou6, -133.dBmi());
            extScenarioVisibleSatellites[extBeiDou6].IsSimulated = true;
            extScenarioVisibleSatellites[extBeiDou6].MultipathEnabled = true;
            extScenarioVisibleSatellites[extBeiDou6].MultipathPower = -137.7.dBmi();
            extScenarioVisibleSatellites[extBeiDou6].MultipathTimeShift = 0.5;
            extScenarioVisibleSatellites[extBeiDou6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Inserted at index 1, after scenario 0, so the index chosen on the next line refers
            // to this scenario.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, extGnssScenario);
            // The run uses scenario 1, but the reference location below is still taken from
            // scenario 0.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario gnssTestScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.SubTestCase;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives the seconds into the current day. For example,
            // 200000 s of week becomes 200000 - 2*86400 = 26800 s, which is 07:26:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Replaces the zero placeholder set when the LBS container was built.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The maximum time-of-day offset is 1.8 s, and the time jump is 120 s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time of 20 s sits 0.3 s under the 20.3 s ResponseTimeLimit in
            // the limits container below.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Derive4Td;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Unsolicited;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase1_3;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. There is
            // no residual check: the minimum count is 0 and both residual bounds are null. The
            // sigma list is filled in even though UseSigmaEvaluation is false above.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0U,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X67_0, 50.0, 67.0),
                    new SigmaXitem(XSigma.X67_0, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Called last, after every LBS field above has been set, with the finished LBS
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
