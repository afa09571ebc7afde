/*
 * Defines a location-based positioning test case for a single NR cell on FR1 bands, using GPS with
 * multipath and two frequency links over the control plane. The constructor fixes the test
 * metadata, and ConfigureTestplanEditor limits which bands, environmental conditions, positioning
 * methods and protocols a test plan can choose. InitializeSettings builds the concrete settings
 * object in order: cell and network, one subtest with one time step, then LBS settings. The LBS
 * settings hold two edited GNSS scenarios, timing taken from the active scenario, and the pass
 * limits. It ends by handing the LBS container to LbsContainerGnssSupport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// The JetBrains annotation tells code analysis that the class is used even though no code
    /// names it directly.
    /// </summary>
    [UsedImplicitly]
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_4_B : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_4_B()
        {
            // The same Guid feeds both TestcaseId and the ReleaseDefinition visibility check, so
            // the two always refer to one identity.
            var id = new Guid("B3229C8C-6D6C-453F-A629-F23E4292ECF1");

            // Strict parsing of GitVersionInformation.SemVer rejects a string that is not strict
            // semantic versioning, and construction then throws.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-4_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Multi-Path SA FR1 Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Builds the selectable parameter space on the configurator rather than concrete settings.
        /// Each EnumLoop keeps only the listed values of its enum.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // A null configurator fails immediately with the method name in the message, before
            // any scenario is set up.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // ************************ Cell configurations ************************

            ICellScenarioConfigurator cell = configurator.SetupCellScenario(1);
            // The band filter keeps FR1 values only and drops NrBand.None explicitly, even if
            // EnumValuesFr1 contains it.
            cell.SetupNrCell()
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);


            // ************************ RnD combinations ************************
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // The extra Rnd bandwidth and channel settings are added only when
                // GetRnDAvailabilityForTestCase returns true. Otherwise the cell keeps just the
                // FR1 band filter above.
                cell.SetupNrCell()
                    .Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions remain selectable: Ll, Ln, Lh and Nn.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Ll ||
                             x == EnvironmentalCondition.Ln ||
                             x == EnvironmentalCondition.Lh ||
                             x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // ************************ Algorithms ************************
            // Do single selection only
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.EUTRA || x == GnssPositioningMethod.ASSISTED)
                .Rnd.All();
            // Lpp is the only protocol left in both the regular filter and the Rnd filter.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                // Do single selection only
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Steps run in dependency order. Cell settings come first because the time step reads
        /// them, and both GNSS scenarios are inserted before ActiveScenario and the timing values
        /// are derived from them.
        /// </summary>
        protected override void InitializeSettings()
        {
            var c = Settings;
            // One NR cell with physical cell ID 0, SISO in both directions, noise disabled and a
            // -85 dBm downlink level.
            c.CellSettings = new ICellSettingsCommon[]
              {
                    new NrCellSettings()
                    {
                        PhysicalCellId = 0,
                        DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                        UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                        NoiseEnabled = false,
                        DownlinkPower = -85.0.dBm()
                    }
              };

            // The network uses deployment Option2 with EPS fallback turned off.
            c.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One subtest containing a single time step.
            c.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings()
                        {
                            // The time step gets a 60 s timeout, and its cells are built from
                            // c.CellSettings, so that array must already be assigned. LINQ Cast
                            // throws InvalidCastException at enumeration if an element is not a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = c.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // Add LBS specific settings
            c.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(latitude: 0, longitude: 0, altitude: new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.DecimalDegrees,
            };

            // The predefined scenario is viewed through IReadOnly to obtain a writeable instance,
            // and the edits below act on that instance. The cast back to IGnssTestScenario throws
            // if the returned object does not implement it.
            var scenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4).CreateWriteableCopy();
            var satelliteCollection = scenario1.SatellitesCollection;
            // All satellites are deactivated first, so the simulated set is built only from the
            // explicit entries that follow: GPS IDs 1, 11, 17, 19, 23 and 28.
            satelliteCollection.DeactivateAllSatellites();

            // IDs 1 and 11 get only the direct signal at -128.5. IDs 17, 19, 23 and 28 also get a
            // multipath component.
            var timestep5Satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection.SetSatellitePower(timestep5Satellite1, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite1].IsSimulated = true;

            var timestep5Satellite2 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satelliteCollection.SetSatellitePower(timestep5Satellite2, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite2].IsSimulated = true;

            var timestep5Satellite3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satelliteCollection.SetSatellitePower(timestep5Satellite3, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite3].IsSimulated = true;
            // The multipath power of -134.7 is 6.2 below the direct -128.5 in the same log units.
            // It uses a time shift of 0.5 and a Doppler shift of -0.1 Hz, and the same four values
            // repeat for every multipath satellite in both scenarios.
            satelliteCollection[timestep5Satellite3].MultipathEnabled = true;
            satelliteCollection[timestep5Satellite3].MultipathPower = new PowerLog(-134.7);
            satelliteCollection[timestep5Satellite3].MultipathTimeShift = 0.5;
            satelliteCollection[timestep5Satellite3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var timestep5Satellite4 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satelliteCollection.SetSatellitePower(timestep5Satellite4, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite4].IsSimulated = true;
            satelliteCollection[timestep5Satellite4].MultipathEnabled = true;
            satelliteCollection[timestep5Satellite4].MultipathPower = new PowerLog(-134.7);
            satelliteCollection[timestep5Satellite4].MultipathTimeShift = 0.5;
            satelliteCollection[timestep5Satellite4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var timestep5Satellite5 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satelliteCollection.SetSatellitePower(timestep5Satellite5, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite5].IsSimulated = true;
            satelliteCollection[timestep5Satellite5].MultipathEnabled = true;
            satelliteCollection[timestep5Satellite5].MultipathPower = new PowerLog(-134.7);
            satelliteCollection[timestep5Satellite5].MultipathTimeShift = 0.5;
            satelliteCollection[timestep5Satellite5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var timestep5Satellite6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection.SetSatellitePower(timestep5Satellite6, new PowerLog(-128.5));
            satelliteCollection[timestep5Satellite6].IsSimulated = true;
            satelliteCollection[timestep5Satellite6].MultipathEnabled = true;
            satelliteCollection[timestep5Satellite6].MultipathPower = new PowerLog(-134.7);
            satelliteCollection[timestep5Satellite6].MultipathTimeShift = 0.5;
            satelliteCollection[timestep5Satellite6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 1 goes to index 0, which later supplies the reference location.
            c.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            var scenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4).CreateWriteableCopy();
            var scenario2SatelliteCollection = scenario2.SatellitesCollection;
            scenario2SatelliteCollection.DeactivateAllSatellites();

            // The second scenario uses GPS IDs 1, 7, 8, 17, 27 and 28, with multipath on 8, 17, 27
            // and 28. IDs 17 and 28 have multipath in both scenarios, and ID 1 is direct-only in
            // both.
            var scenario2Satellite1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite1, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite1].IsSimulated = true;

            var scenario2Satellite2 = new SpaceVehicleId(GnssStandard.Gps, 7);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite2, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite2].IsSimulated = true;

            var scenario2Satellite3 = new SpaceVehicleId(GnssStandard.Gps, 8);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite3, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite3].IsSimulated = true;
            scenario2SatelliteCollection[scenario2Satellite3].MultipathEnabled = true;
            scenario2SatelliteCollection[scenario2Satellite3].MultipathPower = new PowerLog(-134.7);
            scenario2SatelliteCollection[scenario2Satellite3].MultipathTimeShift = 0.5;
            scenario2SatelliteCollection[scenario2Satellite3].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var scenario2Satellite4 = new SpaceVehicleId(GnssStandard.Gps, 17);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite4, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite4].IsSimulated = true;
            scenario2SatelliteCollection[scenario2Satellite4].MultipathEnabled = true;
            scenario2SatelliteCollection[scenario2Satellite4].MultipathPower = new PowerLog(-134.7);
            scenario2SatelliteCollection[scenario2Satellite4].MultipathTimeShift = 0.5;
            scenario2SatelliteCollection[scenario2Satellite4].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var scenario2Satellite5 = new SpaceVehicleId(GnssStandard.Gps, 27);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite5, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite5].IsSimulated = true;
            scenario2SatelliteCollection[scenario2Satellite5].MultipathEnabled = true;
            scenario2SatelliteCollection[scenario2Satellite5].MultipathPower = new PowerLog(-134.7);
            scenario2SatelliteCollection[scenario2Satellite5].MultipathTimeShift = 0.5;
            scenario2SatelliteCollection[scenario2Satellite5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var scenario2Satellite6 = new SpaceVehicleId(GnssStandard.Gps, 28);
            scenario2SatelliteCollection.SetSatellitePower(scenario2Satellite6, new PowerLog(-128.5));
            scenario2SatelliteCollection[scenario2Satellite6].IsSimulated = true;
            scenario2SatelliteCollection[scenario2Satellite6].MultipathEnabled = true;
            scenario2SatelliteCollection[scenario2Satellite6].MultipathPower = new PowerLog(-134.7);
            scenario2SatelliteCollection[scenario2Satellite6].MultipathTimeShift = 0.5;
            scenario2SatelliteCollection[scenario2Satellite6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            c.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Index 1 selects scenario 2, so activeScenario and every timing value derived from it
            // come from the second scenario. Meanwhile the range-filter reference location is read
            // from index 0, replacing the zero location set earlier in the container.
            c.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = c.LbsSettings.GnssSettings.GetActiveScenario();

            //run-time settings
            c.LbsSettings.GnssSettings.TestEnable = true;
            // GNSS testing is enabled for the standalone-or-assisted test type.
            c.LbsSettings.GnssSettings.TestType = GnssTestType.GnssStandaloneOrAssistedTest;
            c.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the time of week modulo one day of 86400 s. For example, a time of
            // week of 100000 s gives 13600 s, which is 03:46:40.
            c.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            c.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            //range filter
            c.LbsSettings.ReferenceLocation = c.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The LPP QoS response time of 20 s sits 0.3 s below the 20.3 s ResponseTimeLimit set
            // in the limits container further down.
            c.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            c.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            c.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            c.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            c.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.NaGpsTime;
            c.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OptimizedFrequency;
            c.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;            
            // Sigma evaluation is switched off here, although the limits container below still
            // carries SigmaLimitsHorizontalAccuracy entries.
            c.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Random locations are bounded to 0–500 m above sea level and to at most 3000 m from
            // the reference position.
            c.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            c.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            c.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            // These multi-frequency settings apply to this scenario's 3GPP test case selection.
            c.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.MultipathLr110Sr200Substep;

            // L1 and L5 are the two links used for multi-frequency operation.
            c.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            c.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            // The dictionary stores a reference to the same list, so later changes to
            // MultiFrequencyLinksList also show up under the Gps key. Dictionary.Add throws
            // ArgumentException if Gps is already a key.
            c.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, c.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            c.LbsSettings.GnssSettings.IsMultiFrequency = true;
            c.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The
            // residual checks are set to zero count and null bounds, and NumberOfIterations is 0.
            c.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.One, 50, 67),
                    new SigmaXitem(XSigma.One, 100, 95)
                },
                NumberOfIterations = 0
            };

            // Called last, once LbsSettings holds both scenarios and every measurement value, so
            // the helper receives the fully built container.
            LbsContainerGnssSupport.InitializeDefaultContianer(c.LbsSettings);
        }
    }
}
