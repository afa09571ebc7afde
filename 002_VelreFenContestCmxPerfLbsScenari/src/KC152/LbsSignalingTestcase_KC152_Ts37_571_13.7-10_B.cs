/*
 * Defines one location-services signaling test case for a single standalone NR FR1 cell with a
 * moving GNSS scenario that mixes GPS and BeiDou satellites. The constructor fills fixed metadata,
 * ConfigureTestplanEditor narrows the choices the test plan editor offers, and InitializeSettings
 * builds the cell, network, sub-test, LBS measurement and limit settings. InitializeSettings
 * depends on its order: cell settings must exist before the time step reuses them, the GNSS
 * scenario must be inserted before the active scenario is read, and the container default
 * initialization runs last on the finished LbsSettings.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using PropertyContainer;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    /// Sealed test case on the GNSS signaling base; it supplies only metadata, editor filters and
    /// initial settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_10_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_10_B()
        {
            // The same GUID serves as TestcaseId and as the key for the release-visibility lookup,
            // so changing it affects both.
            var id = new Guid(@"EC3C911D-8987-43D3-9008-20FA0AA13123");

            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-10_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,

                // Adding missing information to the metadata
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Assigned once in the constructor; the setter lets callers replace it.
        /// </summary>
        public sealed override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, because every step below calls into the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // One cell scenario is requested, and index 0 below refers to its only NR cell.
            var cellScenario = configurator.SetupCellScenario(1u);

            cellScenario.SetupNrCell(0)
                        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                        .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // R&D options are added only when the availability check returns true: all bandwidths
            // and low, mid and high channel types for cell 0; Nop closes the chain.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths()
                                .SetChannelTypeLowMidHigh()
                                .Nop();
            }

            // Four environmental conditions are offered, and the R&D part selects all of the
            // offered values.
            configurator.EnumLoop<EnvironmentalCondition>()
                            .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll ||
                            x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                            .Rnd.All();

            // Both the MS-assisted and MS-based positioning methods are offered and selected.
            configurator.EnumLoop<GnssPositioningMethod>()
                            .Filter(x => x == GnssPositioningMethod.MsAssistedGnss ||
                            x == GnssPositioningMethod.MsBasedGnss)
                            .Rnd.All();

            // LPP is the only protocol offered, which matches the Lpp signaling transport set in
            // InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                            .Filter(x => x == SignalingProtocolType.Lpp)
                            .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        } // ConfigureTestplanEditor

        protected override void InitializeSettings()
        {
            // One NR cell with SISO in both directions, noise disabled and -85 dBm downlink power.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0u,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }
            };

            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            this.Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Dec
            };

            // The changes below are applied to the object returned by CreateWriteableCopy, and
            // that object is then inserted into the GNSS settings.
            IGnssTestScenario scenario = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest10.CreateWriteableCopy();
            SatelliteCollection satellites = scenario.SatellitesCollection;

            // Everything is switched off first, so exactly the six satellites enabled below are
            // simulated: three GPS and three BeiDou.
            satellites.DeactivateAllSatellites();

            // GPS
            SpaceVehicleId gps1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // For each satellite, power is set first and then IsSimulated is turned on; the three
            // GPS satellites all use -128.5.
            satellites.SetSatellitePower(gps1, new PowerLog(-128.5));
            satellites[gps1].IsSimulated = true;

            SpaceVehicleId gps8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellites.SetSatellitePower(gps8, new PowerLog(-128.5));
            satellites[gps8].IsSimulated = true;

            SpaceVehicleId gps26 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
            satellites.SetSatellitePower(gps26, new PowerLog(-128.5));
            satellites[gps26].IsSimulated = true;

            // Beidou
            SpaceVehicleId bei15 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
            // The three BeiDou satellites all use -133.0.
            satellites.SetSatellitePower(bei15, new PowerLog(-133.0));
            satellites[bei15].IsSimulated = true;

            SpaceVehicleId bei25 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellites.SetSatellitePower(bei25, new PowerLog(-133.0));
            satellites[bei25].IsSimulated = true;

            SpaceVehicleId bei27 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellites.SetSatellitePower(bei27, new PowerLog(-133.0));
            satellites[bei27].IsSimulated = true;

            // GetTestScenario(0) later reads the scenario inserted at position 0.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Initialize share settings
            var activeScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();
            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            // The measurement start date and time follow the active scenario's nominal start.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400 seconds per day; for example,
            // 100000 s gives 13600 s, which is 03:46:40.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            // The requested 2 s response time is below the 2.5 s ResponseTimeLimit set in the
            // limits container.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2d);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CdmaSystemTiming;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FixRequest;
            // This enables the sigma check that uses the Sigma1 and Sigma2 horizontal accuracy
            // items in the limits.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            this.Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900d);
            // A fix response has 240 s to arrive before it times out.
            this.Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240d);

            // Reporting never stops by count, and the 2 s interval over the 900 s moving
            // measurement gives 450 reporting intervals.
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            // Random test locations lie between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Tc6_Rrc_Idle_And_A_Gps;

            // Initialize limit settings
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma2, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };

            // Runs after all shared and limit settings are assigned, so the default container
            // initialization sees the finished LbsSettings.
            PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
