/*
 * Defines one location-signaling test case that runs a GNSS moving scenario with periodic
 * reporting over the control plane on a single NR FR1 cell. The constructor fills the test
 * metadata. ConfigureTestplanEditor limits the bands, environmental conditions, positioning
 * methods and protocols the test plan offers. InitializeSettings builds the cell, network,
 * sub-test, location and limit settings in an order that matters: it copies a predefined GNSS
 * scenario and reduces it to six simulated satellites. It then installs the copy and takes the
 * start time and reference position from the installed scenarios before setting the limits and
 * running the default-container initialization.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// A-GPS &amp; A-GLO &amp; A-BDS Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_11_B : LbsGnssSignalingTestcaseBase
    {
        // constructor
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_11_B()
        {
            // The same Guid serves as TestcaseId and as the key for the release visibility check,
            // so changing it affects both.
            var testId = new Guid("04192E56-09C1-45AD-9EF2-3BCA78E03C9D");
            // The version is parsed in strict mode from the build's semantic version string, and
            // the Semver library throws if that string is not strict SemVer.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-11_B",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO & A-BDS Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }
        /// <summary>
        /// Assigned once in the constructor, but the setter is public, so callers can replace it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails before any cell or loop setup is applied.
            if(configurator == null) { throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor"); }
            // A scenario with one cell; index 0 below is that cell, which matches the single
            // NrCellSettings entry built in InitializeSettings.
            ICellScenarioConfigurator cells = configurator.SetupCellScenario(1);
            // Only FR1 bands are offered, and NrBand.None is excluded explicitly even if the FR1
            // list contains it.
            cells.SetupNrCell(0)
            .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
            .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
            // The extra Rnd options on the cell are added only when this availability check
            // returns true; otherwise only the filtered bands apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cells.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }
            // Only these four environmental conditions can be selected, and the Rnd branch takes
            // all of them.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(z => z is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh).Rnd.All();
            // Positioning-method choice is limited to AGPS and AGLONASS.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(z => z is GnssPositioningMethod.AGPS or GnssPositioningMethod.AGLONASS).Rnd.All();
            // LPP is the only protocol offered on both the normal and the Rnd path.
            configurator.EnumLoop<SignalingProtocolType>().Filter(z => z == SignalingProtocolType.Lpp).Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Cell settings must be set before SubTests, because the time step below casts this
            // same array.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Single SISO cell with noise off, matching the one cell configured in the
                    // test plan editor.
                    PhysicalCellId=0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(), // according to Ts14_1 Sub clause 4.3.3.3
                },
            };
            // EPS fallback is switched off for this deployment option.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };
            Settings.SubTests = new SubTestContainer[] {
                new SubTestContainer
                {
                    // One time step with a 60 s timeout; Cast<TimeStepCellSettings> throws
                    // InvalidCastException during ToArray if a cell settings object is not of that
                    // type.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    },
                },
            };
            // The zero reference location here is only a placeholder, because it is overwritten
            // from the inserted scenario further down.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.CPlane,
                AngleFormat = PositionAngleFormat.Decimal,
            };

            // All satellite changes go to the object returned by CreateWriteableCopy, not to the
            // static predefined scenario.
            IGnssTestScenario scenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest11.CreateWriteableCopy();
            SatelliteCollection satellitesCollection = scenario.SatellitesCollection;
            // Everything is switched off first, so only the six satellites configured below take
            // part: two each for GPS, GLONASS and BeiDou.
            satellitesCollection.DeactivateAllSatellites();
            SpaceVehicleId refSatelliteGpsPrimary = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            // Power is set before the satellite is marked as simulated; each pair within a system
            // gets the same power.
            satellitesCollection.SetSatellitePower(refSatelliteGpsPrimary, new PowerLog(-128.5));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteGpsPrimary].IsSimulated = true;

            SpaceVehicleId refSatelliteGpsSecondary = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesCollection.SetSatellitePower(refSatelliteGpsSecondary, new PowerLog(-128.5));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteGpsSecondary].IsSimulated = true;

            SpaceVehicleId refSatelliteGloPrimary = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            satellitesCollection.SetSatellitePower(refSatelliteGloPrimary, new PowerLog(-131.0));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteGloPrimary].IsSimulated = true;

            SpaceVehicleId refSatelliteGloSecondary = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            satellitesCollection.SetSatellitePower(refSatelliteGloSecondary, new PowerLog(-131.0));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteGloSecondary].IsSimulated = true;

            SpaceVehicleId refSatelliteBeiduoPrimary = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
            satellitesCollection.SetSatellitePower(refSatelliteBeiduoPrimary, new PowerLog(-133.0));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteBeiduoPrimary].IsSimulated = true;

            SpaceVehicleId refSatelliteBeiduoSecondary = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
            satellitesCollection.SetSatellitePower(refSatelliteBeiduoSecondary, new PowerLog(-133.0));  // P/N: KC152 0868.8436.14, Page: 2, Row: 31
            satellitesCollection[refSatelliteBeiduoSecondary].IsSimulated = true;

            // The copy is inserted at index 0, and GetActiveScenario afterwards supplies the
            // nominal start time used for the measurement settings.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Report;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week modulo 86400 gives the seconds into the day; for example, 90000
            // s of week becomes 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1.0;    // due to related issue in automatic SoM config try to mimize SoM offset
            // Replaces the zero placeholder with the default reference position of the scenario at
            // index 0, which is the copy inserted above.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Tolerance and jump size for the time-of-day handling.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;   //Ts37.351 ch3.14.10 (QoS for Horizontal Accuracy 13)
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Assisted;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.UnlessUnexpectedMancoverHasOccured;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // Sets a 900 s moving-scenario measurement with a 240 s fix timeout, and LPP reporting
            // at 2 s intervals with an infinite amount.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            // Random test positions are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestSubclause7Case6;

            // The pass criteria are a 2.5 s response time and 51.3 m horizontal accuracy,
            // evaluated through the sigma list because UseSigmaEvaluation is on above; residual
            // checks are disabled with zero counts and null bounds.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5), // cmw-issue: value equal to given ts does not work
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {new SigmaXitem(XSigma.Sigma67, 50, 67.0),
                    new SigmaXitem(XSigma.Sigma67, 100, 95.0)},
                NumberOfIterations = 0,
            };
            // Runs last, so it sees every LbsSettings value assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
