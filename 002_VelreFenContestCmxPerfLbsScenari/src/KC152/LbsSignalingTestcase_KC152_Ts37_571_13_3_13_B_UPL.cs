/*
 * Defines an NR FR1 standalone GNSS positioning signaling test case for the KC152 product, with
 * user-plane signaling transport. The constructor fills the test metadata. ConfigureTestplanEditor
 * limits what the test plan editor offers: the bands and bandwidths of the single NR cell, the
 * environmental conditions, the positioning methods and the signaling protocols.
 * InitializeSettings builds the default Settings object in dependency order: cell, network,
 * sub-test timing, two GNSS satellite scenarios with the second made active, measurement timing
 * derived from that active scenario, and accuracy and response-time limits. It ends by handing the
 * LBS container to a shared default initializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.Specification;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// Sealed GNSS signaling test case that supplies its own metadata, editor configuration and
    /// settings to LbsGnssSignalingTestcaseBase through overrides.
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_3_13_B_UPL : LbsGnssSignalingTestcaseBase
    {
        public LbsSignalingTestcase_KC152_Ts37_571_13_3_13_B_UPL()
        {
            // The same GUID is both the TestcaseId and the key for the release visibility lookup,
            // so changing it changes both the identity and whether the test case is shown.
            var id = new Guid("5907109B-8E5B-47B5-8C75-8626A0BD4C30");

            // TestcaseVersion is parsed with the strict SemVer style, so a build version string
            // that does not conform makes the constructor throw.
            Metadata = new TestMetadata
                       {
                           TestcaseNumber = "13.3-13_B_UPL",
                           TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                           TestcaseDescription = "A-GPS & A-GAL & A-BDS Nominal Accuracy SA FR1 Uplane",
                           TestcaseId = id,
                           RadioAccessTechnologies = "Nr",
                           RsProductInformation = Products.KC152,
                           SpecificationData = Specifications.Ts37_571_1,
                           IsVisible = ReleaseDefinition.IsInRelease(id),
                           RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                           IsVisibleWhenLicenseMissing = true
                       };
        }

        /// <summary>
        /// Settable override, so the metadata assigned in the constructor can later be replaced as
        /// a whole.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Fails fast with a named message instead of a NullReferenceException on the first
            // configurator call below.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            //Setup the cell parameters that are shared among all testpackages in the test case
            var cellScenario = configurator.SetupCellScenario(1);

            // Cell 0 of the one-cell scenario offers only FR1 bands; the explicit NrBand.None
            // check keeps the placeholder out even if the FR1 value list contains it.
            cellScenario.SetupNrCell(0)
                        .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                        .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // When R&D availability is reported, the same cell additionally exposes every
            // bandwidth and the low, mid and high channel choices.
            if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Only the four conditions Nn, Ll, Ln and Lh can be looped; the Rnd branch then takes
            // all of these four.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x.IsOneOf(EnvironmentalCondition.Nn, EnvironmentalCondition.Ll, EnvironmentalCondition.Ln, EnvironmentalCondition.Lh)).Rnd.All();

            // Offers UE-based GPS-only and UE-based GPS plus Galileo plus BeiDou positioning,
            // matching the three constellations configured in InitializeSettings.
            configurator.EnumLoop<GnssPositioningMethod>().Filter(x => x.IsOneOf(GnssPositioningMethod.GnssOnlyUeBasedGPS, GnssPositioningMethod.GnssOnlyUeBasedGPSGalileoBeiDou))
                        .Rnd.All();

            // The Rnd filter repeats the main filter, so the R&D selection holds the same two
            // protocols, LTE RRC and NR RRC.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => x.IsOneOf(SignalingProtocolType.AGPSLTERRC, SignalingProtocolType.AGPSNRRRC))
                        .Rnd.Filter(x => x.IsOneOf(SignalingProtocolType.AGPSLTERRC, SignalingProtocolType.AGPSNRRRC));
        }

        protected override void InitializeSettings()
        {
            // Local alias; every assignment below mutates the same Settings instance.
            var settings = Settings;

            // Setup cell settings
            settings.CellSettings = new ICellSettingsCommon[]
                                    {
                                        new NrCellSettings
                                        {
                                            // Parameters configured from test case (see ConfigureTestplanEditor)
                                            PhysicalCellId = 0,
                                            DownlinkAntennaSystem = AntennaSystem.Siso,
                                            UplinkAntennaSystem = AntennaSystem.Siso,
                                            // Hardcoded parameters
                                            NoiseEnabled = false,
                                            DownlinkPower = -DoubleExtensions.dBm(85),
                                        },
                                    };

            // Setup network settings
            settings.NetworkSettings = new NetworkSettingsContainer
                                       {
                                           DeploymentOption = NetworkArchitectureDeployment.Option2,
                                           EpsFallBack = false
                                       };

            // Setup test scenario settings
            settings.SubTests = new[]
                                {
                                    new SubTestContainer
                                    {
                                        // Must come after CellSettings is assigned. Cast throws
                                        // InvalidCastException during ToArray if a cell settings
                                        // object is not a TimeStepCellSettings, so a new cell
                                        // settings type must remain convertible.
                                        TimeSteps = new[]
                                                    {
                                                        new TimeStepSettings
                                                        {
                                                            // One time step per sub-test, bounded at 60 seconds.
                                                            Timeout = TimeSpan.FromSeconds(60),
                                                            Cells = settings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                                                        },
                                                    }
                                    },
                                };

            // Setup LBS settings
            settings.LbsSettings = new LbsSettingsContainer
                                   {
                                       // Hardcoded parameters
                                       ReferenceLocation = new LocationSpherical(new DoubleContest(0), new DoubleContest(0), new Length(0)),
                                       SignalingTransport = SignalingTransportMethod.UserPlane,
                                       AngleFormat = PositionAngleFormat.DecimalDegree,
                                   };

            // The first scenario's satellites are edited through the object returned here, which
            // is inserted at index 0 further down.
            var testScenario = GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest13.CreateWriteableCopy<IGnssTestScenario>();
            // After DeactivateAllSatellites, exactly the six vehicles set below are simulated: GPS
            // 20 and 32 at -128.5, Galileo 5 and 18 at -127, BeiDou 1 at -128 and BeiDou 7 at
            // -133.
            var satCollection = testScenario.SatellitesCollection;

            // Deactivate all satellites and independently define approrpriate configurations for each case
            satCollection.DeactivateAllSatellites();

            // Set active satellites
            var curSpaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 20);
            // Power is set before IsSimulated is enabled; the indexer lookup assumes the vehicle
            // exists in the collection.
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-128.5));
            satCollection[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 32);
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-128.5));
            satCollection[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Galileo, 5);
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-127));
            satCollection[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Galileo, 18);
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-127));
            satCollection[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Beidou, 1);
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-128));
            satCollection[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Beidou, 7);
            satCollection.SetSatellitePower(curSpaceVehicle, new PowerLog(-133));
            satCollection[curSpaceVehicle].IsSimulated = true;

            // Index 0 holds scenario 1. Its DefaultReferencePosition is read back later for
            // ReferenceLocation.
            settings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenario);

            // Second scenario for A-GPS, A-GAL and A-BDS
            var testScenario1 = GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest13.CreateWriteableCopy<IGnssTestScenario>();
            // The second scenario again keeps six vehicles: GPS 1 and 8 at -128.5, Galileo 26 and
            // 30 at -127, BeiDou 25 and 27 at -133.
            var satCollection1 = testScenario1.SatellitesCollection;

            satCollection1.DeactivateAllSatellites();

            // Set active satellites
            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 1);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-128.5));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Gps, 8);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-128.5));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Galileo, 26);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-127));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Galileo, 30);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-127));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Beidou, 25);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-133));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            curSpaceVehicle = new SpaceVehicleId(GnssStandard.Beidou, 27);
            satCollection1.SetSatellitePower(curSpaceVehicle, new PowerLog(-133));
            satCollection1[curSpaceVehicle].IsSimulated = true;

            // Insert scenario and activate it.
            settings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenario1);
            // Selects index 1, the second scenario. GetActiveScenario is called only after this
            // assignment so that it returns testScenario1.
            settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var activeScenario = settings.LbsSettings.GnssSettings.GetActiveScenario();

            // General test setup for GNSS
            settings.LbsSettings.GnssSettings.TestEnable = true;
            settings.LbsSettings.GnssSettings.TestType = GnssTestType.EutraTest;

            // General measurement settings
            settings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime;
            // Time of day is the GPS time of week folded into a single day. With a DaySeconds of
            // 86400 and a time of week of 100000 s, the result is 13600 s, which is 03:46:40.
            settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(activeScenario.NominalStartTime.GpsTimeOfWeek % GnssTime.DaySeconds);
            settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // Replaces the zero reference location set when LbsSettings was created. The position
            // comes from scenario index 0, although index 1 is active.
            settings.LbsSettings.ReferenceLocation = settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;

            // Timing tolerances for the time-of-day assistance: a 1.8 s maximum offset and a 120 s
            // time jump.
            settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            // The requested response time of 20 s sits just under the 20.3 s ResponseTimeLimit
            // checked in the limits container below.
            settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            settings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.Rtk;
            settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.After4hrsOrCoLdStart; // Only used for A-GNSS tests
            settings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            // Sigma evaluation is switched off, and the horizontal accuracy result is taken
            // against the HorizontalAccuracy limit of 16.3 m.
            settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // GNSS settings
            settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            // Randomized test positions are kept between 0 m and 500 m above sea level.
            settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            // Random positions may lie up to 3000 m from the reference position.
            settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();

            settings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Rel9;

            // Pass/fail limits: 20.3 s for response time, 16.3 m for horizontal accuracy, no
            // minimum residual count and no residual bounds.
            settings.LbsbsLimitsSettings = new LbsLimitsContainer
                                           {
                                               ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                               HorizontalAccuracy = 16.3.Meters(),
                                               MinimumNumberOfResiduals = 0,
                                               MaximumResidual = null,
                                               MinimumResidual = null,
                                               SigmaLimitsHorizontalAccuracy = new List<SigmaXitem>
                                                                               {
                                                                                   new SigmaXitem(XSigma.X50, 50, 67),
                                                                                   new SigmaXitem(XSigma.X50, 100, 95),
                                                                               },
                                               NumberOfIterations = 0
                                           };

            // Runs last on the fully populated LbsSettings, so any LBS value it reads must already
            // be assigned above this call.
            LbsContainerGnssSupport.InitializeDefaultContianer(settings.LbsSettings);
        }
    }
}
