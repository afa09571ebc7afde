/*
 * Defines one location-based-services signaling test case for an LTE-plus-NR FR1 dual-connectivity
 * cell setup in which GPS and BeiDou satellites are simulated. The constructor fixes the test
 * metadata. ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and signaling protocols the test plan editor offers. InitializeSettings fills the shared
 * Settings object with the cell, network, sub-test and LBS values, builds two GNSS scenarios with
 * chosen satellites and powers, selects the second as active, derives timing from it and sets pass
 * limits. It then passes the finished LBS settings to LbsContainerGnssSupport.
 */
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using System.Diagnostics.CodeAnalysis;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using System.Linq;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed test case built on LbsGnssSignalingTestcaseBase; it overrides the metadata, the test
    /// plan editor setup and the settings initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_3_10_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC112_Ts37_571_13_3_10_UPL()
        {
            // The same Guid is used as TestcaseId and as the key for
            // ReleaseDefinition.IsInRelease, so changing it changes both the identity and the
            // visibility.
            var testcaseId = new Guid("F93BF75E-3135-4E53-B82B-5E5269FBB956");

            // The version comes from GitVersionInformation.SemVer and is parsed with
            // SemVersionStyles.Strict, so a version string that is not strict semantic versioning
            // makes Parse throw while the object is being constructed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.3-10_UPL",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Nominal Accuracy EN-DC Fr1 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with a named argument, so none of the configurator calls below ever run
            // on null.
            if (configurator == null) throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // Two cells are set up. Index 0 is configured as LTE and index 1 as NR, which matches
            // the order of the CellSettings array built in InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            cellScenario.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // The extra bandwidth and low, mid and high channel options are added to both cells
            // only when the provider reports R&D availability for this test case. Otherwise the
            // band setup above stands unchanged.
            if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                //Enable all bandwidths for RnD purpose
                cellScenario.SetupLteCell(0).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                    .Nop();
                cellScenario.SetupNrCell(1).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // The environmental-condition loop is limited to Nn, Ll, Ln and Lh, and All() is then
            // applied on its Rnd branch.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Ue_based || x == GnssPositioningMethod.Ue_assisted)
                .Rnd.All();

            // Lpp and Lpp_Oma are the only protocols on both the normal and the Rnd branch, so the
            // R&D path offers no further protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpp_Oma)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.Lpp_Oma);
        }

        protected override void InitializeSettings()
        {
            var settings = Settings;
            // Element 0 is LTE and element 1 is NR, matching cells 0 and 1 in
            // ConfigureTestplanEditor. Both cells use physical cell ID 0, SISO in both directions,
            // no noise and −85 dBm downlink power.
            settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85d).dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -(85d).dBm()
                }
            };

            // Option3 is the deployment used with the LTE anchor plus NR cell pair configured
            // above.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one 60-second time step. Cast<TimeStepCellSettings> throws
            // InvalidCastException when ToArray runs if any cell-settings element is not a
            // TimeStepCellSettings.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero reference location is replaced further down by the default reference
            // position of the scenario at index 0.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.USPL,
                AngleFormat = PositionAngleFormat.Decimal
            };

            //GNSS scenario 1
            IGnssTestScenario tsScenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();

            // All satellites are deactivated first. Then three GPS and three BeiDou vehicles each
            // get a power and IsSimulated set to true.
            var satCollection = tsScenario1.SatellitesCollection;
            satCollection.DeactivateAllSatellites();

            var svId1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            // GPS vehicles in this scenario use −128.5, BeiDou 1 uses −128, and BeiDou 7 and 21
            // use −133.
            satCollection.SetSatellitePower(svId1, new PowerLog(-128.5));
            satCollection[svId1].IsSimulated = true;

            var svId2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(svId2, new PowerLog(-128.5));
            satCollection[svId2].IsSimulated = true;

            var svId3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(svId3, new PowerLog(-128.5));
            satCollection[svId3].IsSimulated = true;

            var svId4 = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCollection.SetSatellitePower(svId4, new PowerLog(-128));
            satCollection[svId4].IsSimulated = true;

            var svId5 = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCollection.SetSatellitePower(svId5, new PowerLog(-133));
            satCollection[svId5].IsSimulated = true;

            var svId6 = new SpaceVehicleId(GnssStandard.Beidou, 21);
            satCollection.SetSatellitePower(svId6, new PowerLog(-133));
            satCollection[svId6].IsSimulated = true;

            // This scenario is stored at index 0, which GetTestScenario(0) reads back further down
            // for the reference position.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, tsScenario1);

            // GNSS scenario 2
            IGnssTestScenario tsScenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();

            var satCollection2 = tsScenario2.SatellitesCollection;
            // Same pattern as scenario 1 with other vehicles: three GPS vehicles at −128.5 and
            // three BeiDou vehicles at −133.
            satCollection2.DeactivateAllSatellites();

            var svId7 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(svId7, new PowerLog(-128.5));
            satCollection2[svId7].IsSimulated = true;

            var svId8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(svId8, new PowerLog(-128.5));
            satCollection2[svId8].IsSimulated = true;

            var svId9 = new SpaceVehicleId(GnssStandard.Gps, 26);
            satCollection2.SetSatellitePower(svId9, new PowerLog(-128.5));
            satCollection2[svId9].IsSimulated = true;

            var svId10 = new SpaceVehicleId(GnssStandard.Beidou, 15);
            satCollection2.SetSatellitePower(svId10, new PowerLog(-133));
            satCollection2[svId10].IsSimulated = true;

            var svId11 = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection2.SetSatellitePower(svId11, new PowerLog(-133));
            satCollection2[svId11].IsSimulated = true;

            var svId12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection2.SetSatellitePower(svId12, new PowerLog(-133));
            satCollection2[svId12].IsSimulated = true;

            // Stored at index 1, the index that ActiveScenario selects next.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, tsScenario2);

            // activate TC3GPP
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This runs after ActiveScenario is set to 1, so tsScenario1 now holds what
            // GetActiveScenario returns, not the first scenario built above. The start time and
            // time of day below therefore come from that active scenario.
            tsScenario1 = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.UeBased3Gpp;
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = tsScenario1.NominalStartTime;
            // Reduces the GPS time of week to seconds within one day (86400 s). For example,
            // 176400 s into the week gives 176400 % 86400 = 3600, so the time of day is 01:00:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(tsScenario1.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0D;
            // The reference position is read from the scenario at index 0, even though the timing
            // above comes from the active scenario.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Prerecorded;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SendOnceBeforeAllSessions;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Bounds the altitude to 0–500 m and limits the random offset from the reference
            // position to 3000 m.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = (0d).Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = (500d).Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = (3000d).Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.FullTestSuite;

            // The response-time limit of 20.3 s sits just above the 20 s response time requested
            // in the LPP QoS element. The horizontal accuracy limit is 16.3 m.
            // MinimumNumberOfResiduals is 0 and both residual bounds are null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0U,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.x0, 50, 67),
                    new SigmaXitem(XSigma.x0, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Called last, after every LBS field above has been assigned. The method name is used
            // as it stands.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
