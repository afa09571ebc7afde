/*
 * Declares one LBS signaling test case with three parts. The constructor fills its metadata.
 * ConfigureTestplanEditor limits the editor to FR1 bands of one NR cell, four environmental
 * conditions, two positioning methods and LPP signaling. InitializeSettings fills the shared
 * Settings container: one NR cell, option-2 deployment, one subtest with a single 60-second time
 * step, control-plane LBS settings, and a copied GNSS scenario reduced to five simulated GPS
 * satellites. The scenario's nominal start then sets the timing, and reporting, altitude and
 * pass/fail limits follow before the default container setup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC151
{
    public sealed class LbsSignalingTestcase_KC151_Ts37_571_13_7_1_B : CmxPerf.Lbs.Common.LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC151_Ts37_571_13_7_1_B()
        {
            // The same id feeds both TestcaseId and the ReleaseDefinition visibility check, so the
            // release lookup always refers to this test case.
            var id = new Guid("3AD558BF-76FD-4A0E-9632-CD5A675BAFB7");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-1_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC151,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(
                    TimeSpan.FromMinutes(20),
                    TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }
        
        public override ITestMetadata Metadata { get; set; }
        
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every call below goes through configurator, so a null argument fails
            // here with a named parameter instead of deeper in the setup.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }
            
            // Requests a scenario with one cell; index 0 in the calls below addresses that single
            // NR cell.
            var scenario = configurator.SetupCellScenario(1);
            // Bands come from the FR1 enumeration with NrBand.None excluded, so the editor never
            // offers an empty band choice.
            scenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            
            // The extra R&D options are added only when the availability check returns true; the
            // calls reach the same cell 0 set up just above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0)
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }
            
            // Only the Nn, Ln, Ll and Lh conditions remain selectable, and Rnd.All applies the R&D
            // side to all of those kept.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Lh)
                .Rnd.All();
            
            // Standalone and Network are the only positioning methods kept for this case.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Standalone ||
                             x == GnssPositioningMethod.Network)
                .Rnd.All();
            
            // LPP is the only protocol, filtered on both the normal and the Rnd path, so neither
            // path can pick another protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LPP);
        }
        
        protected override void InitializeSettings()
        {
            // container refers to Settings, so every assignment below writes into the test case's
            // own settings.
            var container = Settings;
            
            /// CELL
            container.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };
            
            /// NETWORK DEPLOY
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            
            /// SUBTEST
            container.SubTests = new []
            {
                new SubTestContainer
                {
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Each time step reuses the cell settings through
                            // Cast<TimeStepCellSettings>; ToArray throws InvalidCastException if a
                            // cell object is not of that type.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            
            /// LBS
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(
                    latitude: 0.0,
                    longitude: 0.0,
                    altitude: 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Degree
            };
            
            // GNSS
            IGnssTestScenario gnssSetting = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1
                .CreateWriteableCopy();
            // The scenario is a writeable copy, so the satellite changes below alter only this
            // test's GNSS setup.
            SatelliteCollection satColl = gnssSetting.SatellitesCollection;
            // All satellites are deactivated first. Each of the five blocks below then sets one
            // GPS vehicle (7, 8, 17, 27, 28) to a power of -130 and marks it simulated. The braces
            // keep each block's sv variable separate.
            satColl.DeactivateAllSatellites();
            {
                var sv = new SpaceVehicleId(GnssStandard.Gps, 7);
                satColl.SetSatellitePower(sv, new PowerLog(-130));
                satColl[sv].IsSimulated = true;
            }
            {
                var sv = new SpaceVehicleId(GnssStandard.Gps, 8);
                satColl.SetSatellitePower(sv, new PowerLog(-130));
                satColl[sv].IsSimulated = true;
            }
            {
                var sv = new SpaceVehicleId(GnssStandard.Gps, 17);
                satColl.SetSatellitePower(sv, new PowerLog(-130));
                satColl[sv].IsSimulated = true;
            }
            {
                var sv = new SpaceVehicleId(GnssStandard.Gps, 27);
                satColl.SetSatellitePower(sv, new PowerLog(-130));
                satColl[sv].IsSimulated = true;
            }
            {
                var sv = new SpaceVehicleId(GnssStandard.Gps, 28);
                satColl.SetSatellitePower(sv, new PowerLog(-130));
                satColl[sv].IsSimulated = true;
            }
            
            // The copied scenario is inserted at index 0. The active scenario is then set and read
            // back, and its NominalStartTime drives the time settings that follow.
            container.LbsSettings.GnssSettings.InsertTestScenario(0, gnssSetting);
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.KC151_3GPP_SimulationOnly;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo one day. For example, 100000 s into
            // the week gives 100000 % 86400 = 13600 s, which is 03:46:40.
            container.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds((activeScenario.NominalStartTime.GpsTimeOfWeek % 86400.0)); 
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Replaces the reference location set in the LbsSettings initializer with the default
            // reference position of the scenario inserted at index 0.
            container.LbsSettings.ReferenceLocation =
                container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LocationServer;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Always;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            container.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            
            /// TEST CASE:
            container.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            // The reporting amount is Infinite and the interval is 2 seconds, so periodic reports
            // keep coming for the whole measurement.
            container.LbsSettings.MeasurementSettings.ReportingConfiguration =
                new LbsReportingConfiguration(
                    LbsReportingAmountLpp.Infinite,
                    LbsReportingIntervalLpp.Seconds2);
            // Together with the next two lines, this limits altitude to 0–500 m and the random
            // location offset to at most 3000 m from the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Case13_7_1__With_Tcf_3gpp_Gps_Has_Satellites_Type_Fix;
            
            // The limits hold a 2.5-second response time, a horizontal accuracy of 101.3 m and two
            // sigma entries, both tagged XSigma.LT67Percent, with value pairs 50/67 and 100/95.
            // The residual bounds are null and their counts are zero.
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.LT67Percent, 50.0, 67.0),
                    new SigmaXitem(XSigma.LT67Percent, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };
            
            // Runs last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
