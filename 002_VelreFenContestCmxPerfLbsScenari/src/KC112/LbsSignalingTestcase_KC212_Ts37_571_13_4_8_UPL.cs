/*
 * Defines one LBS signaling testcase that checks A-GPS and A-GAL positioning over an EN-DC link
 * with an LTE cell and an FR2 NR cell, using the user plane. The constructor fills in the testcase
 * metadata. ConfigureTestplanEditor sets up the cell scenario and the loops a test plan can vary:
 * environment, positioning method and signaling protocol. InitializeSettings then builds the
 * settings container in order: cells, network, one subtest, LBS settings, two GNSS scenarios with
 * chosen satellites, measurement parameters and pass limits. The last step hands the finished LBS
 * settings to the shared default-container setup.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    //----------------------------------------
    // Testcase -  Class object
    // ---------------------------------------
    /// <inheritdoc cref="LbsGnssSignalingTestcaseBase"/>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_8_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc/>
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_8_UPL()
        {
           // One GUID serves as both TestcaseId and the release-visibility key, so the two always
           // match.
           var testcaseId = new Guid("892525B2-0582-4926-A5A0-212A9C59FA00");
           // The runtime info is fixed at 40 and 5 minutes. IsVisibleWhenLicenseMissing keeps the
           // testcase listed even when no license is present.
           Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-8_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // This guard fails fast with a message that names the method. Without it, the first
            // configurator call would throw a NullReferenceException.
            if(configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // This sets up two cells in an EN-DC pairing. Cell 0 is LTE and cell 1 is NR, the same
            // order as the CellSettings array in InitializeSettings.
            var setupCellScenario = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
            setupCellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The NR cell may only take FR2 bands. The extra x != NrBand.None check keeps the None
            // value out of the band choice.
            setupCellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // Only when RnD availability reports true do both cells get every bandwidth and
            // low/mid/high channel types. Otherwise they keep the per-band bandwidth providers set
            // above.
            if(RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                setupCellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths()
                                     .SetChannelTypeLowMidHigh().Nop();

                setupCellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths()
                                     .SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions are offered: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<CommonTypes.EnvironmentalCondition>()
                        .Filter(x => x == CommonTypes.EnvironmentalCondition.Nn ||
                                    x == CommonTypes.EnvironmentalCondition.Ll ||
                                    x == CommonTypes.EnvironmentalCondition.Ln ||
                                    x == CommonTypes.EnvironmentalCondition.Lh)
                        .Rnd.All();

            // The positioning method is limited to MS_Based and MS_Assisted.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.MS_Based || x == GnssPositioningMethod.MS_Assisted)
                        .Rnd.All();

            // Only the LPP and RRC_LPP protocol types pass the filter.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.RRC_LPP)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.LPP || x == SignalingProtocolType.RRC_LPP);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // This local name points at the same Settings container, so every assignment below
            // lands in Settings.
            var lbsSettingContainer = Settings;

            // Both cells use PCI 0, SISO in both directions, noise off and -85 dBm downlink power.
            lbsSettingContainer.CellSettings =
            new ICellSettingsCommon[] {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 is the EN-DC non-standalone deployment, which matches the SetupEnDc pairing
            // in ConfigureTestplanEditor.
            lbsSettingContainer.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one subtest with one time step, and that step times out after 60 seconds.
            lbsSettingContainer.SubTests = new SubTestContainer[] {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]{
                        new TimeStepSettings
                        {
                            // The time step reuses the cell objects created above. Each one must
                            // be a TimeStepCellSettings, or Cast throws when ToArray enumerates
                            // it.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettingContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            lbsSettingContainer.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0.0),
                SignalingTransport = SignalingTransportMethod.RRC_LPP,
                AngleFormat = PositionAngleFormat.DecimalDegree
            };

            // All satellite edits in this block are made on the object returned by
            // CreateWriteableCopy.
            var testScenarioGpsMbS = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satelliteCollecton = testScenarioGpsMbS.SatellitesCollection;
            // First every satellite is deactivated, then exactly six are given a power and marked
            // simulated. GPS 20 gets -128.2 and Galileo 5 gets -126.7, while GPS 28 and 32 and
            // Galileo 11 and 18 each get -146.0.
            satelliteCollecton.DeactivateAllSatellites();
            var vehicleId = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-128.2));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-126.7));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;

            // The first scenario is stored at index 0.
            lbsSettingContainer.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioGpsMbS);

            // The second scenario follows the same pattern with other satellites. GPS 1 gets
            // -128.2 and Galileo 15 gets -126.7, while GPS 8 and 26 and Galileo 26 and 30 each get
            // -146.0.
            var testScenarioGpsMS = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            satelliteCollecton = testScenarioGpsMS.SatellitesCollection;
            satelliteCollecton.DeactivateAllSatellites();
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-128.2));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 15);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-126.7));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satelliteCollecton.SetSatellitePower(vehicleId, new PowerLog(-146.0));
            satelliteCollecton[vehicleId].IsSimulated = true;

            lbsSettingContainer.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioGpsMS);
            // Index 1 selects the second inserted scenario, so GetActiveScenario on the next line
            // returns testScenarioGpsMS. This assignment must come before that call.
            lbsSettingContainer.LbsSettings.GnssSettings.ActiveScenario = 1;

            var testScenario = lbsSettingContainer.LbsSettings.GnssSettings.GetActiveScenario();
            lbsSettingContainer.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettingContainer.LbsSettings.GnssSettings.TestType = GnssTestType.StaticPerformance;
            lbsSettingContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // Taking the GPS time of week modulo 86400 seconds gives the time of day. For example,
            // 349200 % 86400 = 3600, which is 01:00:00.
            lbsSettingContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettingContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            
            // The reference location comes from the index-0 scenario, even though the timing above
            // comes from the active index-1 scenario.
            lbsSettingContainer.LbsSettings.ReferenceLocation = testScenarioGpsMbS.DefaultReferencePosition;

            // The allowed time-of-day offset is 1.8 seconds and the time jump is 120 seconds. The
            // requested response time of 20 seconds sits 0.3 seconds below the 20.3-second limit
            // set further down.
            lbsSettingContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsSettingContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsSettingContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsSettingContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20.0);
            lbsSettingContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NavigationModel;
            lbsSettingContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.ByTimeout;
            lbsSettingContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsSettingContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Positions may lie between 0 and 500 m of altitude and up to 3000 m from the
            // reference position.
            lbsSettingContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettingContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettingContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettingContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EUTRA_Performance_FR2;

            // The limits allow a 20.3-second response time and 101.3 m of horizontal accuracy,
            // with residual checks off. The sigma items are filled in, but UseSigmaEvaluation was
            // set to false above.
            lbsSettingContainer.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.One, 50.0, 67), new SigmaXitem(XSigma.Two, 100.0, 95) },
                NumberOfIterations = 0
            };

            // This runs last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettingContainer.LbsSettings);
        }
    }
}
