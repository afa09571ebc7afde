/*
 * Defines one GNSS signaling test case that runs on a single NR FR1 cell, with its catalog
 * metadata, the test-plan editor choices and the settings it starts from. The constructor fills
 * the metadata. ConfigureTestplanEditor limits which bands, bandwidths and enumeration values a
 * user can pick. InitializeSettings builds the cell, network, time-step and LBS settings. It sets
 * up two GNSS satellite scenarios with GPS and BeiDou satellites, some with multipath, makes the
 * second one active, takes timing values from it, and sets the pass/fail limits.
 */
using Semver;
using System;
using System.Collections.Generic;
using System.Linq;
using TPE = VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.Technologies.Lbs;
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
	/// <inheritdoc />
	/// <summary>
	/// Test package <see cref="T:VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152.LbsSignalingTestcase_KC152_Ts37_571_13_5_10_B" />
	/// </summary>
	public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_10_B : LbsGnssSignalingTestcaseBase
	{
		public LbsSignalingTestcase_KC152_Ts37_571_13_5_10_B()
		{
			// The same GUID is both the TestcaseId and the key passed to
			// ReleaseDefinition.IsInRelease, so whether the test is visible follows the release
			// entry for this id.
			var id = new Guid("{981DA153-EADC-42C1-98E3-369D7C3CCE34}");
			// The version comes from GitVersionInformation.SemVer parsed with
			// SemVersionStyles.Strict, so a version string that is not strict semantic versioning
			// throws while the object is being constructed.
			this.Metadata = new TestMetadata
			{
				TestcaseNumber = "13.5-10_B",
				TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict), 
				TestcaseDescription = "A-GPS & A-BDS Multi-Path SA FR1 Cplane",
TestcaseId = id,
RadioAccessTechnologies = "Nr",
RsProductInformation = VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.Products.KC152,
SpecificationData = Specifications.Ts37_571_1, IsVisible = ReleaseDefinition.IsInRelease(id), RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)), IsVisibleWhenLicenseMissing = true,
};
}

 /// <summary>
 /// Overrides the base metadata property; the constructor assigns it, so it is set before any
 /// caller reads it.
 /// </summary>
 public override ITestMetadata Metadata { get; set; }
public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
{
// Fails early with ArgumentNullException, because every later step dereferences the configurator.
if (configurator == null)
throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
// Builds one cell scenario; the NR cell at index 0 inside it is the only cell configured.
var scenarioconfig = configurator.SetupCellScenario(1);
// Keeps only FR1 bands and drops NrBand.None, with bandwidths supplied per band by
// NrBandwidthPerCellProvider.
scenarioconfig.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x=>NrBandExtensions.EnumValuesFr1.Contains(x) && x!=NrBand.None);
// Only when the RnD availability check passes does the cell also get all bandwidths and low, mid
// and high channel types.
if(base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase()){
scenarioconfig.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
}
// The main list keeps four environmental conditions (Nn, Ll, Ln, Lh); the Rnd branch allows all of
// them.
configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll|| x == EnvironmentalCondition.Ln|| x == EnvironmentalCondition.Lh).Rnd.All();
// Only the MS-based and MS-assisted positioning methods stay selectable.
configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Msbased || x == GnssPositioningMethod.Msassisted).Rnd.All();
// CmwSend is the only signaling protocol left in both the main list and the Rnd branch.
configurator.EnumLoop<SignalingProtocolType>().Filter(x=>x==SignalingProtocolType.CmwSend).Rnd.Filter(x=>x==SignalingProtocolType.CmwSend);

}

