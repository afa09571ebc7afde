/*
 * Defines one LBS signaling testcase (13.2.2-8) that runs assisted GPS and Galileo positioning
 * over an LTE-plus-NR EN-DC pair of cells, with the NR cell restricted to FR2 bands. The
 * constructor fills in the metadata, and ConfigureTestplanEditor fixes which cells, bands,
 * environmental conditions, positioning methods and protocols a test plan may pick.
 * InitializeSettings then builds the cell, network, sub-test, GNSS, measurement and limit settings
 * on the inherited Settings object. It adds two GNSS scenarios, makes the second one active, and
 * takes the scenario date and time of day from that active scenario.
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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Sealed testcase built on LbsGnssSignalingTestcaseBase; it overrides metadata, test plan
    /// editor setup and settings initialization.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_2_2_8 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC212_Ts37_571_13_2_2_8()
        {
            // The fixed GUID is used both as TestcaseId and as the key passed to
            // ReleaseDefinition.IsInRelease, so the two stay tied to one value.
            var testcaseId = new Guid("D841C384-086D-4B72-A833-23134D6A16CA");

            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.2.2-8",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GAL Sensitivity Fine time assistance EN-DC Fr2 CPlane",
				TestcaseId = testcaseId,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
				IsVisibleWhenLicenseMissing = true
			};
        }

        /// <summary>
        /// Assigned once in the constructor; the setter is kept because the base class declares the
        /// property as get/set.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                // Uses the (paramName, message) overload, so the message names the method that
                // received the null.
                throw new ArgumentNullException($"{nameof(configurator)}", $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Two cells in an EN-DC pairing: index 0 is set up as LTE and index 1 as NR, the same
            // order used for the cell settings array in InitializeSettings.
            var endcSetup = configurator.SetupCellScenario(2)
                                 .SetupEnDc(1, 1);

            endcSetup.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());
            // Only bands in NrBandExtensions.EnumValuesFr2 remain for the NR cell, and NrBand.None
            // is removed even if that list contains it.
            endcSetup.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider()).FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            // When RnDProductsInfoProvider reports availability, both cells also get
            // EnableAllBandwidths and low/mid/high channel types on their Rnd configuration.
            // Otherwise only the normal band filters apply.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                endcSetup.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
                endcSetup.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // The normal list keeps four environmental conditions (Nn, Ll, Ln, Lh), while the Rnd
            // list takes every enum value.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn
                                  || x == EnvironmentalCondition.Ll
                                  || x == EnvironmentalCondition.Ln
                                  || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Restricts positioning to the two assisted methods in the description, A-GPS and
            // A-Galileo; the Rnd list again takes all values.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.AssistedGps
                                  || x == GnssPositioningMethod.AssistedGalileo)
                        .Rnd.All();

            // LPP is the only protocol allowed in both the normal and the R&D list.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x == SignalingProtocolType.Lpp)
                        .Rnd
                        .Filter(x => x == SignalingProtocolType.Lpp);
        }

        protected override void InitializeSettings()
        {
            // Both cells share physical cell ID 0, SISO antennas, no noise and -85 dBm downlink
            // power.
            Settings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            // Option3 is the deployment that matches the LTE-anchored EN-DC pairing set up in the
            // editor.
            Settings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // One sub-test with one 60-second time step.
            Settings.SubTests = new[]
            {
                new SubTestContainer
                {
                    TimeSteps = new TimeStepSettings[]
                    {
	                    new TimeStepSettings
	                    {
		                    Timeout = TimeSpan.FromSeconds(60),
		                    Cells = Settings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
	                    }
                    },
                }
            };

            Settings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0.0), new DoubleContest(0.0), new Length(0.0)),
                SignalingTransport = SignalingTransportMethod.Rrc,
                AngleFormat = PositionAngleFormat.DegDegMin,
            };

            // Edits are made on the object returned by CreateWriteableCopy, not on the static
            // predefined scenario.
            var gnss1 = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest8.CreateWriteableCopy();

            var svc1 = gnss1.SatellitesCollection;

            // All satellites are deactivated first. The three GPS and three Galileo vehicles below
            // each then get -146 power and IsSimulated = true.
            svc1.DeactivateAllSatellites();

            var gps3 = new SpaceVehicleId(GnssStandard.Gps, 20);
            svc1.SetSatellitePower(gps3, new PowerLog(-146));
            svc1[gps3].IsSimulated = true;

            var gps11 = new SpaceVehicleId(GnssStandard.Gps, 28);
            svc1.SetSatellitePower(gps11, new PowerLog(-146));
            svc1[gps11].IsSimulated = true;

			var gps16 = new SpaceVehicleId(GnssStandard.Gps, 32);
            svc1.SetSatellitePower(gps16, new PowerLog(-146));
            svc1[gps16].IsSimulated = true;

			var gal1 = new SpaceVehicleId(GnssStandard.Galileo, 5);
            svc1.SetSatellitePower(gal1, new PowerLog(-146));
            svc1[gal1].IsSimulated = true;

			var gal4 = new SpaceVehicleId(GnssStandard.Galileo, 11);
            svc1.SetSatellitePower(gal4, new PowerLog(-146));
            svc1[gal4].IsSimulated = true;

			var gal8 = new SpaceVehicleId(GnssStandard.Galileo, 18);
            svc1.SetSatellitePower(gal8, new PowerLog(-146));
            svc1[gal8].IsSimulated = true;

			// Scenario 1 goes to index 0; the second scenario is inserted at index 1 below.
			Settings.LbsSettings.GnssSettings.InsertTestScenario(0, gnss1);

            // Same pattern as the first scenario, but with a different predefined scenario and a
            // different set of six space vehicles.
            var gnss2 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest8.CreateWriteableCopy();

            var svc2 = gnss2.SatellitesCollection;

            svc2.DeactivateAllSatellites();

            var gps20 = new SpaceVehicleId(GnssStandard.Gps, 1);
            svc2.SetSatellitePower(gps20, new PowerLog(-146));
            svc2[gps20].IsSimulated = true;

			var gps5 = new SpaceVehicleId(GnssStandard.Gps, 8);
            svc2.SetSatellitePower(gps5, new PowerLog(-146));
            svc2[gps5].IsSimulated = true;

			var gps30 = new SpaceVehicleId(GnssStandard.Gps, 26);
            svc2.SetSatellitePower(gps30, new PowerLog(-146));
            svc2[gps30].IsSimulated = true;

			var gal3 = new SpaceVehicleId(GnssStandard.Galileo, 15);
            svc2.SetSatellitePower(gal3, new PowerLog(-146));
            svc2[gal3].IsSimulated = true;

			var gal18 = new SpaceVehicleId(GnssStandard.Galileo, 26);
            svc2.SetSatellitePower(gal18, new PowerLog(-146));
            svc2[gal18].IsSimulated = true;

			var gal24 = new SpaceVehicleId(GnssStandard.Galileo, 30);
            svc2.SetSatellitePower(gal24, new PowerLog(-146));
            svc2[gal24].IsSimulated = true;

			Settings.LbsSettings.GnssSettings.InsertTestScenario(1, gnss2);

            // Index 1 selects gnss2, so the time settings that follow come from the second
            // scenario.
            Settings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // Read only after ActiveScenario is set, so the NominalStartTime used below belongs to
            // the selected scenario.
            var activeGnssTestScenario = Settings.LbsSettings.GnssSettings.GetActiveScenario();
            Settings.LbsSettings.GnssSettings.TestEnable = true;
            Settings.LbsSettings.GnssSettings.TestType = GnssTestType.Predefined;

            Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeGnssTestScenario.NominalStartTime;
            // Time of day is the GPS time of week modulo one day. For example, 349200 s into the
            // week gives 349200 % 86400 = 3600 s, which is 01:00:00.
            Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeGnssTestScenario.NominalStartTime.GpsTimeOfWeek % 86400.0);
            Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;

            // The reference position comes from scenario index 0 even though index 1 is active.
            Settings.LbsSettings.ReferenceLocation = Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Fine-time assistance parameters: a 1800 ms maximum offset and a 120 s time jump.
            Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // Values requested from the device in the LPP QoS element: horizontal accuracy code 19
            // and a 20 s response time.
            Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.FineTime;
            Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Half;
            Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            // With sigma evaluation off, the SigmaLimitsHorizontalAccuracy entries below are still
            // set but the plain limits are the ones enabled here.
            Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Generated locations stay between 0 and 500 m altitude and within 3000 m of the
            // reference position.
            Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            Settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraPerformance;

            // The 20.3 s response limit sits just above the 20 s response time requested in the
            // QoS element; the horizontal limit is 101.3 m.
            Settings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.x1Sigma, 50, 67),
                    new SigmaXitem(XSigma.x1Sigma, 100, 95),
                },
                NumberOfIterations = 0
            };
            // Called last so that it receives the LbsSettings container after every field above
            // has been assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(Settings.LbsSettings);
        }
    }
}
