/*
 * Defines one GNSS location test that pairs an NR cell on band N71 with an LTE cell on band 4 and
 * runs five simulated GPS satellites, three of them with multipath. The constructor fills the
 * metadata. ConfigureTestplanEditor narrows the cells, bands and enum choices offered in the test
 * plan. InitializeSettings then builds the cell, network, subtest, location and limit settings.
 * Inside InitializeSettings the order matters: cell settings must exist before the subtest copies
 * them, and the GNSS scenario must be inserted before the active scenario is read for timing.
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    /// <summary>
    /// Implements the 62796 testcase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62796 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62796"/> class.
        /// </summary>
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62796()
        {
            // The same id is used as TestcaseId and as the key for the release visibility check,
            // so changing it affects both.
            var id = new Guid("532A2FC9-BEF3-4224-B666-F3F86ADB047A");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "62796",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "AGPS_EPSFB_MSB_Multi-Path Scenario (N71 - B4)",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    TimeSpan.FromMinutes(24),
                    TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator is rejected before any cell or loop setup is attempted.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cell slots are requested: index 0 is set up as NR and index 1 as LTE, matching
            // the order of the CellSettings array in InitializeSettings.
            var scenario = configurator.SetupCellScenario(2);

            scenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N71);

            scenario.SetupLteCell(1)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd4);

            // The R&D variant is added only when the availability check returns true. It opens all
            // bandwidths and low/mid/high channels, but keeps the same single band per cell.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N71);
                scenario.SetupLteCell(1).Rnd
                .EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd4);
            }

            // Each enum loop is filtered down to one value, so the plan offers a single
            // environmental condition, positioning method and protocol.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // Control is the only value kept in both the normal list and the Rnd list of this
            // loop.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Control)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Control);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // The NR entry comes first and the LTE entry second, matching cell indices 0 and 1 in
            // the editor setup; both are SISO at -85 dBm with noise off.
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

            // Option2 deployment is combined with EPS fallback enabled.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true
            };

            // A single subtest with a single 60 second time step is created.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // ToArray enumerates at once, so every CellSettings entry must be a
                            // TimeStepCellSettings, or Cast throws InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location set here is replaced later by the default reference
            // position of the inserted scenario.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Cplane,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            // All satellite edits below go to the copy returned here, and that copy is the object
            // inserted at index 0.
            IGnssTestScenario gnssScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();

            SatelliteCollection satellites = gnssScenario.SatellitesCollection;
            // Starting from all satellites deactivated, the steps below enable GPS 1, 17, 19, 23
            // and 28, each at -130.
            satellites.DeactivateAllSatellites();
            SpaceVehicleId id;
            id = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellites.SetSatellitePower(id, new PowerLog(-130));
            satellites[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 17);
            satellites.SetSatellitePower(id, new PowerLog(-130));
            satellites[id].IsSimulated = true;
            id = new SpaceVehicleId(GnssStandard.Gps, 19);
            satellites.SetSatellitePower(id, new PowerLog(-130));
            satellites[id].IsSimulated = true;
            // Satellites 19, 23 and 28 get the same multipath: -136.2 against a -130 direct path
            // is 6.2 dB weaker, with a 0.5 time shift and a -0.1 Hz Doppler shift.
            satellites[id].MultipathEnabled = true;
            satellites[id].MultipathPower = new PowerLog(-136.2);
            satellites[id].MultipathTimeShift = 0.5;
            satellites[id].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            id = new SpaceVehicleId(GnssStandard.Gps, 23);
            satellites.SetSatellitePower(id, new PowerLog(-130));
            satellites[id].IsSimulated = true;
            satellites[id].MultipathEnabled = true;
            satellites[id].MultipathPower = new PowerLog(-136.2);
            satellites[id].MultipathTimeShift = 0.5;
            satellites[id].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            id = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(id, new PowerLog(-130));
            satellites[id].IsSimulated = true;
            satellites[id].MultipathEnabled = true;
            satellites[id].MultipathPower = new PowerLog(-136.2);
            satellites[id].MultipathTimeShift = 0.5;
            satellites[id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);

            // The emergency call is both enabled and marked as mandatory.
            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This read comes after ActiveScenario is set, so the start time and time of day below
            // come from the scenario that is selected.
            IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Taking GPS time of week modulo 86400 seconds keeps only the time within the day; for
            // example, 200000 s gives 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS asks for 19 horizontal accuracy and a 20 s response. The limits below allow
            // 20.3 s and 101.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Time assistance is relative TOW, ETC reset is never sent, and a single-shot report
            // is requested.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RelativeTow;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Never;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off, even though sigma limits are filled in below.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random locations may lie up to 3000 m from the reference position and between 0 and
            // 500 m above sea level.
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Sc7Gps1cc;

            // The residual limits are null and the minimum number of residuals is 0. A pass or
            // fail is judged over 30 iterations.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sgm_50, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sgm_50, 100.0, 95.0)
                },
                NumberOfIterations = 30
            };

            // This runs only after every LbsSettings value above has been assigned, so it sees the
            // final scenario and measurement settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
