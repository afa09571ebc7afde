/*
 * Defines one LBS signaling test case that checks GNSS positioning with multipath on an EN-DC
 * link: one LTE cell on band Fdd2 and one NR cell on N41. The constructor fills the metadata, and
 * ConfigureTestplanEditor narrows the cells, bandwidths, bands and enum loops a test plan may
 * pick. InitializeSettings builds the cell, network, subtest and LBS settings. It also builds two
 * satellite scenarios, each with five GPS satellites at -130 power, three of them with a weaker
 * multipath copy, and selects the second as the active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <inheritdoc />
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61418 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Lbs signaling testcase implementation KN501_DRANONO_LBS_Spec_61418
        /// </summary>
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61418()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so changing it changes identity and visibility
            // together.
            var testCaseId = new Guid("E575123C-C97A-437B-BD68-48FEC52BC6EC");
            // SemVersion.Parse with SemVersionStyles.Strict throws on a version string that is not
            // strict SemVer, and that would make this constructor fail.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "61418",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "Sec 13.5-1 Multi-Path scenario_1",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = false,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, before any setup call reaches the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // Two cells are set up below, at index 0 for LTE and index 1 for NR, in the same order
            // as the two entries in Settings.CellSettings.
            var cellScenario = configurator.SetupCellScenario(2);
            // Both cell setups below go through this EN-DC scenario, which matches the Option3
            // deployment chosen in InitializeSettings.
            var enDcScenario = cellScenario.SetupEnDc(1, 1);

            // For the standard selection, the LTE cell gets 20 MHz as both its bandwidth and its
            // preferred or maximum bandwidth, and only band Fdd2 passes the filter.
            enDcScenario.SetupLteCell(0)
                        .SetBandwidth(ChannelBandwidth.MHz20)
                        .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                        .FilterBands((LteBand x) => x == LteBand.Fdd2);

            // For the standard selection, the NR cell gets 100 MHz as both its bandwidth and its
            // preferred or maximum bandwidth, and only band N41 passes the filter.
            enDcScenario.SetupNrCell(1)
                        .SetBandwidth(NrChannelBandwidth.MHz100)
                        .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz100)
                        .FilterBands((NrBand x) => x == NrBand.N41);

            // The R&D options are added only when R&D availability is reported for the test case.
            // They reuse cell indices 0 and 1 and repeat the band filters, so the widened
            // bandwidth and low/mid/high channel choices stay on Fdd2 and N41.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                enDcScenario.SetupLteCell(0)
                            .Rnd
                            .EnableAllBandwidths()
                            .SetChannelTypeLowMidHigh()
                            .FilterBands((LteBand x) => x == LteBand.Fdd2);

                enDcScenario.SetupNrCell(1)
                            .Rnd
                            .EnableAllBandwidths()
                            .SetChannelTypeLowMidHigh()
                            .FilterBands((NrBand x) => x == NrBand.N41);
            }

            // Each enum loop keeps one or two values through Filter, and the following Rnd call
            // sets the R&D selection. The first two loops use All() for that.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased).Rnd.All();
            // Unlike the two loops above, the R&D part here gets the same Umts filter as the
            // standard part instead of All().
            configurator.EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.Umts).Rnd.Filter(x => x == SignalingProtocolType.Umts);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            // The LTE entry comes first and the NR entry second, matching the editor indices 0 and
            // 1. Both cells use physical cell ID 0, SISO in both directions, no noise and -85 dBm
            // downlink power.
            Settings.CellSettings = new ICellSettingsCommon[] { new LteCellSettings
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
                                                                } };

            // Option3 is the EN-DC deployment with the LTE cell as anchor, which fits the
            // LTE-plus-NR cell pair above, and EPS fallback is off.
            Settings.NetworkSettings = new NetworkSettingsContainer { DeploymentOption = NetworkArchitectureDeployment.Option3, EpsFallBack = false };

            // There is a single subtest holding a single time step.
            Settings.SubTests = new[]
                                {
                                    new SubTestContainer
                                    {
                                        TimeSteps = new[]
                                                    {
                                                        new TimeStepSettings
                                                        {
                                                            // Cast only does reference conversions, so each
                                                            // CellSettings entry must be a TimeStepCellSettings,
                                                            // or an InvalidCastException is thrown here. ToArray
                                                            // makes a new array, but it holds the same cell
                                                            // objects assigned above.
                                                            Timeout = TimeSpan.FromSeconds(60),
                                                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                                                        }
                                                    }
                                    }
                                };

            // This zero reference location does not last: it is overwritten later in this method
            // by scenario 0's default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
                                   {
                                       ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                       SignalingTransport = SignalingTransportMethod.ControlPlane,
                                       AngleFormat = PositionAngleFormat.InRadiants
                                   };

            ////////////////////
            // Response Scenario 1:
            var scenario1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy();
            // All satellite edits below go to scenario1's collection, and that scenario is then
            // stored at index 0.
            var sc1 = scenario1.SatellitesCollection;

            // Clears the template's satellite activity before the five GPS satellites below are
            // set up one by one.
            sc1.DeactivateAllSatellites();
            // Satellites 1 and 17 get only the direct signal at -130, with no multipath.
            var sv_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sc1.SetSatellitePower(sv_1, new PowerLog(-130));
            sc1[sv_1].IsSimulated = true;
            
            var sv_17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            sc1.SetSatellitePower(sv_17, new PowerLog(-130));
            sc1[sv_17].IsSimulated = true;
            
            // Satellites 19, 23 and 28 each get a multipath component at -136.2, which is 6.2
            // below the -130 direct power (-130 - (-136.2) = 6.2). Each also gets a time shift of
            // 0.5 and a Doppler shift of -0.1 Hz.
            var sv_19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            sc1.SetSatellitePower(sv_19, new PowerLog(-130));
            sc1[sv_19].IsSimulated = true;
            sc1[sv_19].MultipathEnabled = true;
            sc1[sv_19].MultipathPower = new PowerLog(-136.2);
            sc1[sv_19].MultipathTimeShift = 0.5;
            sc1[sv_19].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            
            var sv_23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            sc1.SetSatellitePower(sv_23, new PowerLog(-130));
            sc1[sv_23].IsSimulated = true;
            sc1[sv_23].MultipathEnabled = true;
            sc1[sv_23].MultipathPower = new PowerLog(-136.2);
            sc1[sv_23].MultipathTimeShift = 0.5;
            sc1[sv_23].MultipathDopplerShift = Frequency.FromHertz(-0.1);
           
            var sv_28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            sc1.SetSatellitePower(sv_28, new PowerLog(-130));
            sc1[sv_28].IsSimulated = true;
            sc1[sv_28].MultipathEnabled = true;
            sc1[sv_28].MultipathPower = new PowerLog(-136.2);
            sc1[sv_28].MultipathTimeShift = 0.5;
            sc1[sv_28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Stored at index 0, which is the scenario later read for the reference location.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);
            
            ////////////////////
            // Response Scenario 2:
            var scenario2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy();
            // Scenario 2 follows the same pattern: satellites 1 and 7 are direct only, and
            // satellites 8, 17 and 27 carry the same multipath values as in scenario 1.
            var sc2 = scenario2.SatellitesCollection;

            sc2.DeactivateAllSatellites();
            
            var sv2_1 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            sc2.SetSatellitePower(sv2_1, new PowerLog(-130));
            sc2[sv2_1].IsSimulated = true;
            
            var sv2_7 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            sc2.SetSatellitePower(sv2_7, new PowerLog(-130));
            sc2[sv2_7].IsSimulated = true;
            
            var sv2_8 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            sc2.SetSatellitePower(sv2_8, new PowerLog(-130));
            sc2[sv2_8].IsSimulated = true;
            // Uses the same 6.2 multipath power offset, 0.5 time shift and -0.1 Hz Doppler shift
            // as scenario 1.
            sc2[sv2_8].MultipathEnabled = true;
            sc2[sv2_8].MultipathPower = new PowerLog(-136.2);
            sc2[sv2_8].MultipathTimeShift = 0.5;
            sc2[sv2_8].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var sv2_17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            sc2.SetSatellitePower(sv2_17, new PowerLog(-130));
            sc2[sv2_17].IsSimulated = true;
            sc2[sv2_17].MultipathEnabled = true;
            sc2[sv2_17].MultipathPower = new PowerLog(-136.2);
            sc2[sv2_17].MultipathTimeShift = 0.5;
            sc2[sv2_17].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            
            var sv2_27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            sc2.SetSatellitePower(sv2_27, new PowerLog(-130));
            sc2[sv2_27].IsSimulated = true;
            sc2[sv2_27].MultipathEnabled = true;
            sc2[sv2_27].MultipathPower = new PowerLog(-136.2);
            sc2[sv2_27].MultipathTimeShift = 0.5;
            sc2[sv2_27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Stored at index 1, which is the index made active next.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Index 1 selects scenario 2, so activeScenario below and the start date and time of
            // day come from scenario 2.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.FixedOneSet;
            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of week modulo 86400 seconds gives the seconds into the current day. For
            // example, 200000 - 2 × 86400 = 27200 s, which is 07:33:20.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % (24 * 60 * 60));
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // Takes the reference position from scenario 0 even though scenario 1 is the active
            // one, and replaces the zero location set earlier.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, while ResponseTimeLimit below allows 20.3 s, a
            // margin of 0.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.RelativeGNSSTimeModel;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.NoReset;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitudes are kept between 0 m and 500 m, and the random location may lie up to 3000
            // m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCase_5_FunctionalTest_Use_Case_9_2;
            // The limits are 20.3 s for the response time and 101.3 m for horizontal accuracy.
            // Residual checks are left at zero and null, and the two sigma entries are (50.0,
            // 67.0) and (100.0, 95.0).
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                           {
                                               ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                               HorizontalAccuracy = Length.FromMeters(101.3),
                                               MinimumNumberOfResiduals = 0,
                                               MaximumResidual = null,
                                               MinimumResidual = null,
                                               SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                               {
                                                                                   new SigmaXitem(XSigma.Sigma, 50.0, 67.0),
                                                                                   new SigmaXitem(XSigma.Sigma, 100.0, 95.0)
                                                                               },
                                               NumberOfIterations = 0
                                           };

            // Called last, after every LbsSettings field above is set, and passed that finished
            // container.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
