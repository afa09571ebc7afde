/*
 * Defines one GNSS positioning test case: an A-GPS moving scenario over an EN-DC link, with an LTE
 * anchor cell and an FR2 NR cell. The constructor fills the test metadata. ConfigureTestplanEditor
 * sets which cells, bands and parameter loops the test-plan editor offers. InitializeSettings
 * fills the shared Settings container with cell, network, sub-test, GNSS scenario, measurement and
 * limit values, then calls the GNSS default initializer last.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC211
{
	/// <summary>
	/// Automatic based Testcase [13.7-1] of LBS_Signaling_TS_37_571_Performance
	/// </summary>
	public sealed class LbsSignalingTestcase_KC211_Ts37_571_13_7_1 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Constructor of Testcase [13.7-1] of LBS_Signaling_TS_37_571_Performance
        /// </summary>
        public LbsSignalingTestcase_KC211_Ts37_571_13_7_1()
        {
            // The same Id is stored as the TestcaseId and is also used to look up visibility in
            // ReleaseDefinition, so changing it affects both.
            System.Guid Id = new System.Guid("53EAF96F-F983-4E46-8A3D-6568773537F5");

            Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.7-1",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
				TestcaseDescription = "A-GPS L1 C/A Moving scenario and periodic update EN-DC Fr2 CPlane",
                TestcaseId = Id,
				RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC211,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(Id),
				RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(20.0), TimeSpan.FromMinutes(5.0)),
				IsVisibleWhenLicenseMissing = true
            };
        }


        /// <summary>
        /// 3GPP metadata about Testcase "KC211_Ts37_571_13_7_1"
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

		public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
		{
			// Rejects a null configurator up front, so the fluent calls below never run against
			// null.
			if (configurator is null)
			{
				throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
			}

			// Two cells in EN-DC: editor cell 0 is set up as LTE and cell 1 as NR. This matches
			// the order of the CellSettings array built in InitializeSettings.
			ICellScenarioConfiguratorCarrierAggregationFilterEndc cs = configurator.SetupCellScenario(2).SetupEnDc(01, 01);

			cs.SetupLteCell(0)
				.SetBandwidthPerBand(new LteBandwidthPerCellProvider());

			// The NR cell is limited to FR2 bands. NrBand.None is excluded explicitly, even if it
			// appears in EnumValuesFr2.
			cs.SetupNrCell(1)
				.SetBandwidthPerBand(new NrBandwidthPerCellProvider())
				.FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);


			// The extra bandwidth and low/mid/high channel options are added only when the R&D
			// availability check returns true; otherwise the editor keeps just the filtered
			// bandwidth providers.
			if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
			{
				cs.SetupLteCell(0).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.Nop();

				cs.SetupNrCell(1).Rnd.EnableAllBandwidths()
					.SetChannelTypeLowMidHigh()
					.Nop();
			}

			// Only four environmental conditions (Nn, Ll, Ln, Lh) are looped, and all of them are
			// also enabled in the Rnd selection.
			configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
			   x == EnvironmentalCondition.Ll ||
			   x == EnvironmentalCondition.Ln ||
			   x == EnvironmentalCondition.Lh).Rnd.All();

			configurator.EnumLoop<GnssPositioningMethod>().Filter(x => (x == GnssPositioningMethod.AGpsUeBasedPosCalc) || (x == GnssPositioningMethod.AGpsUeAssistedPosCalc)).Rnd.All();
			// Signalling is fixed to LPP: both the normal loop and the Rnd selection are filtered
			// to that one value.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => (x == SignalingProtocolType.Lpp)).Rnd.Filter(x => (x == SignalingProtocolType.Lpp));

		}

		protected override void InitializeSettings()
		{
			// `s` is an alias for Settings; every assignment below writes into that shared
			// container.
			LbsConformanceContainer s = Settings;
			s.CellSettings = new ICellSettingsCommon[]
			{
				new LteCellSettings()
				{
					// Both cells use physical cell ID 0, SISO in both directions, noise disabled
					// and -85 dBm downlink power.
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm(),
				},
				new NrCellSettings()
				{
					PhysicalCellId = 0,
					DownlinkAntennaSystem = AntennaSystem.Siso,
					UplinkAntennaSystem = AntennaSystem.Siso,
					NoiseEnabled = false,
					DownlinkPower = -85.0.dBm()
				}
			};

			// Option 3 deployment is the EN-DC setup configured in the editor, with EPS fallback
			// turned off.
			s.NetworkSettings = new NetworkSettingsContainer()
			{
				DeploymentOption = NetworkArchitectureDeployment.Option3,
				EpsFallBack = false,
			};

			// A single sub-test with a single time step, whose per-cell settings are taken from
			// CellSettings.
			s.SubTests = new SubTestContainer[]
			{
				new SubTestContainer()
				{
					TimeSteps = new TimeStepSettings[]
					{
						new TimeStepSettings
						{
							Timeout = TimeSpan.FromSeconds(60), // set every time because it could be different in other testplans
							Cells = s.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
						},
					},
                },
			};

			s.LbsSettings = new LbsSettingsContainer()
			{
				ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
				SignalingTransport = (SignalingTransportMethod?)SignalingTransportMethod.Inband,
				AngleFormat = PositionAngleFormat.Config
			};

            // Works on a writeable copy, so changes to satellites and power do not alter the
            // predefined GnssTestScenario instance.
            IGnssTestScenario testScenario = GnssTestScenario.EutraPerformanceTestScenario5ForSubclause7Subtest1.CreateWriteableCopy();

            SatelliteCollection satCollection = testScenario.SatellitesCollection;
            // All satellites are switched off first. Only GPS satellites 7, 8, 17, 27 and 28 are
            // then given -130 power and marked simulated, so exactly these five are active.
            satCollection.DeactivateAllSatellites();
            SpaceVehicleId sat1 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCollection.SetSatellitePower(sat1, new PowerLog(-130.0));
            satCollection[sat1].IsSimulated = true;

            SpaceVehicleId sat2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection.SetSatellitePower(sat2, new PowerLog(-130.0));
            satCollection[sat2].IsSimulated = true;

            SpaceVehicleId sat3 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection.SetSatellitePower(sat3, new PowerLog(-130.0));
            satCollection[sat3].IsSimulated = true;

            SpaceVehicleId sat4 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCollection.SetSatellitePower(sat4, new PowerLog(-130.0));
            satCollection[sat4].IsSimulated = true;

            SpaceVehicleId sat5 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(sat5, new PowerLog(-130.0));
            satCollection[sat5].IsSimulated = true;

            // The edited scenario is inserted at index 0, and ActiveScenario is then set before
            // the start time is read from GetActiveScenario.
            s.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            s.LbsSettings.GnssSettings.ActiveScenario = 1;
            IGnssTestScenario activeTestType = s.LbsSettings.GnssSettings.GetActiveScenario();
            s.LbsSettings.GnssSettings.TestEnable = true;
            s.LbsSettings.GnssSettings.TestType = GnssTestType.Custom;
            s.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestType.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 190800 s gives
            // 190800 − 2·86400 = 18000 s, which is 05:00.
            s.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeTestType.NominalStartTime.GpsTimeOfWeek % 86400);
            s.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
            // Overwrites the zero reference location given in the container initializer with
            // scenario 0's default reference position.
            s.LbsSettings.ReferenceLocation = s.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            s.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            s.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120.0);
            s.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            s.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(2.0);
            s.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.LteCellTimeOnly;
            s.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Never;
            s.LbsSettings.MeasurementSettings.UseSigmaEvaluation = true;
            s.LbsSettings.MeasurementSettings.MovingScnMeasurementDuration = TimeSpan.FromSeconds(900.0);
            s.LbsSettings.MeasurementSettings.TimeOutFixResponse = TimeSpan.FromSeconds(240.0);
            // Infinite LPP reporting at 2-second intervals. Over the 900-second moving-scenario
            // duration, this allows up to about 450 reporting intervals.
            s.LbsSettings.MeasurementSettings.ReportingConfiguration = new LbsReportingConfiguration(LbsReportingAmountLpp.Infinite, LbsReportingIntervalLpp.Seconds2);
            s.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            s.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            s.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            s.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.AGpsSatelliteCommunicationLpp;

            // Pass limits: 2.5 s response time and 101.3 m horizontal accuracy. Residual checks
            // are disabled (zero minimum count, null bounds), and there are two Sigma1
            // horizontal-accuracy entries for the sigma evaluation enabled above.
            s.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(2.5),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>()
                {
                    new SigmaXitem(XSigma.Sigma1, 50.0, 67.0),
                    new SigmaXitem(XSigma.Sigma1, 100.0, 95.0)
                },
                NumberOfIterations = 0
            };
            // Runs after every explicit LbsSettings value has been assigned, so it sees the final
            // GNSS scenario and measurement settings.
            LbsContainerGnssSupport.InitializeDefaultContianer(s.LbsSettings);
        }
    }
}
