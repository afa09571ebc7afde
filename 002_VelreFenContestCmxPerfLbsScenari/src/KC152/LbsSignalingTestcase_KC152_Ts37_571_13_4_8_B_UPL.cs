/*
 * Defines one NR standalone FR1 positioning test that checks a device against assisted GPS and
 * Galileo signals at widely differing power levels. The constructor fills the metadata.
 * ConfigureTestplanEditor limits which bands, environmental conditions, positioning methods and
 * signaling protocols the test plan editor offers. InitializeSettings then builds one cell, one
 * time step and two satellite scenarios, and selects the second scenario as the active one. It
 * also sets the measurement parameters and pass limits, and finally hands the LBS settings to
 * LbsContainerGnssSupport.
 */
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using Semver;
using System;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using System.Linq;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using System.Collections.Generic;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_8_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_8_B_UPL()
        {
            // The same GUID serves as the test case id and as the key that decides release
            // visibility, so both must change together.
            var guid = new Guid("DE1D151B-4CEE-4C34-8059-757CDB83B3B7");
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-8_B_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Dynamic Range SA FR1 Uplane",
                TestcaseId = guid,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40.0), TimeSpan.FromMinutes(5.0)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <summary>
        /// Assigned once in the constructor; the setter is public because the base contract
        /// requires it.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast, since every later step dereferences the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
            
            // Returns the cell scenario builder that the NR cell setup below is attached to.
            var cs = configurator.SetupCellScenario(1);
            
            // Only FR1 bands remain selectable, and the None member is removed explicitly so it
            // cannot appear as a band choice.
            cs.SetupNrCell().SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, the cell additionally allows every bandwidth and
            // low, mid and high channel positions.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cs.SetupNrCell().Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions remain: Nn, Ll, Ln and Lh.
            configurator.EnumLoop<EnvironmentalCondition>()
                .Filter(x => x is EnvironmentalCondition.Nn or EnvironmentalCondition.Ll or EnvironmentalCondition.Ln or EnvironmentalCondition.Lh)
                .Rnd.All();

            // UE-based and network-based GNSS positioning are both offered.
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x is GnssPositioningMethod.Ue or GnssPositioningMethod.Network)
                .Rnd.All();
                
            // Only the LppOnly and LppAndLpp protocol variants are offered, and the R&D branch
            // filters to the same two values.
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x is SignalingProtocolType.LppOnly or SignalingProtocolType.LppAndLpp)
                .Rnd.Filter(x => x is SignalingProtocolType.LppOnly or SignalingProtocolType.LppAndLpp);
        }

        protected override void InitializeSettings()
        {
            // A single SISO NR cell without noise at -85 dBm downlink; later steps index and cast
            // this array, so its element type matters.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = Contest.CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
            };

            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            Settings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast throws InvalidCastException if any cell setting is not a
                            // TimeStepCellSettings. This line must also run after CellSettings is
                            // assigned above, or it would read the previous value.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        },
                    },
                }
            };

            // The zero location set here is replaced near the end of this method by scenario 0's
            // default reference position.
            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.SdlAppWithDefaultConnectionName,
                AngleFormat = PositionAngleFormat.Degree
            };

            // All satellite edits below go to the object returned by CreateWriteableCopy, which is
            // then inserted into the settings.
            var gnssScenarioToConfigure =
                GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();
            var satellites = gnssScenarioToConfigure.SatellitesCollection;
            
            // Every satellite is switched off first, so only the six enabled below are simulated.
            // In each system one satellite is strong and two are weak: for GPS, -128.2 against
            // -146 gives a 17.8 dB spread, and for Galileo, -126.7 against -146 gives 19.3 dB.
            satellites.DeactivateAllSatellites();
            var satellite1 = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellites.SetSatellitePower(satellite1, new PowerLog(-128.2));
            satellites[satellite1].IsSimulated = true;
            
            var satellite2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellites.SetSatellitePower(satellite2, new PowerLog(-146));
            satellites[satellite2].IsSimulated = true;
            
            var satellite3 = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellites.SetSatellitePower(satellite3, new PowerLog(-146));
            satellites[satellite3].IsSimulated = true;

            var satellite4 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satellites.SetSatellitePower(satellite4, new PowerLog(-126.7));
            satellites[satellite4].IsSimulated = true;
            
            var satellite5 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            satellites.SetSatellitePower(satellite5, new PowerLog(-146));
            satellites[satellite5].IsSimulated = true;
            
            var satellite6 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satellites.SetSatellitePower(satellite6, new PowerLog(-146));
            satellites[satellite6].IsSimulated = true;

            // Index 0 holds this first scenario; the second scenario goes to index 1 below.
            Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenarioToConfigure);
            
            var secondScenario =
                GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();
            var secondScenarioSatCollection = secondScenario.SatellitesCollection;
            // The second scenario repeats the same power pattern on different satellites: GPS 1, 8
            // and 26, and Galileo 15, 26 and 30.
            secondScenarioSatCollection.DeactivateAllSatellites();
            var secondScenarioSat1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat1, new PowerLog(-128.2));
            secondScenarioSatCollection[secondScenarioSat1].IsSimulated = true;
            
            var secondScenarioSat2 = new SpaceVehicleId(GnssStandard.Gps, 8);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat2, new PowerLog(-146));
            secondScenarioSatCollection[secondScenarioSat2].IsSimulated = true;
            
            var secondScenarioSat3 = new SpaceVehicleId(GnssStandard.Gps, 26);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat3, new PowerLog(-146));
            secondScenarioSatCollection[secondScenarioSat3].IsSimulated = true;

            var secondScenarioSat4 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat4, new PowerLog(-126.7));
            secondScenarioSatCollection[secondScenarioSat4].IsSimulated = true;
            
            var secondScenarioSat5 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat5, new PowerLog(-146));
            secondScenarioSatCollection[secondScenarioSat5].IsSimulated = true;
            
            var secondScenarioSat6 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            secondScenarioSatCollection.SetSatellitePower(secondScenarioSat6, new PowerLog(-146));
            secondScenarioSatCollection[secondScenarioSat6].IsSimulated = true;

            Settings.LbsSettings.GnssSettings.InsertTestScenario(1, secondScenario);

            // Selects index 1, so the scenario inserted second is active. GetActiveScenario must
            // be called after this line to return it.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            var activeScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();

            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.FSimTestscenario;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Reduces GPS time of week to seconds within the day. For example, 190800 s gives
            // 190800 - 2·86400 = 18000 s, which is 05:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;
            // The reference position comes from the scenario at index 0, not from the active
            // scenario at index 1.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested response time is 20 s, while the limit below allows 20.3 s.
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.GpsAndGalileoTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.OnceAtBeginning;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            
            // Together with the next two lines, this sets an altitude range of 0 to 500 m and a
            // random horizontal offset of at most 3000 m from the reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.TestCaseE;
            
            // Pass criteria: a response within 20.3 s and a horizontal error within 101.3 m.
            // Residual checks are not constrained, since the minimum count is 0 and both bounds
            // are null.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.FiftyMeter, 50, 67),
                    new SigmaXitem(XSigma.FiftyMeter, 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Runs last, so it sees every LBS setting assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
