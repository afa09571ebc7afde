/*
 * Builds one location-test case for a single NR FR1 cell in three stages. The constructor fills
 * the metadata. ConfigureTestplanEditor limits which bands, bandwidths and enumeration values the
 * test plan editor offers. InitializeSettings fills this.Settings: one cell, the network option,
 * one subtest with one time step, then the LBS settings. Those LBS settings hold two GNSS
 * scenarios of six GPS satellites each, measurement timing read from the active scenario, L1/L5
 * multi-frequency and pass limits. InitializeSettings must keep its order: a scenario has to be
 * inserted before it is made active and before its values are read.
 */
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_4_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_4_B_UPL()
        {
            // The same Guid is used both as TestcaseId and as the key for the release check, so
            // changing one without the other splits identity from visibility. Semver's Parse with
            // SemVersionStyles.Strict throws if GitVersionInformation.SemVer is not a strict
            // semantic version, so a malformed build version fails here at construction.
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = "13.3-4_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Nominal Accuracy SA FR1 Uplane",
                TestcaseId = new Guid("EAD7185D-7B41-49EA-A2BB-2DCE8E71E4ED"),
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(new Guid("EAD7185D-7B41-49EA-A2BB-2DCE8E71E4ED")),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Overrides the base metadata with a plain auto-property, so the value is whatever the
        /// constructor stored unless a caller replaces it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // The literal "configurator" must stay equal to the parameter name so that the
            // exception reports the right argument.
            if (configurator == null)
            {
                // don't use nameof
                throw new ArgumentNullException(
                    "configurator",
                    "configurator is null in ConfigureTestplanEditor");
            }

            ICellScenarioConfigurator cellScenario = configurator.SetupCellScenario(1);

            // The filter keeps a band only if it is in the FR1 enum list and is not None, so None
            // is excluded even if that list contains it.
            var cellCfg = cellScenario
                .SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // This block runs only when the RnD availability check returns true. It reopens the
            // same NR cell 0 and, for RnD use, enables every bandwidth and the low/mid/high
            // channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths()
                .SetChannelTypeLowMidHigh()
                .Nop();
            }

            // The main loop keeps four conditions: Nn, Ll, Ln and Lh. Its Rnd branch calls All(),
            // whereas the signaling-protocol loop below gives Rnd the same filter as its main
            // list.
            configurator
                .EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
                                                                x == EnvironmentalCondition.Ll ||
                                                                x == EnvironmentalCondition.Ln ||
                                                                x == EnvironmentalCondition.Lh).Rnd.All();

            // Only the Ue and Msb positioning methods are offered.
            configurator
                .EnumLoop<GnssPositioningMethod>().Filter(x => x == GnssPositioningMethod.Ue ||
                                                               x == GnssPositioningMethod.Msb).Rnd.All();

            // Limited to LPP over the control plane and SUPL v2 over the user plane, and the Rnd
            // branch is restricted to the same two.
            configurator
                .EnumLoop<SignalingProtocolType>().Filter(x => x == SignalingProtocolType.LppControlPlaneLpp ||
                                                             x == SignalingProtocolType.UplaneSuplV2).Rnd.Filter(x => x == SignalingProtocolType.LppControlPlaneLpp ||
                                                             x == SignalingProtocolType.UplaneSuplV2);
        }

        protected override void InitializeSettings()
        {
            var settings = this.Settings;
            // The single cell is built as NrCellSettings but typed as ICellSettingsCommon. PCI 0,
            // SISO in both directions, no noise, downlink at -85 dBm.
            settings.CellSettings = new[]
            {
                (ICellSettingsCommon)new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                }
            };

            // Option2 deployment with EPS fallback turned off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            settings.SubTests = new[]
            {
                // First Subtest Step
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        // First Time Step
                        new TimeStepSettings()
                        {
                            // Enumerable.Cast throws InvalidCastException if any element of
                            // CellSettings is not a TimeStepCellSettings, so the cells assigned
                            // above must stay of a type that casts to it. The step reuses those
                            // cell objects under a 60 second timeout.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        }
                    }
                }
            };

            // based on 37571-1-e30.pdf
            settings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.Sliding,

                AngleFormat = PositionAngleFormat.Decimal,
            };
            
            // The first scenario is a writeable copy that is edited in place. All satellites are
            // deactivated, then six GPS vehicles (1, 11, 17, 19, 23, 28) are each given -128.5 and
            // marked simulated. Each brace block scopes its own svID.
            var gnssTestScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();
            var evs = gnssTestScenario.SatellitesCollection;
            evs.DeactivateAllSatellites();
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 1);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 11);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 17);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 19);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 23);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 28);
                evs.SetSatellitePower(svID, new PowerLog(-128.5));
                evs[svID].IsSimulated = true;
            }

            // The edited copy is stored as scenario index 0.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssTestScenario);

            // The second scenario repeats the pattern with GPS vehicles 1, 7, 8, 17, 27 and 28,
            // all at -128.5.
            var gnssTestScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();
            var evs1 = gnssTestScenario1.SatellitesCollection;
            evs1.DeactivateAllSatellites();
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 1);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 7);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 8);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 17);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 27);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            {
                var svID = new SpaceVehicleId(GnssStandard.Gps, 28);
                evs1.SetSatellitePower(svID, new PowerLog(-128.5));
                evs1[svID].IsSimulated = true;
            }
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssTestScenario1);
            // Index 1 is the second scenario, so the start time and time of day below come from
            // it. The reference location at the next step comes from scenario 0.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var selectedTestScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.Sliding_BarometricTrue_Antenna;

            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = selectedTestScenario.NominalStartTime;
            // The modulo turns a time of week in seconds into seconds into the day. For example,
            // 349200 % 86400 = 3600, which becomes a time of day of 01:00:00.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(selectedTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // Replaces the zero reference location set in the LBS container initializer with
            // scenario 0's default position.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The 1.8 s maximum offset and the 120 s time jump go with the ToD time-assistance
            // type chosen a few lines below.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);

            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;

            // The 20 s QoS response time sits below the 20.3 s ResponseTimeLimit in the limits
            // container, leaving 0.3 s of margin.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.ToD;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryFix;

            // One fix per request, with sigma evaluation switched off, even though sigma limits
            // are still filled in below.
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Heights are bounded to 0–500 m, and random locations may lie up to 3000 m from the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = (0d).Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = (500d).Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = (3000d).Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.FixAccuracySa;

            // Multi frequency
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            // The dictionary stores this same List instance for GPS, so any later change to
            // MultiFrequencyLinksList also shows in the GPS entry.
            settings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            settings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, settings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            settings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            settings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            // SigmaEvaluation all required fields
            settings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(16.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.NotApplicable, 50, 67), new SigmaXitem(XSigma.NotApplicable, 100, 95) },
                NumberOfIterations = 0,
            };
            // Called last so that it sees every LBS field set above. It receives only LbsSettings,
            // so the limits container assigned to LbsbsLimitsSettings (16.3 m horizontal accuracy,
            // 20.3 s response time, two sigma items) is not passed to it.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
