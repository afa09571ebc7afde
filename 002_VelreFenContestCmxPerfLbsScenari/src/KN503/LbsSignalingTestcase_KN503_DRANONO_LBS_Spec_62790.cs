/*
 * Defines one positioning test case for EPS fallback that uses the MS-based method over LPPe on
 * the control plane. The constructor fills the metadata. ConfigureTestplanEditor limits the test
 * plan to one NR cell on N71 and one LTE cell on band 2, and narrows each loop to a single value.
 * InitializeSettings builds the cell, network, sub-test and LBS settings, then a GNSS scenario
 * with eight GPS satellites, then the measurement settings and pass limits. Within it, order
 * matters: the cell array feeds the time step, and the inserted scenario supplies the reference
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    /// <remarks>
    /// Test-case ID: 62790
    /// Version: 16.30.1
    /// </remarks>

    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62790 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62790()
        {
            // The same GUID serves as TestcaseId and as the key for the release check, so
            // visibility always follows this test's own identifier.
            var testId = new Guid("507BF2F0-8E77-4C4A-B048-CBB65753B0C0");
            Metadata = new TestMetadata
            {
                TestcaseNumber            = "62790",
                TestcaseVersion           = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription       = "AGPS_EPSFB_MSB_LPPe_CP (N71 - B2)",
                TestcaseId                = testId,
                RadioAccessTechnologies   = "Nr,Lte",
                RsProductInformation      = Products.KN503,
                SpecificationData         = Specifications.DRANONO_LBS_Spec_1,
                IsVisible                 = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo               = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        public override ITestMetadata Metadata {get; set;}
        
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The argument is checked before any configuration, so a null configurator throws here
            // and changes nothing.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            
            // Two cell slots are created: index 0 becomes the NR cell and index 1 the LTE cell,
            // matching the bands in the test description.
            var cellScenario = configurator.SetupCellScenario(2);
            cellScenario
                .SetupNrCell(0)
                    .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                    .FilterBands(x => x == NrBand.N71);
            cellScenario
                .SetupLteCell(1)
                    .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                    .FilterBands(x => x == LteBand.Fdd2)
                    ;

            // The R&D branch sets up the same two cells again through their Rnd view. It opens up
            // every bandwidth and low, mid and high channels, but keeps the same band filters.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario
                    .SetupNrCell(0).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .FilterBands(x => x == NrBand.N71);
                cellScenario
                    .SetupLteCell(1).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .FilterBands(x => x == LteBand.Fdd2)
                    ;
            }

            // Each enum loop is filtered down to one value, so these three loops add no extra runs
            // of the test.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.Msb)
                .Rnd.All();

            // Here the R&D view is filtered to LPPe_CP instead of being opened with All, so R&D
            // runs also use only this protocol.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.LPPe_CP)
                .Rnd
                .Filter(x => x == SignalingProtocolType.LPPe_CP);
        }

        protected override void InitializeSettings()
        {
            // The NR entry comes before the LTE entry, the same order as the cells set up in
            // ConfigureTestplanEditor. Both cells use SISO, no noise and -85 dBm downlink.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                }
            };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = true
            };

            // A single sub-test with a single time step that times out after 60 seconds.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0,0,0),
                SignalingTransport = SignalingTransportMethod.SignallingOverCsfb,
                AngleFormat = PositionAngleFormat.DecimalDegrees
            };

            // Changes are made on the object returned by CreateWriteableCopy, not on the
            // predefined static scenario reached through IReadOnly.
            var newScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            var SV = newScenario.SatellitesCollection;
            // After the deactivate-all call, eight GPS vehicles (1, 4, 11, 17, 19, 20, 23, 28) are
            // each set to -130 and marked as simulated.
            SV.DeactivateAllSatellites();
            var idG1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            SV.SetSatellitePower(idG1, new PowerLog(-130));
            SV[idG1].IsSimulated = true;
            var idG4 = new SpaceVehicleId(GnssStandard.Gps, 4);
            SV.SetSatellitePower(idG4, new PowerLog(-130));
            SV[idG4].IsSimulated = true;
            var idG11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            SV.SetSatellitePower(idG11, new PowerLog(-130));
            SV[idG11].IsSimulated = true;
            var idG17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            SV.SetSatellitePower(idG17, new PowerLog(-130));
            SV[idG17].IsSimulated = true;
            var idG19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            SV.SetSatellitePower(idG19, new PowerLog(-130));
            SV[idG19].IsSimulated = true;
            var idG20 = new SpaceVehicleId(GnssStandard.Gps, 20);
            SV.SetSatellitePower(idG20, new PowerLog(-130));
            SV[idG20].IsSimulated = true;
            var idG23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            SV.SetSatellitePower(idG23, new PowerLog(-130));
            SV[idG23].IsSimulated = true;
            var idG28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            SV.SetSatellitePower(idG28, new PowerLog(-130));
            SV[idG28].IsSimulated = true;
            // The changed scenario goes in at index 0. GetTestScenario(0) later reads that same
            // position.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, newScenario);

            // The emergency call is both used and required for this test.
            Settings.Common.UseEmergencyCall = true;
            Settings.Common.IsEmergencyCallMandatory = true;

            // ActiveScenario must be set before GetActiveScenario is called, because its result
            // provides the start time used below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            
            // LPPe stays enabled unless the parameter equals "True" exactly. The comparison is
            // case-sensitive, so "true" does not skip it.
            if (!TcConfigurationReader.GetParameterValue("SkipLPPe").Equals("True"))
            {
                Settings.LbsSettings.LppeSettings.TestEnable = true;
                Settings.LbsSettings.LppeSettings.BarometricVerifyExpectedValue = true;
                Settings.LbsSettings.LppeSettings.TransportMode = RatIndependentPositioningTransportMode.Lppe;
            }

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Navigation;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The GPS time of week is reduced modulo 86400 seconds to a time of day. For example,
            // 100000 % 86400 = 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // This replaces the (0,0,0) reference location set earlier with the default position
            // of the scenario inserted at index 0.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day settings allow at most 1.8 s of offset and use a 120 s jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The QoS values sent to the device are 10 for accuracy and 20 s for response time.
            // The limits below allow slightly more: 20.3 s and 31.3 m.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ReferenceTimeWithUncertainty;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.TestSession;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is turned off, but sigma limits are still given in the limits
            // container.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Generated positions stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC_5_4_1_12;
            
            // Pass limits for 30 iterations. Setting residual count to 0 and both residual bounds
            // to null leaves residuals unchecked by these fields.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(31.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>{
                    new SigmaXitem(XSigma._1, 50, 67),
                    new SigmaXitem(XSigma._1, 100, 95)},
                NumberOfIterations = 30
        };
          
            // Called last, after every LbsSettings field above has been assigned, with the
            // finished container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
