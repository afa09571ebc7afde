/*
 * Defines an LTE/NR EN-DC GNSS positioning signaling test case that carries its positioning
 * messages over the user plane, with the NR cell limited to FR2 bands. The constructor fills the
 * test metadata. ConfigureTestplanEditor limits what the plan editor offers: the cell scenario,
 * the bands, the environmental conditions, the positioning methods and the protocols.
 * InitializeSettings builds the default settings object in order: cells, network, one subtest, LBS
 * settings with two satellite scenarios, measurement settings and limits, then hands the LBS
 * settings to LbsContainerGnssSupport. Several steps read values assigned earlier in that method,
 * so its order matters.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC112
{
    using System;
    using System.Linq;
    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
    using VelreFen.Contest.CmxPerf.Lbs.Common;
    using VelreFen.Contest.CmxPerf.Lbs.Common.Config;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestcaseDetails;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.CommonTypes.Enumerations;
    using VelreFen.Contest.Technologies;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Contest.Technologies.Nr;
    using Semver;

    /// <summary>
    ///     Description of LbsSignalingTestcase_KC212_Ts37_571_13_3_11_UPL
    /// </summary>
    public sealed class LbsSignalingTestcase_KC212_Ts37_571_13_3_11_UPL : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Only builds the metadata; all run-time settings come from InitializeSettings.
        /// </summary>
        public LbsSignalingTestcase_KC212_Ts37_571_13_3_11_UPL()
        {
            // One Guid feeds both TestcaseId and the ReleaseDefinition.IsInRelease visibility
            // check, so changing it changes the identity and the release visibility together.
            var testcaseId = new Guid("EA0BC241-0C86-472D-BE11-C9D04E0ECBD0");

            // SemVersion.Parse with SemVersionStyles.Strict throws if GitVersionInformation.SemVer
            // is not a strict semantic version, which would make construction of this test case
            // fail.
            this.Metadata = new TestMetadata
                            {
                                TestcaseNumber = "13.3-11_UPL",
                                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                                TestcaseDescription = "A-GPS & AGLO & A-BDS Nominal Accuracy EN-DC Fr2 UPlane",
                                TestcaseId = testcaseId,
                                RadioAccessTechnologies = "Lte,Nr",
                                RsProductInformation = Products.KC212,
                                SpecificationData = Specification.Specifications.Ts37_571_1,
                                IsVisible = ReleaseDefinition.IsInRelease(testcaseId),
                                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                                IsVisibleWhenLicenseMissing = true
                            };
        }

        /// <summary>
        /// Overrides the base metadata with a settable auto-property that the constructor assigns.
        /// </summary>
        public override ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Restricts the options the test plan editor offers for this case; each call below narrows
        /// one dimension.
        /// </summary>
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call is made.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), "configurator is null in ConfigureTestplanEditor");
            }

            // The object returned here is used for both cells below: cell index 0 is set up as LTE
            // and index 1 as NR.
            var secondary = configurator.SetupCellScenario(2).SetupEnDc(1, 1);

            secondary.SetupLteCell(0).SetBandwidthPerBand(new LteBandwidthPerCellProvider());

            // Keeps only bands that are in NrBandExtensions.EnumValuesFr2 and are not NrBand.None,
            // so any band outside that set is never offered for the NR cell.
            secondary.SetupNrCell(1).SetBandwidthPerBand(new NrBandwidthPerCellProvider())

                     .FilterBands(x => NrBandExtensions.EnumValuesFr2.Contains(x) &&
                                       x != NrBand.None);

            // Runs only when the provider reports R&D availability; it then enables all bandwidths
            // and the low/mid/high channel types on both the LTE and the NR cell.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                secondary.SetupLteCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();

                secondary.SetupNrCell(1).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Of the EnvironmentalCondition values, only Nn, Ll, Ln and Lh remain selectable, and
            // all four are enabled on the Rnd path.
            configurator.EnumLoop<EnvironmentalCondition>()
                        .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
                        .Rnd.All();

            // Only the two combined assisted methods, GPS with GLONASS and GPS with BeiDou,
            // remain, and both are enabled on the Rnd path.
            configurator.EnumLoop<GnssPositioningMethod>()
                        .Filter(x => x == GnssPositioningMethod.GpsAssistedGloassAssisted || x == GnssPositioningMethod.GpsAssistedBdsAssisted)
                        .Rnd.All();

            // The same Lpp/EpcLpp predicate is applied to the normal and the Rnd selection, so
            // both offer exactly these two protocols.
            configurator.EnumLoop<SignalingProtocolType>()
                        .Filter(x => SignalingProtocolType.Lpp == x || SignalingProtocolType.EpcLpp == x)
                        .Rnd
                        .Filter(x => SignalingProtocolType.Lpp == x || SignalingProtocolType.EpcLpp == x);
        }

        /// <summary>
        /// Fills this.Settings with the defaults for this case; every assignment below changes that
        /// one object through props.
        /// </summary>
        protected override void InitializeSettings()
        {
            var props = this.Settings;

            {
                // LTE comes first and NR second, the same order as cell indexes 0 and 1 in
                // ConfigureTestplanEditor; both use PCI 0, SISO, no noise and -85 dBm downlink.
                props.CellSettings = new ICellSettingsCommon[]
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

                // Option3 is the EN-DC deployment that matches the LTE plus NR cell pair above;
                // EPS fallback is off.
                props.NetworkSettings = new NetworkSettingsContainer
                                        {
                                            DeploymentOption = NetworkArchitectureDeployment.Option3,
                                            EpsFallBack = false
                                        };

                // A single subtest with a single time step whose timeout is 60 seconds.
                props.SubTests = new[]
                                 {
                                     new SubTestContainer
                                     {
                                         TimeSteps = new[]
                                                     {
                                                         new TimeStepSettings
                                                         {
                                                             // Reuses the cell settings assigned above, so
                                                             // CellSettings must be set first; Cast throws
                                                             // InvalidCastException if either cell object is not
                                                             // a TimeStepCellSettings.
                                                             Timeout = TimeSpan.FromSeconds(60.0),

                                                             Cells = props.CellSettings.Cast<TimeStepCellSettings>()
                                                                          .ToArray()
                                                         }
                                                     }
                                     }
                                 };

                // The zero latitude/longitude/height given here is replaced at the end of this
                // block by scenario 0's DefaultReferencePosition.
                props.LbsSettings = new LbsSettingsContainer
                                    {
                                        ReferenceLocation =
                                            new LocationSpherical(new DoubleContest(0.0),
                                                                  new DoubleContest(0.0),
                                                                  new Length(0.0)),

                                        SignalingTransport = SignalingTransportMethod.UserPlane,
                                        AngleFormat = PositionAngleFormat.Decimal
                                    };

                {
                    // All satellite edits below go to the object returned by CreateWriteableCopy,
                    // which is then inserted as scenario 0.
                    IGnssTestScenario firstSatFlight =
                        GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest11.CreateWriteableCopy();

                    // All satellites are deactivated first; six are then re-enabled: two GPS at
                    // -128.5, two GLONASS at -131.0, and BeiDou 1 at -128.0 and 7 at -133.0.
                    firstSatFlight.SatellitesCollection.DeactivateAllSatellites();

                    // Each satellite takes two steps with the same SpaceVehicleId: its power is
                    // set, then it is flagged as simulated through the indexer.
                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 20), -128.5);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Gps, 20)].IsSimulated = true;

                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 32), -128.5);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Gps, 32)].IsSimulated = true;

                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Glonass, 5), -131.0);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Glonass, 5)].IsSimulated = true;

                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Glonass, 20), -131.0);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Glonass, 20)].IsSimulated = true;

                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 01), -128.0);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Beidou, 01)].IsSimulated = true;

                    firstSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 07), -133.0);
                    firstSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Beidou, 07)].IsSimulated = true;

                    // Inserted at index 0; the reference position is later read from this index.
                    props.LbsSettings.GnssSettings.InsertTestScenario(0, firstSatFlight);
                }

                {
                    // Same pattern as scenario 0 with other satellites: GPS 1 and 8 at -128.5,
                    // GLONASS 10 and 20 at -131.0, BeiDou 25 and 27 at -133.0.
                    IGnssTestScenario secondSatFlight =
                        GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest11.CreateWriteableCopy();

                    secondSatFlight.SatellitesCollection.DeactivateAllSatellites();

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 01), -128.5);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Gps, 01)].IsSimulated = true;

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Gps, 08), -128.5);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Gps, 08)].IsSimulated = true;

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Glonass, 10), -131.0);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Glonass, 10)].IsSimulated = true;

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Glonass, 20), -131.0);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Glonass, 20)].IsSimulated = true;

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 25), -133.0);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Beidou, 25)].IsSimulated = true;

                    secondSatFlight.SatellitesCollection.SetSatellitePower(new SpaceVehicleId(GnssStandard.Beidou, 27), -133.0);
                    secondSatFlight.SatellitesCollection[new SpaceVehicleId(GnssStandard.Beidou, 27)].IsSimulated = true;

                    // Inserted at index 1, which ActiveScenario selects next.
                    props.LbsSettings.GnssSettings.InsertTestScenario(1, secondSatFlight);
                }

                // Selecting index 1 needs both inserts above; GetActiveScenario then returns the
                // second scenario, whose start time drives the measurement time fields.
                props.LbsSettings.GnssSettings.ActiveScenario = 1;
                var secondScenario = props.LbsSettings.GnssSettings.GetActiveScenario();

                props.LbsSettings.GnssSettings.TestEnable = true;
                props.LbsSettings.GnssSettings.TestType = GnssTestType.GnssTest;

                // TimeOfDay is the GPS time of week modulo 86400, the seconds in one day; for
                // example, a time of week of 262800 s gives 3600 s, which is 01:00:00.
                props.LbsSettings.MeasurementSettings.ScenarioDateTime = secondScenario.NominalStartTime;
                props.LbsSettings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(secondScenario.NominalStartTime.GpsTimeOfWeek % 86400);

                props.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = 0;
                // Takes the reference location from scenario 0 even though scenario 1 is the
                // active one.
                props.LbsSettings.ReferenceLocation = props.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition;
            }

            // ToD available
            props.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            // The LPP QoS response time of 20 s sits 0.3 s below the ResponseTimeLimit of 20.3 s
            // set in the limits below.
            props.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            props.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 6;
            props.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);

            // Uses UTRAN time assistance, sends an ETC reset before every measurement, and
            // requests single-shot reports; sigma evaluation is off even though sigma limits are
            // filled in below.
            props.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.WithUtran;
            props.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.EveryMeasurement;
            props.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            props.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Limits the altitude to 0–500 m and allows a random location offset of up to 3000 m
            // from the reference position.
            props.LbsSettings.GnssSettings.MinOverSeaLevel = 0.Meters();
            props.LbsSettings.GnssSettings.MaxOverSeaLevel = 500.Meters();
            props.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000.Meters();
            props.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.EutraA;

            // Sets the pass limits: a response within 20.3 s and a horizontal error within 16.3 m;
            // residual checks are off through a zero minimum count and null bounds.
            props.LbsbsLimitsSettings = new LbsLimitsContainer
                                        {
                                            ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                                            HorizontalAccuracy = Length.FromMeters(16.3),
                                            MinimumNumberOfResiduals = 0,
                                            MaximumResidual = null,
                                            MinimumResidual = null,
                                            SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                                                                            {
                                                                                new SigmaXitem(XSigma.SigmaX, 50, 67),
                                                                                new SigmaXitem(XSigma.SigmaX, 100, 95)
                                                                            },

                                            NumberOfIterations = 0
                                        };

            // Called last, so it receives LbsSettings only after every field above has been
            // assigned.
            LbsContainerGnssSupport.InitializeDefaultContianer(props.LbsSettings);
        }
    }
}
