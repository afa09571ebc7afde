/*
 * Defines one NR standalone FR1 positioning testcase that combines GPS and BeiDou assistance. The
 * constructor fills the metadata. ConfigureTestplanEditor limits what the test plan can pick: one
 * FR1 NR cell, four environmental conditions, two positioning methods and two signaling protocols.
 * InitializeSettings then fills the shared Settings container with one cell, one subtest, two
 * six-satellite GNSS scenarios, measurement parameters and pass limits, in that order. It ends by
 * passing LbsSettings to LbsContainerGnssSupport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_10_B_UPL : LbsGnssSignalingTestcaseBase
    {  
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_10_B_UPL() 
        {
            // The same GUID serves as TestcaseId and as the key for the release visibility lookup,
            // so changing it affects both identity and visibility.
            var id = new Guid("1941D0E3-2315-4A7A-AB2D-DD1BFA5E028D");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-10_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Dynamic Range SA FR1 Uplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Checked before any setup, so a null configurator leaves the editor untouched.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator),
                    @"configurator is null in ConfigureTestplanEditor");
            }

            // The scenario is created with one cell, so index 0 below refers to that only cell.
            var cellScenario = configurator.SetupCellScenario(1);
            // Only FR1 bands are offered, and NrBand.None is excluded explicitly even if the FR1
            // list contains it.
            cellScenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The Rnd branch gets all bandwidths and low, mid and high channels only when the
            // availability check returns true; otherwise only the band filter above applies.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions are offered, and the Rnd branch receives the whole
            // filtered set through All().
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Lh
                             || x == EnvironmentalCondition.Nn
                             || x == EnvironmentalCondition.Ll
                             || x == EnvironmentalCondition.Ln)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Standalone
                             || x == GnssPositioningMethod.MsA)
                .Rnd.All();

            // Unlike the two loops above, the Rnd branch repeats the same filter instead of
            // calling All(), so it ends with the same two protocol types.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LppControlPlane
                             || x == SignalingProtocolType.Sui)
                .Rnd.Filter(x => x == SignalingProtocolType.LppControlPlane
                                 || x == SignalingProtocolType.Sui);
        }

        protected override void InitializeSettings()
        {
            var settings = Settings;

            #region LBSConformanceContainer
            // A single SISO NR cell with noise off and a downlink level of -85 dBm.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                // SA cell 1
                new NrCellSettings
                {
                    PhysicalCellId = 0,

                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,

                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };

            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One subtest holding one time step.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast runs when ToArray enumerates, so every CellSettings entry must
                            // be a TimeStepCellSettings or an InvalidCastException is thrown;
                            // CellSettings must also be assigned before this point.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                },
            };
            #endregion

            // The zero reference location is only a placeholder; it is replaced later from GNSS
            // scenario 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // Works on a writeable copy of the predefined scenario, so the shared read-only
            // template stays unchanged.
            var gnssScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10).CreateWriteableCopy();
            var satCollection1 = gnssScenario1.SatellitesCollection;
            // Starts from no active satellites. Six are then powered and marked simulated: one
            // strong and two weaker satellites per system (GPS -128.2, -146, -146; BeiDou -127.7,
            // -144, -144).
            satCollection1.DeactivateAllSatellites();
            var sv1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection1.SetSatellitePower(sv1, new PowerLog(-128.2));
            satCollection1[sv1].IsSimulated = true;
            var sv2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection1.SetSatellitePower(sv2, new PowerLog(-146));
            satCollection1[sv2].IsSimulated = true;
            var sv3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection1.SetSatellitePower(sv3, new PowerLog(-146));
            satCollection1[sv3].IsSimulated = true;
            var sv4 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCollection1.SetSatellitePower(sv4, new PowerLog(-127.7));
            satCollection1[sv4].IsSimulated = true;
            var sv5 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCollection1.SetSatellitePower(sv5, new PowerLog(-144));
            satCollection1[sv5].IsSimulated = true;
            var sv6 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satCollection1.SetSatellitePower(sv6, new PowerLog(-144));
            satCollection1[sv6].IsSimulated = true;
            // The first scenario goes in at index 0.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario1);

            // Second scenario, built the same way with other satellite numbers. Its strong BeiDou
            // satellite is set to -132.7 instead of -127.7.
            var gnssScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10).CreateWriteableCopy();
            var satCollection2 = gnssScenario2.SatellitesCollection;
            satCollection2.DeactivateAllSatellites();
            var sv2_1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(sv2_1, new PowerLog(-128.2));
            satCollection2[sv2_1].IsSimulated = true;
            var sv2_2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(sv2_2, new PowerLog(-146));
            satCollection2[sv2_2].IsSimulated = true;
            var sv2_3 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(sv2_3, new PowerLog(-146));
            satCollection2[sv2_3].IsSimulated = true;
            var sv2_4 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satCollection2.SetSatellitePower(sv2_4, new PowerLog(-132.7));
            satCollection2[sv2_4].IsSimulated = true;
            var sv2_5 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection2.SetSatellitePower(sv2_5, new PowerLog(-144));
            satCollection2[sv2_5].IsSimulated = true;
            var sv2_6 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection2.SetSatellitePower(sv2_6, new PowerLog(-144));
            satCollection2[sv2_6].IsSimulated = true;
            // The second scenario goes in at index 1, which ActiveScenario selects below.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenario2);

            // Index 1 makes the second scenario active, so its nominal start time drives the
            // measurement clock. The reference position at the next assignment still comes from
            // scenario 0.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var sce = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = sce.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 200000 s gives
            // 200000 - 2*86400 = 27200 s, which is 07:33:20.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(sce.NominalStartTime.GpsTimeOfWeek % 86400d);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Replaces the zero location set earlier with scenario 0's default reference position.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20 s response time requested in the LPP QoS element sits 0.3 s below the 20.3 s
            // ResponseTimeLimit set in the limits container.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsTimeOfWeek;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ResetOnlyInScenario1;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random test locations stay within 3000 m of the reference position and between 0 and
            // 500 m above sea level.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4;

            #region LbsSignaling_QualifyMethod
            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The residual
            // checks are neutral: the minimum count is 0 and both residual bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X1, 50, 67),
                    new SigmaXitem(XSigma.X1, 100, 95),
                },
                NumberOfIterations = 0
            };
            #endregion

            // Runs last so that it receives the LbsSettings container after every field above has
            // been set.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
