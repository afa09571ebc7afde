/*
 * Builds an LTE+NR (EN-DC) GNSS location signaling testcase: the constructor fills the metadata,
 * ConfigureTestplanEditor narrows the cell, band and parameter loops the test-plan editor offers,
 * and InitializeSettings writes the default settings. InitializeSettings depends on its order of
 * steps: cell settings exist before the time step casts them, both GNSS scenarios are inserted
 * before the active one is chosen and read, and LbsContainerGnssSupport receives the LbsSettings
 * only after every field above has been written. Two scenario copies are edited satellite by
 * satellite, each mixing direct-only and multipath satellites across GPS, Galileo and GLONASS.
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
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// LBS Signaling testcase 13.5_12: A-GPS & AGAL & AGLO Multi Path EN-DC Fr2 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_12 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_12()
        {
            // The same Guid serves as TestcaseId and as the key that ReleaseDefinition checks for
            // visibility, so changing it changes both.
            var testcaseId = new Guid("B44E8694-964B-45C5-A977-2B3DBE1D3146");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-12",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Multi Path EN-DC Fr2 CPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every step below dereferences the configurator.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in ConfigureTestplanEditor");

            // The LTE cell is set up at index 0 and the NR cell at index 1, the same order as the
            // CellSettings array built in InitializeSettings.
            var cellScenario = configurator
                .SetupCellScenario(2);
            
            var cellScenarioEnde = cellScenario.SetupEnDc(1, 1);

            cellScenarioEnde
                .SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            cellScenarioEnde
                .SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The Rnd branches are widened only when this availability check returns true; they
            // then allow all bandwidths and low, mid and high channels on both cells.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioEnde.SetupLteCell(0).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cellScenarioEnde.SetupNrCell(1).Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The normal loop is limited to four environmental conditions, while the Rnd branch
            // calls All.
            configurator
                .EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only A-GPS and A-Galileo are offered as positioning methods, in both the normal loop
            // and, through All, the Rnd branch.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.AssistedGps || x == GnssPositioningMethod.AssistedGalileo)
                .Rnd.All();

            // The protocol is pinned to the LPP message container in both the normal loop and the
            // Rnd branch, so neither path offers another protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.RrcLbsMessagesContainerLpp)
                .Rnd.Filter(x => x == SignalingProtocolType.RrcLbsMessagesContainerLpp);
        }

        protected override void InitializeSettings()
        {
            var s = Settings;
            s.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO in both directions, no noise, and a
                    // downlink power of minus 85 dBm, formed by negating dBm(85).
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                }
            };

            // Option3 is the EN-DC deployment matching the LTE plus NR cell pair above.
            s.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest with one 60-second time step; Cast throws InvalidCastException if any
            // cell settings object is not a TimeStepCellSettings.
            s.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = 60.sec(),
                            Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // This reference location is overwritten further down with scenario 0's default
            // reference position.
            s.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0.Meters()),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degree
            };

            // The predefined scenario is cast to IReadOnly to reach CreateWriteableCopy, and the
            // result is cast back to IGnssTestScenario; a result of any other type throws
            // InvalidCastException.
            var testScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12).CreateWriteableCopy();
            var satCollection = testScenario1.SatellitesCollection;
            // All satellites are deactivated first; the satellites named below are then given a
            // power and marked as simulated.
            satCollection.DeactivateAllSatellites();
            // The satel variable is reused for each satellite; every ID in this method passes -1
            // as its third argument.
            var satel = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            satCollection.SetSatellitePower(satel, -128.5.Dbm());
            satCollection[satel].IsSimulated = true;
            satel = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            satCollection.SetSatellitePower(satel, -128.5.Dbm());
            satCollection[satel].IsSimulated = true;
            // Multipath copies sit below their direct signal: GPS minus 134.7 against minus 128.5
            // dBm is 6.2 dB lower, Galileo 4.7 dB and GLONASS 12.7 dB, with the same 0.5 time
            // shift and -0.1 Doppler shift each time.
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -134.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            satel = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            satCollection.SetSatellitePower(satel, -127.dBm());
            satCollection[satel].IsSimulated = true;
            satel = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            satCollection.SetSatellitePower(satel, -127.dBm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -131.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            satel = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            satCollection.SetSatellitePower(satel, -131.dBm());
            satCollection[satel].IsSimulated = true;
            satel = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollection.SetSatellitePower(satel, -131.dBm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -143.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            // Scenario 1 is stored at index 0, the index later read for the reference location.
            s.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario1);

            // The second scenario uses other satellites: GPS 01 is direct-only and 08 has
            // multipath, both Galileo satellites have multipath, and GLONASS 10 is direct-only
            // while 20 has multipath. The literals 01 and 08 are plain decimal ints.
            var testScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12).CreateWriteableCopy();
            satCollection = testScenario2.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            satel = new SpaceVehicleId(GnssStandard.Gps, 01, -1);
            satCollection.SetSatellitePower(satel, -128.5.Dbm());
            satCollection[satel].IsSimulated = true;
            satel = new SpaceVehicleId(GnssStandard.Gps, 08, -1);
            satCollection.SetSatellitePower(satel, -128.5.Dbm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -134.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            satel = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            satCollection.SetSatellitePower(satel, -127.dBm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -131.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            satel = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            satCollection.SetSatellitePower(satel, -127.dBm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -131.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            satel = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satCollection.SetSatellitePower(satel, -131.dBm());
            satCollection[satel].IsSimulated = true;
            satel = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satCollection.SetSatellitePower(satel, -131.dBm());
            satCollection[satel].IsSimulated = true;
            satCollection[satel].MultipathEnabled = true;
            satCollection[satel].MultipathPower = -143.7.Dbm();
            satCollection[satel].MultipathTimeShift = 0.5;
            satCollection[satel].MultipathDopplerShift = -0.1;
            // Scenario 2 is stored at index 1, which ActiveScenario selects next.
            s.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario2);

            // Selecting index 1 makes GetActiveScenario return the second scenario, so the start
            // date and time of day below come from it.
            s.LbsSettings.GnssSettings.ActiveScenario = 1;
            var sce = s.LbsSettings.GnssSettings.GetActiveScenario();
            s.LbsSettings.GnssSettings.TestEnable = true;
            s.LbsSettings.GnssSettings.TestType = GnssTestType.TimeToFirstFix;
            s.LbsSettings.MeasurementSettings.ScenarioDateTime = sce.NominalStartTime;
            // The time of day is the GPS time of week modulo one day; for example, 200000 s minus
            // 2 × 86400 leaves 27200 s, or 07:33:20.
            s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(sce.NominalStartTime.GpsTimeOfWeek % 86400.0);
            
            s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is read from index 0, the first scenario, even though index 1
            // is active.
            s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance is allowed a maximum offset of 1.8 s and a 120-second time
            // jump.
            s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            s.LbsSettings.MeasurementSettings.TimeJump4ToD = 120.sec();
            // The LPP QoS asks for horizontal accuracy 19 and a 20-second response time.
            s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = 20.sec();
            s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Galileo;
            s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryNPositionings;
            s.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            s.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            s.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MultiplePath;

            // The response time limit of 20.3 s sits 0.3 s above the 20-second QoS response time
            // requested above.
            s.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = 20.3.sec(),
                HorizontalAccuracy = 101.3.Meters(),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.One, 50.0, 67.0),
                    new SigmaXitem(XSigma.One, 100, 95.0),
                },

                NumberOfIterations = 0
            };

            // Called last so the default container setup sees every LbsSettings value written
            // above.
            LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
        }
    }
}
