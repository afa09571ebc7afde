/*
 * Sets up a GNSS location test case that uses two multipath satellite scenarios over one LTE cell
 * and one FR2 NR cell joined in EN-DC. The constructor fills Metadata once, keyed by a fixed GUID
 * that also decides visibility. ConfigureTestplanEditor limits the bands, environmental
 * conditions, positioning methods and signaling protocols the editor offers, and adds more options
 * when R&D availability is reported. InitializeSettings builds Settings in a set order: cells
 * first, because the single time step reuses them. Then come network, subtest and location
 * settings, two edited scenarios at indices 0 and 1, measurement values read from the active
 * scenario, limits, and a final default container setup.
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

using static VelreFen.Contest.CommonTypes.DoubleExtensions;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_12_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_12_UPL()
        {
            // The same GUID is the TestcaseId and the key for the release lookup, so changing one
            // without the other would split identity from visibility.
            var guid = new Guid("1C14331A-D734-4C67-8F7D-CA968E6E37E6");

            // SemVersion.Parse in strict mode throws if GitVersionInformation.SemVer is not a
            // valid semantic version, so a bad build version fails when the test case is
            // constructed.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-12_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & AGAL & AGLO Multi Path EN-DC Fr2 UPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// The override has a setter, and the constructor assigns it once with the metadata built
        /// above.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails early with a named exception instead of a NullReferenceException from the
            // first SetupCellScenario call.
            if (configurator is null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The two cells, one LTE and one NR, are combined for EN-DC.
            var cell = configurator.SetupCellScenario(numberOfCells: 2)
                                   .SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

            // Cell index 0 is LTE and index 1 is NR, which matches the order of the two entries in
            // Settings.CellSettings in InitializeSettings.
            cell.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Only FR2 bands are offered for the NR cell. NrBand.None is removed explicitly in
            // case it appears in the FR2 value list.
            cell.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x)
                               && x != NrBand.None);

            // The Rnd chains add all bandwidths and low/mid/high channels only when R&D
            // availability is reported. Otherwise the cells keep the per-band bandwidth providers
            // set above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cell.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                cell.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            // Four environmental conditions are allowed: Nn, Ll, Ln and Lh. Every other enum value
            // is filtered out, and the Rnd part selects all of the remaining ones.
            configurator
                   .EnumLoop<EnvironmentalCondition>()
                   .Filter(x => x == EnvironmentalCondition.Nn ||
                                x == EnvironmentalCondition.Ll ||
                                x == EnvironmentalCondition.Ln ||
                                x == EnvironmentalCondition.Lh)
                   .Rnd
                   .All();

            // Both user-plane and control-plane positioning are offered here, even though
            // InitializeSettings sets the default transport to user plane.
            configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UserPlane ||
                             x == GnssPositioningMethod.ControlPlane)
                .Rnd
                .All();

            // Only LPPa and RRLP stay selectable, and the same predicate is applied again on the
            // Rnd branch.
            configurator
                .EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lppa ||
                             x == SignalingProtocolType.Rrlp)
                .Rnd
                .Filter(x => x == SignalingProtocolType.Lppa ||
                             x == SignalingProtocolType.Rrlp);
        }

        protected override void InitializeSettings()
        {
            #region cell Settings
            // Both cells use PCI 0, SISO in both directions, no noise and -85 dBm downlink power.
            // The array order, LTE then NR, must match the cell indices used in
            // ConfigureTestplanEditor.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                   PhysicalCellId = 0,
                   DownlinkAntennaSystem = AntennaSystem.Siso,
                   UplinkAntennaSystem = AntennaSystem.Siso,
                   NoiseEnabled = false,
                   DownlinkPower = -(85d).dBm(),
                },
                new NrCellSettings
                {
                   PhysicalCellId = 0,
                   DownlinkAntennaSystem = AntennaSystem.Siso,
                   UplinkAntennaSystem = AntennaSystem.Siso,
                   NoiseEnabled = false,
                   DownlinkPower = -(85d).dBm(),
                },
            };
            #endregion

            #region Network Settings
            // Option3 is the deployment that matches the EN-DC pairing of one LTE and one NR cell
            // configured in the editor.
            Settings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };
            #endregion

            #region subtest Settings
            // One subtest with one 60 s time step is defined. Its cells come from CellSettings, so
            // CellSettings must already be assigned when this runs.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                        {
                           new TimeStepSettings
                           {
                               // Cast is lazy, and ToArray forces it here. If an element of
                               // CellSettings is not a TimeStepCellSettings, an
                               // InvalidCastException is thrown at this point.
                               Timeout = TimeSpan.FromSeconds(60),
                               Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                           }
                        }
                }
            };
            #endregion

            #region Lbs Settings

            // Keep the static reference location on 3gpp equator point
            Settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(latitude: new DoubleContest(0), longitude: new DoubleContest(0), altitude: new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Deg,
            };

            // TDE 1
            var tdeScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest12).CreateWriteableCopy();

            // All satellite changes below go through this collection of the writeable scenario.
            // Going by its name, the static read-only scenario is not edited.
            var tdeGnssSatellites = tdeScenario.SatellitesCollection;

            // Deactivate all
            tdeGnssSatellites.DeactivateAllSatellites();

            // Activate GPS 20 & 32
            // GPS 20 -- AWGN
            var vehicleId = new SpaceVehicleId(GnssStandard.Gps, 20, -1);
            // Each satellite is powered before it is flagged as simulated. The same vehicleId
            // variable is reused for each satellite that follows, so every block must assign it
            // first.
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-128.5));
            tdeGnssSatellites[vehicleId].IsSimulated = true;

            // GPS 32 -- AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 32, -1);
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-128.5));
            // In this first scenario three satellites get multipath: GPS 32, Galileo 18 and
            // Glonass 20.
            tdeGnssSatellites[vehicleId].IsSimulated = true;
            tdeGnssSatellites[vehicleId].MultipathEnabled = true;
            // The multipath component is set 6.2 dB below the direct signal: -134.7 minus -128.5.
            tdeGnssSatellites[vehicleId].MultipathPower = new PowerLog(-134.7);
            tdeGnssSatellites[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Activate Galileo 5 & 18
            // Galileo 5 - AWGN
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 5, -1);
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-127));
            tdeGnssSatellites[vehicleId].IsSimulated = true;

            // Galileo 18 -- AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 18, -1);
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-127));
            tdeGnssSatellites[vehicleId].IsSimulated = true;
            tdeGnssSatellites[vehicleId].MultipathEnabled = true;
            // For Galileo 18 the multipath is 4.7 dB below the direct -127.
            tdeGnssSatellites[vehicleId].MultipathPower = new PowerLog(-131.7);
            tdeGnssSatellites[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Activate Glonass 5 & 20
            // Glonass 5 -- AWGN
            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 5, -1);
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-131));
            tdeGnssSatellites[vehicleId].IsSimulated = true;

            // Glonass 20 -- AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            tdeGnssSatellites.SetSatellitePower(vehicleId, power: new PowerLog(-131));
            tdeGnssSatellites[vehicleId].IsSimulated = true;
            tdeGnssSatellites[vehicleId].MultipathEnabled = true;
            // For Glonass 20 the multipath is 12.7 dB below the direct -131.
            tdeGnssSatellites[vehicleId].MultipathPower = new PowerLog(-143.7);
            tdeGnssSatellites[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The first scenario goes in at index 0. GetTestScenario(0) later reads its reference
            // position from this index.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 0, testScenario: tdeScenario);

            // TDE 2
            var tdeScenario2 = (IGnssTestScenario)((IReadOnly)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest12).CreateWriteableCopy();

            // The second scenario follows the same steps. Here four satellites get multipath: GPS
            // 8, both Galileo satellites and Glonass 20. The multipath offsets per system match
            // the first scenario.
            var tdeGnssSatellites2 = tdeScenario2.SatellitesCollection;

            // Deactivate all
            tdeGnssSatellites2.DeactivateAllSatellites();

            // Activate GPS 1 & 8
            // GPS 1 - AWGN
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-128.5));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;

            // GPS 8 - AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-128.5));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;
            tdeGnssSatellites2[vehicleId].MultipathEnabled = true;
            tdeGnssSatellites2[vehicleId].MultipathPower = new PowerLog(-134.7);
            tdeGnssSatellites2[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites2[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Activate Galileo 26 & 30
            // Galileo 26 - AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 26, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-127));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;
            tdeGnssSatellites2[vehicleId].MultipathEnabled = true;
            tdeGnssSatellites2[vehicleId].MultipathPower = new PowerLog(-131.7);
            tdeGnssSatellites2[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites2[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Galileo 30 - AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Galileo, 30, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-127));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;
            tdeGnssSatellites2[vehicleId].MultipathEnabled = true;
            tdeGnssSatellites2[vehicleId].MultipathPower = new PowerLog(-131.7);
            tdeGnssSatellites2[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites2[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Activate Glonass 10 & 20
            // Glonass 10 - AWGN
            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 10, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-131));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;

            // Glonass 20 -- AWGN + Multipath
            vehicleId = new SpaceVehicleId(GnssStandard.Glonass, 20, -1);
            tdeGnssSatellites2.SetSatellitePower(vehicleId, power: new PowerLog(-131));
            tdeGnssSatellites2[vehicleId].IsSimulated = true;
            tdeGnssSatellites2[vehicleId].MultipathEnabled = true;
            tdeGnssSatellites2[vehicleId].MultipathPower = new PowerLog(-143.7);
            tdeGnssSatellites2[vehicleId].MultipathTimeShift = 0.5;
            tdeGnssSatellites2[vehicleId].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // The second scenario goes in at index 1, which ActiveScenario selects next.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(index: 1, testScenario: tdeScenario2);

            // Multi-Path TDEs as per ANNEX C.2 TS 37.571-1
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This read must come after ActiveScenario is set to 1, so selectedTestScenario is the
            // second scenario. Moving it earlier would pick up a different active scenario.
            var selectedTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            // The test is enabled with the TDE test type once both scenarios are in place.
            Settings.LbsSettings.GnssSettings.TestEnable = true;

            // TDE SIG ID as per Table: A.3 TS 37.571-1
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.TDE;

            // The start date and time of the scenario come from the active scenario, which is the
            // second one.
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedTestScenario.NominalStartTime;

            // The remainder of GPS time of week modulo 86400 seconds is the time within the day.
            // For example, 349200 s gives 3600 s, so the time of day is 01:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);

            // The CMW system time at scenario start is set to zero.
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0.0;

            // This replaces the equator location set earlier. The value comes from scenario 0, not
            // from the active scenario 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day settings allow a maximum offset of 1800 ms and a time jump of 120 s.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            // The LPP QoS fields ask for a horizontal accuracy value of 19 and a 20 s response
            // time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;

            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Time assistance uses UTC, and ETC reset is sent on every LCP.
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Utc;

            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.UponEveryLcp;

            // Reporting is single shot, and sigma evaluation is switched off in the measurement
            // settings.
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random positions are kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            // This ties the GNSS settings to 3GPP test case 13.5-12.
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase._13_5_12;

             // The response-time limit of 20.3 s is 0.3 s above the 20 s requested in the QoS
             // field. The horizontal accuracy limit is 101.3 m, residual checks are off with a
             // minimum of zero and null bounds, and two two-sigma items are listed.
             Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem> {
                                   new SigmaXitem(XSigma.Two ,50.00, 67.00),
                                   new SigmaXitem(XSigma.Two ,100.00, 95.00) },

                NumberOfIterations = 0
            };
            #endregion

            // This runs last, after every LbsSettings value above has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