protected override void InitializeSettings()
{


	var settingsContainer = this.Settings;
	// One NR cell with physical cell id 0, SISO in both directions, noise off and a downlink power
	// of -85 dBm.
	settingsContainer.CellSettings = new ICellSettingsCommon[] { new VelreFen.Contest.CmxPerf.Lbs.PropertyContainer.NrCellSettings
	{
		PhysicalCellId = 0,
		DownlinkAntennaSystem = AntennaSystem.Siso,
		UplinkAntennaSystem = AntennaSystem.Siso,
		NoiseEnabled = false,
		DownlinkPower = -85d.dBm()
	}};
	// Sets deployment option 2 with EPS fallback switched off.
	settingsContainer.NetworkSettings = new NetworkSettingsContainer() { DeploymentOption = NetworkArchitectureDeployment.Option2, EpsFallBack = false };
	// One subtest with one time step and a 60 s timeout. The time step reuses the cell settings,
	// so each element must be a TimeStepCellSettings or Cast throws InvalidCastException.
	settingsContainer.SubTests = new[] {new SubTestContainer
{
TimeSteps = new[] { new TimeStepSettings
{
Timeout = TimeSpan.FromSeconds(60),
Cells = settingsContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray()
} }} };

// The reference location starts at 0, 0, 0 and is replaced further down by the default reference
// position of the scenario at index 0.
settingsContainer.LbsSettings = new LbsSettingsContainer
		{
			ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0d)),
			SignalingTransport = SignalingTransportMethod.Nas,
			AngleFormat = PositionAngleFormat.DecimalDegree
		};
        // The satellites below are edited on the object returned by CreateWriteableCopy, not on
        // the static template scenario.
        var gnsstestscenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
        var gnsstestscenarios = gnsstestscenario.SatellitesCollection;
        // Every satellite is switched off first, so only the six set up below are active in this
        // scenario.
        gnsstestscenarios.DeactivateAllSatellites();
        // GPS 20 is simulated at -128.5 with no multipath.
        var test1 = new SpaceVehicleId(GnssStandard.Gps, 20);
        gnsstestscenarios.SetSatellitePower(test1, new PowerLog(-128.5));
        gnsstestscenarios[test1].IsSimulated = true;
        var test2 = new SpaceVehicleId(GnssStandard.Gps, 28);
        gnsstestscenarios.SetSatellitePower(test2, new PowerLog(-128.5));
        gnsstestscenarios[test2].IsSimulated = true;
        // GPS 28 has a multipath component at -134.7, which is 6.2 dB below its -128.5 direct
        // power, with time shift 0.5 and a Doppler shift of -0.1 Hz.
        gnsstestscenarios[test2].MultipathEnabled = true;
        gnsstestscenarios[test2].MultipathPower = new PowerLog(-134.7);

        gnsstestscenarios[test2].MultipathTimeShift =0.5;
        gnsstestscenarios[test2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // GPS 32 uses the same power and multipath values as GPS 28.
        var test3 = new SpaceVehicleId(GnssStandard.Gps, 32);
        gnsstestscenarios.SetSatellitePower(test3, new PowerLog(-128.5));
        gnsstestscenarios[test3].IsSimulated = true;
        gnsstestscenarios[test3].MultipathEnabled = true;
        gnsstestscenarios[test3].MultipathPower = new PowerLog(-134.7);

        gnsstestscenarios[test3].MultipathTimeShift =0.5;
        gnsstestscenarios[test3].MultipathDopplerShift = Frequency.FromHertz(-0.1);


        // BeiDou 1 is simulated at -128 with no multipath.
        var test4 = new SpaceVehicleId(GnssStandard.Beidou, 1);
        gnsstestscenarios.SetSatellitePower(test4, new PowerLog(-128));
        gnsstestscenarios[test4].IsSimulated = true;

        var test5 = new SpaceVehicleId(GnssStandard.Beidou, 7);

        gnsstestscenarios.SetSatellitePower(test5, new PowerLog(-133));
        gnsstestscenarios[test5].IsSimulated = true;
        // BeiDou 7 has multipath at -137.7, which is 4.7 dB below its -133 direct power, with the
        // same time and Doppler shifts as the GPS satellites.
        gnsstestscenarios[test5].MultipathEnabled = true;
        gnsstestscenarios[test5].MultipathPower = new PowerLog(-137.7);
        
        gnsstestscenarios[test5].MultipathTimeShift =0.5;
        gnsstestscenarios[test5].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // BeiDou 21 repeats the values used for BeiDou 7.
        var test6 = new SpaceVehicleId(GnssStandard.Beidou, 21);
        
        gnsstestscenarios.SetSatellitePower(test6, new PowerLog(-133));
        gnsstestscenarios[test6].IsSimulated = true;
        gnsstestscenarios[test6].MultipathEnabled = true;
        gnsstestscenarios[test6].MultipathPower = new PowerLog(-137.7);

        gnsstestscenarios[test6].MultipathTimeShift =0.5;
        gnsstestscenarios[test6].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        settingsContainer.LbsSettings.GnssSettings.InsertTestScenario(0, gnsstestscenario);

        // The second scenario follows the same pattern: GPS 1, 8 and 26 and BeiDou 15, 25 and 27,
        // with the same powers and multipath settings in the same positions.
        var gnsstestscenario2= GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
        var gnsstestscenarios2 = gnsstestscenario2.SatellitesCollection;
        gnsstestscenarios2.DeactivateAllSatellites();

        var test7 = new SpaceVehicleId(GnssStandard.Gps, 1);
        gnsstestscenarios2.SetSatellitePower(test7, new PowerLog(-128.5));
        gnsstestscenarios2[test7].IsSimulated = true;
        var test8 = new SpaceVehicleId(GnssStandard.Gps, 8);
        gnsstestscenarios2.SetSatellitePower(test8, new PowerLog(-128.5));
        gnsstestscenarios2[test8].IsSimulated = true;
        gnsstestscenarios2[test8].MultipathEnabled = true;
        gnsstestscenarios2[test8].MultipathPower = new PowerLog(-134.7);

        gnsstestscenarios2[test8].MultipathTimeShift =0.5;
        gnsstestscenarios2[test8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        var test9 = new SpaceVehicleId(GnssStandard.Gps, 26);
        gnsstestscenarios2.SetSatellitePower(test9, new PowerLog(-128.5));
        gnsstestscenarios2[test9].IsSimulated = true;
        gnsstestscenarios2[test9].MultipathEnabled = true;
        gnsstestscenarios2[test9].MultipathPower = new PowerLog(-134.7);

        gnsstestscenarios2[test9].MultipathTimeShift =0.5;
        gnsstestscenarios2[test9].MultipathDopplerShift = Frequency.FromHertz(-0.1);


        var test10 = new SpaceVehicleId(GnssStandard.Beidou, 15);
        gnsstestscenarios2.SetSatellitePower(test10, new PowerLog(-133));
        gnsstestscenarios2[test10].IsSimulated = true;

        var test11 = new SpaceVehicleId(GnssStandard.Beidou, 25);

        gnsstestscenarios2.SetSatellitePower(test11, new PowerLog(-133));
        gnsstestscenarios2[test11].IsSimulated = true;
        gnsstestscenarios2[test11].MultipathEnabled = true;
        gnsstestscenarios2[test11].MultipathPower = new PowerLog(-137.7);
        
        gnsstestscenarios2[test11].MultipathTimeShift =0.5;
        gnsstestscenarios2[test11].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        var test12 = new SpaceVehicleId(GnssStandard.Beidou, 27);
        
        gnsstestscenarios2.SetSatellitePower(test12, new PowerLog(-133));
        gnsstestscenarios2[test12].IsSimulated = true;
        gnsstestscenarios2[test12].MultipathEnabled = true;
        gnsstestscenarios2[test12].MultipathPower = new PowerLog(-137.7);

        gnsstestscenarios2[test12].MultipathTimeShift =0.5;
        gnsstestscenarios2[test12].MultipathDopplerShift = Frequency.FromHertz(-0.1);

        // The second scenario goes in at index 1.
        settingsContainer.LbsSettings.GnssSettings.InsertTestScenario(1, gnsstestscenario2);

        // Index 1 makes the second scenario active, so the timing values below come from it.
        settingsContainer.LbsSettings.GnssSettings.ActiveScenario = 1;
        // Read back only after ActiveScenario is set, so it returns the scenario inserted at index
        // 1.
        var gnsstestscenario_AcitveScenario = settingsContainer.LbsSettings.GnssSettings.GetActiveScenario();
        settingsContainer.LbsSettings.GnssSettings.TestEnable = true;
        settingsContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Performance;
        settingsContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = gnsstestscenario_AcitveScenario.NominalStartTime;
        // Time of day is the GPS time of week modulo 86400 s. For example, a time of week of
        // 200000 s gives 27200 s, which is 07:33:20.
        settingsContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnsstestscenario_AcitveScenario.NominalStartTime.GpsTimeOfWeek % (24 * 3600));
        settingsContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
        // The reference position comes from scenario 0 even though scenario 1 is the active one.
        settingsContainer.LbsSettings.ReferenceLocation = settingsContainer.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
        settingsContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
        settingsContainer.LbsSettings.MeasurementSettings.TimeJump4ToD=TimeSpan.FromSeconds(120);
        settingsContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
        // The requested response time is 20 s, while the response time limit below is 20.3 s.
        settingsContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
        settingsContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WithAccuracy;
        settingsContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryThirdCycle;
        settingsContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
        settingsContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
        // Altitudes range from 0 to 500 m, and the location may be placed up to 3000 m away from
        // the reference position.
        settingsContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
        settingsContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
        settingsContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
        settingsContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase4;
        // Limits for the evaluation: a 20.3 s response time and 101.3 m horizontal accuracy, with
        // no minimum number of residuals, no residual bounds and zero iterations.
        settingsContainer.LbsbsLimitsSettings = new LbsLimitsContainer()
        {
            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
            HorizontalAccuracy = Length.FromMeters(101.3),
	        MinimumNumberOfResiduals = 0,
	        MaximumResidual = null,
	        MinimumResidual = null,
	        SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem( XSigma.One, 50,67), new SigmaXitem( XSigma.One, 100, 95) },
	        NumberOfIterations  = 0
        };
	// Runs only after every LbsSettings field above has been assigned, so it receives the fully
	// built container.
	LbsContainerGnssSupport.InitializeDefaultContianer(settingsContainer.LbsSettings);
	}
}
}
