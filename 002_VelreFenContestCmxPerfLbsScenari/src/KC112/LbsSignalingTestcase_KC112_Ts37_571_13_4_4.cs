/*
 * Defines one signaling test case for GPS dynamic-range positioning accuracy on an LTE cell paired
 * with an NR FR1 cell. The constructor fills in the catalogue metadata. ConfigureTestplanEditor
 * narrows which cells, bands, environmental conditions, positioning methods and protocols a test
 * plan may offer. InitializeSettings writes the base class's Settings in order: cells, network,
 * sub-test, LBS settings, two GNSS satellite scenarios, measurement values and pass/fail limits.
 * The sub-test reads the cell array, so the cells must be set before it.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>LBS Signaling Test Case – A-GPS and Modernized GPS Dynamic Range Measurement Accuracy ENDC FR1 C-Plane, KC 112</summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_4_4 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="LbsSignalingTestcase_KC112_Ts37_571_13_4_4" /> class.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_4_4()
        {
            // One GUID serves as TestcaseId and as the key for the release-visibility lookup, so
            // both always refer to the same test case.
            var testCaseGuid = new Guid("C6E72069-397B-46C6-B26E-97C73DC17BDD");

            // TestcaseVersion parses the build's SemVer string in strict style, so a version
            // string that is not strict SemVer throws while the test case is being constructed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-4",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Dynamic Range EN-DC Fr1 CPlane",
                TestcaseId = testCaseGuid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC112,
                SpecificationData = Contest.CmxPerf.Lbs.Scenario.Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseGuid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(05)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause; every call below dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

           
            // Two cells are set up with EN-DC. Index 0 is the LTE cell and index 1 the NR cell,
            // which matches the order of Settings.CellSettings in InitializeSettings.
            var cellConfigurator = configurator.SetupCellScenario(2)
                  .SetupEnDc(1, 1);
            cellConfigurator.SetupLteCell(0)
               .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR1 bands are offered for the NR cell, and NrBand.None is removed explicitly in
            // case the FR1 list contains it.
            cellConfigurator.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when R&D availability is reported for this test case are all bandwidths and
            // low/mid/high channel selection opened up for both cells.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellConfigurator.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellConfigurator.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions may be selected: Nn, Ll, Ln and Lh. The R&D view
            // allows all of these four.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();

            // Two positioning methods are allowed: execute and verify, or execute only and forward
            // the location.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.ExecuteAndVerify || x == GnssPositioningMethod.ExecuteOnlyAndForwardLocation)
                .Rnd.All();
            
            // LPP is the only signaling protocol, in both the standard and the R&D filters.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp).Rnd
                .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <inheritdoc/>
        protected override void InitializeSettings()
        {
            // Both cells use physical cell ID 0, SISO in both directions, no noise and a downlink
            // power of -85 dBm.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                    new LteCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85d.dBm()
                    },
                    new NrCellSettings
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = AntennaSystem.Siso,
                        UplinkAntennaSystem = AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85d.dBm()
                    },
            };

            // Deployment option 3 with EPS fallback off, which matches the LTE-plus-NR cell pair
            // above.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one 60-second time step. Its Cells array casts each entry of
            // CellSettings to TimeStepCellSettings, so this block must follow the CellSettings
            // assignment. LINQ Cast throws if any entry is not of that type.
            Settings.SubTests = new SubTestContainer[]
            {
                    new SubTestContainer
                    {
                        TimeSteps = new []
                        {
                            new TimeStepSettings
                            {
                                Timeout = TimeSpan.FromSeconds(60),
                                Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            },
                        },
                    },
            };

            // The zero reference location set here is replaced further down by scenario 0's
            // default reference position.
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Lpp,
                AngleFormat = PositionAngleFormat.Wgs84
            };

            // Scenario 1 starts from a writeable copy of a predefined EUTRA scenario. All of its
            // satellites are deactivated, then six GPS satellites are powered and marked as
            // simulated: SV 1 and 11 at -128.2, and SV 17, 19, 23 and 28 at -146.
            var gpsScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4).CreateWriteableCopy();
            var gpsSatCollection = gpsScenario1.SatellitesCollection;

            // Deactivating first means the satellites marked as simulated are exactly the six set
            // below.
            gpsSatCollection.DeactivateAllSatellites();

            var sat01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            gpsSatCollection.SetSatellitePower(sat01, new PowerLog(-128.2));
            gpsSatCollection[sat01].IsSimulated = true;

            var sat11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            gpsSatCollection.SetSatellitePower(sat11, new PowerLog(-128.2));
            gpsSatCollection[sat11].IsSimulated = true;

            var sat17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            gpsSatCollection.SetSatellitePower(sat17, new PowerLog(-146));
            gpsSatCollection[sat17].IsSimulated = true;

            var sat19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            gpsSatCollection.SetSatellitePower(sat19, new PowerLog(-146));
            gpsSatCollection[sat19].IsSimulated = true;

            var sat23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            gpsSatCollection.SetSatellitePower(sat23, new PowerLog(-146));
            gpsSatCollection[sat23].IsSimulated = true;

            var sat28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            gpsSatCollection.SetSatellitePower(sat28, new PowerLog(-146));
            gpsSatCollection[sat28].IsSimulated = true;

            // Scenario 1 goes into slot 0 of the GNSS settings.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gpsScenario1);

            // Scenario 2 is built the same way from the second predefined scenario: SV 1 and 7 at
            // -128.2, and SV 8, 17, 27 and 28 at -146.
            var gpsScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4).CreateWriteableCopy();
            var gpsSatCollection2 = gpsScenario2.SatellitesCollection;

            gpsSatCollection2.DeactivateAllSatellites();

            var sat012 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            gpsSatCollection2.SetSatellitePower(sat012, new PowerLog(-128.2));
            gpsSatCollection2[sat012].IsSimulated = true;

            var sat72 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            gpsSatCollection2.SetSatellitePower(sat72, new PowerLog(-128.2));
            gpsSatCollection2[sat72].IsSimulated = true;

            var sat82 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            gpsSatCollection2.SetSatellitePower(sat82, new PowerLog(-146));
            gpsSatCollection2[sat82].IsSimulated = true;

            var sat172 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            gpsSatCollection2.SetSatellitePower(sat172, new PowerLog(-146));
            gpsSatCollection2[sat172].IsSimulated = true;

            var sat272 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            gpsSatCollection2.SetSatellitePower(sat272, new PowerLog(-146));
            gpsSatCollection2[sat272].IsSimulated = true;

            var sat282 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            gpsSatCollection2.SetSatellitePower(sat282, new PowerLog(-146));
            gpsSatCollection2[sat282].IsSimulated = true;

            // Scenario 2 goes into slot 1.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gpsScenario2);

            // ActiveScenario 1 selects the second scenario inserted above. Its nominal start time
            // is read here and drives the scenario date and the time of day below.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true; 
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Independent;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime; 
            // Taking the GPS time of week modulo 86400 gives the seconds into the current day. For
            // example, 100000 s of the week gives 13600 s, which is 03:46:40.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0; 
            // The reference location is taken from slot 0, the first scenario, while slot 1 is the
            // active one.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // Time-of-day assistance settings: a maximum offset of 1800 ms and a time jump of 120
            // s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800); 
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120); 
            // LPP QoS values sent to the device are a horizontal accuracy of 19 and a response
            // time of 20 s. The response-time limit further down is 20.3 s, slightly above this
            // requested 20 s.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19; 
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20); 
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GnssTod; 
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Therein; 
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot; 
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;            
            // Height is kept between 0 and 500 m, and the random location may lie up to 3000 m
            // from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters(); 
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters(); 
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters(); 
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause71_4_4; 
            // L1 and L5 go into the list, and that same list instance is then stored in the
            // dictionary under GPS. Any later change to the list is therefore also seen through
            // the dictionary entry.
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            Settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, Settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            Settings.LbsSettings.GnssSettings.IsMultiFrequency = true; 
            Settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The residual
            // limits are left null, with zero minimum residuals and zero iterations. Two sigma
            // entries pair 50 with 67.0 and 100 with 95.0 for points within the error ellipse,
            // while UseSigmaEvaluation was set to false above.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null!,
                MinimumResidual = null!,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new(XSigma.PercentageOfPointsWithinErrorEllipse, 50, 67.0),
                    new(XSigma.PercentageOfPointsWithinErrorEllipse, 100, 95.0)
                },
                NumberOfIterations = 0,
            };

            // Runs last, after every LBS field above has been assigned, and passes the finished
            // LbsSettings to the default-container initializer.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
