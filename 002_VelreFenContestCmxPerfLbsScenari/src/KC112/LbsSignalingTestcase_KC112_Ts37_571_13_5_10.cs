/*
 * Defines one GNSS positioning test case that runs over an EN-DC connection with one LTE cell and
 * one NR FR1 cell and uses control-plane signaling. The constructor fills the metadata that
 * identifies the test case. ConfigureTestplanEditor limits which cells, bands, bandwidths and loop
 * values a test plan may offer. InitializeSettings writes cells, network, one sub-test, location
 * settings, two multipath satellite scenarios and pass limits into the inherited Settings object.
 * It then passes the location container to a shared initializer as its last step.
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
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
  public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_10 : LbsGnssSignalingTestcaseBase
  {
    #region Constructors

    /// <summary>
    /// Initialize testcase
    /// </summary>
    public LbsSignalingTestcase_KC112_Ts37_571_13_5_10()
    {
      // The same id feeds both TestcaseId and the release lookup for IsVisible, so the two cannot
      // refer to different test cases.
      var testcaseId = new Guid("ED2A54DC-E948-40EC-8CDE-2507CFC77040");

      // TestcaseVersion is parsed from the build's semantic version in strict mode, so a version
      // string that is not strict SemVer makes the constructor throw.
      Metadata = new TestMetadata
      {
        TestcaseNumber = "13.5-10",
        TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
        TestcaseDescription = "A-GPS & A-BDS Multi Path EN-DC Fr1 CPlane",
        TestcaseId = testcaseId,
        RadioAccessTechnologies = "Lte,Nr",
        RsProductInformation = Products.KC112,
        SpecificationData = Specifications.Ts37_571_1,
        IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
        RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
        IsVisibleWhenLicenseMissing = true
      };
    }
    #endregion

    #region Implementation of ITestCase

    /// <inheritdoc />
    public override ITestMetadata Metadata { get; set; }

    /// <inheritdoc />
    public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
    {
      if (configurator == null)
      {
        throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
      }

      // The scenario has two cells and SetupEnDc(1, 1) builds the dual-connectivity layout on
      // them; index 0 becomes the LTE cell and index 1 the NR cell, the same order as the cell
      // array in InitializeSettings.
      var endc = configurator.SetupCellScenario(2).SetupEnDc(1, 1);
      endc.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
      // The band filter keeps only members of the FR1 band list and also drops NrBand.None, so a
      // plan can offer neither an FR2 band nor an empty band.
      endc.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

      // When R&D availability is reported, both cells also get all bandwidths and low, mid and
      // high channel types, on top of the per-band bandwidth providers set above.
      if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
      {
#pragma warning disable SA1118 // Parameter should not span multiple lines
        endc.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
        endc.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
#pragma warning restore SA1118 // ParameterMustNotSpanMultipleLines
      }
      // Only four environmental conditions are offered (Nn, Ll, Ln, Lh), and the positioning loop
      // below offers both UE-based and UE-assisted.
      configurator
        .EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All();
      configurator
        .EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted).Rnd.All();
      // The protocol loop is narrowed to the one control-plane value in both the normal and the
      // Rnd filter, so every iteration uses it, matching the ControlPlane transport set in
      // InitializeSettings.
      configurator
        .EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LteControlPlaneV594OrNewer).Rnd.Filter(x => x == SignalingProtocolType.LteControlPlaneV594OrNewer);
    }

    #endregion

    #region Implementation of LbsGnssSignalingTestcaseBase

    /// <inheritdoc />
    protected override void InitializeSettings()
    {
      // The order must match the editor setup, LTE first and NR second; both cells use physical
      // cell id 0, SISO in both directions, no noise and -85 dBm downlink.
      Settings.CellSettings = new ICellSettingsCommon[]
      {
        new LteCellSettings
        {
          PhysicalCellId = 0,
          DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
          UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85.0.dBm()
        },
        new NrCellSettings
        {
          PhysicalCellId = 0,
          DownlinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
          UplinkAntennaSystem = VelreFen.Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
          NoiseEnabled = false,
          DownlinkPower = -85.0.dBm()
        }
      };

      // Option3 deployment matches the EN-DC layout chosen in the editor, with EPS fallback off.
      Settings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };
      Settings.SubTests = new[]
      {
        new SubTestContainer
        {
          // Cast runs only when ToArray enumerates, so CellSettings must already be assigned and
          // each entry must convert to TimeStepCellSettings, or an InvalidCastException is thrown
          // here.
          TimeSteps = new[] { new TimeStepSettings { Timeout = TimeSpan.FromSeconds(60), Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray() } }
        }
      };
      // This ReferenceLocation is replaced later in the method by the default reference position
      // of the scenario at index 0.
      Settings.LbsSettings = new LbsSettingsContainer
      {
        ReferenceLocation = new LocationSpherical(0, 0, 0),
        SignalingTransport = SignalingTransportMethod.ControlPlane,
        AngleFormat = PositionAngleFormat.BigEndian
      };

      // The predefined scenario is obtained through IReadOnly.CreateWriteableCopy and the result
      // is cast to IGnssTestScenario; the edits below act on that returned object, and the cast
      // throws if it does not implement the interface.
      var gnssTestScenario1 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10).CreateWriteableCopy();
      var satellites1 = gnssTestScenario1.SatellitesCollection;
      // The scenario starts with all satellites deactivated and then has six vehicles set up: GPS
      // 20, 28 and 32 and BeiDou 1, 7 and 21.
      satellites1.DeactivateAllSatellites();
      var gps20 = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
      satellites1.SetSatellitePower(gps20, new PowerLog(-128.5));
      satellites1[gps20].IsSimulated = true;
      var gps28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
      satellites1.SetSatellitePower(gps28, new PowerLog(-128.5));
      satellites1[gps28].IsSimulated = true;
      // The multipath echo for GPS 28 and 32 is at -134.7, which is 6.2 dB below the -128.5 direct
      // signal; for BeiDou 7 and 21 it is -137.7, 4.7 dB below -133. All four use a 0.5 time shift
      // and a -0.1 Hz Doppler shift.
      satellites1[gps28].MultipathEnabled = true;
      satellites1[gps28].MultipathPower = new PowerLog(-134.7);
      satellites1[gps28].MultipathTimeShift = 0.5;
      satellites1[gps28].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      var gps32 = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
      satellites1.SetSatellitePower(gps32, new PowerLog(-128.5));
      satellites1[gps32].IsSimulated = true;
      satellites1[gps32].MultipathEnabled = true;
      satellites1[gps32].MultipathPower = new PowerLog(-134.7);
      satellites1[gps32].MultipathTimeShift = 0.5;
      satellites1[gps32].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      // BeiDou 1 has no multipath and is set 0.5 dB stronger than the GPS vehicles.
      var beidou1 = new SpaceVehicleId(GnssStandard.Beidou, 1, -1);
      satellites1.SetSatellitePower(beidou1, new PowerLog(-128));
      satellites1[beidou1].IsSimulated = true;
      var beidou7 = new SpaceVehicleId(GnssStandard.Beidou, 7, -1);
      satellites1.SetSatellitePower(beidou7, new PowerLog(-133));
      satellites1[beidou7].IsSimulated = true;
      satellites1[beidou7].MultipathEnabled = true;
      satellites1[beidou7].MultipathPower = new PowerLog(-137.7);
      satellites1[beidou7].MultipathTimeShift = 0.5;
      satellites1[beidou7].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      var beidou21 = new SpaceVehicleId(GnssStandard.Beidou, 21, -1);
      satellites1.SetSatellitePower(beidou21, new PowerLog(-133));
      satellites1[beidou21].IsSimulated = true;
      satellites1[beidou21].MultipathEnabled = true;
      satellites1[beidou21].MultipathPower = new PowerLog(-137.7);
      satellites1[beidou21].MultipathTimeShift = 0.5;
      satellites1[beidou21].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      // The reference location read further down comes from this index, 0.
      Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario1);

      // The second scenario follows the same pattern with other vehicles: GPS 1 and BeiDou 15 are
      // direct only, while GPS 8 and 26 and BeiDou 25 and 27 get multipath with the same power
      // offsets as above.
      var gnssTestScenario10 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10).CreateWriteableCopy();
      var itemGpsb2 = gnssTestScenario10.SatellitesCollection;
      itemGpsb2.DeactivateAllSatellites();
      var item = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
      itemGpsb2.SetSatellitePower(item, new PowerLog(-128.5));
      itemGpsb2[item].IsSimulated = true;
      var item2 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
      itemGpsb2.SetSatellitePower(item2, new PowerLog(-128.5));
      itemGpsb2[item2].IsSimulated = true;
      itemGpsb2[item2].MultipathEnabled = true;
      itemGpsb2[item2].MultipathPower = new PowerLog(-134.7);
      itemGpsb2[item2].MultipathTimeShift = 0.5;
      itemGpsb2[item2].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      var item3 = new SpaceVehicleId(GnssStandard.Gps, 26, -1);
      itemGpsb2.SetSatellitePower(item3, new PowerLog(-128.5));
      itemGpsb2[item3].IsSimulated = true;
      itemGpsb2[item3].MultipathEnabled = true;
      itemGpsb2[item3].MultipathPower = new PowerLog(-134.7);
      itemGpsb2[item3].MultipathTimeShift = 0.5;
      itemGpsb2[item3].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      var item4 = new SpaceVehicleId(GnssStandard.Beidou, 15, -1);
      itemGpsb2.SetSatellitePower(item4, new PowerLog(-133));
      itemGpsb2[item4].IsSimulated = true;
      var item5 = new SpaceVehicleId(GnssStandard.Beidou, 25, -1);
      itemGpsb2.SetSatellitePower(item5, new PowerLog(-133));
      itemGpsb2[item5].IsSimulated = true;
      itemGpsb2[item5].MultipathEnabled = true;
      itemGpsb2[item5].MultipathPower = new PowerLog(-137.7);
      itemGpsb2[item5].MultipathTimeShift = 0.5;
      itemGpsb2[item5].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      var item6 = new SpaceVehicleId(GnssStandard.Beidou, 27, -1);
      itemGpsb2.SetSatellitePower(item6, new PowerLog(-133));
      itemGpsb2[item6].IsSimulated = true;
      itemGpsb2[item6].MultipathEnabled = true;
      itemGpsb2[item6].MultipathPower = new PowerLog(-137.7);
      itemGpsb2[item6].MultipathTimeShift = 0.5;
      itemGpsb2[item6].MultipathDopplerShift = Frequency.FromHertz(-0.1);
      Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario10);
      // Index 1 is made active, so the run uses the second scenario, while the reference location
      // still comes from index 0.
      Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
#pragma warning disable SA1118 // ParameterMustNotSpanMultipleLines
      // This read must follow the ActiveScenario assignment so that it returns the scenario at
      // index 1; moving it earlier would read the start time of a different scenario.
      var activeScenerio = Settings.LbsSettings.GnssSettings.GetActiveScenario();
      Settings.LbsSettings.GnssSettings.TestEnable = true;
      Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Rf;
      Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenerio.NominalStartTime;
      // Time of day is the GPS time of week modulo one day; for example, 100000 s gives 13600 s,
      // which is 03:46:40.
      Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenerio.NominalStartTime.GpsTimeOfWeek % 86400d);
      Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;
      // This replaces the (0,0,0) location set when the container was created.
      Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
#pragma warning restore SA1118 // ParameterMustNotSpanMultipleLines
      // The time-of-day checks allow an offset of up to 1.8 s and use a 120 s time jump.
      Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
      Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
      // The QoS element requests an accuracy value of 19 and a 20 s response time, while the
      // limits below allow 20.3 s, 0.3 s above the request.
      Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
      Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
      Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Absolute;
      Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Option3;
      Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
      Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
      // Generated positions lie between 0 and 500 m altitude and within 3000 m of the reference
      // position.
      Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
      Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
      Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
      Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Multipath;

      // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy; the residual
      // bounds are null and the residual count and iteration count are zero.
      Settings.LbsbsLimitsSettings = new LbsLimitsContainer
      {
        ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
        HorizontalAccuracy = Length.FromMeters(101.3),
        MinimumNumberOfResiduals = 0,
        MaximumResidual = null,
        MinimumResidual = null,
        SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> { new SigmaXitem(XSigma.Percent50, 50, 67), new SigmaXitem(XSigma.Percent50, 100, 95) },
        NumberOfIterations = 0,
      };

      // Runs after every LbsSettings value above has been assigned, so it receives the final
      // scenarios, active index and measurement settings.
      LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
    }

    #endregion
  }
}
