/*
 * Defines one positioning signaling test case for an LTE anchor cell plus an NR FR2 cell in EN-DC,
 * using GPS and GLONASS assistance over the control plane. The constructor fills the metadata that
 * identifies the test and controls its visibility. ConfigureTestplanEditor limits what the test
 * plan editor offers: the cell layout, the allowed bands and the enum loops. InitializeSettings
 * fills the inherited Settings container in a fixed order: cells, network, one sub-test, LBS
 * settings with two satellite scenarios, measurement parameters and finally the pass limits.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    #region Using Directives

    using System;
    using System.Linq;
    using Common;
    using Common.Config;
    using CommonTypes;
    using Interfaces.ContestServices;
    using Interfaces.TestcaseInformation;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using PropertyContainer;
    using Specification;
    using TestcaseDetails;
    using Technologies.Nr;
    #endregion Using Directives

    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_4_5: LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_4_5()
        {
            // The same GUID is used as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes both the test's identity and
            // whether it is visible.
            var testCaseId = new Guid("F56BC12E-2D55-4B9F-91A5-C4DECA8A4040");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-5",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Dynamic Range EN-DC Fr2 CPlane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Holds the metadata object assigned in the constructor.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Guard clause: every call below dereferences the configurator, so a null argument is
            // rejected up front with the parameter name.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Declares two cells; the indices used below are 0 for the LTE cell and 1 for the NR
            // cell.
            var cellScenario = configurator.SetupCellScenario(2).SetupEnDc(1,1);
            cellScenario.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // The band filter keeps only values listed in EnumValuesFr2 and drops NrBand.None,
            // even if None were in that list, so the NR cell can only be set to a real FR2 band.
            cellScenario.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // The extra R&D options are added only when the provider reports R&D availability for
            // this test case. In that case both cells get all bandwidths and the low, mid and high
            // channel types.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                cellScenario.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only four environmental conditions are offered (Nn, Ll, Ln, Lh), and all of them are
            // enabled on the Rnd branch.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
            // Restricts the positioning method loop to the two assisted variants and enables both
            // on the Rnd branch.
            configurator.EnumLoop<Technologies.Lbs.GnssPositioningMethod>().Filter(x => x == Technologies.Lbs.GnssPositioningMethod.Ms_Assisted || x == Technologies.Lbs.GnssPositioningMethod.Ms_Based).Rnd.All();//MS-Assisted MS-Based
            // LPP is the only signalling protocol offered.
            configurator.EnumLoop<Technologies.Lbs.SignalingProtocolType>().Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp).Rnd.Filter(x => x == Technologies.Lbs.SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// The steps are ordered on purpose: the sub-test time step is built from CellSettings, and
        /// the measurement times are read from the active scenario, so each of these must be set
        /// before it is read.
        /// </summary>
        protected override void InitializeSettings()
        {
            //InitializeSettings() will be called within the new Base-Class with every test run before LbsChamberControl will be created
            var container = Settings;//Singleton

            // Element 0 is the LTE cell and element 1 is the NR cell. Both use SISO in each
            // direction, noise off and a downlink power of -85 dBm, written as the negated value
            // of dBm(85.0).
            container.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85.0),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -DoubleExtensions.dBm(85.0),
                }
            };

            // Option 3 is the EN-DC deployment with an LTE anchor, which matches the LTE plus NR
            // cell pair above. EPS fallback is switched off.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            container.SubTests = new[]
            {
                new SubTestContainer
                {
                    // There is a single sub-test with a single time step.
                    // Cast<TimeStepCellSettings>() throws InvalidCastException if any cell
                    // settings object is not a TimeStepCellSettings, so every entry in
                    // CellSettings must be of that type.
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60), // 1 min to allow the pre-activation, up to 30s for the SS aGPS assistance
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }
                    }
                },
            };

            // The zero reference location set here is temporary; it is replaced later in this
            // method by the default reference position of scenario 0.
            container.LbsSettings = new Technologies.Lbs.LbsSettingsContainer()
            {
                ReferenceLocation = new Technologies.Lbs.LocationSpherical(new CommonTypes.DoubleContest(0), new CommonTypes.DoubleContest(0), new CommonTypes.Length(0)),
                SignalingTransport = Technologies.Lbs.SignalingTransportMethod.ControlPlane,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.Up_Degrees_Angular_Resolution,
            };

            //enable for 2 random scenarios
            var firstScenario = (Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();

            // The satellite collection is taken from firstScenario and changed in place, so the
            // edits below affect the scenario object that is inserted at index 0.
            Technologies.Lbs.SatelliteCollection scenario1_4charateringSVs = firstScenario.SatellitesCollection;
            // All satellites are deactivated first. The six entries below, three GPS and three
            // GLONASS, are then each given a power and marked as simulated.
            scenario1_4charateringSVs.DeactivateAllSatellites();

            //scenario 1 for band 4 characteristic
            Technologies.Lbs.SpaceVehicleId sv1 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 20);
            scenario1_4charateringSVs.SetSatellitePower(sv1, new CommonTypes.PowerLog(-128.2)); //Pn=-128.2dB, Strongest signal ( -123.2 dBm), Hybrid (aid of simulated SVs at -146 dBm)
            scenario1_4charateringSVs[sv1].IsSimulated = true;

            // The two weaker GPS vehicles are both set to -146, well below the -128.2 of the
            // strongest one.
            Technologies.Lbs.SpaceVehicleId sv2 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 28);
            scenario1_4charateringSVs.SetSatellitePower(sv2, new CommonTypes.PowerLog(-146));
            scenario1_4charateringSVs[sv2].IsSimulated = true;

            Technologies.Lbs.SpaceVehicleId sv3 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 32);
            scenario1_4charateringSVs.SetSatellitePower(sv3, new CommonTypes.PowerLog(-146));
            scenario1_4charateringSVs[sv3].IsSimulated = true;

            // GLONASS vehicles follow the same pattern: one medium-power satellite and two at
            // -146.
            Technologies.Lbs.SpaceVehicleId glo_sv1 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 5);
            scenario1_4charateringSVs.SetSatellitePower(glo_sv1, new CommonTypes.PowerLog(-130.7)); //Pn=-130.7dB, Medium signal (-130.7 dBm); Hybrid aiding of other 3 satellites compensates for the presence of low signal strength SV
            scenario1_4charateringSVs[glo_sv1].IsSimulated = true;

            Technologies.Lbs.SpaceVehicleId glo_sv2 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 10);
            scenario1_4charateringSVs.SetSatellitePower(glo_sv2, new CommonTypes.PowerLog(-146));
            scenario1_4charateringSVs[glo_sv2].IsSimulated = true;

            Technologies.Lbs.SpaceVehicleId glo_sv3 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 20);
            scenario1_4charateringSVs.SetSatellitePower(glo_sv3, new CommonTypes.PowerLog(-146));
            scenario1_4charateringSVs[glo_sv3].IsSimulated = true;

            //needed due to bug in ts4.6
            container.LbsSettings.GnssSettings.InsertTestScenario(index: 0, firstScenario);

            //scenario 2 for band 4 characteristic
            var secondScenario = (Technologies.Lbs.IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();

            // The second scenario is built the same way as the first but uses other GPS vehicle
            // numbers; GLONASS 10 and 20 appear in both scenarios.
            Technologies.Lbs.SatelliteCollection scenario2_4charateringSVs = secondScenario.SatellitesCollection;
            scenario2_4charateringSVs.DeactivateAllSatellites();

            Technologies.Lbs.SpaceVehicleId sv4 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 1);
            scenario2_4charateringSVs.SetSatellitePower(sv4, new CommonTypes.PowerLog(-128.2));//Pn=-128.2dB, Strongest signal ( -123.2 dBm), Hybrid (aid of simulated SVs at -146 dBm)
            scenario2_4charateringSVs[sv4].IsSimulated = true;
            Technologies.Lbs.SpaceVehicleId sv5 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 8);
            scenario2_4charateringSVs.SetSatellitePower(sv5, new CommonTypes.PowerLog(-146));
            scenario2_4charateringSVs[sv5].IsSimulated = true;
            Technologies.Lbs.SpaceVehicleId sv6 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 26);
            scenario2_4charateringSVs.SetSatellitePower(sv6, new CommonTypes.PowerLog(-146));
            scenario2_4charateringSVs[sv6].IsSimulated = true;

            Technologies.Lbs.SpaceVehicleId glo_sv4 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 8);
            scenario2_4charateringSVs.SetSatellitePower(glo_sv4, new CommonTypes.PowerLog(-130.7)); //Pn=-130.7dB, Medium signal (-130.7 dBm); Hybrid aiding of other 3 satellites compensates for the presence of low signal strength SV
            scenario2_4charateringSVs[glo_sv4].IsSimulated = true;
            Technologies.Lbs.SpaceVehicleId glo_sv5 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 10);
            scenario2_4charateringSVs.SetSatellitePower(glo_sv5, new CommonTypes.PowerLog(-146));
            scenario2_4charateringSVs[glo_sv5].IsSimulated = true;
            Technologies.Lbs.SpaceVehicleId glo_sv6 = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Glonass, 20);
            scenario2_4charateringSVs.SetSatellitePower(glo_sv6, new CommonTypes.PowerLog(-146));
            scenario2_4charateringSVs[glo_sv6].IsSimulated = true;

            // Insertion order matters: the ActiveScenario index set next refers to this position,
            // so index 1 means the second scenario.
            container.LbsSettings.GnssSettings.InsertTestScenario(index: 1, secondScenario);

            //change 1st position to 2nd scenario
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            // With ActiveScenario set to 1, this returns the second scenario. Its nominal start
            // time feeds the date and time-of-day settings below.
            var activeScenario = container.LbsSettings.GnssSettings.GetActiveScenario();
            container.LbsSettings.GnssSettings.TestEnable = true;
            // Random scenario testing is selected together with TestEnable, so both inserted
            // scenarios are part of the test.
            container.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.Random_Scenarios;

            container.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
           
            // The modulo keeps only the seconds within the current day of the GPS week. For
            // example, a GpsTimeOfWeek of 183600 gives 183600 % 86400 = 10800, so TimeOfDay is 3
            // hours.
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location comes from scenario 0 (the first scenario), while the active
            // scenario set above is index 1.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            //Message
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The response time requested in the LPP QoS is 20 s, while the response time limit
            // further down allows 20.3 s.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = Technologies.Lbs.GnssTimeAssistanceType.Precise_Gnss_Time;
            // The ETC reset message is sent after each positioning procedure rather than once.
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = Technologies.Lbs.EtcResetSendingFrequencyType.After_Each_Positioning_Procedure;

            container.LbsSettings.MeasurementSettings.ReportingConfiguration = Technologies.Lbs.LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off here, yet the limits container below still lists
            // two sigma items for horizontal accuracy.
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Together with the next two settings, this sets an altitude range of 0 to 500 m and
            // allows a random location offset of up to 3000 m from the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = DoubleExtensions.Meters(0);
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = DoubleExtensions.Meters(500);
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = DoubleExtensions.Meters(3000);

            // Names the 3GPP test case identifier stored with the GNSS settings.
            container.LbsSettings.GnssSettings.TestCase3Gpp = Technologies.Lbs.Gnss3GppTestCase.Ts38455_15_5_3_2;

            //Asserts //without Sigma evaluations
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<Technologies.Lbs.SigmaXitem>()
                {
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Sigma67, 50, 67),
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.Sigma67, 100, 95),
                },

                NumberOfIterations = 0,
            };

            // Called last, after every LbsSettings field and the limits have been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
