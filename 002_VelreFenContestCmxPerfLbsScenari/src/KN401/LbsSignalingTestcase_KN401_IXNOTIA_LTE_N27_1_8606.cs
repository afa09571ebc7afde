/*
 * Defines one GNSS positioning test case that runs on an LTE cell and an NR cell in EN-DC. The
 * constructor fills in its metadata. ConfigureTestplanEditor limits which bands, bandwidths and
 * loop values a test plan may select. InitializeSettings builds the run configuration on the
 * inherited Settings object in a fixed order: first the cells, which the single time step copies,
 * then two GNSS scenarios made from templates with six GPS satellites at falling power levels,
 * then measurement values read from the active scenario, and last the limits before LbsSettings is
 * passed to LbsContainerGnssSupport.
 */
using System;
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
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN401
{
    /// <summary>
    /// Sealed test case on LbsGnssSignalingTestcaseBase; its identity lives in Metadata, and the
    /// two overrides below supply the editor rules and the run settings.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8606 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN401_IXNOTIA_LTE_N27_1_8606()
        {
            // The same Guid is both the TestcaseId and the key given to
            // ReleaseDefinition.IsInRelease, so changing it changes the case's identity and
            // whether it is visible.
            var guid = new Guid("0117E336-9D96-4E74-ACF8-AD8755FF1CC3");
            // TestcaseVersion is parsed from GitVersionInformation.SemVer with strict SemVer
            // rules, so a build version string that does not strictly conform makes this
            // constructor throw.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "LTE-N27-1-8606",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "37.571-1-Sec 7 Dynamic Range - LTE Band 2 User Plane (SUPL 2.0) & 5G Band n5",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr", 
                RsProductInformation = Products.KN401,
                SpecificationData = Specifications.IXNOTIA_10776,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false
            };
        }

        /// <summary>
        /// Settable override; the constructor assigns it, and no other member of this class changes
        /// it afterwards.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with a message naming the method, instead of a NullReferenceException on
            // the first Setup call.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells joined as EN-DC; the calls below expect index 0 to be the LTE cell and
            // index 1 the NR cell.
            var cellScenario = configurator.SetupCellScenario(2)
                .SetupEnDc(1, 1);
            // LTE bandwidths come from LteBandwidthPerCellProvider, but only band Fdd2 may be
            // picked.
            cellScenario.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd2);
            // NR is pinned to band N5, with 5 MHz set both as the bandwidth and as the
            // preferred-or-maximum value.
            cellScenario.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz5)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz5)
                .FilterBands(x => x == NrBand.N5);


            // When R&D availability is reported, the same two cells are opened again and widened
            // to all bandwidths and to low/mid/high channel types; the band filters are repeated,
            // so R&D still sees only Fdd2 and N5.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == LteBand.Fdd2);
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().FilterBands(x => x == NrBand.N5);
            }



           // The normal view allows only EnvironmentalCondition.Nn, while Rnd.All() opens every
           // value in the R&D view; the positioning-method loop below follows the same pattern
           // with GnssRrlp.
           configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.GnssRrlp).Rnd.All();

            // Unlike the two loops above, the R&D view is filtered to the same single value, so
            // GnssSigningControlPlane is the only protocol in either view.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.GnssSigningControlPlane).Rnd.Filter(y => y == SignalingProtocolType.GnssSigningControlPlane);
        }

        protected override void InitializeSettings()
        {
            // Settings is changed in place through this alias; every assignment below alters the
            // inherited configuration.
            var lbsConfiguration = Settings;
            // Must be assigned before SubTests, which copies these objects into its time step.
            // Both cells use physical cell ID 0, SISO in both directions, no noise and a downlink
            // power of -85 dBm.
            lbsConfiguration.CellSettings = new ICellSettingsCommon[]
            {
                            new LteCellSettings
                            {
                                PhysicalCellId = 0,
                                DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                                UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                                NoiseEnabled = false,
                                DownlinkPower = -(85.0d).dBm()
                            },
                            new NrCellSettings
                            {
                                PhysicalCellId = 0,
                                DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                                UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                                NoiseEnabled = false,
                                DownlinkPower = -(85.0d).dBm()
                            }
            };

            // Deployment option 3 without EPS fallback, in line with the EN-DC cell scenario set
            // up in ConfigureTestplanEditor.
            lbsConfiguration.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One subtest holding one time step.
            lbsConfiguration.SubTests = new[]
            {
                            new SubTestContainer()
                            {
                                TimeSteps =  new[]
                                {
                                    new TimeStepSettings
                                    {
                                        // Timeout of 60 s. Cells needs every CellSettings entry to
                                        // be a TimeStepCellSettings; otherwise Cast throws
                                        // InvalidCastException while ToArray enumerates it.
                                        Timeout = TimeSpan.FromSeconds(60.0),
                                        Cells = lbsConfiguration.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                    }
                                }
                            }
            };

            // ReferenceLocation starts at 0, 0, 0 here and is overwritten further down by the
            // default reference position of scenario 0.
            lbsConfiguration.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0d), new DoubleContest(0.0d), new Length(0.0d)),
                SignalingTransport = SignalingTransportMethod.GnssRrlpRlp,
                AngleFormat = PositionAngleFormat.Wgs84
            };

            //definition first GNSS scenario
            var testScenarioOne = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // The template copy is cast to IGnssTestScenario, and every satellite change below
            // targets this copy's collection.
            var satelliteCollection = testScenarioOne.SatellitesCollection;
            // Every satellite taken over from the template is deactivated first; each block then
            // sets one GPS satellite's power and marks it as simulated, six in all.
            satelliteCollection.DeactivateAllSatellites();
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                // Powers fall from -128.20 through -134.0 and -140.0 to -146.0, and three
                // satellites share the last level; the second scenario uses the same levels with a
                // different set of satellite numbers.
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-128.20));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-134.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-140.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            // The indices 0 here and 1 below must agree with ActiveScenario and GetTestScenario(0)
            // further down.
            lbsConfiguration.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioOne);

            //definition second GNSS scenario
            var testScenarioTwo = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // The local is reused for the second scenario's collection and no longer refers to the
            // first.
            satelliteCollection = testScenarioTwo.SatellitesCollection;
            satelliteCollection.DeactivateAllSatellites();
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-128.20));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-134.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-140.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            {
                var spacevihicleId = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                satelliteCollection.SetSatellitePower(spacevihicleId, new PowerLog(-146.0));
                satelliteCollection[spacevihicleId].IsSimulated = true;
            }
            lbsConfiguration.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioTwo);

            // set general GNSS settings for both scenarios
            lbsConfiguration.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read after ActiveScenario is set, so the start time used below comes from the
            // scenario chosen there.
            var activeScenarioIndex = lbsConfiguration.LbsSettings.GnssSettings.GetActiveScenario();
            lbsConfiguration.LbsSettings.GnssSettings.TestEnable = true;
            lbsConfiguration.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
            lbsConfiguration.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenarioIndex.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, a time of week of
            // 200000 s gives 200000 - 2·86400 = 27200 s, which is 07:33:20.
            lbsConfiguration.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenarioIndex.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsConfiguration.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Taken from scenario 0, while the timing above comes from the active scenario 1; this
            // replaces the zero location set in the initializer.
            lbsConfiguration.LbsSettings.ReferenceLocation = lbsConfiguration.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            lbsConfiguration.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsConfiguration.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsConfiguration.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The QoS response time of 20 s sits just under the 20.3 s ResponseTimeLimit set in
            // the limits below.
            lbsConfiguration.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsConfiguration.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;
            lbsConfiguration.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AlwaysForRefMeas;
            lbsConfiguration.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the SigmaLimitsHorizontalAccuracy entries below are
            // stored but this flag is false.
            lbsConfiguration.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude bounds run from 0 to 500 m, and the random location offset from the
            // reference position is at most 3000 m.
            lbsConfiguration.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0d.Meters();
            lbsConfiguration.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsConfiguration.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsConfiguration.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformanceTestCase;
            // Pass limits are a response time of 20.3 s and a horizontal accuracy of 101.3 m; the
            // residual bounds are null, and the minimum residual count and the iteration count are
            // 0.
            lbsConfiguration.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                      {
                          new SigmaXitem(XSigma.MultipleOf100, 50.0, 67.0),
                          new SigmaXitem(XSigma.MultipleOf100, 100.0, 95.0),
                      },
                NumberOfIterations = 0
            };

            // Called last, after every LbsSettings field above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConfiguration.LbsSettings);
        }
    }
}
