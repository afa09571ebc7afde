/*
 * Defines one location-based signalling test case that runs on a single FR1 NR cell with GPS
 * assistance. The constructor fills the metadata. ConfigureTestplanEditor narrows the choices
 * offered in the test plan: bands, environmental conditions, positioning methods and protocol.
 * InitializeSettings then builds the cell, network, sub-test, GNSS and limit settings. It builds
 * two GNSS scenarios with six GPS satellites each, inserts them at indexes 0 and 1, and makes
 * index 1 active. Timing is read from the active scenario, while the reference location is read
 * from scenario 0.
 */
using System;
using System.Collections.Generic;

using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using Semver;

using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_4_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_4_B()
        {
            // The same Guid feeds TestcaseId and the ReleaseDefinition lookup, so changing it
            // changes both the identity of the test and whether it is visible.
            var testcaseId = new Guid("DCF84CE6-4C9B-4F2F-9A16-2CB7E3253B3C");
            // SemVersion.Parse with SemVersionStyles.Strict throws while constructing if
            // GitVersionInformation.SemVer is not a strict semantic version.
            Metadata = new TestMetadata
            {
                 //---------------------------------------------------------------
                 // user editable test case data, auto-filled, if not stated here
                 //---------------------------------------------------------------
                 TestcaseNumber = "13.4-4_B",
                 TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                 TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range SA FR1 Cplane",
                 TestcaseId = testcaseId,
                 RadioAccessTechnologies = "Nr",
                 RsProductInformation = Products.KC152,
                 SpecificationData = Specifications.Ts37_571_1,
                 IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                 RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                 IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned in the constructor, so the base class sees filled metadata as soon as
        /// construction finishes.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call so that no partial configuration
            // is applied.
            if(configurator == null)
            {
                 throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Only one cell is requested, so index 0 is the only valid cell index in the calls
            // below.
            var scenario = configurator.SetupCellScenario(numberOfCells: 1);

            // A band stays selectable only if it is among the FR1 enum values and is not
            // NrBand.None.
            scenario.SetupNrCell(cellIndex:0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, the same cell 0 also gets every bandwidth and
            // low, mid and high channel types, but only through the Rnd branch.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Offers four environmental conditions (Nn, Ll, Ln, Lh). The following loops limit
            // positioning methods to Msa and Msb and the protocol to LteRrc, and each filter is
            // repeated on the Rnd branch.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => (x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln) || x == EnvironmentalCondition.Lh).Rnd.All();
            // Y Dimension
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x=>(x == GnssPositioningMethod.Msa || x == GnssPositioningMethod.Msb)).Rnd.All();
            
            // X Dimension
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LteRrc).Rnd.Filter(x => x == SignalingProtocolType.LteRrc);
        }

        protected override void InitializeSettings()
        {
                       // A single NR cell with one antenna in each direction, noise off and a
                       // downlink power of -85 dBm.
                       Settings.CellSettings = new ICellSettingsCommon[] {new NrCellSettings

                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option2 with EpsFallBack off keeps the UE on the NR cell without falling back to
            // EPS.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test with one 60-second time step. Its cells are cast from
            // Settings.CellSettings, so CellSettings must be assigned first, and Cast throws
            // InvalidCastException if an element is not a TimeStepCellSettings.
            Settings.SubTests = new[]
           {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            Settings.LbsSettings = new LbsSettingsContainer();
            // This zero location is only a placeholder, because ReferenceLocation is overwritten
            // from scenario 0 further down.
            Settings.LbsSettings.ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d));
            Settings.LbsSettings.SignalingTransport = SignalingTransportMethod.Ipdl;
            Settings.LbsSettings.AngleFormat = PositionAngleFormat.DecimalDegree;

            // The edits are made on the object returned by CreateWriteableCopy. All satellites are
            // first deactivated, and then six GPS satellites are powered and simulated: 1 and 11
            // at -128.2 and 17, 19, 23 and 28 at -146, which is a gap of 17.8.
            var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            var satCollection = scenario.SatellitesCollection;
            satCollection.DeactivateAllSatellites();
            var sv1= new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection.SetSatellitePower(sv1, new PowerLog(-128.2));
            satCollection[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satCollection.SetSatellitePower(sv2, new PowerLog(-128.2));
            satCollection[sv2].IsSimulated = true;
            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection.SetSatellitePower(sv3, new PowerLog(-146d));
            satCollection[sv3].IsSimulated = true;
            var sv4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satCollection.SetSatellitePower(sv4, new PowerLog(-146d));
            satCollection[sv4].IsSimulated = true;
            var sv5_ = new SpaceVehicleId(GnssStandard.Gps, 23);
            satCollection.SetSatellitePower(sv5_, new PowerLog(-146d));
            satCollection[sv5_].IsSimulated = true;
            var sv6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(sv6, new PowerLog(-146d));
            satCollection[sv6].IsSimulated = true;
            
            // Goes into index 0, which is the scenario used later for ReferenceLocation.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // The second scenario follows the same pattern with GPS 1 and 7 at -128.2 and 8, 17,
            // 27 and 28 at -146.
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            var satCollection1 = scenario1.SatellitesCollection;
            satCollection1.DeactivateAllSatellites();
            var sv1_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection1.SetSatellitePower(sv1_1, new PowerLog(-128.2));
            satCollection1[sv1_1].IsSimulated = true;
            var sv2_1 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCollection1.SetSatellitePower(sv2_1, new PowerLog(-128.2));
            satCollection1[sv2_1].IsSimulated = true;
            var sv3_1 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection1.SetSatellitePower(sv3_1, new PowerLog(-146d));
            satCollection1[sv3_1].IsSimulated = true;
            var sv4_1 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection1.SetSatellitePower(sv4_1, new PowerLog(-146d));
            satCollection1[sv4_1].IsSimulated = true;
            var sv5_1 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCollection1.SetSatellitePower(sv5_1, new PowerLog(-146d));
            satCollection1[sv5_1].IsSimulated = true;
            var sv6_1 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection1.SetSatellitePower(sv6_1, new PowerLog(-146d));
            satCollection1[sv6_1].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario1);
            // Index 1 is made active, so GetActiveScenario returns scenario1. This only works
            // after both scenarios have been inserted.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssTestScenario.NominalStartTime;
            // Taking time of week modulo 86400 seconds per day gives the second of the day. For
            // example, 190000 gives 190000 - 172800 = 17200 s, which is 04:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The location is taken from scenario 0, even though scenario 1 is the active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day offset is capped at 1.8 s, and the time jump is 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The requested QoS is a horizontal accuracy of 19 and a response time of 20 s. The
            // response time limit set below is 20.3 s, which leaves 0.3 s of slack.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Known;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterEachMeasurementBlock;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Mp4;
            // L1 and L5 go into the list, and that same list object is then stored as the Gps
            // entry, so any later change to the list also shows in the dictionary. Dictionary.Add
            // throws if a Gps key is already present.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true;        
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            
            // Pass limits of 20.3 s response time and 101.3 m horizontal accuracy. Residual limits
            // are left null with zero minimum residuals and zero iterations, and sigma limits are
            // given as two X2 items.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                 ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                 HorizontalAccuracy = Length.FromMeters(101.3),
                 MinimumNumberOfResiduals = 0,
                 MaximumResidual = null,
                 MinimumResidual = null,
                 SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>{new SigmaXitem(XSigma.X2,50,67), new SigmaXitem(XSigma.X2,100,95) },
                 NumberOfIterations = 0,
                  

            };

            // Called last, so it receives the LbsSettings container after every assignment above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);

        }
    }
}
