/*
 * Defines one GNSS positioning test case (number 13.5-5_B) for a single FR1 NR cell, built on
 * LbsGnssSignalingTestcaseBase. The constructor fixes the metadata. ConfigureTestplanEditor limits
 * which bands, environmental conditions, positioning methods and signaling protocols the test plan
 * editor offers. InitializeSettings fills the shared Settings container with cell, network,
 * subtest, LBS and limit settings. It builds two satellite scenarios, in which some GPS and
 * GLONASS satellites carry a weaker delayed multipath copy, and makes the second one active.
 * Scenarios are inserted before one is marked active and read back, and the default-container
 * helper runs last, after every LBS setting is in place.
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


using static VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// A-GPS &amp; A-GLO Multi-Path SA FR1 Cplane
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_5_5_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, so the Metadata override returns these values
        /// until something assigns a new object.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_5_5_B()
        {
            // The same GUID is both the test case identity and the key for
            // ReleaseDefinition.IsInRelease, so changing it changes identity and release
            // visibility together.
            var testCaseId = new Guid("9FE5C274-F19A-49D5-B065-1C950426D8E1");
            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, so a bad version string fails construction here.
            Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-5_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Multi-Path SA FR1 Cplane",
                TestcaseId = testCaseId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testCaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };

        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any loop is set up, naming both the parameter and
            // this method in the message.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(ConfigureTestplanEditor)}");
            }

            // Kept in a local because the R&D block below configures the same NR cell setup again
            // through it.
            var cellConfigurator = configurator.SetupCellScenario();
            // The band filter keeps FR1 values only and also drops NrBand.None explicitly, so None
            // never appears even if EnumValuesFr1 contained it.
            cellConfigurator.
                SetupNrCell().
                SetBandwidthPerBand(new NrBandwidthPerCellProvider()).
                FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x)&&x!=NrBand.None);
            // The extra bandwidth and low/mid/high channel options are added only when this check
            // yields true; any other result leaves the plain cell setup above.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase() == true)
            {
                cellConfigurator.SetupNrCell().Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }

            // Of all EnvironmentalCondition values, only Nn, Ll, Ln and Lh stay selectable in the
            // environmental loop.
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn ||
            x == EnvironmentalCondition.Ll ||
            x == EnvironmentalCondition.Ln ||
            x == EnvironmentalCondition.Lh).Rnd.All();

            //Test-Loop 2 Both A-GLONASS and A-GPS
            configurator.EnumLoop<GnssPositioningMethod>().
                Filter(x => x == GnssPositioningMethod.AGlonass ||
                x == GnssPositioningMethod.AGps).
                Rnd.All();

            //Test-Loop 3 SignalingProtocolType.UserPlaneSlp
            configurator.EnumLoop<SignalingProtocolType>().
            Filter(x => x == SignalingProtocolType.UserPlaneSlp).
            Rnd.Filter(x => x == SignalingProtocolType.UserPlaneSlp);

        }

        /// <summary>
        /// Order matters here. Cell settings must exist before the subtest casts them. LbsSettings
        /// must exist before scenarios are inserted into its GnssSettings. Both scenarios must be
        /// inserted before ActiveScenario = 1 and GetActiveScenario are used.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Every assignment below goes through this local.
            var container = Settings;

            // One NR cell with physical cell ID 0, SISO in both directions, noise off and −85 dBm
            // downlink power.
            container.CellSettings = new ICellSettingsCommon[]{
                new NrCellSettings()
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm()
                }

            };

            // Standalone deployment option 2 without EPS fallback, matching the SA case in the
            // metadata.
            container.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            //Test-Loop 1 A-GPS CLPD SA (5GC)
            container.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {

                    // One subtest with one time step that has a 60 s timeout and reuses the cell
                    // settings above as its cells.
                    TimeSteps = new TimeStepSettings[]
                    {
                        new TimeStepSettings
                        {
                            // Cast<TimeStepCellSettings>() is enumerated by ToArray() and throws
                            // InvalidCastException unless each element of CellSettings is a
                            // TimeStepCellSettings.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = container.CellSettings.Cast<TimeStepCellSettings>().ToArray(),

                        }
                    }


                }
            };

            // The origin location set here is replaced at the reference-location assignment
            // further down with scenario 0's default reference position.
            container.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(
                                        latitude: 0d.ContestDouble(),
                                        longitude: 0d.ContestDouble(),
                                        altitude: 0d.Meters()),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Wgs84
            };

            // The explicit cast to IGnssTestScenario throws InvalidCastException if the copy does
            // not implement that interface. All satellite edits below go to this copy.
            var scenario4A = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satelliteCollection1 = scenario4A.SatellitesCollection;
            // Everything is deactivated first, so the satellites set below are the ones explicitly
            // powered and marked simulated in scenario 1.
            satelliteCollection1.DeactivateAllSatellites();

            // GPS 20 gets only a direct signal at −128.5 dBm, with no multipath.
            var gpsSat20Id = new SpaceVehicleId(GnssStandard.Gps, 20);
            satelliteCollection1.SetSatellitePower(gpsSat20Id, -128.5.dBm());
            satelliteCollection1[gpsSat20Id].IsSimulated = true;

            // GPS 28 adds a multipath copy at −134.7 dBm, which is 6.2 dB below its −128.5 dBm
            // direct signal. It has time shift 0.5 and a −0.1 Hz Doppler offset.
            var gpsSat28Id = new SpaceVehicleId(GnssStandard.Gps, 28);
            satelliteCollection1.SetSatellitePower(gpsSat28Id, -128.5.dBm());
            satelliteCollection1[gpsSat28Id].IsSimulated = true;
            satelliteCollection1[gpsSat28Id].MultipathEnabled = true;
            satelliteCollection1[gpsSat28Id].MultipathPower = -134.7.dBm();
            satelliteCollection1[gpsSat28Id].MultipathTimeShift = 0.5;
            satelliteCollection1[gpsSat28Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GPS 32 uses the same direct power and multipath values as GPS 28.
            var gpsSat32Id = new SpaceVehicleId(GnssStandard.Gps, 32);
            satelliteCollection1.SetSatellitePower(gpsSat32Id, -128.5.dBm());
            satelliteCollection1[gpsSat32Id].IsSimulated = true;
            satelliteCollection1[gpsSat32Id].MultipathEnabled = true;
            satelliteCollection1[gpsSat32Id].MultipathPower = -134.7.dBm();
            satelliteCollection1[gpsSat32Id].MultipathTimeShift = 0.5;
            satelliteCollection1[gpsSat32Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS satellites use −131 dBm direct power, 2.5 dB below the GPS ones; GLONASS 5
            // has no multipath.
            var gloSat5Id = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satelliteCollection1.SetSatellitePower(gloSat5Id, -131.ContestDouble().dBm());
            satelliteCollection1[gloSat5Id].IsSimulated = true;


            // The GLONASS multipath copy sits at −143.7 dBm, 12.7 dB below its −131 dBm direct
            // signal. The 0.5 time shift and −0.1 Hz Doppler offset are the same as for GPS.
            var gloSat10Id = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection1.SetSatellitePower(gloSat10Id, -131.ContestDouble().dBm());
            satelliteCollection1[gloSat10Id].IsSimulated = true;
            satelliteCollection1[gloSat10Id].MultipathEnabled = true;
            satelliteCollection1[gloSat10Id].MultipathPower = -143.7.dBm();
            satelliteCollection1[gloSat10Id].MultipathTimeShift = 0.5;
            satelliteCollection1[gloSat10Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS 20 matches GLONASS 10, so scenario 1 ends with three GPS and three GLONASS
            // satellites, two of each with multipath.
            var gloSat20Id = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection1.SetSatellitePower(gloSat20Id, -131.ContestDouble().dBm());
            satelliteCollection1[gloSat20Id].IsSimulated = true;
            satelliteCollection1[gloSat20Id].MultipathEnabled = true;
            satelliteCollection1[gloSat20Id].MultipathPower = -143.7.dBm();
            satelliteCollection1[gloSat20Id].MultipathTimeShift = 0.5;
            satelliteCollection1[gloSat20Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            //Add Scenario to GNSS Container
            container.LbsSettings.GnssSettings.InsertTestScenario(0, scenario4A);

            // The second scenario repeats the pattern of the first with other satellites. It
            // starts from a different predefined scenario and is also cast and cleared.
            var scenario4B = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satelliteCollection2 = scenario4B.SatellitesCollection;
            satelliteCollection2.DeactivateAllSatellites();

            // GPS 1 is the direct-only GPS satellite of scenario 2.
            var gpsSat1Id = new SpaceVehicleId(GnssStandard.Gps, 1);
            satelliteCollection2.SetSatellitePower(gpsSat1Id, -128.5.dBm());
            satelliteCollection2[gpsSat1Id].IsSimulated = true;

            // GPS 8 carries the same 6.2 dB-down multipath settings as GPS 28 in scenario 1.
            var gpsSat8Id = new SpaceVehicleId(GnssStandard.Gps, 8);
            satelliteCollection2.SetSatellitePower(gpsSat8Id, -128.5.dBm());
            satelliteCollection2[gpsSat8Id].IsSimulated = true;
            satelliteCollection2[gpsSat8Id].MultipathEnabled = true;
            satelliteCollection2[gpsSat8Id].MultipathPower = -134.7.dBm();
            satelliteCollection2[gpsSat8Id].MultipathTimeShift = 0.5;
            satelliteCollection2[gpsSat8Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GPS 26 mirrors GPS 8.
            var gpsSat26Id = new SpaceVehicleId(GnssStandard.Gps, 26);
            satelliteCollection2.SetSatellitePower(gpsSat26Id, -128.5.dBm());
            satelliteCollection2[gpsSat26Id].IsSimulated = true;
            satelliteCollection2[gpsSat26Id].MultipathEnabled = true;
            satelliteCollection2[gpsSat26Id].MultipathPower = -134.7.dBm();
            satelliteCollection2[gpsSat26Id].MultipathTimeShift = 0.5;
            satelliteCollection2[gpsSat26Id].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS 8 is the direct-only GLONASS satellite of scenario 2.
            var gloSat8Id = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satelliteCollection2.SetSatellitePower(gloSat8Id, -131.ContestDouble().dBm());
            satelliteCollection2[gloSat8Id].IsSimulated = true;


            // The _Test2 suffix is needed because gloSat10Id is already declared in this method
            // scope, and C# forbids redeclaring a local there.
            var gloSat10Id_Test2 = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satelliteCollection2.SetSatellitePower(gloSat10Id_Test2, -131.ContestDouble().dBm());
            satelliteCollection2[gloSat10Id_Test2].IsSimulated = true;
            satelliteCollection2[gloSat10Id_Test2].MultipathEnabled = true;
            satelliteCollection2[gloSat10Id_Test2].MultipathPower = -143.7.dBm();
            satelliteCollection2[gloSat10Id_Test2].MultipathTimeShift = 0.5;
            satelliteCollection2[gloSat10Id_Test2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // GLONASS 20 again gets the 12.7 dB-down multipath copy, the same as in scenario 1.
            var gloSat20Id_Test2 = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satelliteCollection2.SetSatellitePower(gloSat20Id_Test2, -131.ContestDouble().dBm());
            satelliteCollection2[gloSat20Id_Test2].IsSimulated = true;
            satelliteCollection2[gloSat20Id_Test2].MultipathEnabled = true;
            satelliteCollection2[gloSat20Id_Test2].MultipathPower = -143.7.dBm();
            satelliteCollection2[gloSat20Id_Test2].MultipathTimeShift = 0.5;
            satelliteCollection2[gloSat20Id_Test2].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            //Add Scenario to GNSS Container
            container.LbsSettings.GnssSettings.InsertTestScenario(1, scenario4B);

            // Index 1 is scenario4B, inserted second, so the second scenario drives the run.
            container.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Reads back the active scenario, scenario4B, whose nominal start time sets the
            // measurement timing below.
            var specific = container.LbsSettings.GnssSettings.GetActiveScenario();

            // Enable the handling of Test procedures, by setting to TRUE
            container.LbsSettings.GnssSettings.TestEnable = true;
            // The test type is set to the test procedure right after enabling test handling.
            container.LbsSettings.GnssSettings.TestType = GnssTestType.TestProcedure;

            // The scenario date and time follow the active scenario's nominal start.
            container.LbsSettings.MeasurementSettings.ScenarioDateTime = specific.NominalStartTime;
            // Time of day is the GPS time of week modulo 86400 s, one day. For example, a time of
            // week of 100000 s gives 13600 s (3 h 46 min 40 s).
            container.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(specific.NominalStartTime.GpsTimeOfWeek % 86400);
            container.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location is taken from scenario 0 (scenario4A), while the timing above
            // comes from the active scenario 1.
            container.LbsSettings.ReferenceLocation = container.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // The time-of-day offset may be at most 1.8 s, and time-of-day jumps use 120 s.
            container.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromSeconds(1.8);
            container.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            container.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // A 20 s response time is requested, while the limit container below allows 20.3 s.
            container.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            container.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.CellularAndUserEquipment;
            container.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.Once;
            container.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            container.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Altitudes are bounded to 0–500 m, and the random location may lie up to 3000 m from
            // the reference position.
            container.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            container.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            container.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();


            // Um ein bestimmtes Testszenario auswählen zu können
            // MUSS NUN ein TestCaseType ausgewählt werden!
            // Beispiel: 
            container.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Ts37_571_1_5_5;


            //Container mit Limits
            container.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),

                HorizontalAccuracy = Length.FromMeters(101.3),

                MinimumNumberOfResiduals = 0,

                MaximumResidual = null,
                MinimumResidual = null,

                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    //67% limit
                    new SigmaXitem(XSigma.Sigma68,50,67),
                    //95% limit
                    new SigmaXitem(XSigma.Sigma68,100,95),
                },

                NumberOfIterations = 0
            };


            // Runs last so the default-container step sees all the LBS settings made above.
            LbsContainerGnssSupport.InitializeDefaultContianer(container.LbsSettings);
        }
    }
}
