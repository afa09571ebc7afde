/*
 * Defines a GNSS location test with coarse time assistance over EN-DC, using one LTE cell and one
 * NR cell. The parameterless constructor fixes the test's metadata. ConfigureTestplanEditor limits
 * the bands, bandwidths and loop values the testplan editor offers. InitializeSettings fills the
 * shared Settings object with cell, network, sub-test, GNSS scenario and pass-limit values. Two
 * predefined GNSS scenarios are copied and cut down to eight GPS satellites each, and the second
 * copy is made active and supplies the measurement timing.
 */
using System;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
	/// <summary>
	/// Contains the implementation of test case 61409.<para />
	/// Sec 13.2.1-1 Sensitivity Coarse Time Assistance
	/// </summary>
	public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61409 : LbsGnssSignalingTestcaseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61409"/>
		/// class. This constructor is required by the framework.
		/// </summary>
		public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61409()
        {
            // The same Guid is used as the metadata TestcaseId and as the key for the release
            // visibility check, so the two always agree.
            var testcaseId = new Guid("77DB9703-DA8E-4ADC-A00C-5259353538FA");
            // The version is parsed from the build's SemVer string with the strict style, so
            // construction throws if that string is not a strict semantic version.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "61409",
                TestcaseVersion = SemVersion.Parse(global::GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.2.1-1 Sensitivity Coarse Time Assistance",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

		/// <summary>Gets the test suite metadata.</summary>
		public override ITestMetadata Metadata { get; set; }

		/// <summary>Configures the test editor with default values and options.</summary>
		/// <param name="configurator">Specifies testplan editor configurator interface instance.</param>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {

            // Every later call goes through the configurator, so a null argument is rejected here
            // with a named exception instead of failing on first use.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up in an EN-DC arrangement; index 0 is then configured as the LTE
            // cell and index 1 as the NR cell, matching the order of the cell settings array in
            // InitializeSettings.
            ICellScenarioConfiguratorCarrierAggregationFilterEndc cellScenarioConfiguratorMcc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            // The LTE cell is fixed at 20 MHz, and the band filter admits only FDD band 66.
            cellScenarioConfiguratorMcc.SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd66);

            // The NR cell is likewise fixed at 20 MHz and limited to band n71.
            cellScenarioConfiguratorMcc.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz20)
                .FilterBands(x => x == NrBand.N71);


            // When R&D availability is reported, all bandwidths and low/mid/high channel types are
            // unlocked, but the band filters are applied again, so each cell still offers only its
            // single band.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenarioConfiguratorMcc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd66);
                cellScenarioConfiguratorMcc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N71);
            }

            // device parameter loop
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x == EnvironmentalCondition.Nn)
                .Rnd.All();

            // Keeping both UE-assisted and UE-based positioning gives the loop two variants to
            // run.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased)
                .Rnd.All();

            // LPP is the only protocol allowed by both the normal filter and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LPP).Rnd.Filter(x => x == SignalingProtocolType.LPP);
        }

        /// <summary>
        /// Configure the test suite testplan editor default values lbs settings container.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Index 0 must be the LTE cell and index 1 the NR cell to match the editor setup. Both
            // start at -85 dBm, with SISO on both links and noise off.
            this.Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option 3 deployment matches the LTE-anchored EN-DC cell pair configured above.
            this.Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test with one 60 s time step reuses the cell settings objects just created.
            // Cast requires each of them to be a TimeStepCellSettings, otherwise ToArray throws
            // InvalidCastException.
            this.Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = this.Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } },
                }
            };

            // The zero reference location here is a placeholder and is replaced after the GNSS
            // scenarios are in place.
            this.Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.DecimalDegree,
            };

            // The predefined scenario is cast to IReadOnly and a writeable copy is taken, and the
            // satellite edits below are made on that copy.
            var scenario_1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();

            var satCollection = scenario_1.SatellitesCollection;
            // Deactivating every satellite first leaves only the ones listed below simulated: GPS
            // 1 at -141 and GPS 4, 11, 17, 19, 20, 23 and 28 at -146.
            satCollection.DeactivateAllSatellites();
            {
                // Each satellite is set in its own block so the local name sat can be reused.
                // Setting power alone is not enough; IsSimulated must also be set for the
                // satellite to take part.
                var sat = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-141));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 4, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                satCollection.SetSatellitePower(sat, new PowerLog(-146));
                satCollection[sat].IsSimulated = true;
            }

            // The first copy goes to position 0 in the GNSS settings.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario_1);

            // The second copy keeps GPS 1 at -141 and GPS 7, 8, 15, 17, 26, 27 and 28 at -146.
            var scenario_2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1).CreateWriteableCopy();

            var satCollection2 = scenario_2.SatellitesCollection;
            satCollection2.DeactivateAllSatellites();
            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-141));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 15, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            {
                var sat = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
                satCollection2.SetSatellitePower(sat, new PowerLog(-146));
                satCollection2[sat].IsSimulated = true;
            }

            // Insertion at position 1 makes scenario_2 the entry that ActiveScenario = 1 selects
            // on the next line.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario_2);
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // The active scenario is read back only after the index is set, so the timing values
            // below come from scenario_2.
            var scenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TtffCoarse;
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = scenario.NominalStartTime;
            // Time of day is the GPS time of week reduced modulo 86400 s; for example, a time of
            // week of 200000 s gives 200000 - 2 x 86400 = 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(scenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // This replaces the zero placeholder with the default reference position of the
            // scenario at index 0, scenario_1, not of the active one.
            this.Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS requests a 20 s response time, while the pass limit set below allows
            // 20.3 s.
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            // Coarse time assistance matches the TtffCoarse test type chosen above. Results are
            // evaluated single-shot, with sigma evaluation turned off.
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.coarse;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AfterLastScenario;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated positions are limited to 0–500 m above sea level and to no more than 3000
            // m from the reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC92;

            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. Residual
            // checks are off, with a minimum count of 0 and no bounds, and the iteration count is
            // 0.
            this.Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy =
                    new System.Collections.Generic.List<SigmaXitem>()
                    {
                        new SigmaXitem(XSigma.Sigma1000, 50, 67),
                        new SigmaXitem(XSigma.Sigma1000, 100, 95)
                    },
                NumberOfIterations = 0
            };

            // This is called last, so it receives the container with every LbsSettings value above
            // already assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
