/*
 * Builds one GNSS sensitivity test case for an NR cell: the constructor fills its metadata,
 * ConfigureTestplanEditor narrows which bands, conditions, positioning methods and protocols a
 * testplan may pick, and InitializeSettings fills the shared Settings object. InitializeSettings
 * works in a fixed order: network, one NR cell, one subtest whose time step reuses that cell, then
 * two satellite scenarios of GPS and BeiDou vehicles. The second scenario is made active, the
 * measurement timing is taken from it, the limits are set, and a final default-container call
 * receives the finished LBS settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.Nr;

#pragma warning disable CMXPARDEFAULT
// ReSharper disable once CheckNamespace
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    /// <summary>
    /// A-GPS and A-BDS sensitivity test case with coarse time assistance for SA FR1 on the control plane.
    /// </summary>
    // ReSharper disable once RedundantNameQualifier
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_2_1_10_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LbsSignalingTestcase_KC152_Ts37_571_13_2_1_10_B"/> class.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_2_1_10_B()
        {
            // The same id feeds both TestcaseId and the ReleaseDefinition lookup, so visibility is
            // decided by this test's own identifier.
            var id = new Guid("45D57DF8-48BE-4934-A367-4D8E4D757C8E");

            // Strict parsing of the version string throws if it is not a strict semantic version,
            // so a malformed build version fails construction.
            this.Metadata = new TestcaseDetails.TestMetadata
            {
                TestcaseNumber = "13.2.1-10_B",
                TestcaseVersion = Semver.SemVersion.Parse(GitVersionInformation.SemVer, Semver.SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-BDS Sensitivity Coarse time assistance SA FR1 Cplane",
                TestcaseId = id,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specification.Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(id),
                RuntimeInfo = new TestcaseDetails.RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true
            };
        }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public override Interfaces.TestcaseInformation.ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Configures the testplan editor.
        /// </summary>
        /// <param name="configurator">The testplan editor configurator.</param>
        public override void ConfigureTestplanEditor(Interfaces.TestcaseInformation.ITestplanEditorConfigurator configurator)
        {
            // The null check comes before any configurator call, so a null argument never leaves
            // the editor partly configured.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The band filter keeps a band only if it is in the FR1 enumeration and is not
            // NrBand.None, so None is excluded even if that list contains it.
            var scenario = configurator.SetupCellScenario();
            scenario.SetupNrCell()
                    .SetBandwidthPerBand(new Common.Config.NrBandwidthPerCellProvider())
                    .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the provider reports R&D availability does the NR cell setup also enable
            // all bandwidths and the low, mid and high channel types.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                scenario.SetupNrCell().Rnd
                    .EnableAllBandwidths()
                    .SetChannelTypeLowMidHigh()
                    .Nop();
            }

			// Four environmental condition values remain selectable: Nn, Ll, Ln and Lh.
			configurator.EnumLoop<EnvironmentalCondition>()
				.Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
				.Rnd.All();

			// Both positioning methods are kept, so a testplan may choose UE-based or UE-assisted.
			configurator.EnumLoop<GnssPositioningMethod>()
				.Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
				.Rnd.All();

			// The filter is applied both on the loop and on its Rnd branch, so LppControlPlane is
			// the only protocol either path offers.
			configurator.EnumLoop<SignalingProtocolType>().Filter(x => x.Equals(SignalingProtocolType.LppControlPlane)).Rnd
                .Filter(x => x.Equals(SignalingProtocolType.LppControlPlane));
        }

        /// <summary>
        /// Initializes the settings.
        /// </summary>
        protected override void InitializeSettings()
        {
            // Uses deployment Option2 with EPS fallback turned off.
            this.Settings.NetworkSettings = new PropertyContainer.NetworkSettingsContainer
            {
                DeploymentOption = PropertyContainer.NetworkArchitectureDeployment.Option2,
                EpsFallBack = false
            };

            // One NR cell with SISO on both links, noise disabled and -85 dBm downlink power.
            this.Settings.CellSettings = new PropertyContainer.ICellSettingsCommon[]
            {
                new PropertyContainer.NrCellSettings
                {
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    UplinkAntennaSystem = CommonTypes.Enumerations.AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85.0.dBm()
                }
            };

            this.Settings.SubTests = new PropertyContainer.SubTestContainer[]
            {
                new PropertyContainer.SubTestContainer
                {
                    TimeSteps = new PropertyContainer.TimeStepSettings[]
                    {
                        new PropertyContainer.TimeStepSettings
                        {
                            // The Cells cast on the next line reads CellSettings assigned above,
                            // so that assignment must come first, and each cell entry must be a
                            // TimeStepCellSettings or the cast throws.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = this.Settings.CellSettings.Cast<PropertyContainer.TimeStepCellSettings>().ToArray()
                        }
                    }
                }
            };

            // The zero latitude, longitude and altitude here are only a starting value;
            // ReferenceLocation is replaced further down by scenario 0's default reference
            // position.
            this.Settings.LbsSettings = new Technologies.Lbs.LbsSettingsContainer
            {
                ReferenceLocation = new Technologies.Lbs.LocationSpherical(new CommonTypes.DoubleContest(0), new CommonTypes.DoubleContest(0), new CommonTypes.Length(0)),
                SignalingTransport = Technologies.Lbs.SignalingTransportMethod.OnLte,
                AngleFormat = Technologies.Lbs.PositionAngleFormat.Degrees
            };

            #region adding NSDS GPSBDS file's content starts from here

            // The predefined scenario is copied before being edited, and the hard cast throws if
            // the copy is not an IGnssTestScenario.
            var TestScenario1 = (Technologies.Lbs.IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest10.CreateWriteableCopy();
            var satcol1 = TestScenario1.SatellitesCollection;
            // Clearing every satellite first leaves just the six vehicles configured below, three
            // GPS and three BeiDou, as the simulated set.
            satcol1.DeactivateAllSatellites();

            {
                // GPS 20
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 20);
                // Each block sets the vehicle's power through the collection, then marks the same
                // id as simulated through the indexer.
                satcol1.SetSatellitePower(id, new PowerLog(-141));
                satcol1[id].IsSimulated = true;
            }

            {
                // GPS 28
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 28);
                satcol1.SetSatellitePower(id, new PowerLog(-146));
                satcol1[id].IsSimulated = true;
            }

            {
                // GPS 32
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 32);
                satcol1.SetSatellitePower(id, new PowerLog(-146));
                satcol1[id].IsSimulated = true;
            }

            {
                // BEIDOU 1
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 1);
                satcol1.SetSatellitePower(id, new PowerLog(-139));
                satcol1[id].IsSimulated = true;
            }

            {
                // BEIDOU 7
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 7);
                satcol1.SetSatellitePower(id, new PowerLog(-144));
                satcol1[id].IsSimulated = true;
            }

            {
                // BEIDOU 21
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 21);
                satcol1.SetSatellitePower(id, new PowerLog(-144));
                satcol1[id].IsSimulated = true;
            }

            // The first scenario goes to index 0; the second goes to index 1 further down.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(0, TestScenario1);

            var TestScenario2 = (Technologies.Lbs.IGnssTestScenario)PropertyContainer.GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest10.CreateWriteableCopy();
            var satcol2 = TestScenario2.SatellitesCollection;

            // As with the first scenario, every satellite is cleared so that only the three GPS
            // and three BeiDou vehicles below are simulated.
            satcol2.DeactivateAllSatellites();

            {
                // GPS 1
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 1);
                satcol2.SetSatellitePower(id, new PowerLog(-141));
                satcol2[id].IsSimulated = true;
            }

            {
                // GPS 8
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 8);
                satcol2.SetSatellitePower(id, new PowerLog(-146));
                satcol2[id].IsSimulated = true;
            }

            {
                // GPS 26
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Gps, 26);
                satcol2.SetSatellitePower(id, new PowerLog(-146));
                satcol2[id].IsSimulated = true;
            }

            {
                // BEIDOU 15
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 15);
                satcol2.SetSatellitePower(id, new PowerLog(-144));
                satcol2[id].IsSimulated = true;
            }

            {
                // BEIDOU 25
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 25);
                satcol2.SetSatellitePower(id, new PowerLog(-144));
                satcol2[id].IsSimulated = true;
            }

            {
                // BEIDOU 27
                var id = new Technologies.Lbs.SpaceVehicleId(Technologies.Lbs.GnssStandard.Beidou, 27);
                satcol2.SetSatellitePower(id, new PowerLog(-144));
                satcol2[id].IsSimulated = true;
            }
            // Inserting at index 1 relies on index 0 already being filled by the first scenario.
            this.Settings.LbsSettings.GnssSettings.InsertTestScenario(1, TestScenario2);

            // Index 1 makes the second scenario active, and the timing values below are read from
            // it.
            this.Settings.LbsSettings.GnssSettings.ActiveScenario = 1;
            var gnssScenario = this.Settings.LbsSettings.GnssSettings.GetActiveScenario();

            this.Settings.LbsSettings.GnssSettings.TestEnable = true;
            this.Settings.LbsSettings.GnssSettings.TestType = Technologies.Lbs.GnssTestType.DcrCPlane;

            // ScenarioDateTime is the active scenario's nominal start time.
            this.Settings.LbsSettings.MeasurementSettings.ScenarioDateTime = gnssScenario.NominalStartTime;
            // GPS time of week modulo 86400 gives seconds into the day; for example, 200000 s
            // gives 27200 s, which is 07:33:20.
            this.Settings.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(gnssScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            this.Settings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0 even though scenario 1 is active.
            this.Settings.LbsSettings.ReferenceLocation = this.Settings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            // The time-of-day offset may be at most 1800 ms, and the time jump is 120 s.
            this.Settings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            this.Settings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            this.Settings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            // The requested LPP response time of 20 s sits 0.3 s below the 20.3 s
            // ResponseTimeLimit set in the limits container.
            this.Settings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);
            this.Settings.LbsSettings.MeasurementSettings.TimeAssistanceType = Technologies.Lbs.GnssTimeAssistanceType.PPS;
            this.Settings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = Technologies.Lbs.EtcResetSendingFrequencyType.OnceAtEndOfTestSuite;
            this.Settings.LbsSettings.MeasurementSettings.ReportingConfiguration = Technologies.Lbs.LbsReportingConfiguration.SingleShot;
            // With sigma evaluation off, the SigmaXitem entries in the limits below are configured
            // but are not what this flag enables.
            this.Settings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;
            // Altitude runs from 0 to 500 m, and a random location may lie up to 3000 m from the
            // reference position.
            this.Settings.LbsSettings.GnssSettings.MinOverSeaLevel = 0.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.0.Meters();
            this.Settings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.0.Meters();
            this.Settings.LbsSettings.GnssSettings.TestCase3Gpp = Technologies.Lbs.Gnss3GppTestCase.Ts37_571_1;
            #endregion

            // A result passes only within 20.3 s and 101.3 m horizontal accuracy; the residual
            // bounds are left null with a minimum count of zero.
            this.Settings.LbsbsLimitsSettings = new Interfaces.ContestServices.LbsLimitsContainer
            {
                ResponseTimeLimit = TimeSpan.FromSeconds(20.300),
                HorizontalAccuracy = CommonTypes.Length.FromMeters(101.30),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null,
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new List<Technologies.Lbs.SigmaXitem>
                {
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.ResponseTime, 50, 67),
                    new Technologies.Lbs.SigmaXitem(Technologies.Lbs.XSigma.ResponseTime, 100, 95)
                },
                NumberOfIterations = 0
            };

            // This call is last so it receives LbsSettings after every field above, including both
            // scenarios and the measurement settings, has been set.
            PropertyContainer.LbsContainerGnssSupport.InitializeDefaultContianer(this.Settings.LbsSettings);
        }
    }
}
