/*
 * Builds one location test case that pairs an LTE Band 66 cell with an NR n5 cell and measures GPS
 * positioning over control-plane LPP against fixed limits. The constructor fills Metadata.
 * ConfigureTestplanEditor limits the bands, bandwidths and loop values the test plan editor
 * offers, and opens wider choices only when R&D availability reports true. InitializeSettings
 * writes the inherited Settings container: two cells, network Option3, one subtest with one time
 * step, and Lbs settings holding two GNSS scenarios of six GPS satellites each. It then sets
 * measurement parameters and pass limits and hands the Lbs settings to a default-initialization
 * helper.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// class for LTE-N27-1-8602
    /// IXNOTIA Test template : IXNOTIA_LTE_N27_1_8602_EN_DC
    /// The test cases include testing for :Lbs_Location_Accuracy,Lbs_Response_Time
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8602 : LbsGnssSignalingTestcaseBase
    {
        #region Constructor

        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8602()
        {
            // The same Guid is used as TestcaseId and to ask ReleaseDefinition for visibility, so
            // keeping it in one variable ensures both always refer to the same test.
            var testId = new Guid("C88D1488-CA71-4CB7-BA47-B4EA0A5ADEF6");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8602",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Dynamic Range - LTE Band 66 Control Plane & 5G Band n5",
                TestcaseId = testId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The setter is public, so code outside the constructor can replace the metadata assigned
        /// there.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
             // The check runs before any setup call, so a null configurator leaves nothing
             // half-configured.
             if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }

            // The per-cell configurator returned here is used for both cells below: index 0
            // becomes the LTE cell and index 1 the NR cell, matching the LTE-then-NR order of
            // CellSettings in InitializeSettings.
            ICellScenarioConfiguratorPerCellSetup cellScenarioWithSetup = configurator.SetupCellScenario(2)
                                                                                    .SetupEnDc(1, 1);

            // The LTE cell takes its bandwidth choices from LteBandwidthPerCellProvider, and the
            // band filter leaves Fdd66 as the only selectable band.
            cellScenarioWithSetup.SetupLteCell(0)
                                 .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                                 .FilterBands(x => x == LteBand.Fdd66);
                                     
            // The NR cell is pinned to 5 MHz for both the bandwidth and the preferred or maximum
            // bandwidth, and N5 is the only band.
            cellScenarioWithSetup.SetupNrCell(1)
                                 .SetBandwidth(NrChannelBandwidth.MHz5)
                                 .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                                 .FilterBands(x => x == NrBand.N5);

            // The R&D options are added only when the provider reports R&D availability. Even then
            // the band filters stay at Fdd66 and N5, so only bandwidths and low/mid/high channel
            // types widen.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioWithSetup.SetupLteCell(0).Rnd
                                     .EnableAllBandwidths()
                                     .SetChannelTypeLowMidHigh()
                                     .FilterBands(x => x == LteBand.Fdd66);

                cellScenarioWithSetup.SetupNrCell(1).Rnd
                                      .EnableAllBandwidths()
                                      .SetChannelTypeLowMidHigh()
                                      .FilterBands(x => x == NrBand.N5);
            }
            
            // The normal selection offers only Nn, while the R&D selection opens every value of
            // the enum.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn)
                        .Rnd.All();

            // Only control plane is offered normally, which matches SignalingTransport =
            // ControlPlane set in InitializeSettings. R&D opens all values.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.Ctrlplane)  
                        .Rnd.All();

            // Both the normal and the R&D selection are limited to LPP. Unlike the loops above,
            // this one does not open all values in R&D.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }
               
        protected override void InitializeSettings()
        {

            var conformanceContainerSettings = Settings;

            // The two entries share the same values: PCI 0, SISO in both directions, no noise, and
            // a downlink power that is the negative of DoubleExtensions.dBm(85).
            conformanceContainerSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                },
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85)
                }
            };

            // The deployment uses Option3 with EPS fallback turned off.
            conformanceContainerSettings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is a single subtest with a single 60-second time step. The step reads
            // CellSettings, so it must come after the assignment above. LINQ Cast throws
            // InvalidCastException if any cell object is not a TimeStepCellSettings.
            conformanceContainerSettings.SubTests = new[]
            {
                new SubTestContainer()
                {
                        TimeSteps = new[]
                        {
                            new TimeStepSettings()
                            {
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = conformanceContainerSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                            }
                        }
                
                }
            };
            
           // The 0/0/0 reference location is only a starting value; the assignment after the
           // scenarios are inserted replaces it.
           conformanceContainerSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                    latitude: new DoubleContest(0),
                    longitude: new DoubleContest(0),
                    altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.DecimalDegrees,
            };
            
            // Every satellite edit below goes to the object returned by CreateWriteableCopy, not
            // to the static GnssTestScenario member itself.
            var eutraPerformanceTestScenario1ForSubclause7Subtest1 =
               (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            var satelliteSettingsScenario1 = eutraPerformanceTestScenario1ForSubclause7Subtest1.SatellitesCollection;
            // All satellites are deactivated first, so afterwards only the six listed here are
            // simulated. Their powers are PRN 1 at -128.2, PRN 11 at -134, PRN 17 at -140, and
            // PRNs 19, 23 and 28 at -146.
            satelliteSettingsScenario1.DeactivateAllSatellites();
            var spaceVehicleId_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_1, new PowerLog(-128.2));
            satelliteSettingsScenario1[spaceVehicleId_1].IsSimulated = true;
            var spaceVehicleId_11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_11, new PowerLog(-134));
            satelliteSettingsScenario1[spaceVehicleId_11].IsSimulated = true;
            var spaceVehicleId_17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_17, new PowerLog(-140));
            satelliteSettingsScenario1[spaceVehicleId_17].IsSimulated = true;
            var spaceVehicleId_19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_19, new PowerLog(-146));
            satelliteSettingsScenario1[spaceVehicleId_19].IsSimulated = true;
            var spaceVehicleId_23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_23, new PowerLog(-146));
            satelliteSettingsScenario1[spaceVehicleId_23].IsSimulated = true;
            var spaceVehicleId_28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteSettingsScenario1.SetSatellitePower(spaceVehicleId_28, new PowerLog(-146));
            satelliteSettingsScenario1[spaceVehicleId_28].IsSimulated = true;
            
            // This scenario goes in at index 0, the slot later read for the reference position.
            conformanceContainerSettings.LbsSettings.GnssSettings.InsertTestScenario(0, eutraPerformanceTestScenario1ForSubclause7Subtest1);
            
            // The second scenario follows the same pattern with PRNs 1, 7, 8, 17, 27 and 28 at the
            // same power steps. Suffixes such as _1_2 are needed because C# forbids redeclaring a
            // local name in the same scope.
            var eutraPerformanceTestScenario2ForSubclause7Subtest1 =
                (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            var satelliteSettingsScenario2 = eutraPerformanceTestScenario2ForSubclause7Subtest1.SatellitesCollection;
            satelliteSettingsScenario2.DeactivateAllSatellites();
            var spaceVehicleId_1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_1_2, new PowerLog(-128.2));
            satelliteSettingsScenario2[spaceVehicleId_1_2].IsSimulated = true;
            var spaceVehicleId_7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_7, new PowerLog(-134));
            satelliteSettingsScenario2[spaceVehicleId_7].IsSimulated = true;
            var spaceVehicleId_8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_8, new PowerLog(-140));
            satelliteSettingsScenario2[spaceVehicleId_8].IsSimulated = true;
            var spaceVehicleId_17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_17_2, new PowerLog(-146));
            satelliteSettingsScenario2[spaceVehicleId_17_2].IsSimulated = true;
            var spaceVehicleId_27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_27, new PowerLog(-146));
            satelliteSettingsScenario2[spaceVehicleId_27].IsSimulated = true;
            var spaceVehicleId_28_2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satelliteSettingsScenario2.SetSatellitePower(spaceVehicleId_28_2, new PowerLog(-146));
            satelliteSettingsScenario2[spaceVehicleId_28_2].IsSimulated = true;
            
            // This scenario goes in at index 1, the index chosen as active just below.
            conformanceContainerSettings.LbsSettings.GnssSettings.InsertTestScenario(1, eutraPerformanceTestScenario2ForSubclause7Subtest1);
            
            // Set Second as Active scenario 
            conformanceContainerSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // This read must follow ActiveScenario = 1 so that it returns the second scenario. Its
            // NominalStartTime then sets both ScenarioDateTime and TimeOfDay.
            var activeScenario = conformanceContainerSettings.LbsSettings.GnssSettings.GetActiveScenario();
            conformanceContainerSettings.LbsSettings.GnssSettings.TestEnable = true;
            conformanceContainerSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Function;
            conformanceContainerSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of day is the GPS time of week modulo 86400 seconds per day. For example, a
            // time of week of 176400 s gives 176400 % 86400 = 3600 s, which is 01:00.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            conformanceContainerSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from the scenario at index 0, not from the active
            // scenario at index 1, and it overwrites the 0/0/0 value set earlier.
            conformanceContainerSettings.LbsSettings.ReferenceLocation = conformanceContainerSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;


            // Measurement period Step 23. (test specification)
            // To avoid an ever changing time of day, we fix the Cmw start time to 0. to use each time a fixed position.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // Together with the 1800 ms maximum offset above, this sets a 120-second time jump for
            // the time of day.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The QoS requests 19 for horizontal accuracy and 20 s for response time. The limits
            // container then allows 20.3 s for the response and 101.3 m for accuracy.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            conformanceContainerSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // These select UTC-assisted time assistance, no ETC reset communication and
            // single-shot reporting.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UtcAssisted;
            conformanceContainerSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoCommunication;
            conformanceContainerSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // Sigma evaluation is switched off here, although SigmaLimitsHorizontalAccuracy is
            // still filled in below.
            conformanceContainerSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitude is bounded to 0–500 m above sea level, and the random location may move up
            // to 3000 m from the reference position.
            conformanceContainerSettings.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            conformanceContainerSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            conformanceContainerSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);
            // This marks the GNSS test as the Performance case, while TestType above is Function.
            conformanceContainerSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Performance;

            // The residual checks are neutralised: a minimum count of 0 and no maximum or minimum
            // residual. Both sigma items carry S50, one at 50 m with 67 % and one at 100 m with 95
            // %. NumberOfIterations is 0.
            conformanceContainerSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3), // Time information at user manual wain 20.3 at higher layer
                //limit 95% horizonatlal accuracy is 101.3.
                // static horizontal accuracy to 95%.
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>()
                {
                    new SigmaXitem( xSigma: XSigma.S50, distanceInMeters: 50,probabilityInPercent:67),
                    new SigmaXitem( xSigma: XSigma.S50, distanceInMeters: 100,probabilityInPercent:95)
                },
                NumberOfIterations = 0
            };

            // This call runs last, after every Lbs field above has been assigned, and receives the
            // finished LbsSettings object.
            LbsContainerGnssSupport.InitializeDefaultContianer(conformanceContainerSettings.LbsSettings);            
        }

        #endregion


    }
}
