/*
 * Defines a signaling test case for A-GPS L1 C/A dynamic range over EN-DC, with an LTE cell and an
 * FR2 NR cell and user-plane transport. The constructor fixes the metadata.
 * ConfigureTestplanEditor declares which cells, bands and parameter values the test plan editor
 * offers. InitializeSettings fills Settings with cell, network, subtest, LBS and limit values,
 * including two GNSS scenarios that each simulate six GPS satellites at stepped powers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
    public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_4_1_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// default c'tor (object initializer)
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_4_1_UPL()
        {
            // This fixed GUID is both the test case identity and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes identity and release
            // visibility together.
            Guid testcaseId = new Guid("9B56755A-9545-47BA-A097-238CA2D2C41F");
            // The version comes from GitVersionInformation.SemVer under strict parsing, so a
            // non-strict version string makes this constructor throw.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.4-1_UPL",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS L1 C/A Dynamic Range EN-DC Fr2 UPlane",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <inheritdoc cref="ITestcase.Metadata"/>
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc cref="ITestcase.ConfigureTestplanEditor"/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator up front, before any of the chained setup calls below
            // would dereference it.
            if (configurator == null)
            {
                throw new ArgumentNullException("configurator", "configurator is null in ConfigureTestplanEditor");
            }
            
            // Two cells are set up as EN-DC; index 0 is configured as the LTE cell and index 1 as
            // the NR cell below, and InitializeSettings builds its cell array in the same order.
            var cellScenario = configurator.SetupCellScenario(2)
                                           .SetupEnDc(1, 1)
                                           ;
            cellScenario.SetupLteCell(0)
                        .SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                        ;
            // Only FR2 NR bands are offered, and NrBand.None is excluded even if the FR2 list
            // contains it.
            cellScenario.SetupNrCell(1)
                        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
						.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None)
                        ;

            // The extra bandwidth and low/mid/high channel options are offered only when R&D
            // availability is reported for this test case; otherwise the cells keep the per-band
            // bandwidth providers set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {    
                cellScenario.SetupLteCell(0)
                            .Rnd
							.EnableAllBandwidths()
							.SetChannelTypeLowMidHigh()
                            .Nop();
                cellScenario.SetupNrCell(1)
                            .Rnd
							.EnableAllBandwidths()
							.SetChannelTypeLowMidHigh()
                            .Nop();
				
            }

			// Only the environmental conditions Nn, Ll, Ln and Lh are selectable, and Rnd.All()
			// enables all four of them.
			configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

			// Both UE-based and UE-assisted positioning are offered; other methods are filtered
			// out.
			configurator.EnumLoop<GnssPositioningMethod>()
						.Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
						.Rnd.All();

            // Unlike the loops above, the Rnd level gets the same RrcLcs/RrcDl filter again
            // instead of All().
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.RrcLcs || x == SignalingProtocolType.RrcDl)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.RrcLcs || x == SignalingProtocolType.RrcDl)
                        ;
        }
		/// <inheritdoc cref="LbsGnssSignalingTestcaseBase.InitializeSettings"/>
		protected override void InitializeSettings()
		{
			// The LTE and NR cells share the same plain setup: PCI 0, SISO in both directions, no
			// noise and -85 dBm downlink. This array must be assigned before SubTests is built,
			// because the time step reuses its entries.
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
					   }

			   };
			// Option3 is the EN-DC deployment, which matches SetupEnDc in the editor
			// configuration.
			Settings.NetworkSettings = new NetworkSettingsContainer()
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};
			// There is one subtest with one 60 s time step. Cast returns the same cell settings
			// objects, not copies, and it throws InvalidCastException if an entry is not a
			// TimeStepCellSettings.
			Settings.SubTests = new SubTestContainer[]
			{
				new SubTestContainer
				{
					TimeSteps = new TimeStepSettings[]
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60),
							Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
						}
					}
				}
			};
			// The zero reference location is only an initial value; it is replaced by the scenario
			// 0 default position further down.
			Settings.LbsSettings = new LbsSettingsContainer
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
				SignalingTransport = SignalingTransportMethod.User,
				AngleFormat = PositionAngleFormat.DecimalDegree,
			};

			// A writable copy is edited here. All satellites are deactivated first, so only the
			// six GPS vehicles enabled below are simulated. Their powers step down from -128.2 dB
			// to -134, then -140, then three at -146.
			var scenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy() as IGnssTestScenario;
			var satelliteCollection = scenario.SatellitesCollection;
			satelliteCollection.DeactivateAllSatellites();

			var satGps1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satelliteCollection.SetSatellitePower(satGps1, new PowerLog(-128.2));
			satelliteCollection[satGps1].IsSimulated = true;

			var satGps11 = new SpaceVehicleId(GnssStandard.Gps, 11);
			satelliteCollection.SetSatellitePower(satGps11, new PowerLog(-134));
			satelliteCollection[satGps11].IsSimulated = true;

			var satGps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satelliteCollection.SetSatellitePower(satGps17, new PowerLog(-140));
			satelliteCollection[satGps17].IsSimulated = true;

			var satGps19 = new SpaceVehicleId(GnssStandard.Gps, 19);
			satelliteCollection.SetSatellitePower(satGps19, new PowerLog(-146));
			satelliteCollection[satGps19].IsSimulated = true;

			var satGps23 = new SpaceVehicleId(GnssStandard.Gps, 23);
			satelliteCollection.SetSatellitePower(satGps23, new PowerLog(-146));
			satelliteCollection[satGps23].IsSimulated = true;

			var satGps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satelliteCollection.SetSatellitePower(satGps28, new PowerLog(-146));
			satelliteCollection[satGps28].IsSimulated = true; 
			
			// The first scenario takes GNSS scenario slot 0. The same satelliteCollection variable
			// is then reused for the second scenario.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);
			var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy() as IGnssTestScenario;
			satelliteCollection = scenario2.SatellitesCollection;
			satelliteCollection.DeactivateAllSatellites();

			// The second scenario follows the same power pattern (-128.2, -134, -140, then three
			// at -146) but uses GPS vehicles 1, 7, 8, 17, 27 and 28.
			var agpsSatGps1 = new SpaceVehicleId(GnssStandard.Gps, 1);
			satelliteCollection.SetSatellitePower(agpsSatGps1, new PowerLog(-128.2));
			satelliteCollection[agpsSatGps1].IsSimulated = true;

			var agpsSatGps7 = new SpaceVehicleId(GnssStandard.Gps, 7);
			satelliteCollection.SetSatellitePower(agpsSatGps7, new PowerLog(-134));
			satelliteCollection[agpsSatGps7].IsSimulated = true;

			var agpsSatGps8 = new SpaceVehicleId(GnssStandard.Gps, 8);
			satelliteCollection.SetSatellitePower(agpsSatGps8, new PowerLog(-140));
			satelliteCollection[agpsSatGps8].IsSimulated = true;

			var agpsSatGps17 = new SpaceVehicleId(GnssStandard.Gps, 17);
			satelliteCollection.SetSatellitePower(agpsSatGps17, new PowerLog(-146));
			satelliteCollection[agpsSatGps17].IsSimulated = true;

			var agpsSatGps27 = new SpaceVehicleId(GnssStandard.Gps, 27);
			satelliteCollection.SetSatellitePower(agpsSatGps27, new PowerLog(-146));
			satelliteCollection[agpsSatGps27].IsSimulated = true;

			var agpsSatGps28 = new SpaceVehicleId(GnssStandard.Gps, 28);
			satelliteCollection.SetSatellitePower(agpsSatGps28, new PowerLog(-146));
			satelliteCollection[agpsSatGps28].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);


			// Slot 1 (the second scenario) is made active, and its nominal start time drives the
			// measurement date and time of day below.
			Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
			var initializeGnssTestScenarioEutraFast = Settings.LbsSettings.GnssSettings.GetActiveScenario();
			Settings.LbsSettings.GnssSettings.TestEnable = true;
			Settings.LbsSettings.GnssSettings.TestType = GnssTestType.EutraPerformanceTestFast;
			Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = initializeGnssTestScenarioEutraFast.NominalStartTime;
			// Time of day is the GPS time of week modulo one day. For example, 200000 s of the
			// week gives 200000 % 86400 = 27200 s, which is 07:33:20.
			Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(initializeGnssTestScenarioEutraFast.NominalStartTime.GpsTimeOfWeek % 86400);
			Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0d;
			// The reference location is taken from scenario 0, even though scenario 1 is the
			// active one.
			Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
			Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
			Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Gps;
			Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.SubStateEntry;
			Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
			Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
			Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
			// This ties the GNSS configuration to 3GPP test case 13.4.1, the same number given in
			// the metadata.
			Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TC_13_4_1;
			// Pass limits are a 20.3 s response time and 101.3 m horizontal accuracy, and no
			// residual checks are set (minimum count 0, bounds null).
			Settings.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = Length.FromMeters(101.3),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.RRms, 50.0, 67.0), new SigmaXitem(XSigma.RRms, 100.0, 95.0) },
				NumberOfIterations = 0,
			};
			// Called last so it receives the fully populated LbsSettings.
			LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
		}
    }
}
