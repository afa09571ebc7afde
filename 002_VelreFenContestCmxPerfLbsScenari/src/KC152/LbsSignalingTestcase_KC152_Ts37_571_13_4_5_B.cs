/*
 * Defines one GNSS signaling test case for a single NR cell: the constructor fills the metadata
 * that identifies it, ConfigureTestplanEditor limits which bands, environmental conditions,
 * positioning methods and signaling protocols the test plan can loop over, and InitializeSettings
 * builds the cell, network, sub-test, GNSS scenario and pass-limit settings on the inherited
 * Settings object. InitializeSettings fills LbsSettings step by step and calls the container
 * initializer only at the end, so later steps can read values that earlier steps stored.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC152
{
    using System;
    using System.Linq;
    using CmxPerf.Interfaces.ContestServices;
    using CmxPerf.Interfaces.TestcaseInformation;
    using CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
    using CmxPerf.Lbs.Common;
    using CmxPerf.Lbs.Common.Config;
    using CmxPerf.Lbs.Scenario.Specification;
    using CmxPerf.Lbs.Scenario.TestcaseDetails;
    using CommonTypes;
    using CommonTypes.Enumerations;
    using PropertyContainer;
    using Semver;

    using Technologies;
    using Technologies.Lbs;
    using Technologies.Nr;

    /// <summary>
    /// test case implementation of KC152_Ts.37_571_13_4_5_B
    /// </summary>
    public sealed class LbsSignalingTestcase_KC152_Ts37_571_13_4_5_B : LbsGnssSignalingTestcaseBase
    {
        /// <summary>
        /// Builds the metadata once per instance, so every consumer of Metadata sees the same
        /// identity, runtime estimate and visibility.
        /// </summary>
        public LbsSignalingTestcase_KC152_Ts37_571_13_4_5_B()
        {
            // The same Guid feeds both TestcaseId and the release lookup, so changing it changes
            // identity and visibility together.
            var testId = new Guid("06226DC0-51C1-4FC7-8B56-9B7F7F56FB94");

            // SemVersion.Parse in strict style throws if the build's version string is not a
            // strict semantic version, which makes the constructor itself fail.
            this.Metadata = new TestMetadata
            {
                TestcaseNumber = "13.4-5_B",
                TestcaseVersion = SemVersion.Parse(GitVersionInformation.SemVer, SemVersionStyles.Strict),
                TestcaseDescription = "A-GPS & A-GLO Dynamic Range SA FR1 Cplane",
                TestcaseId = testId,
                RadioAccessTechnologies = "Nr",
                RsProductInformation = Products.KC152,
                SpecificationData = Specifications.Ts37_571_1,
                IsVisible = ReleaseDefinition.IsInRelease(testId),
                RuntimeInfo = new RuntimeInfo(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5)),
                IsVisibleWhenLicenseMissing = true,
            };
        }

        /// <inheritdoc />
        public override ITestMetadata Metadata { get; set; }

        /// <inheritdoc />
        public override void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
            // Rejects a null configurator before any setup call, so no partial test plan
            // configuration is left behind.
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator), $"{nameof(configurator)} is null in {nameof(this.ConfigureTestplanEditor)}");
            }

            // The scenario holds exactly one cell, index 0, which matches the single NR cell in
            // InitializeSettings.
            var cellScenario = configurator.SetupCellScenario(1);

            // Keeps only FR1 bands and drops NrBand.None, so the placeholder value never appears
            // as a selectable band.
            cellScenario.SetupNrCell(0)
                .SetBandwidthPerBand(new NrBandwidthPerCellProvider())
                .FilterBands(x => NrBandExtensions.EnumValuesFr1.Contains(x) && x != NrBand.None);

            // Only when the R&D availability check passes does cell 0 get all bandwidths and low,
            // mid and high channel types added.
            if (this.RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                cellScenario.SetupNrCell(0).Rnd.EnableAllBandwidths().SetChannelTypeLowMidHigh().Nop();
            }

            // Four environmental conditions stay selectable; Rnd.All then opens all of them in the
            // R&D view.
            configurator.EnumLoop<EnvironmentalCondition>()
            .Filter(x => x == EnvironmentalCondition.Nn || x == EnvironmentalCondition.Ll || x == EnvironmentalCondition.Ln || x == EnvironmentalCondition.Lh)
            .Rnd.All();

            // Both UE-based and UE-assisted positioning stay in the loop.
            configurator.EnumLoop<GnssPositioningMethod>()
            .Filter(x => x == GnssPositioningMethod.UeBased || x == GnssPositioningMethod.UeAssisted)
            .Rnd.All();

            // RRC TS 37.355 is the only protocol left, in both the normal and the R&D filter.
            configurator.EnumLoop<SignalingProtocolType>()
            .Filter(x => x == SignalingProtocolType.RrcTs37_355)
            .Rnd
            .Filter(x => x == SignalingProtocolType.RrcTs37_355);
        }

        /// <summary>
        /// Fills every settings group; the two GNSS scenarios must be inserted before
        /// ActiveScenario is set and read back, and the measurement times depend on that active
        /// scenario.
        /// </summary>
        protected override void InitializeSettings()
        {
            // A local alias; all assignments below write through it into the inherited Settings
            // object.
            var lbsConfSettings = this.Settings;

            // One cell settings entry, matching cell index 0 in the test plan.
            lbsConfSettings.CellSettings = new ICellSettingsCommon[]
            {
                new NrCellSettings
                {
                    // Cell 0, SISO in both directions, noise off and a downlink power of -85 dBm.
                    PhysicalCellId = 0,
                    DownlinkAntennaSystem = AntennaSystem.Siso,
                    UplinkAntennaSystem = AntennaSystem.Siso,
                    NoiseEnabled = false,
                    DownlinkPower = -85d.dBm(),
                },
            };

            // Option2 deployment with EPS fallback disabled.
            lbsConfSettings.NetworkSettings = new NetworkSettingsContainer
            {
                DeploymentOption = NetworkArchitectureDeployment.Option2,
                EpsFallBack = false,
            };

            // One sub-test with a single time step.
            lbsConfSettings.SubTests = new[]
            {
                new SubTestContainer
                {
                    // The time step lasts at most 60 seconds and reuses the cell array above.
                    TimeSteps = new []
                    {
                        new TimeStepSettings
                        {
                            // Cast is lazy, so each NrCellSettings must also be a
                            // TimeStepCellSettings or ToArray throws InvalidCastException here.
                            Timeout = TimeSpan.FromSeconds(60),
                            Cells = lbsConfSettings.CellSettings.Cast<TimeStepCellSettings>().ToArray(),
                        },
                    },
                },
            };

            // ReferenceLocation starts at latitude, longitude and height zero in radians; it is
            // overwritten further down.
            lbsConfSettings.LbsSettings = new LbsSettingsContainer
            {
                ReferenceLocation = new LocationSpherical(new DoubleContest(0d), new DoubleContest(0d), new Length(0d)),
                SignalingTransport = SignalingTransportMethod.ControlPlane,
                AngleFormat = PositionAngleFormat.Rad,
            };

            // All satellite edits below go to the object CreateWriteableCopy returns, not to the
            // static scenario property.
            var testScenarioCopy =
                (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario1ForSubclause7Subtest5.CreateWriteableCopy();
            var satellitesCopy = testScenarioCopy.SatellitesCollection;
            // After all satellites are deactivated, six are given a power and marked simulated:
            // GPS 20 at -128.2 dBm, GLONASS 5 at -130.7 dBm, and GPS 28 and 32 and GLONASS 10 and
            // 20 at -146 dBm.
            satellitesCopy.DeactivateAllSatellites();
            // newSv is reused for every satellite in both scenarios.
            var newSv = new SpaceVehicleId(GnssStandard.Gps, 20);
            satellitesCopy.SetSatellitePower(newSv, (-128.2).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Gps, 28);
            satellitesCopy.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Gps, 32);
            satellitesCopy.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 5);
            satellitesCopy.SetSatellitePower(newSv, (-130.7).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesCopy.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCopy.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy[newSv].IsSimulated = true;
            // The edited scenario goes in at index 0.
            lbsConfSettings.LbsSettings.GnssSettings.InsertTestScenario(0, testScenarioCopy);

            // Same pattern from a second base scenario, with GPS 1, 8, 26 and GLONASS 8, 10, 20
            // and the same three power levels.
            var testScenarioCopy2 =
                (IGnssTestScenario)GnssTestScenario.EutraPerformanceTestScenario2ForSubclause7Subtest5.CreateWriteableCopy();
            var satellitesCopy2 = testScenarioCopy2.SatellitesCollection;
            satellitesCopy2.DeactivateAllSatellites();
            newSv = new SpaceVehicleId(GnssStandard.Gps, 1);
            satellitesCopy2.SetSatellitePower(newSv, (-128.2).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Gps, 8);
            satellitesCopy2.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Gps, 26);
            satellitesCopy2.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 8);
            satellitesCopy2.SetSatellitePower(newSv, (-130.7).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 10);
            satellitesCopy2.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            newSv = new SpaceVehicleId(GnssStandard.Glonass, 20);
            satellitesCopy2.SetSatellitePower(newSv, (-146d).dBmLog());
            satellitesCopy2[newSv].IsSimulated = true;
            lbsConfSettings.LbsSettings.GnssSettings.InsertTestScenario(1, testScenarioCopy2);

            // Selects index 1, the second scenario inserted above.
            lbsConfSettings.LbsSettings.GnssSettings.ActiveScenario = 1;
            // Read only after ActiveScenario is set, so it returns the second scenario.
            var activeTestScenario = lbsConfSettings.LbsSettings.GnssSettings.GetActiveScenario();

            lbsConfSettings.LbsSettings.GnssSettings.TestEnable = true;
            lbsConfSettings.LbsSettings.GnssSettings.TestType = GnssTestType.Gss;
            lbsConfSettings.LbsSettings.MeasurementSettings.ScenarioDateTime = activeTestScenario.NominalStartTime;

            // Seconds of day from the GPS time of week: 100000 % 86400 = 13600 s, giving 03:46:40.
            lbsConfSettings.LbsSettings.MeasurementSettings.TimeOfDay =
                TimeSpan.FromSeconds(activeTestScenario.NominalStartTime.GpsTimeOfWeek % 86400);
            lbsConfSettings.LbsSettings.MeasurementSettings.CmwSystemTimeOfScenarioStart = -1;

            // The reference location comes from scenario 0 even though scenario 1 is active, and
            // it replaces the zero location set earlier.
            lbsConfSettings.LbsSettings.ReferenceLocation = lbsConfSettings.LbsSettings.GnssSettings.GetTestScenario(0).DefaultReferencePosition; //// no defined test signal scenario.. just set start ttff location
            // Allowed time-of-day offset is 1.8 s, with a 120 s time jump.
            lbsConfSettings.LbsSettings.MeasurementSettings.MaximumOffset4ToD = TimeSpan.FromMilliseconds(1800);
            lbsConfSettings.LbsSettings.MeasurementSettings.TimeJump4ToD = TimeSpan.FromSeconds(120);
            // The LPP QoS fields request accuracy value 19 and a 20 s response time, which is
            // below the 20.3 s pass limit set below.
            lbsConfSettings.LbsSettings.MeasurementSettings.HorizontalAccuracyLppQoSie = 19;
            lbsConfSettings.LbsSettings.MeasurementSettings.ResponseTimeLppQoSIe = TimeSpan.FromSeconds(20);//// 20.3 s
            // UE-based-only time assistance, an ETC reset once per session, single-shot reports
            // and no sigma evaluation.
            lbsConfSettings.LbsSettings.MeasurementSettings.TimeAssistanceType = GnssTimeAssistanceType.UeBasedOnlyAssistance;
            lbsConfSettings.LbsSettings.MeasurementSettings.SendEtcResetFrequency = EtcResetSendingFrequencyType.PerSession;
            lbsConfSettings.LbsSettings.MeasurementSettings.ReportingConfiguration = LbsReportingConfiguration.SingleShot;
            lbsConfSettings.LbsSettings.MeasurementSettings.UseSigmaEvaluation = false;

            // Random test positions stay between 0 m and 500 m above sea level.
            lbsConfSettings.LbsSettings.GnssSettings.MinOverSeaLevel = 0d.Meters();
            lbsConfSettings.LbsSettings.GnssSettings.MaxOverSeaLevel = 500d.Meters();

            // Positions may lie up to 3000 m from the reference position.
            lbsConfSettings.LbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition = 3000d.Meters();
            lbsConfSettings.LbsSettings.GnssSettings.TestCase3Gpp = Gnss3GppTestCase.Performance;

            // Pass limits: response within 20.3 s and horizontal error within 101.3 m; no residual
            // bounds and zero residuals required.
            lbsConfSettings.LbsbsLimitsSettings = new LbsLimitsContainer
            {
                ////3GPP TS 37.571-1 V16.3.0 (2020-10): Table 13.4.0-5: TTFF: pass criterion..
                ResponseTimeLimit = TimeSpan.FromSeconds(20.3),
                HorizontalAccuracy = Length.FromMeters(101.3),
                MinimumNumberOfResiduals = 0,
                MaximumResidual = null, ////not defined in words
                MinimumResidual = null,
                SigmaLimitsHorizontalAccuracy = new System.Collections.Generic.List<SigmaXitem>
                {
                    new SigmaXitem(XSigma.Sigma_1, 50, 67d), //// 50m | 67%
                    new SigmaXitem(XSigma.Sigma_1, 100, 95d), //// 100m | 95%
                },
                NumberOfIterations = 0,
            };

            // Called last, on the fully filled LbsSettings.
            LbsContainerGnssSupport.InitializeDefaultContianer(lbsConfSettings.LbsSettings);
        }
    }
}
