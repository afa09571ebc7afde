/*
 * Defines one KN501 LBS GNSS signaling test case that runs on an LTE anchor cell plus an NR cell
 * in EN-DC. The constructor fixes the metadata. ConfigureTestplanEditor limits the bands,
 * bandwidths, conditions, positioning methods and protocol the test plan editor offers.
 * InitializeSettings fills the inherited Settings container with cell, network, sub-test, GNSS
 * scenario, measurement and limit values. Two GNSS scenarios, each with six GPS satellites at
 * stepped powers, are inserted at indices 0 and 1; index 1 becomes active and supplies the start
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN501
{
    /// <summary>
    /// Sealed: a test case's behaviour is fixed by this class, and the base class supplies Settings
    /// and RnDProductsInfoProvider.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61416 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN501_DRANONO_LBS_Spec_61416()
        {
            // The same Guid is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease, so both must change together.
            var testcaseId = new Guid("397F55CB-CC90-4EB6-8D6B-D2AD4E8546A4");

            // RadioAccessTechnologies names Lte and Nr to match the two EN-DC cells set up in
            // ConfigureTestplanEditor and InitializeSettings.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "61416",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = $"Sec 13.4-1 Dynamic Range_1",
                TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KN501,
                SpecificationData = Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(
                   TimeSpan.FromMinutes(40), // Scenario duration 40 min per table 13.4.4-3
                   TimeSpan.FromMinutes(5)
                   ),
                IsVisibleWhenLicenseMissing = false,
            };
        }


        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        [SuppressMessage("ReSharper", "IdentifierTypo")]
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Checked before any use of the configurator, so a null argument fails with an
            // ArgumentNullException and not a NullReferenceException partway through the setup.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are requested. Index 0 is set up as LTE and index 1 as NR below, and these
            // indices must agree with the order of CellSettings in InitializeSettings.
            var endc = configurator.SetupCellScenario(2)
                                   .SetupEnDc(1, 1);

            // In the standard selection, LTE is pinned to a 20 MHz bandwidth on FDD band 2.
            endc.SetupLteCell(0)
                .SetBandwidth(ChannelBandwidth.MHz20)
                .SetPreferredOrMaximumBandwidth(ChannelBandwidth.MHz20)
                .FilterBands(x => x == LteBand.Fdd2);
            // In the standard selection, NR is pinned to 100 MHz on band n41.
            endc.SetupNrCell(1)
                .SetBandwidth(NrChannelBandwidth.MHz100)
                .SetPreferredOrMaximumBandwidth(NrChannelBandwidth.MHz100)
                .FilterBands(x => x == NrBand.N41);

            // Only when R&D availability is reported, the same cells open up to all bandwidths and
            // low/mid/high channels. The band filters are repeated so the R&D choice stays on band
            // 2 and n41.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endc.SetupLteCell(0)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == LteBand.Fdd2);
                endc.SetupNrCell(1)
                    .Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .FilterBands(x => x == NrBand.N41);
            }

            // The standard selection offers only the Nn condition, while the R&D selection calls
            // All().
            var environmentalConditions = configurator.EnumLoop<EnvironmentalCondition>()
                                                      .Filter(x => x == EnvironmentalCondition.Nn);
            environmentalConditions.Rnd.All();

            // Both UE-assisted and UE-based GNSS positioning are offered, each as a separate
            // choice in the loop.
            var gnssPositioningMethod = configurator
                                        .EnumLoop<GnssPositioningMethod>()
                                        .Filter(x => x == GnssPositioningMethod.UeAssisted || x == GnssPositioningMethod.UeBased);
            gnssPositioningMethod.Rnd.All();

            // LPP is the only protocol. Unlike the loops above, the R&D side is filtered to LPP as
            // well, so it cannot widen the choice.
            var sigType = configurator
                          .EnumLoop<SignalingProtocolType>()
                          .Filter(x => x == SignalingProtocolType.Lpp);
            sigType.Rnd
                   .Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary> 
        ///   Contains the method provides a common place for test case relevant settings initialization
        ///   (e.g. set/change values in <see cref="SettingsContainer" />)
        /// </summary>
        protected override void InitializeSettings()
        {

            // Local alias for the inherited container; every assignment below writes into this
            // same object.
            var settings = this.Settings;

            settings.CellSettings = new ICellSettingsCommon[]
                {
                                // DRANONO-spec calls for 86.5 dBm DL reference level
                                // Since DL-ref is set to -1.5 dB by the sequencer, we need to add 1.5 dB here.
                                new LteCellSettings
                                {
                                    // Worked number for the comment above: the spec level -86.5
                                    // dBm plus 1.5 dB gives the -85 dBm set on both cells. Both
                                    // cells use PhysicalCellId 0, SISO in both directions and no
                                    // noise.
                                    PhysicalCellId = 0,
                                    DownlinkAntennaSystem = AntennaSystem.Siso,
                                    UplinkAntennaSystem = AntennaSystem.Siso,
                                    NoiseEnabled = false,
                                    DownlinkPower = -DoubleExtensions.dBm(85.0),
                                    UlDlPattern = TddUlDlPattern.PatternA,
                                    SsfPattern = TddSsfPattern.PatternSSF7,
                                    //EN-DC Explicitly need to be configured as below.
                                    EnDcConfiguration = new SmbElementEnum<EnbEnDcConfiguration>(EnbEnDcConfiguration.RelaxedMrGap)
                                },
                                new NrCellSettings
                                {
                                    PhysicalCellId = 0,
                                    DownlinkAntennaSystem = AntennaSystem.Siso,
                                    UplinkAntennaSystem = AntennaSystem.Siso,
                                    NoiseEnabled = false,
                                    DownlinkPower = -DoubleExtensions.dBm(85.0),
                                    CfixStep = 5,
                                    HwTypePCell = NrCellHwType.Agnostic, 
                                    HwTypeSCell = NrCellHwType.Agnostic, 
                                    //EN-DC Explicitly need to be configured as below.
                                    EnDcConfiguration = new SmbElementEnum<GnbEnDcConfiguration>(GnbEnDcConfiguration.IndependentWithMrdc)

                                }
                };

            // Option3 is the EN-DC deployment that matches the LTE-plus-NR cell pair above, and
            // EPS fallback is off.
            settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            // One sub-test holding a single 60 s time step.
            settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings> throws InvalidCastException when ToArray
                            // runs if any entry in CellSettings is not of that type, so any new
                            // cell settings class added above must be compatible.
                            Timeout = TimeSpan.FromSeconds(60.0),
                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                            DownlinkLeveler = false
                        }
                    }
                }
            };

            // This reference location of 0,0,0 is only a placeholder; it is replaced by scenario
            // 0's default reference position further down.
            settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(0, 0, 0.0.Meters()),
                SignalingTransport = SignalingTransportMethod.Lppu,
                AngleFormat = PositionAngleFormat.Decimal
             
            };
            // Scenario at index 0 starts from the predefined Subclause 7 subtest 1 scenario 1. All
            // edits go through the writable object that is returned.
            var scenario1 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy<IGnssTestScenario>();

            //Deactivate all Satellites first than change the one we want later
            var satCollection1 = scenario1.SatellitesCollection;
            // All satellites are deactivated first, so only the six GPS PRNs set below (1, 11, 17,
            // 19, 23, 28) take part. Each PRN is given a power and marked simulated.
            satCollection1.DeactivateAllSatellites();
            var Sv1 = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Power ladder for the dynamic range test: one strong satellite at -128.2 dBm, then
            // -134 and -140, then three at -146. That spans -128.2 - (-146) = 17.8 dB.
            satCollection1.SetSatellitePower(Sv1, new PowerLog(-128.2));
            satCollection1[Sv1].IsSimulated = true;

            var Sv11 = new SpaceVehicleId(GnssStandard.Gps, 11);
            satCollection1.SetSatellitePower(Sv11, new PowerLog(-134));
            satCollection1[Sv11].IsSimulated = true;

            var Sv17 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection1.SetSatellitePower(Sv17, new PowerLog(-140));
            satCollection1[Sv17].IsSimulated = true;

            var Sv19 = new SpaceVehicleId(GnssStandard.Gps, 19);
            satCollection1.SetSatellitePower(Sv19, new PowerLog(-146));
            satCollection1[Sv19].IsSimulated = true;

            var Sv23 = new SpaceVehicleId(GnssStandard.Gps, 23);
            satCollection1.SetSatellitePower(Sv23, new PowerLog(-146));
            satCollection1[Sv23].IsSimulated = true;

            var Sv28 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection1.SetSatellitePower(Sv28, new PowerLog(-146));
            satCollection1[Sv28].IsSimulated = true;

            // Inserted at index 0; the index is used again below to read the reference position.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario1);

            // Scenario at index 1 follows the same steps and power ladder, but uses PRNs 1, 7, 8,
            // 17, 27 and 28.
            var scenario2 = PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy<IGnssTestScenario>();

            var satCollection2 = scenario2.SatellitesCollection;
            satCollection2.DeactivateAllSatellites();
            // PRNs 1, 17 and 28 appear in both scenarios, so this scenario uses separate variables
            // for them (the _2 names).
            var Sv1_2 = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection2.SetSatellitePower(Sv1_2, new PowerLog(-128.2));
            satCollection2[Sv1_2].IsSimulated = true;

            var Sv7 = new SpaceVehicleId(GnssStandard.Gps, 7);
            satCollection2.SetSatellitePower(Sv7, new PowerLog(-134));
            satCollection2[Sv7].IsSimulated = true;

            var Sv8 = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection2.SetSatellitePower(Sv8, new PowerLog(-140));
            satCollection2[Sv8].IsSimulated = true;

            var Sv17_2 = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection2.SetSatellitePower(Sv17_2, new PowerLog(-146));
            satCollection2[Sv17_2].IsSimulated = true;

            var Sv27 = new SpaceVehicleId(GnssStandard.Gps, 27);
            satCollection2.SetSatellitePower(Sv27, new PowerLog(-146));
            satCollection2[Sv27].IsSimulated = true;

            var Sv28_2 = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection2.SetSatellitePower(Sv28_2, new PowerLog(-146));
            satCollection2[Sv28_2].IsSimulated = true;


            settings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);

            // Setting ActiveScenario to 1 before GetActiveScenario is called makes testScenario
            // the second scenario; swapping these two lines would read the wrong start time.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var testScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.LbsTestPerformance;


            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = testScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives seconds into the GPS day. For example, 100000 s
            // gives 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(testScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference position comes from scenario 0 even though scenario 1 is active. It
            // overwrites the placeholder set in the LbsSettingsContainer above.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested LPP response time is 20 s, while the limit further down allows 20.3 s.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CellTime;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Cold;
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // The generated location is kept between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.CaseOf4_5_1_0;  // Test Case (Test Case (GSS-TC) 4 (Table 4.5.1.pos GPS PRU simulation parameters).


            // The pass limits are a 20.3 s response time and 101.3 m horizontal accuracy. The
            // minimum residual count is 0, and the residual bounds are left null.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(default(XSigma), 50, 67),
                    new SigmaXitem(default(XSigma), 100, 95)
                },
                NumberOfIterations = 0,
            };

            // Called last so the helper sees every value set above. It receives
            // this.Settings.LbsSettings, which is the same container filled through the settings
            // alias.
            LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
