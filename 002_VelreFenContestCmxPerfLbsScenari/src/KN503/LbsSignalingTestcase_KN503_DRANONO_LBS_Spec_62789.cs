/*
 * Defines one positioning test case for a two-cell setup: an NR cell on band N71 and an LTE cell
 * on band 4, with EPS fallback, LPP over the user plane, and a simulated GPS sky. The constructor
 * fills the test metadata. ConfigureTestplanEditor limits what the test plan editor offers: bands,
 * bandwidths and the condition, positioning and protocol loops. InitializeSettings builds the
 * settings object in order: cells, network, one subtest, LBS settings, a copied GNSS scenario with
 * eight GPS satellites, measurement values and pass limits. It then hands the LBS settings to a
 * shared default initializer.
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
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Semver;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN503
{
    /// <summary>
    /// Sealed test case whose behaviour comes entirely from the metadata, editor configuration and
    /// settings it supplies to LbsGnssSignalingTestcaseBase.
    /// </summary>
    public sealed class LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62789 : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KN503_DRANONO_LBS_Spec_62789()
        {
            // The same GUID is both the test case identity and the key ReleaseDefinition uses to
            // decide visibility, so changing it changes both.
            var testcaseId = new Guid("3E975574-D7B7-4DC6-AE78-0B0100ADAB2B");

            Metadata = new TestMetadata
            {
                 TestcaseNumber          = "62789",
                 TestcaseVersion         = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription     = "AGPS_EPSFB_MSB_LPP_UP (N71 - B4)",
                TestcaseId              = testcaseId,
                RadioAccessTechnologies = "Nr,Lte",
                RsProductInformation = Products.KN503,
                SpecificationData = VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification.Specifications.DRANONO_LBS_Spec_1,
                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(24), TimeSpan.FromMinutes(3)),
                 IsVisibleWhenLicenseMissing = false
             };
         }

        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator is null)
            {
                throw new ArgumentNullException(paramName: nameof(configurator), message: $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // Two cells are set up. Index 0 is configured as NR and index 1 as LTE, matching the
            // order of CellSettings built in InitializeSettings.
            var scenario = configurator.SetupCellScenario(2);

            // Bandwidths per band come from the NR provider, and the band filter leaves only N71
            // selectable.
            scenario.SetupNrCell(0).SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => x == NrBand.N71);
            scenario.SetupLteCell(1).SetBandwidthPerBand(new LteBandwidthPerCellProvider())
                .FilterBands(x => x == LteBand.Fdd4);
            // When R&D products are available, both cells also allow every bandwidth and low, mid
            // and high channels. They stay restricted to the same two bands.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .FilterBands(x => x == NrBand.N71);
                scenario.SetupLteCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh()
                .FilterBands(x => x == LteBand.Fdd4);
            }

            // Condition 
            configurator.EnumLoop<EnvironmentalCondition>().Filter(x => x == EnvironmentalCondition.Nn).Rnd.All();
            // Method of positioning
            configurator.EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.UeBased).Rnd.All();
            // Method of transport
            configurator.EnumLoop<SignalingProtocolType>()
                .Filter(x => x == SignalingProtocolType.Lpp)
                .Rnd.Filter(x => x == SignalingProtocolType.Lpp);
        }

        /// <summary>
        /// Writes every value into the base class's Settings object. Later steps read values set
        /// earlier, such as the cell array and the active GNSS scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            var testPackageSettings = this.Settings;
            // The NR entry comes first and the LTE entry second, lining up with cell indices 0 and
            // 1 in the editor setup. Both cells use SISO at -85 dBm without noise.
            testPackageSettings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };
            // Option2 deployment with EpsFallBack set is what makes the LTE cell take part
            // alongside the NR cell.
            testPackageSettings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                 EpsFallBack = true
             };
             // A single subtest holding a single time step, limited to 60 seconds.
             testPackageSettings.SubTests = new SubTestContainer[]
             {
                  new SubTestContainer()
                 {
                     TimeSteps = new[]
                     {
                         new TimeStepSettings()
                         {
                              // Enumerable.Cast reuses the same cell settings objects as the time
                              // step's cells. It throws InvalidCastException if either entry is
                              // not a TimeStepCellSettings.
                              Timeout = TimeSpan.FromSeconds(60),
                              Cells = testPackageSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                          },
                     },
                 },
             };
             testPackageSettings.LbsSettings =
                new LbsSettingsContainer()
                 {
                    ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                    SignalingTransport = SignalingTransportMethod.UserPlane,
                     AngleFormat = PositionAngleFormat.Degree,
                 };

            // A writeable copy is taken so the satellite changes below do not alter the shared
            // predefined scenario.
            IGnssTestScenario testScenario = (IGnssTestScenario)((IReadOnly)GnssTestScenario
                .EutraPerformanceTestScenario1ForSubclause7Subtest1).CreateWriteableCopy();
            SatelliteCollection satCollection = testScenario.SatellitesCollection;
            // Every satellite is switched off first, so only the eight GPS vehicles enabled below
            // (PRN 1, 4, 11, 17, 19, 20, 23 and 28) are active.
            satCollection.DeactivateAllSatellites();

            var spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 1);
            // Each block reuses spaceVehicle: it sets one vehicle to -130 power and then marks it
            // simulated.
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 4);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 11);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 17);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 19);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 20);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 23);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;

            spaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 28);
            satCollection.SetSatellitePower(spaceVehicle, new PowerLog(-130));
            satCollection[spaceVehicle].IsSimulated = true;
            // The edited scenario is inserted at index 0 of the GNSS scenario list.
            testPackageSettings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);
            testPackageSettings.Common.UseEmergencyCall = true;
            testPackageSettings.Common.IsEmergencyCallMandatory = true;
            // ActiveScenario is set before GetActiveScenario is called, so gnss reflects this
            // choice. The start date and time of day below are derived from it.
            testPackageSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnss = testPackageSettings.LbsSettings.GnssSettings.GetActiveScenario();
            testPackageSettings.LbsSettings.GnssSettings.TestEnable = true;
            testPackageSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;
            testPackageSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnss.NominalStartTime;
            // GpsTimeOfWeek is treated as seconds, and the modulo keeps only the seconds into the
            // current day. For example, 176400 % 86400 = 3600 gives a time of day of 01:00:00.
            testPackageSettings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(gnss.NominalStartTime.GpsTimeOfWeek % 86400);
            testPackageSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            testPackageSettings.LbsSettings.ReferenceLocation = testPackageSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day offset may be at most 1.8 seconds, and the time jump is 120 seconds.
            testPackageSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            testPackageSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            testPackageSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 10;
            testPackageSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            testPackageSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.SatelliteTime;
            testPackageSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.AtEnd;
            testPackageSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            testPackageSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Heights are limited to 0 to 500 m above sea level. A random location may lie up to
            // 3000 m from the reference position.
            testPackageSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            testPackageSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();
            testPackageSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            testPackageSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Verification_BasicFunctionalityTest_LEOP;
            // Pass limits apply over 30 iterations. No residual bounds are given, and no minimum
            // residual count is required.
            testPackageSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
             {
                   ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                  HorizontalAccuracy = Length.FromMeters(31.3),
                   MinimumNumberOfResiduals = 0,
                  MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.SigmaNumber, 50, 67),
                    new SigmaXitem(XSigma.SigmaNumber, 100, 95),
                },
                NumberOfIterations = 30,
            };

            // Called last, on the fully populated LBS settings, so the default initialization sees
            // every value assigned above.
            LbsContainerGnssSupport.InitializeDefaultContianer(testPackageSettings.LbsSettings);
        }
    }
}
