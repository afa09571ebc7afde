/*
 * Defines one sealed GNSS signaling test case built on LbsGnssSignalingTestcaseBase, pairing an
 * LTE cell and an NR FR1 cell in an EN-DC setup with coarse time assistance. The constructor fills
 * in the metadata. ConfigureTestplanEditor declares the cell layout and the enum loops that the
 * test plan editor may vary. InitializeSettings writes the defaults into base.Settings: cells,
 * network option, one sub-test time step, LBS and measurement settings, two GNSS scenarios with
 * hand-picked GPS satellites, and pass/fail limits. Within InitializeSettings several steps read
 * values written earlier, so the order of assignments matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using VelreFen.Contest.EnvironmentVerificationLib;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;
using Semver;
 using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111
    {
        /// <summary>
        /// TC: A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr1 UPlane
        /// </summary>
        /// <status>V1.0.3</status>
        /// <seealso cref="LbsGnssSignalingTestcaseBase" />
        public sealed class LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1_UPL : LbsGnssSignalingTestcaseBase
        {
            /// <summary>
            /// Initializes metadata and adds the threshold definition
            /// </summary>
            public LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1_UPL ()
            {
                // The same identifier is used both as TestcaseId and as the key for the release
                // check, so changing it here changes both the identity and the visibility of the
                // test case.
                Guid testCaseId = new Guid("F9FC5B77-65C9-465C-8DD5-268D2EC72979");
                // TestcaseVersion comes from GitVersionInformation.SemVer parsed in strict mode,
                // so a version string that does not follow strict SemVer makes SemVersion.Parse
                // throw and the constructor fails.
                Metadata = new TestMetadata
                {
                    TestcaseNumber = "13.2.1-1_UPL",
                    TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                    TestcaseDescription = "A-GPS L1 C/A Sensitivity Coarse time assistance EN-DC Fr1 UPlane",
                    TestcaseId = testCaseId,
                    RadioAccessTechnologies = "Lte,Nr",
                    RsProductInformation = Products.KC111,
                    SpecificationData = Specifications.Ts37_571_1,
                    IsVisible = ReleaseDefinition.IsInRelease (testCaseId),
                    RuntimeInfo = new RuntimeInfo (TimeSpan.FromMinutes (40), TimeSpan.FromMinutes (5)),
                    IsVisibleWhenLicenseMissing = true
                };
            }
 
            /// <inheritdoc/>
            public override ITestMetadata Metadata { get; set; }

            /// <summary>
            /// Configures the test plan editor.
            /// </summary>
            public override void ConfigureTestplanEditor (ITestplanEditorConfigurator configurator)
            {
                // Fails fast with the method name in the message, before any editor call is made
                // on a null configurator.
                if (configurator == null) {
                    throw new ArgumentNullException (nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
                }

                // The LTE cell is addressed as index 0 and the NR cell as index 1 below, and the
                // R&D block reuses the same indices.
                var configuratorEUTRA = configurator.SetupCellScenario (2);
                var aggregation = configuratorEUTRA.SetupEnDc(1, 1);
                aggregation.SetupLteCell (0).SetBandwidthPerBand (new LteBandwidthPerCellProvider ()); // as TS 37.571-1 (V15.9.0): using 20MHz specified in test requirement
                // Keeps only bands listed in EnumValuesFr1 and drops the NrBand.None placeholder,
                // so the NR cell can never be offered an FR2 band or an empty band.
                aggregation.SetupNrCell (1).SetBandwidthPerBand (new NrBandwidthPerCellProvider ()).FilterBands (x => NrBandExtensions.EnumValuesFr1.Contains (x) && x != NrBand.None);

                // The R&D extras (all bandwidths, low/mid/high channels) are added on top of the
                // normal setup only when the provider reports R&D availability; otherwise the
                // editor keeps only the restricted bandwidth providers.
                if (base.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase ()) {
                    aggregation.SetupLteCell (0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh ().Nop ();
                    aggregation.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop ();
                }

                // Four environmental conditions stay in the loop (Nn, Ll, Ln, Lh); the other enum
                // values are filtered out.
                configurator.EnumLoop<EnvironmentalCondition> ().Filter (x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh).Rnd.All ();
                // Only the ALManual and AGPS positioning methods remain selectable.
                configurator.EnumLoop<GnssPositioningMethod> ().Filter(x => x == GnssPositioningMethod.ALManual || x == GnssPositioningMethod.AGPS).Rnd.All ();
                // The first filter and the Rnd filter use the same predicate, so both layers allow
                // exactly the U-plane and C-plane LPP OTDOA protocol types.
                configurator.EnumLoop<SignalingProtocolType> ().Filter (x => x == SignalingProtocolType.LppOtdoaUplane || x == SignalingProtocolType.LppOtdoaCplane).Rnd.Filter (x => x == SignalingProtocolType.LppOtdoaUplane || x == SignalingProtocolType.LppOtdoaCplane);
        }
 
             /// <summary>
            /// initializes the defaults for the container
            /// </summary>
            protected override void InitializeSettings()
            {
                // All following writes go through this local to the container returned by
                // base.Settings.
                LbsConformanceContainer cmxContainer = base.Settings; // readability
                //configure cells
                cmxContainer.CellSettings = new ICellSettingsCommon[]
					{
						new LteCellSettings()
							{
								// Both cells use physical cell ID 0, SISO in both directions,
								// noise disabled and -85 dBm downlink power; the array order is
								// LTE first, then NR.
								PhysicalCellId = 0,
								DownlinkAntennaSystem = AntennaSystem.Siso,
								UplinkAntennaSystem = AntennaSystem.Siso,
								NoiseEnabled = false,
								DownlinkPower = -85d.dBm ()
							},
						new NrCellSettings ()
						{
							PhysicalCellId = 0,
							DownlinkAntennaSystem = AntennaSystem.Siso,
							UplinkAntennaSystem = AntennaSystem.Siso,
							NoiseEnabled = false,
							DownlinkPower = -85d.dBm ()
						},
					};
                //configure network settings
                cmxContainer.NetworkSettings = new NetworkSettingsContainer()
					{
						DeploymentOption = NetworkArchitectureDeployment.Option3,
						EpsFallBack = false
					};
                //configure lbs settings
                cmxContainer.SubTests = new SubTestContainer[]
					{
						new SubTestContainer()
							{
								// The time step reuses CellSettings, so it must stay after that
								// assignment. Cast<TimeStepCellSettings> throws
								// InvalidCastException while ToArray runs if any cell object
								// cannot be cast to that type.
								TimeSteps = new TimeStepSettings[] {
									new TimeStepSettings() {
										Timeout = TimeSpan.FromSeconds(60), // set to 3 min (per specification) for debugging reduced back to 1 for test plan caluclation
										Cells = cmxContainer.CellSettings.Cast<TimeStepCellSettings>().ToArray() // the validation is too shit to handle tuples. So just cast it down
									}
								}
							},
					};
                // The reference location of (0, 0, 0) set here is only a placeholder: further down
                // it is overwritten with the default reference position of scenario 0.
                cmxContainer.LbsSettings = new LbsSettingsContainer()
                {
                    ReferenceLocation = new LocationSpherical(new DoubleContest (0), new DoubleContest (0), new Length (0)),
                    SignalingTransport = Technologies.Lbs.SignalingTransportMethod.LPPnr,
                    AngleFormat = PositionAngleFormat.Degree
                };

                // Satellites are edited on the copy returned by CreateWriteableCopy, and that
                // copy, not the predefined scenario, is inserted into the GNSS settings.
                var gnssSettings = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest1.CreateWriteableCopy ();
                var satCol1 = gnssSettings.SatellitesCollection;
                // All satellites are switched off first, so only the eight GPS vehicles set below
                // are simulated: SV 1 at -141 and SVs 4, 11, 17, 19, 20, 23 and 28 at -146.
                satCol1.DeactivateAllSatellites ();

                var id1s1 = new SpaceVehicleId (GnssStandard.Gps, 1);
                satCol1.SetSatellitePower (id1s1, new PowerLog (-141));
                satCol1[id1s1].IsSimulated = true;

                var id1s4 = new SpaceVehicleId (GnssStandard.Gps, 4);
                satCol1.SetSatellitePower (id1s4, new PowerLog (-146));
                satCol1[id1s4].IsSimulated = true;

                var id1s11 = new SpaceVehicleId (GnssStandard.Gps, 11);
                satCol1.SetSatellitePower (id1s11, new PowerLog (-146));
                satCol1[id1s11].IsSimulated = true;

                var id1s17 = new SpaceVehicleId (GnssStandard.Gps, 17);
                satCol1.SetSatellitePower (id1s17, new PowerLog (-146));
                satCol1[id1s17].IsSimulated = true;

                var id1s19 = new SpaceVehicleId (GnssStandard.Gps, 19);
                satCol1.SetSatellitePower (id1s19, new PowerLog (-146));
                satCol1[id1s19].IsSimulated = true;

                var id1s20 = new SpaceVehicleId (GnssStandard.Gps, 20);
                satCol1.SetSatellitePower (id1s20, new PowerLog (-146));
                satCol1[id1s20].IsSimulated = true;

                var id1s23 = new SpaceVehicleId (GnssStandard.Gps, 23);
                satCol1.SetSatellitePower (id1s23, new PowerLog (-146));
                satCol1[id1s23].IsSimulated = true;

                var id1s28 = new SpaceVehicleId (GnssStandard.Gps, 28);
                satCol1.SetSatellitePower (id1s28, new PowerLog (-146));
                satCol1[id1s28].IsSimulated = true;

                // Inserted at index 0; the reference position is later taken from this index.
                cmxContainer.LbsSettings.GnssSettings.InsertTestScenario (0, gnssSettings);

                // The second scenario follows the same pattern with its own satellite set: SV 1 at
                // -141 and SVs 7, 8, 15, 17, 26, 27 and 28 at -146; SVs 1, 17 and 28 appear in
                // both scenarios.
                var gnssSettings2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest1.CreateWriteableCopy ();
                var satCol2 = gnssSettings2.SatellitesCollection;
                satCol2.DeactivateAllSatellites ();

                var id2s1 = new SpaceVehicleId (GnssStandard.Gps, 1);
								satCol2.SetSatellitePower (id2s1, new PowerLog (-141));
								satCol2[id2s1].IsSimulated = true;

                var id2s7 = new SpaceVehicleId (GnssStandard.Gps, 7);
                satCol2.SetSatellitePower (id2s7, new PowerLog (-146));
                satCol2[id2s7].IsSimulated = true;

                var id2s8 = new SpaceVehicleId (GnssStandard.Gps, 8);
                satCol2.SetSatellitePower (id2s8, new PowerLog (-146));
                satCol2[id2s8].IsSimulated = true;

                var id2s15 = new SpaceVehicleId (GnssStandard.Gps, 15);
                satCol2.SetSatellitePower (id2s15, new PowerLog (-146));
                satCol2[id2s15].IsSimulated = true;

                var id2s17 = new SpaceVehicleId (GnssStandard.Gps, 17);
                satCol2.SetSatellitePower (id2s17, new PowerLog (-146));
                satCol2[id2s17].IsSimulated = true;

                var id2s26 = new SpaceVehicleId (GnssStandard.Gps, 26);
                satCol2.SetSatellitePower (id2s26, new PowerLog (-146));
                satCol2[id2s26].IsSimulated = true;

								var id2s27 = new SpaceVehicleId (GnssStandard.Gps, 27);
								satCol2.SetSatellitePower (id2s27, new PowerLog (-146));
								satCol2[id2s27].IsSimulated = true;

                var id2s28 = new SpaceVehicleId (GnssStandard.Gps, 28);
                satCol2.SetSatellitePower (id2s28, new PowerLog (-146));
                satCol2[id2s28].IsSimulated = true;

                // Inserted at index 1, which is the index that becomes active on the next line.
                cmxContainer.LbsSettings.GnssSettings.InsertTestScenario (1, gnssSettings2);

                cmxContainer.LbsSettings.GnssSettings.ActiveScenario = 1; // example for 3GPP scenario set as active, set '0' for SUPL scenario
                // This read must come after ActiveScenario is set; if it came first, the time
                // settings below would come from whichever scenario was active before.
                var activeScenario = cmxContainer.LbsSettings.GnssSettings.GetActiveScenario (); // the active scenario will later define the ePDU data content

                cmxContainer.LbsSettings.GnssSettings.TestEnable = true; //enables the 3GPP/OTDOA testing. Note: 3GPP tests use A-GPS signal level,  no noise no values for C/N0 allowed. only True Pseudorange errors.
                cmxContainer.LbsSettings.GnssSettings.TestType = GnssTestType.Tc3Gpp;
                // The scenario date and time of day both come from the active scenario (index 1),
                // while the reference location comes from scenario 0.
                cmxContainer.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
                // The modulo turns GPS time of week into seconds since midnight; for example,
                // 200000 s of week gives 200000 - 2*86400 = 27200 s, which is 07:33:20.
                cmxContainer.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds (activeScenario.NominalStartTime.GpsTimeOfWeek % 86400); //  better not to use => GnssScenarioDayOfWeek.ThisDay() as this causes failures around day change as ScenarioDateTime and to not match CMwsystem time. Resulting in time jump in the UE-echo
                // Scenario start is set to 0 on the CMW system time axis.
                cmxContainer.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
                cmxContainer.LbsSettings.ReferenceLocation = cmxContainer.LbsSettings.GnssSettings.GetTestScenario (0).DefaultReferencePosition; // takes position from the first scenario selected as basis
                // The maximum time-of-day offset is 1800 ms and the time jump is 120 s.
                cmxContainer.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds (1800);
                cmxContainer.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds (120);
                // The LPP QoS values asked of the UE are horizontal accuracy 19 and a 20 s
                // response time; the response-time limit below allows this value plus 300 ms.
                cmxContainer.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
                cmxContainer.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds (20);
                cmxContainer.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Coarse;     //coarse time assistance
                // Assistance reset data is sent at the start and again whenever a new scenario
                // begins, and each position request is a single shot.
                cmxContainer.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtInitialAndEveryNewScenario;
                cmxContainer.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
                // Sigma evaluation is off, so the sigma limits below are stored but not used for
                // the verdict by these settings.
                cmxContainer.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
                // Altitude is kept between 0 m and 500 m, and random location offsets from the
                // reference position may reach 3 km, the top of the range given on that line.
                cmxContainer.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters ();
                cmxContainer.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters (); // Value: [0E0 m:8E3 m]
                cmxContainer.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3E3.Meters (); // Value: [0E0 m:3E3 m]
                cmxContainer.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.A1; //uses TS 34.171 V15.2.0 A.1 = 10.3.7.18.3 A-GPS Sensitivity (the others are deleted by the validation in lbs)

                // The limits are written as sums so that the base value and the added margin stay
                // visible: 20 s + 300 ms for response time and 100 m + 1300 mm for horizontal
                // accuracy.
                cmxContainer.LbsbsLimitsSettings = new LbsLimitsContainer ()
                {
                    ResponseTimeLimit = TimeSpan.FromSeconds (20) + TimeSpan.FromMilliseconds (300), // for TS 34.171 V15.2.0 A.1 = 10.3.7.18.3 A-GPS Sensitivity is Rx-Nr_ComparisonLimits.dbt = 20.3 sec
                    HorizontalAccuracy = Length.FromMeters (100) + Length.FromMilliMeters (1300), // for TS 34.171 V15.2.0 A.1 = 10.3.7.18.3 A-GPS Sensitivity is Rx-Nr_ComparisonLimits.dbt = 101.3 meter
                    MinimumNumberOfResiduals = 0, // 34.171 V15.2.0
                    MaximumResidual = null,
                    MinimumResidual = null,
                    SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                    {
                      new SigmaXitem(XSigma.Sigma1, 50, 67),//Actual
                      new SigmaXitem(XSigma.Sigma1, 100, 95) //Expected
                    },
                    NumberOfIterations = 0,
                };
                // This runs last, after every LbsSettings value above has been assigned; the
                // container it receives already holds both scenarios and all measurement settings.
                LbsContainerGnssSupport.InitializeDefaultContianer (cmxContainer.LbsSettings);
            }
        }
    }
