/*
 * Defines one automated GNSS positioning performance testcase that runs over an LTE anchor cell
 * with an NR FR2 cell in EN-DC. The constructor fixes the testcase identity, version, description
 * and runtime in Metadata. ConfigureTestplanEditor limits which cell, band, environment,
 * positioning-method and protocol values a user can pick in the Test Plan Editor.
 * InitializeSettings then fills the shared Settings container with cells, network, one subtest,
 * two GNSS satellite scenarios, measurement parameters and pass limits, and hands the LBS part to
 * the default-container initializer as its last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    /// <summary>
    /// <para>Automated testcase LbsSignalingTestcase_KC211_Ts37_571_13_5_1_UPL<br/>
    /// defines the automatic test procedure in the eUTRA Performance Test Scenario 2 (EN-DC FR2 U-Plane) for Systems supporting A-GNSS.<br/>
    /// See: TS 37.571-1, 7.7.3.2.1 Multipath Subtest<br/>
    /// Use a INTELLICELL for A-GPS L1 C/A Multi path EN-DC Fr2 UPlane version 17.2.0</para>
    /// </summary>
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_5_1_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the LbsSignalingTestcase_KC211_Ts37_571_13_5_1_UPL class. This constructor defines
        /// the test parameters that are shown in the Test Plan Editor. The default values for all variables can be modified by
        /// passing a specific metadata instance.
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_5_1_UPL()
        {
            // Please note, within the defaultMetadata the testcase Number, name, Version and the minimum runtime is defined. Please ensure that the testcase implementation is fitting
            //               to the testcase defintion. If the testcase implementation has to be changed please change the testcase version accordingly.
            Guid testcaseId = new Guid("46BC3ED1-BE3A-4C5A-AAA9-488A2B4A4A47");
            // SemVersion.Parse with the Strict style throws if the version text is not a strict
            // semantic version, so construction fails on a malformed version. Visibility is looked
            // up by the same Guid stored in TestcaseId. The two RuntimeInfo spans are 40 and 5
            // minutes.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-1_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(global::GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Multi Path EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected at once with ArgumentNullException, before any
            // editor setup runs.
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");

            // The scenario has two cells with one LTE and one NR member in EN-DC. The indices used
            // below, LTE 0 and NR 1, match the order of the CellSettings array built in
            // InitializeSettings.
            var cellScenario = configurator
                .SetupCellScenario(2)
                .SetupEnDc(1, 1);

            // The LTE cell offers the bandwidths that LteBandwidthPerCellProvider gives for each
            // band.
            cellScenario
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Bands are kept only if they are listed in EnumValuesFr2 and are not NrBand.None, so
            // None is dropped even if it appears in that list.
            cellScenario
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                // Restrict parameter range for FR2 NR bands:
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None)
            ;

            // The R&D options are added only when GetRnDAvailabilityForTestCase returns true.
            // Otherwise both cells keep the restricted choices set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // In R&D mode, EnableAllBandwidths and SetChannelTypeLowMidHigh widen the LTE
                // cell's choices, and Nop closes the fluent chain.
                cellScenario
                    .SetupLteCell(0)
                        .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                // The NR cell gets the same R&D widening. The FR2 band filter set above is not
                // touched here.
                cellScenario
                    .SetupNrCell(1)
                        .Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh. Rnd.All enables
            // every one of them on the R&D side.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x =>
                (x == EnvironmentalCondition.Nn) ||
                (x == EnvironmentalCondition.Ll) ||
                (x == EnvironmentalCondition.Ln) ||
                (x == EnvironmentalCondition.Lh))
                .Rnd.All();

            // Both UE-assisted and UE-based positioning stay selectable, and Rnd.All enables both
            // on the R&D side.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ue_Assisted || x == GnssPositioningMethod.Ue_Based).Rnd.All();

            // The same two-value filter, Lpp and RrcTunnelLpp, is applied to the main loop and
            // then again after switching to Rnd.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcTunnelLpp).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.RrcTunnelLpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // The local holds the Settings container, and every assignment below writes into that
            // container.
            LbsConformanceContainer settings = Settings;

            settings.CellSettings = new ICellSettingsCommon[]
                                        {
                                            new LteCellSettings
                                            {
                                                // Both cells use physical cell id 0, SISO in both
                                                // directions, no noise and -85 dBm downlink power.
                                                // The LTE entry comes first and the NR entry second.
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

            // Option3 is the EN-DC deployment that matches the LTE-plus-NR cell pair. EPS fallback
            // is switched off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // There is exactly one subtest containing a single time step.
            settings.SubTests = new[]
                                    {
                                        new SubTestContainer
                                            {
                                                // The time step has a 60-second timeout and reuses
                                                // the cell objects above. Enumerable.Cast throws
                                                // InvalidCastException unless both LteCellSettings
                                                // and NrCellSettings are TimeStepCellSettings.
                                                TimeSteps = new[]
                                                                {
                                                                    new TimeStepSettings
                                                                        {
                                                                            Timeout = TimeSpan.FromSeconds(60),
                                                                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                                                        },
                                                                },
                                            }
                                    };



            // The reference location set here is replaced further down by the default reference
            // position of scenario 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, Length.FromMeters(0.0)),
                SignalingTransport = SignalingTransportMethod.Lpp, // other possibility is SignalingTransportMethod.RrcTunnelLpp
                AngleFormat = PositionAngleFormat.Degree,
            };

            // The variable is assigned only after the active scenario is chosen, and its
            // NominalStartTime then drives the measurement time settings.
            IGnssTestScenario scenario;
            // Edits go to the object returned by CreateWriteableCopy of the scenario-1 template,
            // and that object is inserted at index 0.
            var nrd = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellites = nrd.SatellitesCollection;
            // All satellites are deactivated first, so only the five GPS vehicles configured below
            // (1, 17, 19, 23, 28) are powered and marked simulated in this collection.
            satellites.DeactivateAllSatellites(); // BUGFIX RNDCM-65523
            // Each of the five vehicles gets -130.0 direct-signal power. The third SpaceVehicleId
            // argument is -1 for every vehicle in this file.
            SpaceVehicleId spaceVehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellites.SetSatellitePower(spaceVehicleId, new PowerLog(-130.0));
            satellites[spaceVehicleId].IsSimulated = true;
            SpaceVehicleId spaceVehicleId2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellites.SetSatellitePower(spaceVehicleId2, new PowerLog(-130.0));
            satellites[spaceVehicleId2].IsSimulated = true;
            SpaceVehicleId spaceVehicleId3 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellites.SetSatellitePower(spaceVehicleId3, new PowerLog(-130.0));
            satellites[spaceVehicleId3].IsSimulated = true;
            // Vehicles 19, 23 and 28 carry multipath at -136.2, which is 6.2 dB below their -130.0
            // direct power. Each has a 0.50 time shift and a -0.10 Hz Doppler shift. Vehicles 1
            // and 17 have no multipath.
            satellites[spaceVehicleId3].MultipathEnabled = true;
            satellites[spaceVehicleId3].MultipathPower = new PowerLog(-136.2);
            satellites[spaceVehicleId3].MultipathTimeShift = 0.50;
            satellites[spaceVehicleId3].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            SpaceVehicleId spaceVehicleId4 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellites.SetSatellitePower(spaceVehicleId4, new PowerLog(-130.0));
            satellites[spaceVehicleId4].IsSimulated = true;
            satellites[spaceVehicleId4].MultipathEnabled = true;
            satellites[spaceVehicleId4].MultipathPower = new PowerLog(-136.2);
            satellites[spaceVehicleId4].MultipathTimeShift = 0.50;
            satellites[spaceVehicleId4].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            SpaceVehicleId spaceVehicleId5 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellites.SetSatellitePower(spaceVehicleId5, new PowerLog(-130.0));
            satellites[spaceVehicleId5].IsSimulated = true;
            satellites[spaceVehicleId5].MultipathEnabled = true;
            satellites[spaceVehicleId5].MultipathPower = new PowerLog(-136.2);
            satellites[spaceVehicleId5].MultipathTimeShift = 0.50;
            satellites[spaceVehicleId5].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            // Inserting at index 0 places this scenario where the ReferenceLocation lookup further
            // down reads it.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, nrd);
            // The second scenario is built from the scenario-2 template in the same way, but with
            // GPS vehicles 1, 7, 8, 17 and 27.
            var utraRel = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            SatelliteCollection satellites2 = utraRel.SatellitesCollection;
            // Deactivating all satellites first leaves only the five vehicles set below marked
            // simulated in this second collection.
            satellites2.DeactivateAllSatellites(); // BUGFIX RNDCM-65523
            SpaceVehicleId spaceVehicleId7 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellites2.SetSatellitePower(spaceVehicleId7, new PowerLog(-130.0));
            satellites2[spaceVehicleId7].IsSimulated = true;
            SpaceVehicleId spaceVehicleId8 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellites2.SetSatellitePower(spaceVehicleId8, new PowerLog(-130.0));
            satellites2[spaceVehicleId8].IsSimulated = true;
            SpaceVehicleId spaceVehicleId9 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellites2.SetSatellitePower(spaceVehicleId9, new PowerLog(-130.0));
            satellites2[spaceVehicleId9].IsSimulated = true;
            // Vehicles 8, 17 and 27 get the same multipath values as in the first scenario:
            // -136.2, a 0.50 time shift and -0.10 Hz. Vehicles 1 and 7 have no multipath.
            satellites2[spaceVehicleId9].MultipathEnabled = true;
            satellites2[spaceVehicleId9].MultipathPower = new PowerLog(-136.2);
            satellites2[spaceVehicleId9].MultipathTimeShift = 0.50;
            satellites2[spaceVehicleId9].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            SpaceVehicleId spaceVehicleId10 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellites2.SetSatellitePower(spaceVehicleId10, new PowerLog(-130.0));
            satellites2[spaceVehicleId10].IsSimulated = true;
            satellites2[spaceVehicleId10].MultipathEnabled = true;
            satellites2[spaceVehicleId10].MultipathPower = new PowerLog(-136.2);
            satellites2[spaceVehicleId10].MultipathTimeShift = 0.50;
            satellites2[spaceVehicleId10].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            SpaceVehicleId spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellites2.SetSatellitePower(spaceVehicleId11, new PowerLog(-130.0));
            satellites2[spaceVehicleId11].IsSimulated = true;
            satellites2[spaceVehicleId11].MultipathEnabled = true;
            satellites2[spaceVehicleId11].MultipathPower = new PowerLog(-136.2);
            satellites2[spaceVehicleId11].MultipathTimeShift = 0.50;
            satellites2[spaceVehicleId11].MultipathDopplerShift = Frequency.FromHertz(-0.10);
            // This scenario goes in at index 1. Making index 1 active means the scenario-2
            // satellite set is the one used for the run.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, utraRel);
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // The active scenario must be fetched after ActiveScenario is set, or the time values
            // below would come from a different scenario.
            scenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.PerformanceTest;
            // timecheck undefined for perfomance tests
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time of day. For example,
            // 349200 s leaves 3600 s, which is 01:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // The reference location comes from scenario 0, even though scenario 1 is the active
            // one. It overwrites the 0,0,0 location set above.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day settings allow an offset of at most 1800 ms and a time jump of 120
            // s.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS sent to the UE asks for horizontal accuracy 19 and a 20-second response
            // time. The response-time limit below is 20.3 s, 0.3 s above this request.
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance is used, reports are single-shot, and sigma evaluation is
            // turned off.
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendInP3d;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // The location may vary in altitude from 0 to 500 m and horizontally by up to 3000 m
            // from the reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // The 3GPP testcase value names the scenario-2 variant, which matches the active
            // scenario at index 1.
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTestScenario2ForSubclause7Subtest1;

            // A fix passes with a response time of at most 20.3 s and a horizontal accuracy of
            // 101.3 m. The residual checks are set to zero or null, and two sigma limit entries
            // are kept while UseSigmaEvaluation is false.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                                                                           ResponseTimeLimit = TimeSpan.FromSeconds(20.3d), HorizontalAccuracy = Length.FromMeters(101.3),
                                                                           MinimumNumberOfResiduals = 0, MaximumResidual = null, MinimumResidual = null,
                                                                           SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                               {
                                                                                   new SigmaXitem(XSigma.Sigma_1, 50.0, 67.0),
                                                                                   new SigmaXitem(XSigma.Sigma_2, 100.0, 95.0),
                                                                               },
                                                                           NumberOfIterations = 0,
                                                                       };

            // The default-container initializer is called last, after every LbsSettings field
            // above has been assigned.
            PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
