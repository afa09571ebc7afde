/*
 * Sets up one LBS GNSS signaling test case on an EN-DC pair made of one LTE cell and one FR1 NR
 * cell, with LPP messages sent over the control plane. The constructor fills the test metadata.
 * ConfigureTestplanEditor limits what the test plan editor offers: bandwidths, bands,
 * environmental conditions, positioning methods and protocol, with extra R&D options added only
 * when R&D availability is reported. InitializeSettings fills this.Settings in order: cells,
 * network, one sub-test, and LBS options. It then adds two editable GNSS scenarios, each with a
 * fixed set of GPS and GLONASS satellites, some of them with multipath, and ends with the pass
 * limits.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Nr;
using Semver;
using System;
using System.Linq;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>
    /// Overrides Metadata, ConfigureTestplanEditor and InitializeSettings of
    /// LbsGnssSignalingTestcaseBase and keeps no other state.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC112_Ts37_571_13_5_5 : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// The test case version comes from GitVersionInformation.SemVer, parsed with
        /// SemVersionStyles.Strict. A version string that is not strict SemVer makes the
        /// constructor throw.
        /// </summary>
        public LbsSignalingTestcase_KC112_Ts37_571_13_5_5()
        {
            // The same GUID is both the TestcaseId and the key passed to
            // ReleaseDefinition.IsInRelease. Changing it changes the identity and the visibility
            // together.
            Guid guid = new Guid(@"7B1EDA2E-4C2A-43AC-AFD2-FB7F768A9209");
            this.Metadata = new TestMetadata()
            {
                TestcaseNumber = @"13.5-5",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = @"A-GPS & A-GLO Multi Path EN-DC Fr1 CPlane",
                TestcaseId = guid,
                RadioAccessTechnologies = @"Lte,Nr",
                RsProductInformation = Products.KC112, 
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(guid),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40d), TimeSpan.FromMinutes(5d)),
                IsVisibleWhenLicenseMissing = true 
            };
        }
                
        /// <inheritdoc />
        
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc/>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast before any cell or loop setup is applied to the configurator.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }
                        
            // Two cells are requested, and SetupEnDc then splits them into one LTE cell and one NR
            // cell. The calls below address them as LTE cell 0 and NR cell 1.
            var cells = configurator.SetupCellScenario(numberOfCells: 2); 
            var carrierAgg = cells.SetupEnDc(numberOfLteCells: 1, numberOfNrCells: 1);

                                 
            carrierAgg.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());  

            // The band filter keeps only values in NrBandExtensions.EnumValuesFr1 and also drops
            // NrBand.None, so the NR cell cannot be set to an FR2 band or to no band.
            carrierAgg.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);
                                         
            // R&D options are added only when GetRnDAvailabilityForTestCase returns true. The same
            // cell indexes 0 and 1 are set up again to reach their Rnd settings, which enable all
            // bandwidths and low, mid and high channel types.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                carrierAgg.SetupLteCell(0).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();

                carrierAgg.SetupNrCell(1).Rnd
                        .EnableAllBandwidths()
                        .SetChannelTypeLowMidHigh()
                        .Nop();
            }

            // The environmental-condition loop offers only Ln, Nn, Ll and Lh, and its Rnd chain
            // ends in All().
            configurator.EnumLoop<EnvironmentalCondition>()
                    .Filter(x => x == EnvironmentalCondition.Ln ||
                            x == EnvironmentalCondition.Nn ||
                            x == EnvironmentalCondition.Ll ||
                            x == EnvironmentalCondition.Lh)
                    .Rnd.All();

            configurator.EnumLoop<GnssPositioningMethod>()
                    .Filter(x =>   x == GnssPositioningMethod.Ue_Assisted ||
                    x == GnssPositioningMethod.Ue_Based)
                    .Rnd.All();
                                    
            // This loop differs from the two above. The Lpp-only filter is applied both before and
            // after Rnd, so neither chain ends in All().
            configurator.EnumLoop<SignalingProtocolType>()
                    .Filter(x => x == SignalingProtocolType.Lpp).Rnd
                    .Filter(x =>  x == SignalingProtocolType.Lpp);
        }


        /// <summary>
        /// Initialize all LBS settings and ensure all parameters are set to a valid value.
        /// </summary>
        protected override void InitializeSettings()
        {
            // A local alias for this.Settings. Every assignment below changes that same object.
            var lbsTestcaseSettings = this.Settings;

            // LTE comes first and NR second, the same order as cells 0 and 1 in
            // ConfigureTestplanEditor. Each entry must also be a TimeStepCellSettings at runtime.
            // If one is not, the Cast in the sub-test below throws InvalidCastException.
            lbsTestcaseSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    // Both cells use physical cell ID 0, SISO antennas in both directions, no
                    // noise and -85 dBm downlink power.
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
                }
            };

            // Option3 is the 3GPP architecture where NR is added to an LTE anchor, which matches
            // the EN-DC cell pair set up in ConfigureTestplanEditor.
            lbsTestcaseSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false
            };

            // There is one sub-test with one 60-second time step. Its Cells come from
            // CellSettings, so this assignment must stay after the cell array is built.
            lbsTestcaseSettings.SubTests = new SubTestContainer[1] {
                new SubTestContainer() {
                    TimeSteps = new[] {
                        new TimeStepSettings () {
                        Timeout = TimeSpan.FromSeconds(60),
                        Cells = lbsTestcaseSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray()
                        }                        
                    } } };

            // The 0/0/0 reference location here is only a starting value. It is replaced further
            // down with the default reference position of scenario 0.
            lbsTestcaseSettings.LbsSettings = new LbsSettingsContainer()
            {
                ReferenceLocation = new LocationSpherical(0d, 0d, new Length(0d)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Signed
            };

            // Edits go to the object returned by CreateWriteableCopy, cast to IGnssTestScenario.
            // The cast throws InvalidCastException if that object does not implement the
            // interface.
            var scenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();

            var satCol = scenario.SatellitesCollection;

            // All satellites are deactivated first, so the calls below decide the satellite set of
            // scenario 1: GPS 20, 28 and 32, and GLONASS 5, 10 and 20.
            satCol.DeactivateAllSatellites();

            var gpsSat20 = new SpaceVehicleId(GnssStandard.Gps, 20);

            // GPS satellites are set to -128.5 and GLONASS satellites to -131. Satellites without
            // multipath get only a power setting and IsSimulated.
            satCol.SetSatellitePower(gpsSat20, new PowerLog(-128.5));
            satCol[gpsSat20].IsSimulated = true;

            var gpsSat28 = new SpaceVehicleId(GnssStandard.Gps, 28);

            satCol.SetSatellitePower(gpsSat28, new PowerLog(-128.5));
            satCol[gpsSat28].IsSimulated = true;
            // The multipath echo for GPS 28 is set to -134.7. That is 6.2 below the -128.5 direct
            // signal (-128.5 - -134.7 = 6.2). GPS 32 uses the same four values.
            satCol[gpsSat28].MultipathEnabled = true;
            satCol[gpsSat28].MultipathPower = new PowerLog(-134.7);
            satCol[gpsSat28].MultipathTimeShift = 0.5;
            satCol[gpsSat28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSat32 = new SpaceVehicleId(GnssStandard.Gps, 32);

            satCol.SetSatellitePower(gpsSat32, new PowerLog(-128.5));
            satCol[gpsSat32].IsSimulated = true;
            satCol[gpsSat32].MultipathEnabled = true;
            satCol[gpsSat32].MultipathPower = new PowerLog(-134.7);
            satCol[gpsSat32].MultipathTimeShift = 0.5;
            satCol[gpsSat32].MultipathDopplerShift = Frequency.FromHertz(-0.1);


            var gloSat05 = new SpaceVehicleId(GnssStandard.Glonass, 5);

            satCol.SetSatellitePower(gloSat05, new PowerLog(-131));
            satCol[gloSat05].IsSimulated = true;

            var gloSat10 = new SpaceVehicleId(GnssStandard.Glonass, 10);

            satCol.SetSatellitePower(gloSat10, new PowerLog(-131));
            satCol[gloSat10].IsSimulated = true;
            // The GLONASS echoes use -143.7 against -131 direct, a gap of 12.7. Time shift 0.5 and
            // Doppler -0.1 Hz are the same as for the GPS echoes.
            satCol[gloSat10].MultipathEnabled = true;
            satCol[gloSat10].MultipathPower = new PowerLog(-143.7);
            satCol[gloSat10].MultipathTimeShift = 0.5;
            satCol[gloSat10].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gloSat20 = new SpaceVehicleId(GnssStandard.Glonass, 20);

            satCol.SetSatellitePower(gloSat20, new PowerLog(-131));
            satCol[gloSat20].IsSimulated = true;
            satCol[gloSat20].MultipathEnabled = true;
            satCol[gloSat20].MultipathPower = new PowerLog(-143.7);
            satCol[gloSat20].MultipathTimeShift = 0.5;
            satCol[gloSat20].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            
            // Scenario 1 goes into slot 0.
            lbsTestcaseSettings.LbsSettings.GnssSettings.InsertTestScenario(0, scenario);

            // Scenario 2 follows the same pattern with other satellites. GPS 1 and GLONASS 8 have
            // no multipath. GPS 8 and 26 and GLONASS 10 and 20 have multipath, with the same
            // powers and shifts as in scenario 1.
            var scenario2 = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();

            var satCol2 = scenario2.SatellitesCollection;

            satCol2.DeactivateAllSatellites();

            var gpsSat01 = new SpaceVehicleId(GnssStandard.Gps, 1);

            satCol2.SetSatellitePower(gpsSat01, new PowerLog(-128.5));
            satCol2[gpsSat01].IsSimulated = true;

            var gpsSat08 = new SpaceVehicleId(GnssStandard.Gps, 8);

            satCol2.SetSatellitePower(gpsSat08, new PowerLog(-128.5));
            satCol2[gpsSat08].IsSimulated = true;
            satCol2[gpsSat08].MultipathEnabled = true;
            satCol2[gpsSat08].MultipathPower = new PowerLog(-134.7);
            satCol2[gpsSat08].MultipathTimeShift = 0.5;
            satCol2[gpsSat08].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gpsSat26 = new SpaceVehicleId(GnssStandard.Gps, 26);

            satCol2.SetSatellitePower(gpsSat26, new PowerLog(-128.5));
            satCol2[gpsSat26].IsSimulated = true;
            satCol2[gpsSat26].MultipathEnabled = true;
            satCol2[gpsSat26].MultipathPower = new PowerLog(-134.7);
            satCol2[gpsSat26].MultipathTimeShift = 0.5;
            satCol2[gpsSat26].MultipathDopplerShift = Frequency.FromHertz(-0.1);
            

            var gloSat08 = new SpaceVehicleId(GnssStandard.Glonass, 8);

            satCol2.SetSatellitePower(gloSat08, new PowerLog(-131));
            satCol2[gloSat08].IsSimulated = true;

            // This is the same satellite ID as gloSat10, under a separate name. It indexes
            // satCol2, so scenario 1 is not touched.
            var gloSat10Scenario2 = new SpaceVehicleId(GnssStandard.Glonass, 10);

            satCol2.SetSatellitePower(gloSat10Scenario2, new PowerLog(-131));
            satCol2[gloSat10Scenario2].IsSimulated = true;
            satCol2[gloSat10Scenario2].MultipathEnabled = true;
            satCol2[gloSat10Scenario2].MultipathPower = new PowerLog(-143.7);
            satCol2[gloSat10Scenario2].MultipathTimeShift = 0.5;
            satCol2[gloSat10Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            var gloSat20Scenario2 = new SpaceVehicleId(GnssStandard.Glonass, 20);

            satCol2.SetSatellitePower(gloSat20Scenario2, new PowerLog(-131));
            satCol2[gloSat20Scenario2].IsSimulated = true;
            satCol2[gloSat20Scenario2].MultipathEnabled = true;
            satCol2[gloSat20Scenario2].MultipathPower = new PowerLog(-143.7);
            satCol2[gloSat20Scenario2].MultipathTimeShift = 0.5;
            satCol2[gloSat20Scenario2].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            // Scenario 2 goes into slot 1 and is then made the active scenario.
            lbsTestcaseSettings.LbsSettings.GnssSettings.InsertTestScenario(1, scenario2);
            lbsTestcaseSettings.LbsSettings.GnssSettings.ActiveScenario = 1;

            // This is read after ActiveScenario is set to 1, so the start time and time of day
            // below follow that selection.
            var activeScenario = lbsTestcaseSettings.LbsSettings.GnssSettings.GetActiveScenario();

            lbsTestcaseSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsTestcaseSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Scenario;
                        
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // The time of week in seconds is reduced modulo 86400 seconds per day to get the time
            // within the current day. For example, 200000 s gives 200000 - 172800 = 27200 s, which
            // is 07:33:20.
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            // The reference location is taken from slot 0, not from the active slot 1. It replaces
            // the placeholder set in the container initializer.
            lbsTestcaseSettings.LbsSettings.ReferenceLocation = lbsTestcaseSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The 20-second response time requested here sits 0.3 s below the 20.3-second
            // ResponseTimeLimit in the limits container.
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Satellite;
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.FirstPositioningEvent;
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsTestcaseSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;      
            
            // The altitude range is 0 to 500 m, and the random position may be up to 3000 m from
            // the reference position.
            lbsTestcaseSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters(); 
            lbsTestcaseSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters(); 
            lbsTestcaseSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();          
            lbsTestcaseSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Subclause7Subtest5_1;

            // Pass limits are 20.3 s response time and 101.3 m horizontal accuracy. The minimum
            // residual count is 0, both residual bounds are null, and NumberOfIterations is 0.
            lbsTestcaseSettings.LbsbsLimitsSettings = new LbsLimitsContainer()
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.X1Sigma, 50, 67),
                    new SigmaXitem(XSigma.X1Sigma, 100, 95),
                },
                NumberOfIterations = 0
            };

            // Runs last, after every field of LbsSettings above has been set, and receives that
            // same container.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsTestcaseSettings.LbsSettings);
        }
    }
}
