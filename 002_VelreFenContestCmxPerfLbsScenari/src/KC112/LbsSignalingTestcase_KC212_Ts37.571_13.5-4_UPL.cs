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

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    /// <summary>Testcasedescrioption: A-GPS &amp; Modernized Gps Multi Path EN-DC Fr2 UPlane</summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_5_4_UPL: LbsGnssSignalingTestcaseBase
    {
        /// <inheritdoc />
        public LbsSignalingTestcase_KC212_Ts37_571_13_5_4_UPL()
        {
            var id = new Guid("0F873C07-2266-443C-AC64-181E5B6FC22E");
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.5-4_UPL",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & Modernized Gps Multi Path EN-DC Fr2 UPlane",
                TestcaseId = id,
                RadioAccessTechnologies = "Lte,Nr",
                RsProductInformation = Products.KC212,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            var cellSetup = configurator.SetupCellScenario(2);

            var enDc = cellSetup.SetupEnDc(1, 1);

            _ = enDc.SetupLteCell(0)
                .SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            _ = enDc.SetupNrCell(1)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) && x != NrBand.None);

            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                _ = enDc.SetupLteCell(0).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();

                _ = enDc.SetupNrCell(1).Rnd.EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

            _ = configurator
               .EnumLoop<EnvironmentalCondition>()
               .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
               .Rnd.All();

            _ = configurator
                .EnumLoop<GnssPositioningMethod>()
                .Filter(x => x == GnssPositioningMethod.MsBased || x == GnssPositioningMethod.MsAssisted)
                .Rnd.All();

            _ = configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.NrppLpp)
            .Rnd
            .Filter(x => x == SignalingProtocolType.Lpp || x == SignalingProtocolType.NrppLpp);
        }

        /// <inheritdoc />
        protected override void InitializeSettings()
        {
            var lbsSettings = this.Settings;

            lbsSettings.CellSettings = new ICellSettingsCommon[]
            {
                new LteCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
                new NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm(),
                },
            };

            lbsSettings.NetworkSettings = new NetworkSettingsContainer()
            {
                DeploymentOption = NetworkArchitectureDeployment.Option3,
                EpsFallBack = false,
            };

            lbsSettings.SubTests = new SubTestContainer[]
            {
                new SubTestContainer
                {
                    TimeSteps = new[]
                    {
                        new TimeStepSettings
                        {
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            lbsSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                SignalingTransport = SignalingTransportMethod.UserPlane,
                AngleFormat = PositionAngleFormat.Degree,
            };

            // ### GNSS Scenario
            var gnssScenario = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest4.CreateWriteableCopy();

            var satellites = gnssScenario.SatellitesCollection;
            satellites.DeactivateAllSatellites();

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  1   virtual Power: -128,5  
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId01 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellites.SetSatellitePower(spaceVehicleId01, new PowerLog(-128.5));
            satellites[spaceVehicleId01].IsSimulated = true;

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  11   virtual Power: -128,5  
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId11 = new SpaceVehicleId(GnssStandard.Gps, 11, -1);
            satellites.SetSatellitePower(spaceVehicleId11, new PowerLog(-128.5));
            satellites[spaceVehicleId11].IsSimulated = true;

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  17   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId17 = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellites.SetSatellitePower(spaceVehicleId17, new PowerLog(-128.5));
            satellites[spaceVehicleId17].IsSimulated = true;
            satellites[spaceVehicleId17].MultipathEnabled = true;
            satellites[spaceVehicleId17].MultipathPower = new PowerLog(-134.7);
            satellites[spaceVehicleId17].MultipathTimeShift = 0.5;
            satellites[spaceVehicleId17].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  19   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId19 = new SpaceVehicleId(GnssStandard.Gps, 19, -1);
            satellites.SetSatellitePower(spaceVehicleId19, new PowerLog(-128.5));
            satellites[spaceVehicleId19].IsSimulated = true;
            satellites[spaceVehicleId19].MultipathEnabled = true;
            satellites[spaceVehicleId19].MultipathPower = new PowerLog(-134.7);
            satellites[spaceVehicleId19].MultipathTimeShift = 0.5;
            satellites[spaceVehicleId19].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  23   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId23 = new SpaceVehicleId(GnssStandard.Gps, 23, -1);
            satellites.SetSatellitePower(spaceVehicleId23, new PowerLog(-128.5));
            satellites[spaceVehicleId23].IsSimulated = true;
            satellites[spaceVehicleId23].MultipathEnabled = true;
            satellites[spaceVehicleId23].MultipathPower = new PowerLog(-134.7);
            satellites[spaceVehicleId23].MultipathTimeShift = 0.5;
            satellites[spaceVehicleId23].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  28   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId28 = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellites.SetSatellitePower(spaceVehicleId28, new PowerLog(-128.5));
            satellites[spaceVehicleId28].IsSimulated = true;
            satellites[spaceVehicleId28].MultipathEnabled = true;
            satellites[spaceVehicleId28].MultipathPower = new PowerLog(-134.7);
            satellites[spaceVehicleId28].MultipathTimeShift = 0.5;
            satellites[spaceVehicleId28].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(0, gnssScenario);
            /* ### GNSS Scenario -- END */

            // ### A-GPS Scenario
            var gnssScenarioAssistanceBit = (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest4.CreateWriteableCopy();

            var satellitesAssistanceBit = gnssScenarioAssistanceBit.SatellitesCollection;
            satellitesAssistanceBit.DeactivateAllSatellites();

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  1   virtual Power: -128,5  
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId001 = new SpaceVehicleId(GnssStandard.Gps, 1, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId001, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId001].IsSimulated = true;

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  7   virtual Power: -128,5  
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId07 = new SpaceVehicleId(GnssStandard.Gps, 7, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId07, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId07].IsSimulated = true;

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  8   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId08 = new SpaceVehicleId(GnssStandard.Gps, 8, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId08, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId08].IsSimulated = true;
            satellitesAssistanceBit[spaceVehicleId08].MultipathEnabled = true;
            satellitesAssistanceBit[spaceVehicleId08].MultipathPower = new PowerLog(-134.7);
            satellitesAssistanceBit[spaceVehicleId08].MultipathTimeShift = 0.5;
            satellitesAssistanceBit[spaceVehicleId08].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  17   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId17A = new SpaceVehicleId(GnssStandard.Gps, 17, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId17A, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId17A].IsSimulated = true;
            satellitesAssistanceBit[spaceVehicleId17A].MultipathEnabled = true;
            satellitesAssistanceBit[spaceVehicleId17A].MultipathPower = new PowerLog(-134.7);
            satellitesAssistanceBit[spaceVehicleId17A].MultipathTimeShift = 0.5;
            satellitesAssistanceBit[spaceVehicleId17A].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  27   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId27 = new SpaceVehicleId(GnssStandard.Gps, 27, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId27, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId27].IsSimulated = true;
            satellitesAssistanceBit[spaceVehicleId27].MultipathEnabled = true;
            satellitesAssistanceBit[spaceVehicleId27].MultipathPower = new PowerLog(-134.7);
            satellitesAssistanceBit[spaceVehicleId27].MultipathTimeShift = 0.5;
            satellitesAssistanceBit[spaceVehicleId27].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            /*
            #     -------------------------------------------------------------------------------------------------------
            #     SV  28   virtual Power: -128,5  with Multipath
            #     -------------------------------------------------------------------------------------------------------*/
            var spaceVehicleId28A = new SpaceVehicleId(GnssStandard.Gps, 28, -1);
            satellitesAssistanceBit.SetSatellitePower(spaceVehicleId28A, new PowerLog(-128.5));
            satellitesAssistanceBit[spaceVehicleId28A].IsSimulated = true;
            satellitesAssistanceBit[spaceVehicleId28A].MultipathEnabled = true;
            satellitesAssistanceBit[spaceVehicleId28A].MultipathPower = new PowerLog(-134.7);
            satellitesAssistanceBit[spaceVehicleId28A].MultipathTimeShift = 0.5;
            satellitesAssistanceBit[spaceVehicleId28A].MultipathDopplerShift = Frequency.FromHertz(-0.1);

            lbsSettings.LbsSettings.GnssSettings.InsertTestScenario(1, gnssScenarioAssistanceBit);

            lbsSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = lbsSettings.LbsSettings.GnssSettings.GetActiveScenario(); //Scenario 2

            lbsSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Conformance;

            lbsSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            lbsSettings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
            lbsSettings.LbsSettings.ReferenceLocation = lbsSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            lbsSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800.0);
            lbsSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);

            lbsSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            lbsSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.AccessNode;

            lbsSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryRequestForAssistanceData;

            lbsSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;

            lbsSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            lbsSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            lbsSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.B54_1_36_to_7_4B;

            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L1");
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList.Add("L5");
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinkDict.Add(GnssStandard.Gps, lbsSettings.LbsSettings.GnssSettings.MultiFrequencyLinksList);
            lbsSettings.LbsSettings.GnssSettings.IsMultiFrequency = true;
            lbsSettings.LbsSettings.GnssSettings.MultiFrequencyPowerOffset = Convert.ToDouble(3.5);
            /* ### A-GPS Scenario -- END */

            // ### A-GPS & Modernized Gps Scenario
            lbsSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem> { new SigmaXitem(XSigma.Max, 50, 67), new SigmaXitem(XSigma.Max, 100, 95) },
                NumberOfIterations = 0,
            };

            LbsContainerGnssSupport.InitializeDefaultContianer(lbsSettings.LbsSettings);
        }
    }
}
