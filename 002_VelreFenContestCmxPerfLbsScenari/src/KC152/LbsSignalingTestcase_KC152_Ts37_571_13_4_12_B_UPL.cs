/*
 * Defines one location-based signalling test case for a standalone NR FR1 cell with assisted GPS,
 * Galileo and GLONASS. The constructor fills the metadata. ConfigureTestplanEditor limits what the
 * test plan may loop over: bands, environmental conditions, positioning methods and protocols.
 * InitializeSettings builds the shared Settings container in a fixed order: one cell, then a
 * sub-test whose time step reuses that cell, then two satellite scenarios, measurement parameters
 * and pass limits. The defaults helper runs last, after LbsSettings is complete.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_12_B_UPL
        : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_12_B_UPL() : base()
        {
            // The same GUID serves as TestcaseId and as the key for the release visibility check.
            var testcaseId = new Guid("256E8A8B-B323-4C47-8118-12F68F08D11A");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-12_B_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer,Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL & A-GLO Dynamic Range SA FR1 Uplane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The argument is checked first because every step below calls into the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // One cell scenario is set up; NR cell index 0 is offered every FR1 band except
            // NrBand.None, with bandwidths from NrBandwidthPerCellProvider.
            ICellScenarioConfigurator scenario = configurator.SetupCellScenario(1);

            // NR Cell 1
            scenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // R&D options (all bandwidths, low/mid/high channels) are added only when the
            // availability provider returns true for this test case.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are offered, and the Rnd branch enables all of them.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            // Only two positioning methods are offered: stand-alone A-GPS and A-GPS with
            // A-GLONASS.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.StandAloneA_Gps || x == GnssPositioningMethod.StandAloneA_GpsA_Glonass)
                .Rnd.All();

            // The same two-protocol filter (LTE RRC, LTE LPP) is applied before and after Rnd, so
            // the R&D branch sees the same protocol set.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LTE_RRC || x == SignalingProtocolType.LTE_LPP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LTE_RRC || x == SignalingProtocolType.LTE_LPP);
        }

        protected override void InitializeSettings()
        {
            LbsConformanceContainer container = Settings;

            // Assigned before SubTests, because the time step below casts this array.
            container.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Single SISO cell with physical cell id 0, noise off and a -85 dBm downlink.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            // Option2 deployment without EPS fallback, matching the standalone NR setup.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            container.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException during
                            // ToArray if a cell entry is not a TimeStepCellSettings; the 60 s
                            // timeout bounds the only time step.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };


            // The zero reference location here is replaced later by scenario 0's default reference
            // position.
            container.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),

                SignalingTransport = SignalingTransportMethod.LppDecoded,

                AngleFormat = PositionAngleFormat.n22
            };

            // The edits below go to the writeable copy returned here, which is then inserted at
            // index 0.
            IGnssTestScenario GpsScenario1 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection sats1 = GpsScenario1.SatellitesCollection;
            // All satellites are deactivated first, then six are given a power and marked
            // simulated: GPS 20 at -128.2 dBm, Galileo 5 at -126.7 dBm, GLONASS 5 at -130.7 dBm,
            // and one satellite per system at -146.0 dBm.
            sats1.DeactivateAllSatellites();

            SpaceVehicleId s1 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            sats1.SetSatellitePower(s1, -128.2.dBm());
            sats1[s1].IsSimulated = true;

            SpaceVehicleId s2 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            sats1.SetSatellitePower(s2, -146.0.dBm());
            sats1[s2].IsSimulated = true;

            SpaceVehicleId s3 = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            sats1.SetSatellitePower(s3, -126.7.dBm());
            sats1[s3].IsSimulated = true;

            SpaceVehicleId s4 = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            sats1.SetSatellitePower(s4, -146.0.dBm());
            sats1[s4].IsSimulated = true;

            SpaceVehicleId s5 = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            sats1.SetSatellitePower(s5, -130.7.dBm());
            sats1[s5].IsSimulated = true;

            SpaceVehicleId s6 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            sats1.SetSatellitePower(s6, -146.0.dBm());
            sats1[s6].IsSimulated = true;

            container.LbsSettings.GnssSettings.InsertTestScenario(0, GpsScenario1);




            // Second scenario, inserted at index 1. GPS 1 at -128.2 dBm and GLONASS 10 at -130.7
            // dBm are the strong satellites; GPS 8, both Galileo satellites and GLONASS 20 are at
            // -146.0 dBm.
            IGnssTestScenario GpsScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12.CreateWriteableCopy();
            SatelliteCollection sats2 = GpsScenario2.SatellitesCollection;
            sats2.DeactivateAllSatellites();

            SpaceVehicleId s11 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sats2.SetSatellitePower(s11, -128.2.dBm());
            sats2[s11].IsSimulated = true;

            SpaceVehicleId s12 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            sats2.SetSatellitePower(s12, -146.0.dBm());
            sats2[s12].IsSimulated = true;

            SpaceVehicleId s13 = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            sats2.SetSatellitePower(s13, -146.0.dBm());
            sats2[s13].IsSimulated = true;

            SpaceVehicleId s14 = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            sats2.SetSatellitePower(s14, -146.0.dBm());
            sats2[s14].IsSimulated = true;

            SpaceVehicleId s15 = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            sats2.SetSatellitePower(s15, -130.7.dBm());
            sats2[s15].IsSimulated = true;

            SpaceVehicleId s16 = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            sats2.SetSatellitePower(s16, -146.0.dBm());
            sats2[s16].IsSimulated = true;
            container.LbsSettings.GnssSettings.InsertTestScenario(1, GpsScenario2);
            // Index 1 is made active, so FirstScenario is the second scenario and supplies the
            // start time below.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario FirstScenario = container.LbsSettings.GnssSettings.GetActiveScenario();

            container.LbsSettings.GnssSettings.TestEnable = true;
            container.LbsSettings.GnssSettings.TestType = GnssTestType.AutomotiveDynamicRange;
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = FirstScenario.NominalStartTime;
            // The time of week is reduced modulo 86400 s to a time of day; for example, 176400 s
            // gives 3600 s, which is 01:00.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(FirstScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // The start time is set to -1 here.
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference location comes from scenario index 0, not the active one.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day checks use an 1800 ms maximum offset and a 120 s jump. The LPP QoS
            // requests horizontal accuracy 19 and a 20 s response time. Assistance uses GSN time,
            // ETC resets are never sent and reporting is single shot.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GSNtime;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Never;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random test locations are kept between 0 and 500 m above sea level and within 3000 m
            // of the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TS_37_571_1_Annex_C1_8;
            // The limits allow a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks are off: the minimum count is 0 and both bounds are null. Two one-sigma
            // entries are listed: (50.0, 67.0) and (100.0, 95.0).
            container.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.One,50.0,67.0),
                    new SigmaXitem(XSigma.One,100.0,95.0),
                },
                NumberOfIterations = 0,
            };
            // Called last, so the defaults helper works on the LbsSettings assembled above.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
