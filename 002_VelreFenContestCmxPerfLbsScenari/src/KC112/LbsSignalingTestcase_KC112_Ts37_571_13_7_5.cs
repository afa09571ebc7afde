/*
 * Defines one LBS signalling testcase with three parts: metadata set in the constructor, limits on
 * what a user may edit in the testplan editor, and a full set of simulator values written into the
 * inherited Settings object. InitializeSettings builds, in order, two cells (one LTE and one NR),
 * EN-DC network settings, a single subtest and a writeable copy of a predefined GNSS scenario with
 * three GPS and three GLONASS satellites. It then sets the timing, LPP reporting and pass/fail
 * limits, and ends by handing the LBS settings to LbsContainerGnssSupport. The editor options (LPP
 * only, FR1 NR bands) match the values chosen in InitializeSettings.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using Enumerations = VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using System.Collections.Generic;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// LBS 13.7--5: A-GPS & A-GLO Moving scenario and periodic update EN-DC Fr1 CPlane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_7_5 : LbsGnssSignalingTestcaseBase
    {
        #region Construction

        /// <summary>
        /// creates a new instance of the testcase.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_7_5()
        {
            // The same Guid serves as TestcaseId and as the key for ReleaseDefinition.IsInRelease,
            // so changing it changes both the identity and the visibility of the testcase.
            var testcaseGuid = new Guid("81A68725-2203-443C-BB6D-C1C6984181A5");

            // With SemVersionStyles.Strict, Semver's Parse throws when
            // GitVersionInformation.SemVer is not a strictly formed version, so a bad build
            // version fails here at construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-5",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Moving scenario and periodic update EN-DC Fr1 CPlane",
                TestcaseId = testcaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #endregion

        #region ITestcase implementation

        /// <summary>
        /// Gets the testcase metadata
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testplan editor to allow the testcase user to edit specific setup and test parameters
        /// </summary>
        /// <param name="configurator">The testplan editor configurator</param>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call dereferences it.
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // The scenario is built with two cells, which lines up with the two entries placed in
            // Settings.CellSettings in InitializeSettings.
            var cellConfigurator = configurator.SetupCellScenario(2);
            var cellEnDcConfigurator = cellConfigurator.SetupEnDc(1, 1);

            cellEnDcConfigurator.SetupLteCell().SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Offers only FR1 NR bands; the explicit NrBand.None check keeps None out even if the
            // FR1 list contains it.
            cellEnDcConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // These extra bandwidth and low/mid/high channel options exist only when R&D
            // availability is reported for the testcase.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellEnDcConfigurator.SetupLteCell().Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellEnDcConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only the four environmental conditions Nn, Ll, Ln and Lh can be chosen; the Rnd call
            // acts on that same filtered loop.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Gnss || x == GnssPositioningMethod.Agps)
                .Rnd.All();

            // LPP is the only protocol offered in both the normal and the Rnd filter, which
            // matches the LPP transport set in InitializeSettings.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Initializes the LBS simulator settings with default values.
        /// </summary>
        protected override void InitializeSettings()
        {
            #region LBS and NAS settings for call setup

            // The LTE and NR cells share PCI 0, SISO in both directions, no noise and -85 dBm.
            // Every entry must also be a TimeStepCellSettings, because the Cast at the time step
            // throws InvalidCastException for any element that is not.
            Settings.CellSettings = new ICellSettingsCommon[] {
                new LteCellSettings { PhysicalCellId=0, DownlinkAntennaSystem= Enumerations.AntennaSystem.Siso, UplinkAntennaSystem=Enumerations.AntennaSystem.Siso, NoiseEnabled=false, DownlinkPower=-85d.dBm() },
                new NrCellSettings { PhysicalCellId=0, DownlinkAntennaSystem= Enumerations.AntennaSystem.Siso, UplinkAntennaSystem=Enumerations.AntennaSystem.Siso, NoiseEnabled=false, DownlinkPower=-85d.dBm() }
            };


            // Option3 is the EN-DC deployment, with LTE as anchor and NR as secondary. This
            // matches the EN-DC cell setup in the editor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };


            #endregion

            // There is exactly one subtest, and it holds a single time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast on reference types yields the same instances, so this time step
                            // shares its cell objects with Settings.CellSettings, and later edits
                            // to either array's elements show up in both.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            #region LBS specific settings

            // here I need only Test Scenario 5, which is TS37.571_1, Annex B.5.1
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: 0.Degrees(), longitude: 0.Degrees(), altitude: 0.Meters()),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.AngleDegrees
            };
            // All satellite edits below go to the copy returned here, not to the static scenario
            // member itself.
            var gnssScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest5.CreateWriteableCopy();

            var smcSatelliteCollection = gnssScenario.SatellitesCollection;
            // All satellites are switched off first, so only the six enabled below are simulated.
            // Each of the six gets a power and IsSimulated = true.
            smcSatelliteCollection.DeactivateAllSatellites();

            // enable all GPS satellites which take part in the scenario
            var satable1Gps = new SpaceVehicleId { Gnss = GnssStandard.Gps, Id = 1, GnssSignalId = -1 };
            // The three GPS satellites all use -128.5, while the GLONASS satellites further down
            // use -131.0.
            smcSatelliteCollection.SetSatellitePower(satable1Gps, new PowerLog(-128.5));
            smcSatelliteCollection[satable1Gps].IsSimulated = true;

            var satable8Gps = new SpaceVehicleId { Gnss = GnssStandard.Gps, Id = 8, GnssSignalId = -1 };
            smcSatelliteCollection.SetSatellitePower(satable8Gps, new PowerLog(-128.5));
            smcSatelliteCollection[satable8Gps].IsSimulated = true;

            var satable26Gps = new SpaceVehicleId { Gnss = GnssStandard.Gps, Id = 26, GnssSignalId = -1 };
            smcSatelliteCollection.SetSatellitePower(satable26Gps, new PowerLog(-128.5));
            smcSatelliteCollection[satable26Gps].IsSimulated = true;

            // enable all Glonass satellites as defined in Annex B.5
            var satable8Gnss = new SpaceVehicleId { Gnss = GnssStandard.Glonass, Id = 8, GnssSignalId = -1 };
            // Despite the Gnss suffix in these variable names, the three satellites here are
            // GLONASS.
            smcSatelliteCollection.SetSatellitePower(satable8Gnss, new PowerLog(-131.0));
            smcSatelliteCollection[satable8Gnss].IsSimulated = true;

            var satable10Gnss = new SpaceVehicleId { Gnss = GnssStandard.Glonass, Id = 10, GnssSignalId = -1 };
            smcSatelliteCollection.SetSatellitePower(satable10Gnss, new PowerLog(-131.0));
            smcSatelliteCollection[satable10Gnss].IsSimulated = true;

            var satable20Gnss = new SpaceVehicleId { Gnss = GnssStandard.Glonass, Id = 20, GnssSignalId = -1 };
            smcSatelliteCollection.SetSatellitePower(satable20Gnss, new PowerLog(-131.0));
            smcSatelliteCollection[satable20Gnss].IsSimulated = true;

            // The copy goes in at index 0, and GetActiveScenario, called after ActiveScenario is
            // set, supplies the start time that drives the date and time-of-day values below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeGnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TestCase3Gpp;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssScenario.NominalStartTime;
            // Taking GpsTimeOfWeek modulo 86400 gives the seconds into the current day. For
            // example, 200000 s of week minus 2×86400 leaves 26800 s, which is 07:26:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // Replaces the 0°/0°/0 m placeholder from the LbsSettingsContainer initializer with
            // the default reference position of the scenario at index 0.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // UE side settings.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);  // ToD from GSS is more accurate (with the accuracy of the TIC clock, therefore we have enough tolerance)
            // Together with the 1800 ms maximum offset above, this sets how far the UE time of day
            // may deviate or jump.
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToD;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.MajorReportingInitiation;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // At the 2-second reporting interval set below, 900 s of moving measurement spans 450
            // reporting intervals.
            Settings.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);

            // LBS/LPP reporting settings:
            //  Reporting Amount = "Infinity"
            //  Reporting Interval = "2 Seconds"
            Settings.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            // An infinite amount means reports keep coming every 2 s until the measurement ends;
            // TimeOutFixResponse above bounds the wait for a fix response.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
            // Altitude is kept between 0 m and 500 m, and the random offset from the reference
            // position is capped at 3000 m.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.F;
            #endregion

            #region Limit Container 

            // The 2.5 s response limit leaves 0.5 s over the 2 s response time requested in the
            // LPP QoS. Residual checks are off (zero minimum count, null bounds). The percentile
            // items apply alongside the sigma evaluation switched on earlier.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Pct,50,67), //  67% of all fixes shall be below 50 m.  Note that the values are inverted to what the dialog is showing
                    new SigmaXitem(XSigma.Pct,100,95) // 95% of all fixes shall be below 100 m.  Note that the values are inverted to what the dialog is showing
                },
                NumberOfIterations = 0

            };
            #endregion  
            // Runs last, after every LbsSettings field above is assigned, so it works on the final
            // values.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }

        #endregion
    }
}
