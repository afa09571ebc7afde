/*
 * Defines an NR standalone FR1 location-based-services conformance test in which a combined GPS
 * and Galileo moving scenario is reported periodically over LPP on the control plane. The
 * constructor fills the test metadata. ConfigureTestplanEditor limits which bands, environmental
 * conditions, positioning methods and protocols the test plan editor offers. InitializeSettings
 * fills the inherited Settings container in order: cell and network, one subtest with one time
 * step, then the GNSS scenario, measurement parameters and pass limits. Its last step passes the
 * finished LbsSettings to LbsContainerGnssSupport.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    ///     LBS Conformance Testscenario , A-GPS &amp; A-GAL Moving scenario and periodic update SA (Rel-14 Onwards)
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_7_8_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_7_8_B()
        {
            // The same GUID feeds both TestcaseId and the ReleaseDefinition visibility lookup, so
            // the two always refer to the same test case.
            var id = new Guid("ED1319CB-BF53-4FD2-982F-73DC91353011");
            // SemVersion.Parse in Strict style throws if the generated SemVer string is not strict
            // semantic-version syntax, so a malformed build version fails at construction.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.7-8_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Moving scenario and periodic update SA FR1 (Rel-14 Onwards) Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        #region ILbsConformanceTestScenario Members
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Throws ArgumentNullException on a null configurator before touching the test plan.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");

            // A single-cell scenario whose cell 0 may use any FR1 band except NrBand.None.
            var setup = configurator.SetupCellScenario(1);
            setup.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D products are available does cell 0 also get every bandwidth and the
            // low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setup.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions are offered: Lh, Ln, Ll and Nn.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Lh || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Hybrid || x == GnssPositioningMethod.PlaneUeBased).Rnd.All();
            // LPP is the only protocol allowed, in both the standard filter and the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Lpp).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            #region LB.CP.4.1._.m#6.5.2.3.5
            var lbsCont = Settings;
            lbsCont.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // One SISO cell with physical cell ID 0, noise off and a downlink power of -85
                    // dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso, UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false, DownlinkPower = -(85.0).dBm()
                }
            };
            lbsCont.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };
            lbsCont.SubTests = new SubTestContainer[]
            {
                new SubTestContainer()
                {
                    TimeSteps = new List<TimeStepSettings>()
                    {
                        new TimeStepSettings()
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsCont.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };
            #endregion

            #region Settings LBS
            // The zero reference location is a placeholder that is overwritten further down with
            // the scenario's default reference position.
            lbsCont.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0.0, 0.0, Length.FromMeters(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Wgs84
            };
            // The explicit cast throws InvalidCastException if the copy does not implement
            // IGnssTestScenario.
            var gnssScenario = (IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest8.CreateWriteableCopy();

            var sat = gnssScenario.SatellitesCollection;
            // Every satellite is switched off first, so only the six set below are simulated: GPS
            // 1, 8 and 26 at -128.5, and Galileo 15, 26 and 30 at -127.
            sat.DeactivateAllSatellites();
            //power value defined by 3GPP ?- But not mentioned in the GPS or GAL scenario power, will be taken from ICE scenario power
            //Power is in STD Validation report not printed correctly to RsGNSS tools
            var id = new SpaceVehicleId(GnssStandard.Gps, sv: 1);
            sat.SetSatellitePower(id, new PowerLog(-128.5));
            sat[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, sv: 8);
            sat.SetSatellitePower(id, new PowerLog(-128.5));
            sat[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Gps, sv: 26);
            sat.SetSatellitePower(id, new PowerLog(-128.5));
            sat[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Galileo, sv: 15);
            sat.SetSatellitePower(id, new PowerLog(-127));
            sat[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Galileo, sv: 26);
            sat.SetSatellitePower(id, new PowerLog(-127));
            sat[id].IsSimulated = true;

            id = new SpaceVehicleId(GnssStandard.Galileo, sv: 30);
            sat.SetSatellitePower(id, new PowerLog(-127));
            sat[id].IsSimulated = true;

            // The edited scenario is inserted before the active scenario is chosen, and runsc then
            // supplies the nominal start time for the measurement clock.
            lbsCont.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);
            lbsCont.LbsSettings.GnssSettings.ActiveScenario = 1;
            var runsc = lbsCont.LbsSettings.GnssSettings.GetActiveScenario();

            #region clause 13.3_2
            lbsCont.LbsSettings.GnssSettings.TestEnable = true;
            lbsCont.LbsSettings.GnssSettings.TestType = GnssTestType.Standard;
            lbsCont.LbsSettings.MeasurementSettings.ScenarioDateTime = runsc.NominalStartTime;  // !!!PAY_ATTENTION_PARAM!!!
            // Time of day is the GPS time of week modulo one day; for example 200000 s gives
            // 200000 - 2 × 86400 = 26800 s, which is 07:26:40.
            lbsCont.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(runsc.NominalStartTime.GpsTimeOfWeek % 86400); // !!!PAY_ATTENTION_PARAM!!!
            lbsCont.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1; // Automatic setting. - Subclause 6.5.2.3.4.1.2
            // The reference location is taken from the scenario at index 0, the one inserted
            // above.
            lbsCont.LbsSettings.ReferenceLocation = lbsCont.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsCont.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsCont.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // LPP QoS requests a horizontal accuracy value of 13 and a 2 s response time. The
            // response-time limit set further down is 2.5 s.
            lbsCont.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 13;
            lbsCont.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2);
            lbsCont.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Medium;
            lbsCont.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OncePerLcsSession;
            lbsCont.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            // With infinite reporting at a 2 s interval, the 900 s moving measurement covers up to
            // 450 reporting periods. Each fix response times out after 240 s.
            lbsCont.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900);
            lbsCont.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240);
            lbsCont.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);

            // Altitude is kept between 0 and 500 m, and the random location may be up to 3000 m
            // from the reference position.
            lbsCont.LbsSettings.GnssSettings.MinOverSeaLevel = ((0.0).Meters());
            lbsCont.LbsSettings.GnssSettings.MaxOverSeaLevel = ((500.0).Meters());
            lbsCont.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = ((3000.0).Meters());
            lbsCont.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.SubTest8ForClause7;
            #endregion

            // Pass limits are a 51.3 m horizontal accuracy, plus sigma checks requiring 67 % of
            // fixes within 50 m and 95 % within 100 m. The residual checks are off: the minimum
            // count is zero and both bounds are null.
            lbsCont.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = VelreFen.Contest.CommonTypes.Length.FromMeters(51.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(xSigma: XSigma.X1, distanceInMeters: 50, probabilityInPercent: 67),
                    new SigmaXitem(xSigma: XSigma.X1, distanceInMeters: 100, probabilityInPercent: 95)
                },
                NumberOfIterations = 0
            };
            // Runs only after every LbsSettings field above is populated, so it sees the final
            // configuration.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsCont.LbsSettings);
            #endregion
        }
        #endregion
    }
}
