/*
 * Defines one NR positioning test case with multi-path GPS, judged by the settings it builds. The
 * constructor fills the metadata once. ConfigureTestplanEditor limits the plan editor to one FR1
 * NR cell and a few enum loops, adding extra R&D choices when the provider allows them.
 * InitializeSettings fills the shared Settings container in order: cell, network, subtest timing,
 * then LBS settings. It then builds two GPS satellite scenarios, selects the second as active,
 * derives timing from it, and sets a 20.3 s response limit and a 101.3 m horizontal accuracy limit
 * before a final default-initialization call.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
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
	using VelreFen.Contest.CommonTypes.Enumerations;
	using VelreFen.Contest.Technologies.Lbs;
	using VelreFen.Contest.Technologies.Nr;

	using Semver;

	/// <summary>
	/// Testcase KC152:
	/// * Testcase ID: 37.571_1_KC152_13.5_4_B_UPL
	/// * Testcase Title: Reference TP - Multi-path conditions [ A-GPS & Modernized Gps Multi-Path SA FR1 Uplane ]
	/// * rat:          NR
	/// * dut:          UE
	/// * channel:      N.A
	/// * pwrSweep2D:   N.A 
	/// 
	/// </summary>
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_4_B_UPL : LbsGnssSignalingTestcaseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_5_4_B_UPL"/> class.
		/// </summary>
		public LbsSignalingTestcase_KC152_Ts37_571_13_5_4_B_UPL()
		{
			// This fixed Guid is used twice below: as the TestcaseId and as the key for the
			// release visibility lookup, so both always refer to the same test.
			var testcaseId = new Guid("E58D1943-AF92-408D-95C1-9EDE41765654");

			// RuntimeInfo gives 40 minutes plus or minus 5, so the expected runtime range is 35 to
			// 45 minutes. The version comes from the build's semantic version string, parsed in
			// strict mode.
			Metadata = new TestMetadata
						   {
							   TestcaseNumber         = "13.5-4_B_UPL",
							   TestcaseVersion        = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
							   TestcaseDescription    = "A-GPS & Modernized Gps Multi-Path SA FR1 Uplane",
							   TestcaseId             = testcaseId,
							   RadioAccessTechnologies = "Nr",
							   RsProductInformation   = Products.KC152,
							   SpecificationData	  = Specifications.Ts37_571_1,
							   IsVisible			  = ReleaseDefinition.IsInRelease(testcaseId),
							   RuntimeInfo = new RuntimeInfo(averageRuntime: TimeSpan.FromMinutes(40), runtimeUncertaintyRange: TimeSpan.FromMinutes(5)),
							   IsVisibleWhenLicenseMissing = true,
						   };
		}

		/// <summary>
		/// Gets or sets the testcase metadata.
		/// </summary>
		public override ITestMetadata Metadata { get; set; }

		/// <summary>
		/// Configures editor.
		/// </summary>
		/// <param name="configurator">The configurator.</param>
		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator up front so that the cell setup calls below never run on
			// null.
			if (configurator == null)
			{
				throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
			}

			// Only one cell is set up, so cell index 0 below is the only valid index.
			var cell = configurator.SetupCellScenario(numberOfCells: 1);

			// Keeps only FR1 bands and drops the NrBand.None entry. Bandwidths per band come from
			// the NR bandwidth provider.
			cell.SetupNrCell(cellIndex: 0)

				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(bands => NrBandExtensions.EnumValuesFr1.Contains(bands) && bands != NrBand.None);

			// Only when the R&D provider reports availability, the same cell gets all bandwidths
			// and low, mid and high channel types. Otherwise the standard band filter above is the
			// only cell setup.
			if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cell.SetupNrCell(cellIndex: 0)
					.Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.Nop();
			}

			// Loops over four environmental conditions (Nn, Ll, Ln, Lh). The R&D view offers all
			// values of the enum.
			configurator
				.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
				.Rnd.All();

			// Loops over the two GNSS positioning methods Ue and NetworkBasedUe, with all values
			// offered in the R&D view.
			configurator
				.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x == GnssPositioningMethod.Ue || x == GnssPositioningMethod.NetworkBasedUe)

				.Rnd.All();

			// Protocols A and B are the only choices, and the R&D view is limited to the same two.
			configurator
				.EnumLoop<SignalingProtocolType>()
				.Filter(x => x == SignalingProtocolType.A || x == SignalingProtocolType.B)

				.Rnd.Filter(x => x == SignalingProtocolType.A || x == SignalingProtocolType.B);
		}

		/// <summary>
		/// Initialize settings.
		/// </summary>
		protected override void InitializeSettings()
		{
			// Local alias for Settings. Every assignment below writes into this one container.
			var lbsConformanceContainer = Settings;
			// One NR cell with physical cell id 0, SISO on both links, noise off, and -85 dBm
			// downlink power. This array must be assigned before the subtest block, which reads
			// it.
			lbsConformanceContainer.CellSettings = new ICellSettingsCommon[]
										{
											new NrCellSettings
												{
													PhysicalCellId = 0,
													DownlinkAntennaSystem = AntennaSystem.Siso,
													UplinkAntennaSystem = AntennaSystem.Siso,
													NoiseEnabled = false,
													DownlinkPower = -85.dBm()
												}
										};
			// Standalone Option 2 deployment with EPS fallback turned off.
			lbsConformanceContainer.NetworkSettings = new NetworkSettingsContainer
																	      {
															                    DeploymentOption = NetworkArchitectureDeployment.Option2,
															                    EpsFallBack = false
														                    };
			// One subtest holding a single time step.
			lbsConformanceContainer.SubTests = new[]
											    {
												    new SubTestContainer
														{
															TimeSteps = new[]
																		{
																			new TimeStepSettings 
																					{
																						// The step waits up to 60 s. Its cells are the cell
																						// settings from above cast to TimeStepCellSettings.
																						// Because of ToArray the cast runs right away, so a
																						// cell of any other type fails here.
																						Timeout = TimeSpan.FromSeconds(60),
																						Cells = lbsConformanceContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
																					}
																		}
														},
											    };

			// This zero latitude, longitude and height location is only a placeholder. It is
			// replaced later by scenario 0's default reference position.
			lbsConformanceContainer.LbsSettings = new LbsSettingsContainer
			                                          {
				                                          ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
			                                          SignalingTransport              = SignalingTransportMethod.User,
			                                          AngleFormat                     = PositionAngleFormat.DegMinSec
			                                      };

			// Starts from the scenario-1 template for subclause 7 subtest 4. The result is cast to
			// IGnssTestScenario so that its satellite collection can be edited.
			var gnssTestScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4
			                                                          .CreateWriteableCopy();

			var satelliteCollection = gnssTestScenario.SatellitesCollection;

			// Every satellite is switched off first, so only the six GPS satellites set below (1,
			// 11, 17, 19, 23, 28) are simulated, each at -128.5.
			satelliteCollection.DeactivateAllSatellites();

			var satGps1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satelliteCollection.SetSatellitePower(satGps1, new PowerLog(-128.5));
			satelliteCollection[satGps1].IsSimulated = true;

			var satGps11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
			satelliteCollection.SetSatellitePower(satGps11, new PowerLog(-128.5));
			satelliteCollection[satGps11].IsSimulated = true;

			var satGps17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
			satelliteCollection.SetSatellitePower(satGps17, new PowerLog(-128.5));
			satelliteCollection[satGps17].IsSimulated = true;
			// Satellites 17, 19, 23 and 28 add a multipath copy at -134.7, which is 6.2 below the
			// direct -128.5. The copy uses time shift 0.5 and a -0.1 Hz Doppler shift.
			satelliteCollection[satGps17].MultipathEnabled = true;
			satelliteCollection[satGps17].MultipathPower = new PowerLog(-134.7);
			satelliteCollection[satGps17].MultipathTimeShift = 0.5;
			satelliteCollection[satGps17].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
			satelliteCollection.SetSatellitePower(satGps19, new PowerLog(-128.5));
			satelliteCollection[satGps19].IsSimulated = true;
			satelliteCollection[satGps19].MultipathEnabled = true;
			satelliteCollection[satGps19].MultipathPower = new PowerLog(-134.7);
			satelliteCollection[satGps19].MultipathTimeShift = 0.5;
			satelliteCollection[satGps19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
			satelliteCollection.SetSatellitePower(satGps23, new PowerLog(-128.5));
			satelliteCollection[satGps23].IsSimulated = true;
			satelliteCollection[satGps23].MultipathEnabled = true;
			satelliteCollection[satGps23].MultipathPower = new PowerLog(-134.7);
			satelliteCollection[satGps23].MultipathTimeShift = 0.5;
			satelliteCollection[satGps23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satelliteCollection.SetSatellitePower(satGps28, new PowerLog(-128.5));
			satelliteCollection[satGps28].IsSimulated = true;
			satelliteCollection[satGps28].MultipathEnabled = true;
			satelliteCollection[satGps28].MultipathPower = new PowerLog(-134.7);
			satelliteCollection[satGps28].MultipathTimeShift = 0.5;
			satelliteCollection[satGps28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			// Scenario 1 goes in at index 0. Index 0 is also where the reference position is read
			// from further down.
			lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

			// The second scenario follows the same pattern: deactivate all, then enable GPS 1, 7,
			// 8, 17, 27 and 28 at -128.5. Satellites 8, 17, 27 and 28 get the same multipath
			// settings.
			var gnssTestScenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4
				.CreateWriteableCopy();

			var satelliteCollection2 = gnssTestScenario2.SatellitesCollection;

			satelliteCollection2.DeactivateAllSatellites();

			var satGps1_2 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
			satelliteCollection2.SetSatellitePower(satGps1_2, new PowerLog(-128.5));
			satelliteCollection2[satGps1_2].IsSimulated = true;

			var satGps07_2 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
			satelliteCollection2.SetSatellitePower(satGps07_2, new PowerLog(-128.5));
			satelliteCollection2[satGps07_2].IsSimulated = true;

			var satGps08_2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
			satelliteCollection2.SetSatellitePower(satGps08_2, new PowerLog(-128.5));
			satelliteCollection2[satGps08_2].IsSimulated = true;
			satelliteCollection2[satGps08_2].MultipathEnabled = true;
			satelliteCollection2[satGps08_2].MultipathPower = new PowerLog(-134.7);
			satelliteCollection2[satGps08_2].MultipathTimeShift = 0.5;
			satelliteCollection2[satGps08_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps17_2 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
			satelliteCollection2.SetSatellitePower(satGps17_2, new PowerLog(-128.5));
			satelliteCollection2[satGps17_2].IsSimulated = true;
			satelliteCollection2[satGps17_2].MultipathEnabled = true;
			satelliteCollection2[satGps17_2].MultipathPower = new PowerLog(-134.7);
			satelliteCollection2[satGps17_2].MultipathTimeShift = 0.5;
			satelliteCollection2[satGps17_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps27_2 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
			satelliteCollection2.SetSatellitePower(satGps27_2, new PowerLog(-128.5));
			satelliteCollection2[satGps27_2].IsSimulated = true;
			satelliteCollection2[satGps27_2].MultipathEnabled = true;
			satelliteCollection2[satGps27_2].MultipathPower = new PowerLog(-134.7);
			satelliteCollection2[satGps27_2].MultipathTimeShift = 0.5;
			satelliteCollection2[satGps27_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			var satGps28_2 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
			satelliteCollection2.SetSatellitePower(satGps28_2, new PowerLog(-128.5));
			satelliteCollection2[satGps28_2].IsSimulated = true;
			satelliteCollection2[satGps28_2].MultipathEnabled = true;
			satelliteCollection2[satGps28_2].MultipathPower = new PowerLog(-134.7);
			satelliteCollection2[satGps28_2].MultipathTimeShift = 0.5;
			satelliteCollection2[satGps28_2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

			// Scenario 2 goes in at index 1, which is the index made active next.
			lbsConformanceContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario2);

			// Index 1 must be set before GetActiveScenario. Otherwise the start time and time of
			// day below would come from another scenario.
			lbsConformanceContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
			var activeScenario = lbsConformanceContainer.LbsSettings.GnssSettings.GetActiveScenario();
			lbsConformanceContainer.LbsSettings.GnssSettings.TestEnable = true;
			lbsConformanceContainer.LbsSettings.GnssSettings.TestType = GnssTestType.SingleShot;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
			// Time of day is the week-seconds value modulo 86400. For example, 200000 s into the
			// week gives 200000 % 86400 = 27200 s, which is 07:33:20.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeOfDay         = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
			lbsConformanceContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
			// The reference location is taken from the scenario at index 0, not from the active
			// one. This overwrites the zero placeholder set earlier.
			lbsConformanceContainer.LbsSettings.ReferenceLocation                     = lbsConformanceContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
			// Time-of-day assistance allows up to 1800 ms of offset and a 120 s time jump.
			lbsConformanceContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
			lbsConformanceContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(0);
			lbsConformanceContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsOrGalileo;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FirstTime;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
			lbsConformanceContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
			// Test positions are limited to 0 to 500 m above sea level and to at most 3000 m of
			// random offset from the reference position.
			lbsConformanceContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
			lbsConformanceContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
			lbsConformanceContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters() ;
			lbsConformanceContainer.LbsSettings.GnssSettings.TestCase3Gpp                     = Gnss3GppTestCase.Subclause675;
			// GPS is linked to the L1 and L5 frequencies through this list, and the dictionary
			// entry below points at it. Multi-frequency mode is then turned on.
			lbsConformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
			lbsConformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
			lbsConformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, lbsConformanceContainer.LbsSettings.GnssSettings.MultiFrequencyLinksList);
			lbsConformanceContainer.LbsSettings.GnssSettings.IsMultiFrequency = true;
			// The multi-frequency power offset is 3.5; the Convert call just returns that same
			// double.
			lbsConformanceContainer.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
			//Expected Results
			lbsConformanceContainer.LbsbsLimitsSettings = new LbsLimitsContainer
			{
				ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
				HorizontalAccuracy = 101.3.Meters(),
				MinimumNumberOfResiduals = 0,
				MaximumResidual = null,
				MinimumResidual = null,
				SigmaLimitsHorizontalAccuracy = (new [] {new SigmaXitem(XSigma.center, 50, 67),new SigmaXitem(XSigma.center, 100, 95)}).ToList(),
				NumberOfIterations = 0
			};

			// Runs last, after the limits are set, and gets the fully filled LBS settings for
			// default initialization.
			LbsContainerGnssSupport.InitializeDefaultContianer(lbsConformanceContainer.LbsSettings);
		}
	}
}
